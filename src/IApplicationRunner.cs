/*
 * ApplicationRunner calls CheckConfiguration first and calls Run only when it returns no errors.
 */
using System.Collections.Generic;

namespace WelreNex.EET.Sender
{
    internal interface IApplicationRunner
    {
        IEnumerable<string> CheckConfiguration();
        IEnumerable<OutputFileInfo> Run();
    }
}
