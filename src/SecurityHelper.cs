/*
 * Turns a string into reversible Triple DES ciphertext in Base64. It checks a password by
 * encrypting it the same way and comparing the result with a stored value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PetRescueAPP
{
    public static class SecurityHelper
    {
        public static string EncryptString(string message)
        {
            byte[] keyArray;
            string key = "YOUR_ENCRYPTION_KEY";
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(message);
            
            using (MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider())
            {
                // The 16-byte MD5 digest of the fixed key is used as a two-key Triple DES key.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                {
                    tdes.Key = keyArray;
                    // With ECB and no IV, the same message always gives the same output, which
                    // VerifyPassword relies on.
                    tdes.Mode = CipherMode.ECB;
                    tdes.Padding = PaddingMode.PKCS7;

                    try
                    {
                        using (ICryptoTransform cTransform = tdes.CreateEncryptor())
                        {
                            byte[] resultArray = cTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                            // '+' and '/' are replaced by letter runs, and VerifyPassword compares
                            // against this substituted form.
                            return Convert.ToBase64String(resultArray).Replace("+", "KKKKKM").Replace("/", "JJJJJM").Replace("\\", "IIIIIM");
                        }
                    }
                    finally
                    {
                        tdes.Clear();
                    }
                }
            }
        }

        public static bool VerifyPassword(string password, string storedHash)
        {
            string encryptedPassword = EncryptString(password);
            return encryptedPassword == storedHash;
        }
    }
}
