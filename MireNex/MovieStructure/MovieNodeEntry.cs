using System;

namespace MireNex.MovieStructure
{
    /// <summary>
    /// One subtitle found by a search provider. Saved searches keep these, so it is Serializable.
    /// </summary>
    [Serializable]
    public class MovieNodeEntry
    {
        #region Members

        private string title;
        private string link;
        private string description;
        private string provider;
        private string downloadLink;
        private string detail;
        private string language;
        private int cds;
        private string source;

        #endregion

        #region Properties

        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// The page of the subtitle (or of its movie) on the source site.
        /// </summary>
        public string Link
        {
            get { return link; }
        }

        /// <summary>
        /// The release or format name the subtitle was made for; "" or "n/a" when the site gives none.
        /// </summary>
        public string Provider
        {
            get { return provider; }
        }

        public string DownloadLink
        {
            get { return downloadLink; }
        }

        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// CD count, or the download count where the site gives that instead; -1 when unknown.
        /// </summary>
        public int CDs
        {
            get { return cds; }
        }

        /// <summary>
        /// The site the entry came from, for example "OpenSubtitles.org".
        /// </summary>
        public string Source
        {
            get { return source; }
        }

        #endregion

        #region Constructor

        public MovieNodeEntry(string title, string link, string description, string provider, string downloadLink,
            string detail, string language, int cds, string source)
        {
            this.title = title;
            this.link = link;
            this.description = description;
            this.provider = provider;
            this.downloadLink = downloadLink;
            this.detail = detail;
            this.language = language;
            this.cds = cds;
            this.source = source;
        }

        #endregion
    }
}
