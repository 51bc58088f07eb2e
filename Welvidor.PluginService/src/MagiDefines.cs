/*
 * Holds system-related constants and an enum of system types whose members carry explicit numbers,
 * so list order differs from value order.
 */
namespace Welvidor.PluginService
{
	public static class MagiDefines
	{
		public const int EWA_SYSTEMID_OTHERS = 11;
		public const int EWA_SYSTEM_CODELEN = 8;
		public const int EWA_SYSTEM_NAMELEN = 30;
		public enum EWA_SystemType
		{
			EWA_SUBSYSTEMTYPE_OUTDOOR = 3,
			/// <summary>
			/// Extract and exhaust take 1 and 2 implicitly, below outdoor's 3 though listed after
			/// it.
			/// </summary>
			EWA_SUBSYSTEMTYPE_SUPPLY = 0,
			EWA_SUBSYSTEMTYPE_EXTRACT,
			EWA_SUBSYSTEMTYPE_EXHAUST,

			// Additional system types for parallel use
			EWA_SYSTEMTYPE_HEAT = 20,
			EWA_SYSTEMTYPE_HEAT_RETURN,

			EWA_SYSTEMTYPE_WATER = 30,
			EWA_SYSTEMTYPE_WATER_WARM,
			EWA_SYSTEMTYPE_WATER_RETURN,

			EWA_SYSTEMTYPE_SEWER = 40,
			EWA_SYSTEMTYPE_PIPING = 50,

			EWA_SYSTEMTYPE_SPRINKLER = 60,

			EWA_SYSTEMTYPE_GAS = 80,

			EWA_SYSTEMTYPE_OTHERS = 70,

			/// <summary>
			/// These two equal supply (0) and extract (1), so each of those values has two names.
			/// </summary>
			EWA_SYSTEMTYPE_OVERPRESSURE = EWA_SUBSYSTEMTYPE_SUPPLY,
			EWA_SYSTEMTYPE_UNDERPRESSURE = EWA_SUBSYSTEMTYPE_EXTRACT
		};
	}
}
