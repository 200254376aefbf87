/*
 * Turns RSS feed text into MovieNodeEntry objects by scanning for item, title, link, description
 * and pubdate tags with plain string searches, without an XML parser. Every search runs on a
 * lower-cased copy of the text so tag matching ignores case, and values are cut from the original
 * text at the positions found, so they keep their case. Each item's title is split further into a
 * movie title, a disc count and a language, and the description yields a time value and the
 * position of an url attribute. The overload that takes providers keeps only items whose
 * description contains one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MireNex.MovieStructure;

namespace MireNex
{
    public class OpenSubtitlesRSSReader
    {
        private string htmlText;
        /// <summary>
        /// Lower-cased copy of htmlText. All IndexOf searches use it, and the offsets it gives are
        /// applied to htmlText when a value is cut out.
        /// </summary>
        private string htmlTextToLower;
        CharacterMapping cm;

        public OpenSubtitlesRSSReader(string htmlText)
        {
            this.htmlText = htmlText;
            this.htmlTextToLower = htmlText.ToLower();
            cm = new CharacterMapping();
        }

        /// <summary>
        /// Finds "&lt;prop&gt;" at or after start and accepts it only if it begins before end, the
        /// item's closing tag, so a tag from the next item is never taken. The value runs to the
        /// next "&lt;/". Returns null when the tag is not inside this item.
        /// </summary>
        private string ExtractProperty(string prop, int start, int end)
        {
            int pos = htmlTextToLower.IndexOf("<" + prop + ">", start);
            if (pos > -1 && pos < end)
            {
                int valueEnd;
                // The +2 covers '<' and '>'. For example, with prop "title" found at 100, the
                // value starts at 100 + 5 + 2 = 107.
                int valueStart = pos + prop.Length + 2;
                valueEnd = htmlTextToLower.IndexOf("</", valueStart);
                return htmlText.Substring(valueStart, valueEnd - valueStart);
            }
            return null;
        }

        /// <summary>
        /// Same search as the other overload, but it also reports the position of the '&gt;' that
        /// ends the closing tag, or -1 when the tag is absent, so the caller can keep scanning past
        /// the value.
        /// </summary>
        private string ExtractProperty(string prop, int start, int end, out int pointer)
        {
            pointer = -1;
            int pos = htmlTextToLower.IndexOf("<" + prop + ">", start);
            if (pos > -1 && pos < end)
            {
                int valueEnd;
                int valueStart = pos + prop.Length + 2;
                valueEnd = htmlTextToLower.IndexOf("</", valueStart);
                pointer = htmlTextToLower.IndexOf(">", valueEnd);
                return htmlText.Substring(valueStart, valueEnd - valueStart);
            }
            return null;
        }

        public List<MovieNodeEntry> ReadAllNodes()
        {
            int pointer = 0;
            int itemEntry = 0;
            int itemExit;
            string title, url, desc, time, link, date;
            List<MovieNodeEntry> results = new List<MovieNodeEntry>();

            // Each pass handles one item. The loop ends when no further "<item>" follows pointer.
            while ((itemEntry = htmlTextToLower.IndexOf("<item>", pointer)) > 0)
            {
                // itemExit bounds every property search below, keeping it inside this item.
                itemExit = htmlTextToLower.IndexOf("</item>", itemEntry);

                title = cm.ParseForCharCodesAndReplace(ExtractProperty("title", itemEntry, itemExit));
                link = ExtractProperty("link", itemEntry, itemExit);
                // The out value moves pointer to the end of the description, so the url attribute
                // search below starts after it.
                desc = cm.ParseForCharCodesAndReplace(ExtractProperty("description", itemEntry, itemExit, out pointer));

                // The time value is the text starting two characters after the first ':' (the
                // colon and a space) up to the next ';'. For "Added: 2 hours; x" this gives "2
                // hours".
                int pos = desc.IndexOf(':') + 2;
                int timeEnd = desc.IndexOf(';', pos);
                time = desc.Substring(pos, timeEnd - pos);

                // need new pointer to resume where description text block ended
                pointer = htmlTextToLower.IndexOf("url=\"", pointer);

                // Adding 5 skips the characters url=" so the value starts at its first character.
                int urlStart = pointer + 5;
                int urlEnd = htmlTextToLower.IndexOf("\"", urlStart);
                url = htmlText.Substring(urlStart, urlEnd - urlStart);

                date = ExtractProperty("pubdate", itemEntry, itemExit);

                // "</item>" is 7 characters long, so +6 lands on its '>', and the next "<item>"
                // search starts there.
                pointer = itemExit + 6;  // resume after this </item>

                // The disc count is the character two places after the first "- ". In "Heat (1995)
                // - 2CD English-subtitles" that character is '2'. A non-digit character, or an
                // index past the end of the title, is caught and gives -1.
                pos = title.IndexOf("- ");
                int cdCount = 0;
                try
                {
                    cdCount = int.Parse("" + title[pos + 2]);
                }
                catch
                {
                    cdCount = -1;
                }

                // Captures everything before " (yyyy) - nCD Language-[xx-]subtitles" as the movie
                // title. When the title does not have that shape, the whole title is kept.
                Regex r = new Regex(@"(?<movieTitle>.+) [(]\d{4}[)]\s-\s\dCD\s[A-Z]\w+-(\w{2}-)?subtitles");
                Match m = r.Match(title);

                string movieTitle = title;

                if (m.Success)
                    movieTitle = m.Groups["movieTitle"].Value;

                // The language text is cut between "d " after the disc count and the next '-'.
                pos = title.ToLower().IndexOf("d ", pos) + 2;
                // Worked case: in "Heat (1995) - 1CD English-subtitles", the lower-cased "d "
                // after "- " is the end of "1cd ", so the language starts at "English" and ends at
                // the following '-', giving "English".
                int end = title.IndexOf('-', pos);

                results.Add(new MovieNodeEntry(movieTitle, link, desc, time, url, date, title.Substring(pos, end - pos), cdCount, "OpenSubtitles.org"));
            }
            return results;
        }

        /// <summary>
        /// Lower-cases the caller's provider list in place. An item is kept when its lower-cased,
        /// mapped description contains any provider as a substring.
        /// </summary>
        public List<MovieNodeEntry> ReadAllNodes(List<string> providers)
        {
            int pointer = 0;
            int itemEntry = 0;
            int itemExit;
            string title, url, desc, time, link, date;
            List<MovieNodeEntry> results = new List<MovieNodeEntry>();

            // convert all providers to lower-case
            for (int i = 0; i < providers.Count; i++)
            {
                providers[i] = providers[i].ToLower();
            }

            while ((itemEntry = htmlTextToLower.IndexOf("<item>", pointer)) > 0)
            {
                itemExit = htmlTextToLower.IndexOf("</item>", itemEntry);

                title = cm.ParseForCharCodesAndReplace(ExtractProperty("title", itemEntry, itemExit));
                link = ExtractProperty("link", itemEntry, itemExit);
                // When an item is not kept, pointer stays at the end of its description, which is
                // still inside the item, so the next "<item>" search moves on to the following
                // item.
                desc = cm.ParseForCharCodesAndReplace(ExtractProperty("description", itemEntry, itemExit, out pointer));
                bool found = false;
                string lowerDesc = desc.ToLower();

                foreach (string provider in providers)
                {
                    if (lowerDesc.Contains(provider))
                    {
                        found = true;
                        break;
                    }
                }

                // Kept items are parsed exactly as in the unfiltered overload.
                if (found)
                {
                    int pos = desc.IndexOf(':') + 2;
                    int timeEnd = desc.IndexOf(';', pos);
                    time = desc.Substring(pos, timeEnd - pos);

                    // need new pointer to resume where description text block ended
                    pointer = htmlTextToLower.IndexOf("url=\"", pointer);

                    int urlStart = pointer + 5;
                    int urlEnd = htmlTextToLower.IndexOf("\"", urlStart);
                    url = htmlText.Substring(urlStart, urlEnd - urlStart);

                    date = ExtractProperty("pubdate", itemEntry, itemExit);

                    pointer = itemExit + 6;  // resume after this </item>

                    pos = title.IndexOf("- ");
                    int cdCount = 0;
                    try
                    {
                        cdCount = int.Parse("" + title[pos + 2]);
                    }
                    catch
                    {
                        cdCount = -1;
                    }

                    Regex r = new Regex(@"(?<movieTitle>.+) [(]\d{4}[)]\s-\s\dCD\s[A-Z]\w+-(\w{2}-)?subtitles");
                    Match m = r.Match(title);

                    string movieTitle = title;

                    if (m.Success)
                        movieTitle = m.Groups["movieTitle"].Value;

                    // The language text is cut between "d " after the disc count and the next '-'.
                    pos = title.ToLower().IndexOf("d ", pos) + 2;
                    int end = title.IndexOf('-', pos);

                    results.Add(new MovieNodeEntry(movieTitle, link, desc, time, url, date, title.Substring(pos, end - pos), cdCount, "OpenSubtitles.org"));
                }
            }
            return results;
        }
    }
}
