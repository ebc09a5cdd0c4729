// Stand-in for iTunes' COM interface (iTunes is a host program that can't be had here).
// A plain in-memory player with only the members jClip calls: its playlist is read from
// iTunesLibrary.txt beside this assembly, one track a line, tab-separated: artist, name, album,
// then optionally an artwork image file, a stream URL and a stream title.
using System;
using System.Collections.Generic;
using System.IO;

namespace iTunesLib
{
    public enum ITArtworkFormat
    {
        ITArtworkFormatUnknown,
        ITArtworkFormatJPEG,
        ITArtworkFormatPNG,
        ITArtworkFormatBMP
    }

    public enum ITPlaylistKind
    {
        ITPlaylistKindLibrary,
        ITPlaylistKindRadioTuner
    }

    public enum ITCOMDisabledReason
    {
        ITCOMDisabledReasonOther
    }

    public interface IITArtwork
    {
        ITArtworkFormat Format { get; }
        void SaveArtworkToFile(string filePath);
    }

    public interface IITArtworkCollection
    {
        int Count { get; }
        IITArtwork this[int index] { get; }
    }

    public interface iTunesApp
    {
        event Action<object, object> OnDatabaseChangedEvent;
        event Action<object> OnPlayerPlayEvent;
        event Action<object> OnPlayerPlayingTrackChangedEvent;
        event Action OnUserInterfaceEnabledEvent;
        event Action OnCOMCallsEnabledEvent;
        event Action<ITCOMDisabledReason> OnCOMCallsDisabledEvent;
        event Action OnQuittingEvent;
        event Action<int> OnSoundVolumeChangedEvent;

        iTunesBrowserWindow BrowserWindow { get; }
        bool ForceToForegroundOnDialog { get; set; }
        iTunesTrack CurrentTrack { get; }
        iTunesPlaylist CurrentPlaylist { get; }
        string CurrentStreamURL { get; }
        string CurrentStreamTitle { get; }
        int SoundVolume { get; set; }

        bool CheckVersion(int majorVersion, int minorVersion);
        void PreviousTrack();
        void NextTrack();
        void GotoMusicStoreHomePage();
    }

    /// <summary>
    /// In this stub these are only stored values, so setting them moves or resizes no window,
    /// unlike iTunes, where they control its browser window.
    /// </summary>
    public class iTunesBrowserWindow
    {
        public bool Minimized { get; set; }
        public bool Maximized { get; set; }
        public bool MiniPlayer { get; set; }
        public bool Resizable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int Top { get; set; } = 100;
        public int Left { get; set; } = 100;
        public int Width { get; set; } = 800;
    }

    public class iTunesArtwork : IITArtwork
    {
        private readonly string file;

        public iTunesArtwork(string file)
        {
            this.file = file;
        }

        public ITArtworkFormat Format
        {
            get
            {
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".bmp":
                        return ITArtworkFormat.ITArtworkFormatBMP;
                    case ".jpg":
                    case ".jpeg":
                        return ITArtworkFormat.ITArtworkFormatJPEG;
                    case ".png":
                        return ITArtworkFormat.ITArtworkFormatPNG;
                }
                return ITArtworkFormat.ITArtworkFormatUnknown;
            }
        }

