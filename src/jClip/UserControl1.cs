/*
 * Wraps a docked WebBrowser with no scroll bars, so callers load a page into it and then run that
 * page's playVideo and stopVideo script functions.
 */
using System;
using System.Windows.Forms;

namespace webBrowser
{
    // The Windows Forms control that vidWindow hosts: a WebBrowser showing the video player page.
    public class UserControl1 : UserControl
    {
        private WebBrowser webBrowser1;

        public UserControl1()
        {
            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.ScrollBarsEnabled = false;
            Controls.Add(webBrowser1);
        }

        public void SetUrl(string file)
        {
            webBrowser1.Navigate(file);
        }

        /// <summary>
        /// Call this only once the page from SetUrl has loaded, since the script runs in whatever
        /// Document the browser holds at that moment.
        /// </summary>
        public void PlayCurrentVideo()
        {
            webBrowser1.Document.InvokeScript("playVideo");
        }

        public void StopCurrentVideo()
        {
            webBrowser1.Document.InvokeScript("stopVideo");
        }
    }
}
