/*
 * Builds the Totals XML for a tran file. It opens the file through `clsTran`, converts every
 * record, groups them by transaction type and currency, and writes a count and an amount sum for
 * each group. The reader is closed in a `finally` on every path, including the early returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using TransDAL;
using TransModel;

namespace EmvTran
{
    /// <summary>
    /// sums a tran file into the Totals XML: one Total per transaction type and currency
    /// </summary>
    public class StatisXml
    {
        private string m_WD = "";
        private string m_FileName = "";

        public StatisXml(string sWD, string sFileName)
        {
            m_WD = sWD;
            m_FileName = sFileName;
        }

        /// <summary>
        /// returns "" on failure, with resultCode clsTran's code and err its sException
        /// </summary>
        public string GetTotalFromTranFile(string sRetailerNumber, ref string err, ref int resultCode)
        {
            clsTran objTran = new clsTran();
            objTran.folderName = m_WD;
            // An empty file name keeps `clsTran`'s default `tran.txt`.
            if (!String.IsNullOrEmpty(m_FileName))
                objTran.fileName = m_FileName;
            objTran.retailerNum = sRetailerNumber;

            try
            {
                objTran.openR();
                resultCode = objTran.status;
                if (objTran.status != 0)
                {
                    err = objTran.sException;
                    return "";
                }

                List<clsISO> lstTran = new List<clsISO>();
                string sMessage = "";
                byte[] isoMessage = null;
                clsISO isoObj = null;
                // The loop stops on 1 at end of file or on a negative code. A failure on any
                // record discards the records already collected.
                while ((resultCode = objTran.readAndConvert(ref sMessage, ref isoMessage, ref isoObj)) == 0)
                    lstTran.Add(isoObj);
                if (resultCode < 0)
                {
                    err = objTran.sException;
                    return "";
                }
                // The end-of-file code 1 is reset to 0, so a complete read reports success.
                resultCode = 0;

                XElement xTotals = new XElement("Totals", new XAttribute("RetailerNumber", sRetailerNumber));
                // Ordinal ordering keeps the output the same under every culture. A record without
                // bit 3 or bit 49 groups under "".
                foreach (var objGroup in lstTran.GroupBy(o => new { TranType = o.tranType_03.value, Currency = o.currency_49.value })
                                                .OrderBy(g => g.Key.TranType, StringComparer.Ordinal)
                                                .ThenBy(g => g.Key.Currency, StringComparer.Ordinal))
                {
                    xTotals.Add(new XElement("Total",
                        new XAttribute("TranType", objGroup.Key.TranType),
                        new XAttribute("Currency", objGroup.Key.Currency),
                        new XAttribute("Count", objGroup.Count()),
                        new XAttribute("Amount", objGroup.Sum(o => o.transAmount_04.value == "" ? 0 : long.Parse(o.transAmount_04.value, NumberStyles.None, CultureInfo.InvariantCulture)))));
                }
                return xTotals.ToString();
            }
            finally
            {
                // `closeR` accepts a reader that was never opened, so this also runs after `openR`
                // has failed.
                objTran.closeR();
            }
        }
    }
}
