/*
 * Exposes a sequence of product items and a current manufacturer that callers can read or set.
 */
using System.Collections.Generic;

namespace Welvidor.PluginService
{
	public interface IProductRepository
	{
		IEnumerable<Welvidor.GlobalEntities.ProductItem> Products { get; }
		Welvidor.GlobalEntities.ProductManufacturer CurrentManufacturer { get; set; }
	}
}
