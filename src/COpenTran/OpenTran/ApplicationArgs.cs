/*
 * Reads `/td=`, `/ts=` and `/wd=` from the process's own command line, matching prefixes
 * case-insensitively and ignoring anything else. When an option is repeated, the last one wins.
 */
using System;

namespace PRUtility
{
    /// <summary>
    /// the process's own command line: /td=Output file [/ts=Input File] [/wd=Working Directory]
    /// </summary>
    public class ApplicationArgs
    {
        private string m_TranDest = "";
        private string m_TranSource = "";
        /// <summary>
        /// Null rather than "" means an empty `/wd=` still counts as given, and
        /// `isWorkingDirectory` then returns true with "".
        /// </summary>
        private string m_WD = null;

        public ApplicationArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            // The loop starts at 1 because element 0 of `GetCommandLineArgs` is the program
            // itself.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("/td=", StringComparison.OrdinalIgnoreCase))
                    m_TranDest = args[i].Substring(4);
                else if (args[i].StartsWith("/ts=", StringComparison.OrdinalIgnoreCase))
                    m_TranSource = args[i].Substring(4);
                else if (args[i].StartsWith("/wd=", StringComparison.OrdinalIgnoreCase))
                    m_WD = args[i].Substring(4);
            }
        }

        public string TranDest
        {
            get
            {
                // Only the destination is checked, and only when it is read, so a missing `/td=`
                // shows up as an `ArgumentException` at that point.
                if (String.IsNullOrEmpty(m_TranDest))
                    throw new ArgumentException("/td= is missing");
                return m_TranDest;
            }
        }

        public string TranSource
        {
            get
            {
                return m_TranSource;
            }
        }

        public bool isWorkingDirectory(ref string sWD)
        {
            if (m_WD == null)
                return false;
            sWD = m_WD;
            return true;
        }
    }
}
