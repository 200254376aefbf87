using System;
using System.Collections.Generic;
using HTMLUtilities;

namespace MireNex
{
    /// <summary>
    /// Reads the details of one title from its IMDb title page, the link that
    /// IMDbSearchParser.GetIMDbLinkOfBestTitle gives.
    /// </summary>
    [Serializable]
    public class IMDbParser
    {
        /// <summary>
        /// What the title page tells of a movie. Missing parts stay null.
        /// </summary>
        [Serializable]
        public class IMDbDetails
        {
            private string title;
            private string year;
            private string genre;
            private string rating;
            private string votes;

            public string Title { get { return title; } }
            public string Year { get { return year; } }
            public string Genre { get { return genre; } }
            public string Rating { get { return rating; } }
            public string Votes { get { return votes; } }

            public IMDbDetails(string title, string year, string genre, string rating, string votes)
            {
                this.title = title;
                this.year = year;
                this.genre = genre;
                this.rating = rating;
                this.votes = votes;
            }
        }

        private string imdbLink;
        private IMDbDetails details;

        public string IMDbLink { get { return imdbLink; } }
        public IMDbDetails Details { get { return details; } }

        public IMDbParser(string imdbLink)
        {
            this.imdbLink = imdbLink;
        }

        /// <summary>
        /// Downloads the title page and reads it. A WebException goes to the caller.
        /// </summary>
        public IMDbDetails GetDetails()
        {
            string fullText = HTMLTextDownloader.GetHTMLText(imdbLink);
            // Markers are searched in the lowered copy and text is cut from the original, as in
            // IMDbSearchParser.
            string fullTextToLower = fullText.ToLower();

            // The page title is "Name (Year)".
            int p1 = fullTextToLower.IndexOf("<title>") + 7;
            int p2 = fullTextToLower.IndexOf("</title>", p1);
            string title = new CharacterMapping().ParseForCharCodesAndReplace(fullText.Substring(p1, p2 - p1));
            string year = null;
            int p3 = title.LastIndexOf(" (");
            if (p3 > -1)
            {
                year = title.Substring(p3 + 2, 4);
                title = title.Substring(0, p3);
            }

            // Every genre link after the "Genre:" heading, up to the end of its block.
            string genre = null;
            p1 = fullTextToLower.IndexOf("genre:");
            if (p1 > -1)
            {
                p2 = fullTextToLower.IndexOf("</div>", p1);
                List<string> genres = new List<string>();
                while ((p1 = fullTextToLower.IndexOf("/genres/", p1)) > -1 && p1 < p2)
                {
                    p1 = fullTextToLower.IndexOf('>', p1) + 1;
                    genres.Add(fullText.Substring(p1, fullTextToLower.IndexOf('<', p1) - p1));
                }
                genre = String.Join(" | ", genres.ToArray());
            }

            // "<b>8.5/10</b>" after "User Rating:", then "123,456 votes".
            string rating = null, votes = null;
            p1 = fullTextToLower.IndexOf("user rating:");
            if (p1 > -1)
            {
                p1 = fullTextToLower.IndexOf("<b>", p1) + 3;
                rating = fullText.Substring(p1, fullTextToLower.IndexOf('/', p1) - p1);

                p2 = fullTextToLower.IndexOf(" votes<", p1);
                if (p2 > -1)
                {
                    p1 = fullTextToLower.LastIndexOf('>', p2) + 1;
                    votes = fullText.Substring(p1, p2 - p1);
                }
            }

            return details = new IMDbDetails(title, year, genre, rating, votes);
        }
    }
}
