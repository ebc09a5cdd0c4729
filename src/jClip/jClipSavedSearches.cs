/*
 * Holds saved artist and track searches as a list XmlSerializer can write, and lets entries sort
 * by a chosen column. Each entry compares by its own SortColumnPropertyName, so every entry in one
 * sort needs the same value set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jClip
{
    public class jClipSavedSearches
    {
        public List<jArtistTrack> savedSearches = new List<jArtistTrack>();
    }

    public class jArtistTrack : IComparable
    {
        public string Artist { get; set; } = string.Empty;

        public string Track { get; set; } = string.Empty;

        public string MyLink { get; set; } = string.Empty;

        // The column saveWindow.Sort sorts by: "Artist", "Track" or "Link".
        [XmlIgnore]
        public string SortColumnPropertyName { get; set; } = string.Empty;

        public int CompareTo(object obj)
        {
            jArtistTrack other = (jArtistTrack)obj;
            // Compares case-insensitively in the current culture; an empty or unknown column name
            // falls back to Artist.
            return string.Compare(SortValue(), other.SortValue(), StringComparison.CurrentCultureIgnoreCase);
        }

        private string SortValue()
        {
            if (SortColumnPropertyName == "Track")
            {
                return Track;
            }
            if (SortColumnPropertyName == "Link")
            {
                return MyLink;
            }
            return Artist;
        }
    }
}
