/*
 * Tutorials. Their definitions load from streaming assets at start. Starting one loads its start
 * file (a saved game) as a tutorial session; once the session's managers are ready, its actions
 * run as a script, one step after another, each frame. Steps show arrows, grid highlights and a
 * text box through this service. A tutorial stopped as completed is recorded in the progress file.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.Screens;
using Game.Services.Screens;
using Game.Session.Board;
using Game.Util;
using MideTra.Services;
using UnityEngine;
using Grid = Game.Session.Board.Grid;

namespace Game.Services
{
    /// <summary>
    /// Acts as a sender so the barrier in ServiceContext learns when the definitions have been
    /// parsed. Update is called once per frame through ServiceContext.
    /// </summary>
    public class TutorialService : AbstractSender, IAsyncService, IService, IUpdateService
    {
        public const string DEFINITIONS = "Tutorials/TutorialDefinitions";

        /// <summary>
        /// Null until the definitions file has been parsed, and again after Release.
        /// </summary>
        public TutorialSettings settings { get; private set; }

        private TutorialDefinition _running;
        private GameScriptQueue _queue;
        private TutorialArrow _arrow;
        private GameObject _highlight;
        private GameObject _info;
        /// <summary>
        /// The bottom-left cell and the size in cells of the highlighted area. They are kept so
        /// PlaceHighlight can recompute the screen rectangle each frame.
        /// </summary>
        private GridPos _highlightpos, _highlightsize;

        public bool IsAnyRunning { get { return _running != null; } }
        public bool IsShowingArrow { get { return _arrow != null; } }
        public bool IsShowingHighlight { get { return _highlight != null; } }

        /// <summary>
        /// False while the definitions have not loaded. If the loaded list is empty, All returns
        /// true.
        /// </summary>
        public bool AreAllCompleted {
            get {
                var done = Game.serv.saveload.player.progress.tutorials;
                return settings != null && settings.tutorials.All(def => done.ContainsKey(def.id));
            }
        }

        /// <summary>
        /// Send runs inside the load callback, so this service signals only after settings is set.
        /// </summary>
        public void Initialize()
        {
            Game.serv.screens.OnSessionEvent.Add(OnSessionChanged);
            SteamingAssetsUtil.LoadAndParseSION(DEFINITIONS, data => {
                settings = Game.serv.serializer.Deserialize<TutorialSettings>(data);
                Send();
            });
        }

        public void Release()
        {
            Game.serv.screens.OnSessionEvent.Remove(OnSessionChanged);
            // Ending the service does not mark the running tutorial as completed.
            StopTutorial(false);
            settings = null;
        }

        public bool IsRunning(string id)
        {
            return _running != null && _running.id == id;
        }

        /// <summary>
        /// Only one tutorial runs at a time. _running is set inside the load callback, so a
        /// tutorial counts as running only once its start file is parsed. The scenario is flagged
        /// as a tutorial before the load screen is pushed. The script itself waits for
        /// OnSessionChanged.
        /// </summary>
        public void StartTutorial(string id)
        {
            if (_running != null) {
                Logger.Warning("A tutorial is already running: " + _running.id);
                return;
            }
            TutorialDefinition def = settings.Find(id);
            SteamingAssetsUtil.LoadAndParseSION(def.filename, data => {
                _running = def;
                var scenario = data["scenario"] as Hashtable;
                if (scenario != null) {
                    scenario["tutorial"] = true;
                }
                Game.serv.screens.Push(new GSLoadGame(data));
            });
        }

        /// <summary>
        /// Completion is written to the progress file and saved before _running is cleared. Then
        /// the script queue and every arrow, highlight and text box are removed.
        /// </summary>
        public void StopTutorial(bool completed)
        {
            if (_running == null) {
                return;
            }
            if (completed) {
                Game.serv.saveload.player.progress.tutorials[_running.id] = true;
                Game.serv.saveload.player.SaveProgress();
            }
            _running = null;
            if (_queue != null) {
                _queue.Release();
                _queue = null;
            }
            HideArrow();
            HideHighlight();
            HideInfo();
        }

        /// <summary>
        /// Moves the script on by one update and repositions the arrow and highlight, so both track
        /// the camera.
        /// </summary>
        public void Update()
        {
            if (_queue != null) {
                _queue.OnUpdate();
            }
            if (_arrow != null) {
                _arrow.Update();
            }
            if (_highlight != null) {
                PlaceHighlight();
            }
        }

        /// <summary>
        /// The _queue == null check stops a repeated ready event from starting a second script.
        /// Each run gets clones of the definition's actions, not the definition's own objects. When
        /// the session's managers start releasing, the tutorial stops without being counted as
        /// completed.
        /// </summary>
        private void OnSessionChanged(GameScreenService.SessionEvent evt)
        {
            if (evt == GameScreenService.SessionEvent.ContextManagersInitCompleted && _running != null && _queue == null) {
                _queue = new GameScriptQueue();
                _queue.Initialize(null);
                var actions = _running.actions.Select(a => (MideTra.AI.Action)a.Clone()).ToList();
                _queue.Run(new GameScript(_running.id, null, actions, GameScriptContext.Make(0)));
            } else if (evt == GameScreenService.SessionEvent.ContextManagersReleaseStarting) {
                StopTutorial(false);
            }
        }

        public void ShowArrowOnUI(TutorialArrow.Type type, Vector2 offset, GameObject target)
        {
            // Any arrow already shown is removed, so at most one arrow exists.
            HideArrow();
            _arrow = TutorialArrow.MakeOnUI(type, offset, target);
        }

        public void ShowArrowInWorld(TutorialArrow.Type type, System.Func<WorldPos> worldpos)
        {
            HideArrow();
            _arrow = TutorialArrow.MakeInWorld(type, worldpos);
        }

        public void HideArrow()
        {
            if (_arrow != null) {
                _arrow.Destroy();
                _arrow = null;
            }
        }

        /// <summary>Marks the grid area of the given size whose bottom left cell is pos.</summary>
        public void ShowHighlight(GridPos pos, GridPos size)
        {
            // Any earlier highlight is removed first, so only one exists.
            HideHighlight();
            _highlightpos = pos;
            _highlightsize = size;
            _highlight = UIUtil.MakeUIPrefab(UIPrefab.TutorialHighlight, UIUtil.FindCanvas());
            PlaceHighlight();
        }

        public void HideHighlight()
        {
            if (_highlight != null) {
                _highlight.transform.SetParent(null);
                Object.Destroy(_highlight);
                _highlight = null;
            }
        }

        /// <summary>Shows the text box prefab with the given text, in place of the one shown.</summary>
        public void ShowInfo(UIPrefab prefab, string text)
        {
            // The prefab must contain a child named "Text" that holds the text.
            HideInfo();
            _info = UIUtil.MakeUIPrefab(prefab, UIUtil.FindCanvas());
            UIUtil.GetTextMesh(_info, "Text").text = text;
        }

        public void HideInfo()
        {
            if (_info != null) {
                _info.transform.SetParent(null);
                Object.Destroy(_info);
                _info = null;
            }
        }

        /// <summary>
        /// Converts the bottom-left cell and the cell at pos + size to screen points, and sizes the
        /// rectangle by their difference. For example, pos [2, 1] with size [3, 2] spans to corner
        /// [5, 3]. It reads Game.ctx.board, so it needs a live session.
        /// </summary>
        private void PlaceHighlight()
        {
            Grid grid = Game.ctx.board.grid;
            Vector2 from = Game.serv.camera.WorldToScreenPos(grid.GridPosToWorldPos(_highlightpos));
            Vector2 to = Game.serv.camera.WorldToScreenPos(grid.GridPosToWorldPos(_highlightpos.Add(_highlightsize)));
            var rt = _highlight.GetComponent<RectTransform>();
            rt.position = new Vector3(from.x, from.y, 0);
            rt.sizeDelta = to - from;
        }
    }
}
