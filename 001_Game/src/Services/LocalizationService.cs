/*
 * Keeps translated text for the built-in languages and enabled mods, and turns keys into strings
 * for the current language. Initialize loads the default language from a zipped tab-separated
 * asset, then the player's saved choice. Each load raises a pending counter that the parse
 * callback lowers, and listeners are notified only when it reaches zero. Lookups go through
 * _locdata in the current language, return "?" while a load is pending, and pick a random variant
 * when a key has several rows. GetValue fills {name} placeholders from argument pairs, and
 * GetPattern expands "#pattern" keys whose picks may nest further patterns or plain keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Game.Util;
using Ionic.Zip;
using MideTra.Math;
using MideTra.Services;
using MideTra.Util;
using UnityEngine;

namespace Game.Services
{
	public class LocalizationService : AbstractSender, ISender, IAsyncService, IService
	{
		public static readonly List<string> allLanguages = new List<string> { "de", "en", "es", "fr", "it" };

		public static readonly string defaultLang = "en";

		private LocalizationSetCollection _locdata;

		/// <summary>
		/// Counts language files requested but not yet parsed; while it is above zero every raw
		/// lookup yields "?".
		/// </summary>
		private int _pendingLoads;

		/// <summary>
		/// Captures the text between braces, so "{name}" gives name; only GetPattern uses it.
		/// </summary>
		private readonly Regex _patternRegex = new Regex(@"\{([^\}]+)\}");

		/// <summary>
		/// Reused by GetValue to build each "{name}" token and emptied right after, so no text
		/// carries over between placeholders.
		/// </summary>
		private readonly StringBuilder _sb = new StringBuilder();

		/// <summary>
		/// Default generator for picking among a key's variants; a new Xorshift replaces it on each
		/// file load.
		/// </summary>
		private IRandom _random;

		public string currentLang {
			get;
			private set;
		}

		/// <summary>
		/// Gives -1 when currentLang is not in allLanguages, such as a saved code outside the list.
		/// </summary>
		public int currentLangIndex {
			get {
				return allLanguages.IndexOf(currentLang);
			}
		}

		public Listeners OnLanguageChanged;

		/// <summary>
		/// The default language loads first so it is always present, then the saved language loads
		/// if one is set and differs.
		/// </summary>
		public void Initialize()
		{
			Loc.instance = this;
			currentLang = defaultLang;
			_locdata = new LocalizationSetCollection(defaultLang);
			OnLanguageChanged = new Listeners();
			LoadLanguageFile(defaultLang);
			string langid = Game.serv.saveload.player.prefs.game.langid;
			if (langid != null && langid != defaultLang) {
				SwitchAndLoadLanguage(langid);
			}
		}

		public void Release()
		{
			OnLanguageChanged.Clear();
			_locdata.Clear();
			Loc.instance = null;
		}

		/// <summary>
		/// currentLang changes before the file is parsed, so lookups return "?" until it arrives;
		/// an already loaded language only notifies listeners.
		/// </summary>
		public void SwitchAndLoadLanguage(string lang)
		{
			currentLang = lang;
			if (!_locdata.builtins.strings.ContainsKey(lang)) {
				LoadLanguageFile(lang);
			} else {
				OnLanguageChanged.Invoke();
			}
		}

		private void LoadLanguageFile(string lang)
		{
			if (_locdata.builtins.strings.ContainsKey(lang)) {
				Logger.Warning("Already loaded language " + lang);
			}
			_random = new Xorshift();
			string assetpath = "Loc/" + lang;
			// The counter is raised only when the load call returns without throwing; after an
			// exception no parse follows and the language stays missing.
			try {
				SteamingAssetsUtil.LoadTextFromZip(assetpath, delegate(string contents) {
					ParseLanguageFile(contents, lang);
				});
				_pendingLoads++;
			} catch (Exception e) {
				Logger.Warning("Exception while loading language " + lang + "\n" + e);
				return;
			}
		}

		private void ParseLanguageFile(string contents, string lang)
		{
			Hashtable data = new Hashtable();
			bool ok = ResourceUtil.ParseTabSeparatedFile(contents, delegate(int linenumber, string[] elements) {
				if (linenumber != 0) {
					if (elements.Length >= 2) {
						string key = elements[0];
						string value = elements[1];
						if (!data.ContainsKey(key)) {
							data[key] = new ArrayList {
								value
							};
						} else {
							(data[key] as ArrayList).Add(value);
						}
					}
				}
			});
			// A failed or empty parse is still passed on so that the pending counter is lowered.
			if (!ok || data.Count == 0) {
				Logger.Error("Failed to load language: " + lang);
			}
			OnLanguageLoaded(data, lang);
		}

		private void OnLanguageLoaded(Hashtable data, string lang)
		{
			if (data != null && data.Count > 0) {
				_locdata.builtins.SetLanguageData(data, lang);
			} else {
				Logger.Error("Failed to load loc file for language " + currentLang);
			}
			// Listeners fire once, after the last outstanding load, so a startup switch notifies
			// only when both files are in.
			_pendingLoads--;
			if (_pendingLoads <= 0) {
				Send();
				OnLanguageChanged.Invoke();
			}
		}

		public void ReloadModLocFiles()
		{
			// All mod text is cleared before re-adding, so disabled mods drop out; each enabled
			// mod's text maps a language code to a key table, appended in mod order.
			_locdata.moddata.ClearLanguageData();
			foreach (ModID modid in Game.serv.mods.GetEnabledMods()) {
				ModSettings ms = Game.serv.mods.FindModSettingsOrNull(modid);
				if (ms != null && ms.text != null) {
					foreach (object key in ms.text.Keys) {
						string lang = key as string;
						Hashtable data = ms.text[key] as Hashtable;
						if (lang != null && data != null) {
							_locdata.moddata.AppendLanguageData(data, lang);
						} else {
							Logger.Error("Failed to process mod loc file for mod " + modid + " language " + lang);
						}
					}
				}
			}
		}

		/// <summary>
		/// Dumps the default language sorted by key and then value, and zips the file beside it.
		/// </summary>
		public void DebugDumpLoc()
		{
			// write out default language
			// format: key\tvalue\n
			// escape CRLFs
			string fullPath = Path.Combine(UnityEngine.Application.persistentDataPath, "test.txt");
			using (StreamWriter writer = File.CreateText(fullPath)) {
				Hashtable deftable = _locdata.builtins.strings[defaultLang];
				Dictionary<string, ArrayList> sorted = new Dictionary<string, ArrayList>();
				foreach (DictionaryEntry pair in deftable) {
					ArrayList alist = pair.Value as ArrayList;
					// Non-list values are wrapped so that every key sorts and prints the same way.
					if (alist == null) {
						alist = new ArrayList {
							pair.Value
						};
					}
					sorted.Add(pair.Key.ToString(), alist);
				}
				List<string> keys = new List<string>(sorted.Keys);
				keys.Sort();
				foreach (string key in keys) {
					ArrayList values = sorted[key];
					values.Sort();
					foreach (object value in values) {
						string strValue = value as string;
						// CR and LF are escaped so that each variant stays on a single output
						// line.
						strValue = strValue.Replace("\r", @"\r").Replace("\n", @"\n");
						writer.WriteLine(key + "\t" + strValue);
					}
				}
			}
			// zip the temp file
			byte[] bytes = File.ReadAllBytes(fullPath);
			using (FileStream stream = File.Create(fullPath + ".zip")) {
				using (ZipFile zip = new ZipFile()) {
					zip.AddEntry("foo.txt", bytes);
					zip.Save(stream);
				}
			}
		}

		public bool HasKey(string key)
		{
			return _locdata.Contains(key, currentLang);
		}
		
		/// <summary>
		/// Returns "?" for a null key, a pending load or a missing key; for a list it picks one
		/// element with the given generator, or with the service's own when none is given.
		/// </summary>
		private string GetRawValue(string key, IRandom random)
		{
			string result = "?";
			if (key == null || _pendingLoads > 0) {
				return result;
			}
			object find = _locdata.Find(key, currentLang);
			if (find == null) {
				Logger.Error("Missing loc key: " + key);
				return result;
			}
			if (find is string) {
				result = find as string;
			} else if (find is ArrayList) {
				ArrayList list = find as ArrayList;
				IRandom theRNG = random ?? _random;
				result = theRNG.PickElement<string>(list);
			} else {
				result = find.ToString();
			}
			return result;
		}

		internal ArrayList GetRawValuesArray(string key)
		{
			if (key == null) {
				return null;
			}
			ArrayList result = _locdata.Find(key, currentLang) as ArrayList;
			if (result == null) {
				Logger.Error("Loc key missing or doesn't point to array: " + key);
			}
			return result;
		}

		public string GetValue(string key, params object[] replacements)
		{
			return GetValue(key, null, replacements);
		}

		/// <summary>
		/// Replacements alternate placeholder name and value: GetValue("k", "count", 3) turns
		/// "{count} left" into "3 left"; a null value makes string.Replace remove the placeholder.
		/// </summary>
		public string GetValue(string key, IRandom rng, params object[] replacements)
		{
			if (!MathUtil.IsEven(replacements.Length)) {
				Logger.Error("Wrong number of parameters for " + key);
			}
			string raw = GetRawValue(key, rng);
			for (int i = 0; i + 1 < replacements.Length; i += 2) {
				object phvalue = replacements[i];
				object value = replacements[i + 1];
				string strValue = value as string;
				if (strValue == null && value != null) {
					strValue = value.ToString();
				}
				_sb.Append("{");
				_sb.Append(phvalue);
				_sb.Append("}");
				string replace = _sb.ToString();
				_sb.Length = 0;
				raw = raw.Replace(replace, strValue);
			}
			return raw;
		}

		public string GetPattern(string locpattern, IRandom rng)
		{
			return GetPattern(locpattern, rng, 0);
		}

		/// <summary>
		/// Depth counts nested expansions and stops past 5, so a pattern that refers to itself ends
		/// in "?" instead of recursing forever.
		/// </summary>
		private string GetPattern(string locpattern, IRandom rng, int depth)
		{
			if (depth > 5) {
				Logger.Warning("Recursive loc pattern: " + locpattern);
				return "?";
			}

			// Keys must start with "#pattern" in any case and have at least one more character,
			// such as "#pattern_name"; "#pattern" alone has 8 characters and is rejected.
			if (locpattern.Length < 9 || !locpattern.StartsWith("#pattern", StringComparison.InvariantCultureIgnoreCase)) {
				Logger.Warning("Loc pattern must begin with '#pattern'");
				return "?";
			}

			// The list itself is needed here so the caller's generator can pick by index.
			ArrayList results = GetRawValuesArray(locpattern);
			if (results == null || results.Count == 0) {
				Logger.Warning("Missing loc pattern: " + locpattern);
				return "?";
			}

			string pick = results[rng.Generate(0, results.Count)] as string;
			if (pick == null) {
				Logger.Warning("Null pattern in " + locpattern);
				return "?";
			}

			string result = _patternRegex.Replace(pick, delegate(Match m) {
				return PatternReplacementFn(m, rng, depth);
			});
			return result;
		}


		/// <summary>
		/// Braced names starting with "#" expand as nested patterns one level deeper, so they must
		/// also pass the "#pattern" check; other names are looked up as plain keys through Loc.Get.
		/// </summary>
		private string PatternReplacementFn(Match m, IRandom rng, int depth)
		{
			if (m.Groups.Count < 2 || !m.Groups[1].Success) {
				return m.Value;
			}
			string group = m.Groups[1].Value;
			if (group.StartsWith("#")) {
				// pattern pattern
				return GetPattern(group, rng, depth + 1);
			} else {
				// grab a lit loc string
				return Loc.Get(group);
			}
		}
	}
}
