/*
 * Deserialises `StartInfo.xml` from the working directory into a `StartInfo`, turning every
 * failure into a null result plus an error message.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using ModelInsideData;

namespace BLL
{
    public class Start
    {
        /// <summary>
        /// read StartInfo.xml in the working directory; null with err set when it can't
        /// </summary>
        public StartInfo GetStartInfo(ref string err, string sWD)
        {
            // A null working directory becomes "", so the file is looked up relative to the
            // current directory.
            string sFile = Path.Combine(sWD ?? "", "StartInfo.xml");
            try
            {
                using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer objSerializer = new XmlSerializer(typeof(StartInfo));
                    return (StartInfo)objSerializer.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                // A missing file, a locked file and malformed XML all end up here.
                err = "Read start file " + sFile + " Error: " + e.Message;
                return null;
            }
        }
    }
}
