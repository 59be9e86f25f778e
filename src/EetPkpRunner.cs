/*
 * Runs the PKP operation. It has no configuration checks, calls EetService.GeneratePkp with the
 * prepared request, and turns the response into output files under the PKP response title.
 */
using System.Collections.Generic;

namespace WelreNex.EET.Sender
{
    internal sealed class EetPkpRunner : IApplicationRunner
    {
        private readonly EetPkpApplicationConfiguration m_configuration;
        public EetPkpRunner(EetPkpApplicationConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public IEnumerable<string> CheckConfiguration()
        {
            // Always empty, so ApplicationRunner always goes on to Run.
            return new List<string>();
        }

        public IEnumerable<OutputFileInfo> Run()
        {
            var eet = new EetService();
            var eetResponse = eet.GeneratePkp(m_configuration.PkpRequest);
            return EetOutputFilesContentBuilder.Build(eetResponse, Const.TITLE_PKP, m_configuration.OutputFileName);
        }
    }
}
