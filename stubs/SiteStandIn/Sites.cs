// Stand-in pages: each host the programs call, in the layout its parser in the program reads, made from the catalog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace SiteStandIn
{
    class Response
    {
        public int Status = 200;
        public string Reason = "OK";
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body = new byte[0];
        public List<string> Headers = new List<string>();

        public static Response Html(string html)
        {
            return new Response { Body = Encoding.UTF8.GetBytes(html) };
        }

        public static Response Error(int status, string reason)
        {
            return new Response { Status = status, Reason = reason, Body = Encoding.UTF8.GetBytes("<html><body>" + reason + "</body></html>") };
        }
    }

    class Sites
    {
        static readonly Dictionary<string, int> podnapisiLanguages = new Dictionary<string, int>
            { { "English", 2 }, { "Albanian", 29 }, { "Argentino", 14 }, { "Belarus", 50 }, { "Dutch", 23 }, { "Italian", 9 }, { "Spanish", 28 } };
        readonly Catalog catalog;

        public Sites(Catalog catalog)
        {
            this.catalog = catalog;
        }

        /// <summary>
        /// Hosts not listed here are never reached: they get 502. A listed host with no matching
        /// path gets 404, except "/", which gets a bare page naming the host.
        /// </summary>
        public Response Handle(Uri uri, string range)
        {
            string path = uri.AbsolutePath;
            var query = HttpUtility.ParseQueryString(uri.Query);
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Response response = null;
            switch (uri.Host)
            {
                case "www.imdb.com":
                    if (path == "/find") response = ImdbFind(RawQuery(uri, "q"));
                    else if (parts.Length == 2 && parts[0] == "title") response = ImdbTitle(catalog.ById(parts[1]));
                    break;
                case "www.rottentomatoes.com":
                    if (path == "/search/full_search.php") response = RottenSearch(RawQuery(uri, "search"));
                    else if (parts.Length == 2 && parts[0] == "m") response = RottenMovie(catalog.BySlug(parts[1]));
                    break;
                case "sourceforge.net":
                    if (path == "/projects/mirenex/") response = SourceForge();
                    break;
                case "www.opensubtitles.org":
                    response = OpenSubtitles(parts);
                    break;
                case "www.podnapisi.net":
                    if (path == "/ppodnapisi/search") response = PodnapisiSearch(query);
                    else if (path.StartsWith("/ppodnapisi/download/i/")) response = PodnapisiDownloadPage(catalog.SubtitleById(parts[3]));
                    break;
                case "podnapisi.net":
                    if (path.StartsWith("/ppodnapisi/file/")) response = SubtitleFile(catalog.SubtitleById(Path.GetFileNameWithoutExtension(path)), "");
                    break;
                case "subscene.com":
                case "www.subscene.com":
                    response = SubScene(path, parts, RawQuery(uri, "q"), query["subtitleId"]);
                    break;
                case "www.subtitlesource.org":
                    response = SubtitleSource(parts);
                    break;
                case "www.hd-trailers.net":
                    response = HdTrailers(path, parts, range);
                    break;
                case "www.apple.com":
                    if (parts.Length == 3 && parts[0] == "movies") response = TrailerFile(parts[2], "apple", range);
                    break;
                default:
                    return Response.Error(502, "Bad Gateway");
            }
            if (response == null && path == "/")
                response = Response.Html("<html><head><title>" + uri.Host + "</title></head><body>" + uri.Host + "</body></html>");
            return response ?? Response.Error(404, "Not Found");
        }

        /// <summary>
        /// A query value as it was sent, before '+' and '%' escapes are undone (the search does that).
        /// </summary>
        static string RawQuery(Uri uri, string name)
        {
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
                if (pair.StartsWith(name + "="))
                    return pair.Substring(name.Length + 1);
            return "";
        }

        #region IMDb, Rotten Tomatoes, SourceForge

        Response ImdbFind(string q)
        {
            List<Movie> found = catalog.Search(q);
            if (found.Count == 0)
                return Response.Html("<html><head><title>IMDb Search</title></head><body><p>No Matches.</p></body></html>");
            if (found.Count == 1)
                return ImdbTitle(found[0]);

            StringBuilder html = new StringBuilder("<html><head><title>IMDb Search</title></head><body>\n");
            ImdbSection(html, "Popular Titles", found);
            ImdbSection(html, "Titles (Exact Matches)", found.Where(m => catalog.IsExact(m, q)).ToList());
            ImdbSection(html, "Titles (Approx Matches)", found.Where(m => !catalog.IsExact(m, q)).ToList());
            return Response.Html(html.Append("</body></html>").ToString());
        }

        static void ImdbSection(StringBuilder html, string heading, List<Movie> movies)
        {
            if (movies.Count == 0)
                return;
            html.Append("<p><b>" + heading + "</b> (Displaying " + movies.Count + " Results)\n<table>\n");
            for (int i = 0; i < movies.Count; i++)
            {
                Movie m = movies[i];
                html.Append("<tr><td valign=\"top\"><br>" + (i + 1) + ".</td><td valign=\"top\"><a href=\"/title/" + m.Id +
                            "/\" onclick=\"(new Image()).src='/rg/find-title-" + (i + 1) + "/title_popular/images/b.gif?link=/title/" + m.Id +
                            "/';\">" + HttpUtility.HtmlEncode(m.Title) + "</a> (" + m.Year + ")" + (m.IsSeries ? " (TV series)" : "") + "</td></tr>\n");
            }
            html.Append("</table>\n</p>\n");
        }

        static Response ImdbTitle(Movie m)
        {
            if (m == null)
                return null;
            string genres = string.Join(" | ", m.Genre.Split('|').Select(g => "<a href=\"/Sections/Genres/" + g + "/\">" + g + "</a>").ToArray());
            return Response.Html("<html><head><title>" + HttpUtility.HtmlEncode(m.Title) + " (" + m.Year + ")</title>\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"http://i.media-imdb.com/css/title.css\" />\n" +
                "<link rel=\"canonical\" href=\"http://www.imdb.com/title/" + m.Id + "/\" /></head><body>\n" +
                "<h1>" + HttpUtility.HtmlEncode(m.Title) + " <span>(" + m.Year + ")</span></h1>\n" +
                "<div class=\"info\"><h5>Genre:</h5>" + genres + "</div>\n" +
                "<div class=\"starbar-meta\"><h5>User Rating:</h5> <b>" + m.Rating + "/10</b> <a href=\"ratings\" class=\"tn15more\">" + m.Votes + " votes</a></div>\n" +
                "</body></html>");
        }

        Response RottenSearch(string search)
        {
            List<Movie> found = catalog.Search(search);
            if (found.Count == 0)
                return Response.Html("<html><head><title>Search</title></head><body><p>Sorry, nothing found.</p></body></html>");
            StringBuilder html = new StringBuilder("<html><head><title>Search</title></head><body><div id=\"search_results_main\"><table>\n");
            foreach (Movie m in found)
                html.Append("<tr><td class=\"firstCol title\"><a href=\"/m/" + m.Slug + "/\">" + HttpUtility.HtmlEncode(m.Title) + "</a></td><td>" + m.Year + "</td></tr>\n");
            return Response.Html(html.Append("</table></div></body></html>").ToString());
        }

        static Response RottenMovie(Movie m)
        {
            if (m == null)
                return null;
            return Response.Html("<html><head><title>" + HttpUtility.HtmlEncode(m.Title) + " - Rotten Tomatoes</title></head><body>\n" +
                "<span id=\"all-critics-meter\" class=\"meter\">" + m.Rotten + "</span></body></html>");
        }

        Response SourceForge()
        {
            string v = catalog.LatestRelease;
            return Response.Html("<html><head><title>MireNex | SourceForge.net</title></head><body>\n" +
                "<p>File released: /MireNex/MireNex v" + v + "/MireNex_" + v + "_setup.msi</p>\n" +
                "<a class=\"sfdl\" href=\"https://sourceforge.net/projects/mirenex/files/MireNex%20v" + v + "/MireNex_" + v + "_setup.msi/download\">Download Now!</a>\n" +
                "</body></html>");
        }

        #endregion

        #region Subtitle sites

        /// <summary>
        /// A subtitle file, an .srt made from the catalog entry. Podnapisi sends its file name unquoted.
        /// </summary>
        static Response SubtitleFile(Subtitle s, string quote = "\"")
        {
            if (s == null)
                return null;
            // Every subtitle download, including links ending in .zip, returns this two-cue
            // plain-text .srt rather than an archive.
            Response response = Response.Html("1\r\n00:00:01,000 --> 00:00:04,000\r\n" + s.Movie.Title + " (" + s.Movie.Year + ")\r\n\r\n" +
                                              "2\r\n00:00:05,000 --> 00:00:08,000\r\n" + s.Language + " subtitles for " + s.Release + "\r\n");
            response.ContentType = "application/octet-stream";
            response.Headers.Add("Content-Disposition: attachment; filename=" + quote + s.Release + ".srt" + quote);
            return response;
        }

        Response OpenSubtitles(string[] parts)
        {
            // /en/search2/sublanguageid-eng/moviename-Alien+(1979)
            if (parts.Length == 4 && parts[1] == "search2" && parts[3].StartsWith("moviename-"))
            {
                string code = parts[2].Substring("sublanguageid-".Length);
                List<Movie> found = catalog.Search(parts[3].Substring("moviename-".Length)).Where(m => OpenSubtitlesOf(m, code).Any()).ToList();
                if (found.Count == 0)
                    return Response.Html("<html><head><title>Subtitles - OpenSubtitles.org</title></head><body><p>Sorry, no results found.</p></body></html>");
                if (found.Count > 1)
                {
                    StringBuilder html = new StringBuilder("<html><head><title>Subtitles - " + parts[3].Substring(10) + " (results) - OpenSubtitles.org</title></head><body>\n" +
                        "<table id=\"search results\">\n<tr class=\"bnone\"><th>Movie</th><th>Date</th></tr>\n");
                    foreach (Movie m in found)
                        html.Append("<tr><td><a title=\"Subtitles " + m.Title + " (" + m.Year + ")\" href=\"/en/search/sublanguageid-" + code + "/idmovie-" + m.Id +
                                    "\">" + m.Title + " (" + m.Year + ")</a></td><td><a rel=\"nofollow\" href=\"/redir?dt=" + m.Year + "-01-01\">" + m.Year + "</a></td></tr>\n");
                    return Response.Html(html.Append("</table></body></html>").ToString());
                }
                List<Subtitle> subtitles = OpenSubtitlesOf(found[0], code).ToList();
                return subtitles.Count == 1 ? OpenSubtitlesSubtitlePage(subtitles[0]) : OpenSubtitlesMoviePage(found[0]);
            }
            // /en/search/sublanguageid-eng/idmovie-tt0078748[/rss_2_00]
            if (parts.Length >= 4 && parts[1] == "search" && parts[3].StartsWith("idmovie-"))
            {
                Movie movie = catalog.ById(parts[3].Substring("idmovie-".Length));
                if (movie == null)
                    return null;
                return parts.Length == 5 ? OpenSubtitlesRss(movie, parts[2].Substring("sublanguageid-".Length)) : OpenSubtitlesMoviePage(movie);
            }
            // /en/download/sub/1000
            if (parts.Length == 4 && parts[1] == "download")
                return SubtitleFile(catalog.SubtitleById(parts[3]));
            return null;
        }

        static IEnumerable<Subtitle> OpenSubtitlesOf(Movie m, string code)
        {
            return m.SubtitlesOf("opensubtitles").Where(s => code == "all" || s.LanguageCode == code);
        }

        static Response OpenSubtitlesMoviePage(Movie m)
        {
            StringBuilder html = new StringBuilder("<html><head><title>" + m.Title + " (" + m.Year + ") subtitles - OpenSubtitles.org</title>\n" +
                "<link rel=\"alternate\" type=\"application/rss+xml\" title=\"RSS\" href=\"http://www.opensubtitles.org/en/search/sublanguageid-all/idmovie-" + m.Id + "/rss_2_00\" />\n" +
                "</head><body>\n<table>\n");
            foreach (Subtitle s in m.SubtitlesOf("opensubtitles"))
                html.Append("<tr class=\"p a a_1\"><td><a href=\"/en/subtitles/" + s.Id + "\">" + s.Release + "</a><br /><span>" + s.Language +
                            "</span></td><td align=\"center\">" + s.Rating + "</td><td align=\"center\">" + s.Votes + "</td></tr>\n");
            return Response.Html(html.Append("</table>\n<!--//<![CDATA[ end of list //]]>-->\n</body></html>").ToString());
        }

        static Response OpenSubtitlesSubtitlePage(Subtitle s)
        {
            return Response.Html("<html><head><title>Subtitles " + s.Movie.Title + " - subtitles " + s.Language + " " + s.Cds + "CD</title></head><body>\n" +
                "<a href=\"/en/download/sub/" + s.Id + "\">Download (zip)</a>\n" +
                "<span title=\"Subtitle filename\">: " + s.Release + ".srt(" + (s.Count % 50 + 10) + " KB)</span>\n" +
                "<img alt=\"Uploader\" src=\"/u.gif\" />Uploader: " + s.Uploader + "</a>\n" +
                "<img alt=\"Vote for subtitles\" />" + s.Rating + " (" + s.Votes + " votes)\n</body></html>");
        }

        static Response OpenSubtitlesRss(Movie m, string code)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>OpenSubtitles.org</title>\n");
            // Every item carries the same fixed pubDate.
            foreach (Subtitle s in OpenSubtitlesOf(m, code))
                xml.Append("<item>\n<title>" + m.Title + " (" + m.Year + ") - " + s.Cds + "CD " + s.Language + "-subtitles (" + s.LanguageCode + ")</title>\n" +
                           "<link>http://www.opensubtitles.org/en/subtitles/" + s.Id + "</link>\n" +
                           "<description>Release: " + s.Release + "; Uploader: " + s.Uploader + "; Downloads: " + s.Count + "</description>\n" +
                           "<enclosure url=\"http://www.opensubtitles.org/en/download/sub/" + s.Id + "\" type=\"application/zip\" />\n" +
                           "<pubDate>Mon, 01 Jun 2009 10:00:00 GMT</pubDate>\n</item>\n");
            Response response = Response.Html(xml.Append("</channel></rss>").ToString());
            response.ContentType = "application/rss+xml";
            return response;
        }

        Response PodnapisiSearch(System.Collections.Specialized.NameValueCollection query)
        {
            // Subtitles in languages missing from podnapisiLanguages match only a search whose sJ
            // is 0 or absent.
            int languageId = int.Parse(query["sJ"] ?? "0");
            bool tv = query["tbsl"] == "3";
            IEnumerable<Subtitle> found = catalog.Search(query["sK"] ?? "").Where(m => m.IsSeries == tv).SelectMany(m => m.SubtitlesOf("podnapisi"))
                .Where(s => languageId == 0 || (podnapisiLanguages.ContainsKey(s.Language) && podnapisiLanguages[s.Language] == languageId));
            if (tv)
                found = found.Where(s => s.Season.ToString() == query["sTS"] && s.Episode.ToString() == query["sTE"]);

            string rowMarker = tv ? "NameSel" : "sort_column";
            StringBuilder html = new StringBuilder("<html><head><title>Podnapisi.net</title></head><body>\n<table class=\"" +
                (tv ? "seznam" : "list first_column_title") + "\">\n");
            foreach (Subtitle s in found)
            {
                string link = "/ppodnapisi/podnapis/i/" + s.Movie.Slug + "-subtitles-p" + s.Id;
                html.Append("<tr><td class=\"" + rowMarker + "\"><a href=\"" + link + "\">" + s.Movie.Title + "</a> (" + s.Movie.Year + ") <br />" + s.Release +
                            "</td><td><a rel=\"nofollow\" title=\"" + s.Language + " subtitles\" href=\"" + link + "\">" + s.Language +
                            "</a></td><td class=\"\">" + s.Cds + "CD</td><td class=\"\">" + s.Count + "</td><td class=\"\"><i>" + s.Language +
                            "</i></td><td class=\"\">/images/flags/" + s.LanguageCode + ".gif</td></tr>\n");
            }
            return Response.Html(html.Append("</table></body></html>").ToString());
        }

        static Response PodnapisiDownloadPage(Subtitle s)
        {
            if (s == null)
                return null;
            return Response.Html("<html><head><title>" + s.Release + " - Podnapisi.net</title></head><body>\n" +
                "<div class=\"podnapis_tabele_download\"><a href=\"/ppodnapisi/file/" + s.Id + ".zip\">Download</a></div></body></html>");
        }

        Response SubScene(string path, string[] parts, string q, string subtitleId)
        {
            if (path == "/filmsearch.aspx")
            {
                List<Movie> found = catalog.Search(q).Where(m => m.SubtitlesOf("subscene").Any()).ToList();
                if (found.Count == 1)
                    return SubSceneFilm(found[0]);
                StringBuilder html = new StringBuilder("<html><head><title>Search - Subscene</title></head><body>\n<div id=\"filmSearch\">\n");
                foreach (Movie m in found)
                    html.Append("<a href=\"/" + m.Slug + "/subtitles.aspx\">" + m.Title + " (" + m.Year + ")</a><br />\n");
                return Response.Html(html.Append("</div></body></html>").ToString());
            }
            if (parts.Length == 2 && parts[1] == "subtitles.aspx")
                return SubSceneFilm(catalog.BySlug(parts[0]));
            if (path == "/downloadissue.aspx" && catalog.SubtitleById(subtitleId) != null)
                return Response.Html("<html><head><title>Download - Subscene</title></head><body>\n<h1>Alternative download</h1>\n" +
                                     "<a href=\"/subtitle/download/" + subtitleId + ".zip\">Download</a></body></html>");
            if (path.StartsWith("/subtitle/download/"))
                return SubtitleFile(catalog.SubtitleById(Path.GetFileNameWithoutExtension(path)));
            return null;
        }

        static Response SubSceneFilm(Movie m)
        {
            if (m == null)
                return null;
            StringBuilder html = new StringBuilder("<html><head><title>" + m.Title + " - Subtitles - Subscene</title></head><body>\n<table class=\"filmSubtitleList\">\n");
            foreach (Subtitle s in m.SubtitlesOf("subscene"))
                html.Append("<tr><td class=\"a1\"><a href=\"/" + m.Slug + "/" + s.Language.ToLower() + "/subtitle-" + s.Id + ".aspx\">\n<span class=\"l r\">\n\t" +
                            s.Language + " </span>\n<span id=\"r" + s.Id + "\">" + s.Release + "</span></a></td><td class=\"a3\">" + s.Count + "</td></tr>\n");
            return Response.Html(html.Append("</table></body></html>").ToString());
        }

        Response SubtitleSource(string[] parts)
        {
            if (parts.Length == 2 && parts[0] == "search")
            {
                StringBuilder html = new StringBuilder("<html><head><title>Search - SubtitleSource.org</title></head><body>\n<ul id=\"searchResults\">\n");
                foreach (Movie m in catalog.Search(parts[1]).Where(m => m.SubtitlesOf("subtitlesource").Any()))
                    html.Append("<li><a href=\"/title/" + m.Id + "\">" + m.Title + " (" + m.Year + ")</a></li>\n");
                return Response.Html(html.Append("</ul></body></html>").ToString());
            }
            if (parts.Length == 2 && parts[0] == "title")
            {
                Movie m = catalog.ById(parts[1]);
                if (m == null)
                    return null;
                StringBuilder html = new StringBuilder("<html><head><title>" + m.Title + " (" + m.Year + ") - SubtitleSource.org</title></head><body>\n<table class=\"subtitleList\">\n");
                foreach (Subtitle s in m.SubtitlesOf("subtitlesource"))
                    html.Append("<tr class=\"sub\"><td class=\"release\">" + s.Release + "</td><td class=\"language\">" + s.Language + "</td><td class=\"uploader\">" +
                                s.Uploader + "</td><td class=\"cds\">" + s.Cds + "</td><td class=\"download\"><a href=\"/download/zip/" + s.Id + "\">Download</a></td></tr>\n");
                return Response.Html(html.Append("</table></body></html>").ToString());
            }
            if (parts.Length == 3 && parts[0] == "download")
                return SubtitleFile(catalog.SubtitleById(parts[2]));
            return null;
        }

        #endregion

        #region Trailer sites

        IEnumerable<Movie> WithTrailers()
        {
            return catalog.Movies.Where(m => m.TrailerHosts != null);
        }

        /// <summary>
        /// The link of one quality: Apple's links are on the old host, which the program rewrites to www.apple.com.
        /// </summary>
        static string TrailerLink(Movie m, int quality)
        {
            string q = Catalog.Qualities[quality];
            if (m.TrailerHosts[quality] == "apple")
                return "http://movies.apple.com/movies/" + m.Slug + "/" + m.Slug + "_" + q + ".mov";
            return "http://www.hd-trailers.net/trailers/" + m.Slug + "_" + q + ".mov";
        }

        Response HdTrailers(string path, string[] parts, string range)
        {
            if (path == "/blog/feed/")
            {
                StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\" xmlns:content=\"http://purl.org/rss/1.0/modules/content/\">\n" +
                                                      "<channel><title>HD-Trailers.net</title>\n");
                foreach (Movie m in WithTrailers())
                    xml.Append("<item><title>" + m.Title + "</title><content:encoded><![CDATA[" + (m.FeedPoster ? "<p><img src=\"http://www.hd-trailers.net/posters/" + m.Slug +
                               ".png\" alt=\"" + m.Title + " Poster\" /></p>" : "") + "<p><strong>Download</strong>: " + DownloadLinks(m, ", ") + "</p>]]></content:encoded></item>\n");
                Response response = Response.Html(xml.Append("</channel></rss>").ToString());
                response.ContentType = "application/rss+xml";
                return response;
            }
            if (path == "/blog/")
            {
                StringBuilder html = new StringBuilder("<html><head><title>HD-Trailers.net Blog</title></head><body>\n");
                foreach (Movie m in WithTrailers())
                    html.Append("<div class=\"entry\"><h2><a title=\"" + m.Title + "\" href=\"/movie/" + m.Slug + "/\">" + m.Title + "</a></h2>\n" +
                                "<p><strong>Link to Catalog</strong> <img src=\"http://www.hd-trailers.net/posters/" + m.Slug + ".png\" /></p>\n" +
                                "<p><strong>Download</strong>: " + DownloadLinks(m, " ") + "</p>\n<div class=\"ratingblock\"></div><p class=\"tags\"><a href=\"/category/trailers/\">Trailers</a></p><div class=\"cat_tags_close\"></div></div>\n");
                return Response.Html(html.Append("</body></html>").ToString());
            }
            if (parts.Length == 2 && parts[0] == "movie")
            {
                Movie m = catalog.BySlug(parts[1]);
                if (m == null || m.TrailerHosts == null)
                    return null;
                StringBuilder html = new StringBuilder("<html><head><title>" + m.Title + " - HD-Trailers.net</title></head><body>\n<table class=\"bottomTable\" cellspacing=\"0\">\n" +
                                                       "<tr><td class=\"bottomTableName\" rowspan=\"2\">Trailer</td>");
                for (int q = 0; q < 3; q++)
                    if (m.TrailerHosts[q] != null)
                        html.Append("<td class=\"bottomTableResolution\"><a href=\"" + TrailerLink(m, q) + "\" rel=\"nofollow\" target=\"link\">" + Catalog.Qualities[q] + "</a></td>");
                return Response.Html(html.Append("<td class=\"bottomTableIcon\"></td></tr>\n</table></body></html>").ToString());
            }
            if (parts.Length == 2 && parts[0] == "posters")
                return Poster(catalog.BySlug(Path.GetFileNameWithoutExtension(parts[1])));
            if (parts.Length == 2 && parts[0] == "trailers")
                return TrailerFile(parts[1], "site", range);
            return null;
        }

        static string DownloadLinks(Movie m, string separator)
        {
            List<string> links = new List<string>();
            for (int q = 0; q < 3; q++)
                if (m.TrailerHosts[q] != null)
                    links.Add("<a href=\"" + TrailerLink(m, q).Replace("&", "&amp;") + "\">" + Catalog.Qualities[q] + "</a>");
            return string.Join(separator, links.ToArray());
        }

        static Response Poster(Movie m)
        {
            if (m == null)
                return null;
            // The poster is a plain 40×60 PNG in one colour, taken from the low 24 bits of the
            // slug's hash code.
            using (Bitmap poster = new Bitmap(40, 60))
            using (Graphics g = Graphics.FromImage(poster))
            using (MemoryStream png = new MemoryStream())
            {
                int hash = m.Slug.GetHashCode() & 0xffffff;
                g.Clear(Color.FromArgb(255, hash >> 16, (hash >> 8) & 0xff, hash & 0xff));
                poster.Save(png, ImageFormat.Png);
                return new Response { ContentType = "image/png", Body = png.ToArray() };
            }
        }

        /// <summary>
        /// A trailer file named slug_[h]480p.mov: a QuickTime ftyp atom and then filler up to the catalog's size.
        /// A Range request gets 206 and Content-Range, one past the end 416.
        /// </summary>
        Response TrailerFile(string name, string host, string range)
        {
            int cut = name.LastIndexOf('_');
            if (cut < 0 || !name.EndsWith(".mov"))
                return null;
            Movie m = catalog.BySlug(name.Substring(0, cut));
            int quality = Array.IndexOf(Catalog.Qualities, name.Substring(cut + 1, name.Length - cut - 5).TrimStart('h'));
            if (m == null || m.TrailerHosts == null || quality < 0 || m.TrailerHosts[quality] != host)
                return null;

            byte[] movie = new byte[m.TrailerSize];
            Encoding.ASCII.GetBytes("\0\0\0\u0014ftypqt  \0\0\0\0qt  ").CopyTo(movie, 0);
            // The body is not a playable movie: after the 20-byte header, each byte is filler
            // computed from its offset and the quality. For example, byte 20 at quality 1 is 141.
            for (int i = 20; i < movie.Length; i++)
                movie[i] = (byte)(i * 7 + quality);

            Response response = new Response { ContentType = "video/quicktime", Body = movie };
            // Only a single bytes=from-to range is served, and an end past the file is cut to the
            // last byte. For a 1000-byte file, "bytes=900-5000" gives 206 with 100 bytes and
            // "Content-Range: bytes 900-999/1000".
            if (range != null && range.StartsWith("bytes="))
            {
                string[] bounds = range.Substring(6).Split('-');
                int from = int.Parse(bounds[0]);
                int to = bounds[1].Length > 0 ? Math.Min(int.Parse(bounds[1]), movie.Length - 1) : movie.Length - 1;
                if (from >= movie.Length)
                {
                    response = Response.Error(416, "Requested Range Not Satisfiable");
                    response.Headers.Add("Content-Range: bytes */" + movie.Length);
                    return response;
                }
                response.Status = 206;
                response.Reason = "Partial Content";
                response.Body = movie.Skip(from).Take(to - from + 1).ToArray();
                response.Headers.Add("Content-Range: bytes " + from + "-" + to + "/" + movie.Length);
            }
            return response;
        }

        #endregion
    }
}
