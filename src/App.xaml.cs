using System.Windows;

namespace JalsaFen
{
    public partial class App : Application
    {
    }
}
