// Stand-in for the Windows Phone host's web browser launcher (Microsoft.Phone.Tasks): prints the address it is asked to open.
using System;

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            // Only prints URL here; the phone's task opens the web browser.
            Console.WriteLine("WebBrowserTask: " + URL);
        }
    }
}
