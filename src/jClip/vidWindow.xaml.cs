/*
 * Shows a video in a draggable WPF window by filling an HTML template and loading it in an
 * embedded browser control. SetURLVideoString writes a copy of the template with the video id put
 * in, and stores that copy's path in videoPlayerHTM. LoadURL then puts a new UserControl1 into
 * wfHost and points it at that path, so it must run after SetURLVideoString. PlayVideo and
 * StopVideo forward to that control and need LoadURL to have set web. When the close storyboard
 * completes, the video is stopped, OnClickCloseWindow is raised, and the window closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.IO;
using System.Windows.Automation;
using webBrowser;

namespace jClip {
    public partial class vidWindow : Window {
        private UserControl1 web = null;
        public event EventHandler OnClickCloseWindow;
        private string videoPlayerHTM;

        public vidWindow() {
            InitializeComponent();
        }
       
        private void fWindow_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Clicks hypClose through its automation peer's Invoke pattern, just as a user click
        /// would; any failure is ignored.
        /// </summary>
        public void ClickHyperClose()
        {
            try
            {
                HyperlinkAutomationPeer hypAP = new HyperlinkAutomationPeer(hypClose);
                IInvokeProvider invokeProv = hypAP.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invokeProv.Invoke();
            }
            catch { }            
        }

        /// <summary>
        /// For example, template "player.htm" gives the output "player_.htm", and videostring
        /// "x/abcdefghijk" gives the id "abcdefghijk", its last 11 characters. A shorter
        /// videostring makes Substring throw, and the message box reports it. If the template file
        /// does not exist, nothing is written.
        /// </summary>
        public void SetURLVideoString(string templatefile,string videostring, string artisttrack) {
            FileInfo fi = null;
            try {
                lblArtistTrack.Content = artisttrack;
                videoPlayerHTM = templatefile.Replace(".htm", "_.htm");
                string videoId = videostring.Substring(videostring.Length - 11);
                fi = new FileInfo(templatefile);
                if (fi != null && fi.Exists) {
                    string[] lines = File.ReadAllLines(templatefile, System.Text.Encoding.UTF8);
                    bool found = false;
                    int i = 0;
                    // Only the first line that holds the placeholder is changed, and the loop
                    // stops there. If no line holds it, the lines are copied unchanged.
                    while (!found && i < lines.Length) {
                        if (lines[i].Contains("00000000000")) {
                            lines[i] = lines[i].Replace("00000000000", videoId);
                            found = true;
                        }
                        else {
                            i++;
                        }
                    }
                    File.WriteAllLines(videoPlayerHTM, lines, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void storyBoardCompleted(object sender, EventArgs e) {
        }


        /// <summary>
        /// Each call creates a fresh browser control and replaces wfHost's current child with it.
        /// </summary>
        public void LoadURL() {
            try {
                web = new UserControl1();
                wfHost.Child = web;
                web.SetUrl(videoPlayerHTM);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Throws if LoadURL has not run yet, since web starts out null.
        /// </summary>
        public void PlayVideo() {
            web.PlayCurrentVideo();                
        }

        public void StopVideo() {
            web.StopCurrentVideo();
        }

        private void vidWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void vidWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Centres the window over Owner, shifted 5 pixels to the left. With no owner this
                // throws, and the error is swallowed.
                Top = Owner.Top +Owner.Height / 2 - 0 - Height / 2;
                Left = Owner.Left +Owner.Width / 2 - 5 - Width / 2;
            }
            catch { }
        }

        private void rectClose_MouseEnter(object sender, MouseEventArgs e) {
            tblockClose.Background = Brushes.Black;
        }

        private void rectClose_MouseLeave(object sender, MouseEventArgs e) {
            tblockClose.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Stops playback first, so the video is halted before listeners hear of the close and
        /// before the window is closed.
        /// </summary>
        private void closeStoryCompleted(object sender, EventArgs e) {
            StopVideo();
            if (this.OnClickCloseWindow != null) {
                OnClickCloseWindow(this, null);
            }
            Close();
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

    }
}
