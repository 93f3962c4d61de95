/*
 * Builds the tooltip for a tenant row in the move-in dialog. It reads the TenantEntryContext on
 * the hovered object, then writes the candidate's header and description into one reusable
 * StringBuilder. When the target entity still exists, it adds the rent line, the move-in cost,
 * requirements, satisfaction modifiers, trash needs and service needs. The finished text goes into
 * the "Text" mesh, and ToStringAndReset empties the builder.
 */
using TMPro;

using UnityEngine;

using Game.Services;
using Game.Session;
using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.UI.MouseOvers;
using Game.Util;

using System.Text;

namespace Game.UI.Session.MoveIns {
	public class MoveInTenantsMouseOver : BaseMouseOver {

		/// <summary>
		/// These buffers are reused for every refresh instead of being allocated each time;
		/// OnDestroy clears all three.
		/// </summary>
		StringBuilder _sb = new StringBuilder();
		FeedbackRequirementList _reqs = new FeedbackRequirementList();
		CommentList _comments = new CommentList();

		public MoveInTenantsMouseOver() {
		}

		public MoveInTenantsDialog.TenantEntryContext GetContext() {
			return context.GetComponent<MoveInTenantsDialog.TenantEntryContext>();
		}

		override protected GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.MoveInsTenantMouseOver);
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			_reqs.Clear();
			_comments.Clear();
			base.OnDestroy();
		}

		public override void RefreshGameObject() {
			MoveInTenantsDialog.TenantEntryContext ltd = GetContext();

			UnitInstanceData data = ltd.unitdata;
			EntityTemplate template = data.FindTemplate();

			_sb.AppendLine(Loc.Get("ui.moveins.mo.header", "name", data.name));

			if (template.unit.locdesc != null) {
				_sb.AppendLine(Loc.Get(template.unit.locdesc));
			}

			_sb.AppendLine();

			// The entity is looked up by the id stored in the row, and it may no longer exist. In
			// that case only the header and description are shown.
			Entity e = Game.ctx.entityman.Find(ltd.eid);


			if (e != null) {
				_sb.AppendLine(MoveInTenantsDialog.GetRentOrRevsString(data, e, "ui.moveins.mo.rent"));
				_sb.AppendLine();

				Money mipaysbase = Game.ctx.sim.moveins.GetMoveInCost(data, e);
				_sb.AppendLine(FeedbackUtil.MakeBuildCostFeedbackString(mipaysbase));

				// Requirement lines are appended only when PopulateMoveInRequirements returns
				// true.
				bool hasreqs = MoveInUtil.PopulateMoveInRequirements(template, e, _reqs);
				if (hasreqs) {
					_reqs.PopulateString(_sb, 1);
				}

				// The same comment list is used for all three populate calls, and each one adds
				// text only when it returns true.
				if (MoveInUtil.PopulateSatisfactionMods(template.unit, _comments)) {
					_comments.PopulateString(_sb, true);
				}
				if (MoveInUtil.PopulateNeedTrash(template.unit, _comments)) {
					_comments.PopulateString(_sb, true);
				}
				if (MoveInUtil.PopulateNeedServices(template.unit, _comments)) {
					_comments.PopulateString(_sb, true);
				}
			}

			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}
	}
}
