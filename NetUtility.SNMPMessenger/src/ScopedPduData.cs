/*
 * Holds the scoped PDU in one of two forms, plaintext or encrypted; each SetValue overload clears
 * the other form, so at most one is set at a time.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class ScopedPduData : Asn1Type
    {
        public void SetValue(ScopedPDU value)
        {
            this.PlainText = value;
            this.EncryptedPDU = null;
        }

        public void SetValue(Asn1OctetString value)
        {
            this.EncryptedPDU = value;
            this.PlainText = null;
        }

        /// <summary>
        /// Returns the encrypted form whenever PlainText is null, so it yields null when neither
        /// form has been set.
        /// </summary>
        public Asn1Type ChoiceValue
        {
            get
            {
                if (this.PlainText == null)
                {
                    return this.EncryptedPDU;
                }
                else
                {
                    return this.PlainText;
                }
            }
        }


        public ScopedPDU PlainText { get; private set; }
        public Asn1OctetString EncryptedPDU { get; private set; }
    }
}
