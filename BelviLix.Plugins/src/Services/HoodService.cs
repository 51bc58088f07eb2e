/*
 * Abstract contract whose derived classes insert a hood and return a string.
 */
using BelviLix.Plugins.Models.Hood;

namespace BelviLix.Plugins.Services
{
	public abstract class HoodService
    {
		public abstract string InsertHood(BelviLix.Plugins.Models.Hood.Hood hood);
	}
}
