/*
 * Runs a small always-available WPF window that connects to iTunes through its COM library, shows
 * the playing artist and track or radio station with cover artwork, and builds a right-click menu
 * of web search links for whatever is playing. The constructor chooses a per-user data folder,
 * copies default files into it, loads three XML files (display settings, search sites and
 * keywords, saved artist/track pairs) and looks for an iTunes process. The Loaded handler then
 * creates the COM object, checks its interface version, subscribes to its events and refreshes the
 * display once. Each later iTunes event goes through ChangeTracksUI, which refreshes the shared
 * searchNames list and searchArtworkFile path via GetITunesData and then queues setTrackInfo on
 * the window's dispatcher. The right-click handler rebuilds menus and the web search menu from
 * that same shared state. Closing from the window, accepting an update, or iTunes quitting writes
 * all three XML files back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using iTunesLib;

namespace jClip
{
    public partial class Window1 : Window
    {
        private const string msnID = "YOUR_MSN_APP_ID";
        /// <summary>
        /// These are bare file names: the constructor reads them relative to the working directory
        /// as shipped defaults, and also appends them to the per-user folder to form the paths that
        /// are actually loaded and saved.
        /// </summary>
        private const string UserPersistFile = "jClipSettings.xml";
        private const string UserSearchFile = "jClipSearch.xml";
        private const string UserSavedSearchesFile = "jClipSavedSearches.xml";
        private const string VideoPlayerTemplatefile = "VideoPlayerTemplate.htm";
        private const string GenericArtworkFile = "GenericArtwork.png";
        private const string Manufacturer = "WellaRia Corporation";
        private const string Productname = "jClip";
        /// <summary>
        /// Minimum COM interface version (major 1, minor 10) passed to iTunes CheckVersion in the
        /// Loaded handler; if iTunes reports an older interface, jClip shows an error and closes.
        /// </summary>
        private const int iTunesCOM_major_version = 1;
        private const int iTunesCOM_minor_version = 10;
        /// <summary>
        /// Serves both as the visible text of the store link and as its Tag; ClearWebMenu compares
        /// each link's Tag with this text to decide whether to detach MusicStore_Click or J_Click.
        /// </summary>
        private const string iTunesMusicStore = "iTunes Music Store";
        /// <summary>
        /// The Win32 WM_CLOSE message number, which CloseSplashScreen posts to the splash-screen
        /// process windows so they close themselves.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Filled once by SetColors, the first time the color menu is empty; each entry becomes one
        /// menu item whose Tag and Foreground hold the brush.
        /// </summary>
        private List<ColorItem> colorBrushes;
        /// <summary>
        /// Persisted display settings. It also carries the transient fields searchQuery,
        /// radioStationURL and radioStationName; LoadjState blanks them after loading so that the
        /// first right-click treats the search as new.
        /// </summary>
        public jClipState jCState;
        public jClipSearch jCSearchState;
        public jClipSavedSearches jCSavedSearches;
        /// <summary>
        /// Becomes true at the end of the first BuildMenus call. The Set* menu builders add items
        /// and attach Click handlers only while it is false, so later right-clicks only refresh
        /// check marks and do not duplicate entries or handlers.
        /// </summary>
        public bool PopulatedMenusYet;
        private Cursor mainCursor;
        /// <summary>
        /// Main window handle of the first process matching jCState.itunesClassName; in attached
        /// mode it becomes the native owner of this window.
        /// </summary>
        private IntPtr itunesIntPtr;
        private iTunesApp itunes;
        /// <summary>
        /// Guards nearly every COM read. SetiTunesAsOwner sets it, the COM-calls-enabled event sets
        /// it, and the COM-calls-disabled event clears it, so reads are skipped while iTunes
        /// refuses COM calls.
        /// </summary>
        private bool itunesReady;
        /// <summary>
        /// When false, SetSettings collapses the settings, result-count, safe-search and timeout
        /// menus.
        /// </summary>
        private bool UseLiveSearch;
        /// <summary>
        /// Rebuilt by GetITunesData on each refresh. Element 0 is shown as the band and used as the
        /// artist, element 1 as the track; later elements come from parsing a stream title and only
        /// feed the search query.
        /// </summary>
        private List<string> searchNames;
        /// <summary>
        /// Path of the cached cover image for the current track, or empty when none applies;
        /// HandleArtwork falls back to the generic image when it is empty or the file is missing.
        /// </summary>
        private string searchArtworkFile;
        private string userFolder;
        private string userPath;
        private string userSearchPath;
        private string userSavedSearchesPath;
        private string artworkFolder;
        public string videoPlayerTemplatePath;
        public string videoPlayerArtistTrack;
        /// <summary>
        /// Set from the current playlist kind in GetITunesData; it switches the display, tooltips
        /// and web menu between track mode and radio-station mode.
        /// </summary>
        private bool listeningToRadio;
        /// <summary>
        /// True while the pointer is over the previous/next buttons or the volume slider, so a
        /// double-click there is not taken as a request to bring iTunes forward.
        /// </summary>
        private bool inMouseHandler;
        /// <summary>
        /// Set by toggling a search site or keyword, so the next right-click rebuilds the web menu
        /// even if the query and station are unchanged; the rebuild clears it again.
        /// </summary>
        private bool changeSearchSites;
        private MenuItem miCheckForUpdates;
        private MenuItem miCheckForUpdatesNow;
        /// <summary>
        /// Set when the user accepts an update; the Loaded handler checks it right after the
        /// automatic update check and stops startup before creating the COM object.
        /// </summary>
        private bool CloseAppDueToUpdate;
        /// <summary>
        /// True only during the automatic update check at startup; it suppresses the "up to date"
        /// message and closes the splash screen before a question is shown. buttonLatestNow resets
        /// it at its end.
        /// </summary>
        private bool CalledAtStartup;
        private vidWindow videoPlayer;
        private saveWindow savWindow;
        private bool trialVersion;
        /// <summary>
        /// Initial text only; the constructor replaces it with the executing assembly's version,
        /// which is also the value sent to the update service.
        /// </summary>
        private string Version = "2.0.0.0";
        private string VersionMajorMinor = "2.0";
        /// <summary>
        /// True: a free-floating, topmost, draggable window that double-click can align to iTunes.
        /// False: the window is owned by the iTunes window, kept out of the taskbar and refitted to
        /// iTunes whenever the pointer enters it.
        /// </summary>
        private bool RunjClipDetachedMode = true;

        /// <summary>
        /// Pairs a brush with the English name shown in the color menu.
        /// </summary>
        private struct ColorItem
        {
            public SolidColorBrush scb;
            public string name;
        }

        /// <summary>
        /// Delegate types for Dispatcher.Invoke and BeginInvoke; the iTunes event handlers use them
        /// to run UI work on the window's own thread.
        /// </summary>
        private delegate void setCloseJClipCallback();
        private delegate void setFinishAppStartupCallback();
        private delegate void setSaveMyLinkCallback();
        private delegate void setSaveStateCallback();
        private delegate void setSaveWebFocusCallback();
        private delegate void setSearchProgressCallback();
        private delegate void setTrackInfoCallback();
        private delegate void setiTunesAttachCallback();
        private delegate void setiTunesOwnerCallback();
        private delegate void setiTunesVolumeCallback();

        public Window1()
        {
            InitializeComponent();
            itunesReady = false;
            listeningToRadio = false;
            inMouseHandler = false;
            changeSearchSites = false;
            PopulatedMenusYet = false;
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            VersionMajorMinor = Version.Substring(0, 3);
            try
            {
                // When the process is not already running from its per-user local application data
                // folder, that folder becomes the data folder and default files are copied in from
                // the working directory; when it is, the files are already in place and only the
                // paths are built.
                userFolder = Environment.CurrentDirectory;
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + Manufacturer + "\\" + Productname;
                if (userFolder != localFolder)
                {
                    userFolder = localFolder;
                    userPath = userFolder + "\\" + UserPersistFile;
                    // The folder is created before any copy, because File.Copy does not create
                    // missing directories.
                    if (!Directory.Exists(userFolder))
                    {
                        Directory.CreateDirectory(userFolder);
                    }
                    // A copy happens only if the user file does not exist yet and a shipped
                    // default exists, so user changes are never overwritten by defaults; the
                    // overwrite flag therefore never takes effect.
                    if (!File.Exists(userPath) && File.Exists(UserPersistFile))
                    {
                        File.Copy(UserPersistFile, userPath, true);
                    }
                    userSearchPath = userFolder + "\\" + UserSearchFile;
                    if (!File.Exists(userSearchPath) && File.Exists(UserSearchFile))
                    {
                        File.Copy(UserSearchFile, userSearchPath, true);
                    }
                    // There is no shipped default for saved searches; only the path is set, and
                    // LoadjSavedSearches starts from an empty object when the file is absent.
                    userSavedSearchesPath = userFolder + "\\" + UserSavedSearchesFile;
                    videoPlayerTemplatePath = userFolder + "\\" + VideoPlayerTemplatefile;
                    if (!File.Exists(videoPlayerTemplatePath) && File.Exists(VideoPlayerTemplatefile))
                    {
                        File.Copy(VideoPlayerTemplatefile, videoPlayerTemplatePath, true);
                    }
                }
                else
                {
                    userPath = userFolder + "\\" + UserPersistFile;
                    userSearchPath = userFolder + "\\" + UserSearchFile;
                    userSavedSearchesPath = userFolder + "\\" + UserSavedSearchesFile;
                    videoPlayerTemplatePath = userFolder + "\\" + VideoPlayerTemplatefile;
                }
                // Artwork is cached per user; the generic image is copied in once so HandleArtwork
                // always has a fallback picture inside this folder.
                artworkFolder = userFolder + "\\Artwork";
                if (!Directory.Exists(artworkFolder))
                {
                    Directory.CreateDirectory(artworkFolder);
                }
                string genericArtworkPath = artworkFolder + "\\" + GenericArtworkFile;
                if (!File.Exists(genericArtworkPath) && File.Exists(GenericArtworkFile))
                {
                    File.Copy(GenericArtworkFile, genericArtworkPath, true);
                }
                // A second running process with the same name makes this window close;
                // CheckForAnotherInstance has already told the splash screen to close.
                if (CheckForAnotherInstance())
                {
                    Close();
                }
                searchNames = new List<string>();
                searchArtworkFile = string.Empty;
                // LoadjState must run before SetiTunesAsOwner, which reads the iTunes process name
                // from jCState; the other two loads only fill search data used later by menus and
                // searches.
                LoadjState();
                LoadjSearch();
                LoadjSavedSearches();
                SetiTunesAsOwner();
                // Both branches of SetiTunesAsOwner set itunesReady, so it stays false here only
                // if that method hit an exception.
                if (!itunesReady)
                {
                    CloseSplashScreen();
                    MessageBox.Show(Properties.Resources.itunesStart, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure during folder setup or loading is shown, and the window stays open
                // with whatever state was loaded before the failure.
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private bool CheckForAnotherInstance()
        {
            try
            {
                // The current process counts itself, so exactly one match means no other instance.
                // Two or more matches, or an exception while listing processes, fall through to
                // closing the splash screen and returning true.
                if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1)
                {
                    return false;
                }
            }
            catch
            {
            }
            CloseSplashScreen();
            return true;
        }

        private void jWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The busy cursor covers the optional update check and the COM startup; it is put back
            // to the arrow only on the path that reaches Activate.
            this.Cursor = Cursors.AppStarting;
            try
            {
                // A trial build forces saving of searches off and automatic update checks off
                // before the update check below reads that setting.
                if (trialVersion)
                {
                    jCState.searchSave = false;
                    jCState.automaticCheckForUpdates = IncludeInfo.Exclude;
                }
                // The update check runs before iTunes is touched, so an accepted update can close
                // the app without starting a COM session.
                if (jCState.automaticCheckForUpdates == IncludeInfo.Include)
                {
                    CalledAtStartup = true;
                    buttonLatestNow(this, null);
                }
                if (CloseAppDueToUpdate)
                {
                    return;
                }
                // Creating the COM class connects to iTunes; if that throws, the catch below shows
                // a message and the null check after it closes the window.
                itunes = new iTunesAppClass();
                if (itunes != null)
                {
                    // Rejecting an older interface stops startup before any event is subscribed.
                    bool versionOk = itunes.CheckVersion(iTunesCOM_major_version, iTunesCOM_minor_version);
                    if (!versionOk)
                    {
                        CloseSplashScreen();
                        MessageBox.Show(Properties.Resources.iTunesVersionError, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Close();
                        return;
                    }
                    // Only reached with a live COM object of an accepted version; subscriptions
                    // and the first display refresh happen there.
                    FinishAppStartup();
                }
                else
                {
                    CloseSplashScreen();
                    MessageBox.Show(Properties.Resources.itunesStart, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                    return;
                }
            }
            catch
            {
                CloseSplashScreen();
                MessageBox.Show(Properties.Resources.itunesOpenWindow, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Reached after success or after the catch; a COM object that was never created means
            // there is nothing to show, so the window closes.
            if (itunes == null)
            {
                Close();
                return;
            }
            Activate();
            this.Cursor = Cursors.Arrow;
        }

        private void FinishAppStartup()
        {
            // Each handler below feeds one change of iTunes state into this window. The first
            // refresh runs directly rather than through the dispatcher because this method runs on
            // the UI thread from the Loaded handler.
            itunes.OnDatabaseChangedEvent += itunes_OnDatabaseChangedEvent;
            itunes.OnPlayerPlayEvent += itunes_OnPlayerPlayEvent;
            itunes.OnPlayerPlayingTrackChangedEvent += itunes_OnPlayerPlayingTrackChangedEvent;
            itunes.OnUserInterfaceEnabledEvent += itunes_OnUserInterfaceEnabledEvent;
            itunes.OnCOMCallsEnabledEvent += itunes_OnCOMCallsEnabledEvent;
            itunes.OnCOMCallsDisabledEvent += itunes_OnCOMCallsDisabledEvent;
            itunes.OnQuittingEvent += itunes_OnQuittingEvent;
            itunes.OnSoundVolumeChangedEvent += itunes_OnSoundVolumeChangedEvent;
            CloseSplashScreen();
            ChangeTracks();
        }

        private void jWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches the same handlers FinishAppStartup attached, so iTunes stops calling into a
            // window that is closing; skipped when the COM object was never created.
            if (itunes != null)
            {
                itunes.OnDatabaseChangedEvent -= itunes_OnDatabaseChangedEvent;
                itunes.OnPlayerPlayEvent -= itunes_OnPlayerPlayEvent;
                itunes.OnPlayerPlayingTrackChangedEvent -= itunes_OnPlayerPlayingTrackChangedEvent;
                itunes.OnUserInterfaceEnabledEvent -= itunes_OnUserInterfaceEnabledEvent;
                itunes.OnCOMCallsEnabledEvent -= itunes_OnCOMCallsEnabledEvent;
                itunes.OnCOMCallsDisabledEvent -= itunes_OnCOMCallsDisabledEvent;
                itunes.OnQuittingEvent -= itunes_OnQuittingEvent;
                itunes.OnSoundVolumeChangedEvent -= itunes_OnSoundVolumeChangedEvent;
            }
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so a settings file containing a
        /// DOCTYPE or external references fails to deserialize instead of having them processed.
        /// </summary>
        private static XmlReader CreateSafeReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = true;
            settings.XmlResolver = null;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Defaults are built first from the rectangle's current opacity and the maximum volume, so
        /// a missing file still leaves a usable jCState. A file that fails to deserialize throws
        /// out of this method before the UI is updated, and the constructor's catch reports it.
        /// </summary>
        private void LoadjState()
        {
            FileStream stream = null;
            FileInfo fileInfo = null;
            try
            {
                // Constructing the defaults and the FileInfo can each fail; the message is shown
                // and the file load below is skipped because fileInfo or jCState is still null.
                jCState = new jClipState(jRectangle.Opacity, jClipState.VolumeMaximum);
                fileInfo = new FileInfo(userPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (fileInfo != null && fileInfo.Exists && jCState != null)
            {
                try
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(jClipState));
                        stream = new FileStream(userPath, FileMode.Open);
                        jCState = (jClipState)serializer.Deserialize(CreateSafeReader(stream));
                        // Brushes are not the stored form: the file holds separate ARGB bytes, so
                        // both brushes are rebuilt from them after CheckLimits runs on the loaded
                        // values.
                        jCState.CheckLimits();
                        jCState.solidColorBack = new SolidColorBrush(Color.FromArgb(jCState.backA, jCState.backR, jCState.backG, jCState.backB));
                        jCState.solidColorFore = new SolidColorBrush(Color.FromArgb(jCState.foreA, jCState.foreR, jCState.foreG, jCState.foreB));
                        // Search query and station fields are cleared so stale values from the
                        // last session never count as "unchanged" on the first right-click or show
                        // an old station.
                        jCState.searchQuery = jCState.radioStationURL = jCState.radioStationName = string.Empty;
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to deserialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            try
            {
                // Applies loaded or default values to the UI; CheckBlackCase may then change the
                // text color to suit the background and opacity.
                jRectangle.Opacity = jCState.opacity;
                imgAlbum.Opacity = jCState.opacity;
                lbjClip.Foreground = jCState.solidColorFore;
                jRectangle.Fill = jCState.solidColorBack;
                CheckBlackCase();
                // The slider takes the stored volume rounded to an integer; Convert.ToInt32 rounds
                // halves to the even neighbour, so 49.5 becomes 50 and 50.5 becomes 50.
                slVolume.Value = Convert.ToInt32(jCState.volume);
                if (jCState.volumeDisplay == DisplayInfo.Hide)
                {
                    slVolume.Visibility = Visibility.Hidden;
                }
                else
                {
                    slVolume.Visibility = Visibility.Visible;
                }
                // Zero or negative values mean "not set"; the save window then takes the main
                // window's opacity, and its height defaults to 500.
                if (jCState.saveSearchWindowOpacity <= 0d)
                {
                    jCState.saveSearchWindowOpacity = jRectangle.Opacity;
                }
                if (jCState.savWindowHeight <= 0d)
                {
                    jCState.savWindowHeight = 500d;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs even if applying the UI values failed, so the look, shadow and border always
            // follow jCState.
            AdjustExterior();
        }

        private void AdjustExterior()
        {
            try
            {
                // Flat hides both glow rectangles and the gradient, Gradient shows only the
                // gradient, and any other value (Glow) shows the two glow rectangles without the
                // gradient.
                if (jCState.exteriorLook == ExteriorInfo.Flat)
                {
                    rectGlow1.Visibility = rectGlow2.Visibility = rectGradient.Visibility = Visibility.Hidden;
                }
                else if (jCState.exteriorLook == ExteriorInfo.Gradient)
                {
                    rectGlow1.Visibility = rectGlow2.Visibility = Visibility.Hidden;
                    rectGradient.Visibility = Visibility.Visible;
                }
                else
                {
                    rectGlow1.Visibility = rectGlow2.Visibility = Visibility.Visible;
                    rectGradient.Visibility = Visibility.Hidden;
                }
                // A hidden shadow is done with zero opacity and zero depth; shown, it uses 0.75
                // opacity and a depth of 10.
                if (jCState.exteriorShadow == DisplayInfo.Hide)
                {
                    shadowWindow.Opacity = 0d;
                    shadowWindow.ShadowDepth = 0d;
                }
                else
                {
                    shadowWindow.Opacity = 0.75;
                    shadowWindow.ShadowDepth = 10d;
                }
                // The border toggle sets or clears the black stroke on all four shapes together so
                // the outline matches whichever look is visible.
                if (jCState.exteriorBorder == DisplayInfo.Hide)
                {
                    jRectangle.Stroke = null;
                    rectGradient.Stroke = null;
                    rectGlow1.Stroke = rectGlow2.Stroke = null;
                }
                else
                {
                    jRectangle.Stroke = Brushes.Black;
                    rectGradient.Stroke = Brushes.Black;
                    rectGlow1.Stroke = rectGlow2.Stroke = Brushes.Black;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as LoadjState: start from a default jClipSearch and replace it from the
        /// file when the file exists. Deserialization errors escape after the stream is closed in
        /// the finally block.
        /// </summary>
        private void LoadjSearch()
        {
            FileStream stream = null;
            FileInfo fileInfo = null;
            try
            {
                jCSearchState = new jClipSearch();
                fileInfo = new FileInfo(userSearchPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (fileInfo != null && fileInfo.Exists && jCSearchState != null)
            {
                try
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(jClipSearch));
                        stream = new FileStream(userSearchPath, FileMode.Open);
                        jCSearchState = (jClipSearch)serializer.Deserialize(CreateSafeReader(stream));
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to deserialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern again for the saved artist/track list; without a file the default object is
        /// kept.
        /// </summary>
        private void LoadjSavedSearches()
        {
            FileStream stream = null;
            FileInfo fileInfo = null;
            try
            {
                jCSavedSearches = new jClipSavedSearches();
                fileInfo = new FileInfo(userSavedSearchesPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (fileInfo != null && fileInfo.Exists && jCSavedSearches != null)
            {
                try
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(jClipSavedSearches));
                        stream = new FileStream(userSavedSearchesPath, FileMode.Open);
                        jCSavedSearches = (jClipSavedSearches)serializer.Deserialize(CreateSafeReader(stream));
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to deserialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Only the first process with the configured name is used. Whether or not one is found,
        /// itunesReady ends up true; the COM object created in the Loaded handler is what actually
        /// connects.
        /// </summary>
        private void SetiTunesAsOwner()
        {
            itunesIntPtr = IntPtr.Zero;
            try
            {
                Process[] processes = Process.GetProcessesByName(jCState.itunesClassName);
                if (processes.Length > 0)
                {
                    itunesIntPtr = processes[0].MainWindowHandle;
                    // In attached mode the native iTunes window becomes this window's owner, so
                    // Windows keeps jClip above iTunes and minimizes it with iTunes; topmost and
                    // the taskbar button are then turned off.
                    if (!RunjClipDetachedMode)
                    {
                        WindowInteropHelper helper = new WindowInteropHelper(this);
                        helper.Owner = itunesIntPtr;
                        Topmost = false;
                        ShowInTaskbar = false;
                    }
                    else
                    {
                        Topmost = true;
                        ShowInTaskbar = true;
                    }
                    itunesReady = true;
                }
                else
                {
                    Topmost = true;
                    ShowInTaskbar = true;
                    itunesReady = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Posts WM_CLOSE to the main window of the first process with each of the two
        /// splash-screen names. PostMessage queues the message and does not wait, and when neither
        /// process is running nothing happens, so this is called freely at every point that may
        /// need the splash screen gone.
        /// </summary>
        private void CloseSplashScreen()
        {
            try
            {
                Process[] bootProcesses = Process.GetProcessesByName("jClipBoot");
                if (bootProcesses.Length > 0)
                {
                    User32.PostMessage(bootProcesses[0].MainWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                Process[] bootV2Processes = Process.GetProcessesByName("jClipBootV2");
                if (bootV2Processes.Length > 0)
                {
                    User32.PostMessage(bootV2Processes[0].MainWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Writes the settings file and then, from the finally block, the search file and the
        /// saved-searches file, so those two are saved even when the settings write fails.
        /// StreamWriter replaces any existing file.
        /// </summary>
        private void SavejState()
        {
            try
            {
                if (!Directory.Exists(userFolder))
                {
                    Directory.CreateDirectory(userFolder);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(jClipState));
                TextWriter writer = new StreamWriter(userPath);
                try
                {
                    try
                    {
                        // The brushes are copied back into the byte fields because those bytes,
                        // not the brush objects, are what LoadjState turns into brushes on the
                        // next start.
                        jCState.backA = jCState.solidColorBack.Color.A;
                        jCState.backR = jCState.solidColorBack.Color.R;
                        jCState.backG = jCState.solidColorBack.Color.G;
                        jCState.backB = jCState.solidColorBack.Color.B;
                        jCState.foreA = jCState.solidColorFore.Color.A;
                        jCState.foreR = jCState.solidColorFore.Color.R;
                        jCState.foreG = jCState.solidColorFore.Color.G;
                        jCState.foreB = jCState.solidColorFore.Color.B;
                        // Opacity is read from the rectangle because the mouse wheel changes the
                        // rectangle directly without updating jCState.
                        jCState.opacity = jRectangle.Opacity;
                        serializer.Serialize(writer, jCState);
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to serialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    writer.Close();
                    SavejSearchState();
                    SavejSaveSearches();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Nothing is written when search state never loaded. Otherwise the file is replaced in
        /// full; a failure is shown and leaves the previous file only if opening the writer failed.
        /// </summary>
        private void SavejSearchState()
        {
            if (jCSearchState == null)
            {
                return;
            }
            try
            {
                if (!Directory.Exists(userFolder))
                {
                    Directory.CreateDirectory(userFolder);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(jClipSearch));
                TextWriter writer = new StreamWriter(userSearchPath);
                try
                {
                    try
                    {
                        serializer.Serialize(writer, jCSearchState);
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to serialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Same pattern as SavejSearchState for the saved artist/track list; a null list is skipped
        /// so an unloaded list never overwrites the file.
        /// </summary>
        private void SavejSaveSearches()
        {
            if (jCSavedSearches == null)
            {
                return;
            }
            try
            {
                if (!Directory.Exists(userFolder))
                {
                    Directory.CreateDirectory(userFolder);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(jClipSavedSearches));
                TextWriter writer = new StreamWriter(userSavedSearchesPath);
                try
                {
                    try
                    {
                        serializer.Serialize(writer, jCSavedSearches);
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        MessageBox.Show("Failed to serialize. Reason: " + ex.Message);
                        throw;
                    }
                }
                finally
                {
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Database, play, track-change and UI-enabled events are all handled the same way: a full
        /// refresh through ChangeTracksUI; the event arguments are not read.
        /// </summary>
        private void itunes_OnDatabaseChangedEvent(object deletedObjectIDs, object changedObjectIDs)
        {
            ChangeTracksUI();
        }

        private void itunes_OnPlayerPlayEvent(object iTrack)
        {
            ChangeTracksUI();
        }

        private void itunes_OnPlayerPlayingTrackChangedEvent(object iTrack)
        {
            ChangeTracksUI();
        }

        private void itunes_OnUserInterfaceEnabledEvent()
        {
            ChangeTracksUI();
        }

        /// <summary>
        /// iTunes accepts COM calls again, so guarded reads resume.
        /// </summary>
        private void itunes_OnCOMCallsEnabledEvent()
        {
            try
            {
                itunesReady = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// iTunes has stopped accepting COM calls; clearing the flag makes every guarded read skip
        /// instead of failing. The reason value is ignored.
        /// </summary>
        private void itunes_OnCOMCallsDisabledEvent(ITCOMDisabledReason reason)
        {
            itunesReady = false;
        }

        private void RefreshiTunesWindow()
        {
            try
            {
                // The ForceToForegroundOnDialog setting is changed only for the duration of the
                // restore and then put back to the saved value.
                if (itunesReady && itunes.BrowserWindow != null)
                {
                    bool forceToForeground = itunes.ForceToForegroundOnDialog;
                    itunes.ForceToForegroundOnDialog = true;
                    // A minimized window that is neither the mini player nor resizable is
                    // maximized instead of just un-minimized; any other minimized window is simply
                    // restored.
                    if (itunes.BrowserWindow.Minimized)
                    {
                        if (!itunes.BrowserWindow.MiniPlayer && !itunes.BrowserWindow.Resizable)
                        {
                            itunes.BrowserWindow.Maximized = true;
                        }
                        else
                        {
                            itunes.BrowserWindow.Minimized = false;
                        }
                    }
                    itunes.BrowserWindow.Visible = true;
                    itunes.ForceToForegroundOnDialog = forceToForeground;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Saving uses the blocking Invoke, so settings are written before iTunes goes away.
        /// Closing uses BeginInvoke at Send priority, so Close runs from the dispatcher queue
        /// rather than inside the COM callback. Each step has its own try, so a failed save does
        /// not stop the close.
        /// </summary>
        private void itunes_OnQuittingEvent()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setSaveStateCallback(SavejState));
            }
            catch
            {
            }
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new setCloseJClipCallback(jClose));
            }
            catch
            {
            }
        }

        private void jClose()
        {
            Close();
        }

        private void jWindow_Activated(object sender, EventArgs e)
        {
            // The title label is nearly opaque while jClip has focus (0.85) and faint when it does
            // not (0.15).
            lbjClip.Opacity = 0.85;
        }

        private void jWindow_Deactivated(object sender, EventArgs e)
        {
            lbjClip.Opacity = 0.15;
        }

        private void SetiTunesToForeground()
        {
            try
            {
                if (itunesReady && itunes.BrowserWindow != null)
                {
                    // A maximized iTunes window is minimized, restored and re-maximized; the
                    // minimize/restore pair brings it to the front without losing the maximized
                    // state.
                    if (itunes.BrowserWindow.Maximized)
                    {
                        itunes.BrowserWindow.Minimized = true;
                        itunes.BrowserWindow.Minimized = false;
                        itunes.BrowserWindow.Maximized = true;
                    }
                    else if (itunes.BrowserWindow.Minimized)
                    {
                        if (!itunes.BrowserWindow.Resizable)
                        {
                            itunes.BrowserWindow.Minimized = false;
                            itunes.BrowserWindow.Maximized = true;
                        }
                        else
                        {
                            itunes.BrowserWindow.Minimized = false;
                        }
                    }
                    else
                    {
                        // A normal window gets a minimize/restore pair, which brings it to the
                        // front at its current size.
                        itunes.BrowserWindow.Minimized = true;
                        itunes.BrowserWindow.Minimized = false;
                    }
                    itunes.BrowserWindow.Visible = true;
                }
            }
            catch
            {
            }
        }

        private void jWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only in detached mode, and not while the pointer is over the preset buttons or the
            // volume slider, so double-clicking those controls does not move the window.
            if (RunjClipDetachedMode && !inMouseHandler)
            {
                SetiTunesToForeground();
                FitjClipToItunes();
                Activate();
            }
        }

        private void jWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // The current cursor is saved so MouseLeave can put back whatever was active,
            // including the startup busy cursor.
            mainCursor = this.Cursor;
            this.Cursor = Cursors.Hand;
            // In attached mode the window is refitted on each pointer entry whenever iTunes has
            // been moved or resized since the last fit.
            if (!RunjClipDetachedMode && !IsjClipFitToItunes())
            {
                FitjClipToItunes();
            }
        }

        private void jWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = mainCursor;
        }

        private void jWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Dragging is only allowed in detached mode; in attached mode the position is set by
            // FitjClipToItunes.
            if (RunjClipDetachedMode)
            {
                DragMove();
            }
        }

        private void BuildMenus()
        {
            // Each Set* call both builds its menu on the first pass and refreshes check marks and
            // visibility on every pass. The flag is set only after all of them, so each builder
            // sees false on the first call; SetColors checks its own item count instead.
            SetSaveSettings();
            SetColors();
            SetExterior();
            SetTrackStates();
            SetRadioStates();
            SetVolumeStates();
            SetArtworkStates();
            SetSettings();
            SetAbout();
            PopulatedMenusYet = true;
        }

        private void jWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In attached mode the window is made topmost for the duration of this handler so the
            // context menu opens above iTunes; it is turned off again at the end.
            if (!RunjClipDetachedMode)
            {
                Topmost = true;
            }
            BuildMenus();
            if (itunes != null)
            {
                try
                {
                    Cursor previousCursor = this.Cursor;
                    this.Cursor = Cursors.Wait;
                    string searchString = string.Empty;
                    string radioURL = string.Empty;
                    string radioName = string.Empty;
                    // Refreshes searchNames, listeningToRadio and the station values from iTunes
                    // before the query is built. The outputs are local here:
                    // jCState.radioStationURL is updated further down only when the station
                    // changed.
                    GetITunesData(out radioURL, out radioName);
                    // Names are joined with "+", so ["Artist", "Song"] gives "Artist+Song";
                    // keywords are appended after the saved-search handling below.
                    foreach (string name in searchNames)
                    {
                        if (searchString != string.Empty)
                        {
                            searchString += "+";
                        }
                        searchString += name;
                    }
                    // The pair stored in saved searches is taken from the first two names: artist
                    // first, track second.
                    jArtistTrack artistTrack = new jArtistTrack();
                    if (searchNames.Count > 0)
                    {
                        artistTrack.Artist = searchNames[0];
                    }
                    if (searchNames.Count > 1)
                    {
                        artistTrack.Track = searchNames[1];
                    }
                    bool alreadySaved = false;
                    int savedIndex = 0;
                    int previousIndex = -1;
                    // Case-insensitive lookup of the current pair in the saved list; on a match an
                    // open save window is told which entry to show, and the pair is not added
                    // again.
                    foreach (jArtistTrack saved in jCSavedSearches.savedSearches)
                    {
                        if (saved.Artist.Equals(artistTrack.Artist, StringComparison.CurrentCultureIgnoreCase) && saved.Track.Equals(artistTrack.Track, StringComparison.CurrentCultureIgnoreCase))
                        {
                            alreadySaved = true;
                            if (savWindow != null)
                            {
                                savWindow.DisplayExistingArtistTrack(savedIndex);
                            }
                            break;
                        }
                        savedIndex++;
                    }
                    bool searchChanged = false;
                    bool radioChanged = false;
                    if (previousIndex != savedIndex)
                    {
                        searchChanged = true;
                    }
                    // A new pair is saved only when saving is on, there is something to search
                    // for, the artist is known and the pair is not already in the list; an open
                    // save window shows it at once.
                    if (jCState.searchSave && searchString != string.Empty && jCSavedSearches != null && artistTrack.Artist != string.Empty && !alreadySaved)
                    {
                        jCSavedSearches.savedSearches.Add(artistTrack);
                        if (savWindow != null)
                        {
                            savWindow.DisplayNewArtistTrack(artistTrack);
                        }
                    }
                    // Each included keyword is appended with "+", so "Artist+Song" with keyword
                    // "lyrics" included becomes "Artist+Song+lyrics".
                    if (jCSearchState != null)
                    {
                        foreach (jClipKeyword keyword in jCSearchState.searchKeywords)
                        {
                            if (keyword.userPreference == IncludeInfo.Include)
                            {
                                if (searchString != string.Empty)
                                {
                                    searchString += "+";
                                }
                                searchString += keyword.word;
                            }
                        }
                    }
                    // The finished query is compared with the previous one and stored, so an
                    // unchanged track does not rebuild the menu on every right-click.
                    if (searchString != jCState.searchQuery)
                    {
                        searchChanged = true;
                        jCState.searchQuery = searchString;
                    }
                    // Station changes count only while a radio playlist is playing.
                    if (listeningToRadio && radioURL != jCState.radioStationURL)
                    {
                        radioChanged = true;
                        jCState.radioStationURL = radioURL;
                    }
                    // The web menu is rebuilt when the query, the station or the selected
                    // sites/keywords changed. Otherwise: an empty menu gets just the station link,
                    // an empty query with no station clears the menu, and an empty query with a
                    // station keeps the menu unless its first item points at a different station.
                    if (searchChanged || radioChanged || changeSearchSites)
                    {
                        PerformSearch(WebMenu, jCState.searchQuery, searchNames, string.Empty);
                        changeSearchSites = false;
                    }
                    else if (WebMenu.Items.Count == 0 && jCState.radioStationURL != string.Empty)
                    {
                        AddRadioStationToWeb(WebMenu);
                    }
                    else if (jCState.searchQuery == string.Empty && jCState.radioStationURL == string.Empty && WebMenu.Items.Count > 0)
                    {
                        WebMenu.Items.Clear();
                    }
                    else if (jCState.searchQuery == string.Empty && jCState.radioStationURL != string.Empty && WebMenu.Items.Count > 0)
                    {
                        // AddRadioStationToWeb adds the station link as a bare Hyperlink, so with
                        // an empty query it is the first item and its Tag holds the station
                        // address.
                        Hyperlink radioLink = WebMenu.Items[0] as Hyperlink;
                        if ((string)radioLink.Tag != jCState.radioStationURL)
                        {
                            WebMenu.Items.Clear();
                            AddRadioStationToWeb(WebMenu);
                        }
                    }
                    // Refreshes the labels, artwork and colors from the data just read.
                    setTrackInfo();
                    this.Cursor = previousCursor;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            if (!RunjClipDetachedMode)
            {
                Topmost = false;
            }
        }

        private void jWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Nothing happens at or below the minimum opacity when scrolling down, or at or above
            // full opacity when scrolling up.
            if (jRectangle.Opacity <= jClipState.OpacityMinimum && e.Delta <= 0)
            {
                return;
            }
            if (jRectangle.Opacity >= 1d && e.Delta >= 0)
            {
                return;
            }
            try
            {
                // Positive wheel deltas raise the opacity of the background and the artwork
                // together by one increment, any other delta lowers them; for example, with an
                // increment of 0.1 one notch up takes 0.8 to 0.9.
                if (e.Delta > 0)
                {
                    jRectangle.Opacity += jClipState.OpacityIncrement;
                    imgAlbum.Opacity += jClipState.OpacityIncrement;
                }
                else
                {
                    jRectangle.Opacity -= jClipState.OpacityIncrement;
                    imgAlbum.Opacity -= jClipState.OpacityIncrement;
                }
            }
            catch
            {
            }
            // Opacity decides whether a dark background gets white or black text, so the text
            // color is rechecked after every step.
            CheckBlackCase();
        }

        private void thumbGrip_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // A change is applied only when the new size stays strictly between the limits; a
                // drag step that would reach or cross a limit is dropped rather than clamped. For
                // example, with Width 300 and MaxWidth 400, a step of +120 is ignored, while +90
                // gives 390.
                if (this.Width + e.HorizontalChange < this.MaxWidth && this.Width + e.HorizontalChange > this.MinWidth)
                {
                    this.Width += e.HorizontalChange;
                }
                if (this.Height + e.VerticalChange < this.MaxHeight && this.Height + e.VerticalChange > this.MinHeight)
                {
                    this.Height += e.VerticalChange;
                }
            }
            catch
            {
            }
        }

        private void rectMinimize_MouseEnter(object sender, MouseEventArgs e)
        {
            tblockMinimize.Background = Brushes.Black;
        }

        private void rectMinimize_MouseLeave(object sender, MouseEventArgs e)
        {
            tblockMinimize.Background = Brushes.Transparent;
        }

        private void jMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void rectPreset_MouseEnter(object sender, MouseEventArgs e)
        {
            // Marks the pointer as over a preset button so double-click does not bring iTunes
            // forward, and highlights the button.
            inMouseHandler = true;
            (sender as TextBlock).Background = Brushes.Black;
            // Tooltips name a radio station or a track depending on what is playing; they are
            // reassigned only when the text differs.
            if (listeningToRadio)
            {
                try
                {
                    if ((string)PreviousLink.ToolTip != Properties.Resources.Previous + " " + Properties.Resources.Radiostation)
                    {
                        PreviousLink.ToolTip = Properties.Resources.Previous + " " + Properties.Resources.Radiostation;
                    }
                    if ((string)NextLink.ToolTip != Properties.Resources.Next + " " + Properties.Resources.Radiostation)
                    {
                        NextLink.ToolTip = Properties.Resources.Next + " " + Properties.Resources.Radiostation;
                    }
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    if ((string)PreviousLink.ToolTip != Properties.Resources.Previous + " " + Properties.Resources.Track)
                    {
                        PreviousLink.ToolTip = Properties.Resources.Previous + " " + Properties.Resources.Track;
                    }
                    if ((string)NextLink.ToolTip != Properties.Resources.Next + " " + Properties.Resources.Track)
                    {
                        NextLink.ToolTip = Properties.Resources.Next + " " + Properties.Resources.Track;
                    }
                }
                catch
                {
                }
            }
        }

        private void rectPreset_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Background = Brushes.Transparent;
            inMouseHandler = false;
        }

        private void jPreset(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both buttons share this handler and are told apart by the Hyperlink name.
                if ((sender as Hyperlink).Name == "PreviousLink")
                {
                    // PlayOrderIndex counts from 1, so Previous is ignored on the first track of
                    // the playlist.
                    if (itunes != null && itunesReady && itunes.CurrentTrack.PlayOrderIndex > 1)
                    {
                        itunes.PreviousTrack();
                    }
                }
                else if (itunes != null && itunesReady && itunes.CurrentTrack.PlayOrderIndex < itunes.CurrentPlaylist.Tracks.Count)
                {
                    itunes.NextTrack();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Black, navy, blue and maroon backgrounds get white text at opacity 0.85 or more; at
        /// lower opacity, and for every other background, the text is black. For example, navy at
        /// 0.9 gives white text and navy at 0.5 gives black. setTrackInfo runs only when the color
        /// actually changes.
        /// </summary>
        private void CheckBlackCase()
        {
            if (jCState.solidColorBack.Color == Brushes.Black.Color || jCState.solidColorBack.Color == Brushes.Navy.Color || jCState.solidColorBack.Color == Brushes.Blue.Color || jCState.solidColorBack.Color == Brushes.Maroon.Color)
            {
                if (jRectangle.Opacity >= 0.85)
                {
                    if (jCState.solidColorFore.Color != Brushes.White.Color)
                    {
                        jCState.solidColorFore = Brushes.White;
                        setTrackInfo();
                    }
                }
                else if (jCState.solidColorFore.Color != Brushes.Black.Color)
                {
                    jCState.solidColorFore = Brushes.Black;
                    setTrackInfo();
                }
            }
            else if (jCState.solidColorFore.Color != Brushes.Black.Color)
            {
                jCState.solidColorFore = Brushes.Black;
                setTrackInfo();
            }
        }

        private void HandleArtwork(string artworkFile)
        {
            try
            {
                // A path to a file that no longer exists is treated like no artwork, and both
                // cases use the generic image in the artwork folder.
                if (artworkFile != string.Empty && !File.Exists(artworkFile))
                {
                    artworkFile = string.Empty;
                }
                if (artworkFile == string.Empty)
                {
                    artworkFile = artworkFolder + "\\" + GenericArtworkFile;
                }
                // If even the generic image is missing, the previous picture stays on screen.
                if (File.Exists(artworkFile))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad makes EndInit read the whole file into memory, so the cached artwork
                    // file is not kept open by the image.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(artworkFile);
                    bitmap.EndInit();
                    imgAlbum.Source = bitmap;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Replaces each of the nine reserved file-name characters with an underscore so artist and
        /// album names can form a file name; for example, "AC/DC" becomes "AC_DC".
        /// </summary>
        private string cleanFilename(string artFile)
        {
            string cleaned = artFile;
            try
            {
                cleaned = cleaned.Replace(":", "_");
                cleaned = cleaned.Replace("/", "_");
                cleaned = cleaned.Replace("\\", "_");
                cleaned = cleaned.Replace("<", "_");
                cleaned = cleaned.Replace(">", "_");
                cleaned = cleaned.Replace("|", "_");
                cleaned = cleaned.Replace("?", "_");
                cleaned = cleaned.Replace("*", "_");
                cleaned = cleaned.Replace("\"", "_");
            }
            catch
            {
            }
            return cleaned;
        }

        /// <summary>
        /// Saves the current track's first artwork to the cache folder under an artist.album name
        /// and leaves that path in searchArtworkFile; GetITunesData does the same during a refresh,
        /// and this method is used when artwork display is switched on.
        /// </summary>
        private void ProduceArtwork()
        {
            if (jCState.artworkDisplay == DisplayInfo.Hide)
            {
                return;
            }
            try
            {
                if (itunesReady && itunes != null && itunes.CurrentTrack != null)
                {
                    string album = string.Empty;
                    string artist = string.Empty;
                    // The track name is the fallback album part; a non-empty album replaces it.
                    if (itunes.CurrentTrack.Name != null && itunes.CurrentTrack.Name != string.Empty)
                    {
                        album = itunes.CurrentTrack.Name;
                    }
                    if (itunes.CurrentTrack.Album != null && itunes.CurrentTrack.Album != string.Empty)
                    {
                        album = itunes.CurrentTrack.Album;
                    }
                    if (itunes.CurrentTrack.Artist != null && itunes.CurrentTrack.Artist != string.Empty)
                    {
                        artist = itunes.CurrentTrack.Artist;
                    }
                    if (itunes.CurrentTrack.Artwork != null && itunes.CurrentTrack.Artwork.Count > 0)
                    {
                        IITArtworkCollection artworks = itunes.CurrentTrack.Artwork;
                        if (artworks.Count > 0)
                        {
                            // The iTunes artwork collection is indexed from 1, so this is the
                            // first picture.
                            IITArtwork artwork = artworks[1];
                            if (artwork != null)
                            {
                                if (artist != string.Empty || album != string.Empty)
                                {
                                    artist = cleanFilename(artist);
                                    album = cleanFilename(album);
                                    // For artist "AC/DC", album "Back in Black" and JPEG artwork
                                    // the path becomes the artwork folder plus "AC_DC.Back in
                                    // Black.jpg". The extension comes from the format below.
                                    searchArtworkFile = artworkFolder + "\\" + artist + "." + album;
                                    // Other formats are not saved, so searchArtworkFile keeps a
                                    // path with no extension; HandleArtwork then finds no file and
                                    // shows the generic image.
                                    if (artwork.Format == ITArtworkFormat.ITArtworkFormatBMP || artwork.Format == ITArtworkFormat.ITArtworkFormatJPEG || artwork.Format == ITArtworkFormat.ITArtworkFormatPNG)
                                    {
                                        if (artwork.Format == ITArtworkFormat.ITArtworkFormatBMP)
                                        {
                                            searchArtworkFile += ".bmp";
                                        }
                                        else if (artwork.Format == ITArtworkFormat.ITArtworkFormatJPEG)
                                        {
                                            searchArtworkFile += ".jpg";
                                        }
                                        else
                                        {
                                            searchArtworkFile += ".png";
                                        }
                                        // An existing file is reused, so each artist/album pair is
                                        // written to the cache once.
                                        if (!File.Exists(searchArtworkFile))
                                        {
                                            artwork.SaveArtworkToFile(searchArtworkFile);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects the current artist/track names, radio station name and address, and cover
        /// artwork path from iTunes. The outputs, searchArtworkFile and searchNames are reset
        /// first, so an early return or an exception leaves them empty or partly filled, never
        /// holding the previous track's values. Every COM failure is swallowed.
        /// </summary>
        private void GetITunesData(out string radioURL, out string radioName)
        {
            radioURL = radioName = string.Empty;
            searchArtworkFile = string.Empty;
            searchNames.Clear();
            if (itunes == null || !itunesReady)
            {
                return;
            }
            string streamURL = string.Empty;
            string streamTitle = string.Empty;
            bool hasCurrentTrack = false;
            try
            {
                // First pass: reads only stream URL, stream title, whether a track exists and
                // whether the playlist is the radio tuner. Each read is repeated under itunesReady
                // because a COM-disabled event can arrive while this runs.
                if (itunesReady && itunes.CurrentStreamURL != null)
                {
                    streamURL = itunes.CurrentStreamURL;
                }
                if (itunesReady && itunes.CurrentStreamTitle != null)
                {
                    streamTitle = itunes.CurrentStreamTitle;
                }
                if (itunesReady && itunes.CurrentTrack != null)
                {
                    hasCurrentTrack = true;
                }
                if (itunesReady && itunes.CurrentPlaylist != null)
                {
                    if (itunes.CurrentPlaylist.Kind == ITPlaylistKind.ITPlaylistKindRadioTuner)
                    {
                        listeningToRadio = true;
                    }
                    else
                    {
                        listeningToRadio = false;
                    }
                }
            }
            catch
            {
            }
            try
            {
                string stationURL = string.Empty;
                // Track details are read when a radio playlist is playing, or when there is no
                // stream information, which is ordinary local playback.
                if (listeningToRadio || (streamURL == string.Empty && streamTitle == string.Empty))
                {
                    if (itunesReady && hasCurrentTrack)
                    {
                        string album = string.Empty;
                        string artist = string.Empty;
                        if (itunes.CurrentTrack.Album != null && itunes.CurrentTrack.Album != string.Empty)
                        {
                            album = itunes.CurrentTrack.Album;
                        }
                        // The artist, when known, is always the first entry of searchNames.
                        if (itunes.CurrentTrack.Artist != null && itunes.CurrentTrack.Artist != string.Empty)
                        {
                            searchNames.Add(itunes.CurrentTrack.Artist);
                            artist = itunes.CurrentTrack.Artist;
                        }
                        if (itunes.CurrentTrack.Name != null && itunes.CurrentTrack.Name != string.Empty)
                        {
                            // For radio the track name is the station name: it becomes radioName
                            // and the album part of the artwork file name. A name different from
                            // the stored one means a new station, so the stored address is dropped
                            // before it can be reused as the stream address.
                            if (listeningToRadio)
                            {
                                if (jCState.radioStationName != itunes.CurrentTrack.Name)
                                {
                                    jCState.radioStationURL = string.Empty;
                                }
                                album = radioName = itunes.CurrentTrack.Name;
                                if (streamURL == string.Empty)
                                {
                                    streamURL = jCState.radioStationURL;
                                }
                            }
                            else
                            {
                                // For local playback the track name becomes the second entry,
                                // after the artist.
                                searchNames.Add(itunes.CurrentTrack.Name);
                            }
                        }
                        // Same caching as ProduceArtwork, run only while artwork display is on;
                        // for radio the station name takes the album's place in the file name.
                        if (jCState.artworkDisplay == DisplayInfo.Show && itunes.CurrentTrack.Artwork != null && itunes.CurrentTrack.Artwork.Count > 0)
                        {
                            IITArtworkCollection artworks = itunes.CurrentTrack.Artwork;
                            if (artworks.Count > 0)
                            {
                                IITArtwork artwork = artworks[1];
                                if (artwork != null)
                                {
                                    if (artist != string.Empty || album != string.Empty)
                                    {
                                        artist = cleanFilename(artist);
                                        album = cleanFilename(album);
                                        searchArtworkFile = artworkFolder + "\\" + artist + "." + album;
                                        if (artwork.Format == ITArtworkFormat.ITArtworkFormatBMP || artwork.Format == ITArtworkFormat.ITArtworkFormatJPEG || artwork.Format == ITArtworkFormat.ITArtworkFormatPNG)
                                        {
                                            if (artwork.Format == ITArtworkFormat.ITArtworkFormatBMP)
                                            {
                                                searchArtworkFile += ".bmp";
                                            }
                                            else if (artwork.Format == ITArtworkFormat.ITArtworkFormatJPEG)
                                            {
                                                searchArtworkFile += ".jpg";
                                            }
                                            else
                                            {
                                                searchArtworkFile += ".png";
                                            }
                                            if (!File.Exists(searchArtworkFile))
                                            {
                                                artwork.SaveArtworkToFile(searchArtworkFile);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (listeningToRadio && streamURL != string.Empty)
                {
                    stationURL = radioURL = streamURL;
                    if (!radioURL.Contains("http://"))
                    {
                        radioURL = "http://" + radioURL;
                    }
                }
                // The stream title usually holds "artist - title" plus station decorations. Each
                // known tag is removed case-insensitively, only at its first occurrence, before
                // the title is split into names.
                if (streamTitle != string.Empty)
                {
                    string title = streamTitle;
                    string tag = "(radio edit)";
                    int index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "[radio edit]";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(radio version)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(super clean radio edit)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    // For this station tag, single hyphens are also widened to " - " so the later
                    // split still separates artist from title.
                    tag = "TheBlast.FM";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                        tag = "-";
                        title = title.Replace(tag, " - ");
                    }
                    tag = "[dl@wazee]";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "Kink FM Now Playing:";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(edit)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "[radio]";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(pop edit)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(generic)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    // The hyphen widening here applies only when the station address or name
                    // contains the matching station text.
                    tag = "now playing:";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                        if (radioURL.ToLower().Contains("kinkclassx") || radioName.ToLower().Contains("kinkclassx"))
                        {
                            tag = "-";
                            title = title.Replace(tag, " - ");
                        }
                    }
                    // This tag is removed only for the station whose address or name matches;
                    // otherwise it stays in the title.
                    tag = "(0)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        if (radioURL.ToLower().Contains("181.fm") || radioName.ToLower().Contains("181.fm"))
                        {
                            title = title.Remove(index, tag.Length);
                        }
                    }
                    tag = "now playing -";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(CLEAN) copy";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(CLEAN)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "[clean]";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    tag = "(Explicit Version)";
                    index = title.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        title = title.Remove(index, tag.Length);
                    }
                    // Doubled single quotes and double colons are used by some streams as
                    // separators; both become " - ".
                    tag = "''";
                    title = title.Replace(tag, " - ");
                    tag = "::";
                    title = title.Replace(tag, " - ");

                    // A hyphen with no space on either side is part of a name, not a separator, so
                    // it becomes "."; "Jay-Z - Song" becomes "Jay.Z - Song" and the later split on
                    // "-" keeps the name whole. The first and last characters are never changed.
                    StringBuilder hyphenBuilder = new StringBuilder();
                    for (int pos = 0; pos < title.Length; pos++)
                    {
                        if (pos > 0 && pos < title.Length - 1 && title[pos - 1] != ' ' && title[pos] == '-' && title[pos + 1] != ' ')
                        {
                            hyphenBuilder.Append(".");
                        }
                        else
                        {
                            hyphenBuilder.Append(title[pos]);
                        }
                    }
                    title = hyphenBuilder.ToString();

                    // A slash surrounded by spaces, as in "Artist / Title", is a separator and
                    // becomes "-".
                    StringBuilder slashBuilder = new StringBuilder();
                    for (int pos = 0; pos < title.Length; pos++)
                    {
                        if (pos > 0 && pos < title.Length - 1 && title[pos - 1] == ' ' && title[pos] == '/' && title[pos + 1] == ' ')
                        {
                            slashBuilder.Append("-");
                        }
                        else
                        {
                            slashBuilder.Append(title[pos]);
                        }
                    }
                    title = slashBuilder.ToString();

                    // A double quote surrounded by spaces is treated the same way and becomes "-".
                    StringBuilder quoteBuilder = new StringBuilder();
                    for (int pos = 0; pos < title.Length; pos++)
                    {
                        if (pos > 0 && pos < title.Length - 1 && title[pos - 1] == ' ' && title[pos] == '"' && title[pos + 1] == ' ')
                        {
                            quoteBuilder.Append("-");
                        }
                        else
                        {
                            quoteBuilder.Append(title[pos]);
                        }
                    }
                    title = quoteBuilder.ToString();

                    string separator = ":";
                    string[] parts = title.Split(separator.ToCharArray(), 2);
                    if (parts.Length > 0)
                    {
                        separator = "-";
                        // Splits on "-" into at most five parts, trims spaces, hyphens,
                        // underscores and colons, and appends each non-empty part that is not the
                        // raw station address. For example, "Artist - Title (Radio Edit)" loses
                        // its tag, splits into "Artist " and " Title ", and adds "Artist" and
                        // "Title".
                        parts = title.Split(separator.ToCharArray(), 5);
                        char[] trimChars = new char[] { ' ', '-', '_', ':' };
                        string trimmed = string.Empty;
                        foreach (string part in parts)
                        {
                            trimmed = part.Trim(trimChars);
                            if (trimmed != string.Empty && trimmed != stationURL)
                            {
                                searchNames.Add(trimmed);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Menu entries are either MenuItems whose Header is a Hyperlink (store and search sites)
        /// or a bare Hyperlink (the station link). The handler matching the Tag is detached from
        /// each link before the menu is cleared; separators are skipped.
        /// </summary>
        private void ClearWebMenu(MenuItem webMenu)
        {
            if (webMenu == null)
            {
                return;
            }
            try
            {
                foreach (object item in webMenu.Items)
                {
                    object linkObject = null;
                    if (item is MenuItem)
                    {
                        linkObject = (item as MenuItem).Header as Hyperlink;
                    }
                    else
                    {
                        linkObject = item;
                    }
                    if (linkObject is Hyperlink)
                    {
                        Hyperlink link = linkObject as Hyperlink;
                        if (link != null)
                        {
                            if ((string)link.Tag == iTunesMusicStore)
                            {
                                link.Click -= new RoutedEventHandler(MusicStore_Click);
                            }
                            else
                            {
                                link.Click -= new RoutedEventHandler(J_Click);
                            }
                        }
                    }
                }
                webMenu.Items.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the web menu: the store link and a separator, then one link per included search
        /// site, then the station link. With an empty search string only the station link, if any,
        /// is added. Any failure while building leaves the items added so far.
        /// </summary>
        public void PerformSearch(MenuItem webMenu, string theSearchString, List<string> names, string myLink)
        {
            ClearWebMenu(webMenu);
            if (theSearchString != string.Empty)
            {
                try
                {
                    Image icon = null;
                    BitmapImage iconBitmap = null;
                    Run storeRun = new Run(iTunesMusicStore);
                    Hyperlink storeLink = new Hyperlink(storeRun);
                    storeLink.Tag = iTunesMusicStore;
                    storeLink.Click += new RoutedEventHandler(MusicStore_Click);
                    icon = new Image();
                    iconBitmap = new BitmapImage();
                    iconBitmap.BeginInit();
                    // The icon is loaded by a relative file name, resolved against the application
                    // rather than the data folder.
                    iconBitmap.UriSource = new Uri("icon_itunes3.png", UriKind.RelativeOrAbsolute);
                    iconBitmap.EndInit();
                    icon.Source = iconBitmap;
                    MenuItem storeItem = new MenuItem();
                    storeItem.Header = storeLink;
                    storeItem.Icon = icon;
                    webMenu.Items.Add(storeItem);
                    webMenu.Items.Add(new Separator());
                    string artistName = string.Empty;
                    string artistParam = string.Empty;
                    StringBuilder queryBuilder = new StringBuilder();
                    // Each name has "&" encoded as %26 and spaces turned into "+", and names are
                    // joined with " %2B ". For example, ["Guns & Roses", "Patience"] gives
                    // "Guns+%26+Roses %2B Patience". The first name, encoded but without "+", is
                    // kept separately for artist-only sites.
                    for (int i = 0; i < names.Count; i++)
                    {
                        string escapedName = names[i].Replace("&", "%26");
                        if (i == 0)
                        {
                            artistName = names[i];
                            artistParam = escapedName;
                        }
                        string plusName = escapedName.Replace(' ', '+');
                        queryBuilder.Append(plusName);
                        if (i < names.Count - 1)
                        {
                            queryBuilder.Append(" %2B ");
                        }
                    }
                    if (jCSearchState != null)
                    {
                        // Included keywords are added to the query with the same " %2B " joiner.
                        foreach (jClipKeyword keyword in jCSearchState.searchKeywords)
                        {
                            if (keyword.userPreference == IncludeInfo.Include)
                            {
                                if (queryBuilder.ToString() != string.Empty)
                                {
                                    queryBuilder.Append(" %2B ");
                                }
                                queryBuilder.Append(keyword.word);
                            }
                        }
                        foreach (jClipSearchSite site in jCSearchState.searchSites)
                        {
                            if (site.userPreference == IncludeInfo.Include)
                            {
                                // Artist-only sites show and search just the first name; the
                                // others use the full query.
                                string displayText = theSearchString;
                                if (site.artistOnly)
                                {
                                    displayText = artistName;
                                }
                                Run siteRun = new Run(displayText + " —> " + site.name.ToUpper());
                                Hyperlink siteLink = new Hyperlink(siteRun);
                                siteLink.NavigateUri = new Uri(site.url);
                                // The Tag built here, the site's query prefix followed by the
                                // encoded terms, is the address J_Click opens; NavigateUri holds
                                // only the site's base address.
                                StringBuilder urlBuilder = new StringBuilder();
                                urlBuilder.Append(site.param);
                                if (site.artistOnly)
                                {
                                    urlBuilder.Append(artistParam);
                                }
                                else
                                {
                                    urlBuilder.Append(queryBuilder.ToString());
                                }
                                siteLink.Tag = urlBuilder.ToString();
                                siteLink.ToolTip = site.name;
                                siteLink.Click += new RoutedEventHandler(J_Click);
                                icon = new Image();
                                iconBitmap = new BitmapImage();
                                iconBitmap.BeginInit();
                                // The icon is chosen by service names found in the lowercased site
                                // name; a name matching none of them gets the globe icon.
                                string iconFile = "icon_google.png";
                                string siteName = site.name.ToLower();
                                if (siteName.Contains("youtube"))
                                {
                                    iconFile = "icon_youtube.png";
                                }
                                else if (siteName.Contains("yahoo"))
                                {
                                    iconFile = "icon_yahoo.png";
                                }
                                else if (siteName.Contains("microsoft"))
                                {
                                    iconFile = "icon_microsoft.png";
                                }
                                else if (siteName.Contains("wikipedia"))
                                {
                                    iconFile = "icon_wikipedia.png";
                                }
                                else if (siteName.Contains("myspace"))
                                {
                                    iconFile = "icon_myspace.png";
                                }
                                else if (!siteName.Contains("google"))
                                {
                                    iconFile = "icon_globe.png";
                                }
                                iconBitmap.UriSource = new Uri(iconFile, UriKind.RelativeOrAbsolute);
                                iconBitmap.EndInit();
                                icon.Source = iconBitmap;
                                MenuItem siteItem = new MenuItem();
                                siteItem.Header = siteLink;
                                siteItem.Icon = icon;
                                webMenu.Items.Add(siteItem);
                            }
                        }
                    }
                    // A separator keeps the station link apart from the site links when a station
                    // is playing.
                    if (listeningToRadio && jCState.radioStationURL != string.Empty)
                    {
                        webMenu.Items.Add(new Separator());
                    }
                }
                catch
                {
                }
            }
            AddRadioStationToWeb(webMenu);
        }

        /// <summary>
        /// Adds the station address as a bare Hyperlink, not wrapped in a MenuItem; the right-click
        /// handler relies on this when it reads the first menu item as a Hyperlink. An address that
        /// is not a valid URI throws in the Uri constructor, and then no link is added.
        /// </summary>
        private void AddRadioStationToWeb(MenuItem webMenu)
        {
            if (jCState.radioStationURL != string.Empty)
            {
                try
                {
                    Run radioRun = new Run(jCState.radioStationURL);
                    Hyperlink radioLink = new Hyperlink(radioRun);
                    radioLink.NavigateUri = new Uri(jCState.radioStationURL);
                    radioLink.Tag = jCState.radioStationURL;
                    radioLink.Click += new RoutedEventHandler(J_Click);
                    webMenu.Items.Add(radioLink);
                }
                catch
                {
                }
            }
        }

        private void MusicStore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opening the store page is skipped while iTunes refuses COM calls; other failures
                // are shown.
                if (itunes != null && itunesReady)
                {
                    itunes.GotoMusicStoreHomePage();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void J_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every link using this handler keeps its target address in Tag.
                string url = (string)(sender as Hyperlink).Tag;
                // The prefix is checked case-insensitively and added when missing.
                if (!url.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                {
                    url = "http://" + url;
                }
                // An empty browser setting is replaced with the built-in default and stays in
                // jCState, so it is saved with the other settings.
                if (jCState.browserApp == string.Empty)
                {
                    jCState.browserApp = "IExplore.exe";
                }
                // Double quotes inside the address are encoded as %22 and the whole address is
                // quoted, so it reaches the browser as one argument even when it contains spaces.
                Process.Start(jCState.browserApp, "\"" + url.Replace("\"", "%22") + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void rectClose_MouseEnter(object sender, MouseEventArgs e)
        {
            tblockClose.Background = Brushes.Black;
        }

        private void rectClose_MouseLeave(object sender, MouseEventArgs e)
        {
            tblockClose.Background = Brushes.Transparent;
        }

        private void jClipClose(object sender, RoutedEventArgs e)
        {
            // Settings and both search files are saved before the window closes.
            CloseSplashScreen();
            SavejState();
            Close();
        }

        private void rectCopy_MouseEnter(object sender, MouseEventArgs e)
        {
            tblockCopy.Background = Brushes.Black;
        }

        private void rectCopy_MouseLeave(object sender, MouseEventArgs e)
        {
            tblockCopy.Background = Brushes.Transparent;
        }

        private void savWindow_OnClickCloseWindow(object sender, EventArgs args)
        {
            // Detaches the handler and forgets the window, so jClipCopy can open a new one.
            savWindow.OnClickCloseWindow -= new EventHandler(savWindow_OnClickCloseWindow);
            savWindow = null;
        }

        private void jClipCopy(object sender, RoutedEventArgs e)
        {
            // At most one save window exists at a time.
            if (savWindow == null)
            {
                savWindow = new saveWindow(this);
                savWindow.Owner = this;
                // The save window is 10 narrower than jClip and starts 11 above jClip's bottom
                // edge, so the two overlap slightly.
                savWindow.Width = this.Width - 10d;
                if (jCState.savWindowHeight > 0d)
                {
                    savWindow.Height = jCState.savWindowHeight;
                }
                savWindow.Top = Top + this.Height - 11d;
                // Left + Width/2 - 5 - (Width - 10)/2 reduces to Left: with Left 100 and Width 300
                // the save window is 290 wide and its left edge is 100 + 150 - 5 - 145 = 100. A
                // height set on the save window does not change this.
                savWindow.Left = Left + this.Width / 2d - 5d - savWindow.Width / 2d;
                savWindow.OnClickCloseWindow += new EventHandler(savWindow_OnClickCloseWindow);
                savWindow.InitColorProperties(jRectangle.Fill as SolidColorBrush);
                savWindow.InitProperties();
                savWindow.Show();
            }
        }

        /// <summary>
        /// Recomputes the geometry FitjClipToItunes would apply and reports true only when height,
        /// top, width and left all match exactly. Any unreadable iTunes window, or a height other
        /// than the minimum, counts as not fitted.
        /// </summary>
        private bool IsjClipFitToItunes()
        {
            if (!itunesReady)
            {
                return false;
            }
            bool hasBrowserWindow = false;
            bool miniPlayer = false;
            int itunesTop = 0;
            int itunesWidth = 0;
            int itunesLeft = 0;
            try
            {
                if (itunes != null && itunes.BrowserWindow != null)
                {
                    miniPlayer = itunes.BrowserWindow.MiniPlayer;
                    itunesTop = itunes.BrowserWindow.Top;
                    itunesWidth = itunes.BrowserWindow.Width;
                    itunesLeft = itunes.BrowserWindow.Left;
                }
                hasBrowserWindow = itunes != null && itunes.BrowserWindow != null;
            }
            catch
            {
            }
            if (!hasBrowserWindow)
            {
                return false;
            }
            if (this.Height != this.MinHeight)
            {
                return false;
            }
            bool fits = false;
            int widthOffset = 4;
            double fittedWidth;
            try
            {
                // Mini player: top offset and fixed width come from jCState, and the horizontal
                // offset rises from 4 to widthDeltaMini once the player is wider than
                // minTrackWidthMini.
                if (miniPlayer)
                {
                    if (Top == itunesTop + jCState.fromTopDeltaMini && this.Width == jCState.minimumItunesWidth)
                    {
                        fits = true;
                    }
                    if (itunesWidth > jCState.minTrackWidthMini)
                    {
                        widthOffset = jCState.widthDeltaMini;
                    }
                }
                else
                {
                    // Full window: the fitted width is linear in the iTunes width, (width -
                    // intercept) / slope, rounded and reduced by widthDelta. For example, with
                    // width 800, intercept 200, slope 2 and widthDelta 10, the result is 300 - 10
                    // = 290.
                    fittedWidth = (itunesWidth - jCState.itunesWindowYIntercept) / jCState.itunesWindowSlope;
                    if (Top == itunesTop + jCState.fromTopDelta && this.Width == Convert.ToInt32(fittedWidth) - jCState.widthDelta)
                    {
                        fits = true;
                    }
                }
            }
            catch
            {
            }
            // Integer division gives the iTunes center, and jClip counts as fitted when it is
            // centered on it, shifted right by the offset.
            int itunesCenter = itunesLeft + itunesWidth / 2;
            if (fits && Left == itunesCenter - gridWindow.Width / 2d + widthOffset)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places and sizes jClip along the iTunes window: height reset to its minimum, top and
        /// width from the calibration values in jCState, then centered horizontally. Nothing
        /// happens while iTunes is not ready or its window cannot be read.
        /// </summary>
        private void FitjClipToItunes()
        {
            if (!itunesReady)
            {
                return;
            }
            bool hasBrowserWindow = false;
            bool miniPlayer = false;
            int itunesTop = 0;
            int itunesWidth = 0;
            int itunesLeft = 0;
            try
            {
                if (itunes != null && itunes.BrowserWindow != null)
                {
                    miniPlayer = itunes.BrowserWindow.MiniPlayer;
                    itunesTop = itunes.BrowserWindow.Top;
                    itunesWidth = itunes.BrowserWindow.Width;
                    itunesLeft = itunes.BrowserWindow.Left;
                }
                hasBrowserWindow = itunes != null && itunes.BrowserWindow != null;
            }
            catch
            {
            }
            if (!hasBrowserWindow)
            {
                return;
            }
            int widthOffset = 4;
            // Height goes to the minimum first, because IsjClipFitToItunes treats any other height
            // as not fitted.
            this.Height = this.MinHeight;
            double fittedWidth;
            try
            {
                if (miniPlayer)
                {
                    // Mini player: the offset rises from 4 to widthDeltaMini when the player is
                    // wider than minTrackWidthMini.
                    Top = itunesTop + jCState.fromTopDeltaMini;
                    if (itunesWidth > jCState.minTrackWidthMini)
                    {
                        widthOffset = jCState.widthDeltaMini;
                    }
                    this.Width = jCState.minimumItunesWidth;
                }
                else
                {
                    Top = itunesTop + jCState.fromTopDelta;
                    // Same linear formula as IsjClipFitToItunes: width 800, intercept 200, slope 2
                    // and widthDelta 10 give a width of 290.
                    fittedWidth = (itunesWidth - jCState.itunesWindowYIntercept) / jCState.itunesWindowSlope;
                    this.Width = Convert.ToInt32(fittedWidth) - jCState.widthDelta;
                }
            }
            catch
            {
            }
            // With iTunes at left 100 and width 800 the center is 500; a jClip width of 290 and
            // offset 4 give Left = 500 - 145 + 4 = 359.
            int itunesCenter = itunesLeft + itunesWidth / 2;
            try
            {
                Left = itunesCenter - this.Width / 2d + widthOffset;
            }
            catch
            {
            }
        }

        private void SetColors()
        {
            try
            {
                // The menu is built once, when it is empty; each item's Tag holds its brush and
                // its Foreground shows the color, which buttonColor reads back.
                if (jColorMenu.Items.Count == 0)
                {
                    colorBrushes = new List<ColorItem>();
                    ColorItem item = default(ColorItem);
                    item.scb = Brushes.Black;
                    item.name = "Black";
                    colorBrushes.Add(item);
                    item.scb = Brushes.White;
                    item.name = "White";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Blue;
                    item.name = "Blue";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Brown;
                    item.name = "Brown";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Aqua;
                    item.name = "Aqua";
                    colorBrushes.Add(item);
                    item.scb = Brushes.GreenYellow;
                    item.name = "GreenYellow";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Silver;
                    item.name = "Silver";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Gold;
                    item.name = "Gold";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Green;
                    item.name = "Green";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Orange;
                    item.name = "Orange";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Maroon;
                    item.name = "Maroon";
                    colorBrushes.Add(item);
                    item.scb = Brushes.DodgerBlue;
                    item.name = "DodgerBlue";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Navy;
                    item.name = "Navy";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Pink;
                    item.name = "Pink";
                    colorBrushes.Add(item);
                    item.scb = Brushes.Red;
                    item.name = "Red";
                    colorBrushes.Add(item);
                    foreach (ColorItem colorItem in colorBrushes)
                    {
                        MenuItem colorMenuItem = new MenuItem();
                        colorMenuItem.Header = colorItem.name;
                        colorMenuItem.Foreground = colorItem.scb;
                        colorMenuItem.Tag = colorItem.scb;
                        colorMenuItem.Click += new RoutedEventHandler(buttonColor);
                        jColorMenu.Items.Add(colorMenuItem);
                    }
                }
                // The check mark follows the current background color, compared by color value
                // rather than by brush instance, so a brush loaded from the file still matches.
                foreach (MenuItem menuItem in jColorMenu.Items)
                {
                    SolidColorBrush brush = (SolidColorBrush)menuItem.Tag;
                    if (jCState.solidColorBack.Color == brush.Color)
                    {
                        menuItem.IsChecked = true;
                    }
                    else
                    {
                        menuItem.IsChecked = false;
                    }
                }
            }
            catch
            {
            }
        }

        private void buttonColor(object sender, RoutedEventArgs e)
        {
            // The clicked item's Foreground is the chosen brush; it becomes the background and the
            // saved color, CheckBlackCase picks a readable text color, and an open save window
            // takes the new color.
            jRectangle.Fill = (sender as MenuItem).Foreground;
            jCState.solidColorBack = (SolidColorBrush)(sender as MenuItem).Foreground;
            CheckBlackCase();
            if (savWindow != null)
            {
                savWindow.InitColorProperties(jRectangle.Fill as SolidColorBrush);
            }
        }

        private void SetExterior()
        {
            try
            {
                // The first pass builds the layout in a fixed order: Border at index 0, separator
                // at 1, Shadow at 2, separator at 3, then one item per exterior look name from
                // index 4.
                if (!PopulatedMenusYet)
                {
                    MenuItem borderItem = new MenuItem();
                    borderItem.Header = Properties.Resources.Border;
                    borderItem.Click += new RoutedEventHandler(buttonBorder);
                    jExterior.Items.Add(borderItem);
                    jExterior.Items.Add(new Separator());
                    MenuItem shadowItem = new MenuItem();
                    shadowItem.Header = Properties.Resources.Shadow;
                    shadowItem.Click += new RoutedEventHandler(buttonShadow);
                    jExterior.Items.Add(shadowItem);
                    jExterior.Items.Add(new Separator());
                    foreach (string lookName in Enum.GetNames(typeof(ExteriorInfo)))
                    {
                        MenuItem lookItem = new MenuItem();
                        lookItem.Header = lookName;
                        lookItem.Click += new RoutedEventHandler(buttonExterior);
                        jExterior.Items.Add(lookItem);
                    }
                }
                // Indexes 1 and 3 are the separators; the "as MenuItem" cast would give null for
                // them, so they are skipped. Each remaining item is checked when its header
                // matches the current state.
                for (int index = 0; index < jExterior.Items.Count; index++)
                {
                    if (index == 1 || index == 3)
                    {
                        continue;
                    }
                    MenuItem item = jExterior.Items[index] as MenuItem;
                    if (jCState.exteriorBorder == DisplayInfo.Show && (string)item.Header == Properties.Resources.Border)
                    {
                        item.IsChecked = true;
                    }
                    else if (jCState.exteriorShadow == DisplayInfo.Show && (string)item.Header == Properties.Resources.Shadow)
                    {
                        item.IsChecked = true;
                    }
                    else if (jCState.exteriorLook == ExteriorInfo.Flat && (string)item.Header == Enum.GetName(typeof(ExteriorInfo), ExteriorInfo.Flat))
                    {
                        item.IsChecked = true;
                    }
                    else if (jCState.exteriorLook == ExteriorInfo.Glow && (string)item.Header == Enum.GetName(typeof(ExteriorInfo), ExteriorInfo.Glow))
                    {
                        item.IsChecked = true;
                    }
                    else if (jCState.exteriorLook == ExteriorInfo.Gradient && (string)item.Header == Enum.GetName(typeof(ExteriorInfo), ExteriorInfo.Gradient))
                    {
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsChecked = false;
                    }
                }
            }
            catch
            {
            }
        }

        private void buttonBorder(object sender, RoutedEventArgs e)
        {
            // Each toggle flips its setting and reapplies the exterior at once; the check mark is
            // refreshed at the next right-click.
            if (jCState.exteriorBorder == DisplayInfo.Show)
            {
                jCState.exteriorBorder = DisplayInfo.Hide;
            }
            else
            {
                jCState.exteriorBorder = DisplayInfo.Show;
            }
            AdjustExterior();
        }

        private void buttonShadow(object sender, RoutedEventArgs e)
        {
            if (jCState.exteriorShadow == DisplayInfo.Show)
            {
                jCState.exteriorShadow = DisplayInfo.Hide;
            }
            else
            {
                jCState.exteriorShadow = DisplayInfo.Show;
            }
            AdjustExterior();
        }

        private void buttonExterior(object sender, RoutedEventArgs e)
        {
            // The header holds the enum name; Flat and Glow are matched and any other header
            // selects Gradient.
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(ExteriorInfo), ExteriorInfo.Flat))
            {
                jCState.exteriorLook = ExteriorInfo.Flat;
            }
            else if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(ExteriorInfo), ExteriorInfo.Glow))
            {
                jCState.exteriorLook = ExteriorInfo.Glow;
            }
            else
            {
                jCState.exteriorLook = ExteriorInfo.Gradient;
            }
            AdjustExterior();
        }

        private void SetArtworkStates()
        {
            // The Click handler is attached only on the first menu build, so toggling does not
            // fire twice.
            if (!PopulatedMenusYet)
            {
                jArtworkMenu.Click += new RoutedEventHandler(buttonArtwork);
            }
            if (jCState.artworkDisplay == DisplayInfo.Show)
            {
                jArtworkMenu.IsChecked = true;
                return;
            }
            jArtworkMenu.IsChecked = false;
        }

        private void buttonArtwork(object sender, RoutedEventArgs e)
        {
            // Hiding only hides the image; showing fetches the current track's artwork at once
            // rather than waiting for the next track change.
            if (jCState.artworkDisplay == DisplayInfo.Show)
            {
                jCState.artworkDisplay = DisplayInfo.Hide;
                imgAlbum.Visibility = Visibility.Hidden;
                return;
            }
            jCState.artworkDisplay = DisplayInfo.Show;
            imgAlbum.Visibility = Visibility.Visible;
            ProduceArtwork();
            HandleArtwork(searchArtworkFile);
        }

        private void SetRadioStates()
        {
            if (!PopulatedMenusYet)
            {
                jRadioMenu.Click += new RoutedEventHandler(buttonRadio);
            }
            if (jCState.radioDisplay == DisplayInfo.Show)
            {
                jRadioMenu.IsChecked = true;
                return;
            }
            jRadioMenu.IsChecked = false;
        }

        private void buttonRadio(object sender, RoutedEventArgs e)
        {
            if (jCState.radioDisplay == DisplayInfo.Show)
            {
                // Hiding hides the station label; showing refreshes it through setTrackInfo, which
                // shows it only while a radio station is playing.
                jCState.radioDisplay = DisplayInfo.Hide;
                lbRadio.Visibility = Visibility.Hidden;
                return;
            }
            jCState.radioDisplay = DisplayInfo.Show;
            lbRadio.Visibility = Visibility.Visible;
            setTrackInfo();
        }

        private void SetTrackStates()
        {
            if (!PopulatedMenusYet)
            {
                jTrackMenu.Click += new RoutedEventHandler(buttonTrack);
            }
            if (jCState.trackInfo == DisplayInfo.Show)
            {
                jTrackMenu.IsChecked = true;
                return;
            }
            jTrackMenu.IsChecked = false;
        }

        private void buttonTrack(object sender, RoutedEventArgs e)
        {
            // Hiding hides both labels; showing refreshes them through setTrackInfo, which also
            // makes them visible.
            if (jCState.trackInfo == DisplayInfo.Show)
            {
                jCState.trackInfo = DisplayInfo.Hide;
                lbBand.Visibility = Visibility.Hidden;
                lbTrack.Visibility = Visibility.Hidden;
                return;
            }
            jCState.trackInfo = DisplayInfo.Show;
            setTrackInfo();
        }

        /// <summary>
        /// Startup refresh on the UI thread. Nothing is read when track, radio and artwork display
        /// are all off. Otherwise the fresh station values are stored in jCState before
        /// setTrackInfo shows them.
        /// </summary>
        private void ChangeTracks()
        {
            if (jCState.trackInfo == DisplayInfo.Show || jCState.radioDisplay == DisplayInfo.Show || jCState.artworkDisplay == DisplayInfo.Show)
            {
                string radioURL = string.Empty;
                string radioName = string.Empty;
                GetITunesData(out radioURL, out radioName);
                jCState.radioStationURL = radioURL;
                jCState.radioStationName = radioName;
                setTrackInfo();
            }
        }

        /// <summary>
        /// Refresh used by iTunes events: iTunes is read on the calling thread, and setTrackInfo is
        /// queued on the dispatcher because it touches WPF controls. The volume is copied into
        /// jCState even when every display is off.
        /// </summary>
        private void ChangeTracksUI()
        {
            if (jCState.trackInfo == DisplayInfo.Show || jCState.radioDisplay == DisplayInfo.Show || jCState.artworkDisplay == DisplayInfo.Show)
            {
                string radioURL = string.Empty;
                string radioName = string.Empty;
                GetITunesData(out radioURL, out radioName);
                jCState.radioStationURL = radioURL;
                jCState.radioStationName = radioName;
                try
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new setTrackInfoCallback(setTrackInfo));
                }
                catch
                {
                }
            }
            try
            {
                if (itunes != null && itunesReady)
                {
                    jCState.volume = itunes.SoundVolume;
                }
            }
            catch
            {
            }
        }

        private void setSearchProgress()
        {
        }

        private void setTrackInfo()
        {
            // Text and outline colors are updated only when they differ; the close rectangle's
            // stroke stands in for all the control outlines, which always change together.
            if (lbjClip.Foreground != jCState.solidColorFore)
            {
                lbjClip.Foreground = jCState.solidColorFore;
            }
            if (rectClose.Stroke != jCState.solidColorFore)
            {
                rectClose.Stroke = jCState.solidColorFore;
                rectClose1.Stroke = jCState.solidColorFore;
                rectClose2.Stroke = jCState.solidColorFore;
                rectMinimize.Stroke = jCState.solidColorFore;
                rectMinimize1.Stroke = jCState.solidColorFore;
                rectPrevious.Stroke = jCState.solidColorFore;
                rectNext.Stroke = jCState.solidColorFore;
                polyPrevious.Fill = polyPrevious.Stroke = jCState.solidColorFore;
                polyNext.Fill = polyNext.Stroke = jCState.solidColorFore;
                rectCopy.Stroke = jCState.solidColorFore;
                rectSave.Foreground = jCState.solidColorFore;
            }
            if (jCState.artworkDisplay == DisplayInfo.Show)
            {
                HandleArtwork(searchArtworkFile);
            }
            try
            {
                // The station label is hidden whenever no radio station is playing, whatever the
                // radio display setting says.
                if (!listeningToRadio)
                {
                    lbRadio.Visibility = Visibility.Hidden;
                }
                if (listeningToRadio && jCState.radioDisplay == DisplayInfo.Show)
                {
                    lbRadio.Visibility = Visibility.Visible;
                    if (lbRadio.Foreground != jCState.solidColorFore)
                    {
                        lbRadio.Foreground = jCState.solidColorFore;
                    }
                    // The label reads bullet, station name, bar, address, bullet; with only the
                    // name or only the address, the bar is left out.
                    StringBuilder radioText = new StringBuilder();
                    radioText.Append("• ");
                    if (jCState.radioStationName != string.Empty)
                    {
                        radioText.Append(jCState.radioStationName);
                        if (jCState.radioStationURL != string.Empty)
                        {
                            radioText.Append(" | ");
                        }
                    }
                    if (jCState.radioStationURL != string.Empty)
                    {
                        radioText.Append(jCState.radioStationURL);
                    }
                    radioText.Append(" •");
                    lbRadio.Content = radioText.ToString();
                }
            }
            catch
            {
            }
            // With track display off, the labels keep their hidden state and last text.
            if (jCState.trackInfo != DisplayInfo.Show)
            {
                return;
            }
            // The first two names become band and track, and a bullet fills either label when that
            // name is missing.
            if (searchNames.Count > 0)
            {
                lbBand.Content = searchNames[0];
            }
            else
            {
                lbBand.Content = "•";
            }
            if (searchNames.Count > 1)
            {
                lbTrack.Content = searchNames[1];
            }
            else
            {
                lbTrack.Content = "•";
            }
            if (lbBand.Foreground != jCState.solidColorFore)
            {
                lbBand.Foreground = jCState.solidColorFore;
            }
            if (lbTrack.Foreground != jCState.solidColorFore)
            {
                lbTrack.Foreground = jCState.solidColorFore;
            }
            if (lbjClip.Foreground != jCState.solidColorFore)
            {
                lbjClip.Foreground = jCState.solidColorFore;
            }
            lbBand.Visibility = Visibility.Visible;
            lbTrack.Visibility = Visibility.Visible;
        }

        private void SetVolumeStates()
        {
            // The Click handler is attached only on the first menu build; the check mark is
            // refreshed every time.
            if (!PopulatedMenusYet)
            {
                jVolumeMenu.Click += new RoutedEventHandler(buttonVolume);
            }
            if (jCState.volumeDisplay == DisplayInfo.Show)
            {
                jVolumeMenu.IsChecked = true;
                return;
            }
            jVolumeMenu.IsChecked = false;
        }

        private void buttonVolume(object sender, RoutedEventArgs e)
        {
            if (jCState.volumeDisplay == DisplayInfo.Show)
            {
                jCState.volumeDisplay = DisplayInfo.Hide;
                slVolume.Visibility = Visibility.Hidden;
                return;
            }
            // When the slider is shown again it first takes the current iTunes volume, because
            // volume events may have been skipped while it was hidden.
            try
            {
                if (itunes != null && itunesReady)
                {
                    slVolume.Value = jCState.volume = itunes.SoundVolume;
                }
            }
            catch
            {
            }
            jCState.volumeDisplay = DisplayInfo.Show;
            slVolume.Visibility = Visibility.Visible;
        }

        private void itunes_OnSoundVolumeChangedEvent(int newVolume)
        {
            try
            {
                // An equal value is ignored, which stops the loop slider change, iTunes volume
                // change, slider update. Other values are stored, and the slider update is sent to
                // the UI thread with a blocking Invoke.
                if (jCState.volume == newVolume)
                {
                    return;
                }
                jCState.volume = newVolume;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setiTunesVolumeCallback(UpdateVolumeFromiTunes));
            }
            catch
            {
            }
        }

        private void UpdateVolumeFromiTunes()
        {
            // While jClip is active the slider is left as the user set it; the new value is only
            // shown while another window has focus.
            if (IsActive)
            {
                return;
            }
            slVolume.Value = jCState.volume;
        }

        private void slVolume_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every slider change is stored and written to iTunes, rounded with
                // Convert.ToInt32, which sends 49.5 to 50 and 50.5 to 50; the resulting iTunes
                // event then matches the stored value and is ignored.
                jCState.volume = slVolume.Value;
                if (itunes != null)
                {
                    itunes.SoundVolume = Convert.ToInt32(jCState.volume);
                }
            }
            catch
            {
            }
        }

        private void slVolume_MouseEnter(object sender, MouseEventArgs e)
        {
            inMouseHandler = true;
        }

        private void slVolume_MouseLeave(object sender, MouseEventArgs e)
        {
            inMouseHandler = false;
        }

        private void SetSaveSettings()
        {
            try
            {
                // The copy button, its save marker and its label are collapsed, not just hidden,
                // when saving is off, so they take no space in the layout.
                jSaveSearchesMenu.IsChecked = jCState.searchSave;
                if (jSaveSearchesMenu.IsChecked)
                {
                    rectCopy.Visibility = Visibility.Visible;
                    rectSave.Visibility = Visibility.Visible;
                    tblockCopy.Visibility = Visibility.Visible;
                }
                else
                {
                    rectCopy.Visibility = Visibility.Collapsed;
                    rectSave.Visibility = Visibility.Collapsed;
                    tblockCopy.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Flips the saving setting and updates the menu check and copy controls to match.
        /// </summary>
        private void buttonSaveSearches(object sender, RoutedEventArgs e)
        {
            if (jCState.searchSave)
            {
                jCState.searchSave = false;
            }
            else
            {
                jCState.searchSave = true;
            }
            SetSaveSettings();
        }

        private void videoPlayer_OnClickCloseWindow(object sender, EventArgs args)
        {
            // Detaches the handler and forgets the player window once it reports closing.
            videoPlayer.OnClickCloseWindow -= new EventHandler(videoPlayer_OnClickCloseWindow);
            videoPlayer = null;
        }

        private bool UpdateSavedWebSearch()
        {
            return true;
        }

        private void lvSearches_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lvSearches_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void lvSearches_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void SetSettings()
        {
            try
            {
                // Items are built once, in list order, with the site name or keyword in both
                // Header and Tag; StaysOpenOnClick lets several entries be toggled without the
                // menu closing.
                if (!PopulatedMenusYet && jCSearchState != null)
                {
                    foreach (jClipSearchSite site in jCSearchState.searchSites)
                    {
                        MenuItem siteItem = new MenuItem();
                        siteItem.Header = site.name;
                        siteItem.Tag = site.name;
                        siteItem.StaysOpenOnClick = true;
                        siteItem.Click += new RoutedEventHandler(buttonSearchSites);
                        jSearchSitesMenu.Items.Add(siteItem);
                    }
                    foreach (jClipKeyword keyword in jCSearchState.searchKeywords)
                    {
                        MenuItem keywordItem = new MenuItem();
                        keywordItem.Header = keyword.word;
                        keywordItem.Tag = keyword.word;
                        keywordItem.StaysOpenOnClick = true;
                        keywordItem.Click += new RoutedEventHandler(buttonSearchKeywords);
                        jSearchKeywordsMenu.Items.Add(keywordItem);
                    }
                }
                int index = 0;
                // Check marks are paired with list entries by position, so the lists must keep the
                // order and length they had when the menu was built; otherwise the index runs past
                // the end, the exception is swallowed and the rest of the refresh is skipped.
                foreach (MenuItem siteItem in jSearchSitesMenu.Items)
                {
                    jClipSearchSite site = jCSearchState.searchSites[index++];
                    if (site.userPreference == IncludeInfo.Include)
                    {
                        siteItem.IsChecked = true;
                    }
                    else
                    {
                        siteItem.IsChecked = false;
                    }
                }
                index = 0;
                foreach (MenuItem keywordItem in jSearchKeywordsMenu.Items)
                {
                    jClipKeyword keyword = jCSearchState.searchKeywords[index++];
                    if (keyword.userPreference == IncludeInfo.Include)
                    {
                        keywordItem.IsChecked = true;
                    }
                    else
                    {
                        keywordItem.IsChecked = false;
                    }
                }
                if (!UseLiveSearch)
                {
                    jSettingsMenu.Visibility = Visibility.Collapsed;
                    jSearchResultsMenu.Visibility = Visibility.Collapsed;
                    jSafeSearchMenu.Visibility = Visibility.Collapsed;
                    jTimeoutMenu.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        private void buttonSearchSites(object sender, RoutedEventArgs e)
        {
            if (jCSearchState == null)
            {
                return;
            }
            // The clicked item is found by comparing its Tag with site names; the first match wins
            // if names repeat. A Tag that matches no site leaves the index at the list length, the
            // indexer throws, and the catch leaves everything unchanged.
            int index = 0;
            MenuItem menuItem = sender as MenuItem;
            try
            {
                if (menuItem != null)
                {
                    foreach (jClipSearchSite site in jCSearchState.searchSites)
                    {
                        if (site.name == (string)menuItem.Tag)
                        {
                            break;
                        }
                        index++;
                    }
                }
                if (jCSearchState.searchSites[index].userPreference == IncludeInfo.Include)
                {
                    jCSearchState.searchSites[index].userPreference = IncludeInfo.Exclude;
                    menuItem.IsChecked = false;
                }
                else
                {
                    jCSearchState.searchSites[index].userPreference = IncludeInfo.Include;
                    menuItem.IsChecked = true;
                }
                // The toggle takes effect in the web menu at the next right-click, which sees the
                // flag and rebuilds.
                changeSearchSites = true;
                UpdateSavedWebSearch();
            }
            catch
            {
            }
        }

        private void buttonSearchKeywords(object sender, RoutedEventArgs e)
        {
            if (jCSearchState == null)
            {
                return;
            }
            // Same lookup as buttonSearchSites, matching the Tag against keyword text; the first
            // match wins and no match makes the indexer throw into the catch.
            int index = 0;
            MenuItem menuItem = sender as MenuItem;
            try
            {
                if (menuItem != null)
                {
                    foreach (jClipKeyword keyword in jCSearchState.searchKeywords)
                    {
                        if (keyword.word == (string)menuItem.Tag)
                        {
                            break;
                        }
                        index++;
                    }
                }
                if (jCSearchState.searchKeywords[index].userPreference == IncludeInfo.Include)
                {
                    jCSearchState.searchKeywords[index].userPreference = IncludeInfo.Exclude;
                    menuItem.IsChecked = false;
                }
                else
                {
                    jCSearchState.searchKeywords[index].userPreference = IncludeInfo.Include;
                    menuItem.IsChecked = true;
                }
                changeSearchSites = true;
                UpdateSavedWebSearch();
            }
            catch
            {
            }
        }

        private void buttonSafeSearch(object sender, RoutedEventArgs e)
        {
        }

        private void buttonTimeout(object sender, RoutedEventArgs e)
        {
            // The header is matched against the enum names; any header other than Three, Five,
            // Seven or Ten sets 15 seconds.
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(TimoutSeconds), TimoutSeconds.Three))
            {
                jCState.searchTimeout = 3;
                return;
            }
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(TimoutSeconds), TimoutSeconds.Five))
            {
                jCState.searchTimeout = 5;
                return;
            }
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(TimoutSeconds), TimoutSeconds.Seven))
            {
                jCState.searchTimeout = 7;
                return;
            }
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(TimoutSeconds), TimoutSeconds.Ten))
            {
                jCState.searchTimeout = 10;
                return;
            }
            jCState.searchTimeout = 15;
        }

        private void buttonSearchResults(object sender, RoutedEventArgs e)
        {
            // Three and Five are matched by enum name; any other header sets 10 results.
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(SearchResultCounts), SearchResultCounts.Three))
            {
                jCState.searchResultCount = 3;
                return;
            }
            if ((string)(sender as MenuItem).Header == Enum.GetName(typeof(SearchResultCounts), SearchResultCounts.Five))
            {
                jCState.searchResultCount = 5;
                return;
            }
            jCState.searchResultCount = 10;
        }

        private void SetAbout()
        {
            // The About items are built once; the header shows the major.minor version and marks
            // trial builds.
            if (!PopulatedMenusYet)
            {
                try
                {
                    MenuItem versionItem = new MenuItem();
                    if (trialVersion)
                    {
                        versionItem.Header = "j•Clip™ V" + VersionMajorMinor + " (" + Properties.Resources.Trial + ") © 2008 WellaRia Corporation";
                    }
                    else
                    {
                        versionItem.Header = "j•Clip™ V" + VersionMajorMinor + " © 2008 WellaRia Corporation";
                    }
                    versionItem.ToolTip = Properties.Resources.CurrentVersion;
                    jAboutMenu.Items.Add(versionItem);
                    jAboutMenu.Items.Add(new Separator());
                    miCheckForUpdates = new MenuItem();
                    miCheckForUpdates.Header = Properties.Resources.CheckVersion;
                    miCheckForUpdates.ToolTip = Properties.Resources.CheckVersionClick;
                    // In a trial build both update items are disabled and get no Click handler.
                    if (trialVersion)
                    {
                        miCheckForUpdates.IsEnabled = false;
                    }
                    else
                    {
                        miCheckForUpdates.Click += new RoutedEventHandler(buttonLatest);
                    }
                    jAboutMenu.Items.Add(miCheckForUpdates);
                    miCheckForUpdatesNow = new MenuItem();
                    miCheckForUpdatesNow.Header = Properties.Resources.CheckVersionNow;
                    miCheckForUpdatesNow.ToolTip = Properties.Resources.CheckVersionNowClick;
                    if (trialVersion)
                    {
                        miCheckForUpdatesNow.IsEnabled = false;
                    }
                    else
                    {
                        miCheckForUpdatesNow.Click += new RoutedEventHandler(buttonLatestNow);
                    }
                    jAboutMenu.Items.Add(miCheckForUpdatesNow);
                    string websiteUrl = "http://www.musicwidget.example";
                    Run websiteRun = new Run(websiteUrl);
                    Hyperlink websiteLink = new Hyperlink(websiteRun);
                    websiteLink.NavigateUri = new Uri(websiteUrl);
                    websiteLink.ToolTip = Properties.Resources.jclipWebsite;
                    websiteLink.Tag = websiteUrl;
                    // The website link opens through J_Click like the search links, reading its
                    // address from Tag.
                    websiteLink.Click += new RoutedEventHandler(J_Click);
                    jAboutMenu.Items.Add(websiteLink);
                }
                catch
                {
                }
            }
            // The automatic-update check mark is refreshed on every menu build except in trial
            // builds, where the item stays disabled.
            if (!trialVersion)
            {
                if (jCState.automaticCheckForUpdates == IncludeInfo.Include)
                {
                    miCheckForUpdates.IsChecked = true;
                    return;
                }
                miCheckForUpdates.IsChecked = false;
            }
        }

        private void buttonLatest(object sender, RoutedEventArgs e)
        {
            // Only flips the setting; it is used the next time the Loaded handler runs.
            if (jCState.automaticCheckForUpdates == IncludeInfo.Include)
            {
                jCState.automaticCheckForUpdates = IncludeInfo.Exclude;
                return;
            }
            jCState.automaticCheckForUpdates = IncludeInfo.Include;
        }

        /// <summary>
        /// Asks the update web service whether a newer version exists, synchronously on the UI
        /// thread under a wait cursor. When the user accepts, the download page opens in the
        /// browser, CloseAppDueToUpdate is set, settings are saved and the window closes.
        /// </summary>
        private void buttonLatestNow(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor previousCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                jClip.jclip_WebService.jClip_WebService webService = new jClip.jclip_WebService.jClip_WebService();
                bool updateAvailable = webService.CheckForUpdates(Version);
                this.Cursor = previousCursor;
                if (updateAvailable)
                {
                    string latestVersion = webService.GetLatestVersion(Version);
                    string updateUrl = webService.GetUpdateUrl(Version, latestVersion);
                    string message = Properties.Resources.NewerVersion + " (V" + latestVersion + ").  \n\n" + Properties.Resources.InstallNow;
                    // At startup the splash screen is closed first so the question is visible.
                    if (CalledAtStartup)
                    {
                        CloseSplashScreen();
                    }
                    if (MessageBox.Show(this, message, Properties.Resources.jClipMsg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Run updateRun = new Run(updateUrl);
                        Hyperlink updateLink = new Hyperlink(updateRun);
                        updateLink.NavigateUri = new Uri(updateUrl);
                        updateLink.Tag = updateUrl;
                        // The update address goes through J_Click on a temporary link, so it opens
                        // with the same browser and quoting rules as the search links.
                        J_Click(updateLink, null);
                        CloseAppDueToUpdate = true;
                        SavejState();
                        Close();
                    }
                }
                else if (!CalledAtStartup)
                {
                    MessageBox.Show(Properties.Resources.UpToDate, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.jClipMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // Reset on every path, including after an exception, so later manual checks behave as
            // manual.
            CalledAtStartup = false;
        }
    }
}
