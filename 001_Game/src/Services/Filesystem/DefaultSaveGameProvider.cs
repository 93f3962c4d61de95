/*
 * Reads and writes save games as UTF-8 .sion text files in the saves subdirectory, each with an
 * optional .png screenshot under the same id. The helpers return true or throw; SaveLoadService
 * wraps each call and turns exceptions into warnings.
 */
using System.Collections.Generic;
using System.Linq;
using MideTra.Util;
using UnityEngine;

namespace Game.Services.Filesystem
{
    public class DefaultSaveGameProvider : DefaultFilesystemProvider
    {
        private const string SAVEFILE_SUFFIX = ".sion";
        private const string SCREENSHOT_SUFFIX = ".png";
        private const string SAVEFILE_PATTERN = "*.sion";

        public DefaultSaveGameProvider() : base("saves")
        { }
        
        public List<System.IO.FileInfo> GetSaveFiles()
        {
            // With no saves directory the result is an empty list instead of an exception.
            if (_subdir == null)
                return new List<System.IO.FileInfo>();
            
            return _subdir.GetFiles(SAVEFILE_PATTERN).ToList();
        }

        public void DeleteGame(string id)
        {
            System.IO.File.Delete(MakePath(id, SAVEFILE_SUFFIX));
            // File.Delete does not throw for a file that does not exist, so a save without a
            // screenshot still deletes cleanly.
            System.IO.File.Delete(MakePath(id, SCREENSHOT_SUFFIX));
        }

        public bool SaveGameAndScreenshot(string id, string serialized, byte[] image)
        {
            bool saveSuccess = SaveData(id, serialized);
            // A null image counts as success and writes no screenshot; the save file is written
            // first, so if that write throws, the screenshot is never attempted.
            bool screenshotSuccess = image == null || SaveScreenshot(id, image);
            return saveSuccess && screenshotSuccess;
        }

        public bool GameExists(string id)
        {
            return System.IO.File.Exists(MakePath(id, SAVEFILE_SUFFIX));
        }

        public string LoadGame(string id)
        {
            string path = MakePath(id, SAVEFILE_SUFFIX);

            using (System.IO.StreamReader reader = new System.IO.StreamReader(path, System.Text.Encoding.UTF8))
            {
                string serialized = reader.ReadToEnd();
                reader.Close();
                return serialized;
            }
        }

        public Texture2D LoadScreenshot(string id)
        {
            // LoadImage resizes the texture to the decoded image, so the 0x0 size given here is
            // replaced.
            var texture = new Texture2D(0,0); // FirstParameter is never used when LoadImage( ) is called.
            var path = MakePath(id, SCREENSHOT_SUFFIX);
            var bytes = System.IO.File.ReadAllBytes(path);
            texture.LoadImage(bytes);
            return texture;
        }

        private bool SaveData(string id, string serialized)
        {
            string path = MakePath(id, SAVEFILE_SUFFIX);
            
            // append is false, so an existing save with the same id is overwritten, not extended.
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path, false, System.Text.Encoding.UTF8))
            {
                writer.Write(serialized);
                writer.Close();
                return true;
            }
        }

        private bool SaveScreenshot(string id, byte[] image)
        {
            string path = MakePath(id, SCREENSHOT_SUFFIX);
            System.IO.File.WriteAllBytes(path, image);
            return true;
        }
    }
}
