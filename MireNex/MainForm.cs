/*
 * Builds the main window in code and drives every feature from its button handlers. A search fills
 * the shared result fields (searchTitle, language, imdbDetails, imdbLink, rottenRating, entries,
 * trailers and the parser instances), and ShowSearch renders them. SaveSearch and OpenSearch write
 * and restore that same set of fields. Network work goes through RunInBackground, which runs it on
 * a worker thread while the UI thread keeps pumping messages, then rethrows any failure on the UI
 * thread. Settings are loaded into config on Load and written back on FormClosed, so every handler
 * relies on Load having run; Shown may open the Trailer AutoDownloader once config is ready.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MireNex.Business;
using MireNex.Forms;
using MireNex.Forms.HDTrailers;
using MireNex.HDTrailers;
using MireNex.MovieStructure;
using MireNex.Podnapisi;
using MireNex.SubtitleSource;
using MireNexManager.SubScene;

namespace MireNex
{
    /// <summary>
    /// The main window: searches the subtitle sources, IMDb, Rotten Tomatoes and HD-Trailers for a title,
    /// downloads subtitles, saves and opens searches, and opens the Trailer AutoDownloader.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// A title that an ambiguous search proposed, with the source that can list it.
        /// </summary>
        private class PossibleTitle
        {
            /// <summary>
            /// The parser that proposed the title is kept so that a double-click can ask that same
            /// instance for the title's list through GetList(Url).
            /// </summary>
            public SubtitleParserModel Parser;
            public string Source, Title, Url;

            public override string ToString()
            {
                // Used as the ListBox text and in the status message. For example, Title " Alien "
                // from Podnapisi.net shows as "Alien (Podnapisi.net)". A null Title throws here.
                return Title.Trim() + " (" + Source + ")";
            }
        }

        private TextBox titleBox;
        private TextBox languageBox;
        private TextBox infoBox;
        private ListView resultsList;
        private ListBox possibleTitlesList;
        private ListBox trailersList;
        private Label statusLabel;
        /// <summary>
        /// Shared with resultsList as its ListViewItemSorter; resultsList_ColumnClick changes its
        /// column and order and then asks the list to sort again.
        /// </summary>
        private ListViewColumnSorter sorter = new ListViewColumnSorter();

        /// <summary>
        /// Stays null until MainForm_Load runs; every handler below reads it.
        /// </summary>
        private AppConfig config;
        /// <summary>
        /// One instance is kept and shown again; a new one is made only after the previous window
        /// has been closed and disposed.
        /// </summary>
        private TrailerAutoDownloaderForm trailerAutoDownloader;

        // What the last search found, kept for Save search.
        private string searchTitle, language, rottenRating = "", imdbLink;
        private IMDbParser imdbParser;
        private IMDbParser.IMDbDetails imdbDetails;
        private OpenSubtitlesSiteParser openSubtitlesParser;
        /// <summary>
        /// Replaced by each search, extended by each double-clicked possible title and written
        /// whole by SaveSearch, so it matches the rows in resultsList.
        /// </summary>
        private List<MovieNodeEntry> entries = new List<MovieNodeEntry>();
        private List<HDTrailerParser.TrailerMovieSource> trailers;

        /// <summary>
        /// The program's version, under which its registry values are kept.
        /// </summary>
        public static string ApplicationProductVersion
        {
            get { return Application.ProductVersion; }
        }

        public MainForm()
        {
            Text = "MireNex";
            ClientSize = new Size(780, 560);

            titleBox = new TextBox { Name = "titleBox", Location = new Point(12, 12), Width = 300 };
            languageBox = new TextBox { Name = "languageBox", Location = new Point(320, 12), Width = 100 };
            Button searchButton = new Button { Name = "searchButton", Text = "Search", Location = new Point(428, 10) };
            searchButton.Click += searchButton_Click;
            AcceptButton = searchButton;

            infoBox = new TextBox { Name = "infoBox", Location = new Point(12, 42), Size = new Size(756, 60), Multiline = true, ReadOnly = true };

            resultsList = new ListView { Name = "resultsList", Location = new Point(12, 108), Size = new Size(756, 250), View = View.Details, FullRowSelect = true };
            // The column order matches the sub-item order in AddRows, so the "Release" column
            // shows the entry's Provider value.
            foreach (string column in new[] { "Title", "Release", "Language", "CDs", "Source" })
                resultsList.Columns.Add(column, 150);
            resultsList.ListViewItemSorter = sorter;
            resultsList.ColumnClick += resultsList_ColumnClick;

            possibleTitlesList = new ListBox { Name = "possibleTitlesList", Location = new Point(12, 364), Size = new Size(370, 120) };
            possibleTitlesList.DoubleClick += possibleTitlesList_DoubleClick;
            trailersList = new ListBox { Name = "trailersList", Location = new Point(398, 364), Size = new Size(370, 120) };

            FlowLayoutPanel buttons = new FlowLayoutPanel { Location = new Point(12, 490), Size = new Size(756, 32) };
            AddButton(buttons, "Download Subtitle", downloadButton_Click);
            AddButton(buttons, "Save Search", saveButton_Click);
            AddButton(buttons, "Open Search", openButton_Click);
            AddButton(buttons, "Trailer AutoDownloader", trailerButton_Click);
            AddButton(buttons, "Check for Update", updateButton_Click);

            statusLabel = new Label { Name = "statusLabel", Location = new Point(12, 530), Size = new Size(756, 20) };

            Controls.AddRange(new Control[] { titleBox, languageBox, searchButton, infoBox, resultsList, possibleTitlesList, trailersList, buttons, statusLabel });
            Load += MainForm_Load;
            Shown += MainForm_Shown;
            FormClosed += MainForm_FormClosed;
        }

        private static void AddButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
        }

        #region Settings

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The test uses a path relative to the working directory. Without the file, the
            // defaults below are used: the four subtitle sources, each paired with true, in the
            // order their searches will run, with English as the default language and 720p
            // quality.
            if (File.Exists("appsettings.ssv"))
                config = AppConfig.DeSerialize();
            else
                config = new AppConfig(new[] { true, true, true, true, true }, false, false, false, false, true, false, true, false, false, false, false, false,
                    new List<string>(), new List<Pair<string, bool>> { new Pair<string, bool>("OpenSubtitles.org", true), new Pair<string, bool>("Podnapisi.net", true),
                        new Pair<string, bool>("SubScene.com", true), new Pair<string, bool>("SubtitleSource.org", true) },
                    3, new List<string>(), "English", DownloadQuality.Q720p, false);
            languageBox.Text = config.DefaultLanguage;
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Shown always comes after Load, so config is already set; the click handler is called
            // directly with null arguments, which it does not use.
            if (config.EnableTrailerAutoDownloader)
                trailerButton_Click(null, null);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            config.Serialize();
        }

        #endregion

        /// <summary>
        /// Runs the work on another thread and keeps the window responsive until it ends, as SubtitleTracker does.
        /// </summary>
        private void RunInBackground(ThreadStart work)
        {
            Exception failure = null;
            Thread worker = new Thread(() =>
            {
                try { work(); }
                catch (Exception ex) { failure = ex; }
            });
            worker.Start();
            // The calling UI thread waits here but dispatches window messages every 10 ms. Those
            // messages include clicks, so other handlers of this form can run while the work is
            // still going.
            while (worker.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // A failure in the work is thrown from this call, on the calling thread, only after
            // the worker has ended.
            if (failure != null)
                throw failure;
        }

        #region Search

        /// <summary>
        /// Clears every result field first, so a new search never mixes with the previous search or
        /// an opened one. It then runs the IMDb, Rotten Tomatoes, subtitle source and trailer
        /// lookups in that order on a worker thread. The IMDb details feed the Rotten Tomatoes
        /// title, the OpenSubtitles parser and the trailer page name. Each site's failure is
        /// collected as text while the other sites still run.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            // A blank or spaces-only title stops here and leaves the previous results shown.
            if (titleBox.Text.Trim() == "")
            {
                statusLabel.Text = "Enter a movie title to search for.";
                return;
            }

            searchTitle = titleBox.Text.Trim();
            language = languageBox.Text.Trim();
            statusLabel.Text = "Searching...";
            resultsList.Items.Clear();
            possibleTitlesList.Items.Clear();
            entries = new List<MovieNodeEntry>();
            imdbParser = null;
            imdbDetails = null;
            imdbLink = null;
            rottenRating = "";
            trailers = null;
            openSubtitlesParser = null;

            List<string> failures = new List<string>();
            List<PossibleTitle> possibleTitles = new List<PossibleTitle>();
            RunInBackground(() =>
            {
                // Only the IMDb lookups use this HTML-coded form; the other sites get searchTitle
                // as typed.
                string query = CharacterMapping.ReplaceSymbolsToHTMLCode(searchTitle);
                try
                {
                    // imdbLink is set inside the test. The details are fetched only when both a
                    // best title and its link are found; otherwise imdbDetails stays null and
                    // ShowSearch reports IMDb as not found.
                    if (IMDbSearchParser.GetBestTitleWithYear(query) != null && (imdbLink = IMDbSearchParser.GetIMDbLinkOfBestTitle(query)) != null)
                        imdbDetails = (imdbParser = new IMDbParser(imdbLink)).GetDetails();
                }
                catch (Exception ex)
                {
                    failures.Add("IMDb: " + ex.Message);
                }

                // Uses the IMDb title when one was found, else the typed title. On failure
                // rottenRating stays empty, which hides its line in ShowSearch.
                if (config.EnableRottenRatingSync)
                    try { rottenRating = new RottenRatingSiteParser(imdbDetails != null ? imdbDetails.Title : searchTitle).GetRating(); }
                    catch (Exception ex) { failures.Add("Rotten Tomatoes: " + ex.Message); }

                // Sources run in the order of config.Sources; any source whose selection is off is
                // skipped.
                foreach (Pair<string, bool> source in config.Sources)
                {
                    if (!config.GetSourceSelectedByValue(source.Item1))
                        continue;
                    SubtitleParserModel parser = null;
                    try
                    {
                        // Each parser gets its own copy of the providers, so a parser that changes
                        // its list does not change config.DefaultProviders or the next parser's
                        // list.
                        List<string> providers = new List<string>(config.DefaultProviders);
                        // A source name not matched here leaves parser null; the GetList call
                        // below then throws, and the source is reported as a failure.
                        switch (source.Item1)
                        {
                            case "OpenSubtitles.org":
                                // This parser is also kept in openSubtitlesParser for SaveSearch,
                                // and it gets the IMDb details (possibly null) before its search
                                // runs.
                                parser = openSubtitlesParser = new OpenSubtitlesSiteParser(searchTitle, language, providers, config.ForceExactTitleSearch);
                                openSubtitlesParser.IMDBDetails = imdbDetails;
                                break;
                            case "Podnapisi.net":
                                parser = new PodnapisiParser(searchTitle, language, providers);
                                break;
                            case "SubScene.com":
                                parser = new SubSceneParser(searchTitle, language, providers);
                                break;
                            case "SubtitleSource.org":
                                parser = new SubtitleSourceParser(new SubtitleParserModel.SubtitleParserModelCriteria(searchTitle, language, providers), config.ForceExactTitleSearch);
                                break;
                        }
                        List<MovieNodeEntry> found = parser.GetList();
                        if (found != null)
                            entries.AddRange(found);
                        // An ambiguous search adds one PossibleTitle per proposed title and URL,
                        // each keeping this parser. Any state other than Successfull is reported
                        // as the source name followed by the state's name.
                        if (parser.SearchResult == SubtitleParserModel.SearchResultState.AmbiguousSearch)
                            foreach (Pair<string, string> title in parser.PossibleTitles)
                                possibleTitles.Add(new PossibleTitle { Parser = parser, Source = source.Item1, Title = title.Item1, Url = title.Item2 });
                        else if (parser.SearchResult != SubtitleParserModel.SearchResultState.Successfull)
                            failures.Add(source.Item1 + ": " + parser.SearchResult);
                    }
                    catch (Exception ex)
                    {
                        failures.Add(source.Item1 + ": " + ex.Message);
                    }
                }

                if (config.SearchForTrailers)
                {
                    // Turns the title into a lower-case, dash-joined page name. RemoveEmptyEntries
                    // folds repeated spaces, so "The  Dark Knight" becomes "the-dark-knight".
                    string slug = String.Join("-", (imdbDetails != null ? imdbDetails.Title : searchTitle).ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    HDTrailerParser trailerParser = new HDTrailerParser("http://www.hd-trailers.net/movie/" + slug + "/");
                    trailers = trailerParser.FetchMovieTrailersList();
                }
            });

            // The worker has ended by this point, so the UI thread can read the fields and lists
            // it filled without locking.
            ShowSearch();
            possibleTitlesList.Items.AddRange(possibleTitles.ToArray());
            // For example, 12 entries and one IMDb failure give "12 subtitles found. IMDb: "
            // followed by that failure's message.
            statusLabel.Text = entries.Count + " subtitles found." + (failures.Count > 0 ? " " + String.Join("; ", failures.ToArray()) : "");
        }

        /// <summary>
        /// Puts what the last search (or an opened one) found into the window.
        /// </summary>
        private void ShowSearch()
        {
            // Shows title, year, genre, rating and votes, with the link on a second line, or
            // "IMDb: not found" when there are no details.
            infoBox.Text = imdbDetails == null ? "IMDb: not found" :
                imdbDetails.Title + " (" + imdbDetails.Year + ")  Genre: " + imdbDetails.Genre + "  IMDb rating: " + imdbDetails.Rating +
                " (" + imdbDetails.Votes + " votes)\r\n" + imdbLink;
            // An empty rating means it was not fetched or the fetch failed; either way no line is
            // added.
            if (rottenRating != "")
                infoBox.Text += "\r\nRotten Tomatoes: " + rottenRating;

            resultsList.Items.Clear();
            AddRows(entries);

            trailersList.Items.Clear();
            // One line per link of each trailer: the trailer's title, the link's second item, a
            // colon, then its first item.
            if (trailers != null)
                foreach (HDTrailerParser.TrailerMovieSource trailer in trailers)
                    foreach (Pair<string, string> link in trailer.Sources)
                        trailersList.Items.Add(trailer.MovieSourceInfoTitle + " " + link.Item2 + ": " + link.Item1);
        }

        /// <summary>
        /// The entry itself goes into Tag, which downloadButton_Click reads back.
        /// </summary>
        private void AddRows(List<MovieNodeEntry> rows)
        {
            foreach (MovieNodeEntry entry in rows)
                resultsList.Items.Add(new ListViewItem(new[] { entry.Title, entry.Provider, entry.Language, entry.CDs.ToString(), entry.Source }) { Tag = entry });
        }

        private void resultsList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The same column again turns the order round.
            if (sorter.SortColumn == e.Column && sorter.Order == SortOrder.Ascending)
                sorter.Order = SortOrder.Descending;
            else
                sorter.Order = SortOrder.Ascending;
            // A different column always starts ascending. For example, clicking column 2 twice
            // gives ascending, then descending.
            sorter.SortColumn = e.Column;
            resultsList.Sort();
        }

        /// <summary>
        /// Loads the entries of a proposed title through the parser that proposed it. A null list
        /// leaves the results as they are and shows the parser's state. Otherwise the rows are
        /// appended with no check for duplicates, so loading the same title twice lists its entries
        /// twice.
        /// </summary>
        private void possibleTitlesList_DoubleClick(object sender, EventArgs e)
        {
            PossibleTitle chosen = possibleTitlesList.SelectedItem as PossibleTitle;
            if (chosen == null)
                return;

            List<MovieNodeEntry> found = null;
            RunInBackground(() => found = chosen.Parser.GetList(chosen.Url));
            if (found == null)
            {
                statusLabel.Text = chosen.Source + ": " + chosen.Parser.SearchResult;
                return;
            }
            entries.AddRange(found);
            AddRows(found);
            statusLabel.Text = found.Count + " subtitles found for " + chosen;
        }

        #endregion

        #region Download subtitle

        /// <summary>
        /// Saves the first selected row's subtitle. The suggested name is the entry's Provider plus
        /// ".srt", for example "Alien.1979.DVDRip.srt".
        /// </summary>
        private void downloadButton_Click(object sender, EventArgs e)
        {
            if (resultsList.SelectedItems.Count == 0)
            {
                statusLabel.Text = "Choose a subtitle to download.";
                return;
            }

            MovieNodeEntry entry = (MovieNodeEntry)resultsList.SelectedItems[0].Tag;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = entry.Provider + ".srt";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    DownloadSubtitle(entry, dialog.FileName);
            }
        }

        /// <summary>
        /// Saves the subtitle of the entry to the file, through the download page where the site has one.
        /// </summary>
        public void DownloadSubtitle(MovieNodeEntry entry, string fileName)
        {
            FileDownloader downloader = new FileDownloader();
            // Progress comes from the download running on the worker, so Invoke passes it to the
            // UI thread and waits; this works because RunInBackground keeps pumping messages. For
            // example, 2048 of 4096 bytes shows "Downloading... 2048 of 4096 bytes", and a length
            // of 0 or less drops the "of" part.
            downloader.DownloadProgressFired += (bytes, length) => statusLabel.Invoke((MethodInvoker)(() =>
                statusLabel.Text = "Downloading... " + bytes + (length > 0 ? " of " + length : "") + " bytes"));
            RunInBackground(() =>
            {
                string link = entry.DownloadLink;
                // Podnapisi and SubScene entries are turned into a file link by their parser's
                // GetDownloadLink on the worker thread; links from the other sources are used as
                // stored.
                if (entry.Source == "Podnapisi.net")
                    link = PodnapisiParser.GetDownloadLink(link);
                else if (entry.Source == "SubScene.com")
                    link = SubSceneParser.GetDownloadLink(link);
                downloader.DownloadFile(link, fileName);
            });

            // An empty ErrorStatus is taken as success; any other text is shown in a message box.
            if (downloader.ErrorStatus != "")
            {
                statusLabel.Text = "Download failed.";
                MessageBox.Show(this, downloader.ErrorStatus, "Download Subtitle", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                statusLabel.Text = "Saved " + fileName;
        }

        #endregion

        #region Saved searches

        private void saveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "MireNex search|*.mss" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveSearch(dialog.FileName);
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "MireNex search|*.mss" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OpenSearch(dialog.FileName);
        }

        /// <summary>
        /// Writes the current result fields. With no IMDb details, every detail field is stored as
        /// null, and the fixed values "", false and 0 are passed in every save.
        /// </summary>
        public void SaveSearch(string fileName)
        {
            IMDbParser.IMDbDetails d = imdbDetails;
            new MovieSearchSerializeableObject(searchTitle, language, config.DefaultProviders,
                d == null ? null : d.Title, d == null ? null : d.Year, d == null ? null : d.Genre, d == null ? null : d.Rating, d == null ? null : d.Votes,
                rottenRating, imdbLink, "", false, 0, openSubtitlesParser, entries, imdbParser, imdbDetails, trailers).Serialize(fileName);
            statusLabel.Text = "Search saved to " + fileName;
        }

        public void OpenSearch(string fileName)
        {
            // Replaces every result field and both text boxes with the saved ones. The possible
            // titles are cleared because SaveSearch does not pass them.
            MovieSearchSerializeableObject search = MovieSearchSerializeableObject.Deserialize(fileName);
            titleBox.Text = searchTitle = search.SearchTitle;
            languageBox.Text = language = search.Language;
            imdbDetails = search.IMDbDetails;
            imdbParser = search.SiteParseInstance;
            imdbLink = search.ResIMDbLink;
            rottenRating = search.ResRottenRating;
            openSubtitlesParser = search.MovieInstance;
            entries = search.Entries;
            trailers = search.HDTrailerList;
            possibleTitlesList.Items.Clear();
            ShowSearch();
            statusLabel.Text = "Search opened from " + fileName;
        }

        #endregion

        #region Trailer AutoDownloader and update check

        private void trailerButton_Click(object sender, EventArgs e)
        {
            // A closed window is disposed, so a fresh one is made. Settings and event handlers are
            // applied only when an instance is made, so later changes to the popup setting reach
            // only a new instance.
            if (trailerAutoDownloader == null || trailerAutoDownloader.IsDisposed)
            {
                trailerAutoDownloader = new TrailerAutoDownloaderForm(config.DownloadQuality);
                trailerAutoDownloader.MaxSimulataneousDownloads = config.MaxSimulataneousDownloads;
                trailerAutoDownloader.StatusUpdated += status => statusLabel.Text = "Trailer AutoDownloader: " + status;
                if (config.EnableTrailerDownloadPopupAlert)
                    trailerAutoDownloader.DownloadEntryAdded += trailerAutoDownloader_DownloadEntryAdded;
            }
            trailerAutoDownloader.Show();
            trailerAutoDownloader.WindowState = FormWindowState.Normal;
            trailerAutoDownloader.Activate();
        }

        /// <summary>
        /// BeginInvoke queues the message box on the UI thread without holding up the thread that
        /// raised the event; line breaks in the title become spaces.
        /// </summary>
        private void trailerAutoDownloader_DownloadEntryAdded(string movieSource, string movieTitle)
        {
            // A null title only says that the completed list shrank.
            if (movieTitle != null)
                BeginInvoke((MethodInvoker)(() => MessageBox.Show(this, "The trailer of " + movieTitle.Replace("\n", " ") + " has been downloaded.",
                    "Trailer AutoDownloader", MessageBoxButtons.OK, MessageBoxIcon.Information)));
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // The update check compares major.minor, for example 1.0 for version 1.0.0.0.
            string[] version = ApplicationProductVersion.Split('.');
            float current = float.Parse(version[0] + "." + version[1], CultureInfo.InvariantCulture);
            string link = null;
            try
            {
                // A failure of the check is thrown here by RunInBackground and shown only in the
                // status line; a null link means there is no newer version.
                RunInBackground(() => link = UpdateChecker.CheckForUpdate(current));
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Update check failed: " + ex.Message;
                return;
            }
            MessageBox.Show(this, link == null ? "MireNex is up to date." : "A new version is available:\r\n" + link, "Check for Update",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion
    }
}
