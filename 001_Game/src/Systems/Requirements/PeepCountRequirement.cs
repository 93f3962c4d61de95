/*
 * Passes when the peep count reaches count, counted across all peeps when total is set and for the
 * one type otherwise. Explain picks the matching localized key, and the per-type text pluralizes
 * the type name by count.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Components;

namespace Game.Systems.Requirements {
  public class PeepCountRequirement : BaseGameStateRequirement
  {
    public PeepType type;
    public bool total;
    public int count;

    public PeepCountRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      int peepcount = total ? Game.ctx.board.peeppos.GetCountTotal() : Game.ctx.board.peeppos.GetCountByType(type);
      return peepcount >= count;
    }

    public override RequirementExplanation Explain() {
      return total ?
				Loc.Get("reqs.peepcount.total", "total", count.ToString())
				: Loc.Get("reqs.peepcount.bytype", "total", count.ToString(), "type", Loc.Peep(type, count));
    }
  }
}
