/*
 * Builds localization keys for support task types from a lowercase form of each enum value's name,
 * cached per value by its integer, so a value named Foo yields "ui.needs.foo" for the explanation
 * key or "ui.descr.foo" for the description key.
 */
using System.Text;
using Game.Util;

namespace Game.Session.Sim {
  public static class SupportTaskUtil {
    private static ItemToNameCache<SupportTaskType> _enumcache = new ItemToNameCache<SupportTaskType>(
        (SupportTaskType type) => { return (int)type; },
        (SupportTaskType type) => { return System.Enum.GetName(typeof(SupportTaskType), type).ToLowerInvariant(); });

    /// <summary>
    /// Shared scratch builder for both key methods; each call appends a prefix and name, then
    /// relies on ToStringAndReset to return the key and leave the builder empty for the next call.
    /// </summary>
    private static StringBuilder tmp_sb = new StringBuilder();

    private static string EnumToString(SupportTaskType reason) {
      return _enumcache.ToCachedString(reason);
    }

    public static string GetExplanationStringKey(SupportTaskType reason) {
      tmp_sb.Append("ui.needs.");
      tmp_sb.Append(EnumToString(reason));
      return tmp_sb.ToStringAndReset();
    }

    public static string GetDescStringKey(SupportTaskType reason) {
      tmp_sb.Append("ui.descr.");
      tmp_sb.Append(EnumToString(reason));
      return tmp_sb.ToStringAndReset();
    }
  }
}
