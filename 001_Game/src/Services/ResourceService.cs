/*
 * Caches Unity assets by the name passed to Resources.Load, so repeated requests reuse the first
 * loaded object. Initialize must run before any lookup, and Release drops the cache; lookups after
 * Release fail until Initialize runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using MideTra.Services;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Services
{
    public class ResourceService : IService
    {
        private Dictionary<string, Object> _rescache;
        
        public void Initialize()
        {
            _rescache = new Dictionary<string, Object>();
        }

        public void Release()
        {
            var keys = _rescache.Keys.ToList();
            foreach (var k in keys)
            {
                _rescache.Remove(k);
            }
            _rescache = null;
        }
        
        public Object GetOrLoadGlobalResource(string name)
        {
            Object res = null;
            if (_rescache.TryGetValue(name, out res))
            {
                return res;
            }

            res = Resources.Load(name);
            if (res != null)
            {
                // Only successful loads are cached, so a name that loads nothing is retried
                // through Resources.Load on every call.
                _rescache.Add(name, res);
            }
            return res;
        }
    }
}
