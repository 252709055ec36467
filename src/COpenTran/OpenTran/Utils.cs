using System;
using System.IO;

namespace Utils
{
    public class Utils
    {
        public static bool IsWindows
        {
            get
            {
                return OperatingSystem.IsWindows();
            }
        }

        /// <summary>
        /// append a time-stamped line to the log file; never throws, it is called from catch blocks
        /// </summary>
        public static void FileWriteToLog(string sFile, string sText)
        {
            try
            {
                // Local time. AppendAllText creates the file but not its directory, so a missing
                // directory loses the line silently.
                File.AppendAllText(sFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sText + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// write a line to sFile, opening sw on the first call
        /// </summary>
        public static bool FileWriteLine(string sFile, bool bAppend, string sLine, ref StreamWriter sw, ref string err)
        {
            try
            {
                // The caller owns sw and must close it. bAppend and sFile only matter on the first
                // call, which opens the file.
                if (sw == null)
                    sw = new StreamWriter(sFile, bAppend);
                sw.WriteLine(sLine);
                return true;
            }
            catch (Exception e)
            {
                err = "Write to " + sFile + " failed: " + e.Message;
                return false;
            }
        }
    }
}
