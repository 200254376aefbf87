/*
 * Reads the newest version number from the project's web page and returns the download link if it
 * beats currentVersion, else null; the version follows " v" after "File released:" and "MireNex".
 */
using System;
using System.Globalization;
using System.IO;
using HTMLUtilities;

namespace MireNex.Business
{
    public static class UpdateChecker
    {
        public static string CheckForUpdate(float currentVersion)
        {
            string url = "https://sourceforge.net/projects/mirenex/";
            string htmlText = HTMLTextDownloader.GetHTMLText(url);
            int i = htmlText.IndexOf("File released:");
            i = htmlText.IndexOf("MireNex", i);

            // +2 skips " v"; for "MireNex v1.5/" the version text is "1.5".
            i = htmlText.IndexOf(" v", i) + 2;
            int j = htmlText.IndexOf('/', i);
            string versionText = htmlText.Substring(i, j - i);

            float newVersion;
            if (!float.TryParse(versionText, NumberStyles.Float, CultureInfo.InvariantCulture, out newVersion))
            {
                // If the text up to '/' won't parse, the version ends at the next space instead.
                j = htmlText.IndexOf(' ', i);
                versionText = htmlText.Substring(i, j - i);
                if (!float.TryParse(versionText, NumberStyles.Float, CultureInfo.InvariantCulture, out newVersion))
                {
                    return null;
                }
            }

            if (newVersion > currentVersion)
            {
                i = htmlText.IndexOf("Download Now!");
                // +6 skips href=" so for href="abc" the link is abc; without "Download Now!" the
                // search starts at the page's end.
                i = htmlText.LastIndexOf("href=", i < 0 ? htmlText.Length - 1 : i) + 6;
                j = htmlText.IndexOf('"', i);
                return htmlText.Substring(i, j - i);
            }
            return null;
        }

    }
}
