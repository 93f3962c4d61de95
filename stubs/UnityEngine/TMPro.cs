// Stand-in for the engine's text package (TMPro): text components that keep their text, colour,
// font and size, font assets with their face info, atlas and glyph table (read by the font mod),
// and link lookup on a plain fixed-pitch layout of the text (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Serializable]
    public class FaceInfo
    {
        public string Name;
        public float PointSize;
        public int CharacterCount;
        public float AtlasWidth, AtlasHeight;
    }

    [Serializable]
    public class TMP_Glyph
    {
        public int id;
        public float x, y, width, height, xOffset, yOffset, xAdvance, scale = 1f;
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public FaceInfo fontInfo = new FaceInfo();
        public Texture2D atlas;
        public Dictionary<int, TMP_Glyph> characterDictionary = new Dictionary<int, TMP_Glyph>();

        static TMP_FontAsset s_default;

        // The font a new text starts with, shared as a project's default font asset is.
        internal static TMP_FontAsset Default {
            get {
                if (s_default == null) {
                    s_default = new TMP_FontAsset { name = "Default SDF", atlas = new Texture2D(512, 512) { name = "Default SDF Atlas" } };
                    s_default.fontInfo = new FaceInfo { Name = "Default", PointSize = 36, AtlasWidth = 512, AtlasHeight = 512 };
                }
                return s_default;
            }
        }
    }

    public struct TMP_LinkInfo
    {
        internal string m_id;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        public string GetLinkID() { return m_id; }
    }

    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        internal string visible = "";
    }

    public class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_tag = new Regex("<(/?)([a-zA-Z]+)(?:=\"?([^\">]*)\"?)?[^>]*>");

        [SerializeField] string m_text = "";
        public TMP_FontAsset font = TMP_FontAsset.Default;
        public float fontSize = 36f;
        TMP_TextInfo m_info;

        public string text { get { return m_text; } set { m_text = value ?? ""; m_info = null; } }

        // Visible characters and <link> spans of the text, with rich-text tags taken out.
        public TMP_TextInfo textInfo {
            get {
                if (m_info != null) return m_info;
                var info = new TMP_TextInfo();
                var links = new List<TMP_LinkInfo>();
                var vis = new System.Text.StringBuilder();
                int pos = 0, open = -1;
                foreach (Match m in s_tag.Matches(m_text)) {
                    vis.Append(m_text, pos, m.Index - pos);
                    pos = m.Index + m.Length;
                    if (m.Groups[2].Value.ToLowerInvariant() != "link") continue;
                    if (m.Groups[1].Value == "") { links.Add(new TMP_LinkInfo { m_id = m.Groups[3].Value, linkTextfirstCharacterIndex = vis.Length }); open = links.Count - 1; }
                    else if (open >= 0) { var l = links[open]; l.linkTextLength = vis.Length - l.linkTextfirstCharacterIndex; links[open] = l; open = -1; }
                }
                vis.Append(m_text, pos, m_text.Length - pos);
                info.visible = vis.ToString();
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
                return m_info = info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // Lays the visible text out from the rect's top left, each character half the font size
        // wide and each line 1.2 times it high, and returns the link under the point, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) {
            var info = text.textInfo;
            if (info.linkCount == 0 || !(text.transform is RectTransform rt)) return -1;
            Vector3 s = rt.lossyScale, origin = rt.position;
            Rect r = rt.rect;
            float cw = text.fontSize * .5f * s.x, lh = text.fontSize * 1.2f * s.y;
            float left = origin.x + r.xMin * s.x, top = origin.y + r.yMax * s.y;
            int line = (int)Math.Floor((top - position.y) / lh), col = (int)Math.Floor((position.x - left) / cw);
            if (line < 0 || col < 0) return -1;
            var lines = info.visible.Split('\n');
            if (line >= lines.Length || col >= lines[line].Length) return -1;
            int index = col;
            for (int i = 0; i < line; i++) index += lines[i].Length + 1;
            for (int i = 0; i < info.linkCount; i++) {
                var l = info.linkInfo[i];
                if (index >= l.linkTextfirstCharacterIndex && index < l.linkTextfirstCharacterIndex + l.linkTextLength) return i;
            }
            return -1;
        }
    }
}
