using System.Security.Cryptography;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Privacy Algorithm 으로 AES - 256을 이용하는 class
    /// </summary>
    internal class AES256Privacy : AESPrivacy
    {
        /// <summary>
        /// 256 bits gives a 32-byte key, which is always longer than an MD5 or SHA-1 local key, so
        /// this size always expands the key.
        /// </summary>
        protected override int KeySize
        {
            get
            {
                return 256;
            }
        }
    }
}
