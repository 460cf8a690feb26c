using System;
using System.IO;

namespace TalviTo.Tests
{
    /// <summary>
    /// A fresh folder that is the current folder while the test runs, so the code's Windows paths
    /// (one file name each on Linux) land inside it; removed afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        private readonly string previous = Directory.GetCurrentDirectory();
        public string Path { get; }

        public TempFolder(string path = null)
        {
            Path = path ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talvito" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public string Write(string name, string text)
        {
            string file = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Path, true);
        }
    }
}
