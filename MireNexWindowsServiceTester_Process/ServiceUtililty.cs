using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MireNex;
using MireNex.MovieStructure;
using MireNex.Podnapisi;
using System.IO;

namespace MireNexWindowsServiceTester_Process
{
    /// <summary>
    /// This class will contain all functions used by the various other classes
    /// </summary>
    public static class ServiceUtililty
    {
        /// <summary>
        /// Gets the immediate parent directory from a given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetParentDirectory(string path)
        {
            // Backslash is the only separator recognised; a path with forward slashes is not
            // split. For "C:\a\b\file.avi" the last backslash precedes the file name.
            int endLineIndex = path.LastIndexOf('\\');
            // Searches backwards from just before the last backslash, so the result is the folder
            // directly holding the file. With only one backslash this returns -1 and the substring
            // starts at index 0. With none, endLineIndex - 1 is -2 and LastIndexOf throws.
            int startLineIndex = path.LastIndexOf('\\', endLineIndex - 1);

            // For "C:\a\b\file.avi" the two indexes are 4 and 6, giving "b".
            return path.Substring(startLineIndex + 1, endLineIndex - startLineIndex - 1);
        }

        /// <summary>
        /// Determines whether [has parent directory] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if [has parent directory] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasParentDirectory(string path)
        {
            // True as soon as one backslash exists, even when it is the leading one of a bare
            // drive root.
            return path.LastIndexOf('\\') > -1;
        }

        /// <summary>
        /// Gets the full path of the parent directory from a given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetFullParentDirectory(string path)
        {
            int i = path.LastIndexOf('\\');
            // Throws when the path has no backslash, because LastIndexOf returns -1 and Substring
            // rejects a negative length; call HasParentDirectory first.
            return path.Substring(0, i);
        }

        /// <summary>
        /// Counts the total periods in a string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static int PeriodsCount(string s)
        {
            int result = 0;

            foreach (var c in s)
            {
                if (c.Equals('.')) result++;
            }

            return result;
        }

        /// <summary>
        /// Gets the pure filename from path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetFilename(string path)
        {
            int i = path.LastIndexOf('\\');
            // With no backslash, i is -1 and the whole string comes back unchanged.
            return path.Substring(i + 1);
        }

        /// <summary>
        /// Matches and removes all common string entries for two string lists. Returns a list of matched strings.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="subtractor">The subtractor.</param>
        /// <returns></returns>
        public static List<string> MatchAndRemove(List<string> items, List<string> subtractor)
        {
            // Indexes are collected first and removed afterwards, because removing while the
            // foreach runs would invalidate the enumerator.
            List<int> indexList = new List<int>();
            int n = 0;

            foreach (string s in items)
            {
                if (subtractor.Contains(s))
                {
                    indexList.Add(n);
                }
                n++;
            }

            List<string> rubbish = new List<string>();

            // Removal runs from the highest index down so earlier removals never shift the indexes
            // still waiting. The returned list is therefore in reverse order of appearance.
            for (int i = indexList.Count - 1; i >= 0; i--)
            {
                rubbish.Add(items[indexList[i]]);
                // Mutates the caller's list: every element found in subtractor is taken out,
                // duplicates included.
                items.RemoveAt(indexList[i]);
            }

            return rubbish;
        }

