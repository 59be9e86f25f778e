using System;

namespace WelreNex.EET.Sender
{
    /// <summary>
    /// The sale fields that the security codes PKP and BKP are made from.
    /// </summary>
    internal class EetServicePkpRequest
    {
        public EetCertRequest Certificate { get; set; }

        public decimal CelkTrzba { get; set; }

        public DateTime DatTrzby { get; set; }

        public string DicPopl { get; set; }

        public int IdProvoz { get; set; }

        public string IdPokl { get; set; }

        public string PoradCis { get; set; }
    }
}
