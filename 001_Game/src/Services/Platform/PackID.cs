/*
 * Identifies content packs; None is zero, the default when no pack is set.
 */
using Game.Services.Filesystem;

namespace Game.Services.Platform {
    public enum PackID
    {
        None, Preorder
    }
}
