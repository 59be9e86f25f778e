/*
 * Helpers for the tests. Run writes the given lines under a section header into a fresh temporary
 * in.ini, reads them back, builds the send or PKP configuration and runs it with the output going
 * to an out subfolder. Output and Detail read back the output section and the Latin-2 detail
 * files. AssertCodes checks the codes against the test certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace WelreNex.EET.Sender.Tests
{
    /// <summary>
    /// Runs an input file through the parts the way Program joins them, and checks codes against
    /// the test certificate from stubs/.
    /// </summary>
    internal static class TestRun
    {
        public const string THUMBPRINT = "7B45907B5A24E08DA300979F0C74C6B345004544";

        public const string SALE = "DicPopl=CZ00000019\nIdProvoz=11\nIdPokl=Q-126-R\nPoradCis=0/6460/ZQ42\nDatTrzby=2026-12-13 10:15:30\nCelkTrzba=1234.50\n";

        /// <summary>
        /// This is the text CreateCodes should sign for SALE; DateTimeOffset gives the unspecified
        /// date the local offset, e.g. +01:00 at UTC+01:00, as FormatDate does.
        /// </summary>
        public static readonly string SALE_TEXT = "CZ00000019|11|Q-126-R|0/6460/ZQ42|"
            + new DateTimeOffset(new DateTime(2026, 12, 13, 10, 15, 30)).ToString("yyyy-MM-dd'T'HH:mm:sszzz") + "|1234.50";

        public static List<string> Run(string section, string lines, out string outputFileName)
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The out subfolder exists before the run, and Detail reads the detail files from the
            // output file's folder.
            Directory.CreateDirectory(Path.Combine(directory, "out"));
            var inputFileName = Path.Combine(directory, "in.ini");
            File.WriteAllText(inputFileName, $"[{section}]\n{lines}");
            outputFileName = Path.Combine(directory, "out", "out.ini");

            var values = new ConfigurationFileReader(inputFileName).GetSectionConfiguration(section);
            // Any section other than OPERATION_SEND gets the PKP configuration.
            var configuration = section == Const.OPERATION_SEND
                ? (IApplicationConfiguration) new EetSendApplicationConfiguration(values)
                : new EetPkpApplicationConfiguration(values);
            configuration.OutputFileName = outputFileName;
            return ApplicationRunner.Run(configuration).ToList();
        }

        public static Dictionary<string, string> Output(string outputFileName, string title)
        {
            return new ConfigurationFileReader(outputFileName).GetSectionConfiguration(title);
        }

        public static string Detail(string outputFileName, string fileName)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(outputFileName), fileName), Encoding.GetEncoding(Const.LATIN2_CODEPAGE));
        }

        /// <summary>
        /// Pkp1+Pkp2 must be the certificate's RSA-SHA256 signature of the text, and Bkp the SHA-1
        /// of that signature.
        /// </summary>
        public static void AssertCodes(Dictionary<string, string> output, string text)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var certificate = store.Certificates.Find(X509FindType.FindByThumbprint, THUMBPRINT, false)[0];
            store.Close();

            // pkp1 holds the first 200 Base64 characters and pkp2 the rest; they are joined before
            // decoding, so a 2048-bit signature leaves 144 in pkp2.
            Assert.Equal(200, output["pkp1"].Length);
            var signature = Convert.FromBase64String(output["pkp1"] + output["pkp2"]);
            Assert.True(certificate.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(text), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var hash = BitConverter.ToString(SHA1.Create().ComputeHash(signature)).Replace("-", "");
            // This rebuilds the five dash-joined groups of eight hex digits that CreateCodes makes
            // with its regex.
            Assert.Equal(string.Join("-", Enumerable.Range(0, 5).Select(i => hash.Substring(i * 8, 8))), output["bkp"]);
            Assert.Equal(THUMBPRINT, output["certthumbprint"]);
        }
    }
}
