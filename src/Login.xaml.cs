/*
 * Login page that signs a user in against Firestore through AuthService and keeps the login in
 * SessionManager. The constructor starts initialization without awaiting it. That initialization
 * builds _authService and, if a session is already active, opens Menu with the stored user name.
 * The sign-in button handler checks both entries, builds _authService itself if it is still null,
 * authenticates, records the session and opens Menu. The exit handler ends the session and quits
 * the app.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PetRescueAPP
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Stays null until one of the two initialization paths finishes; the button handler checks
        /// it before use.
        /// </summary>
        private AuthService _authService;

        public Login()
        {
            InitializeComponent();
            // Constructors cannot await, so the page can show and take taps before this completes.
            InitializeFirebaseAsync();
        }

        /// <summary>
        /// Because this is async void, any failure must be caught here, where it becomes an alert.
        /// </summary>
        private async void InitializeFirebaseAsync()
        {
            try
            {
                string credentialsPath = Path.Combine(
               FileSystem.CacheDirectory,
               "firebase-adminsdk-credentials.json");
                // Must finish before GetFirestore is called on the next line.
                await FirebaseService.InitializeAsync(credentialsPath);
                _authService = new AuthService(FirebaseService.GetFirestore());

                // AuthService foi inicializado com sucesso
                // Verificar se já existe uma sessão ativa
                await CheckExistingSessionAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", "Falha ao inicializar o Firebase: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// With no active session nothing happens and the user stays on this page.
        /// </summary>
        private async Task CheckExistingSessionAsync()
        {
            bool isSessionActive = await SessionManager.IsSessionActiveAsync();
            if (isSessionActive)
            {
                // Recupera o nome do utilizador da sessão e navega para o menu
                string userName = await SessionManager.GetCurrentUserNameAsync();
                await Navigation.PushAsync(new Menu(userName));
            }
        }

        private async void OnSignUpClicked(object sender, EventArgs e)
        {
            // An empty entry gives null, a spaces-only entry gives an empty string, and the check
            // below rejects both; the password is not trimmed.
            string email = entryUsername.Text?.Trim();
            string password = entryPassword.Text;

            // Desfocar os campos de entrada
            entryUsername.Unfocus();
            entryPassword.Unfocus();

            // Validar que os campos não estão vazios
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                await DisplayAlert("Erro", "Por favor, preencha todos os campos.", "OK");
                return;
            }

            try
            {
                // Mostrar indicador de atividade
                if (activityIndicator != null)
                {
                    // Shown only after validation passes, since an empty field returns before this
                    // try.
                    activityIndicator.IsRunning = true;
                    activityIndicator.IsVisible = true;
                }

                // Verificar se _authService foi inicializado
                if (_authService == null)
                {
                    // Same setup as the constructor path, for when that path failed or is still
                    // running; in the second case initialization can run twice.
                    string credentialsPath = Path.Combine(
                     FileSystem.CacheDirectory,
                     "firebase-adminsdk-credentials.json");
                    await FirebaseService.InitializeAsync(credentialsPath);
                    _authService = new AuthService(FirebaseService.GetFirestore());
                }

                // Chamar o método de autenticação do AuthService
                UserData userData = await _authService.AuthenticateUserAsync(email, password);
                // A null result means the credentials did not match, while errors go to the catch
                // below.
                if (userData != null)
                {
                    // Criar sessão para o utilizador
                    await SessionManager.CreateSessionAsync(userData.Name, userData.UserId, userData.Email, userData.SqlId);
                    await DisplayAlert("Sucesso", "Login efetuado com sucesso!", "OK");
                    // Both fields are cleared before Menu is pushed, so they are empty if the user
                    // navigates back.
                    entryPassword.Text = "";
                    entryUsername.Text = "";
                    await Navigation.PushAsync(new Menu(userData.Name));
                }
                else
                {
                    await DisplayAlert("Erro", "Nome de utilizador ou palavra-passe inválidos.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", "Falha na autenticação: " + ex.Message, "OK");
            }
            finally
            {
                // Esconder indicador de atividade
                if (activityIndicator != null)
                {
                    // Runs after success, rejection or an exception alike, so the indicator is
                    // always hidden again.
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                }
            }
        }

        private async void OnSignInLinkTapped(object sender, EventArgs e)
        {
            // Shows a message only and does not navigate.
            await DisplayAlert("Info", "Navegar para a página de Registo.", "OK");
        }

        private void OnSairClicked(object sender, EventArgs e)
        {
            SessionManager.EndSession();
            entryPassword.Text = "";
            entryUsername.Text = "";
            // The session is ended and both fields cleared before this quits the app.
            Application.Current.Quit();
        }
    }
}
