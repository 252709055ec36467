/*
 * Creates a directory and any missing parents; a directory that already exists is left unchanged.
 */
using System.IO;

namespace PRUtility
{
    public class Helper
    {
        public static void CreateDir(string sPath)
        {
            Directory.CreateDirectory(sPath);
        }
    }
}
