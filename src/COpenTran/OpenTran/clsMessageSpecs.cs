/*
 * Splits bit 59's 23 characters into four parts: a 20-character uid, then one character each for
 * brand, solek and manpik. The part widths add up to the base width of 23.
 */
namespace TransModel
{
    /// <summary>
    /// bit 59, 23: uid, brand, solek, manpik
    /// </summary>
    public class clsMessageSpecs : clsField
    {
        public clsField uid = new clsField(20, false);
        public clsField brand = new clsField(1, true);
        public clsField solek = new clsField(1, true);
        public clsField manpik = new clsField(1, true);

        public clsMessageSpecs() : base(23, false)
        {
            // The order of the parts sets the offsets `SetValue` uses: uid 0-19, brand 20, solek
            // 21, manpik 22.
            m_Parts = new clsField[] { uid, brand, solek, manpik };
        }
    }
}
