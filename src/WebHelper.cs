/*
 * Opens a URL in a browser with two fallbacks: the shell's default handler first, Internet
 * Explorer if that raises Win32Exception, and a message box with the URL when neither starts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace BelroFen.Common
{
    public class WebHelper
    {
// ReSharper disable InconsistentNaming
        public static string BrowserError = "Unable to start web browser.  Please manually visit {0}";
// ReSharper restore InconsistentNaming
        public static void VisitWebsite(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                try
                {
                    //eventually this wont be valid, as it is hardcoding the internet explorer
                    Process.Start(new ProcessStartInfo("IExplore.exe", url));
                }
                catch
                {
                    MessageBox.Show(string.Format(BrowserError, url));
                }
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(BrowserError, url));
            }
        }

    }
}
