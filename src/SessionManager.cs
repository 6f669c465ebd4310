/*
 * Keeps the signed-in user's name, two identifiers, email and sign-in time in the platform's
 * secure storage, so a session survives app restarts. CreateSessionAsync writes all five values,
 * the getters each read one back, and EndSession removes them. A session counts as active based on
 * the stored name alone.
 */
using Microsoft.Maui.Storage;


namespace PetRescueAPP
{
    public static class SessionManager
    {
        /// <summary>
        /// Create, the getters and EndSession share these keys. Renaming one leaves values stored
        /// under the old key behind.
        /// </summary>
        private const string USER_KEY = "utilizador";
        private const string USER_ID_KEY = "utilizador_id";
        private const string USER_EMAIL_KEY = "utilizador_email";
        private const string SQL_ID_KEY = "sql_id";
        private const string SESSION_TIMESTAMP_KEY = "session_timestamp";

        /// <summary>
        /// The writes run one after another, so if one fails, the keys already written stay stored.
        /// The timestamp is UTC in round-trip "o" format.
        /// </summary>
        public static async Task CreateSessionAsync(string userName, string userId, string userEmail, int sqlId)
        {
            await SecureStorage.Default.SetAsync(USER_KEY, userName);
            await SecureStorage.Default.SetAsync(USER_ID_KEY, userId);
            await SecureStorage.Default.SetAsync(USER_EMAIL_KEY, userEmail);
            await SecureStorage.Default.SetAsync(SQL_ID_KEY, sqlId.ToString());
            await SecureStorage.Default.SetAsync(SESSION_TIMESTAMP_KEY, DateTime.UtcNow.ToString("o"));

            Console.WriteLine($"Criando sessão com sqlId: {sqlId}");
        }

        public static async Task<bool> IsSessionActiveAsync()
        {
            var user = await SecureStorage.Default.GetAsync(USER_KEY);
            // A missing or empty name means no session, whatever the other keys hold.
            return !string.IsNullOrEmpty(user);
        }

        public static async Task<string?> GetCurrentUserNameAsync()
        {
            return await SecureStorage.Default.GetAsync(USER_KEY);
        }

        public static async Task<string?> GetCurrentUserIdAsync()
        {
            return await SecureStorage.Default.GetAsync(USER_ID_KEY);
        }

        public static async Task<string?> GetCurrentUserEmailAsync()
        {
            return await SecureStorage.Default.GetAsync(USER_EMAIL_KEY);
        }

        public static async Task<int> GetCurrentUserSqlIdAsync()
        {
            // A stored "42" gives 42, while a missing or non-numeric value gives 0.
            return int.TryParse(await SecureStorage.Default.GetAsync(SQL_ID_KEY), out int sqlId) ? sqlId : 0;
        }

        /// <summary>
        /// Removes every key that CreateSessionAsync writes, so IsSessionActiveAsync then returns
        /// false.
        /// </summary>
        public static void EndSession()
        {
            SecureStorage.Default.Remove(USER_KEY);
            SecureStorage.Default.Remove(USER_ID_KEY);
            SecureStorage.Default.Remove(USER_EMAIL_KEY);
            SecureStorage.Default.Remove(SQL_ID_KEY);
            SecureStorage.Default.Remove(SESSION_TIMESTAMP_KEY);
        }
    }
}
