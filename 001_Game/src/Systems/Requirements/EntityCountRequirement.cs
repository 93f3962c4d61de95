/*
 * Counts entities that match a template id and/or tags, optionally only enabled ones, and compares
 * the total with count using the chosen comparison. Explain picks a pluralized localized key for
 * that comparison and a display name taken from lockey when tags are set, otherwise from the
 * template's category or name.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using System.Linq;

namespace Game.Systems.Requirements {
  public class EntityCountRequirement : BaseGameStateRequirement {
    public enum Type {
      Exactly,
      LessThan,
      AtLeast
    }

    public Type type;
    public int count;
    public string template;
    public TagList tags = new TagList(); 
    public string lockey;
    public bool onlyenabled;

    public EntityCountRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      int actual = CountCurrent();
      // For example, LessThan with count 3 passes for totals 0, 1 or 2, while AtLeast with count 3
      // passes for 3 and above.
      switch ( type ) {
        case Type.Exactly:
          return actual == count;
        case Type.LessThan:
          return actual < count;
        case Type.AtLeast:
          return actual >= count;
      }
      Logger.Error("Unknown comparison type: "+type);
      return false;
    }

    public override RequirementExplanation Explain() {
      string name = FigureOutName();

      switch ( type ) {
        case Type.AtLeast:
          // The count is given both as the plural selector and as the "num" argument; the Exactly
          // key below receives only the name.
          return Loc.GetPluralized("reqs.count.atleast", count, "name", name, "num", count);
        case Type.LessThan:
          return Loc.GetPluralized("reqs.count.lessthan", count, "name", name, "num", count);
        case Type.Exactly:
          return Loc.GetPluralized("reqs.count.exactly", count, "name", name);
      }
      Logger.Error("Unknown type: "+type);
      return string.Empty;
    }

    /// <summary>
    /// Template and tag matches are summed rather than merged, so the total is a sum of separate
    /// set sizes.
    /// </summary>
    private int CountCurrent() {
      int currentcount = 0;
      if (template != null) {
        var entset = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
        if (entset != null) {
          // A missing cache entry for the template leaves the count unchanged rather than failing.
          currentcount += onlyenabled ? entset.Where((e) => e.enabled).Count() : entset.Count;
        }
      }
      // Each tag is counted on its own, so a unit carrying two of the listed tags adds 2 to the
      // total, and one that also matches the template adds 3.
      for (int i = 0; i < tags.Count; ++i ) {
        var unitset = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tags[i]);
        if ( unitset != null ) {
          currentcount += onlyenabled ? unitset.Where((e) => e.enabled).Count() : unitset.Count;
        }
      }
      return currentcount;
    }

    private string FigureOutName() {
      string name;
      // Tags win for naming, so lockey must be set whenever tags are present; with neither tags
      // nor a template the name falls back to "???".
      if (tags.Count > 0) {
        name = Loc.Get(lockey);
      }
      else if (template != null) {
        // The template lookup is used without a null check, so the template id must name a defined
        // template.
        EntityTemplate tpl = Game.ctx.entityman.FindTemplate(template);
        name = tpl.unit.GetLocalizedCategoryOrName();
      }
      else {
        Logger.Warning("This should be unreachable");
        name = "???";
      }
      return name;
    }
  }
}
