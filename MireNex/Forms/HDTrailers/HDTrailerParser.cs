/*
 * Downloads one trailer page and pulls from its bottom table a list of entries, each a header text
 * plus the links whose label is a known resolution. FetchMovieTrailersList does the download and
 * records success or failure in a field that SearchResult exposes. It then walks the HTML with a
 * single moving index rather than a parser, so it depends on the exact attribute text and order of
 * the page's cells. The downloaded text is kept in fields and replaced on each call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MireNex.MovieStructure;
using HTMLUtilities;

namespace MireNex.Forms.HDTrailers
{
    public class HDTrailerParser
    {
        #region Members
        private String movieSrc;
        private String htmlText;
        private String htmlTextLower;

        /// <summary>
        /// Holds Failed until the first fetch, since Failed is the enum's zero value.
        /// </summary>
        private SearchResultState searchResult;
        #endregion

        public SearchResultState SearchResult
        {
            get { return searchResult; }
        }

        #region Inner Types
        public enum SearchResultState { Failed, Successfull };

        /// <summary>
        /// Marked Serializable so it can be saved inside MovieSearchSerializeableObject with
        /// BinaryFormatter; each pair is a link followed by its resolution label, such as 720p.
        /// </summary>
        [Serializable]
        public struct TrailerMovieSource
        {
            #region Fields
            private String movieSourceInfoTitle;
            #endregion

            #region Properties
            public String MovieSourceInfoTitle
            {
                get { return movieSourceInfoTitle; }
            }

            public List<Pair<String, String>> Sources
            {
                get { return sources; }
            }
            #endregion

            #region TrailerMovieSource Constructor
            public TrailerMovieSource(String movieSourceInfoTitle, List<Pair<String, String>> sources)
            {
                this.movieSourceInfoTitle = movieSourceInfoTitle;
                this.sources = sources;
            }
            #endregion

            #region Fields
            List<Pair<String, String>> sources;
            #endregion
        }
        #endregion

        #region HDTrailerParser Constructor
        public HDTrailerParser(String movieTrailerURL)
        {
            this.movieSrc = movieTrailerURL;
        }
        #endregion

        #region Methods

        #region FetchMovieTrailersList(): List<TrailerMovieSource>
        public List<TrailerMovieSource> FetchMovieTrailersList()
        {
            // Set first, so that only a failed download turns it to Failed; an empty list still
            // counts as success.
            this.searchResult = SearchResultState.Successfull;

            try
            {
                htmlText = HTMLTextDownloader.GetHTMLText(movieSrc);
                htmlTextLower = htmlText.ToLower();
            }
            catch (WebException)
            {
                // Only WebException is caught; a null result together with Failed tells callers
                // that the page could not be read.
                this.searchResult = SearchResultState.Failed;
                return null;
            }

            /* 
             * FIXED tags we are looking for
             * table_tag:       <table class="bottomTable" cellspacing="0">...</table>
             * td_tag:          <td class="bottomTableName" rowspan="2">...</td>
             * descript_tag:    <td class="bottomTableResolution"><a href="Link_Address" rel="nofollow" target="link">optional_text</a></td>
             * download_tag:    <td class="bottomTableIcon">...</td>
             */
            List<TrailerMovieSource> trailers = new List<TrailerMovieSource>();

            String[] file_tags = {  "class=\"bottomTable\"", 
                                    "class=\"bottomTableName\"", 
                                    "class=\"bottomTableResolution\"", 
                                    "class=\"bottomTableIcon\"" };

            String[] descriptions = {   "480p", "720p", "1080p" };

            // If the table class is missing, IndexOf gives -1 and the scan starts near the top of
            // the page, bounded by the first closing table tag after that point.
            Int32 pivot = htmlText.IndexOf(file_tags[0]) + file_tags[0].Length;
            // Searched in the lowercase copy so the closing tag matches in any case; ToLower maps
            // character by character, so its positions match those in htmlText.
            Int32 table_end = htmlTextLower.IndexOf("</table>", pivot);
            Int32 length; 

            // A table_end of -1 makes this condition false at once, so a page with no closing
            // table tag yields an empty list.
            while ((pivot = htmlText.IndexOf(file_tags[1], pivot)) <= table_end && pivot > -1)
            {
                // Skips the class text, a space, rowspan="2" and the closing '>'; for
                // class="bottomTableName" rowspan="2">Trailer the index lands on the T.
                pivot += file_tags[1].Length + 2 + "rowspan=\"2\"".Length;

                int td_end = htmlText.IndexOf(file_tags[3], pivot);
                // Without its icon cell the entry has no end, and the scan would start over.
                if (td_end < 0)
                    break;

                // The header is the text up to the next tag.
                length = htmlText.IndexOf('<', pivot) - pivot;
                string movie_header = htmlText.Substring(pivot, length);
                pivot += length;

                List<Pair<String, String>> sources = new List<Pair<string, string>>();
                bool isResolution = false;
                // Only resolution cells that come before this entry's icon cell belong to it.
                while ((pivot = htmlText.IndexOf(file_tags[2], pivot)) <=td_end && pivot > -1)
                {
                    pivot += file_tags[2].Length;

                    // Adding 8, the length of a href=", puts the index on the link's first
                    // character.
                    pivot = htmlText.IndexOf("a href=\"", pivot) + 8;
                    length = htmlText.IndexOf('"', pivot) - pivot;
                    String href = htmlText.Substring(pivot, length).Replace("&amp;", "&");
                    // Jumps past the closing quote to the anchor's '>' so that the link text is
                    // read up to the next tag.
                    pivot = htmlText.IndexOf('>', pivot + length) + 1;
                    length = htmlText.IndexOf('<', pivot) - pivot;

                    // Lowercased so that labels such as 720P still match the list.
                    String description = htmlText.Substring(pivot, length).ToLower();
                    isResolution = false;
                    for (int i = 0; i < descriptions.Length; i++)
                        if (description.Equals(descriptions[i]))
                        {
                            isResolution = true;
                            break;
                        }

                    pivot += length;

                    // The first link whose text is not a listed resolution ends this entry's
                    // source list.
                    if (!isResolution)
                        break;

                    sources.Add(new Pair<String, String>(href, description));
                }

                // Resumes after the icon cell, so the next header search starts at the following
                // entry.
                pivot = td_end + file_tags[3].Length;

                // An entry is kept only when the last cell read was a resolution; an entry with
                // none, or one whose scan stopped at another label, is dropped along with any
                // sources already gathered.
                if (isResolution)
                    trailers.Add(new TrailerMovieSource(movie_header, sources));
            }

            return trailers;
        }
        #endregion
        #endregion
    }
}
