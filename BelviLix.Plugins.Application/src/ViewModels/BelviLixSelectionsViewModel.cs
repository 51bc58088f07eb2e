/*
 * Builds the rows of a system-selection view for an air handling unit or for one of its
 * components. The constructor fills AhuSystems in order: an overall "Ahu system" row on AutoCAD,
 * then one row for each outdoor, supply, extract or exhaust duct connection, then heating and
 * cooling pipe rows. Each row gets the candidate project systems for its system type, and pipe
 * rows are further narrowed by the Primary, Secondary or Common flag. The view model also exposes
 * the installation height as invariant-culture text. Setting it on a unit moves every child by the
 * change since the last height applied, which lastInstallationHeight tracks.
 */
using static BelviLix.Plugins.Models.CustomerData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using BrivoLin.ViewModels;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.ViewModels
{
    using Models = BelviLix.Plugins.Models.AHU;

    public class BelviLixSelectionsViewModel : VMBase
    {
        /// <summary>
        /// Height last added to the children. It starts at 0, so the first UpdateChildren subtracts
        /// nothing and adds the full unit height.
        /// </summary>
        private double lastInstallationHeight = 0;
        private List<BelviLixProjectSystem> belviLixProjectSystems;
        private Models.PluginAhu currentAhuOrComponent;
        public PluginPlatform pluginPlatform;
        private bool isEnabled;

        public BelviLixSelectionsViewModel(PluginPlatform pluginPlatform, List<BelviLixProjectSystem> belviLixProjectSystem, Models.PluginAhu currentAhu, bool isEnabled)
        {
            belviLixProjectSystems = belviLixProjectSystem;
            // Set before GetAhuSystems, because the row builders read currentAhuOrComponent and
            // isEnabled from fields rather than from parameters.
            currentAhuOrComponent = currentAhu;
            this.isEnabled = isEnabled;
            GetAhuSystems(pluginPlatform, currentAhu);
            this.pluginPlatform = pluginPlatform;
            // The value is written through the property setter, not the field, so that children
            // are shifted by the unit's height. The setter parses with the invariant culture, and
            // this getter formats with the invariant culture.
            InstallationHeightMm = currentAhuOrComponent.InstallationHeightMm.ToString(CultureInfo.InvariantCulture);
        }

        public Models.PluginAhu Ahu
        {
            get
            {
                return currentAhuOrComponent;
            }

            set
            {
                currentAhuOrComponent = value;
                this.NotifyPropertyChanged("Ahu");
            }
        }

        /// <summary>
        /// Collapsed for a component, so the advanced area takes no layout space. For a unit it is
        /// always Visible.
        /// </summary>
        public Visibility AdvancedVisibility
        {
            get
            {
                if (Ahu.IsComponent)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
        }

        public ObservableCollection<SystemSelectionViewModel> AhuSystems { get; set; }

        public string InstallationHeightMm
        {
            // Returns an empty string when there is no unit. Otherwise it returns the height in
            // invariant form, for example 1500.5 gives "1500.5".
            get => currentAhuOrComponent?.InstallationHeightMm.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

            set
            {
                // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
                // spaces, but not group separators. So "1.5e3" sets 1500, while "1,500" or an
                // empty string is ignored and leaves the height unchanged.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) && currentAhuOrComponent != null)
                {
                    if (!currentAhuOrComponent.IsComponent)
                    {
                        currentAhuOrComponent.InstallationHeightMm = result;
                        UpdateChildren();
                    }
                    else
                    {
                        // A component stores its own height only, and its children are not
                        // shifted.
                        currentAhuOrComponent.InstallationHeightMm = result;
                    }
                }
            }
        }

        public Visibility SaveSystemsVisibility
        {
            get
            {
                // The value is read from the current-user hive on every get. Formatting the enum
                // gives its name, for example "UseDefaultSystems_Revit".
                string plugin_path = "SOFTWARE\\" + CustomerSpecificData.ManufacturerName + " BelviLix plugin";
                string regIDUsingDefaults = String.Format("UseDefaultSystems_{0}", pluginPlatform);
                int value = WinRegistryReader.GetRegistryValueDataCurrentUser<int>(plugin_path, regIDUsingDefaults);
                // Only the value 1 shows the control. Any other value gives Hidden, which keeps
                // the layout space that Collapsed would free.
                if (value == 1)
                    return Visibility.Visible;
                return Visibility.Hidden;

            }
        }

        /// <summary>
        /// Removes the previously applied offset from each child and then adds the current unit
        /// height. For example, setting 500 adds 500 to each child; setting 800 later subtracts 500
        /// and adds 800, a net +300. Calling it again with no height change leaves the children
        /// where they are.
        /// </summary>
        public void UpdateChildren()
        {
            if (lastInstallationHeight > 0)
            {
                currentAhuOrComponent?.Childs.ForEach(child => child.InstallationHeightMm -= lastInstallationHeight);
            }
            else if (lastInstallationHeight < 0)
            {
                currentAhuOrComponent?.Childs.ForEach(child => child.InstallationHeightMm -= lastInstallationHeight);
            }

            currentAhuOrComponent?.Childs.ForEach(child => child.InstallationHeightMm += currentAhuOrComponent.InstallationHeightMm);

            if (currentAhuOrComponent != null)
                lastInstallationHeight = currentAhuOrComponent.InstallationHeightMm;
        }

        /// <summary>
        /// Returns null when no project systems were supplied. Otherwise it returns a new list from
        /// FindAll, so callers may add to it without changing belviLixProjectSystems. Default means
        /// every system except heating-supply pipes.
        /// </summary>
        private List<BelviLixProjectSystem> GetBelviLixSystems(MagiDefines.EWA_SystemType systemEWATypeID)
        {
            if (belviLixProjectSystems == null)
            {
                return null;
            }

            if (systemEWATypeID == MagiDefines.EWA_SystemType.BelviLix_Default)
            {
                return belviLixProjectSystems.FindAll(sys => (sys.SystemTypeID != MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply));
            }

            return belviLixProjectSystems.FindAll(sys => sys.SystemTypeID == systemEWATypeID);
        }

        private void GetAhuSystems(PluginPlatform pluginPlatform, Models.PluginAhu currentAhu)
        {
            // The collection is replaced rather than cleared. Duct rows are added before pipe
            // rows, which fixes their display order.
            AhuSystems = new ObservableCollection<SystemSelectionViewModel>();
            AddAhuDuctSystems(pluginPlatform, currentAhu);
            AddAhuPipeSystems(pluginPlatform);
        }


        private void AddAhuDuctSystems(PluginPlatform pluginPlatform, Models.PluginAhu currentAhu)
        {
            if (pluginPlatform == PluginPlatform.AutoCAD)
            {
                // This row has no connections and takes the Default list (every system except
                // heating supply). It is enabled only for a unit, not a component, and only when
                // isEnabled is true.
                AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, "Ahu system", string.Empty, GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_Default), null, currentAhuOrComponent, !currentAhu.IsComponent && isEnabled, false, true));
            }

            // The order from SortDuctConnections becomes the row order. Null entries are skipped.
            List<Models.AhuConnection> ductConnections = currentAhuOrComponent.SortDuctConnections();
            foreach (Models.AhuConnection conn in ductConnections.Where(c => c != null))
            {
                // Matching is case-insensitive. Any other system type, such as a pipe type, gets
                // no duct row here. Each matching connection becomes its own row with a
                // one-element connection list.
                switch (conn.SystemType.ToLower())
                {
                    case "outdoor":
                        AddDuctSystem(pluginPlatform, conn.SystemDescription, CustomerSpecificData.ArrowRightOutdoor, MagiDefines.EWA_SystemType.BelviLix_Outdoor, new List<Models.AhuConnection> { conn });
                        break;
                    case "supply":
                        AddDuctSystem(pluginPlatform, conn.SystemDescription, CustomerSpecificData.ArrowRightSupply, MagiDefines.EWA_SystemType.BelviLix_Supply, new List<Models.AhuConnection> { conn });
                        break;
                    case "extract":
                        AddDuctSystem(pluginPlatform, conn.SystemDescription, CustomerSpecificData.ArrowRightExtract, MagiDefines.EWA_SystemType.BelviLix_Extract, new List<Models.AhuConnection> { conn });
                        break;
                    case "exhaust":
                        AddDuctSystem(pluginPlatform, conn.SystemDescription, CustomerSpecificData.ArrowRightExhaust, MagiDefines.EWA_SystemType.BelviLix_Exhaust, new List<Models.AhuConnection> { conn });
                        break;
                    default:
                        break;
                }
            }
        }

        private void AddDuctSystem(PluginPlatform pluginPlatform, string systemDescription, string arrowName, MagiDefines.EWA_SystemType systemEWATypeID, List<Models.AhuConnection> ahuConnections)
        {
            // Default names are used only for a blank description. A named connection keeps its
            // name unchanged, with no "(extra)" suffix.
            if (string.IsNullOrWhiteSpace(systemDescription))
            {
                switch (systemEWATypeID)
                {
                    case MagiDefines.EWA_SystemType.BelviLix_Outdoor:
                        systemDescription = "Outdoor system";
                        break;
                    case MagiDefines.EWA_SystemType.BelviLix_Supply:
                        systemDescription = "Supply system";
                        break;
                    case MagiDefines.EWA_SystemType.BelviLix_Extract:
                        systemDescription = "Extract system";
                        break;
                    case MagiDefines.EWA_SystemType.BelviLix_Exhaust:
                        systemDescription = "Exhaust system";
                        break;
                    default:
                        break;
                }

                // When the unit has more than one connection of this type, every connection whose
                // SystemTypeID tail after two characters is not "1" is labelled, for example
                // "Supply system (extra)". The connection with tail "1" keeps the plain name.
                if (currentAhuOrComponent.Connections.FindAll(conn => conn.GetSystemTypeEWA() == systemEWATypeID).Count() > 1)
                {
                    if (ahuConnections[0].SystemTypeID.Substring(2) != "1")
                    {
                        systemDescription = $"{systemDescription} {"(extra)"}";
                    }
                }
            }

            // If the connection already points to a system (not blank and not "-1") that this
            // type's filter drops, that system is appended from the full list so the current
            // choice still appears. This is skipped when systemsToAdd is null.
            List<BelviLixProjectSystem> systemsToAdd = GetBelviLixSystems(systemEWATypeID);
            if (ahuConnections != null && ahuConnections.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(ahuConnections[0].SystemID) && ahuConnections[0].SystemID != "-1")
                {
                    if (systemsToAdd != null && !systemsToAdd.Exists(c => c.ID == ahuConnections[0].SystemID))
                    {
                        // The lookup goes through the Default filter. A previously chosen
                        // heating-supply system is therefore not found here and is not appended.
                        BelviLixProjectSystem prev = GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_Default).FirstOrDefault(c => c.ID == ahuConnections[0].SystemID);
                        if (prev != null)
                        {
                            systemsToAdd.Add(prev);
                        }
                    }
                }
            }

            // The icon path is "Resources/" plus the arrow name. The row is enabled only when
            // there is at least one connection and isEnabled is true.
            AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, systemDescription, "Resources/" + arrowName, systemsToAdd, ahuConnections, currentAhuOrComponent, ahuConnections != null && ahuConnections.Count > 0 && this.isEnabled, false, false));
        }

        private void AddAhuPipeSystems(PluginPlatform pluginPlatform)
        {
            List<Models.AhuConnection> heatingSupplyConnections = currentAhuOrComponent.GetPipeHeatingSupplyConnections();
            List<Models.AhuConnection> heatingReturnConnections = currentAhuOrComponent.GetPipeHeatingReturnConnections();

            List<Models.AhuConnection> coolingSupplyConnections = currentAhuOrComponent.GetPipeCoolingSupplyConnections();
            List<Models.AhuConnection> coolingReturnConnections = currentAhuOrComponent.GetPipeCoolingReturnConnections();

            // Supply and return connections are merged and ordered by the last character of
            // SystemTypeID. OrderBy is stable, so when a supply and a return share that character,
            // the supply row comes first.
            List<Models.AhuConnection> connections = new List<Models.AhuConnection>()
                .Concat(heatingSupplyConnections)
                .Concat(heatingReturnConnections)
                .ToList()
                .OrderBy(s => s.SystemTypeID.Last())
                .ToList();

            foreach (Models.AhuConnection conn in connections)
            {
                // Heating rows use the Secondary (or Common) candidates. A supply connection
                // always gets a row, with its list made of all heating-supply connections sharing
                // its SystemTypeID. These rows use the constructor overload that also takes
                // SystemTypeID.
                if (conn.GetSystemTypeEWA() == MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply)
                {
                    bool enable = ShouldPipeSystemBeEnabled(false);
                    AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, GetPipeSystemDescription(pluginPlatform, Utils.PipeSystemType.Secondary, conn), conn.SystemTypeID, pluginPlatform == PluginPlatform.Revit ? "Resources/arrow_right_RGB_253_0_253.png" : "Resources/arrows_pink_cyan.png", GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply, Utils.PipeSystemType.Secondary | Utils.PipeSystemType.Common), heatingSupplyConnections.Where(c => c.SystemTypeID == conn.SystemTypeID).ToList(), currentAhuOrComponent, heatingSupplyConnections.Count > 0 & enable, false, false));
                }
                else if (pluginPlatform == PluginPlatform.Revit && conn.GetSystemTypeEWA() == MagiDefines.EWA_SystemType.BelviLix_NetHeating_return)
                {
                    bool enable = ShouldPipeSystemBeEnabled(false);
                    AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, GetPipeSystemDescription(pluginPlatform, Utils.PipeSystemType.Secondary, conn), conn.SystemTypeID, pluginPlatform == PluginPlatform.Revit ? "Resources/arrow_right_RGB_0_254_254.png" : "Resources/arrows_pink_cyan.png", GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_NetHeating_return, Utils.PipeSystemType.Secondary | Utils.PipeSystemType.Common), heatingReturnConnections.Where(c => c.SystemTypeID == conn.SystemTypeID).ToList(), currentAhuOrComponent, heatingReturnConnections.Count > 0 & enable, false, false));
                }
            }

            // Cooling connections report the same supply and return EWA types as heating. They are
            // told apart only by passing Primary, which selects Primary or Common candidates and
            // the cooling wording.
            List<Models.AhuConnection> connectionsB = new List<Models.AhuConnection>()
                .Concat(coolingSupplyConnections)
                .Concat(coolingReturnConnections)
                .ToList()
                .OrderBy(s => s.SystemTypeID.Last())
                .ToList();

            foreach (Models.AhuConnection conn in connectionsB)
            {
                if (conn.GetSystemTypeEWA() == MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply)
                {
                    bool enable = ShouldPipeSystemBeEnabled(true);
                    // Unlike the heating rows, this row's connection list is taken from
                    // connectionsB, which holds both cooling supply and return connections sharing
                    // the SystemTypeID. Only this cooling supply row passes true as the
                    // second-to-last flag.
                    AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, GetPipeSystemDescription(pluginPlatform, Utils.PipeSystemType.Primary, conn), conn.SystemTypeID, pluginPlatform == PluginPlatform.Revit ? "Resources/arrow_right_RGB_253_0_253.png" : "Resources/arrows_pink_cyan.png", GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply, Utils.PipeSystemType.Primary | Utils.PipeSystemType.Common), connectionsB.Where(c => c.SystemTypeID == conn.SystemTypeID).ToList(), currentAhuOrComponent, connectionsB.Count > 0 & enable, true, false));
                }
                else if (pluginPlatform == PluginPlatform.Revit && conn.GetSystemTypeEWA() == MagiDefines.EWA_SystemType.BelviLix_NetHeating_return)
                {
                    bool enable = ShouldPipeSystemBeEnabled(true);
                    AhuSystems.Add(new SystemSelectionViewModel(pluginPlatform, GetPipeSystemDescription(pluginPlatform, Utils.PipeSystemType.Primary, conn), conn.SystemTypeID, pluginPlatform == PluginPlatform.Revit ? "Resources/arrow_right_RGB_0_254_254.png" : "Resources/arrows_pink_cyan.png", GetBelviLixSystems(MagiDefines.EWA_SystemType.BelviLix_NetHeating_return, Utils.PipeSystemType.Primary | Utils.PipeSystemType.Common), connectionsB.Where(c => c.SystemTypeID == conn.SystemTypeID).ToList(), currentAhuOrComponent, connectionsB.Count > 0 & enable, false, false));
                }
            }
        }

        /// <summary>
        /// When the unit is being updated or replaced, the row is enabled if any child marked for
        /// insert has supply connections of the requested kind, even if isEnabled is false. Return
        /// connections of children are not checked. In every other case, isEnabled decides.
        /// </summary>
        private bool ShouldPipeSystemBeEnabled(bool coolingSystem)
        {
            if (currentAhuOrComponent.UpdateAction == Models.UpdateActions.Update || currentAhuOrComponent.UpdateAction == Models.UpdateActions.Replace)
            {
                foreach (Models.PluginAhu child in currentAhuOrComponent.Childs)
                {
                    if (coolingSystem)
                    {
                        if (child.UpdateAction == Models.UpdateActions.Insert)
                            if (child.GetPipeCoolingSupplyConnections().Count > 0)
                                return true;
                    }
                    else
                    {
                        if (child.UpdateAction == Models.UpdateActions.Insert)
                            if (child.GetPipeHeatingSupplyConnections().Count > 0)
                                return true;
                    }
                }
            }
            return this.isEnabled;
        }

        /// <summary>
        /// Unlike the one-argument overload, Default returns the shared list itself rather than a
        /// filtered copy. Otherwise a system must match the type and share at least one flag bit.
        /// For example, Secondary|Common matches a system flagged only Common.
        /// </summary>
        private List<BelviLixProjectSystem> GetBelviLixSystems(MagiDefines.EWA_SystemType systemEWATypeID, Utils.PipeSystemType pipeSystemType)
        {
            if (belviLixProjectSystems == null)
                return null;
            if (systemEWATypeID == MagiDefines.EWA_SystemType.BelviLix_Default)
            {
                return belviLixProjectSystems;
            }
            var types = belviLixProjectSystems.FindAll(sys => sys.SystemTypeID == systemEWATypeID && ((sys.PipeSystemType & pipeSystemType) > 0));
            return types;
        }

        /// <summary>
        /// Secondary selects heating wording, and any other pipe type selects cooling wording.
        /// Revit appends " supply" or " return", so "HW1" becomes "HW1 return". Other platforms
        /// append " system", and they use one default name for supply and return alike.
        /// </summary>
        private string GetPipeSystemDescription(PluginPlatform pluginPlatform, Utils.PipeSystemType systemType, Models.AhuConnection connection)
        {
            string description = connection.SystemDescription;
            switch (connection.GetSystemTypeEWA())
            {
                case MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply:
                    if (systemType == Utils.PipeSystemType.Secondary)
                    {
                        if (pluginPlatform == PluginPlatform.Revit)
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " supply";
                            else
                                description = "Heating supply system";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " system";
                            else
                                description = "Heating system";
                        }
                    }
                    else
                    {
                        if (pluginPlatform == PluginPlatform.Revit)
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " supply";
                            else
                                description = "Cooling supply system";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " system";
                            else
                                description = "Cooling system";
                        }
                    }
                    break;
                case MagiDefines.EWA_SystemType.BelviLix_NetHeating_return:
                    if (systemType == Utils.PipeSystemType.Secondary)
                    {
                        if (pluginPlatform == PluginPlatform.Revit)
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " return";
                            else
                                description = "Heating return system";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " system";
                            else
                                description = "Heating system";
                        }
                    }
                    else
                    {
                        if (pluginPlatform == PluginPlatform.Revit)
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " return";
                            else
                                description = "Cooling return system";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(description))
                                description += " system";
                            else
                                description = "Cooling system";
                        }
                    }
                    break;
                default:
                    // The callers here pass only connections already matched as supply or return,
                    // so this throw is not reached from this class.
                    throw new System.ArgumentOutOfRangeException();
            }
            return description;
        }
    }
}
