/*
 * A config with no fields of its own. It only maps the template to ReservationsComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class ReservationsConfig : BaseConfig {
        public ReservationsConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(ReservationsComponent);
        }
    }
}
