/*
 * Queries IMDb, Rotten Tomatoes, the SourceForge update page and server checks against the pages
 * served for the test run, and compares the parsed results with fixed values. The IMDb cases show
 * how search results are ranked, how an "exact matches" marker splits the result list, and how
 * links and years are taken from it. Two tests change process-wide state, the thread culture and a
 * ServicePoint connection limit, and restore it in finally blocks so later tests are not affected.
 */
using System.Collections.Generic;
using MireNex.Business;
using MireNex.MovieStructure;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// IMDb, Rotten Tomatoes and SourceForge, as the stand-in serves them (tests/run.sh starts it).
    /// </summary>
    public class SiteTests
    {
        [Fact]
        public void ImdbSearchFindsTitlesFlagsTVSeriesAndSaysWhenNothingMatches()
        {
            bool isTVSeries;
            // Queries are passed in already encoded, as the "+"-joined query further down shows.
            Assert.Equal("Alien (1979)", IMDbSearchParser.GetBestTitle("alien"));
            // GetBestTitle can return a title with no year, while GetBestTitleWithYear for the
            // same query adds one.
            Assert.Equal("Batman", IMDbSearchParser.GetBestTitle("batman"));
            Assert.Equal("Batman (1989)", IMDbSearchParser.GetBestTitleWithYear("batman"));
            // The most recent candidate wins.
            Assert.Equal("Batman Begins (2005)", IMDbSearchParser.GetBestTitleWithYear("batman", out isTVSeries));
            Assert.False(isTVSeries);
            Assert.Equal("Lost (2004)", IMDbSearchParser.GetBestTitleWithYear("lost", out isTVSeries));
            Assert.True(isTVSeries);
            // No match is reported as null by both overloads, not by an exception.
            Assert.Null(IMDbSearchParser.GetBestTitle("nothing+like+this"));
            Assert.Null(IMDbSearchParser.GetBestTitleWithYear("nothing+like+this", out isTVSeries));
        }

        [Fact]
        public void ImdbLinksComeFromTheResultListOrTheTitlePage()
        {
            string title, year;
            // The batman and heat links are found in different ways: one from the result list, the
            // other from the title page that a single match leads to.
            Assert.Equal("http://www.imdb.com/title/tt0096895/", IMDbSearchParser.GetIMDbLinkOfBestTitle("batman"));
            Assert.Equal("http://www.imdb.com/title/tt0113277/", IMDbSearchParser.GetIMDbLinkOfBestTitle("heat"));
            Assert.Equal("http://www.imdb.com/title/tt0096895/", IMDbSearchParser.GetIMDbLinkOfFirstResult("batman", out title, out year));
            Assert.Equal("Batman", title);
            Assert.Equal("1989", year);
            Assert.Equal("http://www.imdb.com/title/tt0078748/", IMDbSearchParser.GetIMDbLinkOfFirstResult("alien", out title, out year));
        }

        [Fact]
        public void ImdbTitleListsKeepTheExactMatchesAfterAMarker()
        {
            List<Pair<string, string>> list = IMDbSearchParser.FetchIMDbTitleURLsList("batman");
            // The marker is a pseudo-entry inside the list. The entry after it repeats an earlier
            // title.
            Assert.Equal(new[] { "Batman 1989", "Batman Begins 2005", "!exc: Exact Matches", "Batman 1989" }, list.ConvertAll(p => p.Item1));
            // The list is passed by reference and edited in place, leaving the three real entries.
            IMDbSearchParser.RemoveExactMatchesMarker(ref list);
            Assert.Equal(3, list.Count);

            List<int> years;
            list = IMDbSearchParser.FetchIMDbTitleURLsList("batman", out years);
            // Years are collected only for real entries, so three values match the three titles
            // and the marker gets none.
            Assert.Equal(new[] { 1989, 2005, 1989 }, years);
            Assert.Equal("http://www.imdb.com/title/tt0372784/", list[1].Item2);
            list = IMDbSearchParser.FetchIMDbTitleURLsList("heat", out years);
            // The title text keeps its trailing space, and the single result gives a single year.
            Assert.Equal("Heat ", list[0].Item1);
            Assert.Equal(new[] { 1995 }, years);
        }

        [Fact]
        public void ImdbParserReadsTheTitlePage()
        {
            // The details are parsed from the title page that the best search link points to.
            IMDbParser.IMDbDetails details = new IMDbParser(IMDbSearchParser.GetIMDbLinkOfBestTitle("alien")).GetDetails();
            Assert.Equal("Alien", details.Title);
            Assert.Equal("1979", details.Year);
            Assert.Equal("Horror | Sci-Fi", details.Genre);
            Assert.Equal("8.5", details.Rating);
            Assert.Equal("512,345", details.Votes);
        }

        [Fact]
        public void RottenRatingOfAKnownAndAnUnknownTitle()
        {
            Assert.Equal("97%", new RottenRatingSiteParser("Alien").GetRating());
            Assert.Equal("85%", new RottenRatingSiteParser("Batman Begins").GetRating());
            // A title that cannot be found yields a message string, not null.
            Assert.Equal("Search for title Nothing Like This failed.", new RottenRatingSiteParser("Nothing Like This").GetRating());
        }

        [Fact]
        public void UpdateCheckGivesTheLinkOnlyForANewerRelease()
        {
            // A version older than the page's 1.2 gets the download link. Equal or newer versions
            // get null.
            Assert.EndsWith("/MireNex_1.2_setup.msi/download", UpdateChecker.CheckForUpdate(1.0f));
            Assert.Null(UpdateChecker.CheckForUpdate(1.2f));
            Assert.Null(UpdateChecker.CheckForUpdate(2.0f));
            // The page's "1.2" is read the same under a culture with a decimal comma.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE the dot is a group separator. If the page's "1.2" were parsed with
                // this culture it would read as 12, and 1.5 would then get a link.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Null(UpdateChecker.CheckForUpdate(1.5f));
            }
            finally
            {
                // The culture is per thread and would affect later tests on this thread, so it is
                // always restored.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ServersAreOnlineOnlyWhereTheyAnswer()
        {
            Assert.True(new ServerStatusChecker("http://www.imdb.com/").IsServerOnline());
            Assert.True(SubtitleParserModel.IsServerOnline("http://www.rottentomatoes.com/"));
            Assert.True(MireNexManager.SubScene.SubSceneParser.IsServerOnline());
            Assert.True(RottenRatingSiteParser.IsServerOnline());
            // An unresolvable host is reported as offline rather than throwing.
            Assert.False(new ServerStatusChecker("http://no.such.host.example/").IsServerOnline());
            // The overload with no argument reports false here.
            Assert.False(SubtitleParserModel.IsServerOnline());

            // Each check gives its connection back: with one connection for the host, all of them answer.
            var point = System.Net.ServicePointManager.FindServicePoint(new System.Uri("http://www.imdb.com/"), System.Net.WebRequest.DefaultWebProxy);
            int limit = point.ConnectionLimit;
            // With only one connection allowed, any check that kept its response open would hold
            // that connection, and the next check to the same host would have to wait and fail.
            point.ConnectionLimit = 1;
            try
            {
                Assert.True(new ServerStatusChecker("http://www.imdb.com/").IsServerOnline());
                Assert.True(new ServerStatusChecker("http://www.imdb.com/").IsServerOnline());
                Assert.True(SubtitleParserModel.IsServerOnline("http://www.imdb.com/"));
                Assert.True(SubtitleParserModel.IsServerOnline("http://www.imdb.com/"));
            }
            finally
            {
                // ServicePoints are shared across the process, so the original limit is always put
                // back.
                point.ConnectionLimit = limit;
            }
        }
    }
}
