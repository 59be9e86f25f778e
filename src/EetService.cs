/*
 * Finds the seller's certificate by thumbprint, derives the PKP and BKP codes from six sale fields
 * and, for a send, posts the sale as a WS-Security-signed SOAP message and reads the reply.
 * GeneratePkp stops after the codes. Send reuses codes the request already holds, adds a new
 * message id, builds and signs the envelope, posts it to the URL taken from app settings and fills
 * the same response from the Odpoved reply. Only a timeout is caught, and it returns the codes
 * without a FIK; other web or parse failures reach the caller. FormatDate and FormatAmount shape
 * dates and amounts in both the signed text and the message.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace WelreNex.EET.Sender
{
    /// <summary>
    /// Makes the security codes of a sale with the seller's certificate and registers the sale with
    /// the EET service (protocol v3).
    /// </summary>
    internal class EetService
    {
        /// <summary>
        /// Namespace and token-type URIs of the EET v3 schema and the WS-Security profiles;
        /// elements are matched by these exact strings.
        /// </summary>
        private const string EET_NAMESPACE = "http://fs.mfcr.cz/eet/schema/v3";
        private const string SOAP_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string WSSE_NAMESPACE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string X509_TOKEN_TYPE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string BASE64_ENCODING_TYPE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        private const string SOAP_ACTION = "http://fs.mfcr.cz/eet/OdeslaniTrzby";

        public EetServiceResponse GeneratePkp(EetServicePkpRequest request)
        {
            // FindCertificate throws InvalidOperationException when no certificate matches, so no
            // code is made.
            var certificate = FindCertificate(request.Certificate);
            var response = CreateCodes(request, certificate);
            response.DetailShort = "Bezpečnostní kódy PKP a BKP byly vygenerovány.";
            // DetailFull repeats DetailShort and adds the certificate's subject and thumbprint on
            // a second line.
            response.DetailFull = response.DetailShort + Environment.NewLine
                                  + $"Použitý certifikát: {certificate.Subject}, otisk {certificate.Thumbprint}";
            return response;
        }

        public EetServiceResponse Send(EetServiceSendRequest request)
        {
            // The certificate is looked up even for a repeat send, because the message is signed
            // with its key and its thumbprint is reported. Codes are reused only when both Pkp and
            // Bkp are non-empty; if either is missing, both are made anew.
            var certificate = FindCertificate(request.Certificate);

            // A repeat send carries the codes already printed on the receipt, and they go out
            // unchanged.
            var response = string.IsNullOrEmpty(request.Pkp) || string.IsNullOrEmpty(request.Bkp)
                ? CreateCodes(request, certificate)
                : new EetServiceResponse {Pkp = request.Pkp, Bkp = request.Bkp, CertThumbprint = certificate.Thumbprint};
            // The message id is new on every call, repeat sends included, and goes out as
            // uuid_zpravy in the message header.
            response.IdMessage = Guid.NewGuid().ToString();

            var message = BuildSignedMessage(request, response, certificate);
            // IsPlayground picks the settings key; a key missing from app settings gives a null
            // URL, and WebRequest.Create then throws.
            var url = ConfigurationManager.AppSettings[request.IsPlayground ? "EetPlaygroundUrl" : "EetProductionUrl"];
            var httpRequest = (HttpWebRequest) WebRequest.Create(url);
            httpRequest.Method = "POST";
            httpRequest.ContentType = "text/xml; charset=utf-8";
            httpRequest.Headers.Add("SOAPAction", SOAP_ACTION);
            // Timeout bounds getting the request stream and the response, and ReadWriteTimeout
            // bounds the stream reads and writes, both in milliseconds from the request.
            httpRequest.Timeout = request.Timeout;
            httpRequest.ReadWriteTimeout = request.Timeout;

            XDocument answer;
            try
            {
                using (var stream = httpRequest.GetRequestStream())
                {
                    message.Save(stream);
                }
                // An HTTP error status throws a WebException whose Status is ProtocolError, not
                // Timeout, so it passes the filter below and reaches the caller.
                using (var httpResponse = httpRequest.GetResponse())
                {
                    answer = XDocument.Load(httpResponse.GetResponseStream());
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.Timeout)
            {
                // The codes stay in the response, so the receipt can be printed and the sale sent
                // again later.
                response.IsTimeoutTriggered = true;
                // The limit is taken from the request, e.g. 500 ms in the timeout test; no FIK or
                // dates are set on this path.
                response.DetailShort = $"Služba EET neodpověděla do {request.Timeout} ms, tržbu je třeba odeslat znovu.";
                response.DetailFull = response.DetailShort;
                return response;
            }

            // ReadAnswer fills the dates, FIK and detail texts and leaves the codes set above as
            // they are.
            ReadAnswer(answer, response);
            return response;
        }

        private static X509Certificate2 FindCertificate(EetCertRequest certRequest)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // validOnly is false, so matching ignores expiry and trust; if there are several
                // matches, the first one is used.
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, certRequest.Thumbprint ?? string.Empty, false);
                if (found.Count == 0)
                {
                    throw new InvalidOperationException($"Certifikát s otiskem '{certRequest.Thumbprint}' nebyl v osobním úložišti certifikátů nalezen.");
                }
                return found[0];
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// PKP is the RSA-SHA256 signature of the fields joined by '|', in Base64. BKP is the SHA-1
        /// of the signature's bytes in five groups of eight hex digits.
        /// </summary>
        private static EetServiceResponse CreateCodes(EetServicePkpRequest request, X509Certificate2 certificate)
        {
            // IdProvoz is joined through its ToString, while the date and amount go through the
            // same formatters as the message. Example at UTC+01:00:
            // CZ00000019|11|Q-126-R|0/6460/ZQ42|2026-12-13T10:15:30+01:00|1234.50.
            var text = string.Join("|", request.DicPopl, request.IdProvoz, request.IdPokl, request.PoradCis,
                FormatDate(request.DatTrzby), FormatAmount(request.CelkTrzba));
            // This is a PKCS#1 v1.5 RSA signature with SHA-256 over the UTF-8 text; a 2048-bit key
            // gives 256 bytes, which is 344 Base64 characters in Pkp.
            var signature = certificate.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using (var sha1 = SHA1.Create())
            {
                // The SHA-1 of the signature is 20 bytes, or 40 upper-case hex digits once
                // BitConverter's dashes are removed. The regex then adds a dash after each
                // eight-digit group that is not at the end, which gives five groups and 44
                // characters, e.g. 0123456789ABCDEF... becomes 01234567-89ABCDEF-...
                var hex = BitConverter.ToString(sha1.ComputeHash(signature)).Replace("-", string.Empty);
                return new EetServiceResponse
                {
                    Pkp = Convert.ToBase64String(signature),
                    Bkp = Regex.Replace(hex, "(.{8})(?!$)", "$1-"),
                    CertThumbprint = certificate.Thumbprint
                };
            }
        }

        private static XmlDocument BuildSignedMessage(EetServiceSendRequest request, EetServiceResponse response, X509Certificate2 certificate)
        {
            XNamespace eet = EET_NAMESPACE;
            XNamespace soap = SOAP_NAMESPACE;
            XNamespace wsse = WSSE_NAMESPACE;
            XNamespace wsu = WsuSignedXml.WSU_NAMESPACE;

            // The pairs are written as attributes in this order. FormatAmount never yields an
            // empty string, so every amount goes out, a zero one as 0.00. The Where below drops
            // only empty or null strings, such as a missing dic_poverujiciho.
            var fields = new[]
            {
                ("dic_popl", request.DicPopl), ("dic_poverujiciho", request.DicPoverujiciho),
                ("id_provoz", request.IdProvoz.ToString(CultureInfo.InvariantCulture)), ("id_pokl", request.IdPokl),
                ("porad_cis", request.PoradCis), ("dat_trzby", FormatDate(request.DatTrzby)),
                ("celk_trzba", FormatAmount(request.CelkTrzba)), ("zakl_nepodl_dph", FormatAmount(request.ZaklNepodlDph)),
                ("zakl_dan1", FormatAmount(request.ZaklDan1)), ("dan1", FormatAmount(request.Dan1)),
                ("zakl_dan2", FormatAmount(request.ZaklDan2)), ("dan2", FormatAmount(request.Dan2)),
                ("zakl_dan3", FormatAmount(request.ZaklDan3)), ("dan3", FormatAmount(request.Dan3)),
                ("cest_sluz", FormatAmount(request.CestSluz)), ("pouzit_zboz1", FormatAmount(request.PouzitZboz1)),
                ("pouzit_zboz2", FormatAmount(request.PouzitZboz2)), ("pouzit_zboz3", FormatAmount(request.PouzitZboz3)),
                ("urceno_cerp_zuct", FormatAmount(request.UrcenoCerpZuct)), ("cerp_zuct", FormatAmount(request.CerpZuct)),
                ("rezim", request.Rezim.ToString(CultureInfo.InvariantCulture))
            };

            var trzba = new XElement(eet + "Trzba",
                new XElement(eet + "Hlavicka",
                    new XAttribute("uuid_zpravy", response.IdMessage),
                    new XAttribute("dat_odesl", FormatDate(DateTime.Now)),
                    new XAttribute("prvni_zaslani", request.IsFirstSend),
                    new XAttribute("overeni", request.IsCheckMode)),
                new XElement(eet + "Data",
                    fields.Where(f => !string.IsNullOrEmpty(f.Item2)).Select(f => new XAttribute(f.Item1, f.Item2))),
                new XElement(eet + "KontrolniKody",
                    new XElement(eet + "pkp", new XAttribute("digest", "SHA256"), new XAttribute("cipher", "RSA2048"), new XAttribute("encoding", "base64"), response.Pkp),
                    new XElement(eet + "bkp", new XAttribute("digest", "SHA1"), new XAttribute("encoding", "base16"), response.Bkp)));

            // Body gets wsu:Id body, which the signature reference points to, and the certificate
            // token gets wsu:Id cert, which KeyInfo points to; the wsu prefix is declared once on
            // Envelope.
            var envelope = new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", SOAP_NAMESPACE),
                new XAttribute(XNamespace.Xmlns + "wsu", WsuSignedXml.WSU_NAMESPACE),
                new XElement(soap + "Header",
                    new XElement(wsse + "Security",
                        new XAttribute(XNamespace.Xmlns + "wsse", WSSE_NAMESPACE),
                        new XAttribute(soap + "mustUnderstand", "1"),
                        new XElement(wsse + "BinarySecurityToken",
                            new XAttribute("EncodingType", BASE64_ENCODING_TYPE),
                            new XAttribute("ValueType", X509_TOKEN_TYPE),
                            new XAttribute(wsu + "Id", "cert"),
                            Convert.ToBase64String(certificate.RawData)))),
                new XElement(soap + "Body", new XAttribute(wsu + "Id", "body"), trzba));

            var document = new XmlDocument {PreserveWhitespace = true};
            // The envelope is serialized without indentation and reloaded with whitespace kept, so
            // the Body that is digested keeps the text that Save writes later.
            document.LoadXml(envelope.ToString(SaveOptions.DisableFormatting));

            // The signature covers the Body, and its KeyInfo points to the certificate token.
            var signedXml = new WsuSignedXml(document) {SigningKey = certificate.GetRSAPrivateKey()};
            // Exclusive canonicalization is used for SignedInfo, and RSA-SHA256 for the signature
            // value.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            // WsuSignedXml.GetIdElement resolves #body; the base lookup alone matches only an Id
            // attribute without a namespace and would not find wsu:Id.
            var reference = new Reference("#body") {DigestMethod = SignedXml.XmlDsigSHA256Url};
            // Exclusive canonicalization of the Body leaves out namespace declarations it doesn't
            // use, so the digest does not depend on what Envelope declares around it.
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);

            // KeyInfo carries a SecurityTokenReference to #cert instead of the certificate itself,
            // so the key is taken from the BinarySecurityToken.
            var tokenReference = document.CreateElement("wsse", "SecurityTokenReference", WSSE_NAMESPACE);
            var tokenLink = (XmlElement) tokenReference.AppendChild(document.CreateElement("wsse", "Reference", WSSE_NAMESPACE));
            tokenLink.SetAttribute("URI", "#cert");
            tokenLink.SetAttribute("ValueType", X509_TOKEN_TYPE);
            signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
            // This must run after the envelope is complete, because any later change inside Body
            // would no longer match the digest.
            signedXml.ComputeSignature();

            // The Signature goes into the one Security header built above; since that is outside
            // Body, adding it leaves the digest valid.
            var security = document.GetElementsByTagName("Security", WSSE_NAMESPACE)[0];
            security.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document;
        }

        private static void ReadAnswer(XDocument answer, EetServiceResponse response)
        {
            XNamespace eet = EET_NAMESPACE;
            // First throws InvalidOperationException when the reply holds no Odpoved element.
            var reply = answer.Descendants(eet + "Odpoved").First();
            var header = reply.Element(eet + "Hlavicka");

            // The nullable casts give null for a missing header or attribute, so the flags below
            // tell a real date from default(DateTime), 0001-01-01 00:00:00.
            var confirmDate = (DateTime?) header?.Attribute("dat_prij");
            var rejectDate = (DateTime?) header?.Attribute("dat_odmit");
            response.IsConfirmDateSpecified = confirmDate.HasValue;
            response.ConfirmDate = confirmDate ?? default(DateTime);
            response.IsRejectDateSpecified = rejectDate.HasValue;
            response.RejectDate = rejectDate ?? default(DateTime);
            // Fik is null when the reply has no Potvrzeni, as with any Chyba.
            response.Fik = (string) reply.Element(eet + "Potvrzeni")?.Attribute("fik");

            var error = reply.Element(eet + "Chyba");
            // Any Chyba, including code 0 of a check-mode run, gives the error text with its code
            // in place of the FIK line.
            response.DetailShort = error == null
                ? "Tržba byla zaevidována, FIK: " + response.Fik
                : $"Služba EET odpověděla kódem {(string) error.Attribute("kod")}: {error.Value}";
            // Each warning adds a line after DetailShort, e.g. Varování, kód 3: Chybna hodnota
            // PKP.
            var warnings = reply.Elements(eet + "Varovani")
                .Select(w => $"Varování, kód {(string) w.Attribute("kod_varov")}: {w.Value}");
            response.DetailFull = string.Join(Environment.NewLine, new[] {response.DetailShort}.Concat(warnings));
        }

        private static string FormatDate(DateTime date)
        {
            // zzz writes the local zone's offset: 13 Dec 2026 10:15:30 gives
            // 2026-12-13T10:15:30+01:00 at UTC+01:00.
            return date.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static string FormatAmount(decimal amount)
        {
            // Amounts always get two decimals with a dot: 1234.5 gives 1234.50, and 0 gives 0.00.
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
