/*
 * Holds the token grants and the happy and upset buzz probabilities, and maps the template to
 * TokenGrantComponent.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class TokenGrantConfig : BaseConfig {
        public List<SingleTokenGrant> tokengrants;
        public float happybuzzprob;
        public float upsetbuzzprob;

        public TokenGrantConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(TokenGrantComponent);
        }
    }
}
