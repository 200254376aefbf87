using System;
using System.Collections.Generic;
using System.IO;
using MireNex;

namespace MireNexWindowsServiceTester_Process
{
    static class Program
    {
        /// <summary>
        /// MireNexWindowsServiceTester_Process.exe LANGUAGE [MOVIE_FILE ...]: tracks the most relevant
        /// subtitle of each movie file, or of the .avi and .mkv files in the watched folders, and
        /// writes what it found to the watchdog log.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: MireNexWindowsServiceTester_Process.exe LANGUAGE [MOVIE_FILE ...]");
                return 1;
            }

            List<string> files = new List<string>(args);
            files.RemoveAt(0);
            if (files.Count == 0)
            {
                MireNexFolderWatcherSettings settings = MireNexFolderWatcherSettings.Deserialize();
                if (settings != null)
                    foreach (string folder in settings.FolderLocations)
                    {
                        files.AddRange(Directory.GetFiles(folder, "*.avi"));
                        files.AddRange(Directory.GetFiles(folder, "*.mkv"));
                    }
            }

            Logger logger = new Logger();
            int written = 0;
            foreach (string file in files)
            {
                string fullPath = Path.GetFullPath(file);
                // The short filename with its parent directory, joined by '\' as the converter splits it.
                string movieFile = Path.GetFileName(Path.GetDirectoryName(fullPath)) + "\\" + Path.GetFileName(fullPath);

                SubtitleTracker tracker = new SubtitleTracker();
                tracker.StatusChangedEventHandler += logger.Add;
                logger.Add("Tracking " + movieFile);

                bool tracked = tracker.GetMostRelevantSubtitleForMovieFromFilename(movieFile, args[0]);
                if (tracker.TrackedMovieInfo.MovieTitle != null)
                    logger.Add("Movie title: " + tracker.TrackedMovieInfo.MovieTitle);

                if (tracked)
                {
                    SubtitleTracker.SubtitleInformation info = tracker.SubtitleInfo;
                    logger.Add("Subtitle: " + info.Source + ", " + info.Provider + ", CDs: " + info.CDs + ", download: " +
                               info.DownloadLink + ", page: " + info.SubtitleLink + " (relevance " + tracker.Relevance + ")");
                }
                else if (tracker.HasPathConvertionFailed && tracker.TrackedMovieInfo.MovieTitle == null)
                    logger.Add("The file name tells no movie title.");
                else
                    logger.Add("No subtitle found.");

                // Each file's lines are printed and appended to the watchdog log as soon as it is done.
                List<string> lines = logger.Log.GetRange(written, logger.Log.Count - written);
                written = logger.Log.Count;
                lines.ForEach(Console.WriteLine);
                File.AppendAllLines("watchdog.log", lines);
            }

            return 0;
        }
    }
}
