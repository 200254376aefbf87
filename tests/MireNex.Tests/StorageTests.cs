/*
 * Writes the program's stored files, reads them back, and checks the values that survive the round
 * trip. These cover app settings, search gadgets, the trailer file index, folder watcher settings,
 * saved searches, the movie preview check and the "don't ask again" preference. The settings and
 * saved-search readers are also given files holding foreign types or a DTD, and must refuse them
 * with an exception. Each test works inside a TempFolder, so the files named by relative paths are
 * created there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using MireNex.Business;
using MireNex.Forms;
using MireNex.Forms.HDTrailers;
using MireNex.HDTrailers;
using MireNex.MovieStructure;
using MireNex.SearchGadgetLib;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// What the program keeps in its own files, written and read back.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void AppConfigIsSavedAndReadBackAndItsBinderRefusesForeignTypes()
        {
            using (new TempFolder())
            {
                // The two sources, one selected and one not, let both answers of
                // GetSourceSelectedByValue be checked.
                var sources = new List<Pair<string, bool>> { new Pair<string, bool>("Podnapisi.net", true), new Pair<string, bool>("SubScene.com", false) };
                new AppConfig(new[] { true, false }, true, false, false, false, true, false, true, false, false, false, false, false,
                              new List<string>(), sources, 5, new List<string> { "axxo" }, "English", DownloadQuality.Q1080p, true).Serialize();

                AppConfig read = AppConfig.DeSerialize();
                Assert.Equal(5, read.MaxSimulataneousDownloads);
                Assert.Equal("English", read.DefaultLanguage);
                Assert.Equal(DownloadQuality.Q1080p, read.DownloadQuality);
                Assert.True(read.GetSourceSelectedByValue("Podnapisi.net"));
                Assert.False(read.GetSourceSelectedByValue("SubScene.com"));
                // Asking about a source that was never configured throws a plain Exception.
                Assert.Throws<Exception>(() => read.GetSourceSelectedByValue("Unknown"));

                // The settings file is overwritten with a valid BinaryFormatter stream of a type
                // that is not settings. Reading it must fail with SerializationException.
                using (Stream s = File.Create("appsettings.ssv"))
                    new BinaryFormatter().Serialize(s, new System.Text.StringBuilder("not settings"));
                Assert.Throws<SerializationException>(() => AppConfig.DeSerialize());
                // A generic collection type passes only with allowed type arguments.
                using (Stream s = File.Create("appsettings.ssv"))
                    new BinaryFormatter().Serialize(s, EqualityComparer<System.Text.StringBuilder>.Default);
                Assert.Throws<SerializationException>(() => AppConfig.DeSerialize());
            }
        }

        [Fact]
        public void SearchGadgetsAreAddedRemovedAndReadBack()
        {
            using (new TempFolder())
            {
                var gadgets = new SearchGadgetCollection();
                gadgets.AddGadget(new SearchGadget("http://a/?q=", "Site A", "Search A"));
                gadgets.AddGadget(new SearchGadget("http://b/?q=", "Site B", "Search B"));
                // Equality is on the command tool tip, ignoring case.
                gadgets.RemoveGadget(new SearchGadget("other", "SITE A", "other"));

                // Adding and removing are enough to make the collection readable from
                // SETTINGS_FILE_PATH. No separate save is called.
                var read = SearchGadgetCollection.FromFile(SearchGadgetCollection.SETTINGS_FILE_PATH);
                Assert.Equal(new[] { "Site B" }, read.SearchGadgets.Select(g => g.CommandToolTip));
                Assert.False(read.SearchGadgets[0].Equals(null));
                // The == comparison with null must return false rather than throw, just like
                // Equals(null).
                Assert.False(read.SearchGadgets[0] == null);
            }
        }

        [Fact]
        public void TrailerFileIndexIsSavedAndReadBack()
        {
            using (new TempFolder())
            {
                var index = new TrailerFileIndexCollection();
                // Add returns the new entry, and indexes are given out in order from 0.
                Assert.Equal(0, index.Add("Alien").Index);
                Assert.Equal(1, index.Add("Avatar").Index);
                // A trashed name keeps its index. Only its trashed flag is set.
                index.Trash("Alien");
                index.Serialize("index.tfi");

                var read = SerializableObject<TrailerFileIndexCollection>.FromFile("index.tfi");
                // Contains returns the index of the name, or -1 when it is absent.
                Assert.Equal(1, read.Contains("Avatar"));
                Assert.Equal(-1, read.Contains("Heat"));
                Assert.True(read.IsTrashed(0));
                Assert.False(read.IsTrashed(1));
                // After reloading, numbering carries on from 2, so a trashed index is never handed
                // out again.
                Assert.Equal(2, read.Add("Heat").Index);
            }
        }

        [Fact]
        public void FolderWatcherSettingsAreSavedAndADocumentWithADtdIsRefused()
        {
            using (var folder = new TempFolder())
            {
                var settings = new MireNexFolderWatcherSettings();
                settings.Enabled = true;
                settings.FolderLocations.Add(folder.Path);
                // Serialize and Deserialize with no path use the default settings file.
                settings.Serialize();

                var read = MireNexFolderWatcherSettings.Deserialize();
                Assert.True(read.Enabled);
                Assert.Equal(new[] { folder.Path }, read.FolderLocations);

                // The document declares an internal entity in a DTD. Reading it must raise some
                // exception rather than expand the entity.
                File.WriteAllText("dtd.xml", "<?xml version=\"1.0\"?><!DOCTYPE x [<!ENTITY e \"boom\">]><MireNexFolderWatcherSettings><Enabled>true</Enabled></MireNexFolderWatcherSettings>");
                Assert.ThrowsAny<Exception>(() => MireNexFolderWatcherSettings.Deserialize("dtd.xml"));
            }
        }

        [Fact]
        public void SavedSearchIsReadBack()
        {
            using (new TempFolder())
            {
                // One saved search bundles the query, the parsed site values, the subtitle
                // entries, the IMDb parser and details, and the trailer sources into a single
                // file.
                var entries = new List<MovieNodeEntry> { new MovieNodeEntry("Alien", "http://l", "d", "Alien.1979.DVDRip", "http://dl", "n/a", "English", 1, "SubScene.com") };
                var details = new IMDbParser.IMDbDetails("Alien", "1979", "Horror", "8.5", "500,000");
                var trailers = new List<HDTrailerParser.TrailerMovieSource> { new HDTrailerParser.TrailerMovieSource("Trailer", new List<Pair<string, string>> { new Pair<string, string>("http://t/480.mov", "480p") }) };
                // The stored parser searches for "Batman", which comes back as ambiguous. That is
                // why its GetList returns null after reloading, with two possible titles.
                var parser = new OpenSubtitlesSiteParser("Batman", "English", null, false);
                new MovieSearchSerializeableObject("alien", "English", new List<string> { "axxo" }, "Alien", "1979", "Horror", "8.5", "500,000", "97%",
                    "http://www.imdb.com/title/tt0078748/", "", false, 0, parser, entries, new IMDbParser("http://www.imdb.com/title/tt0078748/"), details, trailers).Serialize("search.mss");

                var read = MovieSearchSerializeableObject.Deserialize("search.mss");
                Assert.Equal("alien", read.SearchTitle);
                Assert.Equal("97%", read.ResRottenRating);
                Assert.Equal("Alien.1979.DVDRip", read.Entries[0].Provider);
                Assert.Equal("1979", read.IMDbDetails.Year);
                Assert.Equal("480p", read.HDTrailerList[0].Sources[0].Item2);
                // The parser read back searches again, here to its possible titles.
                Assert.Null(read.MovieInstance.GetList());
                Assert.Equal(2, read.MovieInstance.PossibleTitles.Count);

                using (Stream s = File.Create("other.mss"))
                    new BinaryFormatter().Serialize(s, new System.Text.StringBuilder("not a search"));
                // Like the settings file, a search file holding a foreign type is refused with
                // SerializationException.
                Assert.Throws<SerializationException>(() => MovieSearchSerializeableObject.Deserialize("other.mss"));
            }
        }

        [Fact]
        public void CheckMovieTellsAMovieFromAnErrorPage()
        {
            using (new TempFolder())
            {
                // The first file holds a short binary header and the second an HTML page.
                // CheckMovie must accept the first and refuse the second.
                File.WriteAllBytes("movie.ssm", new byte[] { 0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'q', (byte)'t' });
                File.WriteAllText("page.ssm", "<html><body>Not found</body></html>");
                Assert.True(MoviePreviewForm.CheckMovie("movie.ssm"));
                Assert.False(MoviePreviewForm.CheckMovie("page.ssm"));
                // A file that does not exist gives false, not an exception.
                Assert.False(MoviePreviewForm.CheckMovie("missing.ssm"));
            }
        }

        [Fact]
        public void CanAskIsFalseOnceTheBoxWasTickedWithYes()
        {
            // A fresh key on every run keeps answers stored by earlier runs from affecting CanAsk.
            string key = "testAsk" + Guid.NewGuid().ToString("N");
            Assert.True(QuestionDontAskAgainTickBoxForm.CanAsk(key));
            using (var form = new QuestionDontAskAgainTickBoxForm("Proceed?", key))
            {
                // The form has to be shown, because PerformClick does nothing on a button that
                // cannot be selected.
                form.Show();
                // Clicking "No" with the box unticked stores nothing, so CanAsk stays true.
                form.Controls.OfType<Button>().First(b => b.Text == "No").PerformClick();
                Assert.True(QuestionDontAskAgainTickBoxForm.CanAsk(key));
                form.Controls.OfType<CheckBox>().Single().Checked = true;
                // Only a ticked box followed by "Yes" stores the choice. Once it is stored, CanAsk
                // for this key returns false.
                form.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick();
            }
            Assert.False(QuestionDontAskAgainTickBoxForm.CanAsk(key));
        }
    }
}
