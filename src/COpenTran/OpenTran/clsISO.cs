/*
 * Holds one parsed record as a fixed set of `clsField` slots and maps bitmap bit numbers to them.
 * `clsTran.convertTranRecord` asks `GetElement` for each set bit and fills the slot it gets back.
 * Composite slots split their value into parts when it is set.
 */
namespace TransModel
{
    /// <summary>
    /// one parsed tran record; every element exists, empty when its bit is absent
    /// </summary>
    public class clsISO
    {
        /// <summary>
        /// The MTI has no bit number; `convertTranRecord` fills it directly from the first 4
        /// characters.
        /// </summary>
        public clsField mti_00 = new clsField(4, true);
        /// <summary>
        /// The PAN is LL-prefixed with a maximum of 19, so a prefix of 20 is rejected.
        /// </summary>
        public clsField pan_02 = new clsField(19, false, 2);
        public clsField tranType_03 = new clsField(6, true);
        public clsField transAmount_04 = new clsField(12, true);
        public clsTransDateTime transDateTime_07 = new clsTransDateTime();
        public clsSystemTraceNo systemTraceNo_11 = new clsSystemTraceNo();
        public clsDspMessages dspMessages_47 = new clsDspMessages();
        public clsField currency_49 = new clsField(3, true);
        public clsCreditTerms creditTerms_57 = new clsCreditTerms();
        public clsMessageSpecs messageSpecs_59 = new clsMessageSpecs();
        public clsField addendum1Settl_104 = new clsField(40, false, 3);
        public clsField addendum1_111 = new clsField(40, false, 3);
        public clsField addendum2_113 = new clsField(40, false, 3);

        /// <summary>
        /// the data element of a bitmap bit; null when the format does not know the bit
        /// </summary>
        public clsField GetElement(int iBit)
        {
            // Bit 1 is missing on purpose: it only flags the secondary bitmap and is handled by
            // `convertTranRecord`.
            switch (iBit)
            {
                case 2: return pan_02;
                case 3: return tranType_03;
                case 4: return transAmount_04;
                case 7: return transDateTime_07;
                case 11: return systemTraceNo_11;
                case 47: return dspMessages_47;
                case 49: return currency_49;
                case 57: return creditTerms_57;
                case 59: return messageSpecs_59;
                case 104: return addendum1Settl_104;
                case 111: return addendum1_111;
                case 113: return addendum2_113;
                // A null result makes `convertTranRecord` reject the record as using a bit outside
                // the format.
                default: return null;
            }
        }
    }
}
