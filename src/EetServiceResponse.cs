/*
 * Holds the outcome of GeneratePkp or Send: message id, FIK, codes, confirm and reject dates with
 * flags telling whether the reply carried them, the timeout flag, the certificate thumbprint and
 * two detail texts.
 */
using System;

namespace WelreNex.EET.Sender
{
    /// <summary>
    /// The outcome of one operation, as EetOutputFilesContentBuilder writes it.
    /// </summary>
    internal class EetServiceResponse
    {
        public string IdMessage { get; set; }

        public string Fik { get; set; }

        public string Pkp { get; set; }

        public string Bkp { get; set; }

        public DateTime ConfirmDate { get; set; }

        public DateTime RejectDate { get; set; }

        public bool IsConfirmDateSpecified { get; set; }

        public bool IsRejectDateSpecified { get; set; }

        public bool IsTimeoutTriggered { get; set; }

        public string CertThumbprint { get; set; }

        public string DetailShort { get; set; }

        public string DetailFull { get; set; }
    }
}
