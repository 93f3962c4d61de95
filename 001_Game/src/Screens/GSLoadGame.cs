/*
 * Loading screen that reads a save, either by id through the save/load service or from an already
 * parsed table. On first activation it builds a SaveFile and pushes a session-start screen for it;
 * on failure it pops itself.
 */
using System.Collections;
using Game.Services;
using Game.Services.Input;
using Game.Services.Screens;
using Game.Services.Filesystem;
using Game.Session.Input;
using Game.UI;
using Game.Util;
using Game.Session;
using Game.Session.Entities;

namespace Game.Screens {
    public class GSLoadGame : GSBase
    {
        public enum LoadType { ByFileName, AlreadyParsed }

        LoadType _loadtype;
        string _saveId;
        Hashtable _parsedfile;
        /// <summary>
        /// Makes the load happen only on the first activation, so coming back to this screen later
        /// does not load again.
        /// </summary>
        bool _first = true;

        public GSLoadGame(string saveId) {
            _saveId = saveId;
            _parsedfile = null;
            _loadtype = LoadType.ByFileName;
        }

        public GSLoadGame(Hashtable parsedfile) {
            _saveId = null;
            _parsedfile = parsedfile;
            _loadtype = LoadType.AlreadyParsed;
        }

        public override void OnActivated() {
            base.OnActivated();
            if (_first) {
                _first = false;
                SaveFile file = null;
                switch (_loadtype) {
                    case LoadType.ByFileName:
                        file = Game.serv.saveload.LoadGame(_saveId);
                        break;
                    case LoadType.AlreadyParsed:
                        // A pre-parsed table has no file behind it, so the SaveFile gets a null
                        // name.
                        string savefn = null;
                        file = new SaveFile(savefn, _parsedfile);
                        break;
                    default:
                        Logger.Error("Unexpected load type: " + _loadtype);
                        break;
                }
                // A file that failed to load (LoadGame has logged why) goes back to the menu.
                if (file == null) {
                    Game.serv.screens.Pop();
                    return;
                }
                // The session screen is pushed above this one, which stays on the stack beneath
                // it.
                Game.serv.screens.Push(new GSStartSession(file));
            }
        }
    }
} // namespace Game.Screens
