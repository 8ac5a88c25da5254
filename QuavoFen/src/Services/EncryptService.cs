/*
 * Encrypts and decrypts strings symmetrically with TripleDES in ECB mode with PKCS7 padding. The
 * key is the MD5 digest of the static hash field. encrypt returns Base64 text and decrypt reverses
 * it. Both methods derive the key the same way, so text decrypts only with the same hash value it
 * was encrypted with.
 */
using System.Security.Cryptography;
using System.Text;

namespace QuavoFen.Services
{
    public static class EncryptService
    {
        private static string hash = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string encrypt(string originalText)
        {
            // UTF8 인코드 적용
            byte[] originalByte = Encoding.UTF8.GetBytes(originalText);
            byte[] encoded;
            using (var provider = new MD5CryptoServiceProvider())
            {
                // Step 2. Create byte array of password with hash as Key
                var keyArray = provider.ComputeHash(Encoding.UTF8.GetBytes(hash));

                using (var tdes = new TripleDESCryptoServiceProvider { Key = keyArray, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
                {
                    var transform = tdes.CreateEncryptor();
                    // Padding rounds up to whole 8-byte blocks: 5 bytes of UTF-8 become 8 bytes
                    // (12 Base64 characters), and exactly 8 bytes become 16 (24 characters).
                    encoded = transform.TransformFinalBlock(originalByte, 0, originalByte.Length);
                    return Convert.ToBase64String(encoded, 0, encoded.Length);
                }
            }
        }
        public static string decrypt(string encryptedText)
        {
            // Input that is not Base64 throws FormatException here; a different key or altered
            // ciphertext usually fails padding removal with a CryptographicException.
            byte[] encodedByte = Convert.FromBase64String(encryptedText);
            byte[] decoded;

            using (var provider = new MD5CryptoServiceProvider())
            {
                // Step 2. Create byte array of password with hash as Key
                var keyArray = provider.ComputeHash(Encoding.UTF8.GetBytes(hash));

                using (var tdes = new TripleDESCryptoServiceProvider { Key = keyArray, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
                {
                    var transform = tdes.CreateDecryptor();
                    decoded = transform.TransformFinalBlock(encodedByte, 0, encodedByte.Length);
                    return Encoding.UTF8.GetString(decoded);
                }
            }
        }
    }
}
