/*
 * Maps each infrastructure range type to a pipe prefab, an offset and a build cost, and
 * FindPipeDef returns the first pipe of that type, or null.
 */
using Game.Session.Board;
using Game.Systems.Values;
using UnityEngine;

namespace Game.Services.Settings
{
    public class InfraPipeDefinition
    {
        public RangeType type;
        public string prefabname;
        public float dx, dy;
        public SmartValueConfig buildcost = new SmartValueConfig();
    }
    
    public class InfraSettings
    {
        public string overlayprefab;
        public System.Collections.Generic.List<InfraPipeDefinition> pipes = new System.Collections.Generic.List<InfraPipeDefinition>();
        
        public InfraPipeDefinition FindPipeDef(RangeType type)
        {
            for (int i = 0, c = pipes.Count; i < c; i++)
            {
                if (pipes[i].type == type)
                    return pipes[i];
            }
            return null;
        }
    }
}
