/*
 * Scrapes IMDb's find page for titles, links and years. Each method that downloads a page appends
 * the search string to the find URL, fetches it through HTMLTextDownloader, and runs IndexOf on a
 * lowercase copy, then slices the original text at the same offsets so results keep their casing.
 * A page containing "no matches" gives no result. A results list is told apart from a direct
 * redirect to a title page by the page title or by a section heading. The list builders hand a
 * running position to the private GetSubList overloads, which walk numbered entries up to the
 * table's closing tag, and mark where exact matches begin with a "!exc:" entry that
 * RemoveExactMatchesMarker strips out.
 */
using System;
using System.Collections.Generic;
using HTMLUtilities;
using MireNex.MovieStructure;

namespace MireNex
{
    /// <summary>
    /// This class concerns itself with parsing a title from IMDb's search engine.
    /// </summary>
    public static class IMDbSearchParser
    {
        /// <summary>
        /// Fetches the title of a movie from a search string. This search string will first be sent to IMDb's database
        /// using IMDb's own search syntax. The return title will be the first entry of the search returns. Initial
        /// match is used.
        /// </summary>
        /// <param name="searchString">The movie whose title to fetch</param>
        /// <returns></returns>
        public static string GetBestTitle(string searchString)
        {
            // The search string goes into the query as given; only FetchIMDbTitleURLsList runs it
            // through CharacterMapping first.
            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            // Offsets found in this copy are used to slice fullText, so the code relies on the two
            // strings lining up character for character.
            string fullTextToLower = fullText.ToLower();

            if (fullTextToLower.Contains("no matches"))
            {
                return null;
            }

            // Adding 7 skips "<title>" itself: if the tag starts at index 100, the title text
            // starts at 107.
            int p1 = fullTextToLower.IndexOf("<title>") + 7;
            int p2 = fullTextToLower.IndexOf("</title>", p1);

            string titleString = fullText.Substring(p1, p2 - p1);
            
            // A search-page title means IMDb showed a result list; any other title means it
            // redirected straight to a single title page, whose title is returned as it stands.
            if (titleString.ToLower().Contains("imdb search") || titleString.ToLower().Contains("imdb title search"))
            {
                // Adding 14 first means a missing marker gives 13, so the check below tests
                // against 14.
                p1 = fullTextToLower.IndexOf("popular titles") + 14;

                // If no result return null.
                if (p1 < 14)
                {
                    return null;
                }

                // The "br>1." marker points at the first numbered entry; with the same +5 offset a
                // miss gives 4.
                p1 = fullTextToLower.IndexOf("br>1.", p1) + 5;

                // If no result return null.
                if (p1 < 5)
                {
                    return null;
                }

                // The sequence ;"> closes the link's attribute just before the visible text;
                // skipping its 3 characters and reading up to the next '<' yields the first
                // entry's title.
                p1 = fullTextToLower.IndexOf(";\">", p1) + 3;
                p2 = fullTextToLower.IndexOf('<', p1);


                return fullText.Substring(p1, p2 - p1);
            }

            else
            {
                return titleString;
            }
        }

