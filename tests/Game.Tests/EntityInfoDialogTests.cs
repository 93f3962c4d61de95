/*
 * Info dialogs about one entity (the person panel): opening it for another entity rebuilds it for
 * that one; while shown the HUD refreshes it from the entity's live data; once the entity is gone
 * the next refresh closes it.
 */
using Game.Entities.Config;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class EntityInfoDialogTests
    {
        static Entity Person(string name, int workid) {
            var e = G.ctx.entityman.CreateByTemplate(new EntityTemplate { ident = new IdentityConfig { template = "person" }, sprite = new SpriteConfig() });
            e.data.peep = new PeepData { name = name, workid = workid };
            return e;
        }

        [Fact]
        public void ThePanelFollowsItsEntityAndClosesWhenItIsGone() {
            TestSession.Start();
            try {
                var hud = G.ctx.hud;
                var dialog = hud.peepinfo;
                var ann = Person("Ann", 0);
                var bob = Person("Bob", 99);
                dialog.Show(ann);
                Assert.Contains("[input: Ann]", Program.Screen());
                dialog.Show(bob);
                Program.Frames(1);
                Assert.Contains("[input: Bob]", Program.Screen());
                Assert.DoesNotContain("[input: Ann]", Program.Screen());
                Assert.Same(bob, dialog.GetEntity());

                // A visitor has no place to go to: the refresh hides the location button.
                var button = GameObject.Find("Canvas/PeepInfo(Clone)/Location/Button");
                Assert.True(button != null && button.activeSelf);
                bob.data.peep.workid = 0;
                hud.Update();
                Assert.False(button.activeSelf);

                G.ctx.entityman.DestroyEntity(bob, false);
                hud.Update();
                Assert.False(dialog.showing);
                Program.Frames(1);
                Assert.DoesNotContain("[input: Bob]", Program.Screen());
                G.ctx.entityman.DestroyEntity(ann, false);
            } finally {
                TestSession.End();
            }
        }
    }
}
