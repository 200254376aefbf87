using System;
using System.Linq;

namespace MireNex {
    /// <summary>
    /// Movie rating parser
    /// </summary>
    public class RottenRatingSiteParser {
        /// <summary>
        /// A plain HTTP base URL; the address parsed from the search page is appended to it.
        /// </summary>
        private const string rottenURL = "http://www.rottentomatoes.com";
        private string htmlText;
        private string movieTitle;
        private int tries;
        private string rottenRating;

        /// <summary>
        /// Initializes a new instance of the <see cref="RottenRatingSiteParser"/> class.<br/>
        /// Searches for specified movie.<br/>
        /// <para><b>WARNING!</b>If the search fails for the first time it tries again immediately.<br/>
        /// There is no guarantee that the first search will not return a completelly different<br/>
        /// result set than the one expected!<br/></para>
        /// This behaviour differs from IMDB and Mirenex providers, they do not search<br/>
        /// when the object is instanced.
        /// </summary>
        /// <param name="movieTitle"></param>
        public RottenRatingSiteParser(string movieTitle) {
            // The stored title is URL-encoded; error messages turn '+' back into spaces, but %27
            // and %26 stay as they are.
            this.movieTitle = CharacterMapping.ReplaceSymbolsToHTMLCode(movieTitle);
            // A network error here is thrown out of the constructor.
            SearchForMovie();
        }
        
        /// <summary>
        /// First search and then look for the rating.
        /// </summary>
        /// <returns>if movie is found returns percentage, else an error message</returns>
        public string GetRating() {
            // Each call searches again and may download the page twice, so cache the result if
            // it's needed again.
            LoadMoviePage();
            return rottenRating;
        }

        /// <summary>
        /// Search.
        /// </summary>
        private void SearchForMovie() {
            htmlText = HTMLUtilities.HTMLTextDownloader.GetHTMLText(rottenURL +
                "/search/full_search.php?search=" + movieTitle);
        }

        /// <summary>
        /// Loads the movie's page.
        /// </summary>
        private void LoadMoviePage() {
            // tries is shared: a failed search and a non-numeric rating both increase it, so there
            // are never more than two passes.
            tries = 0;
            int position;
            do {
                position = htmlText.IndexOf("search_results_main");
                if (position < 0) {
                    SearchForMovie();
                    tries++;
                }

                // Only the first miss triggers a retry; a second miss falls through to the failure
                // branch.
                if (position < 0 && tries < 2)
                    continue;
                if (position > -1) {
                    position = htmlText.IndexOf("class=\"firstCol title", position);
                    if (position > -1) {
                        // Skips 'a href="', 8 characters, to reach the address.
                        position = htmlText.IndexOf("a href", position) + 8;
                        int endPosition = htmlText.IndexOf('"', position);
                        string address = htmlText.Substring(position, endPosition - position);
                        htmlText = HTMLUtilities.HTMLTextDownloader.GetHTMLText(rottenURL + address);

                        position = htmlText.IndexOf("all-critics-meter");
                        if (position < 0) {
                            rottenRating = "Search for title " + movieTitle.Replace('+', ' ') + " failed.";
                            return;
                        }
                        position = htmlText.IndexOf('>', position) + 1;
                        endPosition = htmlText.IndexOf('<', position);

                        // The text between '>' and the next '<'; a value like "87" is turned into
                        // "87%" below.
                        rottenRating = htmlText.Substring(position, endPosition - position);
                    } else {
                        rottenRating = "Search for title " + movieTitle.Replace('+', ' ') + " failed.";
                        return;
                    }
                } else {
                    rottenRating = "Search for title " + movieTitle.Replace('+', ' ') + " failed.";
                    return;
                }
                // A non-numeric rating re-reads htmlText, which is now the movie page, so the next
                // pass usually fails at the search marker.
                tries++;
            } while (!int.TryParse(rottenRating, out position) && tries < 2);

            // Only an integer rating gets the "%"; anything else is replaced by the message with
            // the title in quotes.
            if (!int.TryParse(rottenRating, out position)) {
                rottenRating = "Search for title '" + movieTitle.Replace('+', ' ') + "' failed.";
            } else {
                rottenRating += "%";
            }
        }

        /// <summary>
        /// Checks if server is online.
        /// </summary>
        public static bool IsServerOnline() {
            return SubtitleParserModel.IsServerOnline(rottenURL);
        }
    }
}
