/*
 * Fixes the key size reported to the AESPrivacy base at 128 bits.
 */
using System.Security.Cryptography;

namespace NetUtility.SNMPMessenger
{
    internal class AES128Privacy : AESPrivacy
    {
        protected override int KeySize
        {
            get { return 128; }
        }
    }
}
