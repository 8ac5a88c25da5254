using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Shared AES logic; subclasses supply only the key size in bits.
    /// </summary>
    internal abstract class AESPrivacy : PrivacyBase
    {
        /// <summary>
        /// 키 사이즈
        /// </summary>
        protected abstract int KeySize { get; }

        /// <summary>
        /// 입력된 정보를 이용하여 암호화 합니다.
        /// </summary>
        /// <param name="data">암호화할 데이터</param>
        /// <param name="privPassword">사용자 PrivPassowrd</param>
        /// <param name="authentication">인증 Algorithm</param>
        /// <param name="usm">사용자 보안 정보</param>
        /// <returns></returns>
        public override byte[] Encrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm)
        {
            byte[] encryptedData = null;

            byte[] key = GetKey(privPassword, authentication, usm.AuthoritativeEngineID.OctectValue);
            // Boots and time are truncated to int for the IV; the receiver must build the IV from
            // the same values taken from the message header.
            byte[] initializationVector = GetIV((int)usm.AuthoritativeEngineBoots.LongValue, (int)usm.AuthoritativeEngineTime.LongValue, usm.PrivacyParameters.OctectValue);

            using (Aes aes = new AesCryptoServiceProvider())
            {
                // KeySize is set before Key so the assigned key length matches the chosen size.
                aes.KeySize = this.KeySize;
                aes.Key = key;
                aes.IV = initializationVector;
                // RFC 3826: CFB with a 128-bit feedback and no padding. The last block is padded
                // with zeros for the transform and the ciphertext cut back to the data length.
                aes.Mode = CipherMode.CFB;
                aes.FeedbackSize = 128;
                aes.Padding = PaddingMode.Zeros;

                encryptedData = SymmetricTransform(data, aes.CreateEncryptor()).Take(data.Length).ToArray();
            }

            return encryptedData;
        }

        /// <summary>
        /// 입력된 정보를 이용하여 복호화 합니다.
        /// </summary>
        /// <param name="data">복호화 할 데이터</param>
        /// <param name="privPassword">사용자 PrivPassword</param>
        /// <param name="authentication">인증 Algorithm</param>
        /// <param name="usm">사용자 보안 정보</param>
        /// <returns></returns>
        public override byte[] Decrypt(byte[] data, string privPassword, AuthenticationBase authentication, UserSecurityModel usm)
        {
            byte[] decryptedData = null;

            byte[] key = GetKey(privPassword, authentication, usm.AuthoritativeEngineID.OctectValue);
            byte[] initializationVector = GetIV((int)usm.AuthoritativeEngineBoots.LongValue, (int)usm.AuthoritativeEngineTime.LongValue, usm.PrivacyParameters.OctectValue);

            using (Aes aes = new AesCryptoServiceProvider())
            {
                aes.KeySize = this.KeySize;
                aes.Key = key;
                aes.IV = initializationVector;
                aes.Mode = CipherMode.CFB;
                aes.FeedbackSize = 128;
                // The last partial block is filled with zeros for the transform, and the plaintext
                // cut back to the data length.
                aes.Padding = PaddingMode.Zeros;

                decryptedData = SymmetricTransform(data.Concat(new byte[(16 - data.Length % 16) % 16]).ToArray(), aes.CreateDecryptor()).Take(data.Length).ToArray();
            }

            return decryptedData;
        }

        /// <summary>
        /// PrivacyParameters를 생성하여 User Security Model에 할당합니다.
        /// </summary>
        /// <param name="usm">사용자 보안 정보</param>
        public override void FillPrivacyParameter(UserSecurityModel usm)
        {
            // The AES salt is 8 fully random bytes, which form the second half of the 16-byte IV.
            byte[] privParameters = new byte[8];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(privParameters);
            }

            usm.PrivacyParameters = new Asn1OctetString(privParameters);
        }

        /// <summary>
        /// AES Key를 획득합니다.
        /// </summary>
        /// <param name="privPassword"></param>
        /// <param name="authentication">사용자 인증</param>
        /// <param name="engineID">사용자 EngindID</param>
        /// <returns></returns>
        private byte[] GetKey(string privPassword, AuthenticationBase authentication, byte[] engineID)
        {
            // The key size is given in bits; for example 256 gives 32 bytes.
            int keySize = this.KeySize / 8;

            byte[] localPriv = authentication.GetLocalKey(privPassword, engineID);
            // A SHA-1 key of 20 bytes is enough for AES-128 but not for AES-192 or AES-256, so it
            // is expanded only when it is too short.
            if (localPriv.Length < keySize)
            {
                localPriv = ExpandKey(localPriv, keySize, authentication, engineID);
            }

            // A longer local key is cut down to the AES key length; for example SHA-1 with AES-128
            // keeps 16 of its 20 bytes.
            return localPriv.Take(keySize).ToArray();
        }

        /// <summary>
        /// AES에서 사용하는 Initilizartion Vector를 획득합니다.
        /// </summary>
        /// <param name="engineBoot">Engine Boot</param>
        /// <param name="engineTime">Engine time</param>
        /// <param name="salt">Salt값</param>
        /// <returns></returns>
        /// <remarks>
        /// RFC 3826 Section 3.1.2.1
        /// 16바이트 IV 길이, 유니캐스트 모드인 경우 첫번째 8바이트는 engineBoots + engineTime보다 크지 않아야합니다.
        /// RFC 3826 Section 3.1.2.2 salt, aes의 128비트 blocksize에 맞도록 16바이트 길이가 되어야 합니다.
        /// </remarks>
        private byte[] GetIV(int engineBoot, int engineTime, byte[] salt)
        {
            byte[] iv = new byte[16];

            // IV layout: 4 bytes of boots, then 4 bytes of time, both big-endian, then the 8 salt
            // bytes, making 16 bytes to fill one AES block.
            Array.Copy(BitConverter.GetBytes(engineBoot).Reverse().ToArray(), iv, 4);
            Array.Copy(BitConverter.GetBytes(engineTime).Reverse().ToArray(), 0, iv, 4, 4);
            Array.Copy(salt, 0, iv, 8, 8);

            return iv;
        }
    }
}
