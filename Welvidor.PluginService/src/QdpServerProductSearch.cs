/*
 * Returns a new CProductSearch on each call, preset with a version cap, the local data source,
 * English descriptions and the housing part class.
 */
using MagiQpdSrv;

namespace Welvidor.PluginService
{
    class QdpServerProductSearch
    {
        public static CProductSearch Create()
        {
            CProductSearch ProductSearch = new CProductSearch();
            ProductSearch.setQmodelMaxVersionId((short)1306);
            ProductSearch.setDataSource(dataSourceIds.Local);
            ProductSearch.setDescriptionLng("English");
            ProductSearch.setPc(partClassId.PtHousing);
            return ProductSearch;
        }
    }
}
