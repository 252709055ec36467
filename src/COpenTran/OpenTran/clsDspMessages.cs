namespace TransModel
{
    /// <summary>
    /// bit 47, LLL ..40: the display message
    /// </summary>
    public class clsDspMessages : clsField
    {
        public clsField zData = new clsField(40, false);

        public clsDspMessages() : base(40, false, 3)
        {
            // zData takes the whole value, up to 40 characters; a shorter value is not padded
            // here.
            m_Parts = new clsField[] { zData };
        }
    }
}
