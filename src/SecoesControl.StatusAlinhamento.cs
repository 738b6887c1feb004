/*
 * Declares the nested enum of three alignment states, one aligned and two angled, to the right or
 * to the left.
 */
using HelixToolkit.Wpf;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace JalsaFen
{
/// <summary>
/// Interação lógica para SecoesControl.xam
/// </summary>
public partial class SecoesControl : UserControl
{
    /// <summary>
    /// Being nested, the enum is named from outside the control as SecoesControl.StatusAlinhamento.
    /// </summary>
    public enum StatusAlinhamento { Alinhado, AnguloDireita, AnguloEsquerda }
}
}
