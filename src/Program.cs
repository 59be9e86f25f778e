/*
 * Command-line entry point: the first argument names the input configuration file and the second
 * the output response file, both resolved against the executable's directory. Main clears the
 * detail and exception files beside the output and refuses equal names. It then reads the input
 * and runs the operation whose section name matches the file's header. Returned errors go to
 * EXCEPT.MSG beside the output, and unless silent they are also shown in a message box.
 * UnhandledExceptionHandler writes any unhandled exception to that same file and exits with code
 * 1.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WelreNex.EET.Sender
{
    internal static class Program
    {
        /// <summary>
        /// The reader keeps only one section, so at most one of these names matches the input file.
        /// </summary>
        private static readonly List<string> SECTIONS = new List<string>{ Const.OPERATION_SEND, Const.OPERATION_GENERATE_PKP };

        private static IApplicationConfiguration s_applicationConfiguration;
        private static string s_inputFileName;
        private static string s_outputFileName;

        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            // Path.Combine returns a rooted second part unchanged, so an absolute argument is used
            // as given. With too few arguments the indexing throws. If the output name was never
            // set, the handler then writes EXCEPT.MSG into the current directory.
            s_inputFileName = Path.Combine(GetActualPath(), args[0]);
            s_outputFileName = Path.Combine(GetActualPath(), args[1]);

            // Make sure that all output files do not exist.
            // If so, exec may fail, because of method Save() early termination.
            // (Save() creates the new response file as first.)

            File.Delete(SenderHelper.BuildExceptionDocumentFileName(s_outputFileName));
            File.Delete(SenderHelper.BuildShortDetailsFileName(s_outputFileName));
            File.Delete(SenderHelper.BuildFullDetailsFileName(s_outputFileName));

            // input and output files CANNOT be the same,
            // because the configuration file would be overwritten by Main.Save()
            if (string.Equals(s_inputFileName, s_outputFileName, StringComparison.OrdinalIgnoreCase))
            {
                // Exit code 2 reports that the input and output names are the same, letter case
                // aside. Nothing has been read at this point.
                ShowErrorWindow("Vstupní parametry aplikace nesmí být stejné.");
                Environment.Exit(2);
            }

            // A missing or unreadable input file throws here and ends in
            // UnhandledExceptionHandler.
            var fileReader = new ConfigurationFileReader(s_inputFileName);

            // find valid operation configuration
            foreach (var configurationSection in SECTIONS)
            {
                var sectionConfiguration = fileReader.GetSectionConfiguration(configurationSection);

                // If no name matches, the loop ends without running anything or writing any file.
                if (sectionConfiguration.Count == 0)
                    continue;

                // This must run before ApplicationRunner.Run, which reads
                // s_applicationConfiguration.
                ConfigureApplication(configurationSection, sectionConfiguration);

                // operation configuration has been found
                var runResult = ApplicationRunner.Run(s_applicationConfiguration).ToList();

                if (runResult.Count > 0)
                {
                    var sb = new StringBuilder();
                    runResult.ForEach(error => sb.AppendLine(error));
                    var exceptionFileName = SenderHelper.BuildExceptionDocumentFileName(s_outputFileName);

                    var outputFile = new OutputFileInfo(exceptionFileName, sb.ToString());
                    // The file is saved before the window is shown, so it is already on disk while
                    // the message box waits for the user.
                    outputFile.Save();

                    if (s_applicationConfiguration.ShowErrors)
                    {
                        ShowErrorWindow(sb.ToString());
                    }
                }

                break;
            }
        }

        private static void ConfigureApplication(string operation, Dictionary<string, string> sectionConfiguration)
        {
            switch (operation)
            {
                case Const.OPERATION_SEND:
                    s_applicationConfiguration = new EetSendApplicationConfiguration(sectionConfiguration);
                    break;
                case Const.OPERATION_GENERATE_PKP:
                    s_applicationConfiguration = new EetPkpApplicationConfiguration(sectionConfiguration);
                    break;
            }
            // Only the two SECTIONS names reach this method, so one of the cases always assigns
            // the field.
            s_applicationConfiguration.OutputFileName = s_outputFileName;
        }

        private static string GetActualPath()
        {
            // CodeBase is a file URI, and unescaping its path turns sequences such as %20 back
            // into spaces before the directory is taken.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Handles exceptions that escape Main, such as a missing argument or input file. Errors
        /// caught inside ApplicationRunner never get here.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            var exceptionFileName = SenderHelper.BuildExceptionDocumentFileName(s_outputFileName);
            var exceptionText = e.ExceptionObject.ToString();

            var outputFile = new OutputFileInfo(exceptionFileName, exceptionText);
            outputFile.Save();

            Environment.Exit(1);
        }

        private static void ShowErrorWindow(string errorMessage)
        {
            MessageBox.Show(errorMessage, @"Chyba v aplikaci", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
