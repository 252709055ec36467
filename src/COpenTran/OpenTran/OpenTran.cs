/*
 * Converts stored transaction records into text rows and either writes them to a destination file
 * or returns them joined by ';', and also produces a totals XML for a transaction file. SetPath
 * runs first in every entry point: it resolves the working directory and the log file path that
 * every later log call uses. InitializeStartData then loads the retailer number from BLL.Start,
 * which the transaction reader and StatisXml both need. Each record goes from clsTran into a
 * clsISO object, and BuildOpenTranRow turns that object into one row. Every public entry point
 * reports its outcome as a ReturnCode value, where 0 means success and negative values mean
 * errors.
 */
using System;
using System.Linq;

using System.IO;
using System.Configuration;

using EmvTran;
using TransDAL;
using TransModel;
using Utils;
using ModelInsideData;
using PRUtility;

namespace OpenTran
{
    /// <summary>
    /// Result codes returned by OpenTranProc, GetTotalXML and Main, so they also become the process
    /// exit code.
    /// </summary>
    public enum ReturnCode
    {
        OK =0,
        /// <summary>
        /// Returned when the transaction reader or StatisXml reports status -6, or when the
        /// attributes of the source file cannot be read.
        /// </summary>
        TRAN_FILE_NOT_FOUND = -1,
        TRAN_FILE_READ_ERROR = -2,
        OPEN_TRAN_WRITE_ERROR = -3,
        ARGUMENTS_MISSING = -4,
        ARGUMENTS_INVALID = -5,
        TRAN_SERIALIZE_ERROR = -6,
        CREATE_LOG_FILE_ERROR = -7,
        /// <summary>
        /// Returned when BLL.Start sets an error text or returns no StartInfo.
        /// </summary>
        START_DATA_ERROR = -97,
        UNKNOWN_ERROR = -99
	}

    public class COpenTran
    {

        /// <summary>
        /// Set by InitializeStartData; only its RetailerNumber_s is read, and it is handed to the
        /// transaction reader or to StatisXml.
        /// </summary>
        private StartInfo StartData = null;

        private string m_SourceFile = "";
        private string m_DestFile = "";
        private string m_logFile = "";
        /// <summary>
        /// Working directory resolved by SetPath; when not empty, it always ends with a path
        /// separator after SetPath has run.
        /// </summary>
        private string m_WD = "";
        /// <summary>
        /// Directory passed in by the caller; SetPath prefers it over the configured and derived
        /// directories.
        /// </summary>
        private string m_WDParm = "";
        private string m_tranFile = "";

        /// <summary>
        /// Two-argument calls, such as the one in GetTotalXML, bind to this overload because it
        /// needs no omitted optional parameter.
        /// </summary>
        public COpenTran(string destFile, string sourceFile = "")
        {
            m_SourceFile = sourceFile;
            m_DestFile = destFile; 
        }

        /// <summary>
        /// Used by Main; a non-empty WD overrides the WorkingDirectory setting in SetPath.
        /// </summary>
        public COpenTran(string destFile, string sourceFile = "", string WD = "")
        {
            m_SourceFile = sourceFile;
            m_DestFile = destFile;
            m_WDParm = WD;
        }

        /// <summary>
        /// Reads the WorkingDirectory app setting and appends the platform separator if it is
        /// missing, so "C:\Work" becomes "C:\Work\". If the key is absent the value is null, the
        /// Length access throws, and the catch returns "".
        /// </summary>
        public static string WorkingDirectory
        {
            get
            {
                string sWD;
                try
                {
                    sWD = ConfigurationManager.AppSettings["WorkingDirectory"];
                    if (sWD != "" && sWD.Substring(sWD.Length - 1, 1) != "\\" && sWD.Substring(sWD.Length - 1, 1) != "/")
                        if (Utils.Utils.IsWindows)
                            sWD += "\\";
                        else
                            sWD += "/";
                }
                catch
                {
                    sWD = "";
                }
                return sWD;
            }
        }

