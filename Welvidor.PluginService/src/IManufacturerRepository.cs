/*
 * Exposes the product manufacturers available to a plugin as a readable sequence.
 */
using System.Collections.Generic;

namespace Welvidor.PluginService
{
	public interface IManufacturerRepository
	{
		IEnumerable<Welvidor.GlobalEntities.ProductManufacturer> Manufacturers { get; }
	}
}