        /// <summary>
        /// Works like GetBestTitle, but looks under three possible section headings and returns the
        /// entry text with its year, such as "Heat (1995)".
        /// </summary>
        public static string GetBestTitleWithYear(string searchString)
        {
            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextToLower = fullText.ToLower();

            if (fullTextToLower.Contains("no matches"))
            {
                return null;
            }

            int p1 = fullTextToLower.IndexOf("<title>") + 7;
            int p2 = fullTextToLower.IndexOf("</title>", p1);

            string titleString = fullText.Substring(p1, p2 - p1);

            if (titleString.ToLower().Contains("imdb search") || titleString.ToLower().Contains("imdb title search"))
            {
                // Headings are tried in order: popular titles, then approximate matches, then
                // exact matches; the first one found sets where the entry search starts.
                int titleFinder = fullTextToLower.IndexOf("popular titles");

                // If no result...
                if (titleFinder == -1)
                {
                    titleFinder = fullTextToLower.IndexOf("titles (approx");
                    // If no result...
                    if (titleFinder == -1)
                    {
                        titleFinder = fullTextToLower.IndexOf("titles (exact");
                        // If no result return null.
                        if (titleFinder == -1)
                        {
                            return null;
                        }
                    }
                }
                
                // 14 is the length of "popular titles" and also of "titles (approx"; from "titles
                // (exact", which is 13 long, the start lands one character further on.
                titleFinder += 14;
                // The position after the heading is kept here because the next line overwrites
                // titleFinder, and the fallback marker search must start from the same place.
                int titleFinderEnd = titleFinder;
                titleFinder = fullTextToLower.IndexOf("br>1.", titleFinder);
                
                if (titleFinder < 0)
                {
                    // Some entries put the number right after a cell attribute instead of after a
                    // line break, so this second marker form is tried before giving up.
                    titleFinder = fullTextToLower.IndexOf("top\">1.", titleFinderEnd);
                    if (titleFinder < 0)
                    {
                        return null;
                    }
                }

                titleFinder += 5;
                titleFinder = fullTextToLower.IndexOf(";\">", titleFinder) + 3;
                // The end is found in two steps: first past the '>' that ends the link, then one
                // past the following ')'. The slice covers the link text, "</a>" and the year, and
                // removing "</a>" turns Heat</a> (1995) into Heat (1995).
                int titleFinder2 = fullTextToLower.IndexOf('>', titleFinder) + 1;
                titleFinder2 = fullTextToLower.IndexOf(')', titleFinder2) + 1;

                return fullText.Substring(titleFinder, titleFinder2 - titleFinder).Replace("</a>", "");
            }

            else
            {
                return titleString;
            }
        }

        /// <summary>
        /// Reads the number between the last '(' and the next ')'. For "Heat (1995)", p1 is 6 and
        /// p2 is 10, so "1995" is parsed. Int32.Parse throws FormatException when the parentheses
        /// hold anything other than an integer.
        /// </summary>
        private static int GetYearOutOfTitle(string title)
        {
            int p1 = title.LastIndexOf('(') + 1;
            int p2 = title.IndexOf(')', p1);

            return Int32.Parse(title.Substring(p1, p2 - p1));
        }

        /// <summary>
        /// Collects every numbered entry in the first table after the heading, flags the ones
        /// followed by "(tv series)", and returns the entry with the latest year together with its
        /// flag.
        /// </summary>
        public static string GetBestTitleWithYear(string searchString, out bool isTVSeries)
        {
            // Assigned first so that each early null return leaves the flag false.
            isTVSeries = false;

            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextToLower = fullText.ToLower();

            if (fullTextToLower.Contains("no matches"))
            {
                return null;
            }

            int p1 = fullTextToLower.IndexOf("<title>") + 7;
            int p2 = fullTextToLower.IndexOf("</title>", p1);

            string titleString = fullText.Substring(p1, p2 - p1);

            if (titleString.ToLower().Contains("imdb search") || titleString.ToLower().Contains("imdb title search"))
            {
                int titleFinder = fullTextToLower.IndexOf("popular titles");
                // If no result...
                if (titleFinder == -1)
                {
                    titleFinder = fullTextToLower.IndexOf("titles (approx");
                    // If no result...
                    if (titleFinder == -1)
                    {
                        titleFinder = fullTextToLower.IndexOf("titles (exact");
                        // If no result return null.
                        if (titleFinder == -1)
                        {
                            return null;
                        }
                    }
                }

                titleFinder += 14;
                // The scan is bounded by the table's closing tag: tableSize is the count passed to
                // IndexOf, so markers past the table are never matched.
                int tableEnd = fullTextToLower.IndexOf("</table>", titleFinder);
                int tableSize = tableEnd - titleFinder;
                // entryNumber is incremented inside the loop condition, so the markers searched
                // for are "br>1.", "br>2." and so on, and the loop stops at the first missing
                // number.
                int entryNumber = 1;
                List<KeyValuePair<string, bool>> candidateTitles = new List<KeyValuePair<string, bool>>();

                //Collect the candidate titles
                while (((titleFinder = fullTextToLower.IndexOf("br>" + entryNumber++ + ".", titleFinder, tableSize)) > -1))
                {
                    titleFinder = fullTextToLower.IndexOf(";\">", titleFinder) + 3;
                    int titleFinder2 = fullTextToLower.IndexOf('>', titleFinder) + 1;
                    titleFinder2 = fullTextToLower.IndexOf(')', titleFinder2) + 1;
                    // An entry counts as a TV series when "(tv series)" appears within the 25
                    // characters after its closing parenthesis.
                    candidateTitles.Add(new KeyValuePair<string, bool>(fullText.Substring(titleFinder, titleFinder2 - titleFinder).Replace("</a>", ""), 
                                        (fullTextToLower.IndexOf("(tv series)", titleFinder2, 25) > -1)));
                    // The next marker is looked for in what is left of the table.
                    tableSize = tableEnd - titleFinder;
                }

                //Select the best candidate (the most recent one for now)
                if (candidateTitles.Count == 0)
                {
                    return null;
                }

                // Only a strictly later year replaces the current best, so ties go to the
                // earlier-listed entry. With the years 1995, 2001, 2001, index 1 wins.
                // GetYearOutOfTitle is called on each candidate, so one entry without a numeric
                // year makes the whole call throw.
                int bestCandidate = 0;
                int bestDate; int candidateDate;

                KeyValuePair<string, bool> entry = candidateTitles[0];
                bestDate = GetYearOutOfTitle(entry.Key);

                for (int i = 1; i < candidateTitles.Count; i++)
                {
                    entry = candidateTitles[i];
                    candidateDate = GetYearOutOfTitle(entry.Key);

                    if (bestDate < candidateDate)
                    {
                        bestCandidate = i;
                        bestDate = candidateDate;
                    }
                }
                
                isTVSeries = candidateTitles[bestCandidate].Value;
                return candidateTitles[bestCandidate].Key;
            }

            else
            {
                return titleString;
            }
        }



