/*
 * Holds an office unitclass byte and maps the template to OfficeComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class OfficeConfig : BaseConfig {
        public byte unitclass;

        public override System.Type GetComponentType()
        {
            return typeof(OfficeComponent);
        }
    }
}
