/*
 * The running simulation: a tenant chosen through its empty space's ads moves in, its staff come
 * to work on their schedule and it pays rent; residents come from the waitlist and sleep at home;
 * visitors come to a restaurant and pay; the support staff build, repair and take the trash out.
 */
using System.Linq;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class SimulationTests
    {
        const string RIBBON = "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/";
        const string SUB = "click Canvas/Ribbon(Clone)/Subpanel/";

        /// Runs the clock until the condition holds, a game minute a frame; false if it never does.
        static bool RunUntil(System.Func<bool> done, int maxhours = 48) {
            for (int i = 0; i < maxhours * 60 && !done(); i++) TestGame.Frames(1, 1f);
            return done();
        }

        static Entity First(string template) {
            var set = G.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
            return set == null ? null : set.FirstOrDefault(e => e.enabled);
        }

        static float Hour => G.ctx.clock.currentHourOfDayF;

        /// Places a built unit as the starting lot's generator does.
        internal static Entity Place(string template, int x, int floor) {
            var e = G.ctx.board.CreateEntity(template, new GridPos(x, floor), true);
            e.components.placement.StartBuilding();
            G.ctx.events.Send(global::Game.Systems.Events.GameEventType.EntityAfterCreatedByPlayer, e.id, new GridPos(x, floor));
            return e;
        }

        [Fact]
        public void AnOfficeChosenThroughItsAdsIsStaffedOnScheduleAndPaysRent() {
            TestSession.Start();
            try {
                Program.Run(RIBBON + "menu.utilities");
                Program.Run("click Canvas/Ribbon(Clone)/Tabs/phone");
                Program.Run(SUB + "menu.util.phonemeter");
                TestGame.Click(0.5f, -1);
                Program.Run(SUB + "menu.util.addphone");
                TestGame.Drag(0, 6, 5, 4, 3, 2, 1, 0, -1, -2, -3, -4);
                Program.Run("click Canvas/Ribbon(Clone)/Tabs/power");
                Program.Run(SUB + "menu.util.addpower");
                TestGame.Drag(0, 6, 5, 4, 3, 2, 1, 0, -1, -2, -3, -4);
                Program.Run(RIBBON + "menu.offices");
                Program.Run(SUB + "menu.space.office");
                TestGame.Click(-2.5f, 0);
                // Its calls for a courier are answered from the courier's office.
                Program.Run(SUB + "menu.services.office");
                Program.Run("click \"Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[1]\"");
                TestGame.Click(3.5f, 0);
                Assert.True(RunUntil(() => First("space-office").data.placement.isbuilt));

                TestGame.Click(-3, 0);
                Program.Run("click \"Canvas/Ad Dialog(Clone)/Scroll View/Contents/Ad Entry(Clone)\"");
                Program.Run("click \"Canvas/Move In Dialog(Clone)/Scroll View/Contents/Move In Entry(Clone)[1]\"");
                var office = First("office-small");
                Assert.Equal(0, TestGame.Count("space-office"));
                Assert.True(RunUntil(() => office.data.placement.isbuilt && TestGame.Count("closet-phonemeter-l1") == 1 && First("closet-phonemeter-l1").data.placement.isbuilt));

                // The next working day, in the afternoon, both clerks are at their desks.
                Assert.True(RunUntil(() => G.ctx.clock.elapsedCalDays > 1 && Hour > 15));
                var clerks = G.ctx.entityman.GetCachedEntitiesByTemplateUnsafe("peep-office").ToList();
                Assert.Equal(2, clerks.Count);
                Assert.All(clerks, c => Assert.Equal(office.id, G.ctx.board.grid.FindGridCellOrNull(c).unitId));
                Assert.True(office.data.unit.satvalue.current > 0);
                Assert.Equal((int)office.data.unit.rent, (int)G.ctx.sim.player.history.today.SumByReason(Reason.RentIncome));

                // In the evening they have gone home, out of the building.
                Assert.True(RunUntil(() => Hour > 19));
                Assert.All(clerks, c => Assert.False(c.components.sprite.vis.IsVisible));
            } finally {
                TestSession.End();
            }
        }

        [Fact]
        public void ResidentsComeFromTheWaitlistAndVisitorsPayTheRestaurant() {
            TestSession.Start();
            try {
                foreach (var meter in new[] { "closet-watermeter-l1", "closet-gasmeter-l1", "closet-cablemeter-l1" }) {
                    Place(meter, meter == "closet-watermeter-l1" ? 0 : meter == "closet-gasmeter-l1" ? 2 : 4, -1);
                }
                var home = Place("apartment-studio", -4, 0);
                var restaurant = Place("restaurant-fastfood", 0, 0);
                Place("closet-plumbing", 6, 0);
                TestGame.Frames(2, 1f);
                foreach (var type in new[] { RangeType.UtilPower, RangeType.UtilWater, RangeType.UtilGas, RangeType.UtilCable }) {
                    for (int x = 5; x >= -4; x--) G.ctx.sim.infra.DoPlacePipe(type, new GridPos(x, 0));
                }

                Assert.True(RunUntil(() => home.components.residence.HasResidents));
                Assert.True(RunUntil(() => TestGame.Count("peep-resident") == home.data.residence.residents.peeps.Count));
                // At night the residents are asleep at home.
                Assert.True(RunUntil(() => Hour > 2 && Hour < 5));
                Assert.All(G.ctx.entityman.GetCachedEntitiesByTemplateUnsafe("peep-resident"),
                    r => Assert.Equal(home.id, G.ctx.board.grid.FindGridCellOrNull(r).unitId));

                // Lunch brings visitors from the bus stop, who pay and leave.
                Assert.True(RunUntil(() => restaurant.data.service.today.customers > 0 || restaurant.data.service.yesterday.customers > 0));
                Assert.True(restaurant.data.service.today.revs + restaurant.data.service.yesterday.revs > 0);

                // Showing a resident's last thought leaves its log in the order the thoughts came,
                // so a full log still drops the oldest.
                var resident = First("peep-resident");
                resident.data.peep.AddThought(PeepThought.GoingToWork, 0.5f);
                resident.data.peep.AddThought(PeepThought.GoingHome, -0.5f);
                var log = resident.data.peep.log.Select(e => e.thought).ToList();
                PeepData.GetLastThought(resident);
                Assert.Equal(log, resident.data.peep.log.Select(e => e.thought));
            } finally {
                TestSession.End();
            }
        }

        [Fact]
        public void AVisitorWhoFoundNoRoomCountsAsAttemptedNotSpawned() {
            var history = new SpawningHistory();
            history.Add(7, true);
            history.Add(7, false);
            Assert.Equal(2, history.today.Sum(e => e.s));
            Assert.Equal(1, history.today.Sum(e => e.succ));
        }

        [Fact]
        public void SupportStaffBuildRepairAndTakeTheTrashOut() {
            TestSession.Start();
            try {
                Place("support-maintenance", -1, -1);
                Place("support-janitor", 3, -1);
                var bin = Place("support-trashbin", -5, 0);
                var dumpster = Place("support-dumpster", 4, 0);
                // A space placed by the player on floor 1, which only an elevator reaches, waits for
                // the construction crew; the elevator is broken until maintenance repairs it, which
                // stops no builder.
                for (int x = -4; x <= 1; x++) G.ctx.board.grid.AddFloor(new GridPos(x, 1), true);
                var elevator = Place("path-elevator", 1, 0);
                Place("path-elevator", 1, 1);
                var space = G.ctx.board.CreateEntity("space-office", new GridPos(-4, 1), false);
                space.components.placement.Insert(new GridPos(-4, 1));
                space.enabled = true;
                space.components.placement.StartBuilding(false);
                Assert.False(space.data.placement.isbuilt);

                elevator.components.path.DebugBreak();
                Assert.True(bin.components.collector.TryConsumeTrash(global::Game.Session.Entities.Config.TrashType.Trash, 6));

                Assert.True(RunUntil(() => space.data.placement.isbuilt, 12));
                Assert.True(RunUntil(() => !elevator.components.path.IsBroken, 12));
                // The janitor empties a half full bin into the dumpster, and a half full dumpster
                // is emptied at its hour of the day.
                Assert.True(RunUntil(() => bin.data.collector.stored == 0, 12));
                Assert.Equal(6, dumpster.data.collector.stored);
                Assert.True(dumpster.components.collector.TryConsumeTrash(global::Game.Session.Entities.Config.TrashType.Trash, 20));
                Assert.True(RunUntil(() => dumpster.data.collector.stored == 0, 36));
            } finally {
                TestSession.End();
            }
        }
    }
}
