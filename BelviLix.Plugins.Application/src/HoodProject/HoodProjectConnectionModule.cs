/*
 * Declares the abstract connection module for hood projects: subclasses build the project for an
 * insert, and on import turn a deserialized project into a list of HoodData items using the given
 * service.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.HoodProject;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Application.HoodProject
{
    public abstract class HoodProjectConnectionModule : ConnectionModule.BaseConnectionModule
    {
        protected HoodProjectConnectionModule()
        {
        }

        public abstract BelviLix.Plugins.Models.HoodProject.HoodProject StartInsertOperation(System.Version pluginVersion, 
            string applicationName, int operation);
        public abstract List<HoodData> StartImportOperation(BelviLix.Plugins.Models.HoodProject.HoodProject project, HoodProjectService service); 
    }
}
