/*
 * Reads, writes, checks for and deletes one UTF-8 text file in the prefs subdirectory, named by a
 * base name plus a .txt suffix. Each call rebuilds the path and opens the file fresh. Errors
 * propagate to PlayerPreferences, which logs them.
 */
using System.Text;
using Game.Services.Filesystem;

namespace Game.Services.Filesystem
{
    /// <summary>
    /// We store player preferences in the "prefs" subdirectory.
    /// </summary>
    public class DefaultPreferencesProvider : DefaultFilesystemProvider
    {
        // eg - "prefs" or "gameplay"
        private readonly string _basename;
        
        /// <summary>
        /// The subdirectory is fixed to prefs whatever the base name, so "prefs" and "gameplay"
        /// give two files in one folder.
        /// </summary>
        public DefaultPreferencesProvider(string basename) : base("prefs")
        {
            _basename = basename;
        }

        // We're going to be hella lazy about this.
        public string MakeFilePath()
        {
            return MakePath(_basename, ".txt");
        }

        public bool PrefsExists()
        {
            return System.IO.File.Exists(MakeFilePath());
        }

        public void DeletePrefs()
        {
            System.IO.File.Delete(MakeFilePath());
        }

        public string LoadPrefs()
        {
            string path = MakeFilePath();

            using (System.IO.StreamReader reader = new System.IO.StreamReader(path, Encoding.UTF8))
            {
                string serialized = reader.ReadToEnd();
                reader.Close();
                return serialized;
            }
        }

        public bool SavePrefs(string serialized)
        {
            string path = MakeFilePath();

            // Passing false for append means each save replaces the whole file rather than adding
            // to it.
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path, false, Encoding.UTF8))
            {
                writer.Write(serialized);
                writer.Close();
                return true;
            }
        }
    }
}
