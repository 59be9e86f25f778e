/*
 * Holds the shared constants. They cover code page 852 for every text file written, the headers
 * written at the top of the response file, and the two input section names that select an
 * operation. They also cover the fixed names of the detail and exception files placed beside the
 * output file, and the keys read from the input section. Keys match without regard to case,
 * because both the reader and SenderHelper lowercase them. Pkp1 and Pkp2 are read from the send
 * input and also written to the response, each holding one half of the PKP.
 */
namespace WelreNex.EET.Sender
{
    internal static class Const
    {
        public const int LATIN2_CODEPAGE = 852;

        public const string TITLE_SEND = "EETSendResponse";
        public const string TITLE_PKP = "EETGeneratePKPResponse";

        /// <summary>
        /// These must equal the text inside the input file's bracketed first line exactly,
        /// including case.
        /// </summary>
        public const string OPERATION_SEND = "EETSend";
        public const string OPERATION_GENERATE_PKP = "EETGeneratePKP";

        public const string FILE_DETAIL_SHORT = "ST_SHORT.MSG";
        public const string FILE_DETAIL_FULL = "ST_FULL.MSG";
        public const string EXCEPTION_MESSAGE_FILE_NAME = "EXCEPT.MSG";

        public const string CERT_THUMBPRINT = "CertThumbprint";
        public const string IS_FIRST_SEND = "IsFirstSend";
        public const string IS_CHECK_MODE = "IsCheckMode";
        public const string IS_PLAYGROUND = "IsPlayground";
        public const string DIC_POPL = "DicPopl";
        public const string DIC_POVERUJICIHO = "DicPoverujiciho";
        public const string ID_PROVOZ = "IdProvoz";
        public const string ID_POKL = "IdPokl";
        public const string PORAD_CISLO = "PoradCis";
        public const string DAT_TRZBY = "DatTrzby";
        public const string CELK_TRZBA = "CelkTrzba";
        public const string ZAKL_NEPODL_DPH = "ZaklNepodlDph";
        public const string ZAKL_DAN_1 = "ZaklDan1";
        public const string DAN_1 = "Dan1";
        public const string ZAKL_DAN_2 = "ZaklDan2";
        public const string DAN_2 = "Dan2";
        public const string ZAKL_DAN_3 = "ZaklDan3";
        public const string DAN_3 = "Dan3";
        public const string CEST_SLUZ = "CestSluz";
        public const string POUZIT_ZBOZ_1 = "PouzitZboz1";
        public const string POUZIT_ZBOZ_2 = "PouzitZboz2";
        public const string POUZIT_ZBOZ_3 = "PouzitZboz3";
        public const string URCENO_CERP_ZUCT = "UrcenoCerpZuct";
        public const string CERP_ZUCT = "CertZuct";
        public const string REZIM = "Rezim";
        public const string TIMEOUT = "Timeout";
        public const string PKP1 = "Pkp1";
        public const string PKP2 = "Pkp2";
        public const string BKP = "Bkp";
        public const string IS_SILENT_MODE = "IsSilentMode";
    }
}
