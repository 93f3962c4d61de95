/*
 * Holds the saveable economy state: active loans with their remaining days and per-day payment,
 * the city economy controller, and per-category rent multipliers indexed by RentMultipliers.Type.
 */
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities.Data;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Session.Sim
{
    public class ActiveLoan
    {
        public string id;
        public int daysleft;
        public int paymentamt;

        public ActiveLoan()
        {
        }

        public ActiveLoan(LoanDefinition def)
        {
            this.id = def.id;
            this.daysleft = (int)def.days.Evaluate();
            this.paymentamt = (int)def.paymentamt.Evaluate();
        }

        public Money TotalAmountOwed()
        {
            // Example: 5 days left at a payment of -100 gives -500.
            return daysleft * paymentamt;
        }

        public bool CanBeFullyRepaid()
        {
            Money cost = TotalAmountOwed();
            // Only a negative total counts as repayable, and only when the player can spend that
            // whole amount at once.
            return cost < 0 && Game.ctx.sim.player.CanSpend(cost);
        }
    }

    public class CityEconomy
    {
        public int nextcheckts;
        public global::Game.Session.Entities.Data.PController econstate = new global::Game.Session.Entities.Data.PController(-1, 1, 1, 1);
    }

    public class RentMultipliers
    {
        public enum Type
        {
            None = 0,
            Offices = 1,
            Apartments = 2,
            Restaurants = 3,
            Retail = 4,
            TOTAL = 5,
        }

        // idx by Type.
        public List<float> multipliers = new List<float>();

        public RentMultipliers()
        {
            multipliers.Add(1, (int)Type.TOTAL);
        }

        public float Get(Type type)
        {
            int idx = (int)type;
            // Indexes past the end of the list are filled and read as 1, so a missing category
            // leaves rent unscaled.
            return multipliers.GetWithAutofill(idx, 1);
        }

        public void Set(Type type, float value)
        {
            int idx = (int)type;
            multipliers.SetWithAutofill(idx, value, 1);
        }

        /// <summary>
        /// Checks office, then residence, then service, so an entity with more than one of these
        /// configs gets the first match; services other than restaurant or retail map to None.
        /// </summary>
        public static Type FindTypeForEntity(Entity e)
        {
            if (e.config.office != null)
            {
                return Type.Offices;
            }
            else if (e.config.residence != null)
            {
                return Type.Apartments;
            }
            else if (e.config.service != null)
            {
                if (e.config.service.servicetype == ScoringType.Restaurant)
                {
                    return Type.Restaurants;
                }
                else if (e.config.service.servicetype == ScoringType.Retail)
                {
                    return Type.Retail;
                }
            }

            return Type.None;
        }
    }

    public class EconomyState
    {
        public List<ActiveLoan> loans = new List<ActiveLoan>();
        public CityEconomy econ = new CityEconomy();
        public RentMultipliers multipliers = new RentMultipliers();
    }
}
