/*
 * Draws the utility-pipe overlay for the board. It keeps one pool of pipe objects per pipe prefab
 * and builds one rectangle for each range and each connector of every pipe type. Each pipe type is
 * shown according to a list of "shower" objects, unless overrides exist; then only the most
 * recently added override decides. Initialize must run before any other call: it creates the
 * pools, lists, layer and background, generates every pipe and then hides them all. Release frees
 * the pipes back to their pools and discards the state. Changing visibility also re-sorts the
 * utility closets that supply each type.
 */
using MideTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Entities.Config;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;
using UnityEngine;

namespace Game.Session.Sim
{
    public class InfraDisplay
    {
        /// <summary>
        /// Pairs an overrider with the pipe types it forces visible; ClearPipeOverride finds
        /// entries by comparing the overrider reference.
        /// </summary>
        class PipeOverride
        {
            public object _overrider = null;
            public RangeType[] _pipeoverrides = new RangeType[] {}; 
        }
        /// <summary>
        /// Thickness of a pipe in world units: it is the height of horizontal pipes and the width
        /// of vertical ones, and horizontal pipes are stretched by it at both ends.
        /// </summary>
        private const float PENSIZE = 5.0f;

        /// <summary>
        /// Keyed by prefab name; RemovePipes finds a type's pool by going through its definition's
        /// prefabname.
        /// </summary>
        Dictionary<string, ObjectPoolResettable<GameObject>> _pipepools;
        /// <summary>
        /// Live pipe objects for each of the five utility types; GeneratePipe fills these lists and
        /// RemovePipes empties them.
        /// </summary>
        Dictionary<RangeType, List<GameObject>> _pipetypes;
        /// <summary>
        /// Callers asking for each pipe type. List.Remove drops one occurrence only, so a shower
        /// added twice through EnablePipe stays listed after one DisablePipe.
        /// </summary>
        Dictionary<RangeType, List<object>> _pipeshowers;

        GameObject _pipelayer;
        GameObject _bg;

        RangeTracker _ranges;
        Grid _grid;

        /// <summary>
        /// Start as empty delegates so they can be invoked without a null check; Release sets them
        /// to null.
        /// </summary>
        Action _setoverridecallback = delegate { };
        Action _clearoverridecallback = delegate { };
        List<PipeOverride> _overrides;

        /// <summary>
        /// Callers asking for the overlay; the overlay counts as showing while this list has
        /// entries or any override exists.
        /// </summary>
        List<object> _showers;

        /// <summary>
        /// Shared four-entry buffer, refilled by SetTmpColors for every pipe mesh.
        /// </summary>
        Color[] tmp_colors = new Color[4];

        public InfraDisplay()
        {
            
        }

        /// <summary>
        /// The dictionary holds only the five utility types, so any other RangeType throws
        /// KeyNotFoundException.
        /// </summary>
        public bool ShowingPipe(RangeType pipeType, object shower)
        {
            return _pipeshowers[pipeType].Contains(shower);
        }
        
        bool _hasoverride { get { return _overrides.Count > 0; } }
        
        public bool ShowingOverlay(object shower)
        {
            return _showers.Contains(shower);
        }

        public bool showing { get { return _showers.Count > 0 || _hasoverride; } }

        public bool ShowingAllPipes(object shower)
        {
            return ShowingPipe(RangeType.UtilCable, shower) && ShowingPipe(RangeType.UtilGas, shower) &&
                    ShowingPipe(RangeType.UtilPhone, shower) && ShowingPipe(RangeType.UtilPower, shower)
                    && ShowingPipe(RangeType.UtilWater, shower);
        }
        
        /// <summary>
        /// With no override, a type is displayed when it has at least one shower. With overrides,
        /// showers are ignored and only the last override's list counts. Example: a shower on Water
        /// plus an override for Gas gives false for Water and true for Gas.
        /// </summary>
        public bool PipeHasShowersOrIsOverride(RangeType pipetype)
        {
            return (!_hasoverride && _pipeshowers[pipetype].Count > 0) ||
                (_hasoverride && _overrides.Last()._pipeoverrides.Contains(pipetype));
        }

