/*
 * Builds ui.token.<type> localization keys from the lowercased enum name and looks up their text.
 * The count variant is pluralized and can carry a leading plus sign.
 */
using System.Text;
using Logger = Game.Logger;
using Game.Util;
using Game.Services;

namespace Game.Session.Sim {
	public static class TokenUtil {
		/// <summary>
		/// Both methods build their keys in this one shared buffer.
		/// </summary>
		private static StringBuilder _sb = new StringBuilder();

		public static string GetTokenLoc(TokenType type) {
			_sb.Append("ui.token.");
			_sb.Append(type.ToString().ToLowerInvariant());
			return Loc.Get(_sb.ToStringAndReset());
		}

		public static string GetTokenNumLoc(TokenType type, int qty, bool prependPlus) {
			_sb.Append("ui.token.");
			_sb.Append(type.ToString().ToLowerInvariant());
			_sb.Append(".num");
			string numformatted = Loc.FormatNumber(qty);
			// For example, qty 3 with prependPlus gives a leading plus; a zero or negative qty
			// never gets one.
			string numusable = (qty > 0 && prependPlus) ? ("+" + numformatted) : numformatted;
			return Loc.GetPluralized(_sb.ToStringAndReset(), qty, "num", numusable);
		}
	}
}
