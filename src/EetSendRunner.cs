/*
 * Runs the send operation: no configuration checks, one EetService.Send call with the prepared
 * request, and output files built under the send response title.
 */
using System.Collections.Generic;

namespace WelreNex.EET.Sender
{
    internal class EetSendRunner : IApplicationRunner
    {
        private readonly EetSendApplicationConfiguration m_configuration;

        public EetSendRunner(EetSendApplicationConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public IEnumerable<string> CheckConfiguration()
        {
            // Always empty, so Run is always reached.
            return new List<string>();
        }

        public IEnumerable<OutputFileInfo> Run()
        {
            var eet = new EetService();
            var eetResponse = eet.Send(m_configuration.SendRequest);
            return EetOutputFilesContentBuilder.Build(eetResponse, Const.TITLE_SEND, m_configuration.OutputFileName);
        }
    }
}
