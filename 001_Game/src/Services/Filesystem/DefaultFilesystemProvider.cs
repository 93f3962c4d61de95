/*
 * Base for the providers that keep files in one subdirectory of the persistent data folder.
 * Initialize creates the subdirectory when needed; _subdir stays null when that fails.
 */
using System;
using System.IO;
using UnityEngine;

namespace Game.Services.Filesystem
{
    public class DefaultFilesystemProvider
    {
        private readonly string _subdirname;
        protected DirectoryInfo _subdir;

        public DefaultFilesystemProvider(string subdirname)
        {
            _subdirname = subdirname;
        }

        public virtual void Initialize()
        {
            try {
                _subdir = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, _subdirname));
            } catch (Exception e) {
                Logger.Warning("Failed to open data folder " + _subdirname + ": " + e);
                _subdir = null;
            }
        }

        public virtual void Release()
        {
            _subdir = null;
        }

        /// <summary>The path of basename + suffix inside the subdirectory, e.g. saves/Tower.sion.</summary>
        protected string MakePath(string basename, string suffix)
        {
            return Path.Combine(Application.persistentDataPath, _subdirname, basename + suffix);
        }
    }
}
