namespace WelreNex.EET.Sender
{
    /// <summary>
    /// One sale to register. Pkp and Bkp hold the codes of an earlier run, or are empty when the
    /// codes are to be made anew.
    /// </summary>
    internal class EetServiceSendRequest : EetServicePkpRequest
    {
        public bool IsFirstSend { get; set; }

        public bool IsCheckMode { get; set; }

        public bool IsPlayground { get; set; }

        public bool IsSilentMode { get; set; }

        public string DicPoverujiciho { get; set; }

        public decimal ZaklNepodlDph { get; set; }

        public decimal ZaklDan1 { get; set; }

        public decimal Dan1 { get; set; }

        public decimal ZaklDan2 { get; set; }

        public decimal Dan2 { get; set; }

        public decimal ZaklDan3 { get; set; }

        public decimal Dan3 { get; set; }

        public decimal CestSluz { get; set; }

        public decimal PouzitZboz1 { get; set; }

        public decimal PouzitZboz2 { get; set; }

        public decimal PouzitZboz3 { get; set; }

        public decimal UrcenoCerpZuct { get; set; }

        public decimal CerpZuct { get; set; }

        public int Rezim { get; set; }

        /// <summary>
        /// How long to wait for the answer, in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        public string Pkp { get; set; }

        public string Bkp { get; set; }
    }
}
