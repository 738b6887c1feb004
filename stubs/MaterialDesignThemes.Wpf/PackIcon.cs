// Stand-in do MaterialDesignThemes.Wpf: PackIcon e PackIconKind.
// Simples: o ícone guarda o Kind, mas não desenha o glifo.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public enum PackIconKind { ChevronLeft, ChevronRight }

public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
