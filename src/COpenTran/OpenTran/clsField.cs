using System;

namespace TransModel
{
    /// <summary>
    /// one slot of a tran record: its value, its fixed width (a variable element's maximum), whether
    /// it is numeric and the digits of its length prefix (0 fixed, 2 LL, 3 LLL).
    /// An element made of parts hands each part its share of the value.
    /// </summary>
    public class clsField
    {
        public string value = "";
        public int length;
        public bool isNumeric;
        public int lengthDigits;
        /// <summary>
        /// Empty for plain elements, so SetValue then only sets value.
        /// </summary>
        protected clsField[] m_Parts = new clsField[0];

        public clsField(int iLength, bool bNumeric, int iLengthDigits = 0)
        {
            length = iLength;
            isNumeric = bNumeric;
            lengthDigits = iLengthDigits;
        }

        public void SetValue(string sValue)
        {
            value = sValue;
            int iPos = 0;
            foreach (clsField objPart in m_Parts)
            {
                // Parts take consecutive slices, and once the value runs out the later parts get
                // "". For example, clsTransDateTime given 1210 leaves transTime empty.
                int iLength = Math.Min(objPart.length, sValue.Length - iPos);
                objPart.value = sValue.Substring(iPos, iLength);
                iPos += iLength;
            }
        }
    }
}
