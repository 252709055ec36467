namespace TransModel
{
    /// <summary>
    /// bit 7, n10: transDate MMDD, transTime hhmmss
    /// </summary>
    public class clsTransDateTime : clsField
    {
        public clsField transDate = new clsField(4, true);
        public clsField transTime = new clsField(6, true);

        public clsTransDateTime() : base(10, true)
        {
            // Parts cover 4 + 6 = 10 digits: 1210143000 gives 1210 and 143000.
            m_Parts = new clsField[] { transDate, transTime };
        }
    }
}
