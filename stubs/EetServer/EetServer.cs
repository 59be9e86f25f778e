// A stand-in for the EET server (protocol v3), for tests and tries on this machine, where the real
// servers can't be reached. It is not the real service: it checks a signed Trzba message the way
// the service does and answers with an Odpoved computed from that message.
// Run: mono EetServer.exe http://127.0.0.1:8180/
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace WelreNex.EET.Sender.Stubs
{
    public static class EetServer
    {
        private const string EET_NAMESPACE = "http://fs.mfcr.cz/eet/schema/v3";
        private const string SOAP_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string WSSE_NAMESPACE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly Random s_random = new Random();

        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Stand-in EET server listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on the prefix, e.g. http://127.0.0.1:8180/, and answers on a background
        /// thread until the listener is stopped.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // the listener was stopped
                    }
                    try
                    {
                        var answer = Encoding.UTF8.GetBytes(Answer(context.Request.InputStream).ToString(SaveOptions.DisableFormatting));
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
            }) {IsBackground = true}.Start();
            return listener;
        }

        private static XElement Answer(System.IO.Stream body)
        {
            var message = new XmlDocument {PreserveWhitespace = true};
            message.Load(body);
            var names = new XmlNamespaceManager(message.NameTable);
            names.AddNamespace("eet", EET_NAMESPACE);
            names.AddNamespace("wsse", WSSE_NAMESPACE);
            names.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            var header = (XmlElement) message.SelectSingleNode("//eet:Trzba/eet:Hlavicka", names);
            var data = (XmlElement) message.SelectSingleNode("//eet:Trzba/eet:Data", names);
            var pkp = Convert.FromBase64String(message.SelectSingleNode("//eet:pkp", names).InnerText);
            var bkp = message.SelectSingleNode("//eet:bkp", names).InnerText;
            var token = message.SelectSingleNode("//wsse:BinarySecurityToken", names).InnerText;
            var certificate = new X509Certificate2(Convert.FromBase64String(token));

            var signedXml = new WsuSignedXml(message);
            signedXml.LoadXml((XmlElement) message.SelectSingleNode("//ds:Signature", names));
            var pkpText = string.Join("|", new[] {"dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba"}.Select(data.GetAttribute));
            var isPkpValid = certificate.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(pkpText), pkp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            string errorCode = null, errorText = null;
            if (!signedXml.CheckSignature(certificate, true))
            {
                errorCode = "4";
                errorText = "Neplatny podpis SOAP zpravy";
            }
            else if (!Regex.IsMatch(data.GetAttribute("dic_popl"), "^CZ[0-9]{8,10}$"))
            {
                errorCode = "6";
                errorText = "DIC poplatnika ma chybnou strukturu";
            }
            else if (bkp != ComputeBkp(pkp))
            {
                errorCode = "5";
                errorText = "Neplatny kontrolni bezpecnostni kod poplatnika (BKP)";
            }
            else if (header.GetAttribute("overeni") == "true")
            {
                errorCode = "0";
                errorText = "Datovou zpravu evidovane trzby v overovacim modu se podarilo zpracovat";
            }

            XNamespace eet = EET_NAMESPACE;
            XNamespace soap = SOAP_NAMESPACE;
            var now = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
            var fik = $"{Guid.NewGuid()}-{s_random.Next(256):x2}";
            // Unlike the real EET service, which signs its replies, this stub answers with an
            // envelope that has no Security header or signature.
            return new XElement(soap + "Envelope",
                new XElement(soap + "Body",
                    new XElement(eet + "Odpoved",
                        new XElement(eet + "Hlavicka",
                            new XAttribute("uuid_zpravy", header.GetAttribute("uuid_zpravy")),
                            new XAttribute("bkp", bkp),
                            new XAttribute(errorCode == null ? "dat_prij" : "dat_odmit", now)),
                        errorCode == null
                            ? new XElement(eet + "Potvrzeni", new XAttribute("fik", fik))
                            : new XElement(eet + "Chyba", new XAttribute("kod", errorCode), errorText),
                        isPkpValid ? null : new XElement(eet + "Varovani", new XAttribute("kod_varov", "3"), "Chybna hodnota PKP"))));
        }

        private static string ComputeBkp(byte[] pkp)
        {
            using (var sha1 = SHA1.Create())
            {
                var hex = BitConverter.ToString(sha1.ComputeHash(pkp)).Replace("-", string.Empty);
                return Regex.Replace(hex, "(.{8})(?!$)", "$1-");
            }
        }
    }
}
