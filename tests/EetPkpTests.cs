/*
 * Runs PKP generation through TestRun with the test certificate and sale. It checks that the
 * written codes verify against the certificate and that the detail files hold the expected texts.
 * It also checks that an IdPokl of a single quote is signed as that one character.
 */
using Xunit;

namespace WelreNex.EET.Sender.Tests
{
    public class EetPkpTests
    {
        [Fact]
        public void GeneratePkp_WritesCodesThatVerify_AndDetailsBesideOutput()
        {
            var errors = TestRun.Run(Const.OPERATION_GENERATE_PKP, $"CertThumbprint={TestRun.THUMBPRINT}\n{TestRun.SALE}", out var outputFileName);

            Assert.Empty(errors);
            TestRun.AssertCodes(TestRun.Output(outputFileName, Const.TITLE_PKP), TestRun.SALE_TEXT);
            Assert.Contains("vygenerovány", TestRun.Detail(outputFileName, Const.FILE_DETAIL_SHORT));
            Assert.Contains(TestRun.THUMBPRINT, TestRun.Detail(outputFileName, Const.FILE_DETAIL_FULL));

            // A lone quote is a value of its own, not a pair of quotes around nothing.
            Assert.Empty(TestRun.Run(Const.OPERATION_GENERATE_PKP, $"CertThumbprint={TestRun.THUMBPRINT}\n{TestRun.SALE.Replace("Q-126-R", "'")}", out outputFileName));
            TestRun.AssertCodes(TestRun.Output(outputFileName, Const.TITLE_PKP), TestRun.SALE_TEXT.Replace("Q-126-R", "'"));
        }

    }
}
