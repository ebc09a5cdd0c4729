/*
 * Defines the option enums and jClipState, the settings record that XmlSerializer writes and
 * reads. Only the ARGB byte fields carry colors into the XML, because both brushes are XmlIgnored.
 * The constructors seed defaults, and CheckLimits clamps opacity and volume into range.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace jClip
{
    public enum IncludeInfo
    {
        Include,
        Exclude
    }

    public enum DisplayInfo
    {
        Show,
        Hide
    }

    public enum ExteriorInfo
    {
        Flat,
        Glow,
        Gradient
    }

    /// <summary>
    /// The members take the ordinal values 0 to 3, not the seconds their names suggest.
    /// </summary>
    public enum TimoutSeconds
    {
        Three,
        Five,
        Seven,
        Ten
    }

    public enum SearchResultCounts
    {
        Three,
        Five
    }

    public class jClipState
    {
        public const int VolumeMaximum = 100;
        /// <summary>
        /// Lower bound that CheckLimits puts on opacity; the upper bound is 1.
        /// </summary>
        public const double OpacityMinimum = 0.2;
        public const double OpacityIncrement = 0.1;
        public const double defaultLVColumnWidth = 120d;

        public double opacity;
        public double volume;
        public byte backA;
        public byte backR;
        public byte backG;
        public byte backB;
        public byte foreA;
        public byte foreR;
        public byte foreG;
        public byte foreB;
        [XmlIgnore]
        public SolidColorBrush solidColorBack;
        [XmlIgnore]
        public SolidColorBrush solidColorFore;
        public ExteriorInfo exteriorLook;
        public DisplayInfo exteriorBorder;
        public DisplayInfo exteriorShadow;
        public DisplayInfo trackInfo;
        public DisplayInfo radioDisplay;
        public DisplayInfo volumeDisplay;
        public DisplayInfo artworkDisplay;
        public bool searchSave;
        public bool useVideoPlayer;
        public IncludeInfo automaticCheckForUpdates;
        public string itunesClassName;
        public string browserApp;
        public string searchQuery;
        public string radioStationURL;
        public string radioStationName;
        public int searchResultCount;
        public int searchTimeout;
        public double saveSearchWindowOpacity;
        public double savWindowHeight;
        public double artistColWidth;
        public double trackColWidth;
        public double linkColWidth;
        public int fromTopDelta;
        public int fromTopDeltaMini;
        public int widthDelta;
        public int widthDeltaMini;
        public int minTrackWidthMini;
        public int minimumItunesWidth;
        public double itunesWindowSlope;
        public double itunesWindowYIntercept;

        /// <summary>
        /// Defaults to a fully opaque window at the maximum volume of 100.
        /// </summary>
        public jClipState() : this(1d, VolumeMaximum)
        {
        }

        /// <summary>
        /// Fields not assigned here keep the default 0 or false, for example searchResultCount,
        /// searchTimeout, widthDelta, itunesWindowYIntercept and useVideoPlayer.
        /// </summary>
        public jClipState(double opacity, double volume)
        {
            this.opacity = opacity;
            this.volume = volume;
            solidColorBack = Brushes.White;
            solidColorFore = Brushes.Black;
            // These bytes match the default brushes: the background is opaque white
            // (255,255,255,255), and the foreground is opaque black because foreR, foreG and foreB
            // stay 0.
            backA = backR = backG = backB = 255;
            foreA = 255;
            exteriorLook = ExteriorInfo.Flat;
            exteriorBorder = exteriorShadow = DisplayInfo.Show;
            trackInfo = radioDisplay = volumeDisplay = artworkDisplay = DisplayInfo.Show;
            searchSave = true;
            automaticCheckForUpdates = IncludeInfo.Exclude;
            itunesClassName = "iTunes";
            browserApp = searchQuery = radioStationURL = radioStationName = string.Empty;
            // FitjClipToItunes makes the widget (iTunes width - intercept) / slope - widthDelta wide.
            widthDeltaMini = 4;
            minimumItunesWidth = 250;
            itunesWindowSlope = 2d;
        }

        public void CheckLimits()
        {
            // Clamps opacity to 0.2..1 and volume to 0..100; for example, opacity 0.05 becomes 0.2
            // and volume 130 becomes 100.
            opacity = Math.Max(OpacityMinimum, Math.Min(1d, opacity));
            volume = Math.Max(0d, Math.Min(VolumeMaximum, volume));
        }
    }
}
