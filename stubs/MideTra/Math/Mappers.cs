/*
 * Replacement for the studio framework's value mappers: curves given as matching point lists,
 * read from data as { x: [0, 10, 20], y: [1, 0.5, 0] } with x ascending. Values outside the
 * x range take the value at the nearest end.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace MideTra.Math
{
    /// <summary>Piecewise-linear curve through the points (x[i], y[i]).</summary>
    public class FloatMapper
    {
        public List<float> x = new List<float>();
        public List<float> y = new List<float>();

        public bool IsEmpty { get { return x == null || y == null || x.Count == 0 || y.Count == 0; } }

        public virtual float Eval(float value)
        {
            if (IsEmpty) return 0f;
            int n = System.Math.Min(x.Count, y.Count);
            if (value <= x[0]) return y[0];
            for (int i = 1; i < n; i++) {
                if (value < x[i]) {
                    float t = (value - x[i - 1]) / (x[i] - x[i - 1]);
                    return y[i - 1] + (y[i] - y[i - 1]) * t;
                }
            }
            return y[n - 1];
        }
    }

    /// <summary>Step curve: y[i] holds from x[i] up to the next x.</summary>
    public class StepFunctionMapper : FloatMapper
    {
        public override float Eval(float value)
        {
            if (IsEmpty) return 0f;
            int n = System.Math.Min(x.Count, y.Count);
            int i = 0;
            while (i + 1 < n && value >= x[i + 1]) i++;
            return y[i];
        }
    }

    /// <summary>Colour curve: linear blend between the colours at the keys.</summary>
    public class ColorMapper
    {
        readonly List<float> _keys = new List<float>();
        readonly List<Color> _colors = new List<Color>();

        /// <summary>Colours as "rrggbb" or "rrggbbaa" hex, one for each key.</summary>
        public void InitFromHexStrings(List<float> keys, List<string> hexcolors)
        {
            _keys.Clear();
            _colors.Clear();
            for (int i = 0; i < keys.Count && i < hexcolors.Count; i++) {
                string hex = hexcolors[i].TrimStart('#');
                uint v = uint.Parse(hex, NumberStyles.HexNumber);
                if (hex.Length <= 6) v = (v << 8) | 0xff;
                _keys.Add(keys[i]);
                _colors.Add(new Color((v >> 24) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f));
            }
        }

        public Color Eval(float value)
        {
            int n = _keys.Count;
            if (n == 0) return new Color(1f, 1f, 1f, 1f);
            if (value <= _keys[0]) return _colors[0];
            for (int i = 1; i < n; i++) {
                if (value < _keys[i]) {
                    float t = (value - _keys[i - 1]) / (_keys[i] - _keys[i - 1]);
                    Color a = _colors[i - 1], b = _colors[i];
                    return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
                }
            }
            return _colors[n - 1];
        }
    }
}