        /// <summary>
        /// The factory loads and instantiates the prefab each time the pool needs a new object; the
        /// second delegate deactivates the object it is given.
        /// </summary>
        private ObjectPoolResettable<GameObject> MakePipePool(string prefabname)
        {
            var pool = new ObjectPoolResettable<GameObject>();

            pool.Initialize(() => {
                return UnityEngine.Object.Instantiate(Resources.Load(prefabname)) as GameObject;
            },
            obj => obj.SetActive(false));

            return pool;
        }

        /// <summary>
        /// Order matters here. GenerateAllPipes needs the pools and the pipe layer, and it reads
        /// `showing`, so _showers and _overrides must already exist.
        /// </summary>
        public void Initialize()
        {
            _pipepools = new Dictionary<string, ObjectPoolResettable<GameObject>>();

            foreach (var pipe in Game.serv.globals.settings.infra.pipes)
            {
                _pipepools[pipe.prefabname] = MakePipePool(pipe.prefabname);
            }

            _ranges = Game.ctx.board.ranges;
            _grid = Game.ctx.board.grid;
            _showers = new List<object>();

            // Both dictionaries use RangeTypeComparer and hold exactly the five utility types; the
            // loops over their keys depend on that set.
            _pipetypes = new Dictionary<RangeType, List<GameObject>>(new RangeTypeComparer())
            {
                {RangeType.UtilCable, new List<GameObject>()},
                {RangeType.UtilGas, new List<GameObject>()},
                {RangeType.UtilPhone, new List<GameObject>()},
                {RangeType.UtilPower, new List<GameObject>()},
                {RangeType.UtilWater, new List<GameObject>()}
            };

            _pipeshowers = new Dictionary<RangeType, List<object>>(new RangeTypeComparer())
            {
                {RangeType.UtilCable, new List<object>()},
                {RangeType.UtilGas, new List<object>()},
                {RangeType.UtilPhone, new List<object>()},
                {RangeType.UtilPower, new List<object>()},
                {RangeType.UtilWater, new List<object>()}
            };

            _overrides = new List<PipeOverride>();

            _pipelayer = new GameObject("Pipe Layer");

            GenerateAllPipes();

            // Nothing has asked to be shown yet, so this hides every pipe and the background and
            // sends the closets of all types back.
            SetOverlayDisplay(false);
        }

        /// <summary>
        /// RemoveAllPipes runs first because it frees objects into the pools and reads _pipetypes
        /// and _bg, which are released or nulled below. _overrides is left as it is.
        /// </summary>
        public void Release()
        {
            RemoveAllPipes();

            GameObject.Destroy(_pipelayer);
            _pipelayer = null;
            _pipetypes = null;
            _grid = null;
            _ranges = null;

            foreach (var pool in _pipepools.Values)
            {
                pool.Release();
            }

            _pipepools = null;

            _showers = null;
            _pipeshowers = null;

            _setoverridecallback = null;
            _clearoverridecallback = null;
        }
        
        public void ShowOverlay(object shower)
        {
            // Adds without a duplicate check, so every ShowOverlay needs a matching HideOverlay;
            // the toggle methods check membership first.
            this._showers.Add(shower);
            SetOverlayDisplay(true);
        }

        public void ShowOverlayAndAllPipes(object shower)
        {
            this._showers.Add(shower);
            SetOverlayDisplay(true);
            EnableAllPipes(shower);
        }

        public void HideOverlay(object shower)
        {
            this._showers.Remove(shower);
            // The background stays up while other showers remain or an override is active.
            if (!showing) SetOverlayDisplay(false);
        }

        public void HideOverlayAndAllPipes(object shower)
        {
            // The shower's pipes are taken down while it is still counted, and then the overlay is
            // hidden only if nobody else needs it.
            DisableAllPipes(shower);
            this._showers.Remove(shower);
            if (!showing) SetOverlayDisplay(false);
        }

        public void ToggleOverlay(object shower)
        {
            if (this._showers.Contains(shower))
                HideOverlay(shower);
            else
                ShowOverlay(shower);
        }

        public void ToggleOverlayAndAllPipes(object shower)
        {
            if (this._showers.Contains(shower))
                HideOverlayAndAllPipes(shower);
            else
                ShowOverlayAndAllPipes(shower);
        }

        /// <summary>
        /// The shower is always recorded, but the pipes are shown only if
        /// PipeHasShowersOrIsOverride allows it. Under an override that leaves this type out, the
        /// pipes stay hidden until ClearPipeOverride redisplays them.
        /// </summary>
        public void EnablePipe(RangeType pipetype, object shower)
        {
            this._pipeshowers[pipetype].Add(shower);
            if (PipeHasShowersOrIsOverride(pipetype)) SetPipeDisplay(true, pipetype);
        }
        
