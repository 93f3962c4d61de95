/*
 * Holds the trash animation names and a localization name, and maps the template to
 * TrashComponent.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class TrashConfig : BaseConfig {
        public List<string> animations;
        public string locname;

        public TrashConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(TrashComponent);
        }
    }
}
