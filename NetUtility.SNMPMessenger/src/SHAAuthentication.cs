using System.Security.Cryptography;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Authentication Algorithm 으로 SHA를 이용하는 class
    /// </summary>
    internal class SHAAuthentication : AuthenticationBase
    {
        /// <summary>
        /// 암호를 사용하여 Local Key를 획득합니다.
        /// </summary>
        /// <param name="passwordBytes">암호 바이트</param>
        /// <param name="engineID">사용자의 engineID</param>
        /// <returns></returns>
        internal override byte[] GetLocalKey(byte[] passwordBytes, byte[] engineID)
        {
            // Key localization uses SHA-1, so the local key is 20 bytes long.
            byte[] localizingKey = null;

            // A new hash provider is created on each call and disposed after use, so instances of
            // this class hold no shared hash state.
            using (SHA1 sha = new SHA1CryptoServiceProvider())
            {
                localizingKey = GetLocalKey(sha, passwordBytes, engineID);
            }

            return localizingKey;
        }

        /// <summary>
        /// 입력된 정보로 whole message nonce를 획득합니다.
        /// </summary>
        /// <param name="wholeMsg">프로토콜 데이터 단위(PDU)</param>
        /// <param name="authKey">인증 키</param>
        /// <returns></returns>
        public override byte[] GetMessageAuthCode(byte[] wholeMsg, byte[] authKey)
        {
            byte[] authCode = null;

            // The message code uses SHA-1 with the given key; the base class overload does the
            // actual computation.
            using (SHA1 sha = new SHA1CryptoServiceProvider())
            {
                authCode = GetMessageAuthCode(sha, wholeMsg, authKey);
            }

            return authCode;
        }
    }
}
