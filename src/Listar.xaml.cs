/*
 * Shows the current user's occurrences from the Firestore collection "occurrencesApp", newest
 * first, ten at a time. The constructor sets up Firebase and loads the first page, and each later
 * page starts after the last document already loaded. Scrolling near the end adds a page, and
 * refresh clears the cursor and the list before loading again. A shared isLoading flag keeps two
 * loads from running at once.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Google.Cloud.Firestore;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace PetRescueAPP
{
    public partial class Listar : ContentPage
    {
        /// <summary>
        /// Cleared on a fresh load and appended to when loading more.
        /// </summary>
        public ObservableCollection<Occurrence> Ocorrencias { get; set; } = new ObservableCollection<Occurrence>();

        private const int PageSize = 10;
        /// <summary>
        /// Paging cursor; null makes the next query start from the newest document.
        /// </summary>
        private DocumentSnapshot lastLoadedDocument;
        private bool isLoading;

        public Listar()
        {
            InitializeComponent();
            // Lets the page's XAML bind directly to Ocorrencias.
            BindingContext = this;

            // Inicializa Firebase e carrega os dados automaticamente
            InicializarFirebase();
        }

        /// <summary>
        /// Runs as async void from the constructor, so every exception has to be caught here and
        /// shown as an alert.
        /// </summary>
        private async void InicializarFirebase()
        {
            try
            {
                await FirebaseService.InitializeAsync(
                    Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "YOUR_FIREBASE_PROJECT-firebase-adminsdk.json")
                );

                await CarregarOcorrenciasAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", $"Falha ao inicializar o Firebase: {ex.Message}", "OK");
            }
        }

        private async Task CarregarOcorrenciasAsync(bool isLoadMore = false)
        {
            // A call that arrives during a load is dropped, not queued.
            if (isLoading) return;
            isLoading = true;

            try
            {
                Console.WriteLine("Buscando dados do Firestore...");

                string userFirebaseId = await SessionManager.GetCurrentUserIdAsync();
                int userSqlId = await SessionManager.GetCurrentUserSqlIdAsync();
                // A SQL id of zero or below becomes null, so the query filters by the Firebase id
                // instead.
                string userSqlIdStr = userSqlId > 0 ? userSqlId.ToString() : null;

                Console.WriteLine($"Filtrando ocorrências para o utilizador: ID={userFirebaseId}, SQLID={userSqlIdStr}");

                var firestore = FirebaseService.GetFirestore();
                // O filtro usa o ID da BD SQL (Int), armazenado no campo 'utilizador' do documento.
                // Se o ID SQL estiver disponível, usa-o; caso contrário, usa o ID do Firebase.
                Query query = firestore.Collection("occurrencesApp")
                    .WhereEqualTo("utilizador", (!string.IsNullOrEmpty(userSqlIdStr)) ? userSqlIdStr : userFirebaseId)
                    .OrderByDescending("created_at")
                    .Limit(PageSize);

                if (lastLoadedDocument != null)
                    query = query.StartAfter(lastLoadedDocument);

                QuerySnapshot snapshot = await query.GetSnapshotAsync();
                Console.WriteLine($"Total de documentos encontrados: {snapshot.Documents.Count}");

                // Must run after the query succeeds, so a failed refresh keeps the old items.
                if (!isLoadMore)
                    Ocorrencias.Clear();

                if (snapshot.Documents.Count > 0)
                {
                    // Moved only when the page has documents, so an empty page leaves the cursor
                    // unchanged.
                    lastLoadedDocument = snapshot.Documents[^1];

                    foreach (var document in snapshot.Documents)
                    {
                        var dict = document.ToDictionary();

                        // A document lacking any of these fields is skipped but still counts
                        // toward the page, so a page of 10 with 2 incomplete documents adds 8
                        // items.
                        if (
                            dict.TryGetValue("title", out object title) &&
                            dict.TryGetValue("photo", out object photo) &&
                            dict.TryGetValue("created_at", out object createdAt) &&
                            dict.TryGetValue("utilizador", out object user))
                        {
                            Ocorrencias.Add(new Occurrence
                            {
                                Title = title?.ToString(),
                                PhotoBase64 = photo?.ToString(),
                                CreatedAt = ((Timestamp)createdAt).ToDateTime(),
                                User = user?.ToString()
                            });
                        }
                    }
                }

                // Counts only the items loaded so far, not every matching document.
                Title = $"Minhas Ocorrências ({Ocorrencias.Count})";

                if (Ocorrencias.Count == 0 && !isLoadMore)
                    await DisplayAlert("Informação", "Não foram encontradas ocorrências registadas por si.", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", "Erro ao carregar dados: " + ex.Message, "OK");
            }
            finally
            {
                // Reset in finally so a failed load does not block later loads.
                isLoading = false;
            }
        }

        private async void OnRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            await CarregarOcorrenciasAsync(true);
        }

        private async void OnRefreshClicked(object sender, EventArgs e)
        {
            // Cleared before loading so the query starts again from the newest document.
            lastLoadedDocument = null;
            await CarregarOcorrenciasAsync();
        }
    }
}