        /// <summary>
        /// Fetches the IMDb link of a movie from a search string. This search string will first be sent to IMDb's database
        /// using IMDb's own search syntax. The return link will be the first entry of the search returns. If no result
        /// is found, return null.
        /// </summary>
        /// <param name="searchString">The movie whose year to fetch</param>
        /// <returns></returns>
        public static string GetIMDbLinkOfBestTitle(string searchString)
        {
            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextToLower = fullText.ToLower();

            if (fullTextToLower.Contains("no matches"))
            {
                return null;
            }

            int p1 = fullTextToLower.IndexOf("<title>") + 7;
            // Here the title is read up to the next '<' rather than to "</title>", and the
            // search-page test below uses case-insensitive StartsWith.
            int p2 = fullTextToLower.IndexOf('<', p1);
            string titleString = fullText.Substring(p1, p2 - p1);

            if (titleString.StartsWith("IMDb Search", StringComparison.CurrentCultureIgnoreCase) ||
                titleString.StartsWith("imdb title search", StringComparison.CurrentCultureIgnoreCase))
            {
                // Each fallback adds its own offset and compares against that offset to spot a
                // miss: if "popular titles" is absent, -1 + 14 gives 13, which is below 14. The
                // exact-match heading then gives 11 on a miss, and the approximate one gives 12,
                // and both are tested the same way.
                p1 = fullTextToLower.IndexOf("popular titles") + 14;

                // If no result discard the first condition.
                if (p1 < 14)
                {
                    p1 = fullTextToLower.IndexOf("les (exact matches") + 12;
                }

                // If no result discard the second condition.
                if (p1 < 12)
                {
                    p1 = fullTextToLower.IndexOf("approx matches") + 13;
                }

                // If no result discard the third condition - return the movie URL.
                if (p1 < 13)
                {
                    // With no section heading, the address is taken from the canonical link: skip
                    // past ="canonical" and return the next quoted value.
                    p1 = fullTextToLower.IndexOf("=\"canonical\"") + 12;
                    p1 = fullTextToLower.IndexOf('"', p1) + 1;
                    p2 = fullTextToLower.IndexOf('"', p1);
                    
                    return fullText.Substring(p1, p2 - p1);
                }

                // The first link into /title/ after the chosen heading is taken as the best match.
                p1 = fullTextToLower.IndexOf("a href=\"/title/", p1);

                // If no result return null.
                if (p1 < 0)
                {
                    return null;
                }

                // 15 is the length of the a href="/title/ prefix, so p1 now points at the title
                // id.
                p1 += 15;
                p2 = fullTextToLower.IndexOf('"', p1) - 1;

                return "http://www.imdb.com/title/" + fullText.Substring(p1, p2 - p1) + "/";
            }

            else
            {
                // This branch takes the first href after the canonical link mark, the title
                // page's own address, as it stands.
                p1 = fullTextToLower.IndexOf("href=\"", fullTextToLower.IndexOf("=\"canonical\"") + 12) + 6;
                int p3 = fullTextToLower.IndexOf('"', p1);
                return fullText.Substring(p1, p3 - p1);
            }
        }


