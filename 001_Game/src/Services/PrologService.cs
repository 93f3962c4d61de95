using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session;
using Game.UI;
using Game.UI.Popups;
using Game.Util;
using Prolog;
using MideTra.Services;
using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
#if UNITY_EDITOR
#endif
using UnityEngine;
using EntityComponents = Game.Session.Entities.Components;

namespace Game.Services
{
	public class PrologService : IService
	{
		private PrologConsole _console;
		private GameObject _kb;
		private StringBuilder _sb = new StringBuilder();
		private StringBuilder _pcsb = new StringBuilder();

		public static int MID_COLUMN = 45;
		public static int REPORT_WIDTH = 60;
		public static char REPORT_SEPARATOR = '.';

		public void Initialize()
		{
			Prolog.PrologContext.DefaultStepLimit = 200000;
			_kb = GameObject.Find("GlobalKB"); // n.b. parents of this GameObject are DoNotDestroyOnLoad but children appear to be destroyed every map load
			_console = _kb.GetParent().GetComponent<Prolog.PrologConsole>();
			HighriseInterop.LocCallback = DoPrologLoc;
			HighriseInterop.PrintCallback = DoPrologPrint;
			HighriseInterop.PrintLocCallback = DoPrologLocPrint;
			HighriseInterop.PrintColumnsCallback = DoPrintColumns;

			RegisterSpecializedHandlers();
			LoadPrologFiles();
		}

		public void Release()
		{
			HighriseInterop.PrintColumnsCallback = null;
			HighriseInterop.PrintLocCallback = null;
			HighriseInterop.PrintCallback = null;
			HighriseInterop.LocCallback = null;
			// don't think we need to tear down the HighriseInterop stuff we registered,
			// since it's all statics in the plugin dll. Although... the Console object it uses will exist again
			// on the next map load :/
			_kb = null;
			_console = null;
			_sb.Length = 0;
		}

		// n.b. this does NOT prevent ActivationKey from being set through the inspector on the KB GameObject.
		// Only do it this way.
		public bool IsConsoleEnabled
		{
			get { return _console.ActivationKey != KeyCode.None; }
			set { _console.ActivationKey = value ? KeyCode.F2 : KeyCode.None; }
		}

		/// <summary>
		/// Loads prolog files into the default KB
		/// </summary>
		private void LoadPrologFiles()
		{ // filenames are case sensitive and must not include the extension
			var path = "Prolog/integrity_checks";
			SteamingAssetsUtil.Load(path, ResourceType.PrologFile, str =>
			{
				var sr = new StringReader(str);
				try { this.LoadFileIntoKB(sr, path); }	
				catch(Exception ex) { Logger.Warning("Failed to load prolog file " + path + ": " + ex); }
			});
		}

		/// <summary>
		/// Loads the specified reader (should be a UTF-16 text file) into the KB.
		/// </summary>
		/// <param name="stream">reader containg the prolog code to load</param>
		/// <param name="path">path (as opposed to name) of the file to load</param>
		public void LoadFileIntoKB(TextReader stream, string path)
		{
			KB kb = _kb.GetComponent<KB>();
			string oldSource = Prolog.Prolog.CurrentSourceFile;
			int oldNum = Prolog.Prolog.CurrentSourceLineNumber;

			try
			{
				Prolog.Prolog.CurrentSourceFile = path;
				Prolog.Prolog.CurrentSourceLineNumber = 0;
				var ptr = new PositionTrackingTextReader(stream, path);
				kb.KnowledgeBase.Consult(ptr);
			}
			finally
			{
				Prolog.Prolog.CurrentSourceFile = oldSource;
				Prolog.Prolog.CurrentSourceLineNumber = oldNum;
			}
		}

		/// <summary>
		/// Run a prolog script and return the output as a string
		/// </summary>
		public string Run(string script, bool logdebug = false)
		{
			_sb.Length = 0;
			var things = _kb.SolveForParsed(script);
			return _sb.ToStringAndReset();
		}

		public void DebugDumpPrologOutput()
		{
		}

		public string DoPrologLoc(List<object> list)
		{
			if (list.Count < 1)
			{
				Logger.Warning("Missing arguments in prolog loc");
				return "?!";
			}

			var str = list[0] as string;
			if (str == null)
			{
				Logger.Warning("Missing loc key in prolog loc, got: " + list[0]);
				return "?!";
			}

			if (list.Count % 2 != 1)
			{
				Logger.Warning("Invalid number of args for prolog loc, should be even!");
				return Loc.Get(str); // just use it raw since we can't do args anyway
			}

			object[] args = new object[list.Count - 1];
			list.CopyTo(1, args, 0, list.Count - 1);
			return Loc.Get(str, args);
		}

