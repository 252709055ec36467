namespace ModelInsideData
{
    /// <summary>
    /// the start file, StartInfo.xml in the working directory
    /// </summary>
    public class StartInfo
    {
        /// <summary>
        /// XmlSerializer maps this to the element of the same name in StartInfo.xml.
        /// </summary>
        public string RetailerNumber_s { get; set; }
    }
}
