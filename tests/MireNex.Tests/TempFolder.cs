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
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
