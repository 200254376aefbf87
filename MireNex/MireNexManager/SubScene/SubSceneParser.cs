/*
 * Scrapes subscene.com for the subtitles of one film, using the search term, language and provider
 * list passed to the SubtitleParserModel base. GetList loads either a search page or a given film
 * page through GetHTML, and then reads htmlText and htmlTextToLower. A film-search block on the
 * page means zero or several films matched: their names and links go into possibleTitles and
 * searchResult records the outcome. Otherwise AcquireSubtitleList turns the subtitle table into
 * MovieNodeEntry items filtered by language and provider. GetDownloadLink and IsServerOnline are
 * static helpers for the download step and an availability check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using HTMLUtilities;
using MireNex;
using MireNex.MovieStructure;

namespace MireNexManager.SubScene
{
    public class SubSceneParser : SubtitleParserModel
    {
        #region Constructors

        public SubSceneParser(string searchMovie, string language, List<string> providers) : base(searchMovie, language, providers) { }

        #endregion

        #region Methods

        public override List<MovieNodeEntry> GetList()
        {
            try
            {
                GetHTML("http://subscene.com/filmsearch.aspx?q=" + searchMovie);
            }
            catch (WebException)
            {
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            // Shortcut to see if the search returned more than one result, like Lord of the Rings.
            // If one result is returned, the subtitle listings will be shown, like in Lord of the Rings: The Return of the King.
            string keyString = "div id=\"filmsearch\"";
            // A miss gives -1 + keyString.Length, which is below the length, so the test below
            // tells a film-search page from a film page.
            int p1 = htmlTextToLower.IndexOf(keyString) + keyString.Length, p2;

            if (p1 >= keyString.Length)
            {
                int end = htmlTextToLower.IndexOf("</div>", p1);
                // keyString becomes "a href" inside the condition. Adding its length plus 2 skips
                // the = and the opening quote, and links are read only up to the block's first
                // "</div>".
                while (((p1 = htmlTextToLower.IndexOf(keyString = "a href", p1)) > -1) && (p1 < end))
                {
                    p1 += keyString.Length + 2;
                    p2 = htmlTextToLower.IndexOf('"', p1);
                    string url = "http://subscene.com" + htmlText.Substring(p1, p2 - p1);
                    p1 = htmlTextToLower.IndexOf('>', p2) + 1;
                    p2 = htmlTextToLower.IndexOf('<', p1);
                    string movieName = htmlText.Substring(p1, p2 - p1).Replace("\n", "").Replace("\t", "").Replace("\r", "").TrimEnd(' ');
                    possibleTitles.Add(new Pair<string, string>(RemoveCarriageReturnsAndTabs(movieName), url));
                }

                // If no titles where found, assume no results were returned, otherwise as an ambiguous search.
                if (possibleTitles.Count == 0)
                {
                    searchResult = SearchResultState.NoResults;
                }

                else
                {
                    searchResult = SearchResultState.AmbiguousSearch;
                }

                // Both the ambiguous and the no-result cases return null; callers tell them apart
                // through searchResult and possibleTitles.
                return null;
            }

            return AcquireSubtitleList();
        }

        public override List<MovieNodeEntry> GetList(string subtitleSourceMovieURL)
        {
            try
            {
                GetHTML(subtitleSourceMovieURL);
            }

            catch(WebException)
            {
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            return AcquireSubtitleList();
        }

        private List<MovieNodeEntry> AcquireSubtitleList()
        {
            int p1 = 0, p2 = 0;
            string keyString;

            // The film title is the text of <title> up to " - Sub". A title without that suffix is
            // reported as ConnectionFailed. With no <title> at all, the title stays "n/a" and the
            // table search starts from 0.
            int titleStart = htmlText.IndexOf("<title>");
            string title = "n/a";

            if(titleStart > -1)
            {
                titleStart += 7;
                p1 = htmlText.IndexOf(" - Sub", titleStart);

                if(p1 == -1)
                {
                    searchResult = SearchResultState.ConnectionFailed;
                    return null;
                }

                title = htmlText.Substring(titleStart, p1 - titleStart).Replace("\r", "").Replace("\n", "").Replace("\t", "");
            }

            List<MovieNodeEntry> items = new List<MovieNodeEntry>();
            keyString = "<table class=\"filmSubtitleList\">";
            p1 = htmlText.IndexOf(keyString, p1) + keyString.Length;

            int end = htmlTextToLower.IndexOf("</table>", p1);
            while (((p1 = htmlTextToLower.IndexOf(keyString = "class=\"a1\"", p1)) > -1) && (p1 < end))
            {
                p1 += keyString.Length;
                p1 = htmlTextToLower.IndexOf(keyString = "href=", p1) + keyString.Length + 1;

                p2 = htmlTextToLower.IndexOf('"', p1);
                string fullUrl = "http://subscene.com" + htmlText.Substring(p1, p2 - p1);
                // The subtitle id is the text between "subtitle-" and the next '.', and it is put
                // into the zip download URL.
                p1 = htmlTextToLower.IndexOf(keyString = "subtitle-", p1) + keyString.Length;
                p2 = htmlTextToLower.IndexOf('.', p1);
                string subtitleId = htmlText.Substring(p1, p2 - p1);
                string directDownloadLink = "http://subscene.com/downloadissue.aspx?subtitleId=" + subtitleId + "&contentType=zip";

                p1 = htmlTextToLower.IndexOf(keyString = "<span", p2) + keyString.Length;
                p1 = htmlTextToLower.IndexOf('>', p1) + 1;
                p2 = htmlTextToLower.IndexOf('<', p1);

                // Subtracting 1 more drops the last character before the '<' from the language
                // text.
                string entryLanguage = RemoveCarriageReturnsAndTabs(htmlText.Substring(p1, p2 - p1 - 1));
                string entryLanguageLower = entryLanguage.ToLower();

                // The match is a substring test in either direction, so a wanted language of
                // "english" accepts an entry reading "English".
                if (entryLanguageLower.Contains(this.language) || this.language.Contains(entryLanguageLower))
                {
                    p1 = htmlTextToLower.IndexOf(keyString = "<span", p2) + keyString.Length;
                    p1 = htmlTextToLower.IndexOf('>', p1) + 1;
                    p2 = htmlTextToLower.IndexOf('<', p1);
                    string directProvider = htmlText.Substring(p1, p2 - p1);
                    
                    // The provider filter applies only when a non-empty list was given. One
                    // substring match keeps the entry, and with no match continue skips it.
                    if (this.providers != null && this.providers.Count > 0)
                    {
                        string directProviderLower = directProvider.ToLower();
                        bool foundProvider = false;

                        foreach (string providerString in this.providers)
                        {
                            if (directProviderLower.Contains(providerString))
                            {
                                foundProvider = true;
                                break;
                            }
                        }

                        if (!foundProvider)
                        {
                            continue;
                        }
                    }
                    
                    p1 = htmlTextToLower.IndexOf(keyString = "<td class", p2) + keyString.Length;
                    p1 = htmlTextToLower.IndexOf('>', p1) + 1;
                    p2 = htmlTextToLower.IndexOf('<', p1);
                    int ratingValue;
                    // A rating cell that is not an integer is stored as -1.
                    int rating = Int32.TryParse(htmlText.Substring(p1, p2 - p1), out ratingValue) ? ratingValue : -1;

                    items.Add(new MovieNodeEntry(title, fullUrl, directProvider, directProvider, directDownloadLink, "n/a",
                                                 entryLanguage, rating, "SubScene.com"));
                }
            }

            if (items.Count == 0)
            {
                searchResult = SearchResultState.NoResults;
            }
            else
            {
                searchResult = SearchResultState.Successfull;
            }

            return items;
        }

        /// <summary>
        /// Reads the first href after the "&lt;h1&gt;Alternativ" heading; adding 6 skips the word
        /// href, the = and the opening quote. A WebException gives null.
        /// </summary>
        public static string GetDownloadLink(string directDownloadURL)
        {
            try
            {
                string htmlText = HTMLTextDownloader.GetHTMLText(directDownloadURL);
                string keyString = "<h1>Alternativ";
                int p1 = htmlText.IndexOf(keyString) + keyString.Length;
                // A page without the heading, an error page for one, has no link.
                if (p1 < keyString.Length)
                    return null;
                p1 = htmlText.IndexOf("href", p1) + 6;
                int p2 = htmlText.IndexOf('"', p1);

                return "http://subscene.com" + htmlText.Substring(p1, p2 - p1);
            }

            catch (WebException)
            {
                return null;
            }
        }

        public static bool IsServerOnline()
        {
            return IsServerOnline("http://www.subscene.com");
        }

        #endregion
    }
}
