/*
 * Plain stand-in for the Prolog engine plug-in: the members the game calls, with no Prolog engine
 * behind them. Files consulted into a knowledge base are read and kept as text, primitives are
 * recorded by name, and a query solves nothing (it logs a warning and prints no output).
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prolog
{
    public static class Prolog
    {
        public static string CurrentSourceFile;
        public static int CurrentSourceLineNumber;
    }

    public class PrologContext
    {
        public static int DefaultStepLimit = 10000;
    }

    public class KnowledgeBase
    {
        public readonly List<string> sources = new List<string>();

        public void Consult(TextReader reader)
        {
            sources.Add(reader.ReadToEnd());
        }
    }

    /// <summary>Holds a knowledge base on its GameObject.</summary>
    public class KB : MonoBehaviour
    {
        readonly KnowledgeBase _kb = new KnowledgeBase();

        public KnowledgeBase KnowledgeBase { get { return _kb; } }
    }

    /// <summary>The console; the key that opens it, None when it is off.</summary>
    public class PrologConsole : MonoBehaviour
    {
        public KeyCode ActivationKey = KeyCode.None;
    }

    /// <summary>Reads through another reader, counting lines into Prolog.CurrentSourceLineNumber.</summary>
    public class PositionTrackingTextReader : TextReader
    {
        readonly TextReader _inner;
        public readonly string file;

        public PositionTrackingTextReader(TextReader inner, string file)
        {
            _inner = inner;
            this.file = file;
        }

        public override int Peek() { return _inner.Peek(); }

        public override int Read()
        {
            int c = _inner.Read();
            if (c == '\n') Prolog.CurrentSourceLineNumber++;
            return c;
        }
    }

    /// <summary>The game's callbacks for printing and localizing from Prolog code.</summary>
    public static class HighriseInterop
    {
        public static Func<List<object>, string> LocCallback;
        public static Action<string, bool> PrintCallback;
        public static Action<List<object>, bool> PrintLocCallback;
        public static Action<List<object>, bool> PrintColumnsCallback;
    }

    /// <summary>A two-argument primitive predicate backed by C# functions.</summary>
    public static class BinaryPrimitive<T1, T2>
    {
        public delegate bool Filter(T1 arg1, T2 arg2);
        public delegate bool Arg1Function(T2 arg2, out T1 arg1);
        public delegate bool Arg2Function(T1 arg1, out T2 arg2);

        public struct ValuePair
        {
            public T1 Arg1;
            public T2 Arg2;

            public ValuePair(T1 arg1, T2 arg2) { Arg1 = arg1; Arg2 = arg2; }
        }

        public static readonly Dictionary<string, string> declared = new Dictionary<string, string>();

        public static void Declare(string name, string doc, string arg1name, string arg2name,
            Filter filter = null, Arg1Function arg1 = null, Arg2Function arg2 = null,
            Func<IEnumerable<ValuePair>> enumerate = null)
        {
            declared[name] = doc;
        }
    }

    public static class GameObjectExtensions
    {
        public static GameObject GetParent(this GameObject go)
        {
            var parent = go.transform.parent;
            return parent == null ? null : parent.gameObject;
        }

        /// <summary>Would solve the query against the object's knowledge base; with no engine it
        /// gives null.</summary>
        public static object SolveForParsed(this GameObject go, string query)
        {
            Debug.LogWarning("No Prolog engine in this build; query not run: " + query);
            return null;
        }
    }
}
