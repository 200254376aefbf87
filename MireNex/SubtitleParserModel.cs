using System;
using System.Collections.Generic;
using System.Net;
using HTMLUtilities;
using System.Linq;
using MireNex.MovieStructure;

namespace MireNex {
    /// <summary>
    /// Base class for search providers.<br/>
    /// Provides the search result data and basic functionality.<br/>
    /// Each search provider should extend this class.
    /// </summary>
    [Serializable]
    public abstract class SubtitleParserModel {

        /// <summary>
        /// Every search provider has different kind of search criteria.
        /// <br/>
        /// Idea was to initialize a provider according to what is needed
        /// </summary>
        public class SubtitleParserModelCriteria {
            /// <summary>
            /// All values are set once in the constructor; there are no setters.
            /// </summary>
            private string searchMovie;
            private string movieTitle;
            private string language;
            private List<string> providers;

            /// <summary>
            /// Movie title stored here, so that we can access it later on
            /// </summary>
            public string MovieTitle {
                get { return movieTitle; }
            }
            /// <summary>
            /// Searchable movie title, all spaces are replaced with '+'
            /// </summary>
            public string SearchMovie {
                get { return searchMovie; }
            }
            /// <summary>
            /// Language from which we want subtitles in
            /// </summary>
            public string Language {
                get { return language; }
            }
            /// <summary>
            /// Subtitles are uploaded by providers,
            /// <br/>
            /// with this field we define which providers we want parsed
            /// </summary>
            public List<string> Providers {
                get { return providers; }
            }

            /// <param name="searchMovie">movie title to search for</param>
            /// <param name="language">language in which we want subs</param>
            /// <param name="providers">providers by whom are the subs uploaded</param>
            public SubtitleParserModelCriteria(string searchMovie, string language, List<string> providers) {
                // The raw title is kept for display, while searchMovie holds the URL-ready form.
                movieTitle = searchMovie;
                this.searchMovie = CharacterMapping.
                    ReplaceSymbolsToHTMLCode(searchMovie);
                // Throws if language is null; an empty string stays empty.
                this.language = language.Trim().ToLower();
                this.providers = providers;
            }
        }

        #region constants
        /// <summary>
        /// Possible search results
        /// </summary>
        public enum SearchResultState {
            /// <summary>
            /// Search failed when search returnes more than one movie result and first one is not
            /// exact match.
            /// </summary>
            Failed,
            /// <summary>
            /// Not set by any provider.
            /// </summary>
            FeedCodeError,
            /// <summary>
            /// Search didnt returned any rusults for specified arguments
            /// </summary>
            NoResults,
            /// <summary>
            /// Failed establishing connection
            /// </summary>
            ConnectionFailed,
            /// <summary>
            /// Everything went fine.
            /// </summary>
            Successfull,
            /// <summary>
            /// The search gave a list of movies, in PossibleTitles, instead of their subtitles.
            /// </summary>
            AmbiguousSearch
        }
        #endregion

        /// <summary>
        /// When more search results are gathered this hashetable is filled.
        /// </summary>
        protected List<Pair<string, string>> possibleTitles;
        /// <summary>
        /// HTML text downloaded via base class method (GetHTML).
        /// </summary>
        [NonSerialized]
        protected string htmlText;
        /// <summary>
        /// HTML text to lower (for easier parsing).
        /// </summary>
        [NonSerialized]
        protected string htmlTextToLower;
        /// <summary>
        /// Searchable movie title, all spaces are replaced with '+'
        /// </summary>
        protected string searchMovie;
        /// <summary>
        /// Movie title stored here, so that we can access it later on
        /// </summary>
        protected string movieTitle;
        /// <summary>
        /// Language from which we want subtitles in.<br/>
        /// All lower case for easier comparison.
        /// </summary>
        protected string language;
        /// <summary>
        /// Subtitles are uploaded by providers,<br/>
        /// with this field we define which providers we want parsed.<br/>
        /// All lower case for easier comparison.
        /// </summary>
        protected List<string> providers;
        /// <summary>
        /// Sets the state of the search results after search is made.
        /// </summary>
        protected SearchResultState searchResult;
        
        /// <summary>
        /// When more search results are gathered this hashetable is filled.
        /// </summary>
        public List<Pair<string, string>> PossibleTitles {
            // Returns the live list, so callers can change it.
            get { return possibleTitles; }
        }
        /// <summary>
        /// Represents the state (success, error, failed) of the search results
        /// </summary>
        public SearchResultState SearchResult {
            get { return searchResult; }
        }

