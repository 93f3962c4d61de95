/*
 * Builds the table models for a set of in-game reports. Each Get method creates a ReportDataModel
 * with its header cells and then appends rows of ReportCell values. The rows are read from live
 * game state through Game.ctx: the player's ledger for today and yesterday, the cached unit
 * entities, infrastructure stats, support-task history, spawn history, peep thoughts and prestige
 * data. The ledger-based reports sort each entry by the config of the entity it names (office,
 * residence, service subtype, deco or other). They total each category in a small helper type, and
 * an overload of Make turns each total into one row. The methods do not depend on each other's
 * call order; the only state kept between calls is the static scratch dictionary used by
 * GetInfrastructure, which that method empties before it returns.
 */
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.UI.Session.Ada {
    /// <summary>
    /// Creates the data for all ADA reports.
    /// </summary>
    static class AdaReportGenerator {

        /// <summary>
        /// Utility kinds shown in the utilities report, one row each in this order; the same kinds
        /// also filter which closets count as meters for a row.
        /// </summary>
        private static readonly RangeType[] REPORT_UTILS = new RangeType[] {RangeType.UtilPower, RangeType.UtilPhone, RangeType.UtilCable, RangeType.UtilWater, RangeType.UtilGas};
        /// <summary>
        /// Closet kinds that get a summary row after the utility rows. GetUtilities labels
        /// UtilPower as wiring and any other entry as plumbing, so only these two values fit that
        /// labelling.
        /// </summary>
        private static readonly RangeType[] REPORT_CLOSETS = new RangeType[] {RangeType.UtilPower, RangeType.UtilWater};
        /// <summary>
        /// Support task types whose integer value lies in the inclusive range
        /// MIN_SERVICE_RES..MAX_SERVICE_RES, computed once when the class is initialised, in the
        /// order Enum.GetValues returns them. For example, a range of 10..12 would pick the values
        /// 10, 11 and 12.
        /// </summary>
        private static readonly SupportTaskType[] SERVICES_RES = System.Enum.GetValues(typeof(SupportTaskType)).Cast<SupportTaskType>().Where(type => ((int)type) >= SupportTask.MIN_SERVICE_RES && ((int)type) <= SupportTask.MAX_SERVICE_RES).ToArray();
        /// <summary>
        /// Same selection for the business range; GetServices lists these rows before the
        /// residential ones.
        /// </summary>
        private static readonly SupportTaskType[] SERVICES_BIZ = System.Enum.GetValues(typeof(SupportTaskType)).Cast<SupportTaskType>().Where(type => ((int)type) >= SupportTask.MIN_SERVICE_BIZ && ((int)type) <= SupportTask.MAX_SERVICE_BIZ).ToArray();

        /// <summary>
        /// Per-category accumulator for the tenant overview. Count is filled by the entity scan and
        /// rents by the ledger scan, so the two fields come from separate loops.
        /// </summary>
        private class TenantRowDetail {
            public int count;
            public Money rents;
        }

        /// <summary>
        /// Builds one row per cached unit entity that has a workplace or residence component, in
        /// the cache's enumeration order, since the model starts unsorted.
        /// </summary>
        internal static ReportDataModel GetTenantListing() {
            var data = new ReportDataModel(Loc.Get("adarep.budget"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.budget.name"), Loc.Get("adarep.budget.name.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1,  8, Loc.Get("adarep.budget.rent"), Loc.Get("adarep.budget.rent.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2,  5, Loc.Get("adarep.budget.pop"), Loc.Get("adarep.budget.pop.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3,  5, Loc.Get("adarep.budget.floor"), Loc.Get("adarep.budget.floor.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(4,  5, Loc.Get("adarep.budget.age"), Loc.Get("adarep.budget.age.mo"), ReportCell.Alignment.Right),
            });
            
            var entities = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            foreach (var entity in entities) {
                var unit = entity.components.unit;
                var workplaceComponent = entity.components.workplace;
                var residenceComponent = entity.components.residence;
                if (workplaceComponent == null && residenceComponent == null) {
                    continue;
                }
                // Workplaces take priority over residences: a unit with both reports its
                // configured worker count, not its resident count.
                var peeps = (workplaceComponent != null) ? (int)workplaceComponent.config.GetWorkerCount() : (residenceComponent != null) ? residenceComponent.ResidentCount : 0;
                // Floor is the y of the placement grid position. Age is truncated to whole days by
                // the int cast, e.g. 3.9 days shows as 3.
                data.AddCells(
                    new ReportCell(30, unit.GetInstanceOrCategoryName(), ReportCell.Alignment.Left),
                    new ReportCell(8, unit.GetRentContractualActuallyPaid()),
                    new ReportCell(5, peeps),
                    new ReportCell(5, entity.data.placement.gridpos.y),
                    new ReportCell(5, (int)entity.data.unit.GetUnitAgeInDays())
                );
            }
            return data;
        }

        /// <summary>
        /// Summarises tenants in five fixed rows (offices, restaurants, retail, apartments,
        /// services), each with a unit count and today's ledger total for that category.
        /// </summary>
        internal static ReportDataModel GetTenantOverview() {
            var data = new ReportDataModel(Loc.Get("adarep.tenants"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.tenants.type"), Loc.Get("adarep.tenants.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 12, Loc.Get("adarep.tenants.count"), Loc.Get("adarep.tenants.count.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 12, Loc.Get("adarep.tenants.rent"), Loc.Get("adarep.tenants.rent.mo"), ReportCell.Alignment.Right),
            });

            var entityManager = Game.ctx.entityman;
            var offices = new TenantRowDetail();
            var restaurants = new TenantRowDetail();
            var stores = new TenantRowDetail();
            var services = new TenantRowDetail();
            var residences = new TenantRowDetail();

            // Sums every nonzero amount in today's ledger that names an entity, so the rent column
            // is a net total: a negative entry for an office lowers the office figure. Entries
            // with id 0 are not tied to an entity and are ignored here.
            foreach (var ledgerEntry in Game.ctx.sim.player.history.today.entries) {
                var rent = ledgerEntry.amt;
                if (rent == 0L) { continue; }
                if (ledgerEntry.id == 0) { continue; }
                var entity = entityManager.Find(ledgerEntry.id);
                var config = (entity != null) ? entity.config : null;
                // Entries whose entity is gone or has no config are dropped rather than counted
                // anywhere.
                if (config == null) { continue; }
                // The else-if order decides the category, so a config with both an office and a
                // residence part counts as an office. Service configs of a type other than the
                // three listed are left out of every row.
                if (config.office != null) {
                    offices.rents += rent;
                } else if (config.residence != null) {
                    residences.rents += rent;
                } else if (config.service != null) {
                    switch (config.service.servicetype) {
                        case ScoringType.Restaurant:
                            restaurants.rents += rent;
                            break;
                        case ScoringType.Retail:
                            stores.rents += rent;
                            break;
                        case ScoringType.Service:
                            services.rents += rent;
                            break;
                    }
                }
            }

            // This loop uses the same else-if order as the ledger loop above, so a unit's count
            // lands in the same row as its rent.
            foreach (var entity in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {
                //we need to count these regardless, so it can't be combined with the above loop
                var config = entity.config;
                if (config.office != null) {
                    offices.count++;
                } else if (config.residence != null) {
                    residences.count++;
                } else if (config.service != null) {
                    switch (config.service.servicetype) {
                        case ScoringType.Restaurant:
                            restaurants.count++;
                            break;
                        case ScoringType.Retail:
                            stores.count++;
                            break;
                        case ScoringType.Service:
                            services.count++;
                            break;
                    }
                }
            }

            // Row order is fixed here and differs from the order of the locals: apartments come
            // after retail, and services come last.
            data.AddCells(Make("adarep.tenants.rowoffices", offices));
            data.AddCells(Make("adarep.tenants.rowrestaurants", restaurants));
            data.AddCells(Make("adarep.tenants.rowretail", stores));
            data.AddCells(Make("adarep.tenants.rowapartments", residences));
            data.AddCells(Make("adarep.tenants.rowservices", services));

            return data;
        }

        /// <summary>
        /// Turns a tenant accumulator into a label, count and rent row; the widths 30 and 12 match
        /// the header cells of GetTenantOverview.
        /// </summary>
        private static ReportCell[] Make(string lockey, TenantRowDetail detail) {
            return new ReportCell[] {
                new ReportCell(30, Loc.Get(lockey), ReportCell.Alignment.Left),
                new ReportCell(12, detail.count),
                new ReportCell(12, detail.rents),
            };
        }

        /// <summary>
        /// Four rows comparing yesterday with today, each taken from a Sum method on the player's
        /// history day; how revenue and expenses are split between recurring and other is decided
        /// by those methods.
        /// </summary>
        internal static ReportDataModel GetBudgetOverview() {
            var data = new ReportDataModel(Loc.Get("adarep.cashover"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.cashover.trans"), Loc.Get("adarep.cashover.trans.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 15, Loc.Get("adarep.cashover.y"), Loc.Get("adarep.cashover.y.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 15, Loc.Get("adarep.cashover.t"), Loc.Get("adarep.cashover.t.mo"), ReportCell.Alignment.Right),
            });

            var today = Game.ctx.sim.player.history.today;
            var yesterday = Game.ctx.sim.player.history.yesterday;
            data.AddCells(new ReportCell(30, Loc.Get("adarep.cashover.rrev"), ReportCell.Alignment.Left), new ReportCell(15, yesterday.SumRecurRevs()), new ReportCell(15, today.SumRecurRevs()));
            data.AddCells(new ReportCell(30, Loc.Get("adarep.cashover.ropx"), ReportCell.Alignment.Left), new ReportCell(15, yesterday.SumRecurExps()), new ReportCell(15, today.SumRecurExps()));
            data.AddCells(new ReportCell(30, Loc.Get("adarep.cashover.orev"), ReportCell.Alignment.Left), new ReportCell(15, yesterday.SumOtherRevs()), new ReportCell(15, today.SumOtherRevs()));
            data.AddCells(new ReportCell(30, Loc.Get("adarep.cashover.oexp"), ReportCell.Alignment.Left), new ReportCell(15, yesterday.SumOtherExps()), new ReportCell(15, today.SumOtherExps()));

            return data;
        }

        /// <summary>
        /// Accumulator for the cashflow report, with three columns: recurring income, recurring
        /// spending and one-off amounts.
        /// </summary>
        private class BudgetDetail {
            public Money rents;
            public Money costs;
            public Money other;

            /// <summary>
            /// One-off amounts keep their sign, so the other column is a net total of income and
            /// spending.
            /// </summary>
            public void AddOneTime(Money amt) {
                other += amt;
            }

            /// <summary>
            /// Splits by sign: +500 goes to rents and -200 goes to costs, which leaves costs
            /// negative. Zero would land in rents, though callers skip zero amounts first.
            /// </summary>
            public void AddRecurring(Money amt) {
                if (amt >= 0L) {
                    rents += amt;
                } else {
                    costs += amt;
                }
            }
        }

        /// <summary>
        /// Sorts every nonzero entry in today's ledger into one of twelve categories and emits one
        /// row per category, including rows whose totals are all zero.
        /// </summary>
        internal static ReportDataModel GetBudgetDetails() {
            var data = new ReportDataModel(Loc.Get("adarep.cashflow"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.cashflow.source"), Loc.Get("adarep.cashflow.source.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 12, Loc.Get("adarep.cashflow.revs"), Loc.Get("adarep.cashflow.revs.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 12, Loc.Get("adarep.cashflow.exps"), Loc.Get("adarep.cashflow.exps.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3, 12, Loc.Get("adarep.cashflow.other"), Loc.Get("adarep.cashflow.other.mo"), ReportCell.Alignment.Right),
            });

            var entityManager = Game.ctx.entityman;
            var offices = new BudgetDetail();
            var restaurants = new BudgetDetail();
            var stores = new BudgetDetail();
            var services = new BudgetDetail();
            var residences = new BudgetDetail();
            var art = new BudgetDetail();
            var infra = new BudgetDetail();
            var utilities = new BudgetDetail();
            var loans = new BudgetDetail();
            var construction = new BudgetDetail();
            var renovations = new BudgetDetail();
            var uncaught = new BudgetDetail();

            foreach (var ledgerEntry in Game.ctx.sim.player.history.today.entries) {
                var amt = ledgerEntry.amt;
                if (amt == 0L) {
                    continue;
                }
                // Entries that name an entity are sorted by that entity's config; entries with id
                // 0 are sorted by their reason code in the else branch.
                if (ledgerEntry.id != 0) {
                    var entity = entityManager.Find(ledgerEntry.id);
                    var config = (entity != null) ? entity.config : null;
                    // A vanished entity or a missing config is still counted, as a one-off amount
                    // in the other row. Every path below adds the amount somewhere, so the rows
                    // together account for every nonzero entry.
                    if (config == null) {
                        uncaught.AddOneTime(amt);
                        continue;
                    }
                    // Same office, residence, service order as the tenant overview. Unlike there,
                    // unknown service types are kept, as recurring amounts in the other row.
                    if (config.office != null) {
                        offices.AddRecurring(amt);
                    } else if (config.residence != null) {
                        residences.AddRecurring(amt);
                    } else if (config.service != null) {
                        switch (config.service.servicetype) {
                            case ScoringType.Restaurant:
                                restaurants.AddRecurring(amt);
                                break;
                            case ScoringType.Retail:
                                stores.AddRecurring(amt);
                                break;
                            case ScoringType.Service:
                                services.AddRecurring(amt);
                                break;
                            default:
                                uncaught.AddRecurring(amt);
                                break;
                        }
                    } else if (config.selection.mode == SelectionMode.Deco) {
                        art.AddRecurring(amt);
                    } else {
                        infra.AddRecurring(amt);
                    }
                } else {
                    // Build costs and renovations are one-off amounts. Loan payments, utilities
                    // and other operating costs are split by sign. Any other reason goes to the
                    // one-off column of the other row.
                    switch (ledgerEntry.r) {
                        case Reason.BuildCost:
                            construction.AddOneTime(amt);
                            break;
                        case Reason.LoanPayments:
                            loans.AddRecurring(amt);
                            break;
                        case Reason.Utilities:
                            utilities.AddRecurring(amt);
                            break;
                        case Reason.OtherOpx:
                            uncaught.AddRecurring(amt);
                            break;
                        case Reason.Renovations:
                            renovations.AddOneTime(amt);
                            break;
                        default:
                            uncaught.AddOneTime(amt);
                            break;
                    }
                }
            }

            // Twelve rows in a fixed order, ending with the catch-all row.
            data.AddCells(Make("adarep.cashflow.rowoffices", offices));
            data.AddCells(Make("adarep.cashflow.rowrestaurants", restaurants));
            data.AddCells(Make("adarep.cashflow.rowretail", stores));
            data.AddCells(Make("adarep.cashflow.rowapartments", residences));
            data.AddCells(Make("adarep.cashflow.rowservices", services));
            data.AddCells(Make("adarep.cashflow.rowart", art));
            data.AddCells(Make("adarep.cashflow.rowinfra", infra));
            data.AddCells(Make("adarep.cashflow.rowutils", utilities));
            data.AddCells(Make("adarep.cashflow.rowloans", loans));
            data.AddCells(Make("adarep.cashflow.rowbuild", construction));
            data.AddCells(Make("adarep.cashflow.rowrenov", renovations));
            data.AddCells(Make("adarep.cashflow.rowother", uncaught));
            return data;
        }

        /// <summary>
        /// Overload for cashflow rows; the width 12 matches the three numeric headers of
        /// GetBudgetDetails.
        /// </summary>
        private static ReportCell[] Make(string lockey, BudgetDetail detail) {
            return new ReportCell[] {
                new ReportCell(30, Loc.Get(lockey), ReportCell.Alignment.Left),
                new ReportCell(12, detail.rents),
                new ReportCell(12, detail.costs),
                new ReportCell(12, detail.other),
            };
        }

        /// <summary>
        /// One row per utility kind from REPORT_UTILS, followed by one summary row per closet kind
        /// from REPORT_CLOSETS.
        /// </summary>
        internal static ReportDataModel GetUtilities() {
            var data = new ReportDataModel(Loc.Get("adarep.utils"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 15, Loc.Get("adarep.utils.type"), Loc.Get("adarep.utils.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 10, Loc.Get("adarep.utils.cap"), Loc.Get("adarep.utils.cap.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 10, Loc.Get("adarep.utils.usage"), Loc.Get("adarep.utils.usage.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3, 13, Loc.Get("adarep.utils.cost"), Loc.Get("adarep.utils.cost.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(4, 10, Loc.Get("adarep.utils.customers"), Loc.Get("adarep.utils.customers.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(5, 10, Loc.Get("adarep.utils.status"), Loc.Get("adarep.utils.status.mo"), ReportCell.Alignment.Right),
            });

            var infraManager = Game.ctx.sim.infra;
            var entities = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            foreach (var type in REPORT_UTILS) {
                var available = infraManager.stats.GetAvailable(type);
                var needed = infraManager.stats.GetNeeded(type);
                // A shortfall needs demand strictly above supply; equal values, such as 40 needed
                // of 40 available, still report ok.
                var shortfall = needed > available;
                // Counts every cached unit that needs a positive amount of this utility.
                var buildings = entities.Select(ent => ent.components.unit.GetUtilityNeeded(type)).Where(utilityNeeded => utilityNeeded > 0.0f).Count();
                // Meters are closets that report IsMeter and provide this utility; their operating
                // costs make up the cost column. The query is deferred and runs when the sum is
                // taken.
                var metersEnts = entities.Where(ent => ent.config.closet != null && ent.config.closet.IsMeter() && ent.config.closet.ProvidesUtilityOfType(type));
                var metersCost = new Money(metersEnts.Select(ent => (int)ent.components.closet.GetUtilitiesOpx()).Sum());
                data.AddCells(new ReportCell(15, Loc.UtilityName(type), ReportCell.Alignment.Left), new ReportCell(10, available), new ReportCell(10, needed), new ReportCell(13, metersCost), new ReportCell(10, buildings), new ReportCell(10, Loc.Get(shortfall ? "adarep.utils.status.needed" : "adarep.utils.status.ok"), ReportCell.Alignment.Right));
            }
            foreach (var type in REPORT_CLOSETS) {
                // Non-meter closets for this kind. The Where clause is deferred, so Count and the
                // cost sum each run it over the entities again.
                var closetEnts = entities.Where(ent => ent.config.closet != null && !ent.config.closet.IsMeter() && ent.config.closet.ProvidesUtilityOfType(type));
                var closetsTotal = closetEnts.Count();
                var closetsCost = new Money(closetEnts.Select(ent => (int)ent.components.closet.GetUtilitiesOpx()).Sum());
                // Closet rows repeat the closet count in both the capacity and usage columns, show
                // 0 customers and leave the status empty.
                data.AddCells(new ReportCell(15, Loc.Get((type == RangeType.UtilPower) ? "adarep.utils.closet.wiring" : "adarep.utils.closet.plumbing"), ReportCell.Alignment.Left), new ReportCell(10, closetsTotal), new ReportCell(10, closetsTotal), new ReportCell(13, closetsCost), new ReportCell(10, 0), new ReportCell(10, string.Empty, ReportCell.Alignment.Left));
            }

            return data;
        }

        /// <summary>
        /// Lists every business service type and then every residential one, one row each, built by
        /// the SupportTaskType overload of Make.
        /// </summary>
        internal static ReportDataModel GetServices() {
            var data = new ReportDataModel(Loc.Get("adarep.services"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 25, Loc.Get("adarep.services.name"), Loc.Get("adarep.services.name.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1,  8, Loc.Get("adarep.services.count"), Loc.Get("adarep.services.count.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2,  8, Loc.Get("adarep.services.calls"), Loc.Get("adarep.services.calls.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3,  8, Loc.Get("adarep.services.filled"), Loc.Get("adarep.services.filled.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(4,  8, Loc.Get("adarep.services.missed"), Loc.Get("adarep.services.missed.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(5,  8, Loc.Get("adarep.services.status"), Loc.Get("adarep.services.status.mo"), ReportCell.Alignment.Right),
            });

            foreach (var type in SERVICES_BIZ) {
                data.AddCells(Make(type));
            }
            foreach (var type in SERVICES_RES) {
                data.AddCells(Make(type));
            }

            return data;
        }

        /// <summary>
        /// Counts cover both today's and yesterday's support history, so 3 calls added yesterday
        /// and 2 today show as 5 calls.
        /// </summary>
        private static ReportCell[] Make(SupportTaskType type) {
            var manager = Game.ctx.sim.support;
            var template = manager.FindSupportTaskProvider(type);
            var today = manager.data.today;
            var yesterday = manager.data.yesterday;
            var calls = today.GetCount(SupportTaskHistory.TaskStatus.Added, type) + yesterday.GetCount(SupportTaskHistory.TaskStatus.Added, type);
            var filled = today.GetCount(SupportTaskHistory.TaskStatus.Completed, type) + yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, type);
            var missed = today.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type) + yesterday.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type);
            var available = Game.ctx.sim.support.IsServiceUnitAvailable(type);
            // Status stays empty when no call was missed. With misses, it asks for more providers
            // if a service unit is available, and otherwise reports the service as needed.
            var statusText = ((missed != 0) ? ((available) ? Loc.Get("adarep.services.status.addmore") : Loc.Get("adarep.services.status.needed")) : string.Empty);
            // A type with no provider template gets a warning log and a null row instead of cells.
            if (template == null) {
                Logger.Warning("Missing service for task type " + type);
                return null;
            }
            var providers = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template.template);
            // The label key falls back from the service category to the unit's category and then
            // to its own name, taking the first that is not null.
            var providerLockey = template.service.servicecat ?? template.unit.loccat ?? template.unit.locname;
            return new ReportCell[] {
                new ReportCell(25, Loc.Get(providerLockey), ReportCell.Alignment.Left),
                new ReportCell(8, (providers != null) ? providers.Count : 0),
                new ReportCell(8, calls),
                new ReportCell(8, filled),
                new ReportCell(8, missed),
                new ReportCell(8, statusText, ReportCell.Alignment.Right),
            };
        }

        /// <summary>
        /// Per-config tally used by GetInfrastructure: how many of today's ledger entries hit that
        /// config, and their summed amount.
        /// </summary>
        private struct InfraSpend {
            public int count;
            public Money spend;

            /// <summary>
            /// Returns a new value rather than changing this one, e.g. {count 2, spend 300}
            /// incremented by 50 gives {count 3, spend 350}.
            /// </summary>
            public InfraSpend Increment(Money amt) {
                return new InfraSpend { count = this.count + 1, spend = this.spend + amt };
            }
        }

        /// <summary>
        /// Scratch map reused between GetInfrastructure calls; that method clears it after building
        /// its rows, so the next call starts empty.
        /// </summary>
        private static Dictionary<EntityTemplate, InfraSpend> tmp_infra = new Dictionary<EntityTemplate, InfraSpend>();

        /// <summary>
        /// Groups today's entity-linked ledger entries that are not offices, residences, services
        /// or deco by their config. It emits one row per config with the entry count, the total and
        /// the average per entry.
        /// </summary>
        internal static ReportDataModel GetInfrastructure() {
            var data = new ReportDataModel(Loc.Get("adarep.infra"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.infra.type"), Loc.Get("adarep.infra.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 12, Loc.Get("adarep.infra.count"), Loc.Get("adarep.infra.count.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 12, Loc.Get("adarep.infra.total"), Loc.Get("adarep.infra.total.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3, 12, Loc.Get("adarep.infra.each"), Loc.Get("adarep.infra.each.mo"), ReportCell.Alignment.Right),
            });

            var entityManager = Game.ctx.entityman;
            var spend = tmp_infra;

            var zero = new InfraSpend() { count = 0, spend = 0 };
            foreach (var ledgerEntry in Game.ctx.sim.player.history.today.entries) {
                var amt = ledgerEntry.amt;
                if (amt == 0L) {
                    continue;
                }
                if (ledgerEntry.id == 0) {
                    continue;
                }
                var entity = entityManager.Find(ledgerEntry.id);
                var config = (entity != null) ? entity.config : null;
                // These exclusions match the infrastructure branch of GetBudgetDetails, so the
                // totals here break that report's infra row down by config.
                if (config == null || config.office != null || config.residence != null || config.service != null || config.selection.mode == SelectionMode.Deco) {
                    continue;
                }
                // InfraSpend is a struct, so the dictionary holds copies, and the incremented
                // value must be written back or the change would be lost. Entities whose config is
                // the same object share a row.
                var prev = spend.FindOrDefault(entity.config, zero);
                spend[entity.config] = prev.Increment(amt);
            }

            // Rows follow the dictionary's enumeration order, since the model starts unsorted.
            foreach (var pair in spend) {
                // The average divides the total by the count, with the count floored at 1; for
                // example, 350 over 3 entries gives about 116.67 before it is passed to Money.
                data.AddCells(new ReportCell(30, pair.Key.unit.GetLocalizedCategoryOrName(), ReportCell.Alignment.Left), new ReportCell(12, pair.Value.count), new ReportCell(12, pair.Value.spend), new ReportCell(12, new Money((int)pair.Value.spend / System.Math.Max(1.0f, pair.Value.count))));
            }
            // Clearing here keeps the shared scratch map empty between calls.
            spend.Clear();

            return data;
        }

        /// <summary>
        /// Counts peeps by where they live or work, with a mood split and an adult/child split for
        /// each group.
        /// </summary>
        internal static ReportDataModel GetPopulation() {
            var data = new ReportDataModel(Loc.Get("adarep.peeps"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 15, Loc.Get("adarep.peeps.type"), Loc.Get("adarep.peeps.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1,  7, Loc.Get("adarep.peeps.count"), Loc.Get("adarep.peeps.count.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 13, Loc.Get("adarep.peeps.happy"), Loc.Get("adarep.peeps.happy.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3,  5, Loc.Get("adarep.peeps.ok"), Loc.Get("adarep.peeps.ok.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(4,  5, Loc.Get("adarep.peeps.sad"), Loc.Get("adarep.peeps.sad.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(5, 10, Loc.Get("adarep.peeps.adults"), Loc.Get("adarep.peeps.adults.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(6, 10, Loc.Get("adarep.peeps.kids"), Loc.Get("adarep.peeps.kids.mo"), ReportCell.Alignment.Right),
            });

            var entities = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            // The workplace scan tests config.workplace, while the residence scan below tests
            // data.residence.
            var workplaces = entities.Where(ent => ent.config.workplace != null).ToList();
            // Worker ids from every workplace; a peep listed at two workplaces appears twice.
            var employees = workplaces.SelectMany(ent => ent.data.workplace.workers).Select(data => data.id).ToList();

            var offices = workplaces.Where(ent => ent.config.office != null).ToList();
            var officeWorkers = offices.SelectMany(ent => ent.data.workplace.workers).Select(data => data.id).ToList();

            var restaurants = workplaces.Where(ent => ent.config.service != null && ent.config.service.servicetype == ScoringType.Restaurant).ToList();
            var restaurantWorkers = restaurants.SelectMany(ent => ent.data.workplace.workers).Select(data => data.id).ToList();

            var stores = workplaces.Where(ent => ent.config.service != null && ent.config.service.servicetype == ScoringType.Retail).ToList();
            var storeWorkers = stores.SelectMany(ent => ent.data.workplace.workers).Select(data => data.id).ToList();

            var services = workplaces.Where(ent => ent.config.service != null && ent.config.service.servicetype == ScoringType.Service).ToList();
            var serviceWorkers = services.SelectMany(ent => ent.data.workplace.workers).Select(data => data.id).ToList();

            // Residences with a null residents list are skipped before their peeps are flattened
            // into ids.
            var residences = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where(ent => ent.data.residence != null && ent.data.residence.residents != null);
            var peeps = residences.SelectMany(ent => ent.data.residence.residents.peeps).Select(data => data.id).ToList();

            // The other row holds employees of workplaces outside the four categories who are also
            // not residents. The set removes duplicate ids; for example, workers {1,2,3,4} minus
            // office workers {1} minus residents {3} leaves {2,4}.
            var others = new HashSet<int>(employees);
            others.ExceptWith(officeWorkers);
            others.ExceptWith(restaurantWorkers);
            others.ExceptWith(storeWorkers);
            others.ExceptWith(serviceWorkers);
            others.ExceptWith(peeps);
            var orphans = others.ToList();

            // A peep who both lives and works here is counted in the apartments row and again in
            // the row of its workplace.
            data.AddCells(Make(peeps, "adarep.peeps.rowapartments"));
            data.AddCells(Make(officeWorkers, "adarep.peeps.rowoffices"));
            data.AddCells(Make(restaurantWorkers, "adarep.peeps.rowrestaurants"));
            data.AddCells(Make(storeWorkers, "adarep.peeps.rowretail"));
            data.AddCells(Make(serviceWorkers, "adarep.peeps.rowservices"));
            data.AddCells(Make(orphans, "adarep.peeps.rowother"));

            return data;
        }

        /// <summary>
        /// The count column uses every id, but the mood and age columns include only ids that still
        /// resolve to an entity, so those columns can sum to less than the count.
        /// </summary>
        private static ReportCell[] Make(List<int> ids, string lockey) {
            var entityManager = Game.ctx.entityman;

            int happy = 0;
            int content = 0;
            int sad = 0;
            int adults = 0;
            int kids = 0;

            foreach (var entity in ids.Select(entityManager.Find).Where(e => e != null)) {
                var happiness = entity.data.peep.happiness.current;
                // A value of HappinessGood or above counts as happy, a value below HappinessBad
                // counts as sad, and anything in between counts as content.
                if (happiness >= PeepConstants.HappinessGood) {
                    happy++;
                } else if (happiness < PeepConstants.HappinessBad) {
                    sad++;
                } else {
                    content++;
                }
                // Age comes from the child flag on the peep's config, not from its data.
                if (entity.config.peep.child) {
                    kids++;
                } else {
                    adults++;
                }
            }

            return new ReportCell[] {
                new ReportCell(15, Loc.Get(lockey), ReportCell.Alignment.Left),
                new ReportCell(7, ids.Count),
                new ReportCell(13, happy),
                new ReportCell(5, content),
                new ReportCell(5, sad),
                new ReportCell(10, adults),
                new ReportCell(10, kids),
            };
        }

        /// <summary>
        /// Reports potential and actual visitors per destination kind from the collated spawn
        /// history, plus a remainder row for spawns not matched to any listed kind.
        /// </summary>
        internal static ReportDataModel GetVisitors() {
            var data = new ReportDataModel(Loc.Get("adarep.visitors"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 20, Loc.Get("adarep.visitors.type"), Loc.Get("adarep.visitors.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1, 10, Loc.Get("adarep.visitors.potential"), Loc.Get("adarep.visitors.potential.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 10, Loc.Get("adarep.visitors.actual"), Loc.Get("adarep.visitors.actual.mo"), ReportCell.Alignment.Right),
            });

            var all = Game.ctx.sim.spawners.CollateSpawnHistory();
            var offices = all.Where(entry => entry.Key.config.office != null);
            // The three service subtypes below are filtered from this sequence, so only entries
            // whose config has a service part reach their servicetype check.
            var destinations = all.Where(entry => entry.Key.config.service != null);
            var decos = all.Where(entry => entry.Key.config.selection.mode == SelectionMode.Deco);

            var restaurants = destinations.Where(entry => entry.Key.config.service.servicetype == ScoringType.Restaurant);
            var stores = destinations.Where(entry => entry.Key.config.service.servicetype == ScoringType.Retail);
            var services = destinations.Where(entry => entry.Key.config.service.servicetype == ScoringType.Service);
            
            var total = AddAll(all);
            var totalOffices = AddAll(offices);
            var totalRestaurants = AddAll(restaurants);
            var totalStores = AddAll(stores);
            var totalServices = AddAll(services);
            var totalDecos = AddAll(decos);
            
            // The remainder row is the grand total minus the five category totals; for example,
            // 100 spawned overall and 90 across the categories leaves 10 under other.
            var uncaught = new SpawningHistoryStats() {
                spawned = total.spawned - (totalOffices.spawned + totalRestaurants.spawned + totalStores.spawned + totalServices.spawned + totalDecos.spawned),
                failed = total.failed - (totalOffices.failed + totalRestaurants.failed + totalStores.failed + totalServices.failed + totalDecos.failed),
            };

            data.AddCells(Make(totalOffices, "adarep.visitors.rowoffices"));
            data.AddCells(Make(totalRestaurants, "adarep.visitors.rowrestaurants"));
            data.AddCells(Make(totalStores, "adarep.visitors.rowretail"));
            data.AddCells(Make(totalServices, "adarep.visitors.rowservices"));
            data.AddCells(Make(totalDecos, "adarep.visitors.rowart"));
            data.AddCells(Make(uncaught, "adarep.visitors.rowother"));

            return data;
        }

        /// <summary>
        /// Potential visitors are spawned plus failed, and actual visitors are spawned only: 8
        /// spawned and 2 failed show as 10 and 8.
        /// </summary>
        private static ReportCell[] Make(SpawningHistoryStats stats, string lockey) {
            return new ReportCell[] {
                new ReportCell(20, Loc.Get(lockey), ReportCell.Alignment.Left),
                new ReportCell(10, stats.spawned + stats.failed),
                new ReportCell(10, stats.spawned),
            };
        }

        /// <summary>
        /// Sums spawn stats pair by pair with SpawningHistoryStats.Add. Aggregate without a seed
        /// throws on an empty sequence, so an empty input returns a default stats value instead.
        /// </summary>
        private static SpawningHistoryStats AddAll(IEnumerable<KeyValuePair<Entity, SpawningHistoryStats>> data) {
            var enumerator = data.GetEnumerator();
            if (!enumerator.MoveNext()) {
                return new SpawningHistoryStats();
            }
            // The earlier MoveNext used its own enumerator, so Select starts again from the first
            // pair.
            return data.Select(pair => pair.Value).Aggregate(SpawningHistoryStats.Add);
        }

        /// <summary>
        /// Lists each collated peep thought with its count and a marker for negative thoughts,
        /// skipping thoughts of category 0.
        /// </summary>
        internal static ReportDataModel GetPeepFeedback() {
            // The generator is re-seeded from the scenario seed times 123 on every call, so
            // Loc.PeepThought gets the same sequence each time the report is built for a scenario.
            // The uint product wraps on overflow in the default unchecked context.
            var rng = new MideTra.Math.Xorshift();
            rng.Init(Game.ctx.scenario.rngseed * 123u);

            var data = new ReportDataModel(Loc.Get("adarep.feedback"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0,  6, Loc.Get("adarep.feedback.count"), Loc.Get("adarep.feedback.count.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(1,  6, Loc.Get("adarep.feedback.type"), Loc.Get("adarep.feedback.type.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(2, 55, Loc.Get("adarep.feedback.thought"), Loc.Get("adarep.feedback.thought.mo"), ReportCell.Alignment.Left),
            });

            var peepManager = Game.ctx.sim.peeps;
            foreach (var thought in peepManager.CollatePeepThoughts()) {
                var category = peepManager.GetThoughtCategory(thought.thought);
                // Category 0 thoughts are left out; the sign of any other category decides the
                // marker below.
                if (category == 0) {
                    continue;
                }
                var text = Loc.PeepThought(thought.thought, rng);
                // Both markers are four characters wide, so the column stays aligned; negative
                // categories get the sad face.
                var icon = (category >= 0) ? "    " : "  :(";
                data.AddCells(new ReportCell(6, thought.count), new ReportCell(6, icon, ReportCell.Alignment.Left), new ReportCell(55, text, ReportCell.Alignment.Left));
            }

            return data;
        }

        /// <summary>
        /// Lists every cached unit whose selection mode is Deco, with its floor, current prestige,
        /// operating cost and visitor count. Unlike the other reports, it starts sorted ascending.
        /// </summary>
        public static ReportDataModel GetArt() {
            var data = new ReportDataModel(Loc.Get("adarep.art"), ReportDataModel.Options.InitialSortAscending, new[] {
                new ReportHeaderCell(0, 30, Loc.Get("adarep.art.name"), Loc.Get("adarep.art.name.mo"), ReportCell.Alignment.Left),
                new ReportHeaderCell(1,  7, Loc.Get("adarep.art.floor"), Loc.Get("adarep.art.floor.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(2, 10, Loc.Get("adarep.art.prestige"), Loc.Get("adarep.art.prestige.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(3, 10, Loc.Get("adarep.art.cost"), Loc.Get("adarep.art.cost.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(4, 10, Loc.Get("adarep.art.visitors"), Loc.Get("adarep.art.visitors.mo"), ReportCell.Alignment.Right),
            });

            // Checks for a null selection first, unlike the Deco filters in the other reports.
            var ents = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where(e => e.config.selection != null && e.config.selection.mode == SelectionMode.Deco);
            var spawning = Game.ctx.sim.spawners.CollateSpawnByTarget();
            foreach (var deco in ents) {
                // Units without a prestige component show 0.0.
                var pres = (deco.components.prestige != null) ? deco.components.prestige.FindCurrentPrestige() : 0.0f;
                // Visitor counts are looked up by entity id in the spawn-by-target collation,
                // defaulting to 0 for a deco with no record.
                var visitors = spawning.FindOrDefault(deco.id, 0);
                data.AddCells(new ReportCell(30, deco.config.unit.GetLocalizedNameOrCategory(), ReportCell.Alignment.Left), new ReportCell(7, deco.data.placement.gridpos.y), new ReportCell(10, pres.ToString("0.0"), ReportCell.Alignment.Right), new ReportCell(10, deco.components.unit.GetOperatingExpenses()), new ReportCell(10, visitors));
            }

            return data;
        }

        /// <summary>
        /// Breaks current prestige into four fixed sources; each row has a one-decimal amount, an
        /// empty spacer cell and a label.
        /// </summary>
        public static ReportDataModel GetPrestige() {
            var data = new ReportDataModel(Loc.Get("adarep.prestige"), ReportDataModel.Options.InitialSortNone, new[] {
                new ReportHeaderCell(0, 10, Loc.Get("adarep.prestige.amount"), Loc.Get("adarep.prestige.amount.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(1, 1, " ", Loc.Get("adarep.prestige.source.mo"), ReportCell.Alignment.Right),
                new ReportHeaderCell(1, 55, Loc.Get("adarep.prestige.source"), Loc.Get("adarep.prestige.source.mo"), ReportCell.Alignment.Left),
            });

            var prest = Game.ctx.sim.prestige.data;
            var current = Game.ctx.sim.prestige.GetCurrentPrestigeBucket();
            // The population label receives a nextpop value from the i2 field of the current
            // prestige bucket; the other three labels take no parameters.
            var lines = new[] { Tuple<float, string>.Make(prest.frompopulation, Loc.Get("adarep.prestige.frompop", "nextpop", current.i2)), Tuple<float, string>.Make(prest.fromunits, Loc.Get("adarep.prestige.fromunits")), Tuple<float, string>.Make(prest.fromgrants, Loc.Get("adarep.prestige.fromgrants")), Tuple<float, string>.Make(prest.frompenalties, Loc.Get("adarep.prestige.frompenalties")) };
            foreach (var line in lines) {
                var str = line.i1.ToString("0.0");
                data.AddCells(new ReportCell(10, str, ReportCell.Alignment.Right), new ReportCell(1, string.Empty, ReportCell.Alignment.Left), new ReportCell(65, line.i2, ReportCell.Alignment.Left));
            }

            return data;
        }

    }

}
