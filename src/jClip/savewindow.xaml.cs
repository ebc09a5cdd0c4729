using System;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Collections;
using System.Collections.Generic;

using jClip.Properties;

namespace jClip
{
    public partial class saveWindow : Window
    {
        /// <summary>
        /// Backing delegate for OnClickCloseWindow. It is raised only from closeStoryCompleted,
        /// just before the window closes, with null event arguments.
        /// </summary>
        private EventHandler _CloseWindowHandler;

        public event EventHandler OnClickCloseWindow
        {
            add { _CloseWindowHandler += value; }
            remove { _CloseWindowHandler -= value; }
        }

        /// <summary>
        /// Owner of the shared state and the saved-search collection. Almost every method
        /// dereferences it, so it must not be null.
        /// </summary>
        private Window1 parentWindow;

        /// <summary>
        /// Sort state for gvch_Click: the header clicked last and the direction used then, so a
        /// second click on the same header can reverse the order.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Arrow header templates looked up once in the constructor. If a resource key is missing,
        /// the as cast leaves the field null and the sorted column shows no arrow.
        /// </summary>
        private DataTemplate _hdrArrowUp = null;
        private DataTemplate _hdrArrowDown = null;

        /// <summary>
        /// The single embedded player window, created on demand in J_Click and reset to null when
        /// it reports closing. videoPlayerArtistTrack holds the "Artist | Track" caption built by
        /// UpdateSavedWebSearch for the next player load.
        /// </summary>
        private vidWindow videoPlayer;
        private string videoPlayerArtistTrack;

