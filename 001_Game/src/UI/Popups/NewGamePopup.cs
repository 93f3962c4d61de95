/*
 * Builds the new-game dialog. It instantiates the prefab, fills in localized labels, two settings
 * dropdowns, a randomly suggested name and an RNG seed field, and then takes keyboard control.
 * Each dropdown index selects an entry from the global new-game startup or board list. Both
 * dropdowns share one handler that rewrites the description from the current pair. Starting the
 * game reads the name, both choices and the parsed seed into a scenario config, closes the popup
 * and pushes the session-start screen. InitializeGameObject pushes the keyboard handler and
 * ReleaseGameObject removes it, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Services.Settings;
using Game.Services.Input;
using Game.Screens;
using Game.Session;
using Game.Util;
using MideTra.Math;

namespace Game.UI.Popups
{
    public class NewGamePopup : BasePopup, IKeyboardHandler
    {
        /// <summary>
        /// Created in InitializeGameObject and set to null in ReleaseGameObject, so GetKeyHandler
        /// returns null outside that span.
        /// </summary>
        private BasicKeyboardHandler _keyhandler;

        public NewGamePopup() : base()
        {
        }
        public KeyboardHandler GetKeyHandler()
        {
            return _keyhandler;
        }
        
        /// <summary>
        /// Reseeded on each initialization; it feeds both the suggested name and the default seed.
        /// </summary>
        IRandom _random = new TinyMT();
        InputField _inputField;
        InputField _rngField;

        protected override GameObject CreateAndAttachGameObject()
        {
	        return UIUtil.MakeUIPrefab(UIPrefab.NewGamePopup, UIUtil.FindCanvas());
        }

	    protected override void InitializeGameObject()
        {
		    // Casting the tick count to uint keeps only its low 32 bits.
		    _random.Init((uint)DateTime.Now.Ticks);

            UIUtil.GetButton(_go, "Panel/Name Panel/Edit Button").onClick.AddListener(OnNameEditClick);

		    UIUtil.GetButton(_go, "Panel/Panel/Ok Button").onClick.AddListener(StartGame);
		    UIUtil.GetButton(_go, "Panel/Panel/Cancel Button").onClick.AddListener(OnClose);
		    UIUtil.GetButton(_go, "Panel/Settings Button").onClick.AddListener(OnSettings);


		    UIUtil.GetTextMesh(_go, "Panel/Title").text = Services.Loc.Get("newgame.title");

		    UIUtil.GetTextMesh(_go, "Panel/Panel/Ok Button/Text").text = Services.Loc.Get("button.startgame");
		    UIUtil.GetTextMesh(_go, "Panel/Panel/Cancel Button/Text").text = Services.Loc.Get("button.back");

		    UIUtil.GetTextMesh(_go, "Panel/Options Panel/Title").text = Services.Loc.Get("newgame.options");
		    var startup = Game.serv.globals.settings.newgame.startup;
		    var dd = UIUtil.GetChild(_go, "Panel/Options Panel/Dropdown").GetComponent<Dropdown>();
		    dd.options.Clear();
		    dd.AddOptions(startup.Select(s=> Services.Loc.Get(s.locname)).ToList());
		    dd.onValueChanged.AddListener(OnDropDownsChanged);
		    // The listener is attached before the default index is assigned, so a default that
		    // differs from the current index refreshes the description at once.
		    dd.value = startup.FindIndex((s) => { return s.defaultChoice; });
		    UIUtil.GetTextMesh(_go, "Panel/Lot Size Panel/Title").text = Services.Loc.Get("newgame.lotsize");
		    var boards = Game.serv.globals.settings.newgame.boards;
		    var boarddd = UIUtil.GetChild(_go, "Panel/Lot Size Panel/Dropdown").GetComponent<Dropdown>();
		    boarddd.options.Clear();
		    boarddd.AddOptions(boards.Select(s=> Services.Loc.Get(s.locname)).ToList());
		    boarddd.onValueChanged.AddListener(OnDropDownsChanged);
		    boarddd.value = boards.FindIndex((s) => { return s.defaultChoice; });
		    _inputField = UIUtil.GetChild(_go, "Panel/Name Panel/Name Text").GetComponent<InputField>();
		    _inputField.onEndEdit.AddListener(OnEndEdit);
		    _inputField.text = Services.Loc.Get("newgame.randomtowername", _random);
		    UIUtil.GetTextMesh(_go, "Panel/Advanced/RNG Text").text = Services.Loc.Get("newgame.adv.rng");
		    _rngField = UIUtil.GetChild(_go, "Panel/Advanced/RNG Panel/Name Text").GetComponent<InputField>();
		    _rngField.onEndEdit.AddListener(OnEndEditRNG);
            // Inside the editor the seed field starts at a fixed 123; elsewhere it starts at a
            // fresh draw from the generator.
            _rngField.text = Game.settings.isEditor ? "123" : _random.Generate().ToString();
		    // Starts hidden; OnSettings toggles it on and off.
		    GetAdvancedPanel().SetActive(false);

            var keys = new List<KeyInput>();
            keys.Add(new KeyInput(KeyCode.Return, OnEnterKey, KeyInput.PressType.Pressed));
            keys.Add(new KeyInput(KeyCode.KeypadEnter, OnEnterKey, KeyInput.PressType.Pressed));
            keys.Add(new KeyInput(KeyCode.Escape, OnExitKey, KeyInput.PressType.Pressed));
            // Return and KeypadEnter both go to OnEnterKey, and Escape goes to OnExitKey.
            _keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.HighestModalDialog, keys, KeyboardHandler.Fallthrough.Never);
		    Game.serv.keyboard.PushHandler(this);
		    
		    // Rebuilds the panel's text layout once every label has been set.
		    UIUtil.ForceRebuildTextLayoutImmediate(UIUtil.GetChild(_go, "Panel"));

        }
	    
	    
        protected override void ReleaseGameObject()
        {
	        Game.serv.keyboard.RemoveHandler(this);
	        _keyhandler.Reset();
	        _keyhandler = null;
	        return;
        }
        private GameObject GetAdvancedPanel()
        {
            return UIUtil.GetChild(_go, "Panel/Advanced");
        }
	    
        StartupSettings FindStartupSettings()
        {
		    var startup = Game.serv.globals.settings.newgame.startup;
		    var dd = UIUtil.GetChild(_go, "Panel/Options Panel/Dropdown").GetComponent<Dropdown>();
            // The dropdown value indexes the list directly; a null entry falls back to the first
            // one, e.g. value 2 with startup[2] null returns startup[0].
            var settings = startup[dd.value];
            return settings == null ? startup[0] : settings;
        }
        
        BoardDefinition FindBoardSettings()
        {
		    var boards = Game.serv.globals.settings.newgame.boards;
		    var dd = UIUtil.GetChild(_go, "Panel/Lot Size Panel/Dropdown").GetComponent<Dropdown>();
            var settings = boards[dd.value];
            return settings == null ? boards[0] : settings;
        }
        
        /// <summary>
        /// The value argument is ignored; both dropdowns are reread so the description always joins
        /// the startup and board texts with a space.
        /// </summary>
        void OnDropDownsChanged(int value)
        {
		    var settings = FindStartupSettings();
		    var board = FindBoardSettings();
		    UIUtil.GetTextMesh(_go, "Panel/Description").text = Services.Loc.Get(settings.locdesc) + " " + Services.Loc.Get(board.locdesc);
	        return;
        }
	    
	    void StartGame()
	    {
		    var str = UIUtil.GetChild(_go, "Panel/Name Panel/Name Text").GetComponent<InputField>().text;
		    
		    // The config is built before OnClose, so every widget is read while the popup is still
		    // registered.
		    var config = ScenarioConfig.MakeForNewGame(str, FindStartupSettings(), FindBoardSettings().def, ParseRNG());
		    OnClose();
		    Game.serv.screens.Push(new GSStartSession(config));
	    }
	    
	    void OnClose()
	    {
		    Game.serv.dialogs.RemovePopup(this);
	    }
        /// <summary>
        /// Set when the name field finishes editing, so the next Escape is absorbed instead of
        /// closing; Enter clears it.
        /// </summary>
        bool _skipNextEscape = false;
        void OnEndEdit(string str)
        {
            _skipNextEscape = true;
        }
        
        void OnEnterKey()
        {
	        _skipNextEscape = false;
	    }
	    
	    /// <summary>
	    /// With the flag set, Escape only clears it, and a second Escape closes the popup.
	    /// </summary>
	    void OnExitKey()
	    {
		    if (_skipNextEscape)
		    {
			    _skipNextEscape = false;
		    }
		    else
		    {
			    OnClose();
			}
	    }
	    
	    
	    void OnNameEditClick()
	    {
            this._inputField.ActivateInputField();
		}
	    
	    void OnSettings()
	    {
		    var c = GetAdvancedPanel();
		    c.SetActive(!c.activeSelf);
	    }

	    uint ParseRNG()
	    {
		    // TryParse leaves 0 on failure, so empty, negative or overflowing text such as "-5" or
		    // "4294967296" gives seed 0.
		    uint result = 0;
		    UInt32.TryParse(_rngField.text, out result);
		    return result;
	    }
	    /// <summary>
	    /// Writes the parsed value back so the field shows the seed that will be used, e.g. " 42 "
	    /// becomes "42" and "abc" becomes "0".
	    /// </summary>
	    void OnEndEditRNG(string str)
	    {
		    var val = ParseRNG();
		    _rngField.text = val.ToString();
	    }
    }
}
