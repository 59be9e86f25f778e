/*
 * Settings shared by both operations and read by Program and ApplicationRunner.
 */
namespace WelreNex.EET.Sender
{
    internal interface IApplicationConfiguration
    {
        string OutputFileName { get; set; }

        string Operation { get; set; }

        bool ShowErrors { get; set; }
    }
}
