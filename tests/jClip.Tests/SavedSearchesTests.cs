/*
 * Tests jArtistTrack and jClipSavedSearches. A round trip through XmlSerializer must keep every
 * entry and field in order, and sorting by each column name must order that column
 * case-insensitively.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using jClip;
using Xunit;

namespace jClip.Tests
{
    public class SavedSearchesTests
    {
        private static jArtistTrack Entry(string artist, string track, string link)
        {
            jArtistTrack entry = new jArtistTrack();
            entry.Artist = artist;
            entry.Track = track;
            entry.MyLink = link;
            return entry;
        }

        [Fact]
        public void SavedSearchesSurviveSaveAndLoad()
        {
            jClipSavedSearches saved = new jClipSavedSearches();
            saved.savedSearches.Add(Entry("Mira Castell", "Glass Orchard", "http://www.youtube.com/watch?v=abcdefghijk"));
            saved.savedSearches.Add(Entry("The Paper Lanterns", "Slow Tide", string.Empty));
            XmlSerializer serializer = new XmlSerializer(typeof(jClipSavedSearches));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, saved);

            // The reader prohibits DTDs and has no resolver, so the text is read without fetching
            // any external entities.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            jClipSavedSearches loaded = (jClipSavedSearches)serializer.Deserialize(XmlReader.Create(new StringReader(writer.ToString()), settings));

            // Each entry is flattened to Artist|Track|MyLink, so the order of entries and all
            // three fields must come back unchanged.
            Assert.Equal(
                saved.savedSearches.Select(e => e.Artist + "|" + e.Track + "|" + e.MyLink),
                loaded.savedSearches.Select(e => e.Artist + "|" + e.Track + "|" + e.MyLink));
        }

        [Theory]
        [InlineData("Artist")]
        [InlineData("Track")]
        [InlineData("Link")]
        public void HeaderSortOrdersByThatColumn(string tag)
        {
            // Every column mixes letter case so that only a case-insensitive sort passes: for
            // Track, C, b, a must become a, b, C, whereas an ordinal sort would put C first.
            jArtistTrack[] entries = { Entry("b", "C", "a"), Entry("A", "b", "c"), Entry("c", "a", "B") };
            ArrayList sorted = new ArrayList();
            foreach (jArtistTrack entry in entries)
            {
                // All entries get the same tag, because each one compares by its own column name.
                entry.SortColumnPropertyName = tag;
                sorted.Add(entry);
            }
            // With no comparer given, ArrayList.Sort calls jArtistTrack.CompareTo through
            // IComparable.
            sorted.Sort();

            string[] column = sorted.Cast<jArtistTrack>().Select(e => tag == "Artist" ? e.Artist : tag == "Track" ? e.Track : e.MyLink).ToArray();
            Assert.Equal(new[] { "a", "b", "c" }, column.Select(c => c.ToLowerInvariant()));
        }
    }
}
