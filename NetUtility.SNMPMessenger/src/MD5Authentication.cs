/*
 * Binds the shared RFC 3414 helpers to MD5. Each call creates an MD5 instance, passes it to the
 * base-class routine and disposes it afterwards, so no hash state carries over between calls.
 */
using System.Security.Cryptography;

namespace NetUtility.SNMPMessenger
{
    internal class MD5Authentication : AuthenticationBase
    {
        /// <summary>
        /// With MD5 the localized key is 16 bytes long, exactly what DESPrivacy splits into key and
        /// IV material.
        /// </summary>
        internal override byte[] GetLocalKey(byte[] passwordBytes, byte[] engineID)
        {
            byte[] retValue = null;
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                retValue = GetLocalKey(md5, passwordBytes, engineID);
            }

            return retValue;
        }

        public override byte[] GetMessageAuthCode(byte[] wholeMsg, byte[] authKey)
        {
            byte[] retValue = null;
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                retValue = GetMessageAuthCode(md5, wholeMsg, authKey);
            }
            return retValue;
        }
    }
}
