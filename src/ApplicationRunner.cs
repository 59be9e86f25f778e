/*
 * Runs one configured operation and reports the outcome as a list of text messages, where an empty
 * list means success. The static Run wraps the configuration in a single-use instance, picks the
 * send or PKP runner by the configuration's Operation, asks it to check the configuration, runs it
 * and saves every file it returns. Check errors, a null result and exceptions all come back as
 * messages instead of being thrown, so the caller only tests whether the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelreNex.EET.Sender
{
    internal class ApplicationRunner
    {
        private readonly IApplicationConfiguration m_configuration;

        private ApplicationRunner(IApplicationConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public static IEnumerable<string> Run(IApplicationConfiguration configuration)
        {
            var runner = new ApplicationRunner(configuration);
            return runner.Run();
        }

        private IEnumerable<string> Run()
        {
            try
            {
                var applicationRunner = CreateApplicationRunner();
                var configurationErrors = applicationRunner.CheckConfiguration().ToList();
                if (configurationErrors.Count > 0)
                {
                    return configurationErrors;
                }
                var runResult = applicationRunner.Run();
                if (runResult == null)
                {
                    // A null result from the runner is reported as this one fixed message, and
                    // nothing is saved.
                    return new List<string> {"Nepodařilo se vygenerovat výstupní soubory"};
                }
                return SaveOutputFiles(runResult);
            }
            catch (Exception e)
            {
                // Any exception becomes its full ToString text as the only message. This includes
                // exceptions from the service call and an invalid cast in CreateApplicationRunner.
                return new List<string> {e.ToString()};
            }
        }

        private IApplicationRunner CreateApplicationRunner()
        {
            switch (m_configuration.Operation)
            {
                case Const.OPERATION_SEND:
                    return new EetSendRunner((EetSendApplicationConfiguration) m_configuration);
                case Const.OPERATION_GENERATE_PKP:
                    return new EetPkpRunner((EetPkpApplicationConfiguration) m_configuration);
            }
            // Operations other than the two known ones give null.
            return null;
        }

        private IEnumerable<string> SaveOutputFiles(IEnumerable<OutputFileInfo> outputFiles)
        {
            // Copying into a list runs any deferred enumeration before saving starts. Files are
            // then written in the runner's order, and an exception stops the loop, so earlier
            // files stay written and later ones are not.
            var outputFileList = new List<OutputFileInfo>(outputFiles);
            try
            {
                outputFileList.ForEach(f => f.Save());
                return new List<string>();
            }
            catch (Exception e)
            {
                return new List<string> {e.ToString()};
            }
        }
    }
}
