namespace WelreNex.EET.Sender
{
    /// <summary>
    /// How the seller's certificate is chosen from the store.
    /// </summary>
    internal enum CertificateKind
    {
        Thumbprint
    }
}
