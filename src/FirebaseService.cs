    /*
     * Keeps one static Firestore handle and uses it to store and read rescue occurrence records.
     * InitializeAsync must run first. It copies the bundled credential file to the cache
     * directory, points GOOGLE_APPLICATION_CREDENTIALS at it, creates the default FirebaseApp if
     * none exists, and then creates the FirestoreDb. AddOccurrence writes a new document from its
     * arguments plus address and animal values saved earlier in SecureStorage.
     * GetOccurrencesForUserAsync reads back the documents whose utilizador field matches.
     * GetFirestore gives the handle to other code, such as AuthService's constructor, and throws
     * if initialization has not happened.
     */
    using Google.Apis.Auth.OAuth2;
    using Google.Cloud.Firestore;
    using Microsoft.Maui.Devices.Sensors;
    using Microsoft.Maui.Storage;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.IO;
    using FirebaseAdmin;

namespace PetRescueAPP
{
    public class FirebaseService
    {
        /// <summary>
        /// Shared by all methods and null until InitializeAsync succeeds. AddOccurrence and
        /// GetOccurrencesForUserAsync use it without checking.
        /// </summary>
        private static FirestoreDb _firestoreDb;
        public static async Task InitializeAsync(string tempFilePath)
        {
            // Once the handle exists, later calls do nothing.
            if (_firestoreDb == null)
            {
                try
                {
                    string credentialFileName = "your-firebase-adminsdk-credentials.json";

                    using (var stream = await FileSystem.OpenAppPackageFileAsync(credentialFileName))
                    {
                        if (stream == null)
                        {
                            throw new FileNotFoundException("Não foi possível carregar o arquivo de credenciais do Firebase.");
                        }

                        // The stream is copied to a real file because GoogleCredential.FromFile
                        // and the environment variable both need a filesystem path, while package
                        // files are opened only as streams.
                        tempFilePath = Path.Combine(FileSystem.CacheDirectory, credentialFileName);
                        using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        if (!File.Exists(tempFilePath))
                        {
                            throw new FileNotFoundException($"Arquivo de credenciais do Firebase não encontrado após salvar temporariamente.", tempFilePath);
                        }

                        // FirestoreDb.Create reads credentials from this variable, so it must be
                        // set before the database is created below.
                        Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", tempFilePath);
                        var credential = GoogleCredential.FromFile(tempFilePath);

                        // Skips creation when a default app already exists, because
                        // FirebaseApp.Create rejects a second default instance.
                        if (FirebaseApp.DefaultInstance == null)
                        {
                            FirebaseApp.Create(new AppOptions()
                            {
                                Credential = credential,
                                ProjectId = "your-firebase-project-id"
                            });
                        }

                        _firestoreDb = FirestoreDb.Create("your-firebase-project-id");
                    }
                }
                catch (Exception ex)
                {
                    // The original exception is wrapped and rethrown, and _firestoreDb stays null,
                    // so a later call tries the whole setup again.
                    throw new Exception("Erro ao inicializar o Firebase: " + ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// Missing stored address values become empty strings. The animal id is written as read,
        /// even when it is null.
        /// </summary>
        public static async Task AddOccurrence(string title, string description, string base64Photo,
            double? latitude, double? longitude, string sqlId)
        {
            // Obter dados de endereço armazenados
            string addressInput = await SecureStorage.GetAsync("addressInput");
            string manualAddress = await SecureStorage.GetAsync("manualAddress");
            string formattedAddress = await SecureStorage.GetAsync("formattedAddress");
            // Document() without an id generates a new one, so every call creates a separate
            // record rather than overwriting.
            var docRef = _firestoreDb.Collection("occurrencesApp").Document();

            string animalId = await SecureStorage.GetAsync("SelectedAnimalId");

            // Missing coordinates are saved as 0.0, so a point at 0,0 also stands for no location.
            // A null sqlId is stored as "unknown".
            var occurrenceData = new Dictionary<string, object>
    {
        { "title", title },
        { "description", description },
        { "photo", base64Photo ?? "" },
        { "latitude", latitude ?? 0.0 },
        { "longitude", longitude ?? 0.0 },
        { "created_at", Timestamp.GetCurrentTimestamp() },
        { "utilizador", sqlId ?? "unknown" },
        { "animal_species_id", animalId },
        { "address_input", addressInput ?? "" },
        { "manual_address", manualAddress ?? "" },
        { "formatted_address", formattedAddress ?? "" },
        { "occurence_type", "abandoned" },
        { "status", "active" }
    };

            await docRef.SetAsync(occurrenceData);
        }

        // Método para obter todas as ocorrências de um usuário específico
        public static async Task<List<Occurrence>> GetOccurrencesForUserAsync(string utilizador)
        {
            // Stays empty when no document matches.
            var results = new List<Occurrence>();

            // Criar uma query na coleção "occurrencesApp" filtrando pelo campo "utilizador"
            var snapshot = await _firestoreDb.Collection("occurrencesApp")
                                .WhereEqualTo("utilizador", utilizador)
                                .GetSnapshotAsync();

            foreach (var document in snapshot.Documents)
            {
                var data = document.ToDictionary();
                string title = data.ContainsKey("title") ? data["title"].ToString() : "";
                string photo = data.ContainsKey("photo") ? data["photo"].ToString() : "";
                // Documents without a Timestamp in created_at get the current local time instead.
                DateTime createdAt = DateTime.Now;
                if (data.ContainsKey("created_at"))
                {
                    if (data["created_at"] is Timestamp ts)
                        createdAt = ts.ToDateTime();
                }
                // Only the title, photo and creation time are mapped, and the other stored fields
                // are dropped.
                results.Add(new Occurrence { Title = title, PhotoBase64 = photo, CreatedAt = createdAt });
            }
            return results;
        }
        public static FirestoreDb GetFirestore()
        {
            // Throwing here makes callers fail before any query runs when initialization has not
            // happened.
            if (_firestoreDb == null)
            {
                throw new InvalidOperationException("Firestore ainda não foi inicializado.");
            }
            return _firestoreDb;
        }
    }
}
