/*
 * Reads a tran file line by line and parses each line into a `clsISO`. Callers call `openR`, check
 * `status`, call `readAndConvert` until it stops returning 0, then call `closeR`. `status` and
 * `sException` are shared state that callers read after a failure. `convertTranRecord` also works
 * alone on a single string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using TransModel;

namespace TransDAL
{
    /// <summary>
    /// reads the tran file, one ISO 8583 message a line, and converts its records to clsISO
    /// return codes: 0 ok, 1 end of file, -1 read error, -2 invalid record, -6 tran file not found
    /// </summary>
    public class clsTran
    {
        public string folderName = "";
        public string fileName = "tran.txt";
        public string retailerNum = "";
        public int status = 0;
        public string sException = "";

        /// <summary>
        /// Stays null until `openR` succeeds. Called before that, `readAndConvert` fails inside its
        /// try and returns -1.
        /// </summary>
        private StreamReader m_Reader = null;

        public void openR()
        {
            string sPath = Path.Combine(folderName ?? "", fileName);
            try
            {
                // A missing file is reported through `status` without an exception, so callers can
                // tell -6 apart from -1.
                if (!File.Exists(sPath))
                {
                    status = -6;
                    sException = "Tran file not found: " + sPath;
                    return;
                }
                m_Reader = new StreamReader(sPath, Encoding.ASCII);
                status = 0;
            }
            catch (Exception e)
            {
                status = -1;
                sException = "Open tran file " + sPath + " Error: " + e.Message;
            }
        }

        public int readAndConvert(ref string sMessage, ref byte[] isoMessage, ref clsISO isoObj)
        {
            try
            {
                sMessage = m_Reader.ReadLine();
            }
            catch (Exception e)
            {
                isoMessage = null;
                sException = "Read tran file Error: " + e.Message;
                return -1;
            }

            // At end of file `ReadLine` gives null; `sMessage` is reset to "" and 1 is returned.
            if (sMessage == null)
            {
                sMessage = "";
                return 1;
            }
            return convertTranRecord(sMessage, ref isoMessage, ref isoObj);
        }

        /// <summary>
        /// MTI, primary bitmap, secondary bitmap when bit 1 is set, then each element whose bit is set
        /// </summary>
        public int convertTranRecord(string sTran, ref byte[] isoMessage, ref clsISO isoObj)
        {
            // Cleared first, so a failed record leaves `isoMessage` null; `isoObj` keeps its
            // previous value on failure.
            isoMessage = null;
            try
            {
                clsISO objISO = new clsISO();
                int iPos = 0;
                objISO.mti_00.SetValue(TakeChars(sTran, ref iPos, 4));

                string sBitmap = TakeChars(sTran, ref iPos, 16);
                // When bit 1 is set, a second 16 hex digits follow, which extends the bits read
                // from 64 to 128.
                if (IsBitSet(sBitmap, 1))
                    sBitmap += TakeChars(sTran, ref iPos, 16);

                // Starts at bit 2 because bit 1 is only the secondary-bitmap flag.
                for (int iBit = 2; iBit <= sBitmap.Length * 4; iBit++)
                {
                    if (!IsBitSet(sBitmap, iBit))
                        continue;

                    clsField objElement = objISO.GetElement(iBit);
                    if (objElement == null)
                        throw new FormatException("bit " + iBit + " is not in the format");

                    int iLength = objElement.length;
                    if (objElement.lengthDigits > 0)
                    {
                        // The LL or LLL prefix gives the actual length. `NumberStyles.None`
                        // rejects signs and spaces with a `FormatException`, which ends in -2.
                        iLength = int.Parse(TakeChars(sTran, ref iPos, objElement.lengthDigits), NumberStyles.None, CultureInfo.InvariantCulture);
                        if (iLength > objElement.length)
                            throw new FormatException("bit " + iBit + " length " + iLength + " is over its maximum " + objElement.length);
                    }
                    // Characters left after the last element are not checked.
                    objElement.SetValue(TakeChars(sTran, ref iPos, iLength));
                }

                isoMessage = Encoding.ASCII.GetBytes(sTran);
                isoObj = objISO;
                return 0;
            }
            catch (Exception e)
            {
                sException = "Invalid tran record: " + e.Message;
                return -2;
            }
        }

        public void closeR()
        {
            if (m_Reader != null)
                m_Reader.Close();
            m_Reader = null;
        }

        private static bool IsBitSet(string sBitmap, int iBit)
        {
            // Bits are numbered from 1, starting at the most significant bit of the first hex
            // digit. For bit 5, the digit index is (5-1)/4 = 1 and the mask is 8 >> 0 = 8, so
            // "08..." has bit 5 set. A non-hex digit throws, and the record is rejected with -2.
            int iDigit = Convert.ToInt32(sBitmap.Substring((iBit - 1) / 4, 1), 16);
            return (iDigit & (8 >> ((iBit - 1) % 4))) != 0;
        }

        private static string TakeChars(string sTran, ref int iPos, int iLength)
        {
            // Checked here so a short record fails with the record's length and the position
            // needed, rather than a generic `Substring` error.
            if (iPos + iLength > sTran.Length)
                throw new FormatException("the record ends at " + sTran.Length + ", before position " + (iPos + iLength));
            string sChars = sTran.Substring(iPos, iLength);
            iPos += iLength;
            return sChars;
        }
    }
}
