/*
 * Pairs a texture name with its loaded Unity Texture2D.
 */
using Game.Services.Filesystem;
using UnityEngine;

namespace Game.Services {
    public struct ModTexture
    {
        public string name;
        public Texture2D texture;
    }
}
