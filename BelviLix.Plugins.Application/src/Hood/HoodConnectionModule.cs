/*
 * Declares an abstract connection module whose subclasses provide, through StartInsertOperation,
 * the hood for an insert operation.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Hood;

namespace BelviLix.Plugins.Application.Hood
{
    public abstract class HoodConnectionModule : ConnectionModule.BaseConnectionModule
    {
        protected HoodConnectionModule()
        {
        }

        public abstract BelviLix.Plugins.Models.Hood.Hood StartInsertOperation();
    }
}
