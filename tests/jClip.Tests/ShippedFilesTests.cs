/*
 * Checks files the program ships: its compiled string resources, the default search settings XML
 * and the video player HTML template. The files are read from the application base folder or the
 * program's manifest, so the build must place them there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using jClip;
using Xunit;

namespace jClip.Tests
{
    public class ShippedFilesTests
    {
        private static string Shipped(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        [Fact]
        public void EveryStringTheCodeReadsLoads()
        {
            // The stream that ResourceManager("jClip.Properties.Resources") reads; Mono can't make
            // the ResourceManager itself, as its constructor reads the program's WPF attributes.
            Assembly program = typeof(jClipSearch).Assembly;
            ResourceSet resources = new ResourceSet(program.GetManifestResourceStream("jClip.Properties.Resources.resources"));
            Assert.False(string.IsNullOrEmpty(resources.GetString("jClipMsg")));

            // Reflects over the generated Resources class, so every string property it has, not a
            // fixed list, must have a non-empty resource. Each property's name is its resource
            // key.
            PropertyInfo[] strings = program.GetType("jClip.Properties.Resources").GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.NotEmpty(strings);
            Assert.All(strings, p => Assert.False(string.IsNullOrEmpty(resources.GetString(p.Name)), p.Name));
        }

        [Fact]
        public void DefaultSearchSettingsLoad()
        {
            jClipSearch search;
            using (FileStream stream = new FileStream(Shipped("jClipSearch.xml"), FileMode.Open))
            {
                search = (jClipSearch)new XmlSerializer(typeof(jClipSearch)).Deserialize(XmlReader.Create(stream));
            }

            // Assert.All passes on an empty list, so it is the Contains checks below that prove at
            // least one site and one keyword are included.
            Assert.All(search.searchSites, site =>
            {
                Assert.True(Uri.IsWellFormedUriString(site.url, UriKind.Absolute), site.url);
                Assert.NotEqual(string.Empty, site.param);
            });
            // Comparing the count with the distinct count fails on any duplicated name; for
            // example, three sites with only two distinct names give 3 against 2.
            Assert.Equal(search.searchSites.Count, search.searchSites.Select(s => s.name).Distinct().Count());
            Assert.Equal(search.searchKeywords.Count, search.searchKeywords.Select(k => k.word).Distinct().Count());
            Assert.Contains(search.searchSites, s => s.userPreference == IncludeInfo.Include);
            Assert.Contains(search.searchKeywords, k => k.userPreference == IncludeInfo.Include);
        }

        [Fact]
        public void VideoPlayerTemplateHasOnePlaceholderLineAndThePlayerFunctions()
        {
            string[] lines = File.ReadAllLines(Shipped("VideoPlayerTemplate.htm"));

            // Exactly one line may hold the placeholder, and the page must define the two
            // functions that UserControl1 runs through InvokeScript.
            Assert.Single(lines, l => l.Contains("00000000000"));
            Assert.Contains(lines, l => l.Contains("function playVideo("));
            Assert.Contains(lines, l => l.Contains("function stopVideo("));
        }
    }
}
