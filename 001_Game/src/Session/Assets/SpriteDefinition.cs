/*
 * One named sprite of an atlas: its pixel rectangle inside the atlas texture, as the atlas file
 * gives it under "frame".
 */
namespace Game.Session.Assets {
    public class Bounds {
        public float x;
        public float y;
        public float w;
        public float h;
    }

    public class SpriteDefinition {
        public Bounds frame;
    }
}
