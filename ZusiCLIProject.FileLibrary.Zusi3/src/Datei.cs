using System;
using System.IO;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// A link to another file, relative to a data directory, as the files write it.
    /// </summary>
    [Serializable]
    public class Datei
    {
        /// <summary>
        /// Environment variable that holds the data directories, separated by Path.PathSeparator.
        /// </summary>
        private const string DataDirsVariable = "DATENVERZEICHNISSE";

        private string dateiname;

        [XmlAttribute("Dateiname")]
        public string Dateiname
        {
            get { return dateiname; }
            set { dateiname = value; }
        }

        /// <summary>
        /// The linked file, read anew from the first data directory that holds it on every call.
        /// </summary>
        [XmlIgnore]
        public Zusi Content
        {
            get
            {
                using (FileStream fs = File.OpenRead(TryFindFirstExistingFile(GetZusiDataDirs(), Dateiname)))
                    return Zusi.Deserialize(fs);
            }
        }

        /// <summary>
        /// The data directories in the order they are searched.
        /// </summary>
        public static string[] GetZusiDataDirs()
        {
            string dirs = Environment.GetEnvironmentVariable(DataDirsVariable) ?? "";
            return dirs.Split(new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns the path of the file in the first directory that holds it. Where none holds it,
        /// the path under the first directory is returned, so that reading it fails with its name.
        /// </summary>
        public static string TryFindFirstExistingFile(string[] dirs, string relativePath)
        {
            string relative = relativePath.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            foreach (string dir in dirs)
            {
                string path = Path.Combine(dir, relative);
                if (File.Exists(path)) return path;
            }
            return Path.Combine(dirs.Length > 0 ? dirs[0] : "", relative);
        }
    }
}
