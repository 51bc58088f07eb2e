/*
 * Inserts fire-seal provision products. The service collects the provisions, the connection module
 * picks matching products, and the service places them, recording a statistics entry on success.
 * Exceptions are not caught here.
 */
using System;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Provision;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using Newtonsoft.Json;
using Action = BelviLix.Plugins.Statistics.Action;

namespace BelviLix.Plugins.Application.Provision
{
    public abstract class ProvisionApplication : BasePluginApplication
    {
        protected static ProvisionService ProvisionService { get; set; }
        protected ProvisionConnectionModule ConnectionModule { get; set; }

        protected ProvisionApplication(string pluginName)
            : base(pluginName)
        {
        }

        public virtual void CommandInsert(bool selectSingle = false)
        {
            // selectSingle is passed straight to the service; a null or empty result ends the
            // command.
            var provisions = ProvisionService.GetProvisions(selectSingle);
            if (provisions == null || !provisions.Any())
                return;

            var products = ConnectionModule.InsertProvisionProduct(provisions);
            if (products == null || !products.Any())
                return;

            var prodId = ProvisionService.InsertProvisionProduct(provisions, products);
            if (!String.IsNullOrEmpty(prodId))
            {
                AddStatistics(this, Action.Insert, prodId, prodId, "FireSealType", String.Empty);
            }
        }
    }

    public abstract class ProvisionConnectionModule : Application.ConnectionModule.BaseConnectionModule
    {
        /// <summary>
        /// The base version returns null, which makes CommandInsert stop, so a subclass has to
        /// override it for anything to be inserted.
        /// </summary>
        public virtual ProvisionProducts InsertProvisionProduct(ProvisionForVoids provisions)
        {
            return null;
        }
    }
}