        /// <summary>
        /// Gets the list of subtitles (MovieNodeEntry).
        /// </summary>
        /// <returns>List of MovieNodeEntry objects</returns>
        public abstract List<MovieNodeEntry> GetList();
        /// <summary>
        /// Gets the list of subtitles (MovieNodeEntry) for specified url.
        /// 
        /// </summary>
        /// <param name="subtitleSourceMovieUrl">search result url from which we need to parse subtitle results</param>
        /// <returns>List of MovieNodeEntry objects</returns>
        public virtual List<MovieNodeEntry> GetList(string subtitleSourceMovieUrl) {
            // Providers that support URL-based parsing override this; the base just returns null.
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubtitleParserModel"/> class.
        /// </summary>
        /// <param name="searchMovie">Searchable movie title, all spaces are replaced with '+'</param>
        /// <param name="language">Language from which we want subtitles in</param>
        /// <param name="providers">Subtitles are uploaded by providers, with this field we define which providers we want parsed.</param>
        public SubtitleParserModel(string searchMovie, string language, List<string> providers) {
            // Same normalization as SubtitleParserModelCriteria, so both constructors end up with
            // the same field values.
            movieTitle = searchMovie;
            this.searchMovie = CharacterMapping.
                ReplaceSymbolsToHTMLCode(searchMovie);
            this.language = language.Trim().ToLower();
            this.providers = providers;
            // Runs while the base constructor executes, before any subclass constructor body.
            InitParser();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubtitleParserModel"/> class.<br/>
        /// Difference here is that an object of this class is created so that we can pass search critarions.<br/>
        /// The search is managed in the subclass provider.
        /// </summary>
        /// <param name="criteria">a SubtitleParserModelCriteria object containing all the data needed</param>
        public SubtitleParserModel(SubtitleParserModelCriteria criteria) {
            // The criteria values are already encoded and lower-cased, so they are copied as they
            // are.
            movieTitle = criteria.MovieTitle;
            searchMovie = criteria.SearchMovie;
            language = criteria.Language;
            providers = criteria.Providers;
            // Providers are lower-cased here, so a list passed in upper case still matches the
            // lower-cased text the subclasses search.
            InitParser();
        }
 
        /// <summary>
        /// Parser init.
        /// </summary>
        private void InitParser() {
            // everything lower case for easier comparison
            if (providers != null) {
                // A new list is built so the caller's list isn't changed; a null entry would throw
                // at ToLower.
                List<string> newProviders = new List<string>();
                foreach (string provider in providers) {
                    newProviders.Add(provider.ToLower());
                }
                // A null providers list stays null, which subclasses treat as no provider filter.
                providers = newProviders;
            }
            // Always a new empty list; constructing a parser clears any earlier title suggestions.
            possibleTitles = new List<Pair<string, string>>();
        }

        /// <summary>
        /// Gets the HTML for specified url
        /// </summary>
        /// <param name="uri">url</param>
        protected void GetHTML(string uri) {
            // WebException goes to the caller; subclasses catch it to set ConnectionFailed.
            htmlText = HTMLTextDownloader.GetHTMLText(uri);
            // The lower-cased copy has the same length as htmlText for the text involved, so an
            // index found in one is used to take a substring of the other.
            htmlTextToLower = htmlText.ToLower();
        }

        /// <summary>
        /// Base implementation, always reports the server as offline.
        /// </summary>
        public static bool IsServerOnline() {
            // Hidden by subclasses with new static; a call through the base type always gets
            // false.
            return false;
        }

        /// <summary>
        /// Attempts to create web request to specified url, <br/>
        /// and to get a response from it, in a given time interval (20sec).
        /// </summary>
        /// <param name="url">url to ping</param>
        /// <returns>true or false, depending on whether the server is online</returns>
        public static bool IsServerOnline(string url) {
            // Any exception, including an invalid URL, counts as offline.
            try {
                WebRequest wreq = WebRequest.Create(url);
                // 20 seconds, in milliseconds.
                wreq.Timeout = 20000;

                // The response is closed, so no check holds a connection.
                wreq.GetResponse().Close();
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Attempts to create web request to specified url, <br/>
        /// the passed request is replaced by a newly created one.
        /// </summary>
        /// <param name="url">url to ping</param>
        /// <param name="wreq">request variable, replaced by the new request</param>
        /// <returns>true or false, depending on whether the server is online</returns>
        public static bool IsServerOnline(string url, ref WebRequest wreq) {
            // wreq is passed by reference, so the caller gets the new request.
            try {
                wreq = WebRequest.Create(url);
                wreq.Timeout = 20000;

                wreq.GetResponse().Close();
                return true;
            } catch {
                return false;
            }
        }


        /// <summary>
        /// replaces \t, \r and \n within the provided string with a empty char
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected string RemoveCarriageReturnsAndTabs(string str) {
            // Order doesn't matter; each of the three is removed on its own.
            return str.Replace("\n", "").Replace("\t", "").Replace("\r", "");
        }


    } // end of class line
} // end of namespace line
