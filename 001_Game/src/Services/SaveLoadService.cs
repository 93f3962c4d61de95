/*
 * Front service for save games and player preferences. Initialize builds the save-game provider
 * and PlayerPreferences, then sets the global SION print settings used by every later Print. Each
 * file method delegates to DefaultSaveGameProvider inside a try, logs failures as warnings and
 * returns false or null. Callers therefore check results instead of catching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Game.Services.Filesystem;
using MideTra.SION;
using MideTra.Services;
using UnityEngine;
using IService = MideTra.Services.IService;

namespace Game.Services
{
    public class SaveLoadService : IService
    {
        public PlayerPreferences player { get; private set; }
        /// <summary>
        /// Reads the counter that PlayerPreferences bumped at startup, or 0 once Release has set
        /// player to null.
        /// </summary>
        public int sessionNumber => player?.prefs.stats.session ?? 0;
        /// <summary>
        /// True on the start whose incremented counter equals 1, which means no prefs file with a
        /// higher count was loaded.
        /// </summary>
        public bool isFirstSession => (sessionNumber == 1);

        private DefaultSaveGameProvider _handler;
        
        public void Initialize()
        {
            _handler = new DefaultSaveGameProvider();
            _handler.Initialize();

            player = new PlayerPreferences();
            // This runs before the SION settings below, so the prefs and progress writes done
            // inside player.Initialize use whatever print settings were already in effect.
            player.Initialize();
            
            // Reduces save game size by 10%, with absolutely no gameplay effects
            SION.PrintSettings.MaxFloatDoubleDecimalDigits = 4;
            
            // But we should also have pretty-printing
            SION.PrintSettings.IndentSpaces = 1;
        }

        public void Release()
        {
            player.Release();
            player = null;
            
            _handler.Release();
            _handler = null;
        }

        // Prolly any usage of this could be replaced with Game.inst.initialized, but keeping this in case we need it.
        public bool initialized => (_handler != null && player != null);
        
        public List<FileInfo> GetSaveFiles()
        {
            try
            {
                return _handler.GetSaveFiles();
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to get files: " + e);
                // Gives null on error, while a missing saves folder gives an empty list, so
                // callers must handle both results.
                return null;
            }
        }

        public void DeleteGame(string id)
        {
            try
            {
                _handler.DeleteGame(id);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to delete file " + id + ", " + e);
            }
        }

        public bool SaveGame(SaveFile savefile, byte[] image)
        {
            bool success;
            try
            {
                string serialized = SION.Print(savefile.data);
                success = _handler.SaveGameAndScreenshot(savefile.id, serialized, image);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to save file " + savefile.id + ", " + e);
                success = false;
            }

            return success;
        }

        // "Load" - load the game state.
        public SaveFile LoadGame(string id)
        {
            try
            {
                string serialized = _handler.LoadGame(id);
                // If the text parses to something other than a Hashtable, the as-cast gives the
                // SaveFile null data instead of failing.
                return new SaveFile(id, SION.Parse(serialized) as Hashtable);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to load file " + id + ", " + e);
                return null;
            }
        }

        public Texture2D LoadScreenshot(string id)
        {
            try
            {
                return _handler.LoadScreenshot(id);
            }
            catch (Exception)
            {
                // Returns null without logging, so a save that has no screenshot file adds no
                // warning.
                return null;
            }
        }

        public bool GameExists(string id)
        {
            try
            {
                return _handler.GameExists(id);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to retrieve existence of file " + id + ", " + e);
                // Returns false on error, so FindNextAutosave treats a slot that can't be checked
                // as free.
                return false;
            }
        }
    }
}