        public void EnableAllPipes(object shower)
        {
            // Walks a copy of the five keys and skips types this shower already shows, so it adds
            // no duplicate entries.
            foreach (var type in _pipeshowers.Keys.ToArray())
            {
                if (!ShowingPipe(type, shower))
                    EnablePipe(type, shower);
            }
        }

        public void DisablePipe(RangeType pipetype, object shower)
        {
            _pipeshowers[pipetype].Remove(shower);
            if (!PipeHasShowersOrIsOverride(pipetype)) SetPipeDisplay(false, pipetype);
        }

        public void DisableAllPipes(object shower)
        {
            // Only types this shower has are disabled; the others keep their showers and
            // visibility.
            foreach (var type in _pipeshowers.Keys.ToArray())
            {
                if (ShowingPipe(type, shower))
                    DisablePipe(type, shower);
            }
        }

        public void TogglePipe(RangeType pipeType, object shower)
        {
            if (ShowingPipe(pipeType, shower))
                DisablePipe(pipeType, shower);
            else
                EnablePipe(pipeType, shower);
        }

        public void ToggleAllPipes(object shower)
        {
            // "All" means all five types. A shower showing four of them gets the missing one
            // added, not everything removed.
            if (ShowingAllPipes(shower))
                DisableAllPipes(shower);
            else
                EnableAllPipes(shower);
        }

        /// <summary>
        /// Overrides pile up and the newest one governs PipeHasShowersOrIsOverride. The set
        /// callback fires on every call, not just the first.
        /// </summary>
        public void SetPipeOverride(object overrider, params RangeType[] pipetypes)
        {
            _overrides.Add(new PipeOverride() { _overrider = overrider, _pipeoverrides = pipetypes});
            SetOverlayDisplay(true);
            _setoverridecallback();
        }

        /// <summary>
        /// Removes every entry from this overrider, then recomputes the display from whatever
        /// showers or older overrides remain. The clear callback fires only once no overrides
        /// remain.
        /// </summary>
        public void ClearPipeOverride(object overrider)
        {
            _overrides.RemoveAll(pipeoverride => pipeoverride._overrider == overrider);
            SetOverlayDisplay(showing);
            if (!_hasoverride) _clearoverridecallback();
        }
        
        public void RegisterSetOverrideCallback(Action callback)
        {
            _setoverridecallback += callback;
        }

        public void DeregisterSetOverrideCallback(Action callback)
        {
            _setoverridecallback -= callback;
        }

        public void RegisterClearOverrideCallback(Action callback)
        {
            _clearoverridecallback += callback;
        }

        public void DeregisterClearOverrideCallback(Action callback)
        {
            _clearoverridecallback -= callback;
        }

        /// <summary>
        /// When showing, each type is recomputed from showers and overrides instead of being
        /// switched on wholesale. The background follows the flag.
        /// </summary>
        private void SetOverlayDisplay(bool showpipes)
        {
            if (showpipes)
            {
                foreach (var type in _pipetypes.Keys.ToArray()) SetPipeDisplay(PipeHasShowersOrIsOverride(type), type);
            }
            else SetAllPipesDisplay(false);

            _bg.SetActive(showpipes);
        }

        /// <summary>
        /// Switches every pipe object of this type, then re-sorts each closet entity whose config
        /// provides this type.
        /// </summary>
        private void SetPipeDisplay(bool showpipes, RangeType pipeType)
        {
            List<GameObject> list = _pipetypes[pipeType];
            for (int i = 0, icount = list.Count; i < icount; ++i)
            {
                list[i].SetActive(showpipes);
            }
            
            
            var searcher = Game.ctx.entityman.GetAllEntities().Where(entity => entity.components.closet != null)
                .Where(entity => entity.components.closet.config.ProvidesUtilityOfType(pipeType));
            
            foreach (var supplier in searcher)
            {
                // A closet stays in front if the overlay is showing and any type it provides is
                // displayed. Example: a closet providing Water and Power stays in front when Water
                // is hidden but Power still has a shower.
                var top = showpipes;

                
                foreach (var provides in supplier.components.closet.config.provides)
                {
                    if (showing && PipeHasShowersOrIsOverride(provides.type))
                    {
                        top = true;
                    }
                }

                supplier.components.closet.PushToFront(top);
            }

        }

