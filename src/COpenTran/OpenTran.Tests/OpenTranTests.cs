/*
 * Runs the OpenTran program as a child process and drives its public API to check that tran files
 * convert to fixed-width rows, that totals come out as XML and that each failure gives its own
 * return code. Each test builds a fresh temporary working directory from the example files next to
 * the test assembly. `RunOpenTran` starts `OpenTran.dll` through `dotnet` and hands back its exit
 * code. The tests compare these against `ReturnCode` values and against the `Rows` text.
 */
using System;
using System.Diagnostics;
using System.IO;

using OpenTran;
using TransDAL;
using TransModel;
using Xunit;

namespace OpenTran.Tests
{
    public class OpenTranTests
    {
        /// <summary>
        /// Read once, when the type is first used, from the example file next to the test assembly.
        /// Every working directory gets a copy of these records as `tran.txt`.
        /// </summary>
        private static readonly string[] Records = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "example", "tran.txt"));

        // example/tran.txt: a record with a secondary bitmap and LL and LLL elements, one with a 19-digit PAN, one with no PAN
        private static readonly string[] Rows =
        {
            "0200458012******9012   000000000000001500121014300001002017" + "APPROVED".PadRight(40) + "3761A1B2C3D4E5F6G7H8I9J0213"
                + "SETTL".PadRight(40) + "ADD1".PadRight(40) + "ADD2".PadRight(40),
            "0200532610*********0123000000000000001000121015050001002018" + "".PadRight(40) + "3760" + "".PadRight(20) + "000" + "".PadRight(120),
            "0200" + "".PadRight(19) + "200000000000000700121016000001002019" + "".PadRight(40) + "3760" + "".PadRight(20) + "000" + "".PadRight(120)
        };

        /// <summary>
        /// Each call makes a new directory, so tests never share files. A false flag leaves out
        /// `StartInfo.xml` or `tran.txt` so that a missing-file error can be produced.
        /// </summary>
        private static string NewWorkingDirectory(bool bStartFile = true, bool bTranFile = true)
        {
            string sWD = Directory.CreateTempSubdirectory("OpenTran").FullName;
            if (bStartFile)
                File.Copy(Path.Combine(AppContext.BaseDirectory, "example", "StartInfo.xml"), Path.Combine(sWD, "StartInfo.xml"));
            if (bTranFile)
                File.WriteAllLines(Path.Combine(sWD, "tran.txt"), Records);
            return sWD;
        }

        private static int RunOpenTran(params string[] args)
        {
            // Input and output are redirected so that the child never waits on the console and its
            // output never reaches the test runner.
            ProcessStartInfo objStart = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            objStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "OpenTran.dll"));
            foreach (string sArg in args)
                objStart.ArgumentList.Add(sArg);
            using (Process objProcess = Process.Start(objStart))
            {
                // Closing stdin at once means a read from the console ends instead of blocking.
                objProcess.StandardInput.Close();
                // Output is read to the end before `WaitForExit`, so a full pipe buffer cannot
                // block the child while the test waits for it.
                objProcess.StandardOutput.ReadToEnd();
                objProcess.WaitForExit();
                // The cast to sbyte means a negative code that the OS reports as an 8-bit status,
                // such as 250, comes back as -6.
                return (sbyte)objProcess.ExitCode;
            }
        }

        [Fact]
        public void MainConvertsTranFileToRows()
        {
            string sWD = NewWorkingDirectory();
            string sDest = Path.Combine(sWD, "out.txt");

            Assert.Equal((int)ReturnCode.OK, RunOpenTran("/td=" + sDest, "/ts=" + Path.Combine(sWD, "tran.txt")));

            Assert.Equal(Rows, File.ReadAllLines(sDest));
            // The log is expected under a `LOGS` subfolder of the working directory, with the row
            // count in its last line.
            Assert.EndsWith("SUCCESSFULLY COMPLETED - 3 ROWS", File.ReadAllText(Path.Combine(sWD, "LOGS", "OpenTran.log")).TrimEnd());
        }

        [Fact]
        public void MainTakesWorkingDirectoryAndReportsErrors()
        {
            string sWD = NewWorkingDirectory();
            string sDest = Path.Combine(sWD, "out.txt");
            // Without `/ts=`, the tran file is expected to be `tran.txt` in the `/wd=` directory.
            Assert.Equal((int)ReturnCode.OK, RunOpenTran("/td=" + sDest, "/wd=" + sWD));
            Assert.Equal(3, File.ReadAllLines(sDest).Length);

            Assert.Equal((int)ReturnCode.ARGUMENTS_MISSING, RunOpenTran());
            // `/wd=` alone is rejected because `/td=` is required; `ApplicationArgs.TranDest`
            // throws when it is absent.
            Assert.Equal((int)ReturnCode.ARGUMENTS_INVALID, RunOpenTran("/wd=" + sWD));
            Assert.Equal((int)ReturnCode.START_DATA_ERROR, RunOpenTran("/td=" + sDest, "/wd=" + NewWorkingDirectory(bStartFile: false)));
            Assert.Equal((int)ReturnCode.TRAN_FILE_NOT_FOUND, RunOpenTran("/td=" + sDest, "/wd=" + NewWorkingDirectory(bTranFile: false)));

            // The second line is too short to hold an MTI and a 16-digit bitmap, so its conversion
            // fails after a good first record.
            File.WriteAllText(Path.Combine(sWD, "tran.txt"), Records[0] + "\n0200XYZ\n");
            Assert.Equal((int)ReturnCode.TRAN_FILE_READ_ERROR, RunOpenTran("/td=" + sDest, "/wd=" + sWD));
        }

        [Fact]
        public void OpenTranProcConvertsRecordsInString()
        {
            COpenTran objOpenTran = new COpenTran("", "", NewWorkingDirectory(bTranFile: false));
            string sRows;

            // Records are joined with ';'. With two records, each output row is followed by ';'.
            // The single-record call below expects no trailing ';'.
            Assert.Equal((int)ReturnCode.OK, objOpenTran.OpenTranProc(Records[0] + ";" + Records[2], out sRows));
            Assert.Equal(Rows[0] + ";" + Rows[2] + ";", sRows);

            Assert.Equal((int)ReturnCode.OK, objOpenTran.OpenTranProc(Records[1], out sRows));
            Assert.Equal(Rows[1], sRows);
        }

        [Fact]
        public void OpenTranProcRejectsEmptyStringAndBadRecord()
        {
            COpenTran objOpenTran = new COpenTran("", "", NewWorkingDirectory(bTranFile: false));
            string sRows;

            Assert.Equal((int)ReturnCode.ARGUMENTS_INVALID, objOpenTran.OpenTranProc("", out sRows));
            // A single bad record makes the whole call fail, even though the record before it is
            // valid.
            Assert.Equal((int)ReturnCode.TRAN_FILE_READ_ERROR, objOpenTran.OpenTranProc(Records[0] + ";0200XYZ", out sRows));
        }

        [Fact]
        public void GetTotalXMLSumsByTranTypeAndCurrency()
        {
            string sWD = NewWorkingDirectory();
            string sXml;

            Assert.Equal(0, COpenTran.GetTotalXML(out sXml, Path.Combine(sWD, "tran.txt")));
            // Line endings are normalised, so the comparison holds whichever newline the XML
            // writer uses. The two 000000 records add up to 2500, and the one 200000 record gives
            // 700.
            Assert.Equal("<Totals RetailerNumber=\"0123456\">\n"
                + "  <Total TranType=\"000000\" Currency=\"376\" Count=\"2\" Amount=\"2500\" />\n"
                + "  <Total TranType=\"200000\" Currency=\"376\" Count=\"1\" Amount=\"700\" />\n"
                + "</Totals>", sXml.Replace("\r\n", "\n"));

            Assert.Equal(-1, COpenTran.GetTotalXML(out sXml, Path.Combine(sWD, "missing.txt")));
        }

        [Theory]
        [InlineData("0200" + "0800000000000000" + "000000")]                       // bit 5 is not in the format
        [InlineData("0200" + "1000000000000000" + "00000")]                        // bit 4, n12, runs past the record
        [InlineData("0200" + "4000000000000000" + "20" + "12345678901234567890")]  // bit 2, LL ..19, over its maximum
        public void ConvertTranRecordRejectsBrokenRecords(string sTran)
        {
            clsTran objTran = new clsTran();
            byte[] isoMessage = null;
            clsISO isoObj = null;

            // Any negative code passes. The catch in `convertTranRecord` gives -2, leaves
            // `isoMessage` null and fills `sException`.
            Assert.True(objTran.convertTranRecord(sTran, ref isoMessage, ref isoObj) < 0);
            Assert.Null(isoMessage);
            Assert.NotEmpty(objTran.sException);
        }
    }
}
