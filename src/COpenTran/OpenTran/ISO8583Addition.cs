using System;

using TransModel;

namespace EmvTran
{
    /// <summary>
    /// writes the slots of a clsISO at their fixed OpenTran width
    /// </summary>
    public class ISO8583Addition
    {
        public clsISO isoObj;

        public ISO8583Addition(clsISO objISO)
        {
            isoObj = objISO;
        }

        /// <summary>
        /// the PAN with every digit but the first 6 and the last 4 replaced by '*'
        /// </summary>
        public string PAN_02
        {
            get
            {
                string sPan = isoObj.pan_02.value;
                // Ten digits or fewer leave nothing between the kept 6 and 4, so the PAN is
                // returned as is.
                if (sPan.Length <= 10)
                    return sPan;
                // A 19-digit PAN keeps 6 + 4 digits and masks 9.
                return sPan.Substring(0, 6) + new string('*', sPan.Length - 10) + sPan.Substring(sPan.Length - 4);
            }
        }

        /// <summary>
        /// sValue, or the field's own value when sValue is empty, at the field's width:
        /// numeric right-aligned and filled with '0', the others left-aligned and filled with spaces
        /// </summary>
        public string GetFixedValue(clsField field, string sValue)
        {
            if (String.IsNullOrEmpty(sValue))
                sValue = field.value;
            if (field.isNumeric)
                return sValue.PadLeft(field.length, '0');
            return sValue.PadRight(field.length, ' ');
        }
    }
}
