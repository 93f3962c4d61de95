/*
 * Maps string keys to SpriteDefinition frames beside an untyped meta Hashtable; both stay null
 * until assigned, and scale defaults to one.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Session.Assets
{
    public class Atlas
    {
        public int scale = 1;

        public Dictionary<string, SpriteDefinition> frames;
        public Hashtable meta;
    }
}
