/*
 * Keeps a persistent list of junk words with hit counts in a semicolon-separated text file under
 * the common application data folder. When the file is missing or empty, the constructor seeds it
 * with fixed words at count 0. It then loads the file, sorts the entries by count, highest first,
 * and copies the words into WordList in the same order. UpdateList and UpdateListNew change only
 * the in-memory lists; after construction, only FlushList and DeleteList write the file.
 */
using System;
using System.Collections.Generic;
using MireNex;
using MireNex.MovieStructure;
using System.IO;

namespace MireNexWindowsServiceTester_Process
{
    public class WeightedSortWordList
    {
        private const String subDirName = "MireNex";
        /// <summary>
        /// The file path is built from this field in each constructor, so a change applies only to
        /// lists created afterwards.
        /// </summary>
        public static string PathToDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + subDirName;

        /// <summary>
        /// Holds the words in the same order as weightedWordList, so an index found here addresses
        /// the matching count there.
        /// </summary>
        List<string> finalWordList;

        public List<string> WordList { get { return finalWordList; } }

        List<Pair<string, int>> weightedWordList;
        string pathToFile;


        /// <summary>
        /// Prepares an initial weighted list and stores it in the common application data folder
        /// </summary>
        ///  
        private void PrepareInitialList()
        {
            // FileMode.Create makes a new file or truncates an existing empty one, and each seed
            // word is written as "word;0".
            FileStream fstream = new FileStream(pathToFile, FileMode.Create);
            StreamWriter writer = new StreamWriter(fstream);

            foreach (string preliminaryWord in preliminaryWordSet)
            {
                writer.WriteLine(preliminaryWord + ";" + '0');
            }

            writer.Flush();
            writer.Close();
            fstream.Close();

        }

        private string[] preliminaryWordSet = new string[] {  "dvdrip", "xvid", "eng", "ita",
                                                              "axxo", "klaxxon", "bluray", "hdtv",
                                                              "720p", "480p", "ddc", "fxg", 
                                                              "limited", "proper", "subzero", "subs",
                                                              "fxm", "cinefile", "x264", "edition"
                                                          };


        public WeightedSortWordList()
        {

            pathToFile = PathToDir + "\\weightedwordlist.wwl";


            // A zero-length file, as left behind by DeleteList, is reseeded too.
            if (!File.Exists(pathToFile) || new FileInfo(pathToFile).Length == 0)
            {
                if (!Directory.Exists(PathToDir))
                    Directory.CreateDirectory(PathToDir);

                PrepareInitialList();
            }

            weightedWordList = new List<Pair<string, int>>();

            using (FileStream fstream = new FileStream(pathToFile, FileMode.Open))
            using (StreamReader reader = new StreamReader(fstream))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                {
                    string[] pair = text.Split(';');
                    // Each line must be a word, ';' and an integer: a line without ';' throws
                    // IndexOutOfRangeException, and a non-numeric count throws FormatException.
                    weightedWordList.Add(new Pair<string, int>(pair[0], int.Parse(pair[1])));
                }
            }

            // Orders by count, highest first; List.Sort is not stable, so the order among equal
            // counts is not fixed.
            weightedWordList.Sort(new WeightedListComparer());

            // Built after sorting so that both lists share indices.
            finalWordList = new List<string>();

            foreach (Pair<string, int> itr in weightedWordList)
            {
                finalWordList.Add(itr.Item1);
            }


        }

        public void UpdateList(List<string> wordList)
        {
            int index;
            foreach (string word in wordList)
            {
                // Relies on the two lists sharing indices. A word repeated in the input is added
                // once and then counted, so ["foo","foo"] for an unknown foo ends at count 2.
                if ((index = finalWordList.FindIndex(item => item.Equals(word))) > -1)
                {
                    weightedWordList[index].Item2++;
                }
                else
                {
                    // New words are appended to both lists together to keep them aligned, and they
                    // stay unsorted until the file is loaded again.
                    finalWordList.Add(word);
                    weightedWordList.Add(new Pair<string, int>(word, 1));
                }
            }
        }

        /// <summary>
        /// Adds unknown words at count 1 but, unlike UpdateList, leaves the counts of known words
        /// unchanged.
        /// </summary>
        public void UpdateListNew(List<string> wordList)
        {
            foreach (string word in wordList)
            {
                if (finalWordList.FindIndex(item => item.Equals(word)) < 0)
                {
                    finalWordList.Add(word);
                    weightedWordList.Add(new Pair<string, int>(word, 1));
                }

            }
        }

        public void FlushList()
        {
            // Create truncates the file, so no line of a longer earlier list is left behind.
            FileStream fstream = new FileStream(pathToFile, FileMode.Create);
            StreamWriter writer = new StreamWriter(fstream);
            // Writes the entries in their current order: the sorted loaded ones first, then those
            // appended since.
            foreach (Pair<string, int> itr in weightedWordList)
            {
                writer.WriteLine(itr.Item1 + ";" + itr.Item2);
            }
            writer.Flush();
            writer.Close();
            fstream.Close();

        }

        public void DeleteList()
        {
            // Truncates the file to zero length and empties both lists; the next constructor then
            // reseeds the file.
            FileStream fstream = new FileStream(pathToFile, FileMode.Create);
            StreamWriter writer = new StreamWriter(fstream);

            writer.Close();
            weightedWordList = new List<Pair<string, int>>();
            finalWordList = new List<string>();
        }

        public class WeightedListComparer : IComparer<Pair<string, int>>
        {
            public int Compare(Pair<string, int> x, Pair<string, int> y)
            {
                // Larger counts sort first, and equal counts compare as 0.
                if (x.Item2 > y.Item2)
                {
                    return -1;
                }
                else if (x.Item2 < y.Item2)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
