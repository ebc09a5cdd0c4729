/*
 * Plain serializable data for the search settings: the sites to query, each with URL, parameter
 * and artist-only flag, and the keywords, each with an include or exclude preference.
 */
using System;
using System.Collections.Generic;

namespace jClip
{
    public class jClipSearch
    {
        public List<jClipSearchSite> searchSites = new List<jClipSearchSite>();
        public List<jClipKeyword> searchKeywords = new List<jClipKeyword>();
    }

    public class jClipSearchSite
    {
        public string name = string.Empty;
        public string url = string.Empty;
        public string param = string.Empty;
        public bool artistOnly;
        public IncludeInfo userPreference;
    }

    public class jClipKeyword
    {
        public string word = string.Empty;
        public IncludeInfo userPreference;
    }
}
