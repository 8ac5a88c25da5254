/*
 * Defines the privacy protocol contract: encrypt, decrypt and fill the salt in a USM header.
 * SymmetricTransform pushes a whole buffer through any encryptor or decryptor, and ExpandKey
 * lengthens a localized key by localizing it again and again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Privacy에 대한 프로토콜 정보를 제공합니다 (AES128 , DES)
    /// </summary>
    internal abstract class PrivacyBase
    {
        public abstract byte[] Encrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm);

        public abstract byte[] Decrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm);

        public abstract void FillPrivacyParameter(UserSecurityModel usm);

        protected byte[] SymmetricTransform(byte[] data, ICryptoTransform transform)
        {
            byte[] buf = null;

            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream(data);
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                {
                    // The CryptoStream now owns the memory stream and disposes it with itself;
                    // clearing ms keeps the finally block from disposing it a second time, yet
                    // still lets it dispose the stream if the CryptoStream constructor throws.
                    ms = null;
                    List<byte> byteList = new List<byte>();

                    int tryResult;
                    // Reads one byte at a time until the end of stream; the final block and its
                    // padding are handled when the last read reaches the end.
                    while ((tryResult = cs.ReadByte()) != -1)
                    {
                        byteList.Add((byte)tryResult);
                    }
                    buf = byteList.ToArray();
                }
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                }
            }

            return buf;
        }

        /// <summary>
        /// Appends chained localizations of the key until byteCount bytes exist and then truncates.
        /// Example: a 16-byte key with byteCount 32 adds one 16-byte localization, so the loop
        /// never runs. Each round re-stretches the previous localized key as if it were a password.
        /// </summary>
        protected byte[] ExpandKey(byte[] key, int byteCount, AuthenticationBase authentication, byte[] engineID)
        {
            List<byte> expandedKey = new List<byte>(key);
            byte[] localKey = authentication.GetLocalKey(key, engineID);
            expandedKey.AddRange(localKey);

            while (expandedKey.Count < byteCount)
            {
                localKey = authentication.GetLocalKey(localKey, engineID);
                expandedKey.AddRange(localKey);
            }

            return expandedKey.Take(byteCount).ToArray();

        }
    }
}
