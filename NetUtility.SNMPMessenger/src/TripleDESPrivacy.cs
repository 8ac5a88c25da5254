using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Privacy Algorithm 으로 TripleDES를 이용하는 class
    /// </summary>
    internal class TripleDESPrivacy : PrivacyBase
    {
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

            // The privacy key is localized with the same hash as authentication, using the
            // authoritative engine ID.
            byte[] localPriv = authentication.GetLocalKey(privPassword, usm.AuthoritativeEngineID.OctectValue);
            // Triple DES needs 24 key bytes and 8 pre-IV bytes, while MD5 and SHA-1 give only 16 or
            // 20, so the local key is expanded to 32 bytes first.
            byte[] key = GetKey(localPriv, authentication, usm.AuthoritativeEngineID.OctectValue);
            // The IV comes from the expanded key and the salt sent in PrivacyParameters, so both
            // sides must use the same salt.
            byte[] initializationVector = GetIV(key, usm.PrivacyParameters.OctectValue);

            using (TripleDES des = new TripleDESCryptoServiceProvider())
            {
                des.Key = key.Take(24).ToArray();
                des.IV = initializationVector;

                encryptedData = SymmetricTransform(data, des.CreateEncryptor());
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

            byte[] localPriv = authentication.GetLocalKey(privPassword, usm.AuthoritativeEngineID.OctectValue);
            byte[] key = GetKey(localPriv, authentication, usm.AuthoritativeEngineID.OctectValue);
            byte[] initializationVector = GetIV(key, usm.PrivacyParameters.OctectValue);

            using (TripleDES des = new TripleDESCryptoServiceProvider())
            {
                des.Key = key.Take(24).ToArray();
                des.IV = initializationVector;
                // Zero padding is set only for decryption, so any trailing zero bytes are left on
                // the output and must be removed by the caller.
                des.Padding = PaddingMode.Zeros;

                decryptedData = SymmetricTransform(data, des.CreateDecryptor());
            }

            return decryptedData;
        }

        /// <summary>
        /// PrivacyParameters를 생성하여 User Security Model에 할당합니다.
        /// </summary>
        /// <param name="usm">사용자 보안 정보</param>
        public override void FillPrivacyParameter(UserSecurityModel usm)
        {
            // The first four bytes of the salt are the engine boots count in big-endian order;
            // BitConverter gives little-endian on common platforms, hence the Reverse below. For
            // example, 5 boots becomes 00 00 00 05.
            byte[] engineBootsBytes = BitConverter.GetBytes((int)usm.AuthoritativeEngineBoots.LongValue);
            byte[] privParameters = new byte[8];
            byte[] randomBytes = new byte[4];

            // The last four bytes are random, so salts differ between messages sent within the
            // same boot count.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }

            Array.Copy(engineBootsBytes.Reverse().ToArray(), 0, privParameters, 0, 4);
            Array.Copy(randomBytes, 0, privParameters, 4, 4);

            usm.PrivacyParameters = new Asn1OctetString(privParameters);
        }

        /// <summary>
        /// DES Key를 획득합니다.
        /// </summary>
        /// <param name="localPriv">localPriv</param>
        /// <param name="authentication">사용자 인증</param>
        /// <param name="engineID">사용자 EngindID</param>
        /// <returns></returns>
        private byte[] GetKey(byte[] localPriv, AuthenticationBase authentication, byte[] engineID)
        {
            return ExpandKey(localPriv, 32, authentication, engineID);
        }

        /// <summary>
        /// 초기값을 설정에 필요한 initilization vector를 획득합니다.
        /// </summary>
        /// <param name="localPriv">Local Priv, expanded to 32 bytes</param>
        /// <param name="salt">Salt 값</param>
        /// <returns></returns>
        private byte[] GetIV(byte[] localPriv, byte[] salt)
        {
            // Triple DES works on 8-byte blocks, so the IV is 8 bytes long.
            byte[] iv = new byte[8];   // 64 bits

            // Per http://tools.ietf.org/html/draft-reeder-snmpv3-usm-3desede-00#section-5
            // the IV is pre-IV xored with the salt.
            var preIV = localPriv.Skip(24).Take(8).ToArray();
            for (int i = 0; i < 8; i++)
            {
                // The salt must have at least 8 bytes, or this index throws.
                iv[i] = (byte)(salt[i] ^ preIV[i]);
            }
            return iv;
        }
    }
}