        public void SaveArtworkToFile(string filePath)
        {
            File.Copy(file, filePath, true);
        }
    }

    public class iTunesArtworkCollection : List<IITArtwork>, IITArtworkCollection
    {
        // Counted from 1, as iTunes counts.
        public new IITArtwork this[int index]
        {
            get { return base[index - 1]; }
        }
    }

    public class iTunesTrack
    {
        public string Artist { get; set; }
        public string Name { get; set; }
        public string Album { get; set; }
        public int PlayOrderIndex { get; set; }
        public IITArtworkCollection Artwork { get; set; }
        public string StreamURL { get; set; }
        public string StreamTitle { get; set; }
    }

    public class iTunesPlaylist
    {
        public ITPlaylistKind Kind { get; set; }
        public List<iTunesTrack> Tracks { get; set; }
    }

    public class iTunesAppClass : iTunesApp
    {
        private const int MajorVersion = 1;
        private const int MinorVersion = 13;

        private readonly List<iTunesTrack> tracks = new List<iTunesTrack>();
        private int current;
        private int volume = 50;

        /// <summary>
        /// This stub raises only OnSoundVolumeChangedEvent and OnPlayerPlayingTrackChangedEvent.
        /// iTunes also fires the others, on database changes, playback starts, COM calls being
        /// enabled or disabled, and quitting.
        /// </summary>
        public event Action<object, object> OnDatabaseChangedEvent;
        public event Action<object> OnPlayerPlayEvent;
        public event Action<object> OnPlayerPlayingTrackChangedEvent;
        public event Action OnUserInterfaceEnabledEvent;
        public event Action OnCOMCallsEnabledEvent;
        public event Action<ITCOMDisabledReason> OnCOMCallsDisabledEvent;
        public event Action OnQuittingEvent;
        public event Action<int> OnSoundVolumeChangedEvent;

        public iTunesAppClass()
        {
            string folder = Path.GetDirectoryName(typeof(iTunesAppClass).Assembly.Location);
            string library = Path.Combine(folder, "iTunesLibrary.txt");
            if (!File.Exists(library))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(library))
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3)
                {
                    continue;
                }
                iTunesTrack track = new iTunesTrack();
                track.Artist = parts[0];
                track.Name = parts[1];
                track.Album = parts[2];
                track.PlayOrderIndex = tracks.Count + 1;
                iTunesArtworkCollection artwork = new iTunesArtworkCollection();
                if (parts.Length > 3 && parts[3] != string.Empty)
                {
                    artwork.Add(new iTunesArtwork(Path.Combine(folder, parts[3])));
                }
                track.Artwork = artwork;
                track.StreamURL = parts.Length > 4 ? parts[4] : string.Empty;
                track.StreamTitle = parts.Length > 5 ? parts[5] : string.Empty;
                tracks.Add(track);
            }
        }

        public iTunesBrowserWindow BrowserWindow { get; } = new iTunesBrowserWindow();

        public bool ForceToForegroundOnDialog { get; set; }

        public iTunesTrack CurrentTrack
        {
            get { return tracks.Count > 0 ? tracks[current] : null; }
        }

        public iTunesPlaylist CurrentPlaylist
        {
            get
            {
                iTunesPlaylist playlist = new iTunesPlaylist();
                playlist.Tracks = tracks;
                if (CurrentStreamURL != string.Empty)
                {
                    playlist.Kind = ITPlaylistKind.ITPlaylistKindRadioTuner;
                }
                return playlist;
            }
        }

        public string CurrentStreamURL
        {
            get { return CurrentTrack != null ? CurrentTrack.StreamURL : string.Empty; }
        }

        public string CurrentStreamTitle
        {
            get { return CurrentTrack != null ? CurrentTrack.StreamTitle : string.Empty; }
        }

        public int SoundVolume
        {
            get { return volume; }
            set
            {
                volume = Math.Max(0, Math.Min(100, value));
                if (OnSoundVolumeChangedEvent != null)
                {
                    OnSoundVolumeChangedEvent(volume);
                }
            }
        }

        /// <summary>
        /// This stub compares against a fixed interface version 1.13, so CheckVersion(1, 13) is
        /// true and CheckVersion(1, 14) is false. iTunes instead answers from the COM interface
        /// version it has installed.
        /// </summary>
        public bool CheckVersion(int majorVersion, int minorVersion)
        {
            return MajorVersion > majorVersion || (MajorVersion == majorVersion && MinorVersion >= minorVersion);
        }

        public void PreviousTrack()
        {
            if (current > 0)
            {
                current--;
                TrackChanged();
            }
        }

        public void NextTrack()
        {
            if (current < tracks.Count - 1)
            {
                current++;
                TrackChanged();
            }
        }

        /// <summary>
        /// Throws in this stub, whereas iTunes opens its music store home page.
        /// </summary>
        public void GotoMusicStoreHomePage()
        {
            throw new NotSupportedException("The iTunes stand-in has no music store to open.");
        }

        private void TrackChanged()
        {
            if (OnPlayerPlayingTrackChangedEvent != null)
            {
                OnPlayerPlayingTrackChangedEvent(CurrentTrack);
            }
        }
    }
}
