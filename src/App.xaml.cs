using Microsoft.Maui.Controls;

namespace PetRescueAPP
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public App()
        {
            // Loads the resources from App.xaml before the shell that may use them is built.
            InitializeComponent();
            // Iniciar com a página principal (AppShell)
            MainPage = new AppShell();
        }
    }
}
