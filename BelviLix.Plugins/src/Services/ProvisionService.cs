/*
 * Base for provision services whose defaults do nothing: GetProvisions returns null and
 * InsertProvisionProduct returns an empty string until overridden.
 */
using BelviLix.Plugins.Models.Provision;

namespace BelviLix.Plugins.Services
{
    public abstract class ProvisionService
    {
        public virtual ProvisionForVoids GetProvisions(bool selectSingle = false)
        {
            return null;
        }

        public virtual string InsertProvisionProduct(ProvisionForVoids provisions, ProvisionProducts products)
        {
            return string.Empty;
        }
    }
}
