/*
 * Base class for config assets. Each subclass overrides GetComponentType to name the component it
 * configures, and the base version throws.
 */
using System;
using UnityEngine;

namespace Game.Session.Entities.Config 
{
    public class BaseConfig : ScriptableObject {
        public virtual Type GetComponentType()
        {
            throw new NotImplementedException("GetComponentType not implemented by config:" + this);
        }
    }
}
