/*
 * Drawing helpers on textures.
 */
using UnityEngine;

namespace Game.Util
{
    public static class TextureUtil
    {
        /// <summary>Sets every pixel of the rectangle (clipped to the texture); call Apply after.</summary>
        public static void DrawFilledRectangle(this Texture2D tex, Rect rect, Color32 color)
        {
            int xmin = System.Math.Max(0, (int)rect.xMin), xmax = System.Math.Min(tex.width, (int)rect.xMax);
            int ymin = System.Math.Max(0, (int)rect.yMin), ymax = System.Math.Min(tex.height, (int)rect.yMax);
            for (int y = ymin; y < ymax; y++) {
                for (int x = xmin; x < xmax; x++) {
                    tex.SetPixel(x, y, color);
                }
            }
        }
    }
}
