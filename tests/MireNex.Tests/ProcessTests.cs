/*
 * Runs the subtitle tracker two ways: as a separate process under mono, where only its exit code,
 * error output and watchdog log are checked, and in-process through SubtitleTracker and
 * WeightedSortWordList. Every test works inside a TempFolder, so the log and word list files it
 * writes are created there and discarded afterwards. The tracker methods take a movie file path
 * and a language, return whether a subtitle was found, and leave the parsed title, year, season
 * and episode and the chosen subtitle on the tracker for the assertions to read.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MireNexWindowsServiceTester_Process;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// The subtitle tracker process, with the stand-in serving the sites.
    /// </summary>
    public class ProcessTests
    {
        [Fact]
        public void ProcessTracksMovieFilesAndWritesTheWatchdogLog()
        {
            // The process is started with folder.Path as its working directory, and the log is
            // then read by a relative path, so both must name the same folder.
            using (var folder = new TempFolder())
            {
                // Two inputs: a release-style folder name the tracker can read a title and year
                // from, and a plain folder whose file name carries no title.
                Directory.CreateDirectory("Alien.1979.DVDRip.XviD-aXXo");
                File.WriteAllText("Alien.1979.DVDRip.XviD-aXXo/alien.avi", "");
                Directory.CreateDirectory("misc");
                File.WriteAllText("misc/xvid.avi", "");

                // Arguments after the executable path are the language and then one or more movie
                // paths. The quotes keep a base directory that contains spaces as a single
                // argument.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "MireNexWindowsServiceTester_Process.exe") + "\" English Alien.1979.DVDRip.XviD-aXXo/alien.avi misc/xvid.avi");
                // UseShellExecute must be false for the standard error redirect to be allowed.
                start.UseShellExecute = false;
                start.RedirectStandardError = true;
                start.WorkingDirectory = folder.Path;
                using (Process process = Process.Start(start))
                {
                    // Standard error is read to the end before waiting. If the child filled the
                    // pipe while the test waited without reading, both sides would block.
                    string errors = process.StandardError.ReadToEnd();
                    // The wait is limited to 120000 ms, two minutes, so a hung child fails the
                    // test instead of stalling the run.
                    Assert.True(process.WaitForExit(120000));
                    // The collected error output becomes the failure message when the exit code is
                    // not zero.
                    Assert.True(process.ExitCode == 0, errors);
                }

                string log = File.ReadAllText("watchdog.log");
                // The paths went in with forward slashes but are logged with backslashes, so the
                // process rewrites the separators before it logs them.
                Assert.Contains("Tracking Alien.1979.DVDRip.XviD-aXXo\\alien.avi", log);
                Assert.Contains("Movie title: Alien", log);
                Assert.Contains(", Alien.1979.DVDRip.XviD-aXXo, CDs: ", log);
                Assert.Contains("(relevance 100)", log);
                Assert.Contains("Tracking misc\\xvid.avi", log);
                // The second file still gets its own "Tracking" line, which shows that one
                // untitled file does not stop the run.
                Assert.Contains("The file name tells no movie title.", log);
            }
        }

        [Fact]
        public void MovieFileNameIsTrackedToItsMostRelevantSubtitle()
        {
            using (new TempFolder())
            {
                var tracker = new SubtitleTracker();
                var logger = new Logger();
                // Subscribing before the search lets the logger record the status messages the
                // tracker raises while it works.
                tracker.StatusChangedEventHandler += logger.Add;
                Assert.True(tracker.GetMostRelevantSubtitleForMovieFromFilename("Alien.1979.DVDRip.XviD-aXXo\\alien.avi", "English"));
                Assert.Equal("Alien", tracker.TrackedMovieInfo.MovieTitle);
                Assert.Equal("1979", tracker.TrackedMovieInfo.MovieYear);
                // Provider holds the release name of the matched subtitle, here the same as the
                // folder name, which gives a relevance of 100.
                Assert.Equal("Alien.1979.DVDRip.XviD-aXXo", tracker.SubtitleInfo.Provider);
                Assert.Equal(100f, tracker.Relevance);
                Assert.Contains(logger.Log, line => line.EndsWith("Working...[Finding the best subtitle match]"));
            }
        }

        [Fact]
        public void TVEpisodeIsTrackedThroughPodnapisisEpisodeSearch()
        {
            using (new TempFolder())
            {
                var tracker = new SubtitleTracker();
                // The SxxEyy part of the name marks the file as a TV episode, so the search goes
                // through the Podnapisi episode lookup.
                Assert.True(tracker.GetMostRelevantSubtitleForMovieFromFilename("Lost.S01E05.HDTV\\lost.s01e05.avi", "English"));
                Assert.True(tracker.TrackedMovieInfo.TVSeriesMovieTitleDetected);
                Assert.Equal("01", tracker.TrackedMovieInfo.Season);
                Assert.Equal("05", tracker.TrackedMovieInfo.Episode);
                Assert.Equal("Podnapisi.net", tracker.SubtitleInfo.Source);
                Assert.StartsWith("Lost.S01E05.", tracker.SubtitleInfo.Provider);
            }
        }

        [Fact]
        public void NameWithNothingInItTracksNothing()
        {
            using (new TempFolder())
            {
                var tracker = new SubtitleTracker();
                Assert.False(tracker.GetMostRelevantSubtitleForMovieFromFilename("misc\\xvid.avi", "English"));
                // A name with no usable words returns false and sets the conversion-failed flag,
                // and leaves MovieTitle unset.
                Assert.True(tracker.HasPathConvertionFailed);
                Assert.Null(tracker.TrackedMovieInfo.MovieTitle);
            }
        }

        [Fact]
        public void WeightedWordListLearnsANewJunkWordAndKeepsItInItsFile()
        {
            using (new TempFolder())
            {
                var list = new WeightedSortWordList();
                // older is loaded before any update, so it keeps only the seeded words. It is
                // flushed later to overwrite the longer file.
                var older = new WeightedSortWordList();
                // A new list starts from its seeded junk words, which include dvdrip.
                Assert.Contains("dvdrip", list.WordList);
                list.UpdateList(new List<string> { "newjunk", "newjunk", "xvid" });
                list.UpdateListNew(new List<string> { "otherjunk", "xvid" });
                // Nothing reaches the file until FlushList. The reread list below sees the counts
                // only because of this call.
                list.FlushList();

                var read = new WeightedSortWordList();
                // Sorted by count: newjunk 2, then xvid and otherjunk 1, then the seeded words at 0.
                Assert.Equal("newjunk", read.WordList[0]);
                Assert.Contains("otherjunk", read.WordList.GetRange(0, 3));
                Assert.Contains("xvid", read.WordList.GetRange(0, 3));

                // A shorter list written after a longer one leaves none of its lines behind.
                older.FlushList();
                // Comparing sorted copies checks that the file holds exactly older's words, with
                // nothing left over from the longer list.
                Assert.Equal(older.WordList.OrderBy(w => w), new WeightedSortWordList().WordList.OrderBy(w => w));
            }
        }
    }
}
