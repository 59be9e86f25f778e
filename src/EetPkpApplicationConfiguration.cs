/*
 * Builds the PKP-generation request from the input section's values. The certificate is looked up
 * by thumbprint, and defaults fill in entries that are missing or do not parse.
 */
using System;
using System.Collections.Generic;

namespace WelreNex.EET.Sender
{
    internal class EetPkpApplicationConfiguration : IApplicationConfiguration
    {
        public EetPkpApplicationConfiguration(IDictionary<string, string> configuration)
        {
            // ShowErrors is never set here, so it stays false and errors from this operation are
            // only written to the exception file, never shown in a window.
            Operation = Const.OPERATION_GENERATE_PKP;

            PkpRequest = new EetServicePkpRequest();

            Configure(configuration);
        }

        public string OutputFileName { get; set; }

        public string Operation { get; set; }

        public bool ShowErrors { get; set; }

        public EetServicePkpRequest PkpRequest { get; set; }

        private void Configure(IDictionary<string, string> configuration)
        {
            var cert = new EetCertRequest
            {
                Kind = CertificateKind.Thumbprint,
                Thumbprint = configuration.GetStringValue(Const.CERT_THUMBPRINT)
            };
            PkpRequest.Certificate = cert;

            // A missing amount gives 0, a missing date the current local time, a missing IdProvoz
            // -1, and missing strings null.
            PkpRequest.CelkTrzba = configuration.GetDecimalValue(Const.CELK_TRZBA, 0);
            PkpRequest.DatTrzby = configuration.GetDateTimeValue(Const.DAT_TRZBY, DateTime.Now);
            PkpRequest.DicPopl = configuration.GetStringValue(Const.DIC_POPL);
            PkpRequest.IdProvoz = configuration.GetIntValue(Const.ID_PROVOZ, -1);
            PkpRequest.IdPokl = configuration.GetStringValue(Const.ID_POKL);
            PkpRequest.PoradCis = configuration.GetStringValue(Const.PORAD_CISLO);
        }
    }
}
