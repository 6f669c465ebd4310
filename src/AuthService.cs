/*
 * Checks an email and password against user documents in a Firestore collection and returns a
 * UserData on a match, or null otherwise. AuthenticateUserAsync trims the email and runs the
 * lookup up to twice through TryAuthenticateWithEmail: first with the email as given, then wrapped
 * in double quotes. The helper takes the first matching document and requires a true active flag
 * and a stored hash that SecurityHelper.VerifyPassword accepts. It then copies the name, role and
 * SQL id into the result. Every failure, including a thrown exception, ends as null.
 */
using Google.Cloud.Firestore;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace PetRescueAPP
{
    public class AuthService
    {
        /// <summary>
        /// Every query goes through this handle, and the constructor rejects null.
        /// </summary>
        private readonly FirestoreDb _firestoreDb;
        private const string USERS_COLLECTION = "userApp";

        // Nomes dos campos na coleção do Firestore
        private const string EMAIL_FIELD = "email";
        private const string IS_ACTIVE_FIELD = "is_active";
        private const string PASSWORD_HASH_FIELD = "password_hash";
        private const string NAME_FIELD = "name";
        private const string ROLE_ID_FIELD = "role_id";
        /// <summary>
        /// Field whose numeric value becomes UserData.SqlId.
        /// </summary>
        private const string SQL_ID = "SQLID";

        public AuthService(FirestoreDb firestoreDb)
        {
            _firestoreDb = firestoreDb ?? throw new ArgumentNullException(nameof(firestoreDb));
        }

        /// <summary>
        /// Never throws to the caller. A null email makes Trim throw inside the try, which ends in
        /// null.
        /// </summary>
        public async Task<UserData> AuthenticateUserAsync(string email, string password)
        {
            try
            {
                Console.WriteLine($"Tentando autenticar utilizador: {email}");

                // Normalizar o email (remover espaços)
                email = email.Trim();

                // Primeiro tenta com o email normalizado
                var userData = await TryAuthenticateWithEmail(email, password);

                // Se não encontrar, tenta com aspas
                if (userData == null)
                {
                    string emailWithQuotes = $"\"{email}\"";
                    Console.WriteLine($"Tentando autenticar com email entre aspas: {emailWithQuotes}");
                    userData = await TryAuthenticateWithEmail(emailWithQuotes, password);
                }

                return userData;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro na autenticação: {ex.Message}");
                return null;
            }
        }

        private async Task<UserData> TryAuthenticateWithEmail(string email, string password)
        {
            try
            {
                // Buscar o utilizador pelo email
                var querySnapshot = await _firestoreDb.Collection(USERS_COLLECTION)
                    .WhereEqualTo(EMAIL_FIELD, email)
                    .GetSnapshotAsync();

                // Returning null here lets the caller go on to the quoted variant.
                if (querySnapshot.Count == 0)
                {
                    Console.WriteLine($"Utilizador não encontrado na coleção com email: {email}");
                    return null;
                }

                // Only the first match is checked, so other documents with the same email are
                // ignored.
                var userDoc = querySnapshot.Documents[0];
                var userData = userDoc.ToDictionary();

                Console.WriteLine($"Utilizador encontrado: {userDoc.Id}");

                // Verificar se a conta está ativa
                if (!userData.TryGetValue(IS_ACTIVE_FIELD, out var isActiveObj) ||
                    !(isActiveObj is bool isActive && isActive))
                {
                    // Reached when is_active is missing or holds anything other than boolean true,
                    // so a string "true" also counts as inactive.
                    Console.WriteLine("Utilizador inativo ou campo is_active não encontrado");
                    return null;
                }

                // Verificar a password
                if (!userData.TryGetValue(PASSWORD_HASH_FIELD, out var passwordHashObj) ||
                    !(passwordHashObj is string passwordHash))
                {
                    // The hash must be stored as a string; any other type fails the login before
                    // the password is checked.
                    Console.WriteLine("Hash de password não encontrado ou inválido");
                    return null;
                }

                Console.WriteLine("Verificando password...");
                if (!SecurityHelper.VerifyPassword(password, passwordHash))
                {
                    Console.WriteLine("Password incorreta");
                    return null;
                }

                // Obter dados do utilizador
                var name = userData.TryGetValue(NAME_FIELD, out var nameObj)
                    ? nameObj?.ToString()
                    : "";

                // Firestore returns integers as long, so any other stored type, such as a double,
                // gives 0.
                var roleId = userData.TryGetValue(ROLE_ID_FIELD, out var roleIdObj) && roleIdObj is long
                    ? (int)(long)roleIdObj
                    : 0;

                var sqlId = userData.TryGetValue(SQL_ID, out var sqlIdObj) && sqlIdObj is long
                    ? (int)(long)sqlIdObj
                    : 0;

                var userId = userDoc.Id;

                Console.WriteLine($"Autenticação bem-sucedida para: {name}");
                // Email is the form that matched, so it may still carry the added quotes.
                return new UserData
                {
                    UserId = userId,
                    Email = email,
                    Name = name,
                    RoleId = roleId,
                    SqlId = sqlId
                };
            }
            catch (Exception ex)
            {
                // Any exception from the query or from reading fields becomes null, which sends
                // the caller on to the quoted attempt.
                Console.WriteLine($"Erro ao tentar autenticar com email {email}: {ex.Message}");
                return null;
            }
        }
    }
}
