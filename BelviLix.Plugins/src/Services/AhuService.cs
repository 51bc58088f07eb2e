namespace BelviLix.Plugins.Services
{
	/// <summary>
	/// CAD side of the AHU plugin; a platform sets its own subclass.
	/// </summary>
	public class AhuService
	{
	}
}
