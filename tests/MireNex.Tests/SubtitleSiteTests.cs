/*
 * Runs each subtitle site parser, OpenSubtitles, Podnapisi, SubScene and SubtitleSource, against
 * served pages, and checks the release names, counts, links and search states they report. A
 * parser is built with a title, a language and an optional list of release words to filter by, and
 * GetList returns entries, or null or an empty list when nothing is found. When a search is
 * ambiguous the parser fills PossibleTitles, and a second GetList call with one of their links
 * lists that title's subtitles. FileDownloader then fetches a subtitle file and reports its size,
 * progress and errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MireNex.MovieStructure;
using MireNex.Podnapisi;
using MireNex.SubtitleSource;
using MireNexManager.SubScene;
using Xunit;
using static MireNex.SubtitleParserModel;

namespace MireNex.Tests
{
    /// <summary>
    /// The subtitle sites and downloads, as the stand-in serves them.
    /// </summary>
    public class SubtitleSiteTests
    {
        /// <summary>
        /// The release names are enough to identify each entry in the assertions.
        /// </summary>
        private static List<string> Releases(List<MovieNodeEntry> entries)
        {
            return entries.ConvertAll(e => e.Provider);
        }

        [Fact]
        public void OpenSubtitlesListsAMoviesSubtitlesWithRatings()
        {
            var parser = new OpenSubtitlesSiteParser("Alien", "English", null, false);
            List<MovieNodeEntry> entries = parser.GetList();
            Assert.Equal(SearchResultState.Successfull, parser.SearchResult);
            Assert.Equal(new[] { "Alien.1979.DVDRip.XviD-aXXo", "Alien.1979.Directors.Cut.BluRay.720p.x264-HDEX" }, Releases(entries));
            Assert.Equal(new[] { 1, 2 }, entries.Select(e => e.CDs));
            Assert.Equal("http://www.opensubtitles.org/en/download/sub/1000", entries[0].DownloadLink);
            // Ratings and votes are kept as parallel lists. Here there are three of each for two
            // entries, so they do not line up one-to-one with the entries.
            Assert.Equal(new[] { "8.0", "6.5", "7.0" }, parser.SubtitleRatings);
            Assert.Equal(new[] { "12", "4", "2" }, parser.SubtitleVotes);

            // Setting the last constructor flag still yields the same two entries for this title.
            parser = new OpenSubtitlesSiteParser("Alien", "English", null, true);
            Assert.Equal(2, parser.GetList().Count);
        }

        [Fact]
        public void OpenSubtitlesFiltersProvidersReadsASingleSubtitlePageAndSaysNoResults()
        {
            // The release filter matches regardless of case: "AXXO" keeps only the release whose
            // group is written differently.
            var parser = new OpenSubtitlesSiteParser("Alien", "English", new List<string> { "AXXO" }, false);
            Assert.Equal(new[] { "Alien.1979.DVDRip.XviD-aXXo" }, Releases(parser.GetList()));

            // When a search leads straight to a single subtitle page, that page is parsed into one
            // entry, with its own language, CD count and rating.
            parser = new OpenSubtitlesSiteParser("Heat", "English", null, false);
            MovieNodeEntry single = parser.GetList().Single();
            Assert.Equal("Heat.1995.DVDRip.XviD-SAPHiRE", single.Provider);
            Assert.Equal("English", single.Language);
            Assert.Equal(2, single.CDs);
            Assert.Equal(new[] { "7.5" }, parser.SubtitleRatings);

            parser = new OpenSubtitlesSiteParser("Alien", "Dutch", null, false);
            // When nothing is found, GetList returns null, SearchResult is NoResults and
            // Successful is false.
            Assert.Null(parser.GetList());
            Assert.Equal(SearchResultState.NoResults, parser.SearchResult);
            Assert.False(parser.Successful);
        }

        [Fact]
        public void OpenSubtitlesAmbiguousSearchGivesPossibleTitlesThatListTheirSubtitles()
        {
            var parser = new OpenSubtitlesSiteParser("Batman", "English", null, false);
            Assert.Null(parser.GetList());
            Assert.Equal(SearchResultState.AmbiguousSearch, parser.SearchResult);
            // The possible titles keep a leading space from the page.
            Assert.Equal(new[] { " Batman (1989)", " Batman Begins (2005)" }, parser.PossibleTitles.Select(p => p.Item1));

            // Passing a possible title's link runs a second search. SearchResult is overwritten,
            // here with Successfull.
            List<MovieNodeEntry> entries = parser.GetList(parser.PossibleTitles[1].Item2);
            Assert.Equal(SearchResultState.Successfull, parser.SearchResult);
            Assert.Equal(new[] { "Batman.Begins.2005.DVDRip.XviD-DiAMOND", "Batman.Begins.2005.HDDVD.720p-ESiR" }, Releases(entries));
            Assert.All(entries, e => Assert.Equal(new[] { "Batman Begins", "English" }, new[] { e.Title, e.Language }));
            // An empty link gives null.
            Assert.Null(parser.GetList(""));
        }

        [Fact]
        public void PodnapisiListsMoviesAndTVEpisodesAndGivesTheDownloadLink()
        {
            var parser = new PodnapisiParser("Alien", "English", new List<string> { "fxg" });
            MovieNodeEntry entry = parser.GetList().Single();
            Assert.Equal("Alien.Directors.Cut.DVDRip-FXG", entry.Provider);
            // CDs holds whatever number the page shows in that column, here 310.
            Assert.Equal(310, entry.CDs);
            // The entry's DownloadLink points to a page. GetDownloadLink follows it to the actual
            // file link.
            Assert.Equal("http://podnapisi.net/ppodnapisi/file/1004.zip", PodnapisiParser.GetDownloadLink(entry.DownloadLink));
            // Its file name comes unquoted.
            Assert.Equal("Alien.Directors.Cut.DVDRip-FXG.srt", FileDownloader.GetRemoteFilename("http://podnapisi.net/ppodnapisi/file/1004.zip"));

            parser = new PodnapisiParser("Alien", "Italian", null);
            // Unlike OpenSubtitles, no results here gives an empty list, not null.
            Assert.Empty(parser.GetList());
            Assert.Equal(SearchResultState.NoResults, parser.SearchResult);

            parser = new PodnapisiParser("Lost", "English", null);
            // Season and episode are passed as numbers, and both matching releases come back in
            // page order.
            Assert.Equal(new[] { "Lost.S01E05.HDTV.XviD-LOL", "Lost.S01E05.720p.HDTV.x264-CTU" }, Releases(parser.GetListForTVSeries(1, 5)));
        }

        [Fact]
        public void SubSceneListsAFilmOrTheFilmsToChooseFrom()
        {
            var parser = new SubSceneParser("Alien", "English", null);
            MovieNodeEntry entry = parser.GetList().Single();
            Assert.Equal("Alien.1979.DVDRip.XviD-aXXo", entry.Provider);
            Assert.Equal("English", entry.Language);
            Assert.Equal("http://subscene.com/subtitle/download/1005.zip", SubSceneParser.GetDownloadLink(entry.DownloadLink));
            // A page with no download link gives null.
            Assert.Null(SubSceneParser.GetDownloadLink("http://subscene.com/"));

            parser = new SubSceneParser("Batman", "English", null);
            Assert.Null(parser.GetList());
            Assert.Equal(SearchResultState.AmbiguousSearch, parser.SearchResult);
            // Ambiguity is resolved in the same way: the first possible title's link lists its one
            // release.
            Assert.Equal(new[] { "Batman.1989.DVDRip.XviD-DoNE" }, Releases(parser.GetList(parser.PossibleTitles[0].Item2)));

            parser = new SubSceneParser("Heat", "English", null);
            Assert.Null(parser.GetList());
            Assert.Equal(SearchResultState.NoResults, parser.SearchResult);
        }

        [Fact]
        public void SubtitleSourceListsOneTitleOrThePossibleTitles()
        {
            // This parser takes its criteria as one object, with the language in lower case.
            var parser = new SubtitleSourceParser(new SubtitleParserModelCriteria("Alien", "english", new List<string> { "fqm" }), false);
            MovieNodeEntry entry = parser.GetList().Single();
            Assert.Equal("Alien.1979.HDTV.XviD-FQM", entry.Provider);
            Assert.Equal("SubtitleSource.org", entry.Source);

            parser = new SubtitleSourceParser(new SubtitleParserModelCriteria("Batman", "english", null), false);
            Assert.Null(parser.GetList());
            Assert.Equal(SearchResultState.AmbiguousSearch, parser.SearchResult);
            Assert.Equal(new[] { "Batman.Begins.2005.DVDRip.XviD-DiAMOND" }, Releases(parser.GetList(parser.PossibleTitles[1].Item2)));

            // With the flag set, an ambiguous search takes the first possible title on its own and
            // lists it, instead of returning null.
            parser = new SubtitleSourceParser(new SubtitleParserModelCriteria("Batman", "english", null), true);
            Assert.Equal(new[] { "Batman.1989.DVDRip.XviD-DoNE" }, Releases(parser.GetList()));

            parser = new SubtitleSourceParser(new SubtitleParserModelCriteria("Heat", "spanish", null), false);
            // No results is an empty list here too.
            Assert.Empty(parser.GetList());
            Assert.Equal(SearchResultState.NoResults, parser.SearchResult);
        }

        [Fact]
        public void FileDownloaderSavesTheFileWithProgressAndReportsAMissingOne()
        {
            using (new TempFolder())
            {
                var downloader = new FileDownloader();
                int reported = -1;
                // The handler keeps only the last byte count reported, which must equal the total
                // returned.
                downloader.DownloadProgressFired += (bytes, length) => reported = bytes;
                // DownloadFile returns the number of bytes written, which must match the saved
                // file's length.
                int size = downloader.DownloadFile("http://www.opensubtitles.org/en/download/sub/1000", "alien.srt");
                Assert.Equal(new FileInfo("alien.srt").Length, size);
                Assert.Equal(size, reported);
                Assert.Contains("Alien (1979)", File.ReadAllText("alien.srt"));
                // ErrorStatus is an empty string after a successful download.
                Assert.Equal("", downloader.ErrorStatus);
                Assert.Equal("Alien.1979.DVDRip.XviD-aXXo.srt", FileDownloader.GetRemoteFilename("http://www.opensubtitles.org/en/download/sub/1000"));

                // A failed download returns 0, and the HTTP status appears in ErrorStatus.
                Assert.Equal(0, downloader.DownloadFile("http://www.opensubtitles.org/en/download/sub/1", "none.srt"));
                Assert.Contains("404", downloader.ErrorStatus);
            }
        }
    }
}
