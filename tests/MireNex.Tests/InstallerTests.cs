/*
 * Checks that Installer1.Install, run against a target folder, deletes the files an earlier
 * install left behind (the index, the old executable, everything under trailers, and the word list
 * in the common application data folder). It also checks that Install sets showWN to yes under the
 * program's per-user registry key. The outcome is read back from commitLog.txt in the target
 * folder. A second run, after the key is deleted, checks that the registry failure is written to
 * the log and not thrown.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using PreviousVersionsFilesRemoverDLL;
using Xunit;

namespace MireNex.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// This key is in the real per-user registry, not inside the temp folder, so the test
        /// creates it before installing and deletes it before it ends.
        /// </summary>
        private const string ProgramKey = "Software\\MireNex\\MireNex\\1.0.0.0";

        /// <summary>
        /// Calls Install as the install tooling does: installutil strips the "/" of /targ=folder before it makes the context.
        /// </summary>
        private static string Install(string targ)
        {
            var installer = new Installer1();
            installer.Context = new InstallContext(null, new[] { "targ=" + targ });
            installer.Install(new Hashtable());
            // The log is read whether or not the registry write worked, so the same helper serves
            // both the success run and the failure run.
            return File.ReadAllText(targ + "\\commitLog.txt");
        }

        [Fact]
        public void InstallRemovesTheEarlierVersionsFilesAndSetsShowWN()
        {
            using (var folder = new TempFolder())
            {
                // The paths as the code builds them: backslashes stay in the file names here.
                string targ = Path.Combine(folder.Path, "app");
                string wordList = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireNex\\weightedwordlist.wwl";
                Directory.CreateDirectory(targ + "/trailers/temp");
                File.WriteAllText(targ + "\\index.tfi", "index");
                File.WriteAllText(targ + "\\ssmw.exe", "old");
                File.WriteAllText(targ + "/trailers/trlmov0_Q720p.ssm", "movie");
                File.WriteAllText(targ + "/trailers/temp/tmp0.ttf", "copy");
                File.WriteAllText(wordList, "dvdrip;0");
                // The key has to exist before Install runs for the showWN write to succeed; Close
                // releases the handle at once.
                Registry.CurrentUser.CreateSubKey(ProgramKey).Close();

                string log = Install(targ);

                Assert.False(File.Exists(targ + "\\index.tfi"));
                Assert.False(File.Exists(targ + "\\ssmw.exe"));
                Assert.Empty(Directory.GetFiles(targ + "/trailers/", "*", SearchOption.AllDirectories));
                Assert.False(File.Exists(wordList));
                Assert.Equal("yes", Registry.CurrentUser.OpenSubKey(ProgramKey).GetValue("showWN"));
                Assert.Contains("(showWN) set to yes", log);

                // Deleting the key makes the second install's registry edit fail and also removes
                // what the test added.
                Registry.CurrentUser.DeleteSubKeyTree(ProgramKey);
                // This second run is on the same folder, whose files are already gone, and Install
                // must still return so the log can be checked.
                log = Install(targ);
                Assert.Contains("Failed to edit registry value for 'showWN'", log);
            }
        }
    }
}
