/*
 * Reacts to an entity being selected or deselected on the board. Both events look up a handler
 * from the configured selection mode. The handler holds either a shared info dialog or a show/hide
 * function pair, plus up to two click sounds. Selection highlights the sprite, opens the handler
 * and plays a sound; deselection clears the highlight and closes the same handler. Player actions
 * reach selection only through the board, and destroying a selected entity deselects it first.
 */
using UnityEngine;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.UI.Session.InfoDialogs;
using Game.Util;
using Game.Session.Entities;
using System;
using Assets.Code.Music;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Helper that deals with player-initiated events that need post processing.
	/// </summary>
	public class SelectionComponent : BaseComponent
	{
		public SelectionConfig config { get { return _baseConfig as SelectionConfig; } }

		public void OnSelected(BoardManager board)
		{
			_entity.components.sprite.SetHighlight(0.2f);

			var res = FindSelectionHandler(config.mode, true);
			if (res.dialog != null) { res.dialog.Show(_entity); }
			if (res.showfn != null) { res.showfn(_entity); }

			// The entity id picks the sound: even ids play sound1 and odd ids play sound2, so a
			// given entity always makes the same click.
			PlaySounds(_entity.id, res);
		}
		
		public void OnDeselected(BoardManager board)
		{
			_entity.components.sprite.ClearHighlight();
			var res = FindSelectionHandler(config.mode, true);
			if (res.dialog != null) { res.dialog.Hide(); }
			if (res.hidefn != null) { res.hidefn(_entity); }
		}

		void PlaySounds(int index, SelectionResult res)
		{
			// A None first sound means the mode is silent, and sound2 is never consulted in that
			// case.
			if (res.sound1 == UIEffectType.None) { return; }

		 	var sfx = MathUtil.IsEven(index) ? res.sound1 : res.sound2;
			Game.serv.audio.PlayUISFX(sfx);
		}
		
		private SelectionResult FindSelectionHandler(SelectionMode mode, bool forselect)
		{
			switch (mode)
			{
				// Floor entities get an empty result with no dialog and no callbacks, so selecting
				// them only highlights the sprite.
				case SelectionMode.Floor: return default(SelectionResult);
				case SelectionMode.Office: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickOffice1, UIEffectType.UnitClickOffice2);
				case SelectionMode.Service: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickService1, UIEffectType.UnitClickService2);
				case SelectionMode.Restaurant: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickRestaurant1, UIEffectType.UnitClickRestaurant2);
				case SelectionMode.Retail: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickRetail1, UIEffectType.UnitClickRetail2);
				case SelectionMode.Residence: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickResidence1, UIEffectType.UnitClickResidence2);
				case SelectionMode.Closet: return new SelectionResult(Game.ctx.sim.infra.ShowClosetDialog, Game.ctx.sim.infra.HideClosetDialog);
				case SelectionMode.Support:
					// Support units take their sound from attached components: a collector wins
					// over a dock, and with neither the click is None.
					var sfx = _entity.components.collector ? UIEffectType.UnitClickGarbage : (_entity.components.dock ? UIEffectType.UnitClickLoadingDock : UIEffectType.None);
					return new SelectionResult(Game.ctx.hud.unitinfo, sfx);
				case SelectionMode.Infrastructure:
					// Only infrastructure whose path config is an elevator clicks; other path
					// types and entities without a path stay silent.
					bool iselevator = _entity.config.path != null && _entity.config.path.type == PathModType.Elevator;
					var res = iselevator ? UIEffectType.UnitClickElevator : UIEffectType.None;
					return new SelectionResult(Game.ctx.hud.unitinfo, res);
				case SelectionMode.Unit:
				case SelectionMode.Trash:
				case SelectionMode.Civic:
					return new SelectionResult(Game.ctx.hud.unitinfo);
				case SelectionMode.Spawner: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickTrainStation);
				case SelectionMode.Deco: return new SelectionResult(Game.ctx.hud.unitinfo, UIEffectType.UnitClickArt);
				case SelectionMode.EmptySpace: return new SelectionResult(Game.ctx.sim.moveins.ShowEmptySpaceDialog, Game.ctx.sim.moveins.HideEmptySpaceDialog);
				case SelectionMode.NPC: return new SelectionResult(Game.ctx.hud.peepinfo);
				case SelectionMode.Consultant: return new SelectionResult(Game.ctx.sim.consultants.ShowPopup, Game.ctx.sim.consultants.HidePopup);
				default: return default(SelectionResult);
			}
		}

		public void ProcessSelectionAction()
		{
			// Non-selectable entities ignore the action; selectable ones go through the board,
			// whose selected field later drives deselection on destroy.
			if (config.selectable)
			{
				Game.ctx.board.DoSelect(_entity);
			}
		}

		public override void OnBeforeDestroyed()
		{
			// Deselecting through the board before the base teardown keeps the board from holding
			// an entity that is being destroyed as its selection.
			if (Game.ctx.board.selected == entity)
			{
				Game.ctx.board.DoDeselect(entity);
			}

			base.OnBeforeDestroyed();
		}

		/// <summary>
		/// One mode's response to selection. The constructors set either a dialog, which is shown
		/// with the entity and hidden without it, or a show/hide pair, never both. Single-sound
		/// constructors copy that sound into both slots, so even and odd ids sound alike.
		/// </summary>
		private struct SelectionResult
		{
			public EntityInfoDialog dialog;
			public Action<Entity> showfn;
			public Action<Entity> hidefn;
			public UIEffectType sound1;
			public UIEffectType sound2;

			public SelectionResult(EntityInfoDialog dialog, UIEffectType sound1, UIEffectType sound2) {
				this.dialog = dialog;
				this.showfn = null;
				this.hidefn = null;
				this.sound1 = sound1;
				this.sound2 = sound2;
			}

			public SelectionResult(EntityInfoDialog dialog, UIEffectType sound) : this(dialog, sound, sound) {}
			public SelectionResult(EntityInfoDialog dialog) : this(dialog, UIEffectType.None, UIEffectType.None) {}

			public SelectionResult(Action<Entity> show, Action<Entity> hide) : this(show, hide, UIEffectType.None) {}
			public SelectionResult(Action<Entity> show, Action<Entity> hide, UIEffectType sound) : this(show, hide, sound, sound) {}
			public SelectionResult(Action<Entity> show, Action<Entity> hide, UIEffectType sound1, UIEffectType sound2)
			{
				this.dialog = null;
				this.showfn = show;
				this.hidefn = hide;
				this.sound1 = sound1;
				this.sound2 = sound2;
			}
		}
	}
}