        private void SetAllPipesDisplay(bool showpipes)
        {
            foreach (var type in InfrastructureManager.ALL_PIPE_TYPES)
            {
                SetPipeDisplay(showpipes, type);
            }
        }

        /// <summary>
        /// Used when one type's layout changes; it frees that type's pipes and rebuilds them from
        /// the current ranges.
        /// </summary>
        internal void RegeneratePipes(RangeType type)
        {
            RemovePipes(type);
            GeneratePipes(type);
        }

        /// <summary>
        /// Frees every configured type's pipes, then rebuilds them. The background survives because
        /// GenerateAllPipes makes it only when _bg is null.
        /// </summary>
        internal void RegenerateAllPipes()
        {
            List<InfraPipeDefinition> pipetypes = Game.serv.globals.settings.infra.pipes;
            foreach (InfraPipeDefinition def in pipetypes)
            {
                RemovePipes(def.type);
            }

            GenerateAllPipes();
        }

        // Generates all the pipes in the level. Note that this does not clear out any pre-existing pipes!
        private void GenerateAllPipes()
        {
            var settings = Game.serv.globals.settings.infra;

            // The background is created once and parented to the pipe layer, so RegenerateAllPipes
            // reuses it.
            if (_bg == null)
            {
                _bg = GenerateBackground(settings.overlayprefab);
                _bg.transform.SetParent(_pipelayer.transform);
            }
            
            // Get list of pipe definitions from settings
            List<InfraPipeDefinition> pipetypes = Game.serv.globals.settings.infra.pipes;

            // Generate all pipes
            foreach (InfraPipeDefinition def in pipetypes)
            {
                GeneratePipes(def.type);
            }
        }

        /// <summary>
        /// One horizontal pipe is made per range and one vertical pipe per connector of each node.
        /// Supply and visibility are worked out once for the whole type.
        /// </summary>
        private void GeneratePipes(RangeType type)
        {
            var hassupply = false;
            var sim = Game.ctx.sim;
            if (sim.infra != null)
            {
                // A type counts as supplied when the sim's stats show more than zero available;
                // with no infra sim it is unsupplied.
                hassupply = sim.infra.stats.alldata[type].available > 0.0f;
            }

            var show = showing && PipeHasShowersOrIsOverride(type);

            // Get pipe definition
            var def = Game.serv.globals.settings.infra.FindPipeDef(type);

            // Create loop vars
            List<Floor> floors = _ranges.GetAllFloorsUnsafe();
            for (int i = 0, icount = floors.Count; i < icount; ++i)
            {
                // Get variables
                List<Board.Range> list = floors[i].GetRangesUnsafe(type);

                // Create loop vars
                for (int j = 0, jcount = list.Count; j < jcount; ++j)
                {
                    GeneratePipeForRange(def, list[j], hassupply, show);

                    List<RangeNode> nodes = list[j].nodes;
                    for (int k = 0, kcount = nodes.Count; k < kcount; ++k)
                    {
                        List<RangeConnector> conns = nodes[k].connectors;
                        for (int l = 0, lcount = conns.Count; l < lcount; ++l)
                        {
                            GeneratePipeForConnector(def, conns[l], hassupply, show);
                        }
                    }
                }
            }
        }

        private void GeneratePipeForRange(InfraPipeDefinition def, Board.Range range, bool hassupply, bool show)
        {
            // The pipe spans the range's left and right grid cells on its row.
            WorldPos left_wpos = _grid.GridPosToWorldPos(new GridPos(range.left, range.y));
            WorldPos right_wpos = _grid.GridPosToWorldPos(new GridPos(range.right, range.y));

            // Offset by the definition's dx/dy and widened by PENSIZE on each side. Example: left
            // x 100, right x 140, dx 0 gives x 95 and width 50.
            var size = new Rect(left_wpos.x + def.dx - PENSIZE, left_wpos.y + def.dy,
                (right_wpos.x - left_wpos.x) + (PENSIZE * 2f), PENSIZE);

            GeneratePipe(def, size, range.infraactive, hassupply, show);
        }

