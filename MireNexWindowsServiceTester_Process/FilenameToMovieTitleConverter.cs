/*
 * Works out a movie or TV-series title from a file path. The constructor picks the text to analyse
 * from the path. Convert then splits that text into words and strips a release year, stored junk
 * words and any season/episode code. It asks IMDbSearchParser for the best title with year and
 * cleans the result with CharacterMapping. Each attempt builds a fresh WeightedSortWordList, so
 * every conversion reads and rewrites the shared junk-word file and records the words it cut.
 * CheckForSeasonalTVSeriesCode relies on the keyword and rubbish lists that Convert(string) fills
 * first.
 */
using System;
using System.Collections.Generic;
using MireNex;
using System.Text.RegularExpressions;
using System.Linq;

namespace MireNexWindowsServiceTester_Process
{
    public class FilenameToMovieTitleConverter
    {
        

        #region Private methods

        /// <summary>
        /// The text searched for a title: the path itself, or its longest directory segment, with
        /// the last three characters cut when ServiceUtililty reports an extension.
        /// </summary>
        private string textWithKeywords;    // initialise with item or directory

        /// <summary>
        /// Words cut from the tokens as junk; rebuilt on every Convert(string) call, extended by
        /// CheckForSeasonalTVSeriesCode with the season/episode code, and fed back into
        /// weightedWordList.
        /// </summary>
        private List<string> rubbishWordList;

        /// <summary>
        /// Lower-cased tokens of the text being converted, trimmed in place until only the title
        /// words remain for the IMDb lookup.
        /// </summary>
        private List<string> keywords;

        private WeightedSortWordList weightedWordList;

        private string movieYear;
        private string movieTitle;
        private string movieTitleWithYear;
        private string filenameLocal;

        /// <summary>
        /// The raw code such as "s02e07" and the digit strings taken from it; all three are reset
        /// to empty by CheckForSeasonalTVSeriesCode.
        /// </summary>
        private string season, episode, seasonAndEpisode;

        /// <summary>
        /// Set true by CheckForSeasonalTVSeriesCode, then overwritten by the out argument of the
        /// first IMDb lookup in Convert(string).
        /// </summary>
        private bool tvSeriesMovieTitleDetected;

        /// <summary>
        /// Assigned only when a series is detected; otherwise it keeps its earlier value, or null.
        /// </summary>
        private string tvSeriesTitle;

        public List<string> RedundantWordList { get { return rubbishWordList; } }

        public List<string> MovieTitleKeywords { get { return keywords; } }

        public WeightedSortWordList WeightedWordList { get { return weightedWordList; } }

        public string MovieYear { get { return movieYear; } }
        public string MovieTitle { get { return movieTitle; } }
        public string MovieTitleWithYear { get { return movieTitleWithYear; } }
        public string Filename { get { return filenameLocal; } }
        public string Season { get { return season; } }
        public string Episode { get { return episode; } }

        public bool TVSeriesMovieTitleDetected { get { return tvSeriesMovieTitleDetected; } }
        public string TVSeriesTitle { get { return tvSeriesTitle; } }
        

        public FilenameToMovieTitleConverter(string path)
        {
            // A bare name serves as both the search text and the filename.
            if (!ServiceUtililty.HasParentDirectory(path))
            {
                filenameLocal = textWithKeywords = path;
            }
            else
            {
                textWithKeywords = "";
                List<string> directories = ServiceUtililty.SplitDirectories(path);
                // The comparison is strict, so the first of equally long segments wins; for
                // example, for "Movies", "The.Matrix.1999.DVDRip" and "cd1.avi" the middle one
                // becomes the search text.
                foreach (string itr in directories)
                { //finding the longest directory that contains the most keywords
                    if (itr.Length > textWithKeywords.Length)
                    {
                        textWithKeywords = itr;
                    }
                }

                // The last segment is kept whole, extension included, for the fallback attempt in
                // Convert().
                filenameLocal = directories[directories.Count - 1];
            }

            if (ServiceUtililty.HasExtension(textWithKeywords))
            {
                // Exactly three characters are removed, so "movie.avi" becomes "movie." with the
                // dot kept.
                textWithKeywords = textWithKeywords.Substring(0, textWithKeywords.Length - 3);
            }
        }

