/*
 * Reads pump sizing values from a pipe the user picks in the drawing, and finds the heating and
 * cooling systems a pipe selection belongs to. It also lets the user pick an existing pump of the
 * customer's manufacturer and inserts a chosen pump into the project. Part data is read through
 * XPath-like attribute queries on MagiComUtils. ReadPumpPipeData keeps prompting until
 * HandleSelection accepts a part or the user cancels. InsertPump depends on CreateTempDatabase
 * having set qpdManager, because the temporary pump database it builds is deleted after the
 * install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.McCadClient.CLI;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.CAD.Piping
{
    /// <summary>
    /// Reads pump sizing data from picked pipes, selects pumps, and inserts pumps into the BelviLix
    /// project.
    /// </summary>
    public class PipingCADService : PipingService
    {
        private const string DialogCaption = "Pump pipe selection";
        /// <summary>
        /// Part type id that a picked handle must match, together with the manufacturer name, to
        /// count as a pump in PumpSelection.
        /// </summary>
        private const uint PumpTypeId = 5591112u;

        private readonly MagiComUtils magiCom;
        /// <summary>
        /// Replaced by CreateTempDatabase on every insert and then used by InsertPump to delete
        /// that insert's temporary database, so it is null until the first insert.
        /// </summary>
        private QPDManager qpdManager;

        public PipingCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        public override PumpPipeworkData ReadPumpPipeData(List<BelviLixProjectSystem> systems)
        {
            // Loops until a part is accepted or the selection is cancelled; every other outcome
            // shows a message or silently re-prompts.
            while (true)
            {
                var retVal = SelectObjectsRetVal.Ok;
                var list = ACADUtils.SelectObjects("Select the pipe root where to read the data for pump sizing", ref retVal, true);

                switch (retVal)
                {
                    case SelectObjectsRetVal.Ok:
                    {
                        // The break only leaves the switch, so a rejected part sends the user back
                        // to the prompt. HandleSelection may already have shown its own message,
                        // or may reject a part silently when it is not a pipe of a listed system.
                        if (!HandleSelection(systems, list.First(), out var pipeData))
                        {
                            break;
                        }
                        return pipeData;
                    }
                    case SelectObjectsRetVal.Cancel:
                        // Cancel is the only way out without data, and callers get null.
                        return null;
                    default:
                    {
                        const string message = "Selected object is not supported pipe root.";
                        MessageBox.Show(message, DialogCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    }
                }
            }
        }

        public override string InsertPump(Pump pump)
        {
            string pumpTag=null;

            try
            {
                // The pump is passed by reference so that opening the temporary database can
                // replace the caller's instance; the install and tag lookup below then use that
                // instance.
                CreateTempDatabase(ref pump);

                AcadCommand.BelviLixInstallProduct(pump, true);

                pumpTag=pump.GetSelectedVariant().GetProductCodeAll();

                // Deletion runs only after a successful install. If an earlier step throws, the
                // temporary file is left and the error box is shown instead.
                qpdManager.DeleteDB(pump.QpdTempFileName);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot insert pump to BelviLix project." + Environment.NewLine + ex.Message, "Pump insert operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Null whenever any step failed, otherwise the product code of the selected variant.
            return pumpTag;
        }

        public override string PumpSelection(string userPrompt)
        {
            var retVal = SelectObjectsRetVal.Ok;
            // Stays in the loop only while selections succeed. Picking a non-pump writes a hint
            // and prompts again, while cancelling or any exception ends with null.
            while (retVal == SelectObjectsRetVal.Ok)
            {
                var list = ACADUtils.SelectObjects(userPrompt, ref retVal, true);

                if (retVal != SelectObjectsRetVal.Ok)
                {
                    return null;
                }

                try
                {
                    // Only the first picked handle is checked; other handles in the selection are
                    // ignored.
                    var handle = list.First();
                    //Check if the user selected pump and return the handle.
                    if (magiCom.IsPartOfType(handle, PumpTypeId) && magiCom.IsPartOfManufacturer(handle, CustomerSpecificData.ManufacturerName))
                    {
                        return handle;
                    }

                    ACADUtils.WriteMessage($"Please select {CustomerSpecificData.ManufacturerName} pump product.");
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        public override bool SelectHeatingAndCoolingPipes(out List<BelviLixProjectSystem> selectedSystems)
        {
            var selectionOk = false;
            // The out list is created before anything can fail, so callers always get a non-null
            // list even when false is returned.
            selectedSystems = new List<BelviLixProjectSystem>();

            // Obtained outside the try block; if the lookup failed and returned null, the Find
            // call below throws and the catch returns whatever selectionOk holds at that point.
            var systems = GetHeatingAndCoolingSystems();

            try
            {
                var retVal = SelectObjectsRetVal.Ok;
                var list = ACADUtils.SelectObjects("Please select heating and / or cooling supply and return pipes", ref retVal, false);
                if (retVal != SelectObjectsRetVal.Ok)
                {
                    return selectionOk;
                }

                if (list == null || !list.Any()) return selectionOk;
                // True as soon as the selection is non-empty, even if none of the picked parts
                // matches a known system.
                selectionOk = true;
                foreach (var handle in list.GetHandlesList())
                {
                    var elemType = magiCom.GetPartAttribute<string>(handle, "/part/type/name");
                    // The match here is case-sensitive on "Pipe" and "Open end", unlike
                    // HandleSelection, which lowercases the type name first.
                    if (!elemType.Contains("Pipe") && !elemType.Contains("Open end")) continue;

                    var systemId = magiCom.GetPartAttribute<string>(handle, "/part/system/id");
                    var system = systems.Find(sys => sys.ID.Equals(systemId));
                    // Systems are collected once per ID, so picking supply and return pipes of the
                    // same system adds it once.
                    if (system != null && !selectedSystems.Exists(sys => sys.ID.Equals(systemId)))
                    {
                        selectedSystems.Add(system);
                    }
                }
                return selectionOk;
            }
            catch
            {
                return selectionOk;
            }
        }

        public override List<BelviLixProjectSystem> GetHeatingAndCoolingSystems()
        {
            try
            {
                return CADSystemsService.GetPipingHeatingAndCoolingSystems();
            }
            catch
            {
                // Any exception is turned into null instead of propagating to the caller.
                return null;
            }
        }

        private bool HandleSelection(List<BelviLixProjectSystem> systems, string partHandle,  out PumpPipeworkData pipeworkData)
        {
            // A fresh, unfilled data object is assigned first so the out parameter is set on every
            // return path, including the false ones.
            pipeworkData = new PumpPipeworkData();

            var typeText = magiCom.GetPartAttribute<string>(partHandle, "/part/type/name").ToLower();
            // Check if the part is Open end. e.g. It's not Pipe, Valve, Duct and relevant connection only one.
            if (typeText.Contains("open end"))
            {
                int connectionsCount = magiCom.GetPartAttribute<int>(partHandle, "count(/part/connection)");

                // Only an open end with exactly one connection can be resolved. The handle and
                // type name are then swapped for the connected part, and the rest of the method
                // reads that neighbour instead.
                if(connectionsCount == 1)
                {
                    // Update partHandle and typeText to be the "nearest part" from open end.
                    partHandle = magiCom.GetPartAttribute<string>(partHandle, "/part/connection[0]/connectedto");
                    typeText = magiCom.GetPartAttribute<string>(partHandle, "/part/type/name").ToLower();
                }
                else
                {
                    const string message = "Can't find closest pipe.";
                    MessageBox.Show(message, DialogCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            var partSystemId = magiCom.GetPartAttribute<string>(partHandle, "/part/system/id");
            // The part is accepted only if its system ID is in the caller's list; system is
            // non-null exactly when systemIndex is not -1.
            var systemIndex = systems.FindIndex(projectSystem => projectSystem.ID == partSystemId);
            var system = systemIndex != -1 ? systems[systemIndex] : null;
            // Read data based on selected part type
            string magiAttributeName;
            // Both conditions must hold, so a part of an unlisted system, or a non-pipe part such
            // as a valve, falls through to return false.
            if (systemIndex != -1 && typeText.Contains("pipe"))
            {
                if (typeText.Contains("circ water"))
                {
                    const string message = "Direct circulation water pipe selection is not allowed. Select hot water pipe part.";
                    MessageBox.Show(message, DialogCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                
                // The order of these tests matters because type names are matched by substring. A
                // name containing both "sprinkler" and "supply" takes the sprinkler branch and
                // fills PressureDropMbar, not PressureDrop. A "hot water supply" name takes the
                // supply branch and gets no circulation values. A pipe matching none of the names
                // leaves Flow and the pressure drops unset.
                if(typeText.Contains("sprinkler"))
                {
                    pipeworkData.Flow = magiCom.GetPartAttribute<double>(partHandle, "/part/qv_sizingflow/ls", 0);
                    pipeworkData.PressureDropMbar = magiCom.GetPartAttribute<double>(partHandle, "/part/sprcalc/ptot/mbar", 0);
                }
                else if (typeText.Contains("supply"))
                {
                    pipeworkData.Flow = magiCom.GetPartAttribute<double>(partHandle, "/part/qv_sizingflow/ls", 0);
                    pipeworkData.PressureDrop = magiCom.GetPartAttribute<double>(partHandle, "/part/ptot_sizingflow/pa", 0);
                }
                else if (typeText.Contains("cold water"))
                {
                    pipeworkData.Flow = magiCom.GetPartAttribute<double>(partHandle, "/part/qv_sizingflow/ls", 0);
                    pipeworkData.PressureDrop = magiCom.GetPartAttribute<double>(partHandle, "/part/ptot_sizingflow/pa", 0);
                }
                else if (typeText.Contains("hot water"))
                
                {
                    // For a name such as "hot water pipe", the earlier tests fail and this branch
                    // also reads the circulation flow and pressure drop.
                    pipeworkData.Flow = magiCom.GetPartAttribute<double>(partHandle, "/part/qv_sizingflow/ls", 0);
                    pipeworkData.PressureDrop = magiCom.GetPartAttribute<double>(partHandle, "/part/ptot_sizingflow/pa", 0);
                    pipeworkData.CirculationFlow = magiCom.GetPartAttribute<double>(partHandle, "/part/qv_circulationflowsum/ls", 0);
                    pipeworkData.CirculationPressureDrop = magiCom.GetPartAttribute<double>(partHandle, "/part/ptot_circulation/pa", 0);
                }

                // Search for system off correct temperature or other design specific info
                switch (system.SystemTypeID)
                {
                    // Heating temperatures are read from the project-level heating system
                    // addressed by the system's Index, queried through the picked part's handle.
                    case MagiDefines.EWA_SystemType.EST_HHG:
                        pipeworkData.PumpSystemType = MagiDefines.EWA_SystemType.EST_HHG;

                        magiAttributeName = "/project/heating/system[" + system.Index + "]/temp/supply";
                        pipeworkData.SupplyTemp = magiCom.GetPartAttribute<double>(partHandle, magiAttributeName);
                        break;
                    case MagiDefines.EWA_SystemType.EST_WATER:
                    {
                        // Water systems are split further by the part's own system type id. Types
                        // other than cold and hot water leave PumpSystemType and SupplyTemp unset.
                        var waterSystemType = (MagiDefines.EWA_SystemType) magiCom.GetPartAttribute<int>(partHandle, "/part/system/type/id");
                        switch (waterSystemType)
                        {
                            case MagiDefines.EWA_SystemType.EST_WCOLD:
                                pipeworkData.PumpSystemType = MagiDefines.EWA_SystemType.EST_WCOLD;

                                magiAttributeName = "/project/water/system[" + system.Index + "]/temp/cold";
                                pipeworkData.SupplyTemp = magiCom.GetPartAttribute<double>(partHandle, magiAttributeName);
                                break;

                            case MagiDefines.EWA_SystemType.EST_WHOT:
                                pipeworkData.PumpSystemType = MagiDefines.EWA_SystemType.EST_WHOT;

                                magiAttributeName = "/project/water/system[" + system.Index + "]/temp/hot";
                                pipeworkData.SupplyTemp = magiCom.GetPartAttribute<double>(partHandle, magiAttributeName);

                                magiAttributeName = "/project/water/system[" + system.Index + "]/temp/circulation";
                                pipeworkData.CirculationSupplyTemp = magiCom.GetPartAttribute<double>(partHandle, magiAttributeName);
                                break;
                        }

                        break;
                    }
                    case MagiDefines.EWA_SystemType.EST_SPRINKLER:
                        pipeworkData.PumpSystemType = MagiDefines.EWA_SystemType.EST_SPRINKLER;
                        // Sprinkler system data does not contain pipe supply temperature
                        pipeworkData.SupplyTemp = 0;
                        // Other system types still reach the return below with PumpSystemType
                        // unset.
                        break;
                }

                // True whenever a listed pipe was read, even if the type name matched no flow
                // branch.
                return true;
            }
            
            return false;
        }

        private void CreateTempDatabase(ref Pump pump)
        {
            // A new manager is stored on every call; InsertPump uses this stored instance to
            // delete the database after the install.
            qpdManager = new QPDManager();
            //Open temp database
            qpdManager.OpenTempDb(ref pump);

            // Pump records are written only when the temporary data comes from a file; for other
            // data sources the database is just opened and closed.
            if (pump.GetTempDatabaseDataSource() == TempDatabaseDataSource.FromFile)
            {
                //create records to temp qpd database
                qpdManager.CreatePumpRecords(pump);
            }
            // The database is closed before the install starts, and the file stays on disk until
            // InsertPump deletes it.
            qpdManager.CloseDB();
        }
    }
}
