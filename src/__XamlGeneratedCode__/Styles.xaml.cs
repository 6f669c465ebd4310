namespace __XamlGeneratedCode__;

using System.ComponentModel;
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Diagnostics;

[XamlCompilation(XamlCompilationOptions.Compile)]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial class Styles : global::Microsoft.Maui.Controls.ResourceDictionary
{
    public Styles()
    {
        // Fills this dictionary with the styles declared in Styles.xaml; without this call it
        // stays empty.
        InitializeComponent();
    }
}
