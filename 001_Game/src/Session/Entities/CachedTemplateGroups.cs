/*
 * Fills a private list once, passing the instance's own prefixes to a static helper that merges
 * each prefix's lookup into one shared set.
 */
using Game.Session.Entities.Config;
using System.Collections.Generic;
using System;
using Game.Session.Entities;
using UnityEngine;

namespace Game.Session.Entities
{
    public class CachedTemplateGroups : List<string>
    {
        //String list of template name prefixes

        //The matching templates are cached on first use, be aware of that
        public CachedTemplateGroups() { }
        List<EntityTemplate> _cached;
        public List<EntityTemplate> GetCachedTemplates()
        {
            // Null means not built yet; an empty result still counts as cached, so prefixes with
            // no matches are never searched again.
            if (_cached == null)
            {
                _cached = new List<EntityTemplate>();
                FindTemplatesByPrefixes(this, _cached); //Cache templates
            }
            return _cached;
        }
        /// <summary>
        /// Scratch set shared by all instances; it must start empty, which the Clear after each run
        /// ensures.
        /// </summary>
        static HashSet<EntityTemplate> tmpl_hash = new HashSet<EntityTemplate>();
        private static void FindTemplatesByPrefixes(List<string> prefixes, List<EntityTemplate> results)
        {
            
            for (int i = 0, c = prefixes.Count; i < c; ++i) //Collect from all prefixes
            {
                tmpl_hash.UnionWith(Game.ctx.entityman.GetCachedTemplatesByPrefix(prefixes[i]));
            }
            results.AddRange(tmpl_hash); //Don't include duplicates.
            tmpl_hash.Clear();
        }
        
    
    }
    
}
