/*
 * Holds the program's user settings in a serializable struct and stores them in appsettings.ssv in
 * the process's current directory through BinaryFormatter. Each private field sits behind a plain
 * get/set property with no checks, so any value, null included, is kept as given. Serialize writes
 * the whole struct. The static DeSerialize reads it back with SettingsTypeBinder attached, which
 * refuses any type name in the file outside the program's namespace, generic collections,
 * primitives and string. Lists and the column array are held by reference, so copies of the struct
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Text.RegularExpressions;
using MireNex.HDTrailers;

namespace MireNex.Business
{
    /// <summary>
    /// BinaryFormatter needs this attribute and writes every field by its field name, private ones
    /// included, so the field names and types make up the layout of appsettings.ssv; renaming or
    /// retyping one changes which stored values a later DeSerialize can match.
    /// </summary>
    [Serializable]
    public struct AppConfig
    {
        List<string> defaultProviders;
        List<string> webPages;
        /// <summary>
        /// Pairs of a source name and whether it is selected; GetSourceSelectedByValue scans them
        /// in list order.
        /// </summary>
        List<MovieStructure.Pair<string, bool>> sources;
        /// <summary>
        /// One visibility flag per column; the array given is stored as is, so a caller that
        /// changes the array also changes these settings.
        /// </summary>
        bool[] showCols;
        bool forceExactTitleSearch;
        bool imdbUseFirstResult;
        bool intelliSearch;
        bool preferRecentMovies;
        bool searchForTrailers;
        bool enableAutoDownloader;
        bool enableRottenRatingSync;
        bool showStartPageOnStart;
        bool openNewMireNexTabOnStart;
        bool mireNexTabOnTop;
        bool openWebPagesOnStart;
        bool openNewIMDbSearch;
        bool enableTrailerDownloadPopupAlert;
        int maxSimulDownloads;
        string defaultLanguage;
        DownloadQuality downloadQuality;
        
        public bool SearchForTrailers
        {
            get { return searchForTrailers; }
            set { searchForTrailers = value; }
        }

        public bool[] ShowColumns
        {
            get { return showCols; }
            set { showCols = value; }
        }

        public bool ForceExactTitleSearch
        {
            get { return forceExactTitleSearch; }
            set { forceExactTitleSearch = value; }
        }

        public bool IMDbUseFirstResult
        {
            get { return imdbUseFirstResult; }
            set { imdbUseFirstResult = value; }
        }

        public List<MovieStructure.Pair<string, bool>> Sources
        {
            get { return sources; }
            set { sources = value; }
        }

        public bool UseIntelligentSearch
        {
            get { return intelliSearch; }
            set { intelliSearch = value; }
        }

        public bool PreferRecentMovies
        {
            get { return preferRecentMovies; }
            set { preferRecentMovies = value; }
        }

        public bool EnableTrailerAutoDownloader
        {
            get { return enableAutoDownloader; }
            set { enableAutoDownloader = value; }
        }

        public bool EnableTrailerDownloadPopupAlert
        {
            get { return enableTrailerDownloadPopupAlert; }
            set { enableTrailerDownloadPopupAlert = value; }
        }

        public bool EnableRottenRatingSync
        {
            get { return enableRottenRatingSync; }
            set { enableRottenRatingSync = value; }
        }

        public int MaxSimulataneousDownloads
        {
            get { return maxSimulDownloads; }
            set { maxSimulDownloads = value; }
        }

        public DownloadQuality DownloadQuality
        {
            get { return downloadQuality; }
            set { downloadQuality = value; }
        }

        public List<string> DefaultProviders
        {
            get { return defaultProviders; }
            set { defaultProviders = value; }
        }

        public string DefaultLanguage
        {
            get { return defaultLanguage; }
            set { defaultLanguage = value; }
        }

        public bool ShowStartPageOnStart {
            get { return showStartPageOnStart; }
            set { showStartPageOnStart = value; }
        }

        public bool OpenNewMireNexTabOnStart
        {
            get { return openNewMireNexTabOnStart; }
            set { openNewMireNexTabOnStart = value; }
        }

        public bool MireNexTabOnTop
        {
            get { return mireNexTabOnTop; }
            set { mireNexTabOnTop = value; }
        }

        public bool OpenWebPagesOnStart
        {
            get { return openWebPagesOnStart; }
            set { openWebPagesOnStart = value;}
        }

        public bool OpenNewIMDbSearch
        {
            get { return openNewIMDbSearch; }
            set { openNewIMDbSearch = value; }
        }

        public List<string> WebPages
        {
            get { return webPages; }
            set { webPages = value; }
        }

        /// <summary>
        /// Compares each Item1 with string.Equals, which is ordinal and case sensitive, and returns
        /// the flag of the first match, so with duplicate names the earlier pair wins. A name not
        /// in the list throws a plain Exception rather than returning false, and a struct whose
        /// sources was never set throws when foreach reaches the null list.
        /// </summary>
        public bool GetSourceSelectedByValue(string source)
        {
            foreach (MovieStructure.Pair<string, bool> s in sources)
                if (s.Item1.Equals(source))
                    return s.Item2;

            throw new Exception("Source not Found");
        }

        /// <summary>
        /// Parameters are positional and mostly bool: openNewIMDbSearch comes before
        /// openWebPagesOnStart here, the reverse of their field order, so two swapped arguments
        /// still compile. The lists and array are stored as references, not copied.
        /// </summary>
        public AppConfig(bool[] showCols, bool forceExactTitleSearch, bool imdbUseFirstResult, bool useIntelliSearch, bool preferRecentMovies,
             bool searchForTrailers, bool enableAutoDownloader, bool enableRottenRatingSync, bool showStartPageOnStart, bool openNewMireNexTabOnStart,
             bool mireNexTabOnTop, bool openNewIMDbSearch, bool openWebPagesOnStart, List<string> webPages, List<MovieStructure.Pair<string, bool>> sources, 
             int maxSimulataneousDownloads, List<string> defaultProviders, string defaultLanguage, DownloadQuality downloadQuality,
             bool enableTrailerDownloadPopupAlert)
        {
            this.showCols = showCols;
            this.forceExactTitleSearch = forceExactTitleSearch;
            this.imdbUseFirstResult = imdbUseFirstResult;
            this.sources = sources;
            this.intelliSearch = useIntelliSearch;
            this.preferRecentMovies = preferRecentMovies;
            this.searchForTrailers = searchForTrailers;
            this.enableAutoDownloader = enableAutoDownloader;
            this.enableTrailerDownloadPopupAlert = enableTrailerDownloadPopupAlert;
            this.enableRottenRatingSync = enableRottenRatingSync;
            this.maxSimulDownloads = maxSimulataneousDownloads;
            this.defaultProviders = defaultProviders;
            this.defaultLanguage = defaultLanguage;
            this.showStartPageOnStart = showStartPageOnStart;
            this.openNewMireNexTabOnStart = openNewMireNexTabOnStart;
            this.mireNexTabOnTop = mireNexTabOnTop;
            this.openWebPagesOnStart = openWebPagesOnStart;
            this.openNewIMDbSearch = openNewIMDbSearch;
            this.webPages = webPages;
            this.downloadQuality = downloadQuality;
        }

        /// <summary>
        /// Copies all twenty fields one by one, which gives the same result as assigning the
        /// struct; Sources, WebPages, DefaultProviders and ShowColumns still point at the same
        /// objects, so adding to a list through the copy shows in the original.
        /// </summary>
        public AppConfig(AppConfig appConfig)
        {
            this.forceExactTitleSearch = appConfig.forceExactTitleSearch;
            this.showCols = appConfig.showCols;
            this.sources = appConfig.sources;
            this.imdbUseFirstResult = appConfig.imdbUseFirstResult;
            this.intelliSearch = appConfig.intelliSearch;
            this.preferRecentMovies = appConfig.preferRecentMovies;
            this.searchForTrailers = appConfig.searchForTrailers;
            this.enableAutoDownloader = appConfig.enableAutoDownloader;
            this.enableTrailerDownloadPopupAlert = appConfig.enableTrailerDownloadPopupAlert;
            this.enableRottenRatingSync = appConfig.enableRottenRatingSync;
            this.maxSimulDownloads = appConfig.maxSimulDownloads;
            this.defaultProviders = appConfig.defaultProviders;
            this.defaultLanguage = appConfig.defaultLanguage;
            this.showStartPageOnStart = appConfig.showStartPageOnStart;
            this.openNewMireNexTabOnStart = appConfig.openNewMireNexTabOnStart;
            this.mireNexTabOnTop = appConfig.mireNexTabOnTop;
            this.openWebPagesOnStart = appConfig.openWebPagesOnStart;
            this.openNewIMDbSearch = appConfig.openNewIMDbSearch;
            this.webPages = appConfig.webPages;
            this.downloadQuality = appConfig.downloadQuality;
        }

        public void Serialize()
        {
            // FileMode.Create makes the file or truncates an existing one, and the relative name
            // resolves against the current directory, so a changed working directory writes a
            // different file.
            using (Stream stream = File.Open("appsettings.ssv", FileMode.Create))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // Passing this boxes the struct, so the file holds the values as they are at this
                // call.
                binaryFormatter.Serialize(stream, this);
            }
        }

        public static AppConfig DeSerialize()
        {
            // FileMode.Open throws FileNotFoundException when no settings have been saved yet in
            // the current directory; the caller has to handle that case.
            using (Stream stream = File.Open("appsettings.ssv", FileMode.Open))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // Set before Deserialize, so every type name in the stream, nested generic
                // arguments included, goes through BindToType before any object is built.
                binaryFormatter.Binder = new SettingsTypeBinder();
                // The cast unboxes the root object and throws InvalidCastException if the file's
                // root is some other allowed type.
                return (AppConfig)binaryFormatter.Deserialize(stream);
            }
        }

        // Only lets the settings file, and a saved search, bring back the program's own types and
        // generic collections of them.
        internal sealed class SettingsTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Returning null leaves the lookup to the formatter's default binding, and any other
            /// name stops deserialization. The test is a prefix match on the full type name and on
            /// each of its type arguments, so List`1[[System.String]] passes and a List`1 of any
            /// other outside type does not.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The pattern matches each run of characters that starts the string or follows an
                // opening bracket and stops at a bracket or comma, which yields the outer type and
                // each type argument but not the assembly names after commas. For
                // MireNex.X`2[[System.String, mscorlib],[System.Int32, mscorlib]] it yields
                // MireNex.X`2, System.String and System.Int32.
                foreach (Match name in Regex.Matches(typeName, @"(?<=^|\[)[^\[\],]+"))
                {
                    if (name.Value.StartsWith("MireNex.") || name.Value.StartsWith("System.Collections.Generic."))
                        continue;
                    // Without an assembly name only mscorlib is searched, for string, int and the like.
                    Type type = Type.GetType(name.Value);
                    // A name that does not resolve and a resolved type that is neither primitive
                    // nor string both end deserialization; System.Int32 passes as a primitive,
                    // while System.Decimal or System.DateTime would throw because neither is
                    // primitive.
                    if (type == null || !(type.IsPrimitive || type == typeof(string)))
                        throw new SerializationException("Type not allowed in settings or search file: " + typeName);
                }

                return null;
            }
        }
    }
}
