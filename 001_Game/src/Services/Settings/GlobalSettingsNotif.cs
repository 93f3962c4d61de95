/*
 * Describes how each notification type is drawn, with defaults of no pulse, foreground layer,
 * speed 1 and size 1.2. Lookups go through a per-type cache built on first use.
 */
using Game.Entities.Config;
using Game.Session.Entities.Components;
using Game.Systems.Values;
using Game.Util;

namespace Game.Services.Settings
{
    public class NotifDefinition
    {
        public NotifType type;
        public bool pulse=false;
        public AnimationLayer layer = AnimationLayer.Foreground;
        public float speed = 1.0f;
        public float size = 1.2f;
        
        public static bool Matcher(NotifType type, NotifDefinition config)
        {
            return config.type == type;
        }
    }

    public class NotifSettings
    {
        public System.Collections.Generic.List<NotifDefinition> entries;
    
        // cache
        private DictionaryCacheForList<NotifType, NotifDefinition> _cache;
    
        public NotifDefinition Find(NotifType type)
        {
            // Querying before the entries load logs an error, returns null and leaves the cache
            // unbuilt, so later calls can still build it.
            if (entries == null)
            {
                Logger.Error("Prematurely queried notif settings: " + type);
                return null;
            }
            if (_cache == null)
            {
                // Built once from the entries list as it is at that moment; it is not rebuilt if
                // entries is reassigned later.
                _cache = new DictionaryCacheForList<NotifType, NotifDefinition>(entries, NotifDefinition.Matcher);
            }
            return _cache.Get(type);
        }
    }
}
