/*
 * Scrapes a blog page's HTML into a list of trailer items. The abstract base owns the list and
 * exposes it through TrailerList. The blog reader's AcquireTrailerDownloadList downloads the page
 * and walks it block by block, starting at each "a title=" anchor. For each block that contains a
 * category link, it extracts a title, a thumbnail URL and up to three download links, then adds an
 * item. TrailerList stays empty until AcquireTrailerDownloadList has run.
 */
using System;
using System.Collections.Generic;
using HTMLUtilities;

namespace MireNex.HDTrailers
{
    public abstract class HDTrailerListSource
    {
        protected List<HDTrailerItem> trailers;
        public List<HDTrailerItem> TrailerList
        {
            get { return trailers; }
        }

        public HDTrailerListSource() {
            trailers = new List<HDTrailerItem>();
        }
        public abstract void AcquireTrailerDownloadList();
    }
    public class HDTrailerBlogReader : HDTrailerListSource
    {
        public override void AcquireTrailerDownloadList()
        {
            string html = HTMLTextDownloader.GetHTMLText("http://www.hd-trailers.net/blog/");
            int intCurStart = 0;
            int intCurEnd;
            // Each call starts a new list, so results from an earlier call are dropped.
            trailers = new List<HDTrailerItem>();

            while ((intCurStart = html.IndexOf("a title=\"", intCurStart, StringComparison.CurrentCultureIgnoreCase)) > -1)
            {
                // A block ends at the cat_tags_close marker; if none remains, scraping stops and
                // the items already found are kept.
                int intSanityEnd = html.IndexOf("class=\"cat_tags_close\"", intCurStart);
                if (intSanityEnd < 0)
                {
                    return;
                }
                int intTmpStart;
                // The search is limited to the current block, so a block without the category-link
                // text is skipped by jumping to its end marker.
                if ((intTmpStart = html.IndexOf("ong>Link to Cat", intCurStart, intSanityEnd - intCurStart)) < 0)
                {
                    intCurStart = intSanityEnd;
                    continue;
                }
                // 9 is the length of `a title="`, so the title starts right after the opening
                // quote.
                intCurStart += 9;
                intCurEnd = html.IndexOf('"', intCurStart);
                string title = html.Substring(intCurStart, intCurEnd - intCurStart);
                // 15 is the length of the category-link text, so the thumbnail search resumes past
                // it.
                intCurStart = intTmpStart + 15;

                intCurStart = html.IndexOf("src=\"", intCurStart) + 5;
                intCurEnd = html.IndexOf('"', intCurStart);
                string thumbImgURL = html.Substring(intCurStart, intCurEnd - intCurStart);

                intCurStart = html.IndexOf("<strong>Download</strong>:", intCurEnd) + 25;
                // Download links are only taken before this rating marker, which keeps the search
                // inside the current item.
                int intChkEnd = html.IndexOf("class=\"ratingblock", intCurStart);

                string[] downloadURLs = new string[3]; // ideally, the first one is 480p, second is 720p, and third is 1080p, in case anyting is missing
                bool boolAllSet = false;

                do
                {
                    intCurStart = html.IndexOf("<a href", intCurStart);
                    if (intCurStart <= -1 || intCurStart >= intChkEnd)
                    {
                        break;
                    }
                    // 9 is the length of `<a href="`, so the URL starts right after the quote.
                    intCurStart += 9;
                    intCurEnd = html.IndexOf('"', intCurStart);
                    string URL = html.Substring(intCurStart, intCurEnd - intCurStart).Replace("&amp;", "&");
                    // Adding 2 skips the closing quote and the tag's '>', so the link label is the
                    // text up to the next '<'.
                    intCurStart = intCurEnd + 2;
                    intCurEnd = html.IndexOf('<', intCurStart);
                    // Each slot keeps only its first match. With labels 720p, 1080p, 480p, slots
                    // 1, 2 and 0 are filled in that order, and any label other than 480p or 720p
                    // lands in slot 2.
                    switch (html.Substring(intCurStart, intCurEnd - intCurStart))
                    {
                        case "480p":
                            if (downloadURLs[0] == null)
                            {
                                downloadURLs[0] = URL;
                            }
                            break;
                        case "720p":
                            if (downloadURLs[1] == null)
                            {
                                downloadURLs[1] = URL;
                            }
                            break;
                        default:
                            if (downloadURLs[2] == null)
                            {
                                downloadURLs[2] = URL;
                            }
                            break;
                    }
                    // The loop stops once all three slots are set. Otherwise it runs until the
                    // break above, and unfilled slots stay null.
                    for (int x = 0; x < 3; x++)
                    {
                        if (downloadURLs[x] == null)
                            break;
                        if (x == 2 && downloadURLs[2] != null)
                            boolAllSet = true;
                    }
                }
                while (!boolAllSet);

                trailers.Add(new HDTrailerItem(title, thumbImgURL, downloadURLs));
            }
        }
    }
}
