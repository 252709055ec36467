/*
 * Splits bit 11's 8 digits into fileNo, termNo and termSeq, whose widths of 2, 3 and 3 add up to
 * 8. For example, "01002017" gives "01", "002" and "017".
 */
namespace TransModel
{
    /// <summary>
    /// bit 11, n8: fileNo, termNo, termSeq
    /// </summary>
    public class clsSystemTraceNo : clsField
    {
        public clsField fileNo = new clsField(2, true);
        public clsField termNo = new clsField(3, true);
        public clsField termSeq = new clsField(3, true);

        public clsSystemTraceNo() : base(8, true)
        {
            m_Parts = new clsField[] { fileNo, termNo, termSeq };
        }
    }
}
