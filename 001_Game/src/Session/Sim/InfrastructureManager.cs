/*
 * Tracks utility pipes for the five pipe types as horizontal ranges on each floor, and decides
 * which ranges count as active. The basement row is always active. Each other floor becomes active
 * through closet connectors that link it to an active range on the next floor toward the basement.
 * Placing or removing a pipe updates the shared RangeTracker, hooks or unhooks the adjacent
 * closet, recomputes activation, redraws that type, and marks claims for recompute on the next
 * minute tick. Game-start, construction and destruction events drive the same steps for whole
 * closets. Initialize must run before any event arrives, and Release undoes it.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Music;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Systems;
using Game.Systems.Events;
using Game.Util;
using MideTra.Util;
using UnityEngine;

namespace Game.Session.Sim
{
    /// <summary>
    /// Holds no pipe data of its own: every query and edit goes through the board's RangeTracker,
    /// taken by reference in Initialize.
    /// </summary>
    public class InfrastructureManager : SubManager<SimManager>
    {
        /// <summary>
        /// Created in Initialize and set to null in Release, so any handler or public method called
        /// after Release would throw.
        /// </summary>
        public InfraDisplay display;
        public InfraStats stats;
                /// <summary>
                /// Row index of the basement pipe floor. Ranges on this row are forced active in
                /// RecomputeActivation, and CanRemovePipe refuses to remove them. Activation
                /// spreads upward from this row to the floors above it, and downward to the floors
                /// below it.
                /// </summary>
                internal static readonly int PIPE_FLOOR = -1;

        // a bit excessive, but we need to look for other types when we add a pipe of a given type
        public static readonly RangeType[] ALL_PIPE_TYPES = new RangeType[]
        {
            RangeType.UtilWater,
            RangeType.UtilGas,
            RangeType.UtilPower,
            RangeType.UtilPhone,
            RangeType.UtilCable,
        };

        /// <summary>
        /// Lists the same five types as ALL_PIPE_TYPES, so the two must be kept in step when a type
        /// is added.
        /// </summary>
        public static bool DebugIsPipeType(RangeType type)
        {
            return type == RangeType.UtilWater || type == RangeType.UtilGas || type == RangeType.UtilPower ||
                   type == RangeType.UtilPhone || type == RangeType.UtilCable;
        }

                /// <summary>
                /// Keyed by the five pipe types through RangeTypeComparer. The colours are parsed
                /// once, when the class is first used.
                /// </summary>
                public static readonly Dictionary<RangeType, Color> UTIL_COLORS = new Dictionary<RangeType, Color>(new RangeTypeComparer())
        {
            {RangeType.UtilCable, HexToColor("#EA703BFF")},
            {RangeType.UtilGas, HexToColor("#4CB9D3FF")},
            {RangeType.UtilPhone, HexToColor("#F4A04DFF")},
            {RangeType.UtilPower, HexToColor("#FFE566FF")},
            {RangeType.UtilWater, HexToColor("#4A8DD8FF")},
        };

        /// <summary>
        /// Parses an HTML-style hex string of the form #RRGGBBAA into a Unity Color. The success
        /// flag from TryParseHtmlString is not checked.
        /// </summary>
        private static Color HexToColor(string hex)
        {
            ColorUtility.TryParseHtmlString(hex, out var color);
            return color;
        }

        /// <summary>
        /// Localisation key for each utility's name. UTIL_LOC_STRINGS_PIPES below holds the
        /// matching keys for its pipes.
        /// </summary>
        public static readonly Dictionary<RangeType, string> UTIL_LOC_STRINGS = new Dictionary<RangeType, string>(new RangeTypeComparer()) {
            {RangeType.UtilCable, "ui.utilcable"},
            {RangeType.UtilGas, "ui.utilgas"},
            {RangeType.UtilPhone, "ui.utilphone"},
            {RangeType.UtilPower, "ui.utilpower"},
            {RangeType.UtilWater, "ui.utilwater"}
        };

        public static readonly Dictionary<RangeType, string> UTIL_LOC_STRINGS_PIPES = new Dictionary<RangeType, string>(new RangeTypeComparer()) {
            {RangeType.UtilCable, "ui.utilcable.pipes"},
            {RangeType.UtilGas, "ui.utilgas.pipes"},
            {RangeType.UtilPhone, "ui.utilphone.pipes"},
            {RangeType.UtilPower, "ui.utilpower.pipes"},
            {RangeType.UtilWater, "ui.utilwater.pipes"}
        };

        /// <summary>
        /// Power, cable and phone share the electrical closet name, while gas and water share the
        /// plumbing one.
        /// </summary>
        public static readonly Dictionary<RangeType, string> UTIL_CLOSET_LOC_KEYS = new Dictionary<RangeType, string>(new RangeTypeComparer()) {
            {RangeType.UtilPower, "unitname.closet.electrical"},
            {RangeType.UtilCable, "unitname.closet.electrical"},
            {RangeType.UtilPhone, "unitname.closet.electrical"},
            {RangeType.UtilGas, "unitname.closet.plumbing"},
            {RangeType.UtilWater, "unitname.closet.plumbing"},
        };

        // Notifications that indicate that a unit needs an active pipe of a given type somewhere within the
        // utility unit
        public static readonly Dictionary<RangeType, NotifType> UTIL_MISSING_NOTIFS = new Dictionary<RangeType, NotifType>(new RangeTypeComparer()) {
            {RangeType.UtilCable, NotifType.NotEnoughCable},
            {RangeType.UtilGas, NotifType.NotEnoughGas},
            {RangeType.UtilPhone, NotifType.NotEnoughPhone},
            {RangeType.UtilPower, NotifType.NotEnoughPower},
            {RangeType.UtilWater, NotifType.NotEnoughWater}
        };

        // Notifications that indicate that a unit needs the utility unit to be wired up to the grid
        public static readonly Dictionary<RangeType, NotifType> CONN_MISSING_NOTIFS = new Dictionary<RangeType, NotifType>(new RangeTypeComparer())
        {
            {RangeType.UtilCable, NotifType.NeedConnCable},
            {RangeType.UtilGas, NotifType.NeedConnGas},
            {RangeType.UtilPhone, NotifType.NeedConnPhone},
            {RangeType.UtilPower, NotifType.NeedConnPower},
            {RangeType.UtilWater, NotifType.NeedConnWater}
        };

        /// <summary>
        /// Reference to Game.ctx.board.ranges, set in Initialize and cleared in Release.
        /// </summary>
        private RangeTracker _ranges;
        /// <summary>
        /// Dirty flag set by DoPlacePipe and DoRemovePipe and consumed by DoMinuteUpdate. Any
        /// number of pipe edits within one minute leads to a single RecomputeNeededAndClaimed.
        /// </summary>
        private bool _needToRecomputeUtilityClaims;

        /// <summary>
        /// Invoked once per game start, after pipes for every type have been activated. On a loaded
        /// game it also runs after stats and the full display have been rebuilt.
        /// </summary>
        public MideTra.Util.Listeners onInfrastructureInitialized;

        public void Initialize(SimManager manager)
        {
            // Must be assigned before the event listeners are added, since every handler reads
            // _ranges.
            _ranges = Game.ctx.board.ranges;
            onInfrastructureInitialized = new MideTra.Util.Listeners();

            display = new InfraDisplay();
            display.Initialize();

            stats = new InfraStats();
            stats.Initialize();

            // Display and stats are created above so they exist before any of these handlers can
            // fire.
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
            Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnLoadedGameStarted);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnAfterConstructionFinished);
        }

        public void Release()
        {
            // Removes exactly the five listeners added in Initialize, before the objects those
            // handlers use are released below.
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnLoadedGameStarted);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnAfterConstructionFinished);

            onInfrastructureInitialized.Clear();
            onInfrastructureInitialized = null;

            stats.Release();
            stats = null;
            
            display.Release();
            display = null;

            _ranges = null;
        }

        void OnNewGameStarted(GameEvent gev)
        {
            // A new board has no basement pipes yet, so each type gets one basement range spanning
            // the map.
            var grid = Game.ctx.board.grid;

            // extend all the pipes along the basement floor (this doesn't search for rooms to make connections
            // since we know there wont be any in the basement)
            foreach (var utiltype in ALL_PIPE_TYPES)
            {
                // The range bounds are one column past mapleft and mapright, so the basement range
                // reaches beyond both edges of the map.
                _ranges.GetFloor(PIPE_FLOOR).AddRange(utiltype, PIPE_FLOOR, grid.mapleft-1, grid.mapright+1);
                // Activation is run per type right after that type's range is added. Only the
                // basement range exists at this point, so only it becomes active.
                UpdateActivation(utiltype);
            }

            onInfrastructureInitialized.Invoke();
        }

        void OnLoadedGameStarted(GameEvent gev)
        {
            // Ranges and connectors already exist from the save, so only activation, available
            // stats and the pipe display are rebuilt.
            foreach (var utiltype in ALL_PIPE_TYPES)
            {
                UpdateActivation(utiltype);
            }

            stats.RecomputeAvailable();
            display.RegenerateAllPipes();

            onInfrastructureInitialized.Invoke();
        }

        void UpdateActivation(RangeType type)
        {
            // Activation has to be computed before the display is regenerated, because the redraw
            // reflects each range's infraactive flag.
            RecomputeActivation(type);
            display.RegeneratePipes(type);
        }

        public void DoMinuteUpdate()
        {
            if (_needToRecomputeUtilityClaims)
            {
                // Cleared before the recompute, so a pipe edit made during
                // RecomputeNeededAndClaimed raises the flag again for the next minute.
                _needToRecomputeUtilityClaims = false;
                stats.RecomputeNeededAndClaimed();
            }
        }

        public void ShowClosetDialog(Entity e)
        {
            // The unit info panel is shown even for an entity without a closet, before the warning
            // path returns.
            Game.ctx.hud.unitinfo.Show(e);

            var closet = e.config.closet;
            if (closet == null)
            {
                Logger.Warning("Expected infra entity, got: " + e.GetUniqueName());
                return;
            }
            // Non-meter closets play one generic sound. A meter plays the sound for the first
            // utility it provides, checked in the order power, phone, cable, water, gas. A meter
            // that provides none of these plays nothing.
            if (!closet.IsMeter())
            {
                Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetGeneric);
            }
            else
            {
                if (closet.ProvidesUtilityOfType(RangeType.UtilPower))
                {
                    Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetPower);
                }
                else if (closet.ProvidesUtilityOfType(RangeType.UtilPhone))
                {
                    Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetPhone);
                }
                else if (closet.ProvidesUtilityOfType(RangeType.UtilCable))
                {
                    Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetCable);
                }
                else if (closet.ProvidesUtilityOfType(RangeType.UtilWater))
                {
                    Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetWater);
                }
                else if (closet.ProvidesUtilityOfType(RangeType.UtilGas))
                {
                    Game.serv.audio.PlayUISFX(UIEffectType.UnitClickClosetGas);
                }
            }
        }

        public void HideClosetDialog(Entity e)
        {
            // The entity argument is not used. Whatever the panel currently shows is hidden.
            Game.ctx.hud.unitinfo.Hide();
        }

        /// <summary>
        /// Refuses a cell with no floor, or one that already holds this pipe type. Otherwise it
        /// searches right, then left, up to two cells each way for a connected range, and connector
        /// receives the first cell found. Example: for pos x=5 it checks x=6, x=7, x=4, then x=3.
        /// </summary>
        public bool CanPlacePipe(RangeType type, GridPos pos, out GridPos connector)
        {
            if (!IsPosValidGridCell(pos) || _ranges.FindRangeThatContains(type, pos) != null)
            {
                connector = default(GridPos);
                return false;
            }

            // Number of cells searched in each direction. It is decremented per step in
            // CanPlacePipeHelper.
            int maxdxleft = 2;

            if (CanPlacePipeHelper(type, pos, 1, maxdxleft, out connector) ||
                CanPlacePipeHelper(type, pos, -1, maxdxleft, out connector))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursive step: moves one cell in dir and stops at the first connected range or when
        /// dxleft reaches 0. The cells passed over get only the connected-range lookup, with no
        /// floor check.
        /// </summary>
        private bool CanPlacePipeHelper(RangeType type, GridPos thispos, int dir, int dxleft, out GridPos connector)
        {
            if (dxleft <= 0)
            {
                connector = default(GridPos);
                return false;
            }
            // A horizontal step on the same row. Pipes only join sideways here, never vertically.
            var connectpos = thispos.Add(dir, 0);
            var connected = _ranges.FindConnectedRangeThatContains(type, connectpos);
            if (connected != null) {
                connector = connectpos;
                return true;
            }
            return CanPlacePipeHelper(type, connectpos, dir, dxleft-1, out connector);
        }

        /// <summary>
        /// A cell is usable for pipes only when it exists in the grid and has a floor.
        /// </summary>
        private bool IsPosValidGridCell(GridPos pos)
        {
            var cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
            return cell != null && cell.hasFloor;
        }

        // this method controls whether the purple "can place" pipe cursor displays
        // which it should do if the position has a floor and there is an existing connected pipe
        // to the left or right.
        public bool ShouldShowBuildPipeValidCursor(RangeType type, GridPos pos)
        {
            // Unlike CanPlacePipe, this looks only at the immediate left and right neighbours.
            if (!IsPosValidGridCell(pos))
            {
                return false;
            }

            var left = pos.Add(-1, 0);
            var right = pos.Add(1, 0);
            var existing = _ranges.FindRangeThatContains(type, pos);
            if (existing != null)
            {
                // if there is an existing pipe, we do NOT allow the pipe to link in a chain thru multiple consecutive
                // tiles. Only the last pipe at the end of a room can link to the new pipe.
                if (!existing.infraactive || !existing.IsEndpoint(pos))
                {
                    return false;
                }

                // These flags are true when a neighbour is a floor cell that lacks a connected
                // pipe, meaning there is room to extend from this active endpoint.
                var haslink1 = IsPosValidGridCell(left) && _ranges.FindConnectedRangeThatContains(type, left) == null;
                var haslink2 = IsPosValidGridCell(right) && _ranges.FindConnectedRangeThatContains(type, right) == null;
                return haslink1 || haslink2;
            }

            // if there is no range yet, then we check whether a neighboring tile has a connected pipe
            var link1 = IsPosValidGridCell(left) && _ranges.FindConnectedRangeThatContains(type, left) != null;
            var link2 = IsPosValidGridCell(right) && _ranges.FindConnectedRangeThatContains(type, right) != null;
            return link1 || link2;
        }

        // determines whether to show a warning when hovering over a pipe tile that is not snapped to anything.
        // The warning shows when there are no neighboring pipes, or when a neighboring pipe is not active.
        public bool ShowBuildPipeWarning(RangeType type, GridPos pos)
        {
            // No warning on a cell without a floor, or on a cell that already has this pipe. The
            // rest of the method looks at the immediate neighbours.
            var grid = Game.ctx.board.grid;
            
            var cell = grid.FindGridCellOrNull(pos);
            if (cell == null || !cell.hasFloor)
            {
                // don't show a warning if there is no floor here to build the pipe
                return false;
            }

            var range = _ranges.FindRangeThatContains(type, pos);
            if (range != null)
            {
                // don't show a warning because we already have a valid pipe underneath
                return false;
            }

            var left = pos.Add(-1, 0);
            var right = pos.Add(1, 0);

            var leftrange = _ranges.FindRangeThatContains(type, left);
            var rightrange = _ranges.FindRangeThatContains(type, right);
            // Worked cases: left active with right inactive gives true; left active with no right
            // gives false; no left with right active gives false; an inactive left gives true; no
            // neighbours gives true.
            if ((leftrange != null || rightrange != null) &&
                (leftrange == null || leftrange.infraactive))
            {
                // if the neighboring pipes are active, then we don't want to tell
                // the player that this new pipe is not connected to anything. they may have done it on purpose
                return rightrange != null && !rightrange.infraactive;
            }

            return true;
        }

        /// <summary>
        /// The range at pos must exist before the closet hookup, because EnsureHookup refuses to
        /// connect when the pipe cell has no range.
        /// </summary>
        public void DoPlacePipe(RangeType type, GridPos pos)
        {
            _ranges.EnsureInARange(type, pos);
            UpdateClosetOnPipeChange(type, pos, true);
            UpdateActivation(type);
            // Claims are not recomputed here but at the next DoMinuteUpdate.
            _needToRecomputeUtilityClaims = true;
        }

        /// <summary>
        /// Basement pipes, empty cells, and cells occupied by a closet that provides this type
        /// cannot be removed.
        /// </summary>
        public bool CanRemovePipe(RangeType type, GridPos pos)
        {
            if (pos.y == InfrastructureManager.PIPE_FLOOR)
            {
                return false;
            }
            var range = _ranges.FindRangeThatContains(type, pos);
            if (range == null)
            {
                return false;
            }
            var e = Game.ctx.board.grid.FindEntityOrNull(pos);
            if (e != null && e.config.closet && e.config.closet.ProvidesUtilityOfType(type))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The hookup is removed while the pipe cell still has its range, because RemoveHookup
        /// looks up the connector and range using both cells. Removing the range first would leave
        /// the connector behind.
        /// </summary>
        public void DoRemovePipe(RangeType type, GridPos pos)
        {
            UpdateClosetOnPipeChange(type, pos, false);
            _ranges.RemoveFromARange(type, pos);
            UpdateActivation(type);
            _needToRecomputeUtilityClaims = true;
        }

        public bool DoesHaveActivePipe(RangeType type, GridPos pos)
        {
            // A missing range and an inactive range both give false. DoesHavePipe below ignores
            // activation.
            var range = _ranges.FindRangeThatContains(type, pos);
            if (range == null)
            {
                return false;
            }
            return range.infraactive;
        }

        public bool DoesHavePipe(RangeType type, GridPos pos)
        {
            var range = _ranges.FindRangeThatContains(type, pos);
            return range != null;
        }

        /// <summary>
        /// Each type is checked and removed on its own, and every removal runs its own activation
        /// update and redraw.
        /// </summary>
        public void DoRemoveAllPipesWeCan(GridPos pos)
        {
            foreach (var type in ALL_PIPE_TYPES)
            {
                if (CanRemovePipe(type, pos))
                {
                    DoRemovePipe(type, pos);
                }
            }
        }

        /// <summary>
        /// Only redraws pipes for the type. Activation and stats are left as they are.
        /// </summary>
        public void OnUtilitySupplyChange(RangeType utility)
        {
            display.RegeneratePipes(utility);
        }

        /// <summary>
        /// Finds the closet cell on the other side of the pipe from the hookup direction and links
        /// or unlinks it. Example: a pipe at y=2 gives direction -1, so the closet is looked for at
        /// y=3. A closet at y=3 in turn hooks to y=2. Unbuilt closets and closets that do not
        /// provide the type are ignored.
        /// </summary>
        void UpdateClosetOnPipeChange(RangeType type, GridPos buildpos, bool added)
        {
            var closetdir = FindHookupDirection(buildpos);
            var closetpos = buildpos.Add(0, -closetdir);
            var e = Game.ctx.board.grid.FindEntityOrNull(closetpos);
            if (!IsValidCloset(e, type))
            {
                return;
            }
            if (added)
            {
                EnsureHookup(type, e.id, closetpos, buildpos);
            }
            else
            {
                RemoveHookup(type, e.id, closetpos, buildpos);
            }
        }

        /// <summary>
        /// Row offset from a closet to its pipe. Example: a closet at y=-4 uses its pipe at y=-3,
        /// and a closet at y=0 uses y=-1.
        /// </summary>
        int FindHookupDirection(GridPos pos)
        {
            // if we are in the basement, then closets hook up from above
            // otherwise, closets hook up from below
            return pos.y < 0 ? 1 : -1;
        }

        /// <summary>
        /// Lets RunHookup apply either EnsureHookup or RemoveHookup over every utility a closet
        /// provides.
        /// </summary>
        delegate bool HookupFunction(RangeType type, int eid, GridPos pos, GridPos otherpos);

        bool IsValidCloset(Entity e, RangeType type)
        {
            // A closet still waiting to be built is never treated as a valid hookup target.
            return e != null && e.config.closet != null && e.config.closet.ProvidesUtilityOfType(type) && !e.components.placement.NeedsToBeBuilt();
        }

        /// <summary>
        /// For each provided utility, calls fn with the closet cell and its pipe cell. Activation
        /// and the redraw are rerun only for the types where fn reports an actual change.
        /// </summary>
        void RunHookup(HookupFunction fn, Entity e)
        {
            if (e == null || e.config.closet == null || e.config.closet.provides == null)
            {
                return;
            }
            var closet = e.config.closet;
            var pos = e.data.placement.gridpos;
            var pipepos = pos.Add(0, FindHookupDirection(pos));
            foreach (var valuePair in closet.provides)
            {
                var utiltype = valuePair.type;
                var hookedup = fn(utiltype, e.id, pos, pipepos);
                if (hookedup)
                {
                    UpdateActivation(utiltype);
                }
            }
        }

        void OnBeforeEntityDestroyed(GameEvent gev)
        {
            // Hookups are removed here, while the entity can still be found, so the ranges no
            // longer point at its id.
            var e = Game.ctx.entityman.Find(gev.eid);
            RunHookup(RemoveHookup, e);

            if (e.components.closet != null && e.config.closet.IsMeter())
            {
                // destroying the root meter of a closet (i.e. destroy power meter) invalidates the rooms associated
                // with that utility rendering, so we want to schedule regen after this completes
                foreach (var valuePair in e.components.closet.config.provides)
                {
                    // Each lambda captures its own foreach variable, so every scheduled redraw
                    // uses the type from its own iteration.
                    TimerUtil.RunNextFrame(() =>
                    {
                        display.RegeneratePipes(valuePair.type);
                    });
                }
            }

        }

        void OnAfterEntityDestroyed(GameEvent gev)
        {
            // important to recompute stats here because we need fresh data before we finish serializing
            // the save file, because the save file contains cached summary stats. doing it on the after
            // event guarantees we have completed any graph claim repair needed (if applicable)

            if (gev.eid == 0 || gev.context == null)
            {
                return;
            }

            var template = Game.ctx.entityman.FindTemplate(gev.context);
            if (template == null)
            {
                return;
            }

            var isCloset = template.closet != null;
            // Counts as a utility unit only when the template lists at least one needed utility.
            var isUtilUnit = template.unit != null && template.unit.needutilities != null && template.unit.needutilities.Count > 0;
            if (isCloset || isUtilUnit)
            {
                stats.RecomputeAvailable();
                display.RegenerateAllPipes();
            }
        }

        /// <summary>
        /// Returns true only when a new connection was made, and that result decides whether
        /// RunHookup reruns activation. A connector already owned by the same eid returns false.
        /// One owned by another eid does not stop a new connection.
        /// </summary>
        bool EnsureHookup(RangeType type, int eid, GridPos pos, GridPos otherpos)
        {
            // Makes sure the closet cell has a range before the lookups below.
            _ranges.EnsureInARange(type, pos);

            var existing = _ranges.FindConnectorOrNull(type, pos, otherpos);
            if (existing != null)
            {
                // we've already got this hookup
                if (existing.eid == eid)
                {
                    return false;
                }
            }

            var range1 = _ranges.FindRangeThatContains(type, pos);
            var range2 = _ranges.FindRangeThatContains(type, otherpos);
            if (range1 == null || range2 == null)
            {
                // Fails quietly if the pipe cell has no range of this type.
                return false;
            }
            range1.MakeConnection(pos, range2, otherpos, eid);
            return true;
        }

        /// <summary>
        /// Only removes a connector owned by this eid, so another closet's link at the same cells
        /// is left alone.
        /// </summary>
        bool RemoveHookup(RangeType type, int eid, GridPos pos, GridPos otherpos)
        {
            var existing = _ranges.FindConnectorOrNull(type, pos, otherpos);
            if (existing == null || existing.eid != eid)
            {
                return false;
            }
            var r = _ranges.FindRangeThatContains(type, pos);
            r.RemoveConnection(existing);
            return true;
        }

        /// <summary>
        /// Activation spreads outward from the basement. Each floor reads the flags of its
        /// neighbour nearer the basement, which were already set earlier in this pass. Floors run
        /// upward from 0 to maptop-1, then downward from -2 to mapbottom inclusive.
        /// </summary>
        void RecomputeActivation(RangeType type)
        {
            var basementranges = _ranges.GetFloor(PIPE_FLOOR).GetRangesUnsafe(type);
            for (int i = 0, numbasementranges = basementranges.Count; i < numbasementranges; i++)
            {
                basementranges[i].infraactive = true;
            }
            for (int y = Game.ctx.board.grid.maptop, floor = PIPE_FLOOR + 1; floor < y; ++floor)
            {
                RecomputeActivation(type, floor);
            }
            for (int l = Game.ctx.board.grid.mapbottom, floor = PIPE_FLOOR - 1; floor >= l; --floor)
            {
                RecomputeActivation(type, floor);
            }
        }

        void RecomputeActivation(RangeType type, int y)
        {
            var floor = _ranges.GetFloor(y);
            if (floor == null)
            {
                Logger.Error("Invalid floor: " + y);
                return;
            }
            // Neighbour floor toward the basement. Example: y=0 reads -1, y=3 reads 2, and y=-3
            // reads -2.
            var tofloor = y < PIPE_FLOOR ? y + 1 : y - 1;
            var rangesUnsafe = floor.GetRangesUnsafe(type);
            for (int i = 0, numranges = rangesUnsafe.Count; i < numranges; i++)
            {
                var range = rangesUnsafe[i];
                // A range with no nodes is always inactive.
                var active = range.nodes.Count > 0 && CheckIsAnyFloorConnectionActive(range, tofloor);
                range.infraactive = active;
            }
        }

        /// <summary>
        /// True as soon as one connector leads to an active range on tofloor. Connectors belonging
        /// to unbuilt closets, and connectors leading to any other floor, are skipped.
        /// </summary>
        bool CheckIsAnyFloorConnectionActive(Board.Range range, int tofloor)
        {
            var nodes = range.nodes;
            foreach (var node in nodes)
            {
                var connectors = node.connectors;
                foreach (var c in connectors)
                {
                    // we look for a closet entity id on this connection that hasn't finished being built
                    var entity = Game.ctx.entityman.Find(c.eid);
                    if ((entity != null) && (entity.components.closet != null) && (entity.components.placement.NeedsToBeBuilt()))
                    {
                        continue;
                    }

                    var othernode = c.GetOtherEndpointOrNull(node);
                    if (othernode == null || othernode.pos.y != tofloor)
                    {
                        continue;
                    }
                    var otherRange = othernode.range;
                    if (otherRange != null && otherRange.infraactive)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void OnAfterConstructionFinished(GameEvent gev)
        {
            var e = Game.ctx.entityman.Find(gev.eid);
            // A closet without a unit config returns here as well.
            if (e == null || e.config.unit == null)
            {
                return;
            }
            if (e.config.closet != null)
            {
                foreach (var utiltype in e.config.closet.providedUtilities)
                {
                    // RunHookup already loops over every provided utility, so it runs again on
                    // each pass. The later passes make no new connections because EnsureHookup
                    // returns false for existing ones.
                    RunHookup(EnsureHookup, e);
                    // Also treats the closet's own cell as a newly added pipe. A built closet in
                    // the neighbouring row, above it at y>=0 or below it in the basement, then
                    // gets hooked to it.
                    UpdateClosetOnPipeChange(utiltype, e.components.placement.GetGridPosition(), true);
                }

                // A second pass over all types, run after every hookup is in place.
                foreach (var utiltype in e.config.closet.providedUtilities)
                {
                    RecomputeActivation(utiltype);
                }

                // Stats and the full display are refreshed immediately, not through the minute
                // flag.
                stats.RecomputeAvailable();
                display.RegenerateAllPipes();
            }
            else if (e.config.unit.needutilities != null)
            {
                // recompute to ensure the utility closets are claimed by the new dwelling
                stats.RecomputeNeededAndClaimed();
            }
        }
    }
}