        /// <summary>
        /// Fetches the movie title and IMDb link of a movie from a search string. This search string will first be sent to IMDb's database
        /// using IMDb's own search syntax. The return title and link will be the first entry of the search returns. The year
        /// is a format of "YYYY".
        /// </summary>
        /// <param name="searchString">The movie to fetch the title and link</param>
        /// <param name="movieTitle">A string that will be filled with the found title</param>
        /// <param name="year">A string that will be filled with the found year</param>
        /// <returns></returns>
        public static string GetIMDbLinkOfFirstResult(string searchString, out string movieTitle, out string year)
        {
            // Both outputs start as null, so they stay null on a null return and also when the
            // canonical address of a redirected page is returned.
            year = movieTitle = null;

            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextToLower = fullText.ToLower();

            if (fullTextToLower.Contains("no matches"))
            {
                return null;
            }

            // Only the popular-titles section is consulted here; without it the page is taken to
            // be a single title page.
            int p1 = fullTextToLower.IndexOf("popular titles") + 14;
            int p2;

            // If no result get the movie URL
            if(p1 < 14)
            {
                p1 = fullTextToLower.IndexOf("=\"canonical\"") + 12;
                p1 = fullTextToLower.IndexOf('"', p1) + 1;
                p2 = fullTextToLower.IndexOf('"', p1);

                return fullText.Substring(p1, p2 - p1);
            }

            p1 = fullTextToLower.IndexOf("a href=\"/title/", p1);

            // If no result return null.
            if (p1 < 0)
            {
                return null;
            }

            p1 += 15;
            p2 = fullTextToLower.IndexOf('"', p1) - 1;

            // The path is kept relative here and the host is prepended on return.
            string link = "title/" + fullText.Substring(p1, p2 - p1) + "/";

            // The title and year come from the first numbered entry: skip "br>1.", then the
            // 4-character '; "> sequence, read up to '<', then take the four characters after the
            // next '('. The year is read from the lowercase copy, which leaves digits unchanged.
            p1 = fullTextToLower.IndexOf("br>1.", p1) + 5;
            p1 = fullTextToLower.IndexOf("';\">", p1) + 4;
            p2 = fullTextToLower.IndexOf('<', p1);
            movieTitle = fullText.Substring(p1, p2 - p1);
            p1 = fullTextToLower.IndexOf('(', p1);
            year = fullTextToLower.Substring(p1 + 1, 4);

            return "http://www.imdb.com/" + link;
        }


        #region Get the Title

        /// <summary>
        /// Builds (display text, URL) pairs, with display text made of the title, a space and the
        /// year. Popular titles come first; then a "!exc:" marker and the exact matches follow when
        /// that section exists.
        /// </summary>
        public static List<Pair<string, string>> FetchIMDbTitleURLsList(string searchString)
        {
            List<Pair<string, string>> list = null;
            searchString = CharacterMapping.ReplaceSymbolsToHTMLCode(searchString);
            searchString = CharacterMapping.ReplaceCharsInIMDBSearchString(searchString);
            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextLower = fullText.ToLower();

            if (fullTextLower.Contains("no matches"))
            {
                return null;
            }

            int p1 = fullTextLower.IndexOf("popular titles") + 14;

            //Exact movie directed to page
            if (p1 < 14)
            {
                // The title comparison below is exact and case-sensitive. If the title matches
                // either search-page title, nothing is returned here, list stays null, and only
                // the exact-matches check that follows can fill it.
                p1 = fullTextLower.IndexOf("<title>") + 7;
                int p2 = fullTextLower.IndexOf('<', p1);
                string movieTitle = fullText.Substring(p1, p2 - p1);

                // Happens when an exact result was found.
                if (movieTitle != "IMDb Search" && movieTitle != "IMDb Title Search")
                {
                    // Search html title
                    p1 = fullTextLower.IndexOf("=\"canonical\"", p1) + 12;
                    p1 = fullTextLower.IndexOf('"', p1) + 1;
                    p2 = fullTextLower.IndexOf('"', p1);
                    return new List<Pair<string, string>>()
                    {
                        new Pair<string,string>(movieTitle, fullText.Substring(p1, p2 - p1))
                    };
                }
            }
            //Parse list of possible movies
            else
            {
                list = new List<Pair<string, string>>();
                // GetSubList moves p1 forward through ref, but p1 is reassigned by the
                // exact-matches search just below.
                list.AddRange(GetSubList(fullText, fullTextLower, ref p1));
            }

            // 21 is the length of "titles (exact matches", so a missing heading gives 20 and fails
            // the test below.
            p1 = fullTextLower.IndexOf("titles (exact matches") + 21;
            if (p1 >= 21)
            {
                if (list == null)
                {
                    list = new List<Pair<string, string>>();
                }

                // The marker has an empty URL and marks where exact matches start.
                // RemoveExactMatchesMarker finds it by its "!exc:" prefix.
                list.Add(new Pair<string, string>("!exc: Exact Matches", ""));
                list.AddRange(GetSubList(fullText, fullTextLower, ref p1));
            }

            // Returns null when the page is a search page that has neither section.
            return list;
        }

