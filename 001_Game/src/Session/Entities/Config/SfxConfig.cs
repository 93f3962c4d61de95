/*
 * Holds the name of the sound emitter and maps the template to SfxComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class SfxConfig : BaseConfig {
        public string emitter;

        public SfxConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(SfxComponent);
        }
    }
}