        /// <summary>
        /// Pass-through for error codes: it writes an "END - Error" line only when a log file path
        /// exists, then returns Ret unchanged so callers can write return RetCodeMng(...).
        /// </summary>
        private int RetCodeMng(int Ret, bool bWriteLog = true)
        {
            if (bWriteLog && !String.IsNullOrEmpty(m_logFile))
                Utils.Utils.FileWriteToLog(m_logFile,"END - Error = " + Ret);
            return Ret;
         }

        /// <summary>
        /// create new instance for BLL.Start and retrieve RetailerNumber
        /// </summary>
        /// <returns></returns>
        private Boolean InitializeStartData(out String err)
        {
            // Either a non-empty error text or a null result counts as failure, so StartData is
            // non-null whenever this returns true.
            err = "";
            BLL.Start st = new BLL.Start();
            StartData = st.GetStartInfo(ref err,m_WD);
            if (err != "" || StartData == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// <param name="Path"> f:\mydirnctory\dir1 </param>
        /// output <param name="dirFrompath"> f:\mydirnctory\dir1 </param>
        /// 
        /// <param name="path"> c:\file.exe </param>
        /// output <param name="dirFromPath"> c:\ </param>
        /// output <param name="filenameFromPath"> file.exe </param>
        /// 
        /// </summary>
        /// 
        private void GetDirAndFileName(String path, out String dirFromPath, out String filenameFromPath, out String err)
        {
            // All outputs start empty, so an empty path gives an empty directory, an empty file
            // name and no error.
            dirFromPath = "";
            filenameFromPath = "";
            err="";
            if (!String.IsNullOrEmpty(path))
            {
                // An existing directory is returned as it is, with no file name; for example
                // "f:\dir1" gives dirFromPath "f:\dir1".
                if (Directory.Exists(path) && ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory))
                { //It's a directory
                    dirFromPath = path;
                }
                else //it's a file return directory with '\' and filename
                {
                    try
                    {
                        // For "c:\file.exe" this gives "c:\". The file name is taken from
                        // m_SourceFile, which is also the path that every caller here passes in.
                        dirFromPath = Path.GetDirectoryName(path);
                        filenameFromPath = Path.GetFileName(m_SourceFile);
                    }
                    catch (Exception e)
                    {
                        // Invalid path characters end up here; the error text is returned to the
                        // caller instead of being thrown.
                        err = e.Message;
                    }
                }
            }
        
        }

        /// <summary>
        /// Must run before anything is logged, because it sets m_logFile. It returns 0 on success
        /// or a ReturnCode value.
        /// </summary>
        private int SetPath()
        {
            //check for working dir
            m_WD = "";
            // The directory is chosen in this order: the caller's WD argument, then the
            // WorkingDirectory setting, then the folder of the source file.
            if (!String.IsNullOrEmpty(m_WDParm))
            {
                m_WD = m_WDParm;
            }
            else
            {
                string sWD = WorkingDirectory;
                if (!String.IsNullOrEmpty(sWD))
                {
                    m_WD = sWD;
                }
            }

            if ((String.IsNullOrEmpty(m_WD)) && (!String.IsNullOrEmpty(m_SourceFile)))
            {
                //get working dir from source file full path
                String err = "";
                // Only the directory is wanted here, so the file name output is discarded.
                GetDirAndFileName(m_SourceFile, out m_WD, out _, out err);
                if (!String.IsNullOrEmpty(err))
                {
                    // m_logFile is not set yet at this point, so the error goes to an OpenTran.log
                    // file relative to the process's current directory.
                    Utils.Utils.FileWriteToLog("OpenTran.log", "Set tran path and file name Error: " + err);
                    return RetCodeMng((int)ReturnCode.ARGUMENTS_INVALID);
                }
            }

            // A trailing separator is added so that file names can be appended directly later on.
            if (!String.IsNullOrEmpty(m_WD) && m_WD.Substring(m_WD.Length - 1, 1) != "\\" && m_WD.Substring(m_WD.Length - 1, 1) != "/")
                if (Utils.Utils.IsWindows)
                    m_WD += "\\";
                else
                    m_WD += "/";

            // With no working directory, logs go to a LOGS folder relative to the current
            // directory.
            String logPath = "LOGS";
            if (!string.IsNullOrEmpty(m_WD))
                logPath = Path.Combine(m_WD,logPath);

            try
            {
                Helper.CreateDir(logPath);
            }
            catch
            {
                // Returned directly without RetCodeMng, because no log file exists yet.
                return ((int)ReturnCode.CREATE_LOG_FILE_ERROR);
            }

            if (logPath.Substring(logPath.Length - 1, 1) != "\\" && logPath.Substring(logPath.Length - 1, 1) != "/")
                if (Utils.Utils.IsWindows)
                    logPath += "\\";
                else
                    logPath += "/";

            // For example, a working directory "D:\Run\" gives "D:\Run\LOGS\OpenTran.log", and
            // "/run/" gives "/run/LOGS/OpenTran.log".
            m_logFile = logPath + "OpenTran.log";

            return 0;
        
        }

        /// <summary>
        /// Returns 0 and the row, or TRAN_SERIALIZE_ERROR with an empty row.
        /// </summary>
        private int BuildOpenTranRow(clsISO isoObj, out String sOpenTran)
        {
            
            // Built outside the try block, so an exception from this constructor reaches the
            // caller's catch and not the serialize error path.
            ISO8583Addition objAdd = new ISO8583Addition(isoObj);
            // Assigned before the try block, so the out value is already empty if a field fails to
            // serialize.
            sOpenTran = "";

            try
            {
                // in OpenTran.expaned new areas are not (Add1Transtype_10n or Add2Transtype_10n)
                //so no need to use them
                sOpenTran = objAdd.GetFixedValue(objAdd.isoObj.mti_00, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.pan_02, objAdd.PAN_02) +
                            objAdd.GetFixedValue(objAdd.isoObj.tranType_03, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.transAmount_04, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.transDateTime_07.transDate, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.transDateTime_07.transTime, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.systemTraceNo_11.fileNo, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.systemTraceNo_11.termNo, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.systemTraceNo_11.termSeq, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.dspMessages_47.zData, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.currency_49, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.creditTerms_57.CreditTerms, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.messageSpecs_59.uid, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.messageSpecs_59.brand, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.messageSpecs_59.solek, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.messageSpecs_59.manpik, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.addendum1Settl_104, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.addendum1_111, "") +
                            objAdd.GetFixedValue(objAdd.isoObj.addendum2_113, "");
                return 0;
            }
            catch(Exception e)
            {
                Utils.Utils.FileWriteToLog(m_logFile, "Get Fixed Value Error: " + e.Message);
                return RetCodeMng((int)ReturnCode.TRAN_SERIALIZE_ERROR);
            }

        }
        /// <summary>
        /// go over the tran file and write to OpenTran file in ans_openTran format
        /// </summary>
        public int OpenTranProc()
        {
            // Shared between both try blocks so that the finally block can close the reader and
            // the writer.
            String er = null;
            clsTran objTran = new clsTran();
            StreamWriter swOpenTran = null;
            try
            {
                // SetPath errors are returned before any logging, because the log path may not
                // exist.
                int setPathRes = SetPath();
                if (setPathRes != 0)
                    return setPathRes;

                Utils.Utils.FileWriteToLog(m_logFile,"START OpenTran");


                Utils.Utils.FileWriteToLog(m_logFile, "Dest File : " + m_DestFile +
                                                        ", Source File : " + m_SourceFile +
                                                        ", Working directory Parm : " + m_WD);

                String err="";
                if (!InitializeStartData(out err))
                {
                    Utils.Utils.FileWriteToLog(m_logFile, err);
                    return RetCodeMng((int)ReturnCode.START_DATA_ERROR);
                }

                //get working dir from source file full path
                String dirFromSourcePath = "";
                String filenameFromSourcePath = "";
                // Any error from this call is ignored; the folder falls back to m_WD when no
                // directory can be taken from the source path.
                GetDirAndFileName(m_SourceFile, out dirFromSourcePath, out filenameFromSourcePath, out err);

                if (!String.IsNullOrEmpty(dirFromSourcePath))
                    objTran.folderName = dirFromSourcePath;
                else if (!String.IsNullOrEmpty(m_WD))
                    objTran.folderName = m_WD;

                // If the source is a directory or is empty, fileName keeps whatever default
                // clsTran has.
                if (!String.IsNullOrEmpty(filenameFromSourcePath))
                    objTran.fileName = filenameFromSourcePath;

                // Exceptions in this setup phase give UNKNOWN_ERROR. The finally block below
                // belongs only to the second try block.
                Utils.Utils.FileWriteToLog(m_logFile, "Tran directory:" + objTran.folderName);

            }
            catch (Exception e)
            {
                Utils.Utils.FileWriteToLog(m_logFile, "Error : " + e.Message);
                return RetCodeMng((int)ReturnCode.UNKNOWN_ERROR);
            }

            try
            {
                if (StartData != null)
                    objTran.retailerNum = StartData.RetailerNumber_s;

                objTran.openR();
                if (objTran.status != 0)
                {
                    // A status of -6 is treated as a missing file; any other non-zero status is
                    // treated as a read error.
                    if (objTran.status == -6)
                    {
                        Utils.Utils.FileWriteToLog(m_logFile, objTran.sException);
                        return RetCodeMng((int)ReturnCode.TRAN_FILE_NOT_FOUND);
                    }

                    Utils.Utils.FileWriteToLog(m_logFile, objTran.sException);
                    return RetCodeMng((int)ReturnCode.TRAN_FILE_READ_ERROR);
                }

                // One clsISO instance is reused and refilled on every read.
                clsISO isoObj = new clsISO();
                int writeRowCtr = 0;
                int readResult = 0;

                do
                {
                    Byte[] isoMessage = null;
                    string sMessage = "";

                    readResult = objTran.readAndConvert(ref sMessage,ref isoMessage,ref isoObj);
                    // A negative result with no message bytes is a failure. Any other non-zero
                    // result just ends the loop after this pass.
                    if (isoMessage == null && readResult < 0)
                    {
                        Utils.Utils.FileWriteToLog(m_logFile, "Read Tran Failed return code: " + readResult +
                                                               ", Exception : " + objTran.sException);
                        return RetCodeMng((int)ReturnCode.TRAN_FILE_READ_ERROR);
                    }

                    // Only a result of 0 produces a row.
                    if (readResult == 0)
                    {
                        String sOpenTran;
                        int rc = BuildOpenTranRow(isoObj,out sOpenTran);
                        if (rc != 0)
                            return rc;


                        // The flag passed is false for the first row and true for later rows.
                        // swOpenTran is kept by reference across calls and closed in the finally
                        // block.
                        if (!Utils.Utils.FileWriteLine(m_DestFile,(writeRowCtr > 0),sOpenTran,ref swOpenTran,ref er))
                        {
                            Utils.Utils.FileWriteToLog(m_logFile, er);
                            return RetCodeMng((int)ReturnCode.OPEN_TRAN_WRITE_ERROR);
                        }

                        writeRowCtr++;
                    }

                } while (readResult == 0);

                // The row count in this log line is the number of records written to m_DestFile.
                Utils.Utils.FileWriteToLog(m_logFile, "SUCCESSFULLY COMPLETED - " + writeRowCtr + " ROWS");

                
              
            }
            catch (Exception e)
            {
                Utils.Utils.FileWriteToLog(m_logFile, "Error : " + e.Message);
                return RetCodeMng((int)ReturnCode.UNKNOWN_ERROR);
            }
            finally
            {
                // Runs on every exit from the second try block, including the early error returns
                // inside it.
                if (objTran != null)
                    objTran.closeR();

                if (swOpenTran != null)
                    swOpenTran.Close();
            }

            return 0;
        }

        /// <summary>
        /// Works in memory: no destination file is touched, and conversion errors are returned
        /// directly without an END log line.
        /// </summary>
        public int OpenTranProc(String sTranData ,out String sOpenTranData)
        {
            sOpenTranData = "";

            try
            {
                // An empty input is rejected before SetPath, so nothing is logged for it.
                if (String.IsNullOrEmpty(sTranData))
                {
                    return (int)ReturnCode.ARGUMENTS_INVALID;
                }

                 int setPathRes = SetPath();
                    if (setPathRes != 0)
                        return setPathRes;

                    String err="";
                if (!InitializeStartData(out err))
                {
                    Utils.Utils.FileWriteToLog(m_logFile, err);
                    return RetCodeMng((int)ReturnCode.START_DATA_ERROR);
                }


                String[] tranArray = null;
                //sTranData comes with ';' as delimiter
                tranArray = sTranData.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (tranArray == null)
                {
                    Utils.Utils.FileWriteToLog(m_logFile, "'sTranData' Parameter is invalid");
                    return (int)ReturnCode.ARGUMENTS_INVALID;
                }

                int readResult = 0;
                String sOpenTran;
                Byte[] isoMessage = null;
                clsISO isoObj = null;

                clsTran objTran = new clsTran();
                // StartData is non-null here because InitializeStartData has already succeeded.
                objTran.retailerNum = StartData.RetailerNumber_s;
                if (!String.IsNullOrEmpty(m_WD))
                    objTran.folderName = m_WD;

                String sDelimiter = "";
                // With more than one record, ';' follows every row, including the last one. "A;B"
                // gives "rowA;rowB;", while a single record gives "rowA" with no delimiter.
                if (tranArray.Length > 1)
                    sDelimiter = ";";

                foreach (string sTran in tranArray)
                {
                    // The first failing record aborts the whole call, so rows already built are
                    // not returned as a result.
                    readResult = objTran.convertTranRecord(sTran, ref isoMessage, ref isoObj);

                    if (readResult != 0)
                    {
                        Utils.Utils.FileWriteToLog(m_logFile, "Convet Tran Failed return code: " + readResult +
                                                               ", Exception : " + objTran.sException);
                        return (int)ReturnCode.TRAN_FILE_READ_ERROR;
                    }

                        
                    int rc = BuildOpenTranRow(isoObj, out sOpenTran);
                    if (rc != 0)
                        return rc;

                    sOpenTranData += sOpenTran + sDelimiter;

                }

                return (int)ReturnCode.OK;
            }
            catch (Exception e)
            {
                Utils.Utils.FileWriteToLog(m_logFile, "OpenTranProc(sTranData) function Exception: " + e.Message);
                return (int)ReturnCode.UNKNOWN_ERROR;
            }

        }

        /// <summary>
        /// Prints usage text, then blocks until a line is read from the console.
        /// </summary>
        private static void WriteCommandLine()
        {
            Console.WriteLine("\n");
            Console.WriteLine("OpenTran.exe");
            Console.WriteLine("Usage : /td=Output file [/ts=Input File] [/wd=Working Directory]");
            Console.WriteLine("Options : ");
            Console.WriteLine("\t/td\tOutePut - Open Tran destination path file");
            Console.WriteLine("\t/ts\tInput   - Source Tran File, default=Current Directory + tran.txt");
            Console.WriteLine("\t/wd\t        - Working Diredtory");
            Console.ReadLine();
        }

       

        /// <summary>
        /// if sourceFile is empty then the function will get the default tran.txt file
        /// return codes:
        /// 1. -1 - unable to get tran file path (tran.txt)
        /// 2. -2 - error geting the totals
        /// 3. 0 - ok
        /// </summary>
        /// <param name="totalXML"></param>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public static int GetTotalXML(out String totalXML,String sourceFile="")
        {
            // Builds a temporary instance, so SetPath and InitializeStartData resolve the
            // directory, log path and retailer number the same way OpenTranProc does. It can also
            // return START_DATA_ERROR (-97) and UNKNOWN_ERROR (-99).
            totalXML = "";
            string err = "";
            try
            {
                COpenTran objOpenTran = new COpenTran("",sourceFile);
                objOpenTran.SetPath();
            
                String filenameFromSourcePath = "";

                try
                {
                    // GetAttributes throws when sourceFile does not exist, and that case is
                    // reported as TRAN_FILE_NOT_FOUND. A directory or an empty sourceFile leaves
                    // the file name empty.
                    if (!String.IsNullOrEmpty(sourceFile) && ((File.GetAttributes(sourceFile) & FileAttributes.Directory) != FileAttributes.Directory)) //It's a file return directory with '\' and filename
                        filenameFromSourcePath = Path.GetFileName(sourceFile);
                }
                catch
                {
                    return (int)ReturnCode.TRAN_FILE_NOT_FOUND;
                }
        

                if (!objOpenTran.InitializeStartData(out err))
                {
                    Utils.Utils.FileWriteToLog(objOpenTran.m_logFile, "GetTotalXML init start error :" + err);
                    return (int)ReturnCode.START_DATA_ERROR;
                }

                // m_WD can come from the folder of sourceFile when neither a WD argument nor the
                // WorkingDirectory setting is given.
                StatisXml xml_obj = new StatisXml(objOpenTran.m_WD, filenameFromSourcePath);

                try
                {
                    int resultCode = 0;
                    totalXML = xml_obj.GetTotalFromTranFile(objOpenTran.StartData.RetailerNumber_s, ref err,ref resultCode);
                    // The -6 check comes before the error text check, so a missing file is
                    // reported as not found even when err is also set.
                    if (resultCode == -6) //file not found
                        return (int)ReturnCode.TRAN_FILE_NOT_FOUND;

                    if(!String.IsNullOrEmpty(err))
                    {
                        Utils.Utils.FileWriteToLog(objOpenTran.m_logFile, "GetTotalXML,GetTotalFromTranFile Failed : (" + resultCode + ")" + err);
                        return (int)ReturnCode.TRAN_FILE_READ_ERROR;
                    }
                }
                catch (Exception e)
                {
                    Utils.Utils.FileWriteToLog(objOpenTran.m_logFile, "GetTotalXML,GetTotalFromTranFile Exception : " + e.Message + (e.InnerException != null ? ", " + e.InnerException : ""));
                    return (int)ReturnCode.TRAN_FILE_READ_ERROR;
                }
            }
            catch
            {
                return (int)ReturnCode.UNKNOWN_ERROR;
            }

            return 0;
        }

        /// <summary>
        /// The value returned here is the process exit code.
        /// </summary>
        static int Main(string[] args)
        {
			string sDestFile;
            string sTranFile;
            string sWD = "";

            try
            {
                // Running with no arguments prints the usage text and waits for Enter before
                // exiting.
                if (args == null || args.Length == 0)
                {
                    WriteCommandLine();
                    return (int)ReturnCode.ARGUMENTS_MISSING;
                }

                // The destination, source and working directory are read through ApplicationArgs;
                // any exception while reading them prints the usage text and returns
                // ARGUMENTS_INVALID.
                ApplicationArgs objApplicationArgs = new ApplicationArgs();
                sDestFile = objApplicationArgs.TranDest;
                sTranFile = objApplicationArgs.TranSource;

                //working directory
                if (objApplicationArgs.isWorkingDirectory(ref sWD) && sWD != "" && sWD.Substring(sWD.Length - 1, 1) != "\\" && sWD.Substring(sWD.Length - 1, 1) != "/")                
                    if (Utils.Utils.IsWindows)
                        sWD += "\\";
                    else
                        sWD += "/";
            }
            catch
            {
                WriteCommandLine();
                return (int)ReturnCode.ARGUMENTS_INVALID;
            }

            try
            {
                Console.WriteLine("OpenTran - Please Wait ...");
                // An empty sWD makes SetPath fall back to the WorkingDirectory setting, then to
                // the folder of the source file.
                COpenTran obj = new COpenTran(sDestFile, sTranFile, sWD);
                return obj.OpenTranProc();

            }
            catch
            {
                return (int)ReturnCode.UNKNOWN_ERROR;
            }
        }

    }
}