        private void GeneratePipeForConnector(InfraPipeDefinition def, RangeConnector conn, bool hassupply, bool show)
        {
            WorldPos upper_wpos = _grid.GridPosToWorldPos(conn.upper.pos);
            WorldPos lower_wpos = _grid.GridPosToWorldPos(conn.lower.pos);

            // The active state comes from the upper end's range when the lower end lies below
            // PIPE_FLOOR, and from the lower end's range otherwise.
            Board.Range range = conn.lower.pos.y < InfrastructureManager.PIPE_FLOOR ? conn.upper.range : conn.lower.range;

            // A vertical strip PENSIZE wide, rising from the lower position to the upper one.
            var size = new Rect(lower_wpos.x + def.dx, lower_wpos.y + def.dy, PENSIZE, upper_wpos.y - lower_wpos.y);

            GeneratePipe(def, size, range.infraactive, hassupply, show);
        }

        // Sets the colors of up to four vertices to c. Nice short-hand.
        private Color[] SetTmpColors(Color c)
        {
            for (int i = 0, count = tmp_colors.Length; i < count; ++i)
            {
                tmp_colors[i] = c;
            }

            return tmp_colors;
        }

        private GameObject GenerateBackground(string prefabname)
        {
            UnityEngine.Object pfb = Resources.Load(prefabname);
            GameObject gobj = UnityEngine.Object.Instantiate(pfb) as GameObject;

            // Scale result to fit level size
            BackdropManager.ResizeGameObjectToMatchRect(gobj, BoardManager.GenerateBackdropBounds());

            gobj.SetActive(false);

            return gobj;
        }

        // This is the big one, the one that pulls it all together. Generates a rectangle from the points, connected state, and infraconnect state - and places it in the proper render queue.
        private void GeneratePipe(InfraPipeDefinition def, Rect size, bool connected, bool hasSupply, bool show)
        {
            ObjectPoolResettable<GameObject> pool = DictionaryUtil.FindOrNull(_pipepools, def.prefabname);

            GameObject gobj = pool.Allocate();

            // Horizontal pipes are PENSIZE (5) tall, so only vertical pipes taller than 15 units
            // get this flag.
            bool cut = size.height > 15f;
            Vector3 position = new Vector3(size.center.x, size.center.y,
                AnimationEntry.FindDepth(AnimationLayer.Pipes));
            Vector3 scale = new Vector3(size.width, size.height, 1f);
            gobj.transform.position = position;
            gobj.transform.localScale = scale;
            gobj.transform.SetParent(_pipelayer.transform);

            // The vertex colour carries flags: red is 1 when the type has supply and this segment
            // is infra-active, green is 1 when the pipe is cut, and blue is always 1.
            var option = new Color(hasSupply && connected ? 1.0f : 0.0f, cut ? 1.0f : 0.0f, 1.0f);

            var ctx = gobj.GetComponent<PipeContext>();
            ctx.infraconnected = connected;
            // In Unity, MeshFilter.mesh gives this object its own mesh instance, so these colours
            // affect only this pipe.
            gobj.GetComponent<MeshFilter>().mesh.colors = SetTmpColors(option);

            gobj.SetActive(show);

            // Registers the object under its type so SetPipeDisplay and RemovePipes can reach it.
            DictionaryUtil.Add(_pipetypes, def.type, gobj);
        }

        private void RemoveAllPipes()
        {
            var types = new List<RangeType>(_pipetypes.Keys);
            foreach (RangeType type in types)
            {
                RemovePipes(type);
            }

            // Unparented before being destroyed; _bg is nulled so a later GenerateAllPipes would
            // build a new one.
            _bg.transform.SetParent(null);

            UnityEngine.Object.Destroy(_bg);
            _bg = null;
        }

        /// <summary>
        /// Returns each of the type's objects to the pool of the type's prefab, then empties the
        /// list so later display changes no longer touch them.
        /// </summary>
        private void RemovePipes(RangeType type)
        {
            InfraPipeDefinition def = Game.serv.globals.settings.infra.FindPipeDef(type);
            ObjectPoolResettable<GameObject> pool = DictionaryUtil.FindOrNull(_pipepools, def.prefabname);

            List<GameObject> allobjs = DictionaryUtil.FindOrNull(_pipetypes, type);
            for (int i = 0, icount = allobjs.Count; i < icount; ++i)
            {
                GameObject obj = allobjs[i];
                pool.Free(obj);
            }

            allobjs.Clear();
        }
    }
}
