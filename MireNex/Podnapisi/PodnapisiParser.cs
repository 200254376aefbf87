/*
 * Scrapes subtitle search results from podnapisi.net. GetList and GetListForTVSeries build a query
 * URL from the '+'-joined title and a numeric language id, load the page through the base GetHTML
 * into htmlText and htmlTextToLower, then walk the result table by string offsets, building one
 * MovieNodeEntry per row and setting searchResult. Both language tables are filled in the
 * constructor and are read by every search. GetDownloadLink makes its own request to resolve a
 * page URL into a download URL, and IsServerOnline pings the site root.
 */
using System;
using System.Collections.Generic;
using System.Net;
using HTMLUtilities;
using MireNex.MovieStructure;

namespace MireNex.Podnapisi {
    /// <summary>
    /// Parser for Podnapisi subtitle database.<br/>
    /// Result parsing occurs directly when method GetList() is called.
    /// </summary>
    public class PodnapisiParser : SubtitleParserModel {
        /// <summary>
        /// Available languages for searching
        /// </summary>
        private Dictionary<string, int> languageHash;
        /// <summary>
        /// Not all languages are taken directly from the languageHash map,
        /// some are broken and some are just the same as the ones in the
        /// languageHash map. Thats the reason for another map containing only
        /// "overflow" entries
        /// </summary>
        private Dictionary<string, string> languageCharMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="PodnapisiParser"/> class.
        /// </summary>
        /// <param name="searchMovie"></param>
        /// <param name="language"></param>
        /// <param name="providers"></param>
        public PodnapisiParser(string searchMovie, string language, List<string> providers)
            : base(searchMovie, language, providers) {
            // The base constructor has already run, so language is trimmed and lower-case and
            // providers are lower-case by the time these tables are built and later read.
            InitLanguageHash();
            InitLanguageCharMap();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PodnapisiParser"/> class.
        /// </summary>
        /// <param name="criteria"></param>
        public PodnapisiParser(SubtitleParserModelCriteria criteria)
            : this(criteria.SearchMovie, criteria.Language, criteria.Providers) {
        }

        /// <summary>
        /// Inits the language hash.
        /// </summary>
        private void InitLanguageHash() {
            // Configuration settings for some languages for podnapisi.net
            // when sending request string it uses this number rather than languages
            // string, defined lower alphabetically
            languageHash = new Dictionary<string, int>();
            // Keys are lower-case to match the base's lowered language; the value is what GetList
            // sends as the sJ query parameter.
            languageHash.Add("english", 2);
            languageHash.Add("albanian", 29);
            languageHash.Add("argentino", 14);
            languageHash.Add("belarus", 50);
            languageHash.Add("dutch", 23);
            languageHash.Add("italian", 9);
            languageHash.Add("spanish", 28);
        }

        /// <summary>
        /// Inits the language char map.
        /// </summary>
        private void InitLanguageCharMap() {
            // Keys are matched with StartsWith against the cut subtitle name, and a match replaces
            // the whole name with the value.
            languageCharMap = new Dictionary<string, string>();
            languageCharMap.Add("FranÃ§", "French Subtitles");
            languageCharMap.Add("ïº•ïº®ïº\u00A0ï»£", "Arabic Subtitles");
            languageCharMap.Add("SubtÃ\u00ADtulos en Esp", "Spanish Subtitles");
            languageCharMap.Add("Legendas em PortuguÄ™s bra", "Portuguese-Brazilian Subtitles");
            languageCharMap.Add("Legendas em Portu", "Portuguese Subtitles");
            languageCharMap.Add("TÃ¼rkÃ", "Turkish Subtitles");
            languageCharMap.Add("Ð\u00A0ÑƒÑ\u0081Ñ\u0081ÐºÐ¸Ðµ", "Russian Subtitles");
            languageCharMap.Add("Ð‘ÑŠÐ»Ð³Ð°Ñ€Ñ", "Bulgarian Subtitles");
            languageCharMap.Add("ÐœÐ°ÐºÐµÐ´Ð¾Ð", "Bulgarian Subtitles");
            languageCharMap.Add("Î•Î»Î»Î·Î½Î¹Î", "Greek Subtitles");
            languageCharMap.Add("æ—¥æœ¬ã\u0081®ã‚µã", "Japanese Subtitles");
            languageCharMap.Add("×›×ª×•×‘×™×•", "Hebrew Subtitles");
            languageCharMap.Add("ÄŒesk", "Czech Subtitles");
            languageCharMap.Add("Eesti", "Estonian Subtitles");
            languageCharMap.Add("í•œêµ\u00AD", "Korean Subtitles");
            languageCharMap.Add("ä¸\u00ADæ–‡å", "Chinese Subtitles");
        }

        /// <summary>
        /// Parses all data related to the searchString passed to Podnapisi.net<br/>
        /// Method returns all found subtitles without any filtering calculations.<br/>
        /// In instances when more than one search result is found,<br/>
        /// we read all titles from the list and propose them to the user.
        /// </summary>
        /// <returns>complete subtitle list including a movie title or an empty list with the possibleTitles map holding the
        /// different results</returns>
        public override List<MovieNodeEntry> GetList() {
            // Each field below is refilled once for every table row the loop reads.
            List<MovieNodeEntry> movieNodeResult;
            int position = 0;
            string movieLinkAddress;
            string movieTitle;
            string subtitleLinkAddress;
            string format;
            string downloadCount;
            string language;
            string languageFlagsPath;
            int downloaded;
            int endPosition;
            // Stays 0 when no language is given or no key matches, so the query then carries sJ=0.
            int languageID = 0;

            try {
                // An exact key wins; otherwise the first key met while enumerating that contains
                // the text is used, so "span" gives "spanish" and 28. TryGetValue has already
                // reset languageID to 0 when the exact lookup fails.
                if (this.language != "" && !languageHash.TryGetValue(this.language, out languageID)) {
                    foreach (KeyValuePair<string, int> pair in languageHash) {
                        if (pair.Key.Contains(this.language)) {
                            languageID = pair.Value;
                            break;
                        }
                    }
                }
                GetHTML(
                    "http://www.podnapisi.net/ppodnapisi/search?tbsl=1&asdp=0&sK=" +
                    searchMovie + "&sJ=" + languageID + "&sY=&sAKA=1");
            } catch (WebException) {
                // Only WebException is caught here, and the caller gets null rather than an empty
                // list.
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            movieNodeResult = new List<MovieNodeEntry>();

            // The table marker is found in the lower-case copy, but the row marker is searched in
            // the original text, so its case must match exactly.
            position = htmlTextToLower.IndexOf("table class=\"list first_column_title\"");
            if (position > -1)
                position = htmlText.IndexOf("class=\"sort_column\"", position);
            while (position > -1) {
                // The marker class="sort_column" is 19 characters long; moving 15 past its start
                // is enough, because the next searches look for other text.
                position += 15;
                // The next rel=" marks the end of this row; format text found past it belongs to a
                // later row.
                int trEndPosition = htmlTextToLower.IndexOf("rel=\"", position);

                // link
                position = htmlTextToLower.IndexOf("href=\"", position) + 6;
                // Adding 6 skips href=" itself, so position is on the first character of the link
                // and endPosition is on its closing quote.
                endPosition = htmlTextToLower.IndexOf('"', position);
                movieLinkAddress = htmlText.Substring(position, endPosition - position);

                // Skips the closing quote and the tag's '>' so the title starts at its first
                // character.
                position = endPosition + 2;
                endPosition = htmlTextToLower.IndexOf("</a>", position);
                movieTitle = htmlText.Substring(position, endPosition - position).
                    Replace("<b>", "").Replace("</b>", "");

                // Moves past the rel cell and then past the next "><br />" (7 characters), so
                // tooltipSpanPosition is right after that break.
                int tooltipSpanPosition = htmlTextToLower.IndexOf("class=\"rel", endPosition) + 14;
                tooltipSpanPosition =
                    htmlTextToLower.IndexOf("><br />", tooltipSpanPosition) + 7;
                if (tooltipSpanPosition < trEndPosition &&
                    htmlTextToLower.Substring(tooltipSpanPosition, 5).StartsWith("<span")) {
                    // Adding 13 skips showTooltip( and the opening quote; showTooltip('DVDRip')
                    // gives format "DVDRip", cut up to the closing quote.
                    tooltipSpanPosition = htmlText.IndexOf("showTooltip(", tooltipSpanPosition) + 13;

                    format = htmlText.Substring(tooltipSpanPosition, htmlTextToLower.IndexOf('\'', tooltipSpanPosition) - tooltipSpanPosition);
                } else {
                    // Without a tooltip span, the text after the next <br /> (6 characters) up to
                    // the next tag is the format, but only while it lies inside this row.
                    position = htmlTextToLower.IndexOf("<br />", endPosition) + 6;
                    if (position < trEndPosition) {
                        endPosition = htmlTextToLower.IndexOf('<', position);
                        format = htmlText.Substring(position, endPosition - position);
                    } else {
                        format = "n/a";
                    }
                }

                // manage providers
                if (providers != null && providers.Count > 0) {
                    // providers not empty
                    string lowerFormat = format.ToLower();
                    // The match is a substring test on lower-case text, so provider "dvd" keeps a
                    // row whose format is "DVDRip", and any one matching provider is enough.
                    bool foundProvider = false;
                    foreach (string providerToSearchFor in providers) {
                        if (lowerFormat.Contains(providerToSearchFor)) {
                            foundProvider = true;
                            break;
                        }
                    }
                    if (!foundProvider) {
                        // A filtered-out row is skipped by jumping to the next row marker; the
                        // loop's +15 then applies as usual.
                        position = htmlText.IndexOf("class=\"sort_column\"", endPosition);
                        continue;
                    }
                }

                // subtitle name
                position = htmlTextToLower.IndexOf("title=\"", endPosition) + 7;
                // Adding 7 skips title="; a name such as "English subtitles" becomes "English".
                endPosition = htmlTextToLower.IndexOf('"', position);
                subtitleLinkAddress = htmlText.Substring(position,
                    endPosition - position).Replace(" subtitles", "");

                // The first empty-class cell after the name is passed over; the one found next
                // holds the download count.
                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;

                // downloads
                position = htmlTextToLower.IndexOf("class=\"\"", position) + 7;
                // The count is the text between the cell's '>' and the next '<'.
                position = htmlTextToLower.IndexOf('>', position) + 1;
                endPosition = htmlTextToLower.IndexOf('<', position);
                downloadCount = htmlTextToLower.Substring(position,
                    endPosition - position);
                // Text that is not a plain integer, such as "1,234", gives -1.
                if (!int.TryParse(downloadCount, out downloaded)) {
                    downloaded = -1;
                }

                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;
                position = htmlTextToLower.IndexOf('>', position) + 1;
                // The language cell runs up to its closing td, so markup inside it is kept for the
                // step below.
                endPosition = htmlTextToLower.IndexOf("</td", position);
                language = htmlText.Substring(position,
                    endPosition - position).Replace("<i>", "").Replace("</i>", "");

                int x;
                if ((x = language.IndexOf('>')) > -1) {
                    // x is used before its increment, so for "<span>English</span>" x is 5, y is
                    // 13, and the cut from 6 gives "English".
                    int y = language.IndexOf('<', x++);
                    language = language.Substring(x, y - x);
                }
                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;
                position = htmlTextToLower.IndexOf('>', position) + 1;
                endPosition = htmlTextToLower.IndexOf('<', position);
                // Taken from the lower-case copy, so the flags text is always lower case.
                languageFlagsPath = htmlTextToLower.Substring(position,
                    endPosition - position);



                // Searching from the flags cell finds the next row marker, or -1, which ends the
                // loop.
                position = htmlText.IndexOf("class=\"sort_column\"", position);

                // The first key that prefixes the name replaces it with a label ending in "
                // Subtitles", while unmatched names keep the form without that word.
                foreach (KeyValuePair<string, string> pair in languageCharMap) {
                    if (subtitleLinkAddress.StartsWith(pair.Key)) {
                        subtitleLinkAddress = pair.Value;
                        break;
                    }
                }
                // Appends what follows the last "-p" in the link, so ".../abc-p123456" gives id
                // "123456"; with no "-p", everything after the first character is appended.
                string downloadLinkToSub = "http://www.podnapisi.net/ppodnapisi/download/i/" +
                    movieLinkAddress.Substring(movieLinkAddress.LastIndexOf("-p",
                    movieLinkAddress.Length) + 2);

                movieNodeResult.Add(new MovieNodeEntry(movieTitle, movieLinkAddress,
                    language, format, downloadLinkToSub, languageFlagsPath, subtitleLinkAddress,
                    downloaded, "Podnapisi.net"));
            }
            // An empty list still comes back, not null, with NoResults set.
            searchResult = movieNodeResult.Count == 0 ?
                SearchResultState.NoResults : SearchResultState.Successfull;
            return movieNodeResult;
        }

        /// <summary>
        /// By specifing the season and episode of the tv show lets us get the sub.
        /// </summary>
        /// <param name="season">season</param>
        /// <param name="episode">episoded</param>
        /// <returns>all subs that are for this sub format</returns>
        public List<MovieNodeEntry> GetListForTVSeries(int season, int episode) {
            List<MovieNodeEntry> movieNodeResult;
            int position = 0;
            string movieLinkAddress;
            string movieTitle;
            string subtitleLinkAddress;
            string format;
            string downloadCount;
            string language;
            string languageFlagsPath;
            int downloaded;
            int endPosition;
            int languageID = 0;

            try {
                // Same language lookup as GetList, so an unknown language also sends sJ=0.
                if (this.language != "" && !languageHash.TryGetValue(this.language, out languageID)) {
                    foreach (KeyValuePair<string, int> pair in languageHash) {
                        if (pair.Key.Contains(this.language)) {
                            languageID = pair.Value;
                            break;
                        }
                    }
                }
                // The season and episode numbers go into sTS and sTE; tbsl=3 selects the episode
                // search form.
                GetHTML(
                    "http://www.podnapisi.net/ppodnapisi/search?tbsl=3&asdp=0&sK=" +
                    searchMovie + "&sM=&sJ=" + languageID + "&sT=1&sY=&sR=&sTS=" + season +
                    "&sTE=" + episode);
            } catch (WebException) {
                searchResult = SearchResultState.ConnectionFailed;
                return null;
            }

            movieNodeResult = new List<MovieNodeEntry>();

            // This page uses other markers, seznam for the table and NameSel for rows.
            position = htmlTextToLower.IndexOf("table class=\"seznam\"");
            if (position > -1)
                position = htmlText.IndexOf("class=\"NameSel\"", position);
            while (position > -1) {
                // class="NameSel" is exactly 15 characters, so this moves just past the row
                // marker.
                position += 15;
                int trEndPosition = htmlTextToLower.IndexOf("rel=\"", position);

                // link
                position = htmlTextToLower.IndexOf("href=\"", position) + 6;
                endPosition = htmlTextToLower.IndexOf('"', position);
                movieLinkAddress = htmlText.Substring(position, endPosition - position);

                position = endPosition + 2;
                endPosition = htmlTextToLower.IndexOf("</a>", position);
                movieTitle = htmlText.Substring(position, endPosition - position).
                    Replace("<b>", "").Replace("</b>", "");

                int tooltipSpanPosition = htmlTextToLower.IndexOf("class=\"rel", endPosition) + 14;
                tooltipSpanPosition =
                    htmlTextToLower.IndexOf("><br />", tooltipSpanPosition) + 7;
                if (tooltipSpanPosition < trEndPosition &&
                    htmlTextToLower.Substring(tooltipSpanPosition, 5).StartsWith("<span")) {
                    tooltipSpanPosition = htmlText.IndexOf("showTooltip(", tooltipSpanPosition) + 13;

                    format = htmlText.Substring(tooltipSpanPosition, htmlTextToLower.IndexOf('\'', tooltipSpanPosition) - tooltipSpanPosition);
                } else {
                    position = htmlTextToLower.IndexOf("<br />", endPosition) + 6;
                    if (position < trEndPosition) {
                        endPosition = htmlTextToLower.IndexOf('<', position);
                        format = htmlText.Substring(position, endPosition - position);
                    } else {
                        format = "n/a";
                    }
                }

                // manage providers
                if (providers != null && providers.Count > 0) {
                    // providers not empty
                    string lowerFormat = format.ToLower();
                    bool foundProvider = false;
                    foreach (string providerToSearchFor in providers) {
                        if (lowerFormat.Contains(providerToSearchFor)) {
                            foundProvider = true;
                            break;
                        }
                    }
                    if (!foundProvider) {
                        // Skipping a filtered row jumps to the next NameSel marker, as GetList
                        // does with its own marker.
                        position = htmlText.IndexOf("class=\"NameSel\"", endPosition);
                        continue;
                    }
                }

                // subtitle name
                position = htmlTextToLower.IndexOf("title=\"", endPosition) + 7;
                endPosition = htmlTextToLower.IndexOf('"', position);
                subtitleLinkAddress = htmlText.Substring(position,
                    endPosition - position).Replace(" subtitles", "");

                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;

                // downloads
                position = htmlTextToLower.IndexOf("class=\"\"", position) + 7;
                position = htmlTextToLower.IndexOf('>', position) + 1;
                endPosition = htmlTextToLower.IndexOf('<', position);
                downloadCount = htmlTextToLower.Substring(position,
                    endPosition - position);
                if (!int.TryParse(downloadCount, out downloaded)) {
                    downloaded = -1;
                }

                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;
                position = htmlTextToLower.IndexOf('>', position) + 1;
                endPosition = htmlTextToLower.IndexOf("</td", position);
                language = htmlText.Substring(position,
                    endPosition - position).Replace("<i>", "").Replace("</i>", "");

                int x;
                if ((x = language.IndexOf('>')) > -1) {
                    int y = language.IndexOf('<', x++);
                    language = language.Substring(x, y - x);
                }
                position = htmlTextToLower.IndexOf("class=\"\"", endPosition) + 7;
                position = htmlTextToLower.IndexOf('>', position) + 1;
                endPosition = htmlTextToLower.IndexOf('<', position);
                languageFlagsPath = htmlTextToLower.Substring(position,
                    endPosition - position);



                // Finding no further NameSel marker gives -1 and ends the loop.
                position = htmlText.IndexOf("class=\"NameSel\"", position);

                foreach (KeyValuePair<string, string> pair in languageCharMap) {
                    if (subtitleLinkAddress.StartsWith(pair.Key)) {
                        subtitleLinkAddress = pair.Value;
                        break;
                    }
                }
                string downloadLinkToSub = "http://www.podnapisi.net/ppodnapisi/download/i/" +
                    movieLinkAddress.Substring(movieLinkAddress.LastIndexOf("-p",
                    movieLinkAddress.Length) + 2);

                movieNodeResult.Add(new MovieNodeEntry(movieTitle, movieLinkAddress,
                    language, format, downloadLinkToSub, languageFlagsPath, subtitleLinkAddress,
                    downloaded, "Podnapisi.net"));
            }
            // Successfull is set whether or not any entry was found.
            searchResult = SearchResultState.Successfull;
            return movieNodeResult;
        }


        /// <summary>
        /// Gets the link to the download resource.
        /// </summary>
        /// <param name="directDownloadURL">sets the download url</param>
        /// <returns>Download link</returns>
        public static string GetDownloadLink(string directDownloadURL) {
            try {
                // Uses a fresh download and leaves the instance's htmlText untouched, so it can be
                // called without a parser object.
                string htmlText = HTMLTextDownloader.GetHTMLText(directDownloadURL);
                // position lands just after the download div's opening tag, and the first href
                // after it is taken.
                int position = htmlText.IndexOf("<div class=\"podnapis_tabele_download\">") +
                    @"<div class=""podnapis_tabele_download"">".Length;
                // Adding 6 skips href=", landing on the first character of the relative path.
                position = htmlText.IndexOf("href", position) + 6;
                int endPosition = htmlText.IndexOf('"', position);
                return "http://podnapisi.net" +
                    htmlText.Substring(position, endPosition - position);
            } catch (WebException) {
                // Only WebException yields null; other exceptions reach the caller.
                return null;
            }
        }

        /// <summary>
        /// Checks if server is online.
        /// <br/>computationaly expensive,
        /// call only when needed because we cannot cache this object
        /// due to it's variavility (http://www.podnapisi.net is a fast growing website with
        /// changeable structure and content).
        /// </summary>
        public new static bool IsServerOnline() {
            // The new keyword hides the base parameterless method, which returns false, so only a
            // call through PodnapisiParser makes the real 20-second request.
            return SubtitleParserModel.IsServerOnline("http://www.podnapisi.net");
        }
    }
}
