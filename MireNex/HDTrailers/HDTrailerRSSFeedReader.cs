/*
 * Reads the feed with a forward-only XML reader and turns each item that has a download section
 * into an HDTrailerItem with its title, poster and up to three links, added to the inherited
 * trailers list. Within each item the HTML body is searched by string position: first for an image
 * whose alt text ends in Poster, then, from that point, for the download marker and the links
 * after it.
 */
using System;
using System.Xml;

namespace MireNex.HDTrailers
{
    public class HDTrailerRSSFeedReader : HDTrailerListSource
    {
        #region Fields
        /// <summary>
        /// The URL of the XML feed which provides HD Trailer latest releases.
        /// </summary>
        private const String xmlFeed = "http://www.hd-trailers.net/blog/feed/";
        #endregion


        #region Methods
        /// <summary>
        /// Downloads and parses the current trailer list from the source.
        /// </summary>
        public override void AcquireTrailerDownloadList()
        {
            // open RSS feed reader
            XmlTextReader reader = new XmlTextReader(xmlFeed);
            // With no resolver, external resources such as a DTD are not fetched while reading.
            reader.XmlResolver = null;
            String poster = "";
            const String DOWNLOAD_START = "<p><strong>Download</strong>: ";

            while (reader.ReadToFollowing("item"))
            {
                reader.ReadToFollowing("title");
                // Moves from the title element onto its text node, so Value holds the title text.
                reader.Read();
                String title = reader.Value;
                // An item without a poster image gets none, not the one before it.
                poster = "";

                if (reader.ReadToFollowing("content:encoded"))
                {
                    reader.Read();
                    String content = reader.Value;
                    int op = 0;

                    while ((op = content.IndexOf("alt=", op)) > -1)
                    {
                        // Skips alt=" so that op sits on the first character of the alt text.
                        op += 5;
                        int end = content.IndexOf('"', op);

                        if (content.Substring(op, end - op).EndsWith("Poster", StringComparison.CurrentCultureIgnoreCase)) // to find the Poster image
                        {
                            // Looks back from the alt attribute to the nearest src= and skips
                            // src=" to reach the URL.
                            int start = content.LastIndexOf("src=", op - 5) + 5;
                            end = content.IndexOf('"', start);
                            poster = content.Substring(start, end - start);
                            break;
                        }
                    }

                    String[] links = { null, null, null };

                    // When no poster was found, op is -1 and the download search restarts at the
                    // top of the content; with a poster it starts after the image.
                    if (op < 0)
                        op = 0;

                    if ((op = content.IndexOf(DOWNLOAD_START, op, StringComparison.CurrentCultureIgnoreCase)) > -1)
                    {
                        op += DOWNLOAD_START.Length;

                        for (int i = 0; i < 3 && (op = content.IndexOf("href=", op)) > -1; i++)
                        {
                            op += 6;
                            int end = content.IndexOf('"', op);
                            String url = content.Substring(op, end - op).Replace("&amp;", "&");
                            // Adding 2 skips the closing quote and the '>', so the link text, for
                            // example 720p, is read up to the next tag.
                            op = end + 2;
                            end = content.IndexOf('<', op);
                            String quality = content.Substring(op, end - op);
                            // Only the first three links are read; each goes to slot 0, 1 or 2 by
                            // its 480, 720 or 1080 prefix, a later match overwrites an earlier
                            // one, and any other label leaves the slots null.
                            if (quality.StartsWith("480"))
                                links[0] = url;
                            else if (quality.StartsWith("720"))
                                links[1] = url;
                            else if (quality.StartsWith("1080"))
                                links[2] = url;
                        }

                        // Items without the download marker are never added.
                        trailers.Add(new HDTrailerItem(title, poster, links));
                    }
                }
            }
            reader.Close();
        }
        #endregion
    }
}
