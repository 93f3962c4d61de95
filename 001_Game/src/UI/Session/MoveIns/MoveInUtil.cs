/*
 * Fills the reusable lists that a move-in popup shows for a candidate. Each Populate method clears
 * its output first, adds one line per configured item, and returns whether anything was added.
 * Placement requirements are tested against the grid cell under the empty space. Service lines,
 * and the all-services check, count the support peeps on the board for each task type.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Systems.Requirements;
using Game.Services;
using Game.Session.Sim;
using Game.Systems.Values;

namespace Game.UI.Session.MoveIns
{
	public static class MoveInUtil
	{
		// these return false if there are no requirements or comments, so that we don't show an empty popup...
		
		public static bool PopulateMoveInRequirements(EntityTemplate candidate, Entity emptyspace, FeedbackRequirementList results)
		{
			// Clearing first means the list holds only this candidate's results, even though the
			// caller passes the same list in each time.
			results.Clear();
			
			GridPos gridPos = emptyspace.components.placement.GetGridPosition();
			GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(gridPos);

			PlacementRequirements reqs = candidate.placement.reqs;

			if (reqs != null)
				for (int i = 0; i < reqs.Count; ++i) 
			{
				IPlacementRequirement req = reqs[i];
				bool pass = req.CanPlace(candidate, cell, gridPos);
				// An entry is added whether the requirement passes or fails, so failing
				// requirements are shown too.
				FeedbackRequirementEntry entry = new FeedbackRequirementEntry(pass, req);
				results.Add(entry);
			}

			return results.Count > 0;
		}
		
		public static bool PopulateSatisfactionMods(UnitConfig unit, CommentList comments)
		{
			comments.Clear();
		
			if (unit.satisfaction != null && unit.satisfaction.mods != null)
			{
				foreach (ISmartValueModifier entry in unit.satisfaction.mods)
				{
					// Only mods that implement the explanation interface add a line. Others are
					// skipped, and this can leave the list empty.
					IMoveInExplanationProvider exp = entry as IMoveInExplanationProvider;
					// exp may be null if the mod has no explanation
					if (exp != null) 
					{
						string stringKey = SatisfactionUtil.GetExplanationStringKey(exp);
						comments.Add(Game.serv.loc.GetValue(stringKey));
					}
				}
			}
			
			return comments.Count > 0;
		}
		
		public static bool PopulateNeedTrash(UnitConfig unit, CommentList comments)
		{
			comments.Clear();
		
			if (unit.trashproduced != null)
			{
				foreach (CollectorConfig.Production entry in unit.trashproduced)
				{
					// Any item other than TrashType.Trash gets the recycling text.
					string stringKey = entry.item == TrashType.Trash ? "ui.trashproduced.trash" : "ui.trashproduced.recycling";
					comments.Add(Loc.Get(stringKey));
				} 
			}
			
			return comments.Count > 0;
		}
		
		public static bool PopulateNeedServices(UnitConfig unit, CommentList comments)
		{
			comments.Clear();

			if (unit.needservices != null)
			{
				foreach (ServiceRequestConfig entry in unit.needservices)
				{
					string stringKey = SupportTaskUtil.GetExplanationStringKey(entry.tasktype);
					// A service counts as present when at least one support peep exists for its
					// task type.
					bool have =	Game.ctx.board.peeppos.GetSupportPeepCounts(entry.tasktype) > 0;
					string icon = Loc.Get(have ? "ui.face.superhappy" : "ui.face.neutral");
					// The line is built from the "ui.iconline" template, filled with the face icon
					// and the localized service text.
					comments.Add(Loc.Get("ui.iconline", "icon", icon, "text", Loc.Get(stringKey)));
				}
			}
			
			return comments.Count > 0;
		}

		public static bool FindIfAllNeededServicesPresent(UnitConfig unit)
		{
			// Returns true when needservices is null or empty, and stops at the first service that
			// has no peeps.
			if (unit.needservices != null)
				foreach (ServiceRequestConfig entry in unit.needservices)
			{
				bool have =	Game.ctx.board.peeppos.GetSupportPeepCounts(entry.tasktype) > 0;
				if (!have)
					return false;
			}
			return true;
		}	
	}
}
