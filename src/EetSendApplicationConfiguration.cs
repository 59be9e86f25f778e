/*
 * Builds the send request from the input section's values: the certificate by thumbprint, the send
 * flags, identifiers, sale date and every amount. It also reads the mode, the timeout, the BKP,
 * and the two PKP halves joined into one string. Each value goes through a SenderHelper getter
 * that lowercases the key and falls back to a default when the entry is missing or does not parse.
 * The silent-mode flag also sets ShowErrors, which Program checks before showing an error window.
 */
using System;
using System.Collections.Generic;

namespace WelreNex.EET.Sender
{
    internal class EetSendApplicationConfiguration : IApplicationConfiguration
    {
        private static readonly decimal DEF_AMOUNT = 0;

        public EetSendApplicationConfiguration(IDictionary<string, string> configuration)
        {
            // Fixing Operation here makes ApplicationRunner pick EetSendRunner for this
            // configuration.
            Operation = Const.OPERATION_SEND;

            SendRequest = new EetServiceSendRequest();

            Configure(configuration);
        }

        /// <summary>
        /// Created once in the constructor; Configure fills this same object in place.
        /// </summary>
        public EetServiceSendRequest SendRequest { get; }

        public string OutputFileName { get; set; }

        public string Operation { get; set; }

        public bool ShowErrors { get; set; }

        private void Configure(IDictionary<string, string> configuration)
        {
            var cert = new EetCertRequest
            {
                Kind = CertificateKind.Thumbprint,
                Thumbprint = configuration.GetStringValue(Const.CERT_THUMBPRINT)
            };
            SendRequest.Certificate = cert;

            // Without valid entries these three flags default to true, and a value such as "1"
            // does not parse as a bool, so it also yields true.
            SendRequest.IsFirstSend = configuration.GetBoolValue(Const.IS_FIRST_SEND, true);
            SendRequest.IsCheckMode = configuration.GetBoolValue(Const.IS_CHECK_MODE, true);
            SendRequest.IsPlayground = configuration.GetBoolValue(Const.IS_PLAYGROUND, true);

            SendRequest.DicPopl = configuration.GetStringValue(Const.DIC_POPL);
            SendRequest.DicPoverujiciho = configuration.GetStringValue(Const.DIC_POVERUJICIHO);
            SendRequest.IdProvoz = configuration.GetIntValue(Const.ID_PROVOZ, -1);
            SendRequest.IdPokl = configuration.GetStringValue(Const.ID_POKL);
            SendRequest.PoradCis = configuration.GetStringValue(Const.PORAD_CISLO);

            // A missing date becomes the current local time at the moment the configuration is
            // built.
            SendRequest.DatTrzby = configuration.GetDateTimeValue(Const.DAT_TRZBY, DateTime.Now);
            SendRequest.CelkTrzba = configuration.GetDecimalValue(Const.CELK_TRZBA, DEF_AMOUNT);

            SendRequest.ZaklNepodlDph = configuration.GetDecimalValue(Const.ZAKL_NEPODL_DPH, DEF_AMOUNT);
            SendRequest.ZaklDan1 = configuration.GetDecimalValue(Const.ZAKL_DAN_1, DEF_AMOUNT);
            SendRequest.Dan1 = configuration.GetDecimalValue(Const.DAN_1, DEF_AMOUNT);
            SendRequest.ZaklDan2 = configuration.GetDecimalValue(Const.ZAKL_DAN_2, DEF_AMOUNT);
            SendRequest.Dan2 = configuration.GetDecimalValue(Const.DAN_2, DEF_AMOUNT);
            SendRequest.ZaklDan3 = configuration.GetDecimalValue(Const.ZAKL_DAN_3, DEF_AMOUNT);
            SendRequest.Dan3 = configuration.GetDecimalValue(Const.DAN_3, DEF_AMOUNT);

            SendRequest.CestSluz = configuration.GetDecimalValue(Const.CEST_SLUZ, DEF_AMOUNT);
            SendRequest.PouzitZboz1 = configuration.GetDecimalValue(Const.POUZIT_ZBOZ_1, DEF_AMOUNT);
            SendRequest.PouzitZboz2 = configuration.GetDecimalValue(Const.POUZIT_ZBOZ_2, DEF_AMOUNT);
            SendRequest.PouzitZboz3 = configuration.GetDecimalValue(Const.POUZIT_ZBOZ_3, DEF_AMOUNT);

            SendRequest.UrcenoCerpZuct = configuration.GetDecimalValue(Const.URCENO_CERP_ZUCT, DEF_AMOUNT);
            SendRequest.CerpZuct = configuration.GetDecimalValue(Const.CERP_ZUCT, DEF_AMOUNT);

            // Rezim defaults to 1 and Timeout to 2000, and text that is not a whole number also
            // gives these defaults.
            SendRequest.Rezim = configuration.GetIntValue(Const.REZIM, 1);
            SendRequest.Timeout = configuration.GetIntValue(Const.TIMEOUT, 2000);

            SendRequest.Bkp = configuration.GetStringValue(Const.BKP);
            // The halves are joined in Pkp1, Pkp2 order, the same split the response file uses.
            // When both are missing, concatenating two null strings gives an empty string, not
            // null.
            SendRequest.Pkp = configuration.GetStringValue(Const.PKP1) + configuration.GetStringValue(Const.PKP2);

            SendRequest.IsSilentMode = configuration.GetBoolValue(Const.IS_SILENT_MODE, false);
            // Silent mode is off by default, which means errors are also shown in a message box.
            ShowErrors = !SendRequest.IsSilentMode;
        }
    }
}
