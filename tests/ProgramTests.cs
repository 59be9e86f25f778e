using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace WelreNex.EET.Sender.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Errors_AreWrittenToExceptMsg_WithTheirExitCodes()
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            var inputFileName = Path.Combine(directory, "in.ini");
            var outputFileName = Path.Combine(directory, "out.ini");
            var exceptionFileName = Path.Combine(directory, Const.EXCEPTION_MESSAGE_FILE_NAME);

            // An error that the run reports: the text goes to EXCEPT.MSG and no output is written.
            File.WriteAllText(inputFileName, "[EETGeneratePKP]\nCertThumbprint=0000\n" + TestRun.SALE);
            Assert.Equal(0, RunProgram(inputFileName, outputFileName));
            Assert.Contains("nebyl v osobním úložišti certifikátů nalezen", File.ReadAllText(exceptionFileName, Encoding.GetEncoding(Const.LATIN2_CODEPAGE)));
            Assert.False(File.Exists(outputFileName));

            // An unhandled exception, here a missing input file, ends with exit code 1.
            Assert.Equal(1, RunProgram(Path.Combine(directory, "missing.ini"), outputFileName));
            Assert.Contains("FileNotFoundException", File.ReadAllText(exceptionFileName));

            // Names that differ only in letter case name one file on Windows, so the run stops
            // before it reads anything (here, with no display for the error window, with code 1).
            var upperInputFileName = Path.Combine(directory, "IN.INI");
            Assert.NotEqual(0, RunProgram(inputFileName, upperInputFileName));
            Assert.False(File.Exists(upperInputFileName));
        }

        private static int RunProgram(string inputFileName, string outputFileName)
        {
            var exe = typeof(Program).Assembly.Location;
            var startInfo = new ProcessStartInfo("mono", $"\"{exe}\" \"{inputFileName}\" \"{outputFileName}\"") {UseShellExecute = false};
            startInfo.EnvironmentVariables.Remove("DISPLAY");
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
