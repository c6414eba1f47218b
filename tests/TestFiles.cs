/*
 * Gives each test a throwaway folder: the constructor creates it and redirects DATENVERZEICHNISSE
 * there, Write places files inside it, and Dispose restores the earlier variable and deletes the
 * folder. Parallel test runs are turned off because the variable is shared by the whole process.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZusiCLIProject.Tests
{
    /// <summary>
    /// A temporary folder that tests write their own small files into. It is also the data
    /// directory (DATENVERZEICHNISSE) while it lives.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        /// <summary>
        /// Read when the object is created, before the constructor body overwrites the variable, so
        /// Dispose can put it back.
        /// </summary>
        private readonly string oldDataDirs = Environment.GetEnvironmentVariable("DATENVERZEICHNISSE");

        public TestFiles()
        {
            Dir = Path.Combine(Path.GetTempPath(), "zusitest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("DATENVERZEICHNISSE", Dir);
        }

        public string Dir { get; }

        public string Write(string relativePath, string content)
        {
            // Backslash paths, as used in route files, are mapped to the platform separator.
            string path = Path.Combine(Dir, relativePath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content, new UTF8Encoding(false));
            return path;
        }

        public static Stream Xml(string content)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(content));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DATENVERZEICHNISSE", oldDataDirs);
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
