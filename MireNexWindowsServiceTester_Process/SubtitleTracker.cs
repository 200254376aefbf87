/*
 * Finds the best-matching online subtitle for a video file name.
 * GetMostRelevantSubtitleForMovieFromFilename first turns the name into a title on a background
 * thread. For a film it then starts one worker per enabled source; for a TV series it starts a
 * single Podnapisi worker for the season and episode. Workers append into one list that is shared
 * under a lock, while the calling thread pumps Windows Forms messages with Application.DoEvents
 * until they stop. Each entry's provider text is scored against the title keywords, year and
 * redundant words, and the highest score fills SubtitleInfo and Relevance. ThreadReady reports
 * per-source completion and StatusChangedEventHandler reports progress text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using MireNex;
using MireNex.MovieStructure;
using MireNex.Podnapisi;
using static MireNex.SubtitleParserModel;
using System.Windows.Forms;
using MireNex.SubtitleSource;

namespace MireNexWindowsServiceTester_Process
{
    public class SubtitleTracker
    {
        /// <summary>
        /// Immutable copy of the chosen entry's fields. CDs is kept as the string form of the
        /// entry's CDs value. The constructor takes source before provider.
        /// </summary>
        public struct SubtitleInformation
        {
            private string provider;
            private string cds;
            private string source;
            private string downloadLink;
            private string subtitleLink;

            public string Provider { get { return provider;} }
            public string CDs { get { return cds;} }
            public string Source { get { return source; } }
            public string DownloadLink { get { return downloadLink; } }
            public string SubtitleLink { get { return subtitleLink; } }

            public SubtitleInformation(string source, string provider, string cds, string downloadLink, string subtitleLink)
            {
                this.provider = provider;
                this.source = source;
                this.cds = cds;
                this.downloadLink = downloadLink;
                this.subtitleLink = subtitleLink;
            }

        }

        /// <summary>
        /// Replaced on every call, so TrackedMovieInfo exposes the converter from the latest call.
        /// </summary>
        private FilenameToMovieTitleConverter converter;
        private bool subtitleTrackedSuccessfully;
        /// <summary>
        /// subInfo and trackedSubtitleRelevance are written only when a match is found, so after a
        /// later unmatched call they still hold the earlier values.
        /// </summary>
        private SubtitleInformation subInfo;

        public FilenameToMovieTitleConverter TrackedMovieInfo { get { return converter; } }
        public bool SubtitleTrackedSuccessfully { get { return subtitleTrackedSuccessfully; } }
        public SubtitleInformation SubtitleInfo { get { return subInfo; } }

        /// <summary>
        /// Stays -1 until a subtitle has been tracked.
        /// </summary>
        private float trackedSubtitleRelevance = -1;
        public float Relevance { get { return trackedSubtitleRelevance; } }

        /// <summary>
        /// Raised with a source key. Workers raise it from their own threads, so handlers may run
        /// off the UI thread.
        /// </summary>
        public delegate void OnThreadReady(string sourceTitle);
        public event OnThreadReady ThreadReady;
        

        /// <summary>
        /// Keys must equal the exact strings read in the film branch. All three sources start
        /// enabled.
        /// </summary>
        private Dictionary<string, bool> sourceSearch;

        public SubtitleTracker()
        {
            sourceSearch = new Dictionary<string, bool>();
            sourceSearch.Add("Podnapisi.net", true);
            sourceSearch.Add("SubtitleSource.org", true);
            sourceSearch.Add("OpenSubtitles.org", true);
        }

        private void FireThreadReadyEvent(string sourceTitle)
        {
            if (ThreadReady != null)
            {
                ThreadReady(sourceTitle);
            }
        }
        
        /// <summary>
        /// Null slots count as finished, so disabled sources and the unused slots of the TV path
        /// never block the wait. A started thread counts only once it is Stopped. Example:
        /// {Stopped, null, Running} gives false.
        /// </summary>
        private bool AreAllThreadsReady(Thread[] t)
        {
            bool flag = true;
            foreach (Thread th in t)
            {
                if (th != null)
                {
                    if (th.ThreadState != ThreadState.Stopped)
                    {
                        flag = false;
                        break;
                    }
                }
            }

            return flag;
        }

        /// <summary>
        /// The indexer adds the key if it is absent, but only the three built-in keys are ever
        /// read. Only film searches consult these flags.
        /// </summary>
        public void SetSourceSearchEnabled(string sourceTitle, bool enabled)
        {
            sourceSearch[sourceTitle] = enabled;
        }

        /// <summary>
        /// Set to true whenever the method ends without entries to score, which includes a
        /// successful conversion that found no subtitles.
        /// </summary>
        private bool convertFailure;
        /// <summary>
        /// Determines whether if the subtitle tracker attempted to track a subtitle but failed to due to dataless file.
        /// </summary>
        public bool HasPathConvertionFailed { get { return convertFailure; } }
        /// <summary>
        /// Gets the most relevant subtitle for movie from filename.
        /// </summary>
        /// <param name="shortFilenameWithParentDirectory">The short filename with parent directory.</param>
        /// <returns></returns>
        public bool GetMostRelevantSubtitleForMovieFromFilename(string shortFilenameWithParentDirectory, string language)
        {
            //main code
            converter = new FilenameToMovieTitleConverter(shortFilenameWithParentDirectory);
            // Reset per call so an earlier failure does not carry over.
            convertFailure = false;

            // Both locals are captured by the lambda. converted is assigned before working is
            // cleared, so once the loop below exits, converted holds the final result.
            bool converted = false;
            bool working = true;
            new Thread(() =>
            {
                converted = converter.Convert();
                working = false;
            }).Start();
            fireStatusChangedEvent("Working...[Analysing Movie Title]");
            while (working) Application.DoEvents(); //freeze thread but not form

            // A failed conversion skips straight to the closing block, which marks convertFailure
            // and raises ThreadReady for every source.
            if (converted)
            {
                fireStatusChangedEvent("Working...[Successfully converted filename to recognizable movie title (" + converter.MovieTitle + ")]");
                //gather data from online repositories
                List<MovieNodeEntry> subtitleList = new List<MovieNodeEntry>();

                // One criteria object is shared by every worker, and the language is lowercased
                // before the search.
                SubtitleParserModelCriteria criteria = new SubtitleParserModelCriteria(converter.MovieTitle, language.ToLower(), null);
                // Slot 0 is Podnapisi, 1 is SubtitleSource and 2 is OpenSubtitles. Sources that
                // are not started leave their slot null.
                Thread[] t = new Thread[3];

                if (converter.TVSeriesMovieTitleDetected)
                {
                    // An empty Season means no season and episode were found. No thread starts
                    // here, so the list stays empty and the call ends in the failure block after
                    // the message box closes.
                    if (converter.Season == "")
                    {
                        MessageBox.Show("Failed to extract TV Series season and episode.", "Problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        //no data
                        foreach (var m in sourceSearch)
                        {
                            FireThreadReadyEvent(m.Key); //just in case this is the last thread to finish
                        }
                    }
                    else
                    {
                        // Season and Episode are parsed with int.Parse for the TV query. Because
                        // this single worker stands in for all sources, it raises ThreadReady for
                        // each key.
                        t[0] = new Thread(() => {
                            PodnapisiParser parser = new PodnapisiParser(criteria);
                            List<MovieNodeEntry> entries = parser.GetListForTVSeries(int.Parse(converter.Season), int.Parse(converter.Episode));
                            ServiceUtililty.RemoveRedundantSubtitleEntries(entries);
                            // subtitleList is shared by the worker threads, so each one fills it
                            // under a lock.
                            lock (subtitleList) subtitleList.AddRange(entries);

                            foreach (var m in sourceSearch)
                            {
                                FireThreadReadyEvent(m.Key); //just in case this is the last thread to finish
                            }
                        });
                        t[0].Start();
                    }
                }
                else
                {
                    // A disabled source gets no worker here and raises no ThreadReady from this
                    // branch.
                    if (sourceSearch["Podnapisi.net"])
                    {
                        t[0] = new Thread(() =>
                        {
                            PodnapisiParser parser = new PodnapisiParser(criteria);
                            List<MovieNodeEntry> entries = parser.GetList();
                            ServiceUtililty.RemoveRedundantSubtitleEntries(entries);
                            lock (subtitleList) subtitleList.AddRange(entries);
                            FireThreadReadyEvent("Podnapisi.net");
                        });
                        t[0].Start();
                    }

                    if (sourceSearch["SubtitleSource.org"])
                    {
                        // When SubtitleSource reports an ambiguous search, the search is retried
                        // with the first possible title's Item2. The retried list is kept only if
                        // that retry reports success. Entries from this source do not pass through
                        // RemoveRedundantSubtitleEntries.
                        t[1] = new Thread(() =>
                        {
                            SubtitleSourceParser parser = new SubtitleSourceParser(criteria, false);
                            List<MovieNodeEntry> entries = parser.GetList();

                            //SubtitleSource bug workaround
                            if (parser.SearchResult == SubtitleParserModel.SearchResultState.AmbiguousSearch)
                            {
                                if (parser.PossibleTitles.Count > 0)
                                {
                                    entries = parser.GetList(parser.PossibleTitles[0].Item2);

                                    //if successful use alternitive list
                                    if (parser.SearchResult == SubtitleParserModel.SearchResultState.Successfull)
                                    {
                                        lock (subtitleList) subtitleList.AddRange(entries);
                                    }
                                }
                            }
                            else if (parser.SearchResult == SubtitleParserModel.SearchResultState.Successfull)
                            {
                                lock (subtitleList) subtitleList.AddRange(entries);
                            }

                            FireThreadReadyEvent("SubtitleSource.org");
                        });
                        t[1].Start();
                    }

                    if (sourceSearch["OpenSubtitles.org"])
                    {

                        // On an ambiguous search the retried list from the first possible title is
                        // added without checking the retry's SearchResult.
                        t[2] = new Thread(() =>
                        {
                            OpenSubtitlesSiteParser parser = new OpenSubtitlesSiteParser(criteria, false);
                            List<MovieNodeEntry> entries = parser.GetList();

                            if (parser.SearchResult == SubtitleParserModel.SearchResultState.AmbiguousSearch)
                            {
                                if (parser.PossibleTitles.Count > 0)
                                {
                                    entries = parser.GetList(parser.PossibleTitles[0].Item2);
                                    lock (subtitleList) subtitleList.AddRange(entries);
                                }
                            }
                            else if (parser.SearchResult == SubtitleParserModel.SearchResultState.Successfull)
                            {
                                lock (subtitleList) subtitleList.AddRange(entries);
                            }

                            FireThreadReadyEvent("OpenSubtitles.org");
                        });
                        t[2].Start();
                    }
                }

                // The loop keeps pumping UI messages until every started worker has stopped, so
                // subtitleList is complete before it is scored.
                while (!AreAllThreadsReady(t))
                {
                    Application.DoEvents(); //freeze thread but not form
                }

                //main code - matching
                if (subtitleList.Count > 0)
                {
                    // The status text is raised on the calling thread.
                    fireStatusChangedEvent("Working...[Finding the best subtitle match]");
                    //Check subtitle provider's title for matches
                    List<string> wordList = null;
                    List<float> relevance = new List<float>();

                    if (converter.TVSeriesMovieTitleDetected)
                    {
                        // Drops entries whose provider yields a different episode number than the
                        // one extracted from the file name passed in, not from the converted
                        // title.
                        ServiceUtililty.RemoveUnmatchingEpisodesFromSubtitleList(subtitleList, shortFilenameWithParentDirectory);
                    }

                    //combine series info with redundant words + year together
                    List<string> combinedRubbishAndKeywords = new List<string>();
                    // Scoring compares against this combined list, so release words such as codecs
                    // count as matches alongside the title words.
                    combinedRubbishAndKeywords.AddRange(converter.RedundantWordList);
                    combinedRubbishAndKeywords.AddRange(converter.MovieTitleKeywords);
                    combinedRubbishAndKeywords.Add(converter.MovieYear); //null not a problem

                    // relevance gets exactly one value per entry in order, so the index
                    // GetBestRelevantEntry returns also indexes subtitleList.
                    foreach (MovieNodeEntry entry in subtitleList)
                    {

                        // Blank providers still add a value of 0 so the lists stay aligned.
                        if (entry.Provider.Equals("") || entry.Provider.Equals(" "))
                        {
                            relevance.Add(0);
                        }
                        else
                        {
                            //Multipal alternatives
                            string[] alts = entry.Provider.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            
                            // A provider with one space-free token is scored directly. Otherwise
                            // each space-separated token is scored on its own and the best score
                            // is kept.
                            if (alts.Length < 2)
                            {
                                wordList = ServiceUtililty.SplitText(entry.Provider);
                                ServiceUtililty.StringListToLower(wordList);
                                ServiceUtililty.RemoveDuplicates(wordList);
                                // Example: combined {"dvdrip","movie","2010"} against
                                // "Movie.2010.DVDRip", lowercased to {"movie","2010","dvdrip"},
                                // gives 3 of 3 matched, so 100, minus |3−3|/100, for a score of
                                // 100.
                                relevance.Add(ServiceUtililty.CalculateRelevance(combinedRubbishAndKeywords, wordList));
                            }
                            else
                            {
                                float heighestRelevance = -9999999f;
                                foreach (string s in alts)
                                {
                                    wordList = ServiceUtililty.SplitText(s);
                                    ServiceUtililty.StringListToLower(wordList);
                                    ServiceUtililty.RemoveDuplicates(wordList);
                                    float calc = ServiceUtililty.CalculateRelevance(combinedRubbishAndKeywords, wordList);
                                    if (calc > heighestRelevance)
                                    {
                                        heighestRelevance = calc;
                                    }
                                }
                                //set last wordList to the one given
                                relevance.Add(heighestRelevance);
                                // The word list is rebuilt from the whole provider without
                                // lowercasing or deduplicating. ExtractNewRubbishList compares the
                                // title prefix ignoring case.
                                wordList = ServiceUtililty.SplitText(entry.Provider);
                            }

                            // This returns null unless the provider starts with the title
                            // keywords. Otherwise it returns the words after the title or year,
                            // with numeric words dropped, and these update the converter's
                            // weighted list.
                            List<string> newKeywords = ServiceUtililty.ExtractNewRubbishList(converter.MovieTitleKeywords, wordList);
                            if (newKeywords != null)
                            {
                                ServiceUtililty.RemoveEmptyStrings(newKeywords);
                                converter.WeightedWordList.UpdateListNew(newKeywords);
                            }
                        }
                    }
                    
                    int result = -1;
                    // With no title, result stays -1 and nothing is tracked.
                    if (converter.MovieTitle != null)
                    {
                        // The comparison is strictly greater-than, so on a tie the earliest entry
                        // wins.
                        result = ServiceUtililty.GetBestRelevantEntry(relevance);
                    }
                                    
                    subtitleTrackedSuccessfully = result > -1;
                    if (subtitleTrackedSuccessfully)
                    {
                        subInfo = new SubtitleInformation(subtitleList[result].Source, subtitleList[result].Provider, subtitleList[result].CDs.ToString(), subtitleList[result].DownloadLink, subtitleList[result].Link);
                        trackedSubtitleRelevance = relevance[result];
                    }

                    return subtitleTrackedSuccessfully;
                }
            }

            // Reached when conversion fails or when no entries were gathered.
            convertFailure = true;
            //no data
            FireThreadReadyEvent("Podnapisi.net"); //just in case this is the last thread to finish
            FireThreadReadyEvent("SubtitleSource.org"); //just in case this is the last thread to finish
            FireThreadReadyEvent("OpenSubtitles.org"); //just in case this is the last thread to finish

            return subtitleTrackedSuccessfully = false;
        }

        /// <summary>
        /// Raised only from the calling thread, between the stages of the search.
        /// </summary>
        public delegate void StatusChangedEvent(string status);
        public event StatusChangedEvent StatusChangedEventHandler;
        private void fireStatusChangedEvent(string status)
        {
            if (StatusChangedEventHandler != null)
            {
                StatusChangedEventHandler(status);
            }
        }
    }
}
