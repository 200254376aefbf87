// Stand-in data model: the movies, subtitles and trailers of catalog.xml, and the word search that every site's
// search page is made from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SiteStandIn
{
    class Subtitle
    {
        public int Id;
        public Movie Movie;
        public string Site, Language, Release, Uploader, Rating, Votes;
        public int Cds, Count, Season, Episode;

        /// <summary>
        /// The site's three-letter language code, as OpenSubtitles uses it: "eng" for English.
        /// </summary>
        public string LanguageCode { get { return Language.Substring(0, 3).ToLower(); } }
    }

    class Movie
    {
        public string Id, Title, Year, Genre, Rating, Votes, Rotten;
        public bool IsSeries;
        public List<Subtitle> Subtitles = new List<Subtitle>();
        /// <summary>
        /// Per quality 480p, 720p, 1080p: "apple", "site" or null where the trailer has no such link.
        /// </summary>
        public string[] TrailerHosts;
        public int TrailerSize;
        /// <summary>
        /// False where the trailer feed's item shows no poster (poster="no").
        /// </summary>
        public bool FeedPoster;

        /// <summary>
        /// The title's words in lower case joined by '-': "batman-begins".
        /// </summary>
        public string Slug { get { return string.Join("-", Catalog.Words(Title)); } }

        public IEnumerable<Subtitle> SubtitlesOf(string site)
        {
            return Subtitles.Where(s => s.Site == site);
        }
    }

    class Catalog
    {
        public static readonly string[] Qualities = { "480p", "720p", "1080p" };
        public string LatestRelease;
        public List<Movie> Movies = new List<Movie>();

        public static Catalog Load(string path)
        {
            XElement root = XElement.Load(path);
            Catalog catalog = new Catalog { LatestRelease = (string)root.Attribute("latestRelease") };
            int subtitleId = 1000;
            foreach (XElement m in root.Elements())
            {
                Movie movie = new Movie
                {
                    Id = (string)m.Attribute("id"), Title = (string)m.Attribute("title"), Year = (string)m.Attribute("year"),
                    Genre = (string)m.Attribute("genre"), Rating = (string)m.Attribute("rating"), Votes = (string)m.Attribute("votes"),
                    Rotten = (string)m.Attribute("rotten"), IsSeries = m.Name == "series"
                };
                foreach (XElement s in m.Elements("subtitle"))
                    movie.Subtitles.Add(new Subtitle
                    {
                        Id = subtitleId++, Movie = movie, Site = (string)s.Attribute("site"), Language = (string)s.Attribute("language"),
                        Release = (string)s.Attribute("release"), Uploader = (string)s.Attribute("uploader"), Cds = (int)s.Attribute("cds"),
                        Count = (int)s.Attribute("count"), Rating = (string)s.Attribute("rating") ?? "0.0", Votes = (string)s.Attribute("votes") ?? "0",
                        Season = (int?)s.Attribute("season") ?? 0, Episode = (int?)s.Attribute("episode") ?? 0
                    });
                XElement trailer = m.Element("trailer");
                if (trailer != null)
                {
                    movie.TrailerHosts = Qualities.Select(q => (string)trailer.Attribute("q" + q.TrimEnd('p'))).ToArray();
                    movie.TrailerSize = (int)trailer.Attribute("size");
                    movie.FeedPoster = (string)trailer.Attribute("poster") != "no";
                }
                catalog.Movies.Add(movie);
            }
            return catalog;
        }

        public static string[] Words(string text)
        {
            return text.ToLower().Split(new[] { ' ', '+', '.', ',', ':', '-', '(', ')', '\'', '&' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The titles whose words hold every word of the query; a word that is a title's year also fits it.
        /// Titles whose words are exactly the query's (year aside) come first.
        /// </summary>
        public List<Movie> Search(string query)
        {
            string[] words = Words(Uri.UnescapeDataString(query.Replace('+', ' ')));
            if (words.Length == 0)
                return new List<Movie>();
            List<Movie> found = Movies.Where(m => words.All(w => Words(m.Title).Contains(w) || w == m.Year)).ToList();
            return found.Where(m => IsExact(m, words)).Concat(found.Where(m => !IsExact(m, words))).ToList();
        }

        public bool IsExact(Movie movie, string query)
        {
            return IsExact(movie, Words(Uri.UnescapeDataString(query.Replace('+', ' '))));
        }

        static bool IsExact(Movie movie, string[] words)
        {
            return Words(movie.Title).SequenceEqual(words.Where(w => w != movie.Year));
        }

        public Movie ById(string id)
        {
            return Movies.FirstOrDefault(m => m.Id == id);
        }

        public Movie BySlug(string slug)
        {
            return Movies.FirstOrDefault(m => m.Slug == slug);
        }

        public Subtitle SubtitleById(string id)
        {
            return Movies.SelectMany(m => m.Subtitles).FirstOrDefault(s => s.Id.ToString() == id);
        }
    }
}
