/*
 * Abstract base for hood project services. Callers plug a product data callback into
 * GetProductDataMethod, derived classes implement ImportHoodProject, and InsertHoodProject returns
 * an empty string unless overridden.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Models.HoodProject;

namespace BelviLix.Plugins.Services
{
    public abstract class HoodProjectService
    {
        public delegate void GetProductDataDelegate(HoodProject hoodProject);

        public GetProductDataDelegate GetProductDataMethod { get; set; }

        public void FetchProductData(HoodProject hoodProject)
        {
            // Does nothing when no callback has been assigned.
            GetProductDataMethod?.Invoke(hoodProject);
        }

        public abstract List<HoodData> ImportHoodProject(HoodProject hoodProject);

        public virtual string InsertHoodProject(HoodProject hoodProject, InsertMode insertMode, object viewConfig = null,
            List<BelviLixProjectSystem> preSelectedSystems = null)
        {
            return string.Empty;
        }
    }
}