        public saveWindow(Window1 parent)
        {
            InitializeComponent();
            parentWindow = parent;

            // The arrow templates must be read after InitializeComponent, because the window's
            // Resources dictionary is only filled once the XAML has loaded.
            _hdrArrowUp = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
            _hdrArrowDown = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;

        }
        // Allow the window to be dragged when clicked.
        private void sWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which is why it runs inside this
            // handler.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        public void InitColorProperties(SolidColorBrush fill)
        {
            jRectangle.Fill = fill;

            // On dark fills the close glyph is drawn white once opacity reaches 0.75, as in
            // CheckBlackCase, otherwise black.
            if (fill.Color == Brushes.Black.Color || fill.Color == Brushes.Navy.Color || fill.Color == Brushes.Blue.Color || fill.Color == Brushes.Maroon.Color)
            {
                // Uses the stored opacity rather than jRectangle.Opacity, because InitProperties
                // may not have copied the stored value to the rectangle yet.
                if (parentWindow.jCState.saveSearchWindowOpacity >= 0.75)
                {
                    rectClose.Stroke = rectClose1.Stroke = rectClose2.Stroke = Brushes.White;
                    return;
                }
            }
            rectClose.Stroke = rectClose1.Stroke = rectClose2.Stroke = Brushes.Black;
        }
        public void InitProperties()
        {
            // Applies the stored opacity, rebuilds the three columns from the stored widths, and
            // mirrors the useVideoPlayer flag into the checkbox. After this, cbUsePlayer_Click
            // only toggles the flag, so the two stay in step.
            jRectangle.Opacity = parentWindow.jCState.saveSearchWindowOpacity;

            AssignArtistTrackCols();

            if (parentWindow.jCState.useVideoPlayer)
                cbUsePlayer.IsChecked = true;
            else
                cbUsePlayer.IsChecked = false;
        }
        private void storyBoardCompleted(object sender, EventArgs e)
        {
            // Rebuilding the columns here creates new header objects, so any sort arrow from
            // before the storyboard is dropped.
            AssignArtistTrackCols();
        }
        private void sWindow_Activated(object sender, EventArgs e)
        {
            // Dims the list to 0.15 when the window loses focus and restores full opacity when it
            // gets focus back.
            lbSaveSearches.Opacity = 1;
        }
        private void sWindow_Deactivated(object sender, EventArgs e)
        {
            lbSaveSearches.Opacity = .15;
        }
        private void closeStoryCompleted(object sender, EventArgs e)
        {
            // Subscribers are notified before Close, so they still see a live window. The null
            // check covers the case where nothing has subscribed.
            if (_CloseWindowHandler != null)
                this._CloseWindowHandler(this, null);

            Close();
        }
        private void rectClose_MouseEnter(object sender, MouseEventArgs e)
        {
            tblockClose.Background = Brushes.Black;
        }
        private void rectClose_MouseLeave(object sender, MouseEventArgs e)
        {
            tblockClose.Background = Brushes.Transparent;
        }
        private void lvSearches_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both mouse buttons run the same search. The argument only decides whether a link is
            // opened too: 0 for left, which may open it, and 1 for right, which never does.
            UpdateSavedWebSearch(0);
        }
        private void lvSearches_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSavedWebSearch(1);
        }
        private void J_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag carries the URL, set by UpdateSavedWebSearch or by the LinkCell
                // template. A missing Tag or a sender that is not a Hyperlink throws, and the
                // catch below turns that into a message box.
                string url = (string)(sender as Hyperlink).Tag;

                if(!url.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                    url = "http://" + url;

                // YouTube watch pages go to the embedded player only when the user has enabled it.
                // Every other link, and YouTube links with the player off, goes to the external
                // browser.
                if (url.StartsWith("http://www.youtube.com/watch?", StringComparison.InvariantCultureIgnoreCase) && parentWindow.jCState.useVideoPlayer)
                {
                    // The first video creates the player, owned by this window and centred over
                    // it, with its top clamped to 0 so it cannot start above the screen. Later
                    // videos reuse the same window: the current video is stopped and the new URL
                    // is loaded.
                    if (videoPlayer == null)
                    {
                        videoPlayer = new vidWindow();
                        videoPlayer.Owner = this;
                        double top = Top + Height / 2 - 0 - videoPlayer.Height / 2;
                        if (top < 0) top = 0;
                        videoPlayer.Top = top;
                        videoPlayer.Left = Left + Width / 2 - 0 - videoPlayer.Width / 2;
                        // This subscription is what lets videoPlayer_OnClickCloseWindow reset the
                        // field, so the next YouTube link opens a fresh player.
                        videoPlayer.OnClickCloseWindow += new EventHandler(videoPlayer_OnClickCloseWindow);

                        videoPlayer.SetURLVideoString(parentWindow.videoPlayerTemplatePath, url, videoPlayerArtistTrack);
                        videoPlayer.LoadURL();
                        videoPlayer.Show();
                    }
                    else
                    {
                        videoPlayer.StopVideo();
                        videoPlayer.SetURLVideoString(parentWindow.videoPlayerTemplatePath, url, videoPlayerArtistTrack);
                        videoPlayer.LoadURL();
                    }                    
                }
                else
                {
                    // An empty browser setting is replaced with IExplore.exe and stored in the
                    // shared state, so later launches use it without checking again.
                    if (parentWindow.jCState.browserApp == string.Empty)
                        parentWindow.jCState.browserApp = "IExplore.exe";

                    System.Diagnostics.Process.Start(parentWindow.jCState.browserApp, "\"" + url.Replace("\"", "%22") + "\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void videoPlayer_OnClickCloseWindow(object sender, EventArgs args)
        {
            // Removing a newly constructed delegate still detaches the original one, because
            // delegates compare equal when they have the same target and method.
            videoPlayer.OnClickCloseWindow -= new EventHandler(videoPlayer_OnClickCloseWindow);
            videoPlayer = null;
        }
        private void AssignArtistTrackCols()
        {
            try
            {
                // Builds a new GridView on each call rather than changing the existing one. Column
                // reordering is turned off so the column indexes read in sWindow_Closing stay
                // Artist, Track, Link.
                GridView mygridView = new GridView();
                mygridView.AllowsColumnReorder = false;

                GridViewColumn gvc1 = new GridViewColumn();
                gvc1.DisplayMemberBinding = new Binding("Artist");
                GridViewColumnHeader jArtistHeader = new GridViewColumnHeader();
                jArtistHeader.Content = "Artist";
                // Each header's Tag names the property to sort by. gvch_Click reads it and passes
                // it to Sort, which sets it on every entry as SortColumnPropertyName.
                jArtistHeader.Tag = "Artist";
                jArtistHeader.Click += new RoutedEventHandler(gvch_Click);
                gvc1.Header = jArtistHeader;
                // A stored width is used only if it is positive and below the list's MaxWidth. A
                // never-saved width of 0, or a value at or above MaxWidth, falls back to
                // jClipState.defaultLVColumnWidth. The same rule applies to all three columns.
                if (parentWindow.jCState.artistColWidth > 0 && parentWindow.jCState.artistColWidth < lvSearches.MaxWidth)
                    gvc1.Width = parentWindow.jCState.artistColWidth;
                else
                    gvc1.Width = jClipState.defaultLVColumnWidth;
                mygridView.Columns.Add(gvc1);

                GridViewColumn gvc2 = new GridViewColumn();
                gvc2.DisplayMemberBinding = new Binding("Track");
                GridViewColumnHeader jTrackHeader = new GridViewColumnHeader();
                jTrackHeader.Content = "Track";
                jTrackHeader.Tag = "Track";
                jTrackHeader.Click += new RoutedEventHandler(gvch_Click);
                gvc2.Header = jTrackHeader;
                if (parentWindow.jCState.trackColWidth > 0 && parentWindow.jCState.trackColWidth < lvSearches.MaxWidth)
                    gvc2.Width = parentWindow.jCState.trackColWidth;
                else
                    gvc2.Width = jClipState.defaultLVColumnWidth;
                mygridView.Columns.Add(gvc2);

                GridViewColumn gvc3 = new GridViewColumn();
                // The Link column has no DisplayMemberBinding. Its cells come from the LinkCell
                // resource template instead.
                gvc3.CellTemplate = this.Resources["LinkCell"] as DataTemplate;
                GridViewColumnHeader jLinkHeader = new GridViewColumnHeader();
                jLinkHeader.Content = "Link";
                jLinkHeader.Tag = "Link";
                jLinkHeader.Click += new RoutedEventHandler(gvch_Click);
                gvc3.Header = jLinkHeader;
                if (parentWindow.jCState.linkColWidth > 0 && parentWindow.jCState.linkColWidth < lvSearches.MaxWidth)
                    gvc3.Width = parentWindow.jCState.linkColWidth;
                else
                    gvc3.Width = jClipState.defaultLVColumnWidth;
                mygridView.Columns.Add(gvc3);


                lvSearches.View = mygridView;
                // Clearing ItemsSource first makes the next line take effect even though the
                // collection reference is the same, so the rows are regenerated under the new
                // view.
                lvSearches.ItemsSource = null;
                lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void gvch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OriginalSource is used so that only clicks that start on a column header count.
                // The Padding header, the filler to the right of the last column, is ignored.
                GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
                if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A header that differs from the last one always starts ascending. Clicking
                    // the same header again flips the direction. Example: Artist gives ascending,
                    // Artist again gives descending, then Track gives ascending and the arrow on
                    // Artist is cleared.
                    if (headerClicked != _lastHeaderClicked)
                        direction = ListSortDirection.Ascending;
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }

                    // Reads the Tag from the column's own header object, which is the same
                    // GridViewColumnHeader created in AssignArtistTrackCols, so the sort key is
                    // "Artist", "Track" or "Link".
                    GridViewColumnHeader column = headerClicked.Column.Header as GridViewColumnHeader;
                    Sort(column.Tag as string, direction);

                    if (direction == ListSortDirection.Ascending)
                        headerClicked.Column.HeaderTemplate = _hdrArrowUp;
                    else
                        headerClicked.Column.HeaderTemplate = _hdrArrowDown;


                    // Only one column shows an arrow at a time: the previous column's template is
                    // cleared unless it is the column just sorted. Any failure here is swallowed,
                    // so a bad click has no effect.
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                        _lastHeaderClicked.Column.HeaderTemplate = null;

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
            catch
            {
            }
        }
        private void Sort(string sortBy, ListSortDirection direction)
        {
            try
            {
                ArrayList arraySearches = new ArrayList();

                // Every entry is told the sort column first, and the entries' own comparison uses
                // it when ArrayList.Sort runs. The sorted copy then replaces the contents of the
                // shared collection in place.
                foreach (jArtistTrack jat in parentWindow.jCSavedSearches.savedSearches)
                {
                    jat.SortColumnPropertyName = sortBy;
                    arraySearches.Add(jat);
                }

                arraySearches.Sort();

                parentWindow.jCSavedSearches.savedSearches.Clear();

                // Descending order is the ascending result added back in reverse. For example,
                // sorted a, b, c is re-added as c, b, a. If anything throws after Clear, the catch
                // swallows it, and the collection keeps whatever had been re-added by then.
                if (direction == ListSortDirection.Ascending)
                {
                    foreach (jArtistTrack jat in arraySearches)
                        parentWindow.jCSavedSearches.savedSearches.Add(jat);
                }
                else
                {
                    for (int i = arraySearches.Count - 1; i >= 0; i--)
                        parentWindow.jCSavedSearches.savedSearches.Add((jArtistTrack)arraySearches[i]);
                }

                lvSearches.ItemsSource = null;
                lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;

            }
            catch
            {
            }
        }
        private void sWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel is ignored when it would push opacity below jClipState.OpacityMinimum or
            // above 1. Otherwise each notch adds or removes one OpacityIncrement, whatever the
            // size of Delta.
            if (jRectangle.Opacity <= jClipState.OpacityMinimum && e.Delta <= 0)
                return;

            if (jRectangle.Opacity >= 1 && e.Delta >= 0)
                return;

            try
            {
                if (e.Delta > 0)
                    jRectangle.Opacity += jClipState.OpacityIncrement;
                else
                    jRectangle.Opacity -= jClipState.OpacityIncrement;

                // The new opacity is stored for later sessions. CheckBlackCase then updates the
                // close glyph's colour, since crossing 0.75 can change it.
                parentWindow.jCState.saveSearchWindowOpacity = jRectangle.Opacity;
            }
            catch
            {
            }
            CheckBlackCase();
        }
        private void sWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Docks this window under the parent: it is 10 units narrower, overlaps the
                // parent's bottom edge by 11 units, and is centred. Example: for a parent with
                // Left 100 and Width 400, the width is 390 and Left = 100 + 200 - 5 - 195 = 100.
                this.Width = parentWindow.Width - 10;
                Top = parentWindow.Top + parentWindow.Height - 11;
                Left = parentWindow.Left + parentWindow.Width / 2 - 5 - this.Width / 2;
                this.Activate();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Applies the same rule as InitColorProperties, but to the live rectangle opacity. A
        /// stroke is reassigned only when its colour actually changes. The casts assume the fill
        /// and stroke are SolidColorBrush, as InitColorProperties and the glyph code set them.
        /// </summary>
        private void CheckBlackCase()
        {
            if ((jRectangle.Fill as SolidColorBrush).Color == Brushes.Black.Color || (jRectangle.Fill as SolidColorBrush).Color == Brushes.Navy.Color || (jRectangle.Fill as SolidColorBrush).Color == Brushes.Blue.Color || (jRectangle.Fill as SolidColorBrush).Color == Brushes.Maroon.Color)
            {
                if (jRectangle.Opacity >= .75)
                {
                    if ((rectClose.Stroke as SolidColorBrush).Color != Brushes.White.Color)
                        rectClose.Stroke = rectClose1.Stroke = rectClose2.Stroke = Brushes.White;
                }
                else
                {
                    if ((rectClose.Stroke as SolidColorBrush).Color != Brushes.Black.Color)
                        rectClose.Stroke = rectClose1.Stroke = rectClose2.Stroke = Brushes.Black;
                }
            }
            else
            {
                if ((rectClose.Stroke as SolidColorBrush).Color != Brushes.Black.Color)
                    rectClose.Stroke = rectClose1.Stroke = rectClose2.Stroke = Brushes.Black;
            }
        }
        private void thumbGrip_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {

                // A resize step is applied only if the resulting size stays strictly between the
                // minimum and maximum. A step that would overshoot is dropped, not clamped. For
                // example, with MaxWidth 800, width 790 and a change of +15, the width stays at
                // 790. Only the height is stored in the shared state.
                if (this.Width + e.HorizontalChange < this.MaxWidth && this.Width + e.HorizontalChange > this.MinWidth)
                    this.Width = this.Width + e.HorizontalChange;

                if (this.Height + e.VerticalChange < this.MaxHeight && this.Height + e.VerticalChange > this.MinHeight)
                {
                    this.Height = this.Height + e.VerticalChange;
                    parentWindow.jCState.savWindowHeight = this.Height;
                }
            }
            catch
            {
            }
        }
        private void buttonDeleteAllSearches(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for confirmation first. After a Yes, the list is rebound even when it was
                // already empty, so the view always matches the collection.
                if (parentWindow.jCSavedSearches != null)
                {
                    string message = "Are you sure you want to delete all of your saved searches?\n\n";
                    if (MessageBox.Show(message, Properties.Resources.jClipMsg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (parentWindow.jCSavedSearches.savedSearches.Count > 0)
                        {
                            parentWindow.jCSavedSearches.savedSearches.Clear();
                        }

                        lvSearches.ItemsSource = null;
                        lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private bool UpdateSavedWebSearch(int button)
        {
            // Nothing happens without a selection. In that case the method returns false, and it
            // returns true after a search that opened no link.
            if (lvSearches.Items.Count > 0 && lvSearches.SelectedIndex >= 0)
            {
                try
                {
                    List<string> searchNames = new List<string>();
                    string words = string.Empty;
                    string link = string.Empty;

                    if (lvSearches.SelectedItem != null)
                    {
                        jArtistTrack jat = lvSearches.SelectedItem as jArtistTrack;
                        // Builds two strings from the selected entry. words joins its parts with "
                        // + " for the search, and videoPlayerArtistTrack joins them with " | " as
                        // the player caption. Example: Artist "A" and Track "B" give "A + B" and
                        // "A | B". Empty fields are skipped without a separator.
                        videoPlayerArtistTrack = string.Empty;

                        if (jat.Artist != string.Empty)
                        {
                            searchNames.Add(jat.Artist);
                            words = jat.Artist;
                            videoPlayerArtistTrack = jat.Artist;
                        }
                        if (jat.Track != string.Empty)
                        {
                            searchNames.Add(jat.Track);
                            words += (words != string.Empty ? " + " : string.Empty) + jat.Track;
                            videoPlayerArtistTrack += (videoPlayerArtistTrack != string.Empty ? " | " : string.Empty) + jat.Track;
                        }
                        if (jat.MyLink != string.Empty)
                        {
                            link = jat.MyLink;
                        }
                    }
                    if (parentWindow.jCSearchState != null)
                    {
                        // Appends each keyword the user marked Include. For example, "A + B" with
                        // the included keyword "live" becomes "A + B + live". The bare artist and
                        // track names go separately in searchNames.
                        foreach (jClipKeyword word in parentWindow.jCSearchState.searchKeywords)
                        {
                            if (word.userPreference == IncludeInfo.Include)
                            {
                                if (words != string.Empty)
                                    words += " + ";
                                words += word.word;
                            }
                        }
                    }

                    parentWindow.PerformSearch(SaveWebMenu, words, searchNames, link);

                    if (button == 0 && link != null && link != string.Empty)
                    {
                        if (link.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Mouse capture on SaveWebMenu is released first. A Hyperlink is then
                            // built in code and clicked through its automation peer's Invoke
                            // pattern, which raises Click and so routes the link through J_Click
                            // and its player or browser choice.
                            SaveWebMenu.ReleaseMouseCapture();

                            Run jRun = new Run("MyLink");
                            Hyperlink myHyperlink = new Hyperlink(jRun);
                            myHyperlink.Tag = link;
                            myHyperlink.Click += new RoutedEventHandler(J_Click);

                            HyperlinkAutomationPeer fHAP = new HyperlinkAutomationPeer(myHyperlink);
                            IInvokeProvider invokeProv = fHAP.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                            invokeProv.Invoke();
                            return false;
                        }
                    }
                }
                catch
                {
                }
                // Any exception during the search or the link launch is swallowed, and the method
                // still reports true.
                return true;
            }
            return false;
        }
        private void cbUsePlayer_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the shared flag instead of reading IsChecked, which relies on the checkbox
            // having been synced in InitProperties. Turning the player off also closes an open
            // player window, and any error from that is ignored.
            if (parentWindow.jCState.useVideoPlayer == true)
            {
                parentWindow.jCState.useVideoPlayer = false;
                if (videoPlayer != null)
                {
                    try
                    {
                        videoPlayer.ClickHyperClose();
                    }
                    catch
                    {
                    }
                }
            }
            else
                parentWindow.jCState.useVideoPlayer = true;

        }
        private void newATEntry(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the dialog is confirmed, the three text boxes become a new entry appended at
                // the end of the collection. DisplayNewArtistTrack then selects that last row.
                artistTrackEntry entryDialog = new artistTrackEntry();
                entryDialog.Owner = this;
                entryDialog.Title += " - Add new entry";

                if (entryDialog.ShowDialog() == true)
                {
                    jArtistTrack a = new jArtistTrack();
                    a.Artist = entryDialog.tbArtist.Text;
                    a.Track = entryDialog.tbTrack.Text;
                    a.MyLink = entryDialog.tbLink.Text;
                    parentWindow.jCSavedSearches.savedSearches.Add(a);

                    DisplayNewArtistTrack(a);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        public void DisplayNewArtistTrack(jArtistTrack jat)
        {
            // Rebinds, then selects the last row, which is where newly added entries go. On an
            // empty list, Count - 1 is -1, which clears the selection.
            lvSearches.ItemsSource = null;
            lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;
            lvSearches.SelectedIndex = lvSearches.Items.Count - 1;
            lvSearches.ScrollIntoView(lvSearches.SelectedItem);
        }
        public void DisplayExistingArtistTrack(int jIndex)
        {
            // The caller supplies the index. It is applied as given and the row is scrolled into
            // view.
            lvSearches.SelectedIndex = jIndex;
            lvSearches.ScrollIntoView(lvSearches.SelectedItem);
        }
        private void editATEntry(object sender, RoutedEventArgs e)
        {
            if (lvSearches.Items.Count > 0 && lvSearches.SelectedIndex >= 0)
            {
                try
                {
                    if (lvSearches.SelectedItem != null)
                    {
                        artistTrackEntry entryDialog = new artistTrackEntry();
                        entryDialog.Owner = this;
                        entryDialog.Title += " - Edit existing entry";

                        jArtistTrack jat = lvSearches.SelectedItem as jArtistTrack;

                        // Preloads only the non-empty fields, so the dialog's own defaults stay in
                        // place for empty ones.
                        if (jat.Artist != string.Empty)
                        {
                            entryDialog.tbArtist.Text = jat.Artist;
                        }
                        if (jat.Track != string.Empty)
                        {
                            entryDialog.tbTrack.Text = jat.Track;
                        }
                        if (jat.MyLink != string.Empty)
                        {
                            entryDialog.tbLink.Text = jat.MyLink;
                        }

                        if (entryDialog.ShowDialog() == true)
                        {
                            // The selected index is captured before the rebind so it can be
                            // restored afterwards. The collection is rebuilt in its original
                            // order, with the edited entry replaced by a new object.
                            int myIndex = lvSearches.SelectedIndex;
                            ArrayList arraySearches = new ArrayList();

                            foreach (jArtistTrack a in parentWindow.jCSavedSearches.savedSearches)
                            {
                                // Entries are matched by value on all three fields, not by
                                // reference. Every saved duplicate of the selected entry is
                                // replaced by the edited values.
                                if (jat.Artist == a.Artist && jat.Track == a.Track && jat.MyLink == a.MyLink)
                                {
                                    jArtistTrack newA = new jArtistTrack();
                                    newA.Artist = entryDialog.tbArtist.Text;
                                    newA.Track = entryDialog.tbTrack.Text;
                                    newA.MyLink = entryDialog.tbLink.Text;
                                    arraySearches.Add(newA);
                                }
                                else
                                    arraySearches.Add(a);
                            }

                            parentWindow.jCSavedSearches.savedSearches.Clear();

                            foreach (jArtistTrack a in arraySearches)
                                parentWindow.jCSavedSearches.savedSearches.Add(a);

                            lvSearches.ItemsSource = null;
                            lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;
                            lvSearches.SelectedIndex = myIndex;
                        }
                    }


                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }
        private void delATEntry(object sender, RoutedEventArgs e)
        {
            if (lvSearches.Items.Count > 0 && lvSearches.SelectedIndex >= 0)
            {
                try
                {
                    if (lvSearches.SelectedItem != null)
                    {
                        jArtistTrack jat = lvSearches.SelectedItem as jArtistTrack;

                        // The confirmation shows all three fields, so the user can see exactly
                        // which entry is about to go.
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Are you sure you want to delete this entry?\n\n");
                        sb.Append("Artist : " + jat.Artist + "\n");
                        sb.Append("Track : " + jat.Track + "\n");
                        sb.Append("Link : " + jat.MyLink + "\n\n");

                        if (MessageBox.Show(sb.ToString(), Properties.Resources.jClipMsg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ArrayList arraySearches = new ArrayList();

                            foreach (jArtistTrack a in parentWindow.jCSavedSearches.savedSearches)
                            {
                                // Keeps every entry that differs in any field. All exact
                                // duplicates of the selected entry are removed together, and the
                                // rest keep their order.
                                if (!(jat.Artist == a.Artist && jat.Track == a.Track && jat.MyLink == a.MyLink))
                                    arraySearches.Add(a);
                            }

                            parentWindow.jCSavedSearches.savedSearches.Clear();

                            foreach (jArtistTrack a in arraySearches)
                                parentWindow.jCSavedSearches.savedSearches.Add(a);

                            lvSearches.ItemsSource = null;
                            lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }
        private void newATLinkEntry(object sender, RoutedEventArgs e)
        {
            if (lvSearches.Items.Count > 0 && lvSearches.SelectedIndex >= 0)
            {
                try
                {
                    if (lvSearches.SelectedItem != null)
                    {
                        artistTrackEntry entryDialog = new artistTrackEntry();
                        entryDialog.Owner = this;
                        entryDialog.Title += " - Add link to existing entry";

                        jArtistTrack jat = lvSearches.SelectedItem as jArtistTrack;

                        if (jat.Artist != string.Empty)
                        {
                            entryDialog.tbArtist.Text = jat.Artist;
                        }
                        if (jat.Track != string.Empty)
                        {
                            entryDialog.tbTrack.Text = jat.Track;
                        }
                        if (Clipboard.ContainsText(System.Windows.TextDataFormat.Text))
                        {
                            string str = Clipboard.GetText(System.Windows.TextDataFormat.Text);
                            if (str.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                            {
                                entryDialog.tbLink.Text = Clipboard.GetText(System.Windows.TextDataFormat.Text);
                                entryDialog.tbLink.Foreground = Brushes.OrangeRed;
                            }
                            else
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append("'" + str + "'");
                                sb.Append("\n\nis not a valid web link.\n\n");
                                sb.Append("Please ensure that your link includes the 'http://' prefix.");
                                MessageBox.Show(sb.ToString(), Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }


                        if (entryDialog.ShowDialog() == true)
                        {
                            int myIndex = lvSearches.SelectedIndex;
                            ArrayList arraySearches = new ArrayList();

                            foreach (jArtistTrack a in parentWindow.jCSavedSearches.savedSearches)
                            {
                                // Matching uses only Artist and Track, so every entry with that
                                // pair, whatever its current link, is replaced by one carrying the
                                // dialog's values.
                                if (jat.Artist == a.Artist && jat.Track == a.Track)
                                {
                                    jArtistTrack newA = new jArtistTrack();
                                    newA.Artist = entryDialog.tbArtist.Text;
                                    newA.Track = entryDialog.tbTrack.Text;
                                    newA.MyLink = entryDialog.tbLink.Text;
                                    arraySearches.Add(newA);
                                }
                                else
                                    arraySearches.Add(a);
                            }

                            parentWindow.jCSavedSearches.savedSearches.Clear();

                            foreach (jArtistTrack a in arraySearches)
                                parentWindow.jCSavedSearches.savedSearches.Add(a);

                            lvSearches.ItemsSource = null;
                            lvSearches.ItemsSource = parentWindow.jCSavedSearches.savedSearches;
                            lvSearches.SelectedIndex = myIndex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }
        private void sWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Stores the widths by column index, 0 Artist, 1 Track and 2 Link, so that
                // AssignArtistTrackCols can restore them next time. Any failure here is ignored so
                // that closing is never blocked.
                GridView gv = lvSearches.View as GridView;

                parentWindow.jCState.artistColWidth = gv.Columns[0].Width;
                parentWindow.jCState.trackColWidth = gv.Columns[1].Width;
                parentWindow.jCState.linkColWidth = gv.Columns[2].Width;

            }
            catch
            {
            }
        }

    }
}
