/*
 * Builds the Shell described by the paired XAML when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace PetRescueAPP
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
