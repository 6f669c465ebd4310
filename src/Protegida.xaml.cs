/*
 * Lets a signed-in user report an animal occurrence with a title, a description, a camera photo
 * and the device location, which are sent through FirebaseService when saved. The constructor
 * fills the animal-type picker and checks the session, and each picker change writes the chosen
 * type's Id to SecureStorage. Taking a photo first fetches the location into localizacao, which
 * also stores address pieces in SecureStorage. It then keeps the photo as a resized Base64 JPEG in
 * _base64Photo. Within this page only the photo button fills these two fields, so saving without
 * taking a photo sends no coordinates and no image. On success the form is cleared and the page
 * closed.
 */
using Google.Cloud.Firestore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics.Platform; 
using Microsoft.Maui.Media; 
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace PetRescueAPP
{
    public partial class Protegida : ContentPage
    {
        /// <summary>
        /// Holds the last fix from ObterLocalizacao. It stays null until the photo button has run
        /// it, and OnSaveClicked then sends null coordinates.
        /// </summary>
        Location localizacao;
        private string _utilizador;
        private string _utilizadorId;
        private string _utilizadorEmail;
        /// <summary>
        /// These are bounds for the stored photo: ResizeAndCompressImageAsync scales the image to
        /// fit inside them while keeping its aspect ratio.
        /// </summary>
        private const int MaxImageWidth = 800;
        private const int MaxImageHeight = 600;
        /// <summary>
        /// This is the JPEG quality passed to the image save, on a 0 to 1 scale.
        /// </summary>
        private const float JpegQuality = 0.8f;
        /// <summary>
        /// Holds the Base64 JPEG of the latest photo. It is empty until a photo is taken and again
        /// after a successful save, and is sent as it is in either case.
        /// </summary>
        private string _base64Photo = "";

        public Protegida()
        {
            InitializeComponent();
            CarregarTiposDeAnimal();
            // This is not awaited, so the async void method keeps running after the constructor
            // returns and may pop the page if the session has expired.
            LoadUserDataAsync();
            // The handler is subscribed only after CarregarTiposDeAnimal has set the default
            // index, so that first selection does not raise it; CarregarTiposDeAnimal calls the
            // handler directly instead.
            pickerAnimal.SelectedIndexChanged += OnAnimalPickerSelectedIndexChanged;
        }

        private async void OnAnimalPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, and then nothing is stored.
            if (pickerAnimal.SelectedIndex != -1)
            {
                var selectedAnimal = (AnimalTipo)pickerAnimal.SelectedItem;
                int selectedAnimalId = selectedAnimal.Id;
                // The Id is stored as text because SecureStorage holds strings; for example,
                // choosing Gato writes "2".
                await SecureStorage.SetAsync("SelectedAnimalId", selectedAnimalId.ToString());
            }
        }

        private void CarregarTiposDeAnimal()
        {
            // The Ids are what get persisted; the Nome values are only shown.
            var animais = new List<AnimalTipo>
            {
                new AnimalTipo { Id = 1, Nome = "Cão" },
                new AnimalTipo { Id = 2, Nome = "Gato" },
                new AnimalTipo { Id = 3, Nome = "Roedor" },
                new AnimalTipo { Id = 4, Nome = "Ave" },
                new AnimalTipo { Id = 5, Nome = "Anfíbio" },
                new AnimalTipo { Id = 6, Nome = "Réptil" },
                new AnimalTipo { Id = 7, Nome = "Outro" }
            };

            pickerAnimal.ItemsSource = animais;
            pickerAnimal.ItemDisplayBinding = new Binding("Nome"); // Bind the Nome property to display in Picker
            // Index 0 makes Cão (Id 1) the default, and the explicit handler call below stores it
            // because the event is not yet subscribed.
            pickerAnimal.SelectedIndex = 0; // Default selection

            // Trigger the event handler to save the initial selection
            OnAnimalPickerSelectedIndexChanged(pickerAnimal, EventArgs.Empty);
        }

        private async void LoadUserDataAsync()
        {
            try
            {
                // On an expired session the user is told and sent back to the root page, and the
                // three user fields stay null.
                if (!await SessionManager.IsSessionActiveAsync())
                {
                    await DisplayAlert("Erro", "Sessão expirada. Por favor, faça login novamente.", "OK");
                    await Navigation.PopToRootAsync();
                    return;
                }

                _utilizador = await SessionManager.GetCurrentUserNameAsync();
                _utilizadorId = await SessionManager.GetCurrentUserIdAsync();
                _utilizadorEmail = await SessionManager.GetCurrentUserEmailAsync();
            }
            catch (Exception ex)
            {
                // Failures from SessionManager are shown in an alert instead of being thrown,
                // since this async void method has no caller to catch them.
                await DisplayAlert("Erro", "Falha ao carregar dados do utilizador: " + ex.Message, "OK");
            }
        }

        private async void OnTirarFotoClicked(object sender, EventArgs e)
        {
            // The location is fetched before the camera opens and even if capture then fails or is
            // cancelled. Its errors go to lblLocalizacao, not to the catch below.
            await ObterLocalizacao();
            try
            {
                if (!MediaPicker.IsCaptureSupported)
                {
                    await DisplayAlert("Erro", "A câmera não está disponível neste dispositivo.", "OK");
                    return;
                }

                // A null result leaves the previous preview and _base64Photo unchanged.
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    var stream = await photo.OpenReadAsync();
                    imgFoto.Source = ImageSource.FromStream(() => stream);
                    // The resize opens its own stream on the file, separate from the one feeding
                    // the preview.
                    _base64Photo = await ResizeAndCompressImageAsync(photo);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", "Falha ao capturar foto: " + ex.Message, "OK");
            }
        }

        private async Task<string> ResizeAndCompressImageAsync(FileResult photo)
        {
            try
            {
                using var inputStream = await photo.OpenReadAsync();
                var image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(inputStream);
                
                // An unreadable image yields an empty string, so the occurrence is sent without a
                // photo.
                if (image == null)
                    return string.Empty;

                float originalWidth = image.Width;
                float originalHeight = image.Height;

                // Calculate the new dimensions while maintaining aspect ratio
                double ratioX = (double)MaxImageWidth / originalWidth;
                double ratioY = (double)MaxImageHeight / originalHeight;
                // The smaller ratio makes both sides fit. For example, 4000x3000 gives 0.2 and
                // 0.2, so 800x600, and 3000x4000 gives 0.267 and 0.15, so 450x600. A ratio above 1
                // enlarges smaller photos, so 400x300 becomes 800x600.
                double ratio = Math.Min(ratioX, ratioY);

                // Casting to int truncates, so a side can come out a pixel below the exact
                // product.
                int newWidth = (int)(originalWidth * ratio);
                int newHeight = (int)(originalHeight * ratio);

                using var outputStream = new MemoryStream();
                
                image.Resize(newWidth, newHeight)
                    .Save(outputStream, Microsoft.Maui.Graphics.ImageFormat.Jpeg, JpegQuality);
                
                byte[] byteImage = outputStream.ToArray();
                return Convert.ToBase64String(byteImage);
            }
            catch (Exception ex)
            {
                // The error is shown and turned into an empty string, so the caller stores no
                // photo instead of failing.
                await DisplayAlert("Erro", "Falha ao redimensionar imagem: " + ex.Message, "OK");
                return string.Empty;
            }
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // This SQL-side id, not the session user id, is what identifies the reporter in the
            // saved occurrence.
            var sqlId = await SessionManager.GetCurrentUserSqlIdAsync();
            try
            {
                // Verify if user session is still active
                if (!await SessionManager.IsSessionActiveAsync())
                {
                    await DisplayAlert("Erro", "Sessão expirada. Por favor, faça login novamente.", "OK");
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Get input from user
                var title = entryTitle.Text;
                var description = entryDescription.Text;
                // These are null when no location was obtained, and the nullable values are passed
                // on as they are.
                var latitude = localizacao?.Latitude;
                var longitude = localizacao?.Longitude;

                // Only title and description are required; photo and coordinates may be empty.
                if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(description))
                {
                    await DisplayAlert("Erro", "Por favor, preencha o título e a descrição da ocorrência.", "OK");
                    return;
                }

                // Get current user ID from session

                var userId = await SessionManager.GetCurrentUserIdAsync();

                // Initialize Firebase and add occurrence                
                await FirebaseService.InitializeAsync(Path.Combine(FileSystem.CacheDirectory, "YOUR_FIREBASE_ADMINSDK_CREDENTIALS.json"));

                var utilizador = sqlId.ToString();

                // This runs after FirebaseService has been initialized with the credentials file
                // from the cache directory, which happens on every save.
                await FirebaseService.AddOccurrence(
                    title,
                    description,
                    _base64Photo,
                    latitude,
                    longitude,
                    utilizador
                );
                await DisplayAlert("Sucesso", "Ocorrência registada com sucesso!", "OK");

                // Clear form
                entryTitle.Text = "";
                // Clearing happens only after a successful add, so a failed save keeps the user's
                // input for a retry.
                entryDescription.Text = "";
                imgFoto.Source = null;
                _base64Photo = "";

                // Go back to main page
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Any exception from the session check onward, including errors from Firebase,
                // ends here, and the page stays open.
                await DisplayAlert("Erro", $"Falha ao registar ocorrência: {ex.Message}", "OK");
            }

            // This is reached after success or a caught failure, but not after the early returns
            // for an expired session or missing fields.
            Console.WriteLine($"Stored SqlId: {sqlId}");
        }



        public async Task ObterLocalizacao()
        {
            try
            {
                // Permission is checked, then requested at most once. A refusal leaves localizacao
                // unchanged and only updates the label.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (status != PermissionStatus.Granted)
                {
                    lblLocalizacao.Text = "⚠️ Permissão de localização negada.";
                    return;
                }

                // Get the current location
                var request = new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromSeconds(10)
                };

                // A null result is reported in the label, and no address is stored.
                localizacao = await Geolocation.GetLocationAsync(request);

                if (localizacao == null)
                {
                    lblLocalizacao.Text = "⚠️ Localização não encontrada.";
                    return;
                }

                // Get address details using the device's geocoder
                var placemarks = await Geocoding.GetPlacemarksAsync(localizacao.Latitude, localizacao.Longitude);
                // With no placemark every address piece below becomes empty, so the label and
                // stored strings keep only their fixed text, such as ", " and "Concelho de , ".
                var placemark = placemarks?.FirstOrDefault();
                
                // Update the UI
                lblLocalizacao.Text = $"{localizacao.Latitude:F5}, {localizacao.Longitude:F5}\n" +
                                    $"{placemark?.Thoroughfare}, {placemark?.SubThoroughfare}\n" +
                                    $"{placemark?.PostalCode} - {placemark?.Locality}\n" +
                                    $"Concelho de {placemark?.SubAdminArea}, {placemark?.AdminArea}";

                // Save to secure storage
                var manualAddress = $"{placemark?.Thoroughfare}, {placemark?.SubThoroughfare}\n" +
                                  $"{placemark?.Locality}\n" +
                                  $"Concelho de {placemark?.SubAdminArea}, {placemark?.AdminArea}";
                
                var formattedAddress = $"{placemark?.Locality}";
                var addressInput = placemark?.PostalCode ?? "";

                // Three forms of the address go under separate keys: the postal code (empty if
                // unknown), the multi-line address, and the locality in upper case.
                await SecureStorage.SetAsync("addressInput", addressInput);
                await SecureStorage.SetAsync("manualAddress", manualAddress);
                await SecureStorage.SetAsync("formattedAddress", formattedAddress.ToUpper());
            }
            catch (Exception ex)
            {
                // Errors are shown in the label rather than an alert, so the photo capture that
                // follows still runs.
                lblLocalizacao.Text = "⚠️ Erro ao obter localização: " + ex.Message;
            }
        }

        private async void OnCancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync(); // Voltar para a página anterior
        }
    }
}