		public void DoPrologPrint(string str, bool newline)
		{
			_sb.Append(str);
			if (newline) _sb.AppendLine();
		}

		public void DoPrologLocPrint(List<object> list, bool newline)
		{
			DoPrologPrint(DoPrologLoc(list), newline);
		}

		public void DoPrintColumns(List<object> list, bool newline)
		{
			switch (list.Count)
			{
				case 0: // nothing to print
					break;
				case 1: // quick return
					DoPrologPrint(list[0].ToString(), newline);
					break;
				case 2: // center line, col 1 and 2
					DoPrologPrint(TextUtil.MakeFixedWidthLine(list[0].ToString(), list[1].ToString(), REPORT_WIDTH, REPORT_SEPARATOR, 1), newline);
					break;
				case 3:
					DoPrologPrint(TextUtil.MakeThreeColumnLine(list[0].ToString(), list[1].ToString(), list[2].ToString(), MID_COLUMN, REPORT_WIDTH, REPORT_SEPARATOR, 1), newline);
					break;
				default:
					DoPrologPrint(TextUtil.MakeThreeColumnLine(list[0].ToString(), list[1].ToString(), list[2].ToString(), MID_COLUMN, REPORT_WIDTH, REPORT_SEPARATOR, 1), false);
					// concat remainder of cols
					for(int i = 3; i < list.Count; i++) _pcsb.Append(list[i]);
					DoPrologPrint(_pcsb.ToStringAndReset(), newline);
					break;
			}
		}

		public void RegisterSpecializedHandlers()
		{
			BinaryPrimitive<int, Entity>.Arg2Function handler;

			handler = new BinaryPrimitive<int, Entity>.Arg2Function((int id, out Entity e) => {
				e = (Game.ctx != null) ? Game.ctx.entityman.Find(id) : null;
				return (e != null) && (e.components).peep != null;
			});

			BinaryPrimitive<int, Entity>.Declare("all_peeps",
				"Returns true if I is the entity ID of the entity E, and E is a peep",
				"I", "E",
				filter: (int id, Entity e) => id == e.id && (e.components).peep != null,
				arg1: (Entity e, out int id) => {
					id = (e != null) ? e.id : 0;
					return id != 0 && (e.components).peep != null;
				},
				arg2: handler,
				enumerate:
					() => Game.ctx.entityman.GetCachedPeepEntitiesUnsafe().Select(entity => new BinaryPrimitive<int, Entity>.ValuePair(entity.id, entity))
			);

			handler = new BinaryPrimitive<int, Entity>.Arg2Function((int id, out Entity e) => {
				e = (Game.ctx!=null) ? Game.ctx.entityman.Find(id) : null;
				return (e!=null) && (e.components).unit!=null;
			});

			BinaryPrimitive<int, Entity>.Declare("all_units",
				"Returns true if I is the entity ID of the entity E, and E is a unit",
				"I", "E",
				filter: (int id, Entity e) => id == e.id && (e.components).unit != null,
				arg1: (Entity e, out int id) => {
					id = (e != null) ? e.id : 0;
					return id != 0 && (e.components).unit != null;
				},
				arg2: handler,
				enumerate:
					() => Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Select(entry => new BinaryPrimitive<int, Entity>.ValuePair(entry.Key, entry.Value))
			);

			handler = new BinaryPrimitive<int, Entity>.Arg2Function((int id, out Entity e) => {
				e = (Game.ctx!=null) ? Game.ctx.entityman.Find(id) : null;
				return e!=null;
			});

			BinaryPrimitive<int, Entity>.Declare("all_entities",
				"Returns true if I is the entity ID of the entity E, and E is an entity of any type",
				"I", "E",
				filter: (int id, Entity e) => id == e.id,
				arg1: (Entity e, out int id) => {
					id = (e != null) ? e.id : 0;
					return id != 0;
				},
				arg2: handler,
				enumerate:
					() => Game.ctx.entityman.GetAllEntities().Select(e => new BinaryPrimitive<int, Entity>.ValuePair(e.id, e))
			);


			BinaryPrimitive<PeepThought, int>.Declare(
                "all_peep_thoughts",
                "Provides a double enumerator for all peep thoughts and their counts",
                "Type", "Count",
                filter: (PeepThought type, int count) => true,
                enumerate:
                    () => Game.ctx.sim.peeps.CollatePeepThoughts().Select(entry => new BinaryPrimitive<PeepThought, int>.ValuePair(entry.thought, entry.count))
            );
		}
	}
}
