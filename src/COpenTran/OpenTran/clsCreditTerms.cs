namespace TransModel
{
    /// <summary>
    /// bit 57, n1: the credit terms
    /// </summary>
    public class clsCreditTerms : clsField
    {
        public clsField CreditTerms = new clsField(1, true);

        public clsCreditTerms() : base(1, true)
        {
            // A single part as wide as the whole, so CreditTerms mirrors value.
            m_Parts = new clsField[] { CreditTerms };
        }
    }
}
