/*
 * Runs an external dimensioning executable with arguments built by a subclass, waits for its exit
 * code, and reads the resulting AHU project from an XML file. The file lives in the customer's
 * temp folder and gets a fresh GUID name for each call. The path reaches the program only through
 * the subclass's argument string. After conversion, each AHU gets its DP min/max limits computed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelviLix.Plugins.Application.Models;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using System.IO;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    public abstract class Win32ConnectorModule
    {
        /// <summary>
        /// The result is read back from xmlFileName, so the argument string must carry that path to
        /// the program for any output to be found.
        /// </summary>
        protected abstract string GetArgumentsForDimensioningProgram(
            AhuProject projectIn,
            ConnectionMode mode,
            string xmlFileName);

        private List<Type> knownTypes;
        private string dimensioningProgramName = string.Empty;

        public Win32ConnectorModule(
            string dimensioningProgramName,
            List<Type> knownTypes)
        {
            this.dimensioningProgramName = dimensioningProgramName;
            this.knownTypes = knownTypes;
        }

        public virtual AhuProject OpenDimensioningSoftware(
            AhuProject projectIn,
            CustomerData customerData,
            ConnectionMode mode,
            out bool? retVal,
            string exeName)
        {
            retVal = false;
            // A missing executable shows a message naming the program and returns null, with
            // retVal still false.
            if (!File.Exists(exeName))
            {
                MessageBox.Show("Cannot find " + dimensioningProgramName +
                                ". Make sure newest version of " + dimensioningProgramName +
                                " is installed.", customerData.GetApplicationNameVersion());
                return null;
            }

            // A new GUID per call keeps separate runs from reading or overwriting each other's
            // result file.
            var xmlFileName = System.IO.Path.Combine(customerData.GetApplicationTempFilePath(), Guid.NewGuid().ToString() + ".xml");
            var arguments = GetArgumentsForDimensioningProgram(projectIn, mode, xmlFileName);
            var app = new Win32Application(exeName);
            var result = app.Run(arguments);
            // Exit code 0 means true, but the XML is converted whatever the exit code was; if the
            // conversion gives null, the limit loop is skipped.
            retVal = (result == 0);
            var outProject = AhuProject.ConvertXmlToProject(xmlFileName, projectIn, knownTypes, customerData);

            if (outProject != null)
            {
                foreach (var ahu in outProject.Ahus)
                {
                    ahu.CalculateDpMinMaxLimits();
                }
            }
            return outProject;
        }
    }
}
