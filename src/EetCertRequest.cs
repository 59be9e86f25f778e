namespace WelreNex.EET.Sender
{
    /// <summary>
    /// Names the seller's certificate in the current user's personal store.
    /// </summary>
    internal class EetCertRequest
    {
        public CertificateKind Kind { get; set; }

        public string Thumbprint { get; set; }
    }
}
