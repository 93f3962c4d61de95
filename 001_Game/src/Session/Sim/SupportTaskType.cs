/*
 * Numbers support tasks and services in explicit blocks: tasks 1 to 7 with 4 unused, wall building
 * at 19, services 20 to 35 and 40 to 53. TOTAL_TYPES is 60, above every other value, so it is not
 * a count of members.
 */
namespace Game.Session.Sim
{
	public enum SupportTaskType
	{
		None,
		TaskRepair,
		TaskBuild,
		TaskRemove,
		TaskRenovate = 5,
		TaskTrashCollect,
		TaskTrashDestroy,
		TaskBuildWall = 19,
		ServiceCourier,
		ServiceJanitor,
		ServiceSupplies,
		ServiceWater,
		ServiceCopy,
		ServiceComputer,
		ServiceCatering,
		ServicePrinter,
		ServiceStorage,
		ServiceAuditors,
		ServiceTemps,
		ServiceFitness,
		ServiceSecurity,
		ServiceDesign,
		ServiceHelicopter,
		ServiceLimo,
		ServiceHandyman = 40,
		ServicePlumber,
		ServiceDogs,
		ServiceCleaning,
		ServiceLaundry,
		ServiceDrycleaning,
		ServiceFlowers,
		ServiceTailor,
		ServiceDaycare,
		ServiceDogdaycare,
		ServiceGym,
		ServiceYoga,
		ServiceDecorator,
		ServiceFinance,
		TOTAL_TYPES = 60
	}
}
