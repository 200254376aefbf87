/*
 * Holds everything about one movie search so it can be saved to a file and loaded again: the
 * search inputs, the result fields shown for the chosen title, the filter settings, and the parser
 * objects, entries and trailer list that produced them. All values come in through the constructor
 * and can only be read afterwards. Serialize writes the whole object graph with BinaryFormatter,
 * and Deserialize reads it back through a type binder, so every type reachable from these fields
 * must be serializable.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using MireNex.MovieStructure;
using MireNex.Forms.HDTrailers;

namespace MireNex
{
    /// <summary>
    /// BinaryFormatter refuses types without this attribute, and the same holds for the type of
    /// every field.
    /// </summary>
    [Serializable]
    public class MovieSearchSerializeableObject
    {
        #region Fields

        private string searchTitle;
        private string language;
        private List<string> subtitleProviders;

        private string resTitle;
        private string resYear;
        private string resGenre;
        private string resIMDbRating;
        private string resIMDbVotes;
        private string resRottenRating;
        private string resIMDbLink;

        private string filtersUsed;
        private bool matchWord;
        /// <summary>
        /// Passed in through the constructor and exposed as Operator, stored exactly as given.
        /// </summary>
        private int op;


        /// <summary>
        /// The parser instances are stored whole, so their own fields are written to the file as
        /// well.
        /// </summary>
        private OpenSubtitlesSiteParser movieInstance;
        private List<MovieNodeEntry> entries;
        private IMDbParser siteParseInstance;
        private IMDbParser.IMDbDetails imdbDetails;
        /// <summary>
        /// TrailerMovieSource is marked Serializable, which lets this list be saved; the Pair type
        /// inside it must be serializable too.
        /// </summary>
        private List<MireNex.Forms.HDTrailers.HDTrailerParser.TrailerMovieSource> hdTrailerList;

        #endregion

        #region Properties

        public string SearchTitle
        { get { return searchTitle; } }

        public string Language
        { get { return language; } }

        public List<string> SubtitleProviders
        { get { return subtitleProviders; } }

        public string ResTitle
        { get { return resTitle; } }

        public string ResYear
        { get { return resYear; } }

        public string ResGenre
        { get { return resGenre; } }

        public string ResIMDbRating
        { get { return resIMDbRating; } }

        public string ResIMDbVotes
        { get { return resIMDbVotes; } }

        public string ResRottenRating
        { get { return resRottenRating; } }

        public string ResIMDbLink
        { get { return resIMDbLink; } }

        public string FiltersUsed
        { get { return filtersUsed; } }

        public bool MatchWord
        { get { return matchWord; } }

        public int Operator
        { get { return op; } }

        public OpenSubtitlesSiteParser MovieInstance
        { get { return movieInstance; } }

        public List<MovieNodeEntry> Entries
        { get { return entries; } }

        public IMDbParser SiteParseInstance
        { get { return siteParseInstance; } }

        public IMDbParser.IMDbDetails IMDbDetails
        { get { return imdbDetails; } }

        public List<HDTrailerParser.TrailerMovieSource> HDTrailerList
        { get { return hdTrailerList; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Lists and objects are kept by reference, not copied, so any changes the caller makes to
        /// them before Serialize are included in the file.
        /// </summary>
        public MovieSearchSerializeableObject(string searchTitle, string language, List<string> subtitleProviders, 
            string resTitle, string resYear, string resGenre, string resIMDbRating, string resIMDbVotes, string resRottenRating, string resIMDbLink,
            string filtersUsed, bool matchWord, int op,
            OpenSubtitlesSiteParser movieInstance,
            List<MovieNodeEntry> entries, IMDbParser siteParseInstance, IMDbParser.IMDbDetails imdbDetails, List<HDTrailerParser.TrailerMovieSource> hdTrailerList)
        {
            this.searchTitle = searchTitle;
            this.language = language;
            this.subtitleProviders = subtitleProviders;

            this.resTitle = resTitle;
            this.resYear = resYear;
            this.resGenre = resGenre;
            this.resIMDbRating = resIMDbRating;
            this.resIMDbVotes = resIMDbVotes;
            this.resRottenRating = resRottenRating;
            this.resIMDbLink = resIMDbLink;

            this.filtersUsed = filtersUsed;
            this.matchWord = matchWord;
            this.op = op;

            this.movieInstance = movieInstance;
            this.entries = entries;
            this.siteParseInstance = siteParseInstance;
            this.imdbDetails = imdbDetails;
            this.hdTrailerList = hdTrailerList;
        }
        #endregion
        #region Methods
        public void Serialize(string filename)
        {
            // File.Create replaces an existing file of the same name.
            using (Stream s = File.Create(filename))
            {
                BinaryFormatter b = new BinaryFormatter();

                // Writes the full graph reachable from this object; any member whose type is not
                // serializable raises a SerializationException.
                b.Serialize(s, this);
            }
        }

        public static MovieSearchSerializeableObject Deserialize(string filename)
        {
            // FileMode.Open requires the file to exist; otherwise a FileNotFoundException is
            // thrown.
            using (Stream s = File.Open(filename, FileMode.Open))
            {
                BinaryFormatter b = new BinaryFormatter();
                // A saved search may come from anywhere, so its types pass the settings file's check.
                b.Binder = new Business.AppConfig.SettingsTypeBinder();

                // A stream whose root object is of another type causes an InvalidCastException
                // here.
                return (MovieSearchSerializeableObject)b.Deserialize(s);
            }
        }
        #endregion
    }
}
