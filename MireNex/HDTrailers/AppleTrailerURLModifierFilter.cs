/*
 * Rewrites Apple trailer URLs: the "movies" host label becomes "www", and the first resolution
 * number found gains an "h" prefix unless a lowercase 'h' already precedes it. Modify needs
 * "movies.apple.com" in the URL, which IsTrailerURLAnAppleTrailerURL checks; without it the start
 * index is -1 and StringBuilder.Replace throws.
 */
using System;
using System.Linq;
using System.Text;


namespace MireNex.HDTrailers
{
    public static class AppleTrailerURLModifierFilter
    {
        #region Public static methods

        public static bool IsTrailerURLAnAppleTrailerURL(String url)
        {
            return url.StartsWith("http://movies.apple.com//") || url.Contains("movies.apple.com");
        }

        public static String Modify(String url)
        {
            StringBuilder modifiedURLBuilder = new StringBuilder(url);
            int indexMovies = url.IndexOf("movies.apple.com");
            modifiedURLBuilder.Replace("movies", "www", indexMovies, 6);

            String modifiedURL = modifiedURLBuilder.ToString();

            int indexResolution;
            for (int i=0; i<Resolution.Length; i++)
            {
                // Indexes found in this snapshot still fit the builder, which is unchanged since.
                // Only the first resolution matched, in array order, is handled.
                if ((indexResolution = modifiedURL.IndexOf(Resolution[i])) > -1)
                {
                    //Apple is inconsistent with its capitlaization of the "H" in URLS with resolution 1080/720/480
                    if (modifiedURL[indexResolution-1].Equals('h'))
                    {
                        return modifiedURLBuilder.ToString();
                    }

                    modifiedURLBuilder.Replace(Resolution[i], "h" + Resolution[i], indexResolution, Resolution[i].Length);

                    return modifiedURLBuilder.ToString();
                }
            }

            return modifiedURLBuilder.ToString();
        }

        #endregion


        #region Public static members

        public static String[] Resolution = {"480", "720", "1080"};


        #endregion
    }
}
