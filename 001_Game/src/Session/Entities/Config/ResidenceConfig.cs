/*
 * Holds the residence's list of kid layout names, empty by default, and maps the template to
 * ResidenceComponent.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public class ResidenceConfig : BaseConfig {
        public List<string> kidlayouts = new List<string>();

        public ResidenceConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(ResidenceComponent);
        }
    }
}