        /// <summary>
        /// Walks markers of the form "&gt;1.&lt;", "&gt;2.&lt;" and so on while they lie before the
        /// table's closing tag. If there is no closing tag, tableEnd is -1 and nothing is
        /// collected. Each entry gives its link, a title with character codes replaced through
        /// CharacterMapping, and the four characters after the next '(' as its year.
        /// </summary>
        private static List<Pair<string, string>> GetSubList(string htmlText, string htmlTextLower, ref int p1)
        {
            List<Pair<string, string>> possibleMoviesTitles = new List<Pair<string, string>>();
            int entryNumber = 1;
            int tableEnd = htmlTextLower.IndexOf("</table>", p1);
            while (((p1 = htmlTextLower.IndexOf(">" + entryNumber++ + ".<", p1)) > -1) &&
                 (p1 < tableEnd))
            {
                // Moves past the number marker before looking for the entry's link.
                p1 = p1 + 5;
                p1 = htmlTextLower.IndexOf("a href=\"", p1) + 8;
                int p2 = htmlTextLower.IndexOf('"', p1);
                string movieURL = htmlText.Substring(p1, p2 - p1);

                p1 = htmlTextLower.IndexOf("';\">", p1) + 4;
                p2 = htmlTextLower.IndexOf('<', p1);
                // The title runs from after the 4-character '; "> sequence up to the next '<'.
                string movieTitle = new CharacterMapping().ParseForCharCodesAndReplace(htmlText.Substring(p1, p2 - p1));

                p1 = htmlTextLower.IndexOf('(', p1);

                string year = htmlTextLower.Substring(p1 + 1, 4);

                possibleMoviesTitles.Add(new Pair<string, string>(movieTitle + " " + year,
                                                                                        "http://www.imdb.com" + movieURL));
            }

            return possibleMoviesTitles;
        }

        /// <summary>
        /// Same walk as the other overload, but it adds each year as an int to the caller's
        /// yearList and leaves it out of the display text. When the entry's own text mentions
        /// "original title", every "aka " is removed from its title.
        /// </summary>
        private static List<Pair<string, string>> GetSubList(string htmlText, string htmlTextLower, ref int p1, ref List<int> yearList)
        {
            List<Pair<string, string>> possibleMoviesTitles = new List<Pair<string, string>>();
            int entryNumber = 1;
            int tableEnd = htmlTextLower.IndexOf("</table>", p1);
            // The first marker is checked before the loop, so an empty section adds nothing. After
            // that, each pass finds the next marker itself.
            p1 = htmlTextLower.IndexOf(">" + entryNumber++ + ".<", p1);
            bool end = false;
            if(p1 > -1)
            do
            {
                p1 = p1 + 5;
                p1 = htmlTextLower.IndexOf("a href=\"", p1) + 8;
                int p2 = htmlTextLower.IndexOf('"', p1);
                string movieURL = htmlText.Substring(p1, p2 - p1);

                p1 = htmlTextLower.IndexOf("';\">", p1) + 4;
                p2 = htmlTextLower.IndexOf('<', p1);
                string movieTitle = new CharacterMapping().ParseForCharCodesAndReplace(htmlText.Substring(p1, p2 - p1));


                p1 = htmlTextLower.IndexOf('(', p1);

                // Int32.Parse throws FormatException when the four characters after '(' are not
                // digits.
                yearList.Add(Int32.Parse(htmlTextLower.Substring(p1 + 1, 4)));
                // The entry's own text, from its year on, is searched for "original title" below.
                int entryRest = p1;

                // The next marker bounds this entry's text. If it is missing or lies past the
                // table, this entry is the last one and is bounded by tableEnd instead.
                int nextEntryPosition = htmlTextLower.IndexOf(">" + entryNumber++ + ".<", p1);
                if (nextEntryPosition < 0 || nextEntryPosition > tableEnd)
                {
                    nextEntryPosition = tableEnd;
                    end = true;
                }

                else 
                {
                    p1 = nextEntryPosition;
                }

                // The search covers only this entry's text, from its year up to the next entry or
                // the table end, so a later entry's "original title" cannot change this one.
                if (htmlTextLower.IndexOf("original title", entryRest, nextEntryPosition - entryRest) > -1)
                {
                    movieTitle = movieTitle.Replace("aka ", "");
                }

                possibleMoviesTitles.Add(new Pair<string, string>(movieTitle,
                                                                                        "http://www.imdb.com" + movieURL));
            }
            while(!end);

            return possibleMoviesTitles;
        }