        /// <summary>
        /// Detects if any parsed string on a string list is a year.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        /// <returns></returns>
        public static int DetectYear(List<string> wordList)
        {
            //Checks to see if a phrase given is a year
            for (int i = 0; i < wordList.Count; i++)
            {
                int result;
                if (wordList[i].Length == 4)
                {
                    // Only exact four-character numeric words count, so "1999" matches but
                    // "(1999)" does not.
                    if (int.TryParse(wordList[i], out result))
                    {
                        if (result > 1920)
                        {
                            // Accepted range is 1921 up to and including the current year; a word
                            // dated next year is not treated as a year.
                            if (result < System.DateTime.Now.Year + 1)
                            {
                                // Returns the index of the first year found, not the year value;
                                // -1 means no year.
                                return i;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Strings all the words in a word list to Lower.
        /// </summary>
        /// <param name="items">The items.</param>
        public static void StringListToLower(List<string> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i] = items[i].ToLower();
            }
        }

        /// <summary>
        /// Fetches a sub list of strings from a list using a start index.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public static List<string> FetchListFromIndex(List<string> items, int index)
        {
            List<string> newList = new List<string>();

            // An index at or past Count yields an empty list rather than throwing.
            for (int i = index; i < items.Count; i++)
            {
                int result;
                // Purely numeric words such as years or episode numbers are dropped from the
                // returned list.
                if (!int.TryParse(items[i], out result))
                {
                    newList.Add(items[i]);
                }
            }

            return newList;
        }

        /// <summary>
        /// Checks all the words on the keyword list to find the X index of the first rubbish word to occur on the list. (first one occuring = lowest index)
        /// </summary>
        /// <param name="keywordList">The keyword list.</param>
        /// <param name="rubbishWordList">The rubbish word list.</param>
        /// <returns></returns>
        public static int GetFirstRubbishWordIndex(List<string> keywordList, List<string> rubbishWordList)
        {
            for (int i = 0; i < keywordList.Count; i++)
            {
                if (rubbishWordList.Contains(keywordList[i]))
                {
                    return i;
                }
            }
            return -1; //No rubbish words found
        }

        /// <summary>
        /// Adds the new words to list if any strings on the source exists on the destination list.
        /// </summary>
        /// <param name="source">The source list.</param>
        /// <param name="dest">The destination list.</param>
        public static void AddNewWordsToListIfAny(List<string> source, List<string> dest)
        {
            foreach (string s in source)
            {
                if (!dest.Contains(s))
                {
                    dest.Add(s);
                }
            }
        }

        /// <summary>
        /// Gets the single phrase from indivisual words in a list of strings.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        /// <returns></returns>
        public static string GetPhraseFromWordList(List<string> wordList)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string s in wordList)
            {
                // Each word gets a trailing space, and the last one is trimmed below, so ["a","b"]
                // becomes "a b".
                sb.Append(s + " ");
            }

            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1); //remove whitespace at end of string
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes the empty strings from a word list.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        public static void RemoveEmptyStrings(List<string> wordList)
        {
            // Contains is a quick test so lists without empty strings skip the index scan.
            if (wordList.Contains(""))
            {
                List<int> rubbishIndex = new List<int>();
                for (int i = 0; i < wordList.Count; i++)
                {
                    if (wordList[i].Equals(""))
                    {
                        rubbishIndex.Add(i);
                    }
                }

                // Reverse order keeps the recorded indexes valid while removing.
                for (int i = rubbishIndex.Count - 1; i >= 0; i--)
                {
                    wordList.RemoveAt(rubbishIndex[i]);
                }
            }
        }

        /// <summary>
        /// Removes the parenthesis from a string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static string RemoveParenthesis(string text)
        {
            return text.Replace("(", "").Replace(")", "");
        }

        /// <summary>
        /// Removes the IMDb release year from movie title from IMDb api format.
        /// </summary>
        /// <param name="movieTitle">The movie title.</param>
        /// <param name="year">The year.</param>
        /// <returns>Clean movie title in reguards to IMDb year fromat</returns>
        public static string RemoveIMDbYearFromMovieTitle(string movieTitle, out string year)
        {
            if (movieTitle.Contains('('))
            {
                int index = movieTitle.LastIndexOf('(');
                // Assumes "(yyyy)" or "(yyyy/..." after the last '('. A '(' within five chars of
                // the end holds no year, and the title comes back untouched.
                char charAfterYear = index + 5 < movieTitle.Length ? movieTitle[index + 5] : ' ';
                if (charAfterYear.Equals(')'))
                {
                    year = movieTitle.Substring(index + 1, 4);
                    // index - 1 also drops the space before the bracket, so "Title (1999)" gives
                    // "Title". A '(' at position 0 would make the length -1 and throw.
                    return movieTitle.Substring(0, index - 1);
                }
                else if (charAfterYear.Equals('/'))
                {
                    // Takes up to the first ')' in the string, so "(1999/I)" yields "1999/I".
                    year = movieTitle.Substring(index + 1, movieTitle.IndexOf(')') - index - 1);
                    return movieTitle.Substring(0, index - 1);
                }
            }

            // When no year pattern matches, the out value is null and the title comes back
            // untouched.
            year = null;
            return movieTitle;
        }

        /// <summary>
        /// Splits a text into a list of logical strings words, with firstBadCharIndex being the index of the first encountered char that looks like a release group.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="firstBadCharIndex">First index of the bad char.</param>
        /// <returns></returns>
        public static List<string> SplitText(string text, out int firstBadCharIndex)
        {
            firstBadCharIndex = -1;

            if (text.Equals(""))
            {
                // Empty input returns null, not an empty list, so callers must check for it.
                return null;
            }

            List<char> badChars = new List<char> { '-', '[', ']' };

            string endWord = "";
            int i, j;
            // The first pass walks characters only until the first '-', '[' or ']', keeping the
            // word in progress at that point.
            for (i = 0; i < text.Length; i++)
            {
                for (j = 0; j < badChars.Count; j++)
                {
                    if (text[i] == badChars[j])
                    {
                        firstBadCharIndex = i;
                        break;
                    }
                }

                if (text[i] != ' ' && text[i] != '.')
                {
                    // Accumulates characters of the current word, so at a bad char endWord holds
                    // that word plus the bad char itself.
                    endWord += text[i];
                }
                else
                {
                    endWord = "";
                }

                if (firstBadCharIndex > -1)
                {
                    break;
                }
            }
            // Strips the bad char appended just above. endWord is empty when the text ends with a
            // separator and holds no bad char, as a file name cut before its extension does.
            if (endWord.Length > 0)
                endWord = endWord.Remove(endWord.Length - 1, 1); //remove last char of the word
            // A bad char right after a space or period ends no word, so the words before it give
            // the index.
            if (endWord.Length == 0 && firstBadCharIndex > -1)
                firstBadCharIndex = SplitText(text.Substring(0, firstBadCharIndex)).Count;

            // The same separators plus space and period are now used to split, so the bad chars
            // vanish from the word list.
            badChars.Add(' ');
            badChars.Add('.');

            List<string> wordList = new List<string>(text.Split(badChars.ToArray(), StringSplitOptions.RemoveEmptyEntries));

            for (i = 0; i < wordList.Count; i++)
            {
                if (endWord == wordList[i])
                {
                    // Reassigned from a character index to a word index: the position just after
                    // the word preceding the first bad char. For "Movie.2010-GRP" endWord is
                    // "2010", so the result is 2.
                    firstBadCharIndex = i + 1;
                    break;
                }
            }

            return wordList;
        }

        /// <summary>
        /// Splits a text into a list of logical strings.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static List<string> SplitText(string text)
        {
            // Same separator set as the two-argument overload, without tracking any release-group
            // position.
            return new List<string>(text.Split(new char[] { ' ', '.', '-', '[', ']' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Removes the duplicates from a string list.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        public static void RemoveDuplicates(List<string> wordList)
        {
            //Remove duplicates
            //This has to check the entire list and not just from the last
            //to the first (another list compared to duplicatesList is needed)
            List<int> duplicates = new List<int>();
            // The first occurrence of each word is kept; only later copies are recorded.
            for (int i = 0; i < wordList.Count; i++)
            {
                for (int j = i + 1; j < wordList.Count; j++)
                {
                    if (wordList[i].Equals(wordList[j]))
                    {
                        // A word seen three times would be found from both earlier copies, so each
                        // index is added once.
                        if (!duplicates.Contains(j))
                        {
                            duplicates.Add(j);
                        }
                    }
                }
            }

            // Sorting lets the reverse loop remove from the highest index down.
            duplicates.Sort();

            for (int i = duplicates.Count - 1; i >= 0; i--)
            {
                wordList.RemoveAt(duplicates[i]);
            }
        }

        /// <summary>
        /// Removes any found TV series episode subtitle entries that does not match the organised filename.
        /// </summary>
        /// <param name="subList">The sub list.</param>
        /// <param name="seriesTitle">The series title.</param>
        public static void RemoveUnmatchingEpisodesFromSubtitleList(List<MovieNodeEntry> subList, string seriesTitle)
        {
            List<int> entryIndexes = new List<int>();

            // The episode number is compared across both names; a subtitle whose number differs
            // from the file's is dropped.
            int iEpisode = FilenameToMovieTitleConverter.ExtractEpisodeNumber(seriesTitle);
            for (int i = 0; i < subList.Count; i++)
            {
                int iNext = FilenameToMovieTitleConverter.ExtractEpisodeNumber(subList[i].Provider);
                if (iEpisode != iNext)
                {
                    entryIndexes.Add(i);
                }
            }

            for (int i = entryIndexes.Count - 1; i >= 0; i--)
            {
                subList.RemoveAt(entryIndexes[i]);
            }
        }

        /// <summary>
        /// Calculates the relevance of word lists designated in order of importance.
        /// Word list must be pre-processed to contain only clean and relative words to each other else results may be impercice if lines wheren't doe correctly before hand.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        /// <param name="wordListToMatch">The word list to match.</param>
        /// <returns></returns>
        public static float CalculateRelevance(List<string> wordList, List<string> wordListToMatch)
        {
            int wordMatched = 0;
            foreach (string s in wordListToMatch)
            {
                // Matches are counted over the words being scored, so a candidate whose words all
                // occur in wordList scores 100 before the penalty.
                if (wordList.Contains(s))
                {
                    wordMatched++;
                }
            }

            // An empty wordListToMatch divides zero by zero and gives NaN. NaN never beats another
            // value in GetBestRelevantEntry.
            float x = (float)wordMatched / wordListToMatch.Count;
            x *= 100;
            // The integer difference is computed before dividing, so each extra or missing word
            // costs 0.01. Example: 3 of 4 matched with 10 reference words gives 75 - 0.06 = 74.94.
            x -= Math.Abs((wordList.Count - wordListToMatch.Count) / 100f); //make up for differences in # of entries by taking away a percentage

            return x; //a poor design algorithm perhaps but it can help eliminate uneccasry correct entries 
        }

        /// <summary>
        /// Extracts the new rubbish list from the differences between 2 supplied pure form title strings, reques a rubbish title and a perfectly matching title.
        /// Note: Providing none rubbish titles will cause the function to do absoluetly nothing.
        /// </summary>
        /// <param name="movieTitleKeywords">The movie title keywords.</param>
        /// <param name="newKeywords">The new keywords.</param>
        /// <returns></returns>
        public static List<string> ExtractNewRubbishList(List<string> movieTitleKeywords, List<string> newKeywords)
        {
            //In-case keywords are greater or eqaul in count to the subtitle one.
            if (newKeywords.Count < movieTitleKeywords.Count)
            {
                // Returns null when the candidate is shorter than the known title, since it cannot
                // carry any extra words.
                return null;
            }

            for (int i = 0; i < movieTitleKeywords.Count; i++)
            {
                // Every title keyword must appear in the same position in the candidate, ignoring
                // case.
                if (!newKeywords[i].Equals(movieTitleKeywords[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return null; //these subtitles dont match what we have already investigated to be the true cause, do nothing
                }
            }

            int j = DetectYear(movieTitleKeywords);

            if (j > -1)
            {
                // A year that ends the title is followed by the new words.
                if (j == movieTitleKeywords.Count - 1)
                {
                    return ServiceUtililty.FetchListFromIndex(newKeywords, j + 1);
                }
            }

            // Only titles without a year reach the extraction below; titles with one before their
            // end end at the final null.
            if (j < 0)
            {
                j = DetectYear(newKeywords);
                if (j > -1)
                {
                    //fetch rest of newKeywords list starting from j
                    return FetchListFromIndex(newKeywords, j + 1);
                }
                else
                {
                    //fetch rest of newKeywords list starting from movieTitleKeywords.Count
                    return FetchListFromIndex(newKeywords, movieTitleKeywords.Count);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the index of one of the entries that has the best relevance
        /// </summary>
        /// <param name="relevance">The relevance list.</param>
        /// <returns></returns>
        public static int GetBestRelevantEntry(List<float> relevance)
        {
            // The sentinel sits below any realistic score, so the first entry always wins over it.
            // An empty list returns -1.
            float highestValue = -100000000f;
            int highestIndex = -1;

            for (int i = 0; i < relevance.Count; i++)
            {
                // Strict greater-than keeps the earliest entry on ties.
                if (relevance[i] > highestValue)
                {
                    highestValue = relevance[i];
                    highestIndex = i;
                }
            }

            return highestIndex;
        }

        /// <summary>
        /// Creates the directory if not exists.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns></returns>
        public static bool CreateDirectoryIfNotExists(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
                // True only when this call created the directory.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the redundant subtitle entries. 
        /// </summary>
        /// <param name="subtitleList">The subtitle list.</param>
        public static void RemoveRedundantSubtitleEntries(List<MovieNodeEntry> subtitleList)
        {
            //Remove subtitles that have rubbish data
            List<int> rubbishIndexes = new List<int>();
            for (int i = 0; i < subtitleList.Count; i++)
            {
                // Entries whose provider is empty or the placeholder "n/a" carry no name to score,
                // so they are removed before matching.
                if (subtitleList[i].Provider.Equals("") || subtitleList[i].Provider.Equals("n/a"))
                {
                    rubbishIndexes.Add(i);
                }
            }
            for (int i = rubbishIndexes.Count - 1; i >= 0; i--)
            {
                subtitleList.RemoveAt(rubbishIndexes[i]);
            }
        }

        /// <summary>
        /// Checks if filename has a extension.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static bool HasExtension(string path)
        {
            // Only .avi and .mkv are recognised. The comparison is case-sensitive, so ".AVI"
            // fails.
            return path.EndsWith(".avi") || path.EndsWith(".mkv");
        }

        /// <summary>
        /// Gets the total directory depth of a full path when counting the amount of '\' characters on the string.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static int DirectoryDepth(string path)
        {
            int depth = 0;

            for (int i = 0; i < path.Length; i++)
            {
                // Counts every backslash, so a trailing backslash adds one to the depth.
                if (path[i].Equals('\\')) depth++;
            }

            return depth;
        }

        /// <summary>
        /// Splits the directories of a path down to individual directories in a list of strings
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static List<string> SplitDirectories(string path)
        {
            List<string> result = new List<string>();
            // Empty segments from doubled or leading backslashes are dropped.
            result.AddRange(path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            return result;
        }

        /// <summary>
        /// Moves a directory to supplements another directory (moves the folder it self that matches the given path).
        /// </summary>
        /// <param name="srcDir">The source directory.</param>
        /// <param name="destDir">The destination directory.</param>
        public static void MoveDirectory(string srcDir, string destDir, bool removeSrcDir)
        {
            //Get files
            string[] fileList = Directory.GetFiles(srcDir);

            //Modify new destDir path to supplement new folder creation
            destDir = destDir + "\\" + GetFilename(srcDir);
            // The copy lands in a new folder under destDir named after the source folder.
            CreateDirectoryIfNotExists(destDir);

            //Move files
            foreach (string s in fileList)
            {
                // File.Copy without overwrite throws if the file already exists at the
                // destination.
                File.Copy(s, destDir + "\\" + GetFilename(s));
            }

            //Move subfolders, each into its own folder under the new one
            foreach (string s in Directory.GetDirectories(srcDir))
                MoveDirectory(s, destDir, false);

            if (removeSrcDir)
            {
                // Source deletion happens only after every file has copied, so a failed copy
                // leaves the source intact.
                Directory.Delete(srcDir, true);
            }
        }
    }
}
