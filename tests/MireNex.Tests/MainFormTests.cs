/*
 * Drives MainForm end to end through WindowThread, which hosts the form on its own thread; every
 * read or change of a control goes through Invoke. Each test works inside a TempFolder. The tests
 * search by title, read the results list as rows of column texts, and assert on the info box,
 * trailers, status line and saved files. They cover subtitle download, choosing among possible
 * titles, the trailer downloader's failure status, reopening a saved search, and settings kept
 * between starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using MireNex.Business;
using MireNex.Forms;
using MireNex.MovieStructure;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// The main window, with the stand-in serving the sites.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// Setting the title and clicking Search in one Invoke makes both run on the form's thread,
        /// in that order, before the test reads any results.
        /// </summary>
        private static void Search(WindowThread window, string title)
        {
            window.Invoke(() =>
            {
                window.Form.Controls.Find("titleBox", true)[0].Text = title;
                ((Button)window.Form.Controls.Find("searchButton", true)[0]).PerformClick();
            });
        }

        private static string[][] Rows(WindowThread window)
        {
            var results = window.Control<ListView>("resultsList");
            // Each row is the text of every subitem; the tests use column 1 as the release name, 2
            // as the language and 4 as the source.
            return window.Invoke(() => results.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray());
        }

        [Fact]
        public void SearchListsTheSourcesRowsWithIMDbRatingAndTrailersAndDownloadsASubtitle()
        {
            using (new TempFolder())
            {
                var window = new WindowThread(() => new MainForm());
                Search(window, "Alien");

                string[][] rows = Rows(window);
                // Both sides are distinct and sorted, so every one of the four sources must give
                // at least one row, and no other source may appear.
                Assert.Equal(new[] { "OpenSubtitles.org", "Podnapisi.net", "SubScene.com", "SubtitleSource.org" }, rows.Select(r => r[4]).Distinct().OrderBy(s => s));
                Assert.Contains(rows, r => r[1] == "Alien.Directors.Cut.DVDRip-FXG" && r[2] == "English" && r[4] == "Podnapisi.net");
                string info = window.Invoke(() => window.Form.Controls.Find("infoBox", true)[0].Text);
                Assert.Contains("Alien (1979)  Genre: Horror | Sci-Fi  IMDb rating: 8.5 (512,345 votes)", info);
                Assert.Contains("Rotten Tomatoes: 97%", info);
                Assert.Equal(3, window.Invoke(() => window.Control<ListBox>("trailersList").Items.Count));

                // Each list item's Tag holds its MovieNodeEntry; this takes the first
                // Podnapisi.net row's entry to download.
                var podnapisi = window.Invoke(() => window.Control<ListView>("resultsList").Items.Cast<ListViewItem>().Select(i => (MovieNodeEntry)i.Tag).First(e => e.Source == "Podnapisi.net"));
                window.Invoke(() => ((MainForm)window.Form).DownloadSubtitle(podnapisi, "podnapisi.srt"));
                Assert.Equal("Saved podnapisi.srt", window.Invoke(() => window.Control<Label>("statusLabel").Text));
                // The Provider must appear in the saved file's text, which ties the file to the
                // chosen entry and not just to any download.
                Assert.Contains(podnapisi.Provider, File.ReadAllText("podnapisi.srt"));
                window.Close();
            }
        }

        [Fact]
        public void EmptyTitleIsRefusedAndAnAmbiguousTitleOffersItsPossibleTitles()
        {
            using (new TempFolder())
            {
                var window = new WindowThread(() => new MainForm());
                // A title of only spaces counts as empty, so the search is refused and the list
                // stays empty.
                Search(window, "  ");
                Assert.Equal("Enter a movie title to search for.", window.Invoke(() => window.Control<Label>("statusLabel").Text));
                Assert.Empty(Rows(window));

                Search(window, "Batman");
                var possible = window.Control<ListBox>("possibleTitlesList");
                Assert.Contains("Batman Begins (2005) (SubScene.com)", window.Invoke(() => possible.Items.Cast<object>().Select(i => i.ToString()).ToArray()));
                // The row count before the double-click lets the check below look only at rows
                // that the chosen title added.
                int before = Rows(window).Length;
                window.Invoke(() =>
                {
                    possible.SelectedIndex = possible.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Batman Begins (2005) (SubScene.com)");
                    // OnDoubleClick is protected, so reflection is used to raise the list box's
                    // DoubleClick as a user double-click would.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(possible, new object[] { EventArgs.Empty });
                });
                Assert.Contains(Rows(window).Skip(before), r => r[1] == "Batman.Begins.2005.DVDRip.XviD-DiAMOND" && r[4] == "SubScene.com");
                window.Close();
            }
        }

        [Fact]
        public void TrailerAutoDownloaderStatusShowsOnTheStatusLine()
        {
            using (new TempFolder())
            {
                // The sites are unreachable: requests go to a port where nothing listens.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // DefaultWebProxy is process-wide, so every request in the process goes to this
                // port, and the finally block puts the earlier proxy back even if an assertion
                // fails.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                try
                {
                    var window = new WindowThread(() => new MainForm());
                    // The button is found by its text among the controls of the form's single
                    // FlowLayoutPanel.
                    window.Invoke(() => window.Form.Controls.OfType<FlowLayoutPanel>().Single().Controls.Cast<Button>()
                        .Single(b => b.Text == "Trailer AutoDownloader").PerformClick());
                    Assert.Equal("Trailer AutoDownloader: Initialization Failed. Try again later.", window.Invoke(() => window.Control<Label>("statusLabel").Text));
                    // Application.OpenForms lists forms from every thread, so the filter on
                    // InvokeRequired picks the downloader form owned by this window's thread.
                    window.Invoke(() => Application.OpenForms.OfType<TrailerAutoDownloaderForm>().Single(f => !f.InvokeRequired).Close());
                    window.Close();
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        [Fact]
        public void SavedSearchOpensBackIntoTheWindow()
        {
            using (new TempFolder())
            {
                var window = new WindowThread(() => new MainForm());
                Search(window, "Heat");
                string[][] rows = Rows(window);
                window.Invoke(() => ((MainForm)window.Form).SaveSearch("heat.mss"));
                // The first window is closed before the second opens, so the reopened search can
                // come only from heat.mss.
                window.Close();

                window = new WindowThread(() => new MainForm());
                window.Invoke(() => ((MainForm)window.Form).OpenSearch("heat.mss"));
                Assert.Equal("Heat", window.Invoke(() => window.Control<TextBox>("titleBox").Text));
                // The rows must match the first search exactly, in the same order and with every
                // column's text.
                Assert.Equal(rows, Rows(window));
                Assert.Contains("Rotten Tomatoes: 88%", window.Invoke(() => window.Control<TextBox>("infoBox").Text));
                window.Close();
            }
        }

        [Fact]
        public void SettingsAreWrittenOnCloseAndReadAtTheNextStart()
        {
            using (new TempFolder())
            {
                // Opening and closing a window writes the settings, so the defaults can be read
                // back with DeSerialize.
                new WindowThread(() => new MainForm()).Close();
                AppConfig config = AppConfig.DeSerialize();
                Assert.Equal("English", config.DefaultLanguage);
                Assert.Equal(3, config.MaxSimulataneousDownloads);
                Assert.True(config.GetSourceSelectedByValue("SubtitleSource.org"));

                config.DefaultLanguage = "Italian";
                // The changed language is saved before the next window starts, so the language box
                // shows it only if startup reads the settings.
                config.Serialize();
                var window = new WindowThread(() => new MainForm());
                Assert.Equal("Italian", window.Invoke(() => window.Control<TextBox>("languageBox").Text));
                window.Close();
            }
        }
    }
}
