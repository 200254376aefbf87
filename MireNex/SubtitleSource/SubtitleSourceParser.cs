using System;
using System.Collections.Generic;
using System.Net;
using MireNex.MovieStructure;

namespace MireNex.SubtitleSource
{
    /// <summary>
    /// Parser for the SubtitleSource.org subtitle database.
    /// </summary>
    public class SubtitleSourceParser : SubtitleParserModel
    {
        #region Members

        private const string SubtitleSourceLink = "http://www.subtitlesource.org";
        private bool forceExactTitleSearch;

        #endregion

        #region Constructors

        public SubtitleSourceParser(SubtitleParserModelCriteria criteria, bool forceExactTitleSearch) : base(criteria)
        {
            this.forceExactTitleSearch = forceExactTitleSearch;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Searches the site for the title. One title found gives its subtitles; several are put in
        /// possibleTitles, with null returned and AmbiguousSearch set.
        /// </summary>
        public override List<MovieNodeEntry> GetList()
        {
            try
            {
                GetHTML(SubtitleSourceLink + "/search/" + searchMovie);
            }
            catch (WebException)
            {
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            // Each result is <li><a href="/title/...">Name (Year)</a></li> inside the results list.
            string keyString = "id=\"searchresults\"";
            int p1 = htmlTextToLower.IndexOf(keyString), p2;
            int end = htmlTextToLower.IndexOf("</ul>", p1 + 1);
            List<Pair<string, string>> exactTitles = new List<Pair<string, string>>();

            while (p1 > -1 && (p1 = htmlTextToLower.IndexOf(keyString = "a href=\"", p1)) > -1 && p1 < end)
            {
                p1 += keyString.Length;
                p2 = htmlTextToLower.IndexOf('"', p1);
                string url = SubtitleSourceLink + htmlText.Substring(p1, p2 - p1);
                p1 = p2 + 2;
                p2 = htmlTextToLower.IndexOf('<', p1);
                string movieName = RemoveCarriageReturnsAndTabs(htmlText.Substring(p1, p2 - p1)).Trim();
                possibleTitles.Add(new Pair<string, string>(movieName, url));

                // An exact search keeps only the titles whose name, year aside, is the one asked for.
                int yearStart = movieName.LastIndexOf(" (");
                if ((yearStart > -1 ? movieName.Substring(0, yearStart) : movieName).Equals(movieTitle, StringComparison.CurrentCultureIgnoreCase))
                    exactTitles.Add(possibleTitles[possibleTitles.Count - 1]);
            }

            if (forceExactTitleSearch && exactTitles.Count == 1)
                return GetList(exactTitles[0].Item2);

            if (possibleTitles.Count == 0)
            {
                searchResult = SearchResultState.NoResults;
                return null;
            }

            if (possibleTitles.Count > 1)
            {
                searchResult = SearchResultState.AmbiguousSearch;
                return null;
            }

            return GetList(possibleTitles[0].Item2);
        }

        /// <summary>
        /// Gets the subtitles of one title page.
        /// </summary>
        public override List<MovieNodeEntry> GetList(string subtitleSourceMovieUrl)
        {
            try
            {
                GetHTML(subtitleSourceMovieUrl);
            }
            catch (WebException)
            {
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            // The page title is "Name (Year) - SubtitleSource.org".
            int p1 = htmlTextToLower.IndexOf("<title>") + 7;
            int p2 = htmlTextToLower.IndexOf(" - subtitlesource", p1);
            string title = p2 > -1 ? htmlText.Substring(p1, p2 - p1) : "n/a";

            List<MovieNodeEntry> items = new List<MovieNodeEntry>();
            int end = htmlTextToLower.IndexOf("</table>", p1);
            p1 = htmlTextToLower.IndexOf("class=\"subtitlelist\"", p1);

            // One row a subtitle: release, language, uploader, CDs and the download link.
            while (p1 > -1 && (p1 = htmlTextToLower.IndexOf("<tr class=\"sub\"", p1)) > -1 && p1 < end)
            {
                string release = ReadCell("release", ref p1);
                string subLanguage = ReadCell("language", ref p1);
                string uploader = ReadCell("uploader", ref p1);
                int cds;
                if (!Int32.TryParse(ReadCell("cds", ref p1), out cds))
                    cds = -1;
                p1 = htmlTextToLower.IndexOf("href=\"", p1) + 6;
                p2 = htmlTextToLower.IndexOf('"', p1);
                string downloadLink = SubtitleSourceLink + htmlText.Substring(p1, p2 - p1);

                // The language matches when either text contains the other, as on SubScene.
                string languageLower = subLanguage.ToLower();
                if (!languageLower.Contains(language) && !language.Contains(languageLower))
                    continue;

                // A null or empty provider list lets every release through.
                if (providers != null && providers.Count > 0)
                {
                    bool found = false;
                    foreach (string provider in providers)
                        if (release.ToLower().Contains(provider))
                        {
                            found = true;
                            break;
                        }
                    if (!found)
                        continue;
                }

                items.Add(new MovieNodeEntry(title, subtitleSourceMovieUrl, uploader, release, downloadLink, "n/a",
                                             subLanguage, cds, "SubtitleSource.org"));
            }

            searchResult = items.Count == 0 ? SearchResultState.NoResults : SearchResultState.Successfull;
            return items;
        }

        /// <summary>
        /// Reads the text of the next cell of the given class and moves p1 past it.
        /// </summary>
        private string ReadCell(string cellClass, ref int p1)
        {
            p1 = htmlTextToLower.IndexOf("class=\"" + cellClass + "\"", p1);
            p1 = htmlTextToLower.IndexOf('>', p1) + 1;
            int p2 = htmlTextToLower.IndexOf('<', p1);
            string text = RemoveCarriageReturnsAndTabs(htmlText.Substring(p1, p2 - p1)).Trim();
            p1 = p2;
            return text;
        }

        public new static bool IsServerOnline()
        {
            return IsServerOnline(SubtitleSourceLink);
        }

        #endregion
    }
}
