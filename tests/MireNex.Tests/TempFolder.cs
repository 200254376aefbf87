using System;
using System.IO;
using Xunit;
using MireNexWindowsServiceTester_Process;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MireNex.Tests
{
    /// <summary>
    /// A new temp folder as the working folder and as the weighted word list's folder, for one test.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mirenex-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
            WeightedSortWordList.PathToDir = Path;
            // What MireNex.exe.config sets for the program: downloads share the stand-in proxy's connections.
            System.Net.ServicePointManager.DefaultConnectionLimit = 64;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            try { Directory.Delete(Path, true); } catch (IOException) { }
            // The word list's file name holds a backslash here, so it lies beside the folder.
            File.Delete(Path + "\\weightedwordlist.wwl");
        }
    }
}