        /// <summary>
        /// Returns bare titles with a separate list of int years. yearList gets one year per real
        /// entry and none for the "!exc:" marker, so the indexes of the two lists line up again
        /// only after RemoveExactMatchesMarker has run.
        /// </summary>
        public static List<Pair<string, string>> FetchIMDbTitleURLsList(string searchString, out List<int> yearList)
        {
            List<Pair<string, string>> list = null;
            yearList = null;
            searchString = CharacterMapping.ReplaceSymbolsToHTMLCode(searchString);
            searchString = CharacterMapping.ReplaceCharsInIMDBSearchString(searchString);
            string fullText = HTMLTextDownloader.GetHTMLText("http://www.imdb.com/find?s=all&q=" + searchString);
            string fullTextLower = fullText.ToLower();

            if (fullTextLower.Contains("no matches"))
            {
                yearList = null;
                return null;
            }

            int p1 = fullTextLower.IndexOf("popular titles") + 14;

            //Exact movie directed to page
            if (p1 < 14)
            {
                p1 = fullTextLower.IndexOf("<title>") + 7;
                int p2 = fullTextLower.IndexOf('<', p1);
                string movieTitle = fullText.Substring(p1, p2 - p1);

                // Happens when an exact result was found.
                if (movieTitle != "IMDb Search" && movieTitle != "IMDb Title Search")
                {
                    // Search html title
                    p1 = fullTextLower.IndexOf("=\"canonical\"", p1) + 12;
                    int p12 = fullTextLower.IndexOf('"', p1) + 1;
                    p2 = fullTextLower.IndexOf('"', p12);
                    // For a title page named like "Heat (1995)", the year comes from the last
                    // parentheses: p1 is 6 and the parsed year is 1995.
                    p1 = movieTitle.LastIndexOf('(') + 1;
                    int p3 = movieTitle.IndexOf(')', p1);
                    int year = Int32.Parse(movieTitle.Substring(p1, p3 - p1));

                    yearList = new List<Int32>();
                    yearList.Add(year);
                    // Remove(p1 - 1, 6) removes the '(', the four digits and the ')', so "Heat
                    // (1995)" becomes "Heat " with its trailing space. The URL here is sliced from
                    // the lowercase copy.
                    return new List<Pair<string, string>>()
                    {
                        new Pair<string,string>(movieTitle.Remove(p1 - 1, 6), fullTextLower.Substring(p12, p2 - p12))
                    };
                }
            }
            //Parse list of possible movies
            else
            {
                yearList = new List<Int32>();
                list = GetSubList(fullText, fullTextLower, ref p1, ref yearList);
            }

            p1 = fullTextLower.IndexOf("titles (exact matches") + 21;
            if (p1 >= 21)
            {
                if (list == null)
                {
                    list = new List<Pair<string, string>>();
                }

                if (yearList == null)
                {
                    yearList = new List<Int32>();
                }

                list.Add(new Pair<string, string>("!exc: Exact Matches", ""));
                list.AddRange(GetSubList(fullText, fullTextLower, ref p1, ref yearList));
            }

            return list;
        }

        public static void RemoveExactMatchesMarker(ref List<Pair<string, string>> urlsList)
        {
            // The loop runs backward so that RemoveAt does not shift the entries still to be
            // visited.
            for (int i = urlsList.Count - 1; i >= 0 ; i--)
            {
                if (urlsList[i].Item1.StartsWith("!exc:"))
                {
                    urlsList.RemoveAt(i);
                }
            }
        }

        #endregion

    }
}
