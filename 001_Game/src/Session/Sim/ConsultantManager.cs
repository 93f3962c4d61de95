/*
 * Runs the consultant upgrade shop: it opens and closes the consultant popup, starts placement of
 * consultant offices, prices upgrades in favors and cash, and records which upgrades are bought.
 * Favor cost rises by a multiplier after each purchase, using the last price paid, which is kept
 * in ConsultantManagerData along with the set of active upgrades, and that data is what Save and
 * Load persist. An upgrade may carry an action string that changes lot caps on the board, and that
 * action must succeed before anything is charged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Input;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Services.Settings;
using Game.Services;
using MideTra.Math;
using Game.UI.Popups;
using Game.Util;
using MideTra.Util;
using Assets.Code.Music;

namespace Game.Session.Sim
{
    /// <summary>
    /// lastcost of 0 means no upgrade has been bought yet, which makes GetNextUpgradeCost use the
    /// first-cost setting.
    /// </summary>
    public class ConsultantManagerData
    {
        // Favors spent on the last upgrade.
        public int lastcost = 0;

        // Upgrades we are flagged as being active.
        public Dictionary<string, bool> activeupgrades = new Dictionary<string, bool>();
    }

    public class ConsultantManager : ISaveLoadProvider, SubManager<SimManager>
    {
        /// <summary>
        /// Replaced as a whole by Load, so other code should not hold onto this reference.
        /// </summary>
        private ConsultantManagerData _data = new ConsultantManagerData();
        private SimManager _manager;
        private FavorsSettings _favors;

        public Listeners onUpgradesChanged;

        public void Initialize(SimManager manager)
        {
            _manager = manager;
            _favors = Game.serv.globals.settings.currencies.favors;
            onUpgradesChanged = new Listeners();
        }

        public void Release()
        {
            onUpgradesChanged.Clear();
            _favors = null;
            _manager = null;
        }

        public void ShowPopup()
        {
            // The popup is added only when it is not already on top, so repeated calls do not
            // stack copies.
            if (!(Game.serv.dialogs.TopPopupUnsafe is ConsultantPopup))
            {
                Game.serv.dialogs.AddPopup(new ConsultantPopup());
            }
        }

        public void HidePopup()
        {
            if (Game.serv.dialogs.TopPopupUnsafe is ConsultantPopup)
            {
                Game.serv.dialogs.RemoveTopPopup();
            }
        }

        /// <summary>
        /// These overloads ignore the entity and just delegate.
        /// </summary>
        public void ShowPopup(Entity e)
        {
            ShowPopup();
        }
        public void HidePopup(Entity e)
        {
            HidePopup();
        }

        public IRandom GetRng()
        {
            // All consultant randomness comes from the player's named "consultants" stream.
            return Game.ctx.sim.player.GetRng("consultants");
        }

        public bool IsConsultantOfficePlaced(ConsultantDefinition def)
        {
            HashSet<Entity> ets = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(def.template);
            // True when any entity built from the consultant's template exists.
            return ets != null && ets.Count > 0;
        }

        public void PlaceConsultantOffice(ConsultantDefinition def)
        {
            // The popup is closed before the move-in input mode is pushed, so the placement mode
            // is not stacked under the popup.
            HidePopup();

            EntityTemplate template = Game.ctx.entityman.FindTemplate(def.template);
            UnitInstanceData unitinstance = UnitInstanceData.Make(template, GetRng());
            Game.serv.input.Push(new MoveInUnitInputMode(unitinstance));
        }

        public int GetNextUpgradeCost()
        {
            // Example: if the last upgrade cost 10 favors and the multiplier evaluates to 1.5, the
            // next one costs 15 before RoundCost.
            float cost = _data.lastcost > 0 ? _data.lastcost * _favors.costmultiplier.Evaluate() : _favors.firstcost.Evaluate();
            return _favors.RoundCost(cost);
        }

        /// <summary>
        /// Linear scan of every consultant's upgrade list; returns the first id match, or null when
        /// none match.
        /// </summary>
        public ConsultantUpgradeDefinition FindUpgradeById(string id)
        {
            List<ConsultantDefinition> defs = Game.serv.globals.settings.economy.consultants;
            for (int i = 0, c = defs.Count; i < c; i++)
            {
                List<ConsultantUpgradeDefinition> ups = defs[i].upgrades;
                for (int j = 0, b = ups.Count; j < b; j++)
                {
                    ConsultantUpgradeDefinition up = ups[j];
                    if (up.id == id)
                    {
                        return up;
                    }
                }
            }
            return null;
        }

        public bool IsUpgradeActive(ConsultantUpgradeDefinition updef)
        {
            return IsUpgradeActive(updef.id);
        }

        public bool IsUpgradeActive(string id)
        {
            bool active = false;
            // Ids never activated, or stored as false, both read as inactive.
            return _data.activeupgrades.TryGetValue(id, out active) ? active : false;
        }

        /// <summary>
        /// Checks, in order, the upgrade's requirements, the favor balance for the next price, and
        /// cash for its cash cost; the first failure returns false.
        /// </summary>
        public bool CanUpgradeBeActivated(ConsultantUpgradeDefinition updef)
        {
            var reqs = updef.reqs;
            if (!reqs.AllSatisfied())
            {
                return false;
            }

            int favorcost = GetNextUpgradeCost();
            // The favor cost is passed as a negative delta, the same form IncrementTokens receives
            // when paying.
            if (!_manager.player.CanSpendTokens(TokenType.Favors, -favorcost))
            {
                return false;
            }

            Money cost = new Money(updef.cashcost.Evaluate());
            if (!_manager.player.CanSpend(cost))
            {
                return false;
            }

            return true;
        }

        public bool PayAndActivateUpgrade(ConsultantUpgradeDefinition updef)
        {
            if (!CanUpgradeBeActivated(updef))
            {
                return false;
            }

            // The action runs before any payment, so a failed or unknown action leaves favors,
            // cash and the active set untouched.
            bool actionok = updef.action == null || ProcessUpgradeAction(updef.action);
            if (!actionok)
            {
                return false;
            }

            // Recomputed with the same _data as the check above, so it matches the price that was
            // checked.
            int favorcost = GetNextUpgradeCost();
            _manager.player.DoAdd(new Money(updef.cashcost.Evaluate()), Reason.OtherOneTimeExpense);
            _manager.player.IncrementTokens(TokenType.Favors, -favorcost, null);

            _data.activeupgrades[updef.id] = true;
            // Storing the price just paid makes the next upgrade cost this times the multiplier.
            _data.lastcost = favorcost;
            onUpgradesChanged.Invoke();

            Game.serv.achievements.OnAfterConsulantUpgrade(updef.id);

            // We want to play a sound here.
            Game.serv.audio.PlayUISFX(UIEffectType.ConsultantUpgradeGained);

            return true;
        }

        /// <summary>
        /// Builds the mouseover text: plain locdesc when there is no mouseover key, and for the two
        /// known keys the current and upgraded height or floor-space caps are formatted in. Any
        /// other key logs a warning and falls back to locdesc.
        /// </summary>
        public string GetUpgradeInfo(ConsultantUpgradeDefinition def)
        {
            if(def.mouseover == null)
            {
                return Loc.Get(def.locdesc);
            }

            switch(def.mouseover)
            {
                case "cons.b.2.specialmouseover":
                    var oldcap = Loc.Height(Game.ctx.board.space.lotHeightCapCurrent);
                    var newcap = Loc.Height(Game.ctx.board.space.lotHeightCapUpgraded);
                    return Loc.Get(def.mouseover, "oldcap", oldcap, "newcap", newcap);
                case "cons.b.4.specialmouseover":
                    var oldfloorcap = Loc.Area(Game.ctx.board.space.lotFloorSpaceCapCurrent);
                    var newfloorcap = Loc.Area(Game.ctx.board.space.lotFloorSpaceCapUpgraded);
                    return Loc.Get(def.mouseover, "oldcap", oldfloorcap, "newcap", newfloorcap);
            }

            Logger.Warning("Missing handler code for consultant mouseover string: " + def.mouseover);
            return Loc.Get(def.locdesc);
        }

        /// <summary>
        /// Maps action strings to board changes and returns their success; an unrecognized string
        /// logs a warning and returns false, which blocks the purchase.
        /// </summary>
        bool ProcessUpgradeAction(string action)
        {
            switch (action)
            {
                case "civic-unlock-height-cap":
                    return Game.ctx.board.space.UpgradeHeightCap();
                case "civic-unlock-floor-space":
                    return Game.ctx.board.space.UpgradeFloorSpaceCap();
            }

            Logger.Warning("Unknown consultant upgrade action: " + action);
            return false;
        }

        public Hashtable Save()
        {
            Hashtable table = new Hashtable();
            table.Add("data", Game.serv.serializer.Serialize(_data, false));
            return table;
        }

        public void Load(Hashtable data)
        {
            // Without a "data" key the current data is kept.
            if (data.ContainsKey("data"))
            {
                SaveLoadUtils.DeserializeSingleKey<ConsultantManagerData>(data, "data", (result) =>
                {
                    _data = result;
                });
            }
        }
    }
}
