using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace PetRescueAPP
{
    public partial class Menu : ContentPage
    {
        private string utilizador;

        /// <summary>
        /// The constructor requires a non-null user name, since it is upper-cased for the greeting.
        /// </summary>
        public Menu(string utilizador)
        {
            InitializeComponent();
            this.utilizador = utilizador;

            // Atualizar a label com o nome do utilizador
            if (lblTitulo != null)
            {
                lblTitulo.Text = $"Bem-vindo {utilizador.ToUpper()} \n ao sistema de Ocorrências!"; // Atualiza o texto da label
            }
        }

        // Evento para fechar a aplicação
        
        private void OnCloseAppClicked(object sender, EventArgs e)
        {
             // The session, with the stored user name, ends before the app quits.
             SessionManager.EndSession();
            Application.Current.Quit();
        }


       
        private async void OnRegistarOcorrenciaClicked(object sender, EventArgs e)
        {
           
            // The stored name is read but never passed on; the new page receives nothing.
            string nomeUsuario = await SecureStorage.GetAsync("utilizador");
            await Navigation.PushAsync(new Protegida());
        }

        /// <summary>
        /// Pressed and Released only swap the text colour, so that black shows for as long as the
        /// finger stays down.
        /// </summary>
        private void OnRegistarOcorrenciaReleased(object sender, EventArgs e)
        {
            // Desfaz as alterações ao soltar o dedo
            btnRegistar.TextColor = Colors.White;
        }
        private void OnRegistarOcorrenciaPressed(object sender, EventArgs e)
        {
            // Altera a cor ao pressionar
            btnRegistar.TextColor = Colors.Black;
        }
        private async void OnEditarOcorrenciasClicked(object sender, EventArgs e)
        {
        }

          private async void OnListarOcorrenciasClicked(object sender, EventArgs e)
        {
            // Navega para a página de listagem
            await Navigation.PushAsync(new Listar());
        }

         private void OnListarOcorrenciasReleased(object sender, EventArgs e)
        {
            // Desfaz as alterações ao soltar o dedo
            btnListar.TextColor = Colors.White;
        }
        private void OnListarOcorrenciasPressed(object sender, EventArgs e)
        {
            // Altera a cor ao pressionar
            btnListar.TextColor = Colors.Black;
        }
        // Evento de clique no botão "Sair"
        private void OnSairClicked(object sender, EventArgs e)
        {
             // The stored user is removed before quitting, so the next launch has no saved user
             // name.
             SessionManager.EndSession();
            SecureStorage.Default.Remove("utilizador");
            // Fecha a aplicação ao clicar em "Sair"
            Application.Current.Quit();
        }
    }
}
