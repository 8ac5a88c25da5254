/*
 * Encrypts and decrypts scoped PDUs with DES, keyed from the privacy password. The password is
 * localized through the supplied authentication's hash, the first 8 bytes becoming the DES key and
 * the next 8, XORed with the 8-byte salt from usm.PrivacyParameters, the IV. Both Encrypt and
 * Decrypt read that salt, so when sending, FillPrivacyParameter has to set it first.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

namespace NetUtility.SNMPMessenger
{
    internal class DESPrivacy : PrivacyBase
    {
        public override byte[] Encrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm)
        {
            byte[] buf = null;

            byte[] localPriv = authentication.GetLocalKey(privPassword, usm.AuthoritativeEngineID.OctectValue);
            byte[] key = GetKey(localPriv);
            byte[] iv = GetIV(localPriv, usm.PrivacyParameters.OctectValue);

            using (DES des = new DESCryptoServiceProvider())
            {
                des.Key = key;
                des.IV = iv;
                buf = SymmetricTransform(data, des.CreateEncryptor());
            }

            return buf;
        }


        public override byte[] Decrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm)
        {
            byte[] buf = null;

            byte[] localPriv = authentication.GetLocalKey(privPassword, usm.AuthoritativeEngineID.OctectValue);
            byte[] key = GetKey(localPriv);
            byte[] iv = GetIV(localPriv, usm.PrivacyParameters.OctectValue);

            using (DES des = new DESCryptoServiceProvider())
            {
                des.Key = key;
                des.IV = iv;
                // With Zeros padding the decryptor removes nothing, so every decrypted byte,
                // including any trailing padding, is returned.
                des.Padding = PaddingMode.Zeros;
                buf = SymmetricTransform(data, des.CreateDecryptor());
            }

            return buf;
        }

        public override void FillPrivacyParameter(UserSecurityModel usm)
        {
            // The engine boots value is cut to an int and, on a little-endian host, reversed into
            // network order: boots 5 gives 00 00 00 05.
            byte[] dataTransform = BitConverter.GetBytes((int)usm.AuthoritativeEngineBoots.LongValue).Reverse().ToArray();
            byte[] localBuf = new byte[8];
            Array.Copy(dataTransform, localBuf, 4);
            byte[] randomBytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // The four random bytes fill the second half, giving the 8-byte salt that GetIV
            // requires.
            Array.Copy(randomBytes, 0, localBuf, 4, 4);

            usm.PrivacyParameters = new Asn1OctetString(localBuf);
        }

        private byte[] GetKey(byte[] localPriv)
        {
            // Takes the first 8 bytes of the localized key; a 16-byte MD5 key leaves bytes 8 to 15
            // for the IV.
            return localPriv.Take(8).ToArray();
        }

        private byte[] GetIV(byte[] localPriv, byte[] salt)
        {
            // Throws ArgumentException unless the salt is exactly 8 bytes long.
            if (salt.Length != 8)
            {
                throw new ArgumentException("salt길이 오류");
            }

            byte[] iv = new byte[8];

            // Needs a localized key of at least 16 bytes; anything shorter leaves localKey too
            // short and the XOR loop throws IndexOutOfRangeException.
            byte[] localKey = localPriv.Skip(8).Take(8).ToArray();

            for (int i = 0; i < 8; i++)
            {
                iv[i] = (byte)(salt[i] ^ localKey[i]);
            }

            return iv;
        }
    }
}
