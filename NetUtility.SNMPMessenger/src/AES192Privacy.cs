/*
 * Specializes AESPrivacy for 192-bit keys by overriding only its KeySize property.
 */
namespace NetUtility.SNMPMessenger {
    class AES192Privacy : AESPrivacy {
        protected override int KeySize { get { return 192; } }
    }
}
