using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MireNex.Forms;
using MireNex.Forms.HDTrailers;
using MireNex.HDTrailers;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// The trailer sites, trailer downloads and the Trailer AutoDownloader window, as the stand-in serves them.
    /// </summary>
    public class TrailerTests
    {
        private static readonly string[] alienLinks =
            { "http://movies.apple.com/movies/alien/alien_480p.mov", "http://movies.apple.com/movies/alien/alien_720p.mov", "http://www.hd-trailers.net/trailers/alien_1080p.mov" };

        [Fact]
        public void FeedAndBlogReadersListTheTrailers()
        {
            HDTrailerListSource feed = new HDTrailerRSSFeedReader();
            feed.AcquireTrailerDownloadList();
            HDTrailerListSource blog = new HDTrailerBlogReader();
            blog.AcquireTrailerDownloadList();

            foreach (HDTrailerListSource source in new[] { feed, blog })
            {
                Assert.Equal(new[] { "Alien", "Avatar", "Batman Begins" }, source.TrailerList.Select(t => t.Title));
                Assert.Equal(alienLinks, source.TrailerList[0].DownloadLocations);
                Assert.Equal("http://www.hd-trailers.net/posters/alien.png", source.TrailerList[0].ImageSrc);
                Assert.Null(source.TrailerList[1].DownloadLocation720p);
            }
            // The feed's Avatar item has no poster, and takes none from the item before it.
            Assert.Equal("", feed.TrailerList[1].ImageSrc);
        }

        [Fact]
        public void MoviePageListsTheTrailerSources()
        {
            var trailer = new HDTrailerParser("http://www.hd-trailers.net/movie/alien/").FetchMovieTrailersList().Single();
            Assert.Equal("Trailer", trailer.MovieSourceInfoTitle);
            Assert.Equal(new[] { "480p", "720p", "1080p" }, trailer.Sources.Select(s => s.Item2));
            Assert.Equal(alienLinks, trailer.Sources.Select(s => s.Item1));
            Assert.Null(new HDTrailerParser("http://www.hd-trailers.net/movie/heat/").FetchMovieTrailersList());
        }

        private static bool Download(HDTrailerStateInfo info, int index)
        {
            bool? errorFree = null;
            info.DownloadCompleted += (source, trailer, ok) => errorFree = ok;
            info.ResumeDownload(index);
            for (int i = 0; i < 200 && errorFree == null; i++)
                Thread.Sleep(50);
            return errorFree == true;
        }

        [Fact]
        public void TrailerDownloadsToCompletionAndResumesAPartialFile()
        {
            using (new TempFolder())
            {
                Directory.CreateDirectory("trailers");
                var alien = new HDTrailerItem("Alien", "http://www.hd-trailers.net/posters/alien.png", alienLinks);
                var info = new HDTrailerStateInfo(alien, DownloadQuality.Q720p);
                Assert.True(Download(info, 0));
                Assert.True(info.DownloadComplete);
                byte[] whole = File.ReadAllBytes("trailers\\trlmov0_Q720p.ssm");
                Assert.Equal(163840, whole.Length);

                // Half of it on disk: the rest comes by a range request and is appended.
                File.WriteAllBytes("trailers\\trlmov1_Q720p.ssm", whole.Take(70000).ToArray());
                Assert.True(Download(new HDTrailerStateInfo(alien, DownloadQuality.Q720p), 1));
                Assert.Equal(whole, File.ReadAllBytes("trailers\\trlmov1_Q720p.ssm"));

                // A file longer than the trailer is written anew, and a second start while the
                // first connects is refused.
                File.WriteAllBytes("trailers\\trlmov4_Q720p.ssm", new byte[200000]);
                info = new HDTrailerStateInfo(alien, DownloadQuality.Q720p);
                bool? longerOk = null;
                info.DownloadCompleted += (source, trailer, ok) => longerOk = ok;
                Assert.NotNull(info.ResumeDownload(4));
                Assert.Null(info.ResumeDownload(4));
                Assert.True(SpinWait.SpinUntil(() => longerOk != null, 10000));
                Assert.Equal(whole, File.ReadAllBytes("trailers\\trlmov4_Q720p.ssm"));

                // The poster's end is told to listeners.
                var posterReady = new ManualResetEventSlim();
                info.ImageDownloadCompleted += trailer => posterReady.Set();
                info.ForcePosterDownload();
                Assert.True(posterReady.Wait(10000));
                Assert.NotNull(info.Poster);

                // A state saved while its download runs reads back as not downloading.
                var running = new HDTrailerStateInfo(new HDTrailerItem("Alien", "", alienLinks), DownloadQuality.Q1080p);
                var saved = new ManualResetEventSlim();
                HDTrailerStateInfo.DownloadProgressChangedEventHandler save = null;
                save = trailer => { trailer.DownloadProgressChanged -= save; trailer.Serialize(); saved.Set(); };
                running.DownloadProgressChanged += save;
                running.ResumeDownload(3);
                Assert.True(saved.Wait(10000));
                Assert.False(MireNex.SerializableObject<HDTrailerStateInfo>.FromFile("trailers\\tinfo3.tfi").IsDownloading);
                SpinWait.SpinUntil(() => !running.IsDownloading, 10000);

                // Avatar has no 720p link: another quality is taken.
                var avatar = new HDTrailerItem("Avatar", "", new[] { "http://www.hd-trailers.net/trailers/avatar_480p.mov", null, null });
                info = new HDTrailerStateInfo(avatar, DownloadQuality.Q720p);
                Assert.True(Download(info, 2));
                Assert.Equal(DownloadQuality.Q480p, info.Quality);
                Assert.True(MoviePreviewForm.CheckMovie("trailers\\trlmov2_Q480p.ssm"));

                // Its 720p link is missing on the site: the 480p slot that answers is downloaded.
                avatar = new HDTrailerItem("Avatar", "", new[] { "http://www.hd-trailers.net/trailers/avatar_480p.mov", "http://www.hd-trailers.net/trailers/heat_720p.mov", null });
                info = new HDTrailerStateInfo(avatar, DownloadQuality.Q720p);
                Assert.True(Download(info, 5));
                Assert.Equal(DownloadQuality.Q480p, info.Quality);
            }
        }

        [Fact]
        public void TrailerAutoDownloaderWindowLoadsItsListAndStartsADownload()
        {
            using (new TempFolder())
            {
                string completed = null;
                var window = new WindowThread(() =>
                {
                    var form = new TrailerAutoDownloaderForm(DownloadQuality.Q720p);
                    form.DownloadEntryAdded += (source, title) => completed = title;
                    return form;
                });
                var trailers = (TrailerAutoDownloaderForm)window.Form;
                // The kick-starter's DispatcherTimer does not tick under Mono: its tick is run here
                // every 3 s, as the timer would, until a download completes.
                for (int i = 1; i <= 1500 && completed == null; i++)
                {
                    Thread.Sleep(20);
                    if (i % 150 == 0)
                        window.Invoke(trailers.ForceRandomTrailerDownloadKickStart);
                }

                Assert.True(window.Invoke(() => trailers.HasLoaded));
                Assert.False(window.Invoke(() => trailers.FailedInit));
                Assert.NotNull(completed);
                Assert.InRange(window.Invoke(() => trailers.CompletedDownloadsCount), 1, 3);
                var index = MireNex.SerializableObject<TrailerFileIndexCollection>.FromFile("index.tfi");
                Assert.Equal(new[] { "Alien", "Avatar", "Batman Begins" }, index.IndexCollection.Keys.OrderBy(k => k));
                // Closing would ask about the unfinished downloads: the window is hidden, as its Hide button does.
                window.Invoke(trailers.Hide);
            }
        }
    }
}