        /// <summary>
        /// Finds the first "e" followed by 01 to 19 in the lower-cased title and returns that
        /// number, else -1. For example, "Show.S02E07" matches "e07", whose digits "07" parse to 7,
        /// while "E20" does not match. A match always starts with 'e' and has two digits, so
        /// episodePos is 0 and both character reads stay in range.
        /// </summary>
        public static int ExtractEpisodeNumber(string title)
        {
            Regex reg = new Regex("e(0[1-9]|1[0-9])");
            Match mat = reg.Match(title.ToLower());
            if (mat.Success)
            {
                string matchText = mat.Captures[0].Value;
                int episodePos = matchText.IndexOf('e');
                string episodeNumber = "";
                if (episodePos > -1)
                {
                    episodeNumber += matchText[episodePos + 1];
                    if (Char.IsDigit(matchText[episodePos + 2]))
                    {
                        episodeNumber += matchText[episodePos + 2];
                    }
                    return int.Parse(episodeNumber);
                }
            }

            return -1;
        }

        /// <summary>
        /// @Return the index of the first match otherwise -1.
        /// @Remark
        /// prev call to Convert() REQUIRED.
        /// Any and all side effects might occur.
        /// </summary>
        private int CheckForSeasonalTVSeriesCode()
        {
            // Matches 's', one to three digits, 'e' and one to three digits anywhere inside a
            // token, for example "s02e07" or "s2e7". Tokens were lower-cased by Convert(string),
            // so the lower-case pattern is enough.
            Regex reg = new Regex("s0?[0-9]?[0-9]e0?[0-9]?[0-9]");
            int seasonalCodeIndex = -1;
            seasonAndEpisode = episode = season = "";
            for (int itr = 0; itr < keywords.Count; itr++ )
            {
                Match mat = reg.Match(keywords[itr]);
                if (mat.Success)
                {
                    tvSeriesMovieTitleDetected = true;
                    seasonalCodeIndex = itr;
                    // Only the matched code goes to the rubbish list, not the whole token, and the
                    // search stops at the first token containing a code.
                    rubbishWordList.Add(mat.Value);
                    seasonAndEpisode = mat.Value;
                    break;
                }

            }

            return seasonalCodeIndex;
        }
        private bool Convert(string keywordsLocal)
        {
            int seasonIndex;
            // seasonIndex comes from SplitText and competes with the first known junk word as the
            // cut point below.
            keywords = ServiceUtililty.SplitText(keywordsLocal, out seasonIndex);
            weightedWordList = new WeightedSortWordList();
            ServiceUtililty.StringListToLower(keywords);


            int yearIndex = ServiceUtililty.DetectYear(keywords);
            int rubbishIndex = ServiceUtililty.GetFirstRubbishWordIndex(keywords, weightedWordList.WordList);

            // The season index wins only when it is set and does not come after the junk word. For
            // example, seasonIndex 2 with rubbishIndex 4 gives 2, while seasonIndex 2 with
            // rubbishIndex -1 gives -1, because 2 <= -1 fails.
            int index = (seasonIndex > -1 && seasonIndex <= rubbishIndex) ? seasonIndex : rubbishIndex;

            // A cut at token 0 would leave no title, so the stored junk list is wiped, truncating
            // its file, and no cut is made; the list then relearns from the rubbish words flushed
            // below.
            if (index == 0)
            {
                weightedWordList.DeleteList();
                index = -1;
            }
           

            rubbishWordList = new List<string>();

            // For example, "the matrix 1999 dvdrip xvid" gives yearIndex 2 and rubbishIndex 3. The
            // year comes first, so everything from "dvdrip" on is junk, and the year stays among
            // the keywords until it is removed further down.
            if (yearIndex > -1)
            {
                if (index == -1 || yearIndex < index)
                {  // moviename and year share same folder.
                    rubbishWordList = ServiceUtililty.FetchListFromIndex(keywords, yearIndex + 1);
                }
                else
                {
                    rubbishWordList = ServiceUtililty.FetchListFromIndex(keywords, index);
                }
            }
            else if (index > -1)
            {
                rubbishWordList = ServiceUtililty.FetchListFromIndex(keywords, index);
            }

            List<string> notFoundInList = ServiceUtililty.MatchAndRemove(keywords, weightedWordList.WordList);

            ServiceUtililty.MatchAndRemove(keywords, rubbishWordList); //get rid of rubbish
            ServiceUtililty.AddNewWordsToListIfAny(notFoundInList, rubbishWordList);//if new words add them to the rubbish list

            ServiceUtililty.RemoveEmptyStrings(rubbishWordList);
            // Known words gain one count and new words are added at count 1. The result is written
            // to disk at once, so the next conversion sees it.
            weightedWordList.UpdateList(rubbishWordList);
            weightedWordList.FlushList();

            // DetectYear runs again because the removals above have shifted token positions.
            if ((yearIndex = ServiceUtililty.DetectYear(keywords)) > -1) // get rid of year
            {
                keywords.RemoveAt(yearIndex);
            }

            if (keywords.Count == 0) // nothing left
            {
                return false; // error 1
            }

           // The code this adds to rubbishWordList comes after the flush above, so it is not
           // written to the junk-word file.
           int seasonalCodeIndex = CheckForSeasonalTVSeriesCode();

            if (seasonalCodeIndex > -1)
            { // remove season and episode
                // Everything from the token holding the code onward is dropped; for example, "lost
                // s02e07 pilot" leaves "lost".
                keywords.RemoveRange(seasonalCodeIndex, keywords.Count - seasonalCodeIndex);
            }

            // The lookup may set the TV-series flag through the out argument.
            movieTitleWithYear = IMDbSearchParser.GetBestTitleWithYear(ServiceUtililty.GetPhraseFromWordList(keywords), out tvSeriesMovieTitleDetected);

            // Being an out argument, the flag is always overwritten by the lookup, replacing what
            // CheckForSeasonalTVSeriesCode set. This branch runs when no title was found or the
            // lookup reports a series.
            if (movieTitleWithYear == null || tvSeriesMovieTitleDetected)
            {
                seasonAndEpisode = seasonAndEpisode.ToLower();

                // The code is empty when none was found, so season and episode stay empty. For
                // example, "s02e07" gives season "02" from characters 1 and 2, and episode "07"
                // from the 'e' at index 3. "s2e7" gives "2" and "7", because the character after
                // each first digit is not a digit. The regex guarantees at least four characters,
                // so index 2 exists.
                if (seasonAndEpisode.Contains('s'))
                {
                    season += seasonAndEpisode[1];
                    if (Char.IsDigit(seasonAndEpisode[2]))
                    {// if only last word or new spaced word
                        season += seasonAndEpisode[2];
                    }

                    // get episode
                    int epPos = seasonAndEpisode.IndexOf('e');
                    if (epPos > -1)
                    {
                        episode += seasonAndEpisode[epPos + 1];
                        if(epPos + 2 < seasonAndEpisode.Length && Char.IsDigit(seasonAndEpisode[epPos + 2]))
                        {
                            episode += seasonAndEpisode[epPos + 2];
                        }
                    }
                }

                if (seasonalCodeIndex > -1)
                {
                    if (keywords.Count > seasonalCodeIndex + 1)
                    {
                        rubbishWordList.AddRange(keywords.GetRange(seasonalCodeIndex + 1, keywords.Count - seasonalCodeIndex - 1));
                        ServiceUtililty.RemoveDuplicates(rubbishWordList);
                    }
                    if (keywords.Count - seasonalCodeIndex > 0)
                    {
                        keywords.RemoveRange(seasonalCodeIndex, keywords.Count - seasonalCodeIndex);
                    }
                }

                if (keywords.Count == 0)
                {    // nothing left
                    return false; // error 1
                }

                // With no title and no series, the lookup is retried through the overload that
                // takes no flag argument.
                if (!tvSeriesMovieTitleDetected)
                {
                    movieTitleWithYear = IMDbSearchParser.GetBestTitleWithYear(ServiceUtililty.GetPhraseFromWordList(keywords));

                    if (tvSeriesMovieTitleDetected)
                    {
                        tvSeriesTitle = new CharacterMapping().ParseForCharCodesAndReplace(movieTitleWithYear);
                        return false;
                    }
                    
                }
                else
                {
                    // remove season
                    int seasonNumberIndex = -1;
                    // Tokens from a literal "season" onward are dropped, so "lost season 2" is
                    // searched as "lost".
                    for (int itr = 0; itr < keywords.Count; itr++)
                    {
                        if (keywords[itr].Equals("season"))
                        {
                            seasonNumberIndex = itr;
                            break;
                        }

                    }

                    if (seasonNumberIndex > -1)
                    {
                        keywords.RemoveRange(seasonNumberIndex, keywords.Count - seasonNumberIndex);
                    }
                    
                    

                    // The trimmed tokens are searched only when the first lookup returned nothing;
                    // otherwise its title is used as is.
                    if (movieTitleWithYear == null)
                    {
                        movieTitleWithYear = IMDbSearchParser.GetBestTitleWithYear(ServiceUtililty.GetPhraseFromWordList(keywords));                       

                        if (movieTitleWithYear != null)
                        {
                            movieTitleWithYear = new CharacterMapping().ParseForCharCodesAndReplace(movieTitleWithYear);
                            movieTitle = ServiceUtililty.RemoveIMDbYearFromMovieTitle(movieTitleWithYear, out movieYear);

                            if (tvSeriesMovieTitleDetected)
                            {
                                tvSeriesTitle = movieTitleWithYear;
                            }


                            return true;
                        }

                        
                    }
                    else
                    {
                        movieTitleWithYear = new CharacterMapping().ParseForCharCodesAndReplace(movieTitleWithYear);
                        movieTitle = ServiceUtililty.RemoveIMDbYearFromMovieTitle(movieTitleWithYear, out movieYear);

                        if (tvSeriesMovieTitleDetected)
                        {
                            tvSeriesTitle = movieTitleWithYear;
                        }

                        return true;
                    }
                }

                // Reached from the retry branch, or when the series re-lookup also failed; a title
                // found by the retry falls through to the shared clean-up below.
                if (movieTitleWithYear == null)
                    return false;
            }

            // Replaces character codes in the IMDb result, then splits the year off into movieYear
            // and keeps the rest as movieTitle.
            movieTitleWithYear = new CharacterMapping().ParseForCharCodesAndReplace(movieTitleWithYear);
            movieTitle = ServiceUtililty.RemoveIMDbYearFromMovieTitle(movieTitleWithYear, out movieYear);

            return true;
            
        }
        #endregion
        
#region Public methods


        /// <summary>
        /// Tries the longest directory segment first and falls back to the last segment only if
        /// that attempt fails; || short-circuits, and each attempt overwrites the keyword and
        /// rubbish lists. Equality is by value, so a bare name that lost its extension no longer
        /// equals filenameLocal and gets a second attempt with the untrimmed name.
        /// </summary>
        public bool Convert()
        {
            if (textWithKeywords == filenameLocal)
            {
                return Convert(textWithKeywords);
            }
            else
            {
                return Convert(textWithKeywords) || Convert(filenameLocal);
            }
        }

#endregion
    }




}
