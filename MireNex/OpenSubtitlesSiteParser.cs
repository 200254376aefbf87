/*
 * Searches the OpenSubtitles.org site for a movie's subtitles by fetching pages with GetHTML and
 * reading the htmlText and htmlTextToLower fields that each fetch replaces. GetList() resolves a
 * title from imdbDetails or an IMDb lookup, opens the site search page and branches on what it
 * finds. A result list is either followed to its single candidate or left in possibleTitles as an
 * ambiguous search, and a single subtitle page yields one entry directly. A movie page gives
 * per-row ratings and votes, and then its RSS link, narrowed to searchLang when one is set, is
 * loaded and parsed by OpenSubtitlesRSSReader. GetList(url) starts directly at the movie page
 * step, and every path records its outcome in searchResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MireNex.MovieStructure;
using static MireNex.IMDbParser;

namespace MireNex
{
    [Serializable]
    public class OpenSubtitlesSiteParser : SubtitleParserModel
    {
        [NonSerialized]
        private const string OpenSubtitlesLink = "http://www.opensubtitles.org";
        /// <summary>
        /// Set to true only by GetList() when the IMDb lookup or the site search finds nothing.
        /// Successful reports its inverse.
        /// </summary>
        [NonSerialized]
        private bool noResults;

        /// <summary>
        /// Read-only pairing of a subtitle provider name with its download url, both fixed at
        /// construction.
        /// </summary>
        public class MovieSubtitleEntry
        {
            string subtitleProvider;
            string downloadURL;

            public string SubtitleProvider
            {
                get
                {
                    return subtitleProvider;
                }
            }

            public string DownloadURL
            {
                get
                {
                    return downloadURL;
                }
            }


            public MovieSubtitleEntry(string provider, string url)
            {
                subtitleProvider = provider;
                downloadURL = url;
            }
        }


        //Sub Filter vars
        private string searchLang;

        //Ratings Vars
        private bool forceExactTitleSearch;
        /// <summary>
        /// Holds one rating per row of the movie page, index-aligned with subVotes. Both lists are
        /// replaced on each GetList run, and the single-subtitle page path leaves one entry in
        /// each.
        /// </summary>
        private List<string> subRating;
        private List<string> subVotes;

        [NonSerialized]
        private CharacterMapping cm;

        /// <summary>
        /// When set, GetList() uses these details as the title and skips the IMDb search.
        /// </summary>
        [NonSerialized]
        private IMDbDetails imdbDetails;
        public IMDbDetails IMDBDetails { set { imdbDetails = value; } }

        public bool Successful
        {
            get
            {
                return !noResults;
            }
        }


        public List<string> SubtitleRatings
        {
            get
            {
                return subRating;
            }
        }

        public List<string> SubtitleVotes
        {
            get
            {
                return subVotes;
            }
        }



        public OpenSubtitlesSiteParser(string movieTitle, string language, List<string> providers, bool forceExactTitleSearch)
            : base(movieTitle, language, providers)
        {
            InitOpenSubtitlesParser(forceExactTitleSearch);
        }

        public OpenSubtitlesSiteParser(SubtitleParserModelCriteria criteria, bool forceExactTitleSearch)
            : base(criteria)
        {
            InitOpenSubtitlesParser(forceExactTitleSearch);
        }

        /// <summary>
        /// searchLang is the first three characters of language, lower-cased, so "English" gives
        /// "eng". An empty language leaves it empty, which means all languages.
        /// </summary>
        private void InitOpenSubtitlesParser(bool forceExactTitleSearch)
        {
            noResults = false;
            this.forceExactTitleSearch = forceExactTitleSearch;
            this.searchLang = "";

            if (!language.Equals(""))
                this.searchLang = language.Substring(0, 3).ToLower();

            subRating = new List<string>();
            subVotes = new List<string>();
            cm = new CharacterMapping();
        }

        [OnDeserialized]
        private void RebuildCharacterMapping(StreamingContext context)
        {
            // The character mapping is not saved with a search, so it is made again.
            cm = new CharacterMapping();
        }

        /// <summary>
        /// Finds entity in the page text case-sensitively, then returns the quoted value of the
        /// first href=" after it. Adding 6 skips href=" itself. Returns null when entity is not on
        /// the page.
        /// </summary>
        private string ExtractRSSLinkFromMeta(string entity)
        {
            int pointer = htmlText.IndexOf(entity);

            if (pointer < 0)
                return null;

            pointer = htmlTextToLower.IndexOf("href=\"", pointer);
            pointer += 6;

            int end = htmlText.IndexOf("\"", pointer);

            return htmlText.Substring(pointer, end - pointer);
        }

        public static bool IsServerOnline()
        {
            return IsServerOnline(OpenSubtitlesLink);
        }


        /// <summary>
        /// Retries only on WebException, with no pause between attempts: the first call plus ten
        /// retries makes 11 attempts before it gives up and returns false. Any other exception
        /// propagates to the caller.
        /// </summary>
        public bool TryGetHTML(string url)
        {
            int retry = 0;

            while (true)
            {
                try
                {
                    GetHTML(url);
                    return true;
                }
                catch (System.Net.WebException)
                {
                    if (++retry > 10)
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets a list of nodes from a specific OpenSubtitles movie host URL.
        /// </summary>
        /// <param name="subtitleSourceMovieUrl">OpenSubtitles movie host source.</param>
        /// <returns>A list of MovieNodeEntry objects of the collected nodes.</returns>
        public override List<MovieNodeEntry> GetList(string subtitleSourceMovieUrl)
        {
            // An empty url means there is no movie page to read.
            if (subtitleSourceMovieUrl == "")
            {
                searchResult = SearchResultState.NoResults;
                return null;
            }
            else
            {
                // Success is assumed first and overwritten on each failure path.
                searchResult = SearchResultState.Successfull;

                if (!TryGetHTML(OpenSubtitlesLink + subtitleSourceMovieUrl))
                {
                    searchResult = SearchResultState.ConnectionFailed;
                    return null;
                }

                //we get the subtitle ratings first before grabbing the rest
                subRating = new List<string>();
                subVotes = new List<string>();

                // Each rating row begins at class="p a a_1". end2, the first "<!--//<!" after the
                // first row, bounds the table; when that marker is missing end2 is -1 and no row
                // is read.
                int pointer = htmlTextToLower.IndexOf("class=\"p a a_1\"");
                int dwnStop;

                if (pointer > -1)
                {
                    int end2 = htmlTextToLower.IndexOf("<!--//<!", pointer);

                    while (pointer > -1 && pointer < end2)
                    {
                        // After skipping past "</a><br /><" (11 characters), the next two center"
                        // cells hold the rating and the vote count. Adding 8 skips the 7
                        // characters of center" and one more, and each value ends at the next '<'.
                        // Values come from the lower-cased text.
                        pointer = htmlTextToLower.IndexOf("</a><br /><", pointer) + 11; // skip subtitle count
                        pointer = htmlTextToLower.IndexOf("center\"", pointer) + 8;
                        dwnStop = htmlTextToLower.IndexOf('<', pointer);
                        subRating.Add(htmlTextToLower.Substring(pointer, dwnStop - pointer));
                        pointer = htmlTextToLower.IndexOf("center\"", pointer) + 8;
                        dwnStop = htmlTextToLower.IndexOf('<', pointer);
                        subVotes.Add(htmlTextToLower.Substring(pointer, dwnStop - pointer));
                        pointer = htmlTextToLower.IndexOf("class=\"p a a_1\"", pointer);
                    }
                }

                // With a language, every "-all" in the feed link becomes, for example, "-eng", so
                // the feed lists only that language.
                if (!searchLang.Equals(""))
                {
                    string rss = ExtractRSSLinkFromMeta("application/rss+xml");
                    if (rss != null)
                    {
                        if (!TryGetHTML(rss.Replace("-all", "-" + searchLang)))
                        {
                            searchResult = SearchResultState.ConnectionFailed;
                            return null;
                        }
                    }
                }
                else
                {
                    // Without a language, the feed link is fetched as found.
                    string rss = ExtractRSSLinkFromMeta("application/rss+xml");
                    if (rss != null)
                    {
                        if (!TryGetHTML(ExtractRSSLinkFromMeta("application/rss+xml")))
                        {
                            searchResult = SearchResultState.ConnectionFailed;
                            return null;
                        }
                    }
                }

                // The reader parses whatever page was fetched last. If the page had no RSS link,
                // that is the movie page itself.
                OpenSubtitlesRSSReader r = new OpenSubtitlesRSSReader(htmlText);

                // Provider filtering applies only when a non-empty list was given.
                if ((providers != null) && (providers.Count > 0))
                    return r.ReadAllNodes(providers);

                return r.ReadAllNodes();
            }
        }


        public override List<MovieNodeEntry> GetList()
        {
            // With exact search the year is joined with '+', so details "Heat" and 1995 give
            // "Heat+1995" in the query.
            string movieName = CharacterMapping.ReplaceSymbolsToHTMLCode(movieTitle);
            string url = null;

            string imdbTitle;
            if (forceExactTitleSearch)
            {
                if (imdbDetails != null)
                    imdbTitle = imdbDetails.Title + "+" + imdbDetails.Year;
                else if ((imdbTitle = IMDbSearchParser.GetBestTitleWithYear(movieName)) == null)
                {
                    noResults = true;
                    searchResult = SearchResultState.NoResults;
                    return null;
                }
            }
            else
            {
                if (imdbDetails != null)
                    imdbTitle = imdbDetails.Title;
                else if ((imdbTitle = IMDbSearchParser.GetBestTitle(movieName)) == null)
                {
                    noResults = true;
                    searchResult = SearchResultState.NoResults;
                    return null;
                }
            }


            // remove unwanted '#38;' from the title
            imdbTitle = imdbTitle.Replace("#38;", "").Replace("&#x26;", "").Replace("'", "");

            // With no language the search covers all languages. Otherwise the first three
            // characters of language go into the url as written, without lower-casing. Spaces in
            // the title become '+'. url is kept because the single-subtitle path stores it in its
            // entry.
            if (language == "")
            {
                if (!TryGetHTML(url = "http://www.opensubtitles.org/en/search2/sublanguageid-all/moviename-" + imdbTitle.Replace(' ', '+')))
                {
                    searchResult = SearchResultState.ConnectionFailed;
                    return null;
                }
            }
            else
            {
                if (!TryGetHTML(url = "http://www.opensubtitles.org/en/search2/sublanguageid-" + language.Substring(0, 3) + "/moviename-" + imdbTitle.Replace(' ', '+')))
                {
                    searchResult = SearchResultState.ConnectionFailed;
                    return null;
                }
            }

            // No result checking goes here
            if (htmlTextToLower.Contains("no results"))
            {
                // The phrase is matched anywhere in the lower-cased page.
                noResults = true;
                searchResult = SearchResultState.NoResults;
                return null;
            }

            int dwnStart, dwnStop;
            string title;

            // Adding 7 skips "<title>". If there is no title tag, the bounds go wrong and the
            // catch below returns null with searchResult Failed.
            int endTitle, startTitle = htmlText.IndexOf("<title>", StringComparison.CurrentCultureIgnoreCase) + 7;
            // Case-insensitive search for the end of the title, starting after its opening tag.
            endTitle = htmlText.IndexOf("</title>", startTitle, StringComparison.CurrentCultureIgnoreCase);

            int searchEngine;
            try
            {
                searchEngine = htmlText.IndexOf("(results)", startTitle, endTitle - startTitle); // first-time search returns multiple entries
            }
            catch
            {
                searchResult = SearchResultState.Failed;
                return null;
            }

            // The title contains "(results)", so the page is a list of candidate movies.
            if (searchEngine > -1)
            {
                string table = "table id=\"search results";

                // Moves past the search results table marker and then past the following ="bnone"
                // marker before the candidate rows are read.
                dwnStart = htmlText.IndexOf(table) + table.Length;
                dwnStop = htmlText.IndexOf('"', dwnStart);

                // parse search table to determine possible titles
                table = "=\"bnone\"";
                dwnStart = htmlText.IndexOf(table, dwnStop) + table.Length;

                table = "title=\"subtitles";
                // "title=\"subtitles" is 16 characters long, so a failed IndexOf gives -1 + 16 =
                // 15, and the > 15 test ends the loop.
                while ((dwnStart = htmlTextToLower.IndexOf(table, dwnStart) + table.Length) > 15)
                {
                    StringBuilder sb = new StringBuilder();
                    // The candidate name runs up to the closing quote and is read from htmlText,
                    // so its case is kept.
                    while (htmlText[dwnStart] != '"')
                        sb.Append(htmlText[dwnStart++]);

                    // f=" is the tail of href=", so +3 lands on the candidate's relative url.
                    // dwnStop remembers that start for the redir search below.
                    dwnStart = htmlTextToLower.IndexOf("f=\"", dwnStart) + 3;
                    dwnStop = dwnStart;

                    StringBuilder url2 = new StringBuilder();
                    while (htmlText[dwnStart] != '"')
                        url2.Append(htmlText[dwnStart++]);

                    dwnStart = htmlTextToLower.IndexOf("\"/redir", dwnStop) + 11;

                    // A missing "\"/redir" gives -1 + 11 = 10, which ends the loop.
                    if (dwnStart < 11)  //nothing
                        break;


                    dwnStop = htmlText.IndexOf('"', dwnStart);
                    string publishedDate = htmlText.Substring(dwnStart, dwnStop - dwnStart);
                    dwnStart = dwnStop + 1;
                    // Each candidate is stored as (mapped name, relative url) in possibleTitles.
                    possibleTitles.Add(new Pair<string, string>(cm.ParseForCharCodesAndReplace(sb.ToString()), url2.ToString()));
                }

                // With exactly one candidate its page is loaded and parsing continues at the movie
                // page step below. Any other count, including zero, returns AmbiguousSearch with
                // the candidates kept in possibleTitles.
                if (possibleTitles.Count == 1) // we got lucky, directly go to movie page
                {
                    if (!TryGetHTML(OpenSubtitlesLink + possibleTitles[0].Item2))
                    {
                        searchResult = SearchResultState.ConnectionFailed;
                        return null;
                    }
                }
                else
                {
                    searchResult = SearchResultState.AmbiguousSearch;
                    return null;
                }
            }
            else
            {
                // A title beginning "Subtitles " marks a page for a single subtitle, which is
                // turned into one entry here without reading any feed.
                if ((title = htmlText.Substring(startTitle, endTitle - startTitle)).StartsWith("Subtitles "))
                {
                    title = title.Replace("Subtitles ", "");
                    dwnStart = title.IndexOf(" - ");
                    string foundMovieName = title.Substring(0, dwnStart);
                    dwnStart += 13;
                    // Both values are cut relative to "CD". In "... English 1CD", the character
                    // before 'C' is the disc count '1', and the language ends two characters
                    // before 'C', which leaves out the space and the digit.
                    string subLanguage = title.Substring(dwnStart, title.IndexOf("CD") - 2 - dwnStart); //we also use this for available cds
                    string cdsAvailable = title.Substring(title.IndexOf("CD") - 1, 1);

                    dwnStart = htmlText.IndexOf("Download (zip)");
                    // The download link is the last href=" before the "Download (zip)" text.
                    dwnStart = htmlTextToLower.LastIndexOf("href=\"", dwnStart) + 6;
                    dwnStop = htmlTextToLower.IndexOf('"', dwnStart);
                    string movieReleaseDlUrl = htmlText.Substring(dwnStart, dwnStop - dwnStart);

                    dwnStart = htmlTextToLower.IndexOf("title=\"subtitle filename", dwnStart) + 28;
                    dwnStop = htmlTextToLower.IndexOf('(', dwnStart);
                    // The release name runs up to the next '(', with ".srt", newlines and tabs
                    // removed.
                    string movieReleaseTitle = htmlText.Substring(dwnStart, dwnStop - dwnStart).Replace(".srt", "").Replace("\n", "").Replace("\t", "");

                    // The uploader name is the text after ": " that follows the uploader image, up
                    // to the next '<'.
                    dwnStart = htmlText.IndexOf("alt=\"Uploader", dwnStop);
                    dwnStart = htmlText.IndexOf(": ", dwnStart) + 2;
                    dwnStop = htmlText.IndexOf('<', dwnStart);
                    string uploader = htmlText.Substring(dwnStart, dwnStop - dwnStart);

                    dwnStart = htmlText.IndexOf("alt=\"Vote for subtitles\" />", dwnStop);
                    dwnStart = htmlTextToLower.IndexOf(">", dwnStart) + 1;
                    // The rating is the text after the '>' that closes the vote element, up to the
                    // first space.
                    string rating = htmlTextToLower.Substring(dwnStart, htmlTextToLower.IndexOf(' ', dwnStart) - dwnStart); //we can safely assume that rating is below 10

                    this.subRating = new List<string>();
                    subRating.Add(rating);

                    dwnStart = htmlTextToLower.IndexOf('(', dwnStart) + 1;
                    // The vote count is taken from after '(' up to the first 'v', so "(12 votes)"
                    // gives "12 " with its trailing space.
                    string voteCount = htmlTextToLower.Substring(dwnStart, htmlTextToLower.IndexOf('v', dwnStart) - dwnStart);
                    this.subVotes = new List<string>();
                    subVotes.Add(voteCount);

                    // dwnStart is reused to hold the disc count, set to -1 when the character is
                    // not a number.
                    if (!Int32.TryParse(cdsAvailable, out dwnStart))
                        dwnStart = -1;

                    List<MovieNodeEntry> list = new List<MovieNodeEntry>();
                    // The entry uses the search url as its link, an empty description, and the
                    // site root joined to the relative download link.
                    list.Add(new MovieNodeEntry(foundMovieName, url, "", movieReleaseTitle, OpenSubtitlesLink + movieReleaseDlUrl, uploader, subLanguage, dwnStart, "OpenSubtitles.org"));

                    searchResult = SearchResultState.Successfull;
                    return list;
                }
            }

            // Reached for a movie page, whether it came from the search directly or through a
            // single candidate. The steps from here repeat those in GetList(url): read the rating
            // rows, follow the RSS link and parse the feed.
            searchResult = SearchResultState.Successfull;
            subRating = new List<string>();
            subVotes = new List<string>();

            int pointer = htmlTextToLower.IndexOf("class=\"p a a_1\"");

            if (pointer > -1)
            {
                int end2 = htmlTextToLower.IndexOf("<!--//<!", pointer);

                // end2 bounds the rows as in GetList(url). A missing end marker gives -1, and then
                // no row is read.
                while (pointer > -1 && pointer < end2)
                {
                    pointer = htmlTextToLower.IndexOf("</a><br /><", pointer) + 11; // skip subtitle count
                    pointer = htmlTextToLower.IndexOf("center\"", pointer) + 8;
                    dwnStop = htmlTextToLower.IndexOf('<', pointer);
                    subRating.Add(htmlTextToLower.Substring(pointer, dwnStop - pointer));
                    pointer = htmlTextToLower.IndexOf("center\"", pointer) + 8;
                    dwnStop = htmlTextToLower.IndexOf('<', pointer);
                    subVotes.Add(htmlTextToLower.Substring(pointer, dwnStop - pointer));
                    pointer = htmlTextToLower.IndexOf("class=\"p a a_1\"", pointer);
                }
            }

            if (!searchLang.Equals(""))
            {
                string rss = ExtractRSSLinkFromMeta("application/rss+xml");

                if (rss != null)
                {
                    if (!TryGetHTML(rss.Replace("-all", "-" + searchLang)))
                    {
                        searchResult = SearchResultState.ConnectionFailed;
                        return null;
                    }
                }
            }
            else
            {
                string rss = ExtractRSSLinkFromMeta("application/rss+xml");
                if (rss != null)
                {
                    // Without a language the feed link is fetched unchanged.
                    if (!TryGetHTML(rss))
                    {
                        searchResult = SearchResultState.ConnectionFailed;
                        return null;
                    }
                }
            }

            OpenSubtitlesRSSReader r = new OpenSubtitlesRSSReader(htmlText);

            // Provider filtering applies only when a non-empty list was given.
            if ((providers != null) && (providers.Count > 0))
                return r.ReadAllNodes(providers);

            return r.ReadAllNodes();
        }
    }
}
