using System.Linq;

namespace HTMLUtilities {
    /// <summary>
    /// Get the html as text for a HTTP scheme. Useful for parsing data
    /// from foreign sources through HTML parsing. 
    /// </summary>
    public static class HTMLTextDownloader {
        /// <summary>
        /// Gets the HTML text.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <returns></returns>
        public static string GetHTMLText(string uriString) {
            // WebClient is disposed after each call, so every page download opens a fresh client
            // with no shared headers or cookies.
            using (System.Net.WebClient wclient = new System.Net.WebClient())
                return wclient.DownloadString(uriString);
        }
    }
}
