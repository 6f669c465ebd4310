/*
 * A MAUI resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
namespace PetRescueAPP.Resources.Styles;

using System.ComponentModel;
using Microsoft.Maui.Controls.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial class Styles : global::Microsoft.Maui.Controls.ResourceDictionary
{
    public Styles()
    {
        // Fills this dictionary from that XAML; without it, it stays empty.
        InitializeComponent();
    }
}
