/*
 * Adapts one air device product for a data-bound row of an insert or update list. Most editable
 * values are read and written on a placed ProductInstance when Instance is set, and on the
 * product's selected variant otherwise. Airflow is stored in liters per second and shown in the
 * unit from Settings. The system list getters filter Systems and PipingSystems by product class or
 * pipe type and, as a side effect, pick default selections through GetSelectedSystem and
 * PreSelectedSystems. The static AllProductsModels list is shared by all models, so a user code
 * edit can reach every row of the same family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Converters;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BrivoLin.ViewModels;
using BelviLix.Plugins.Common;
using System.Windows;
using BelviLix.Plugins.Models.Spaces;
using static BelviLix.Plugins.Utils;
using System.Windows.Media.Media3D;
using static BelviLix.Plugins.MagiDefines;
using ODBCAccess;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class ProductModel : VMBase
    {
        /// <summary>
        /// Shared by every model; the UserCode setter scans it for rows with the same FamilyId, and
        /// a null list turns that propagation off. Each listed model needs a non-null Instance,
        /// since the search reads model.Instance.FamilyId.
        /// </summary>
        public static List<ProductModel> AllProductsModels;
        public static bool IsAutoCad { get; set; }
        /// <summary>
        /// When null, Airflow reads and writes raw liters per second with no unit conversion.
        /// </summary>
        public PlatformSettings Settings { get; set; }
        public ProductInstance Instance { get; set; }
        public ProductInstance OrigInstance { get; set; }
        public AirDevice Product { get; set; }
        public string ProductCode { get; set; }
        public string VariantCode { get; set; }
        public string OrigVariantCode { get; set; }
        public List<AirDeviceVariant> Variants { get => Product.Variants; }
        /// <summary>
        /// Getter: for a placed instance, the variant whose ID equals Instance.VariantId, or null
        /// when none matches; otherwise whichever variant the product reports as selected.
        /// </summary>
        public ProductVariant SelectedVariant
        {
            get
            {
                if (Instance != null)
                {
                    ProductVariant variant = Product.Variants.Find(vari => vari.ID == Instance.VariantId);
                    return variant;
                }
                return Product.GetSelectedVariant();
                
            } 
            // The setter ignores Instance and matches by ProductCode rather than ID; it clears
            // Selected on every variant, marks the match with "1", and raises Airflow because that
            // value is read from the selected variant. An unknown code changes nothing.
            set
            {
                
                AirDeviceVariant variant = Product.Variants.Find(vari => vari.ProductCode == value.ProductCode);
                if (variant != null)
                {

                    Product.Variants.ForEach(vari => vari.Selected = "");
                    variant.Selected = "1";
                    NotifyPropertyChanged("Airflow");
                }
                
            }
        }

        public bool VariantComboEnabled
        {
            get
            {
                // Placed instances keep their variant; new products offer the combo only when
                // there is more than one variant to choose.
                if (Instance != null)
                    return false;
                return Product.Variants.Count > 1;
            }
        }
        
        public string SpaceName { get; set; }
        public string OperationType { get; set; }
        public bool OperationWanted
        {
            get
            {
                // Without an instance this reads false and writes are dropped.
                return Instance?.CanExecuteOperation ?? false;
            }
            set
            {
                if (Instance != null)
                {
                    Instance.CanExecuteOperation = value;
                }
            }
        }
        /// <summary>
        /// Stored in liters per second on the instance or variant and presented in
        /// Settings.AirFlowUnit, so a getter and setter round trip converts in both directions.
        /// </summary>
        public float Airflow
        {
            get
            {
                // Only AirDeviceInstance carries an airflow; any other instance type falls through
                // to the selected variant's value.
                if (Instance is AirDeviceInstance instance)
                {
                    if (Settings == null)
                        return (float)instance.AirFlow;
                    return BelviLix.Plugins.Converters.UnitConverter.LitersPerSecondToTargetUnit((float)instance.AirFlow, Settings.AirFlowUnit.Value);
                }
                if (Settings == null)
                {
                    return Product.Variants[Product.GetSelectedVariantIndex()].AirFlow;
                }
                float flow = Product.GetSelectedVariant().AirFlow;
                return BelviLix.Plugins.Converters.UnitConverter.LitersPerSecondToTargetUnit(flow, Settings.AirFlowUnit.Value);
            }
            set
            {
                // The entered value is converted back to liters per second before storing; without
                // Settings it is stored as given.
                float flow = value;
                if (Settings != null)
                    flow = UnitConverter.UnitToLitersPerSecond(value, Settings.AirFlowUnit.Value);
                if (Instance is AirDeviceInstance instance)
                    instance.AirFlow = flow;
                else
                    Product.GetSelectedVariant().AirFlow = flow;
            }
        }
        public string UserCode
        {
            get
            {
                if (Instance != null)
                    return Instance.UserCode;
                else
                    return Product.GetSelectedVariant().UserCode;
            }
            // With an instance, the new code is copied to every model in AllProductsModels whose
            // instance has the same FamilyId, this model included, and each raises UserCode so all
            // those rows refresh. Without an instance only the selected variant changes.
            set
            {
                if (Instance != null)
                {
                    Instance.UserCode = value;
                    if (AllProductsModels != null)
                    {
                        List<ProductModel> models = AllProductsModels.FindAll(model => model.Instance.FamilyId == Instance.FamilyId);
                        foreach (ProductModel model in models)
                        {
                            model.Instance.UserCode = Instance.UserCode;
                            model.NotifyPropertyChanged("UserCode");
                        }
                    }
                }
                else
                    Product.GetSelectedVariant().UserCode = value;
            }
        }
        public bool UserCodeEnabled
        {
            get
            {
                if (Instance != null)
                {
                    // Only placed instances left Unchanged lock the code; new products and
                    // instances with any other operation can edit it.
                    if (Instance.Operation == ProductInstance.OperationType.Unchanged)
                        return false;
                    return true;
                }
                return true;
            }
        }
        /// <summary>
        /// Math.Round uses round-half-to-even here, so 1234.5 reads as 1234 and 1235.5 as 1236; a
        /// power of 0.4 reads as 0 and leaves the cooling system lists empty.
        /// </summary>
        public double CoolingPower
        {
            get
            {
                if (Instance is ClimateBeamInstance instance)
                    return Math.Round(instance.CoolingPower);
                else
                {
                    if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
                        return Math.Round(variant.CoolingPower);
                    if (Product.GetSelectedVariant() is FanCoilVariant fancoil)
                        return Math.Round(fancoil.CoolingPower);
                }
                // Products that are neither climate beams nor fan coils report zero, which also
                // leaves the cooling pipe lists empty.
                return 0;
            }
            // The instance and the selected climate beam variant are written independently, so
            // both change when both apply; fan coil variant powers are only read.
            set
            {
                if (Instance is ClimateBeamInstance instance)
                    instance.CoolingPower = value;
                if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
                    variant.CoolingPower = value;
            }
        }
        public double HeatingPower
        {
            get
            {
                // The instance value is returned as stored, while variant values pass through
                // Math.Round.
                if (Instance is ClimateBeamInstance instance)
                    return instance.HeatingPower;
                if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
                    return Math.Round(variant.HeatingPower);
                if (Product.GetSelectedVariant() is FanCoilVariant fancoil)
                    return Math.Round(fancoil.HeatingPower);
                return 0;
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                    instance.HeatingPower = value;
                if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
                    variant.HeatingPower = value;
            }
        }
        /// <summary>
        /// Height is read-only for placed instances (see HeightLevelReadOnly); new products keep it
        /// in the selected variant's Offset.
        /// </summary>
        public float HeightLevel
        {
            get
            {
                if (Instance != null)
                {
                    return (float)Instance.Position.Z;
                }
                return Product.GetSelectedVariant().Offset;
            }
            set
            {
                if (Instance != null)
                {
                    // Only Z is replaced, X and Y are kept; the value is divided by 1000 first, so
                    // 2500 gives Z = 2.5.
                    Instance.Position = new Point3D(Instance.Position.X, Instance.Position.Y, value / 1000f);
                }
                else
                {
                    ProductVariant selectedVariant = Product.GetSelectedVariant();
                    selectedVariant.Offset = value;
                }
            }
        }
        /// <summary>
        /// Must be assigned before SystemsByType or SelectedSystem is read, since both search it
        /// without a null check.
        /// </summary>
        public List<BelviLixProjectSystem> Systems { get; set; }
        /// <summary>
        /// Piping and drainage lists start empty, so the pipe and drainage getters find nothing
        /// until they are filled.
        /// </summary>
        public List<BelviLixProjectSystem> PipingSystems { get; set; } = new List<BelviLixProjectSystem>();
        public List<BelviLixProjectSystem> DrainageSystems { get; set; } = new List<BelviLixProjectSystem>();
        /// <summary>
        /// Null means no preselection, and GetSelectedSystem then just takes the first candidate.
        /// </summary>
        public List<BelviLixProjectSystem> PreSelectedSystems { get; set; }
        /// <summary>
        /// Builds the system choices from Systems: UnDefined systems come first, then the types the
        /// product class calls for, in that order. For example, class dSupplyType with Systems [A
        /// Supply, B Extract, C UnDefined] gives [C, A] and, if nothing was chosen yet, selects C.
        /// Classes not listed in the switch get only UnDefined systems.
        /// </summary>
        public List<BelviLixProjectSystem> SystemsByType
        {
            get
            {
                bool skipSupplyAndReturn = false;
                bool addDummySystem = false;
                List<EWA_SystemType> systemTypes = new List<EWA_SystemType> { EWA_SystemType.UnDefined };
                switch (Product.Class)
                {
                    case "dSupplyType":
                        systemTypes.Add(EWA_SystemType.Supply);
                        break;
                    case "dExtractType":
                        systemTypes.Add(EWA_SystemType.Extract);
                        break;
                    case "dExhaustType":
                        systemTypes.Add(EWA_SystemType.Exhaust);
                        break;
                    case "dOutdoorType":
                        systemTypes.Add(EWA_SystemType.OutdoorAir);
                        break;
                    case "CoolingBeamType":
                        systemTypes.Add(EWA_SystemType.Supply);
                        systemTypes.Add(EWA_SystemType.Extract);
                        skipSupplyAndReturn = true;
                        addDummySystem = true;
                        break;
                    case "FancoilUnitType":
                        systemTypes.Add(EWA_SystemType.Supply);
                        addDummySystem = true;
                        break;
                    // Dampers and silencers skip filtering and default selection and get a single
                    // fresh dummy system; SelectedSystem is not touched for them.
                    case "dFireDamperType":
                    case "dFlowDamperType":
                    case "dSilencerType":
                        return new List<BelviLixProjectSystem>
                        {
                            BelviLixProjectSystem.DummySystem("",
                                EWA_SystemType.UnDefined,
                                Utils.PipeSystemType.Undefined)
                        };
                }
                List<BelviLixProjectSystem> systems = new List<BelviLixProjectSystem>();
                foreach (EWA_SystemType systemType in systemTypes)
                {
                    systems.AddRange(Systems.FindAll(sys => sys.SystemTypeID == systemType));
                }
                // Cooling beams also get a dummy system appended after the real ones, so their
                // choice list is never empty.
                if (skipSupplyAndReturn)
                {
                    systems.Add(BelviLixProjectSystem.DummySystem("", EWA_SystemType.UnDefined, Utils.PipeSystemType.Undefined));
                }

                // Reading the list can assign SelectedSystem and raise its change event; the Any
                // check keeps the setter from receiving null. Fan coils and cooling beams honour
                // PreSelectedSystems, matching any preselected ID since no plugin type is given,
                // while other classes take the first entry.
                if (SelectedSystem == null && systems.Any())
                {
                    SelectedSystem = addDummySystem ? GetSelectedSystem(systems) : systems.First();
                }

                return systems;
            }
        }
        /// <summary>
        /// Supply candidates are piping systems typed SupplyCooling whose pipe type is Cooling or
        /// HeatingCooling, listed only if the rounded CoolingPower is positive. In that case
        /// reading also overwrites SelectedCoolingSystem with a preselected match, the first entry,
        /// or null for an empty list.
        /// </summary>
        public List<BelviLixProjectSystem> SupplyCoolingSystems
        {
            get
            {
                var pipeSys = PipingSystems.FindAll(sys => sys.SystemTypeID == EWA_SystemType.SupplyCooling);
                var list = new List<BelviLixProjectSystem>();
                if (CoolingPower > 0.0)
                {
                    list = pipeSys.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Cooling
                        || sys.PipeSystemType == Utils.PipeSystemType.HeatingCooling);

                    SelectedCoolingSystem = GetSelectedSystem(list,
                        PluginSystemTypes.CoolingSupply);
                }
                return list;
            }
            
        }
        /// <summary>
        /// Heating supply candidates come from the same SupplyCooling-typed piping systems,
        /// filtered to Heating or HeatingCooling pipes, and appear only for a positive
        /// HeatingPower; reading also resets SelectedHeatingSystem the same way.
        /// </summary>
        public List<BelviLixProjectSystem> SupplyHeatingSystems
        {
            get
            {
                var pipeSys = PipingSystems.FindAll(sys => sys.SystemTypeID == EWA_SystemType.SupplyCooling);
                var list = new List<BelviLixProjectSystem>();
                if (HeatingPower > 0.0)
                {
                    list = pipeSys.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Heating
                        || sys.PipeSystemType == Utils.PipeSystemType.HeatingCooling);

                    SelectedHeatingSystem = GetSelectedSystem(list, 
                        PluginSystemTypes.HeatingSupply);
                }
                return list;
            }
        }
        /// <summary>
        /// Return candidates are piping systems typed SupplyHeating. Unlike the supply lists, when
        /// no such system exists the current SelectedCoolingRetSystem is left untouched instead of
        /// being reset.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnCoolingSystems
        {
            get
            {
                var pipeSys = PipingSystems.FindAll(sys => sys.SystemTypeID == EWA_SystemType.SupplyHeating);
                var list = new List<BelviLixProjectSystem>();
                if (pipeSys.Any() && CoolingPower > 0.0)
                {
                    list = pipeSys.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Cooling 
                            || sys.PipeSystemType == Utils.PipeSystemType.HeatingCooling);

                    SelectedCoolingRetSystem = GetSelectedSystem(list,
                        PluginSystemTypes.CoolingReturn);
                }
                return list;
            }
        }
        /// <summary>
        /// Mirrors ReturnCoolingSystems for heating: Heating or HeatingCooling pipes, positive
        /// HeatingPower, and SelectedHeatingRetSystem reset only when SupplyHeating systems exist.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnHeatingSystems
        {
            get
            {
                var pipeSys = PipingSystems.FindAll(sys => sys.SystemTypeID == EWA_SystemType.SupplyHeating);
                var list = new List<BelviLixProjectSystem>();
                if (pipeSys.Any() && HeatingPower > 0.0)
                {
                    list = pipeSys.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Heating
                                || sys.PipeSystemType == Utils.PipeSystemType.HeatingCooling);
                    
                    SelectedHeatingRetSystem = GetSelectedSystem(list,
                        PluginSystemTypes.HeatingReturn);
                }
                return list;
            }
        }
        public bool IsCoolingDevice
        {
            // Fan coils never count, whatever their cooling power.
            get => CoolingPower > 0.0 && (Product is FanCoil) == false;
        }
        public bool IsHeatingDevice
        {
            get => HeatingPower > 0.0 && (Product is FanCoil) == false;
        }

        public bool HasDrainage
        {
            get
            {
                // Only fan coils whose selected variant reports a cooling feature need a drainage
                // system.
                if (!(Product is FanCoil))
                    return false;
                if (Product.GetSelectedVariant() is FanCoilVariant variant)
                {
                    if (variant.HasCoolingFeature())
                        return true;
                }
                return false;
            }
        }

        public bool HeightLevelReadOnly
        {
            get => Instance != null;
        }

        public BelviLixProjectSystem SelectedSystem
        {
            get
            {
                // Placed instances resolve their own SystemId, new products the variant's; either
                // way a missing or unknown ID yields null. The instance path tests only for null,
                // while the variant path also treats an empty string as unset.
                if (Instance != null)
                    return Instance.SystemId == null ? null : 
                        Systems.Find(system => system.ID.Equals(Instance.SystemId));
                
                string systemId = Product.GetSelectedVariant().SystemId;
                return string.IsNullOrEmpty(systemId) ? null : 
                    Systems.Find(system => system.ID.Equals(systemId));
            }
            set
            {
                // The value must be non-null, as its ID is read directly; SelectedSystem is raised
                // afterwards.
                if (Instance != null)
                    Instance.SystemId = value.ID;
                else
                    Product.GetSelectedVariant().SystemId = value.ID;
                NotifyPropertyChanged("SelectedSystem");
            }
        }
        /// <summary>
        /// Placed climate beam instances keep their own pipe system; other placed instances read
        /// null here, and new products use the variant slot keyed by SupplyCooling and the cooling
        /// flag.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingSystem
        {
            get
            {
                if (Instance != null)
                {
                    if (Instance is ClimateBeamInstance instance)
                        return instance.CoolingSystem;
                    return null;
                }
                return GetSelectedPipeSystem(EWA_SystemType.SupplyCooling, true);
            }
            set
            {
                // Any instance that is not a climate beam, including none, stores the choice on
                // the selected variant.
                if (Instance is ClimateBeamInstance instance)
                    instance.CoolingSystem = value;
                else
                    SetSelectedPipeSystem(value, EWA_SystemType.SupplyCooling, true);
                NotifyPropertyChanged("SelectedCoolingSystem");
            }
        }
        /// <summary>
        /// The four pipe selections share one scheme: SupplyCooling keys the supply side and
        /// SupplyHeating the return side, while the bool picks cooling over heating, so this one
        /// maps to CoolingReturnSystem.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingRetSystem
        {
            get
            {
                if (Instance != null)
                {
                    if (Instance is ClimateBeamInstance instance)
                        return instance.CoolinRetSystem;
                    return null;
                }
                return GetSelectedPipeSystem(EWA_SystemType.SupplyHeating, true);
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                    instance.CoolinRetSystem = value;
                else
                    SetSelectedPipeSystem(value, EWA_SystemType.SupplyHeating, true);
                NotifyPropertyChanged("SelectedCoolingRetSystem");
            }
        }
        public BelviLixProjectSystem SelectedHeatingSystem
        {
            get
            {
                if (Instance != null)
                {
                    if (Instance is ClimateBeamInstance instance)
                        return instance.HeatingSystem;
                    return null;
                }
                return GetSelectedPipeSystem(EWA_SystemType.SupplyCooling, false);
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                    instance.HeatingSystem = value;
                else
                    SetSelectedPipeSystem(value, EWA_SystemType.SupplyCooling, false);
                NotifyPropertyChanged("SelectedHeatingSystem");
            }
        }
        public BelviLixProjectSystem SelectedHeatingRetSystem
        {
            get
            {
                if (Instance != null)
                {
                    if (Instance is ClimateBeamInstance instance)
                        return instance.HeatingRetSystem;
                    return null;
                }
                return GetSelectedPipeSystem(EWA_SystemType.SupplyHeating, false);
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                    instance.HeatingRetSystem = value;
                else
                    SetSelectedPipeSystem(value, EWA_SystemType.SupplyHeating, false);
                NotifyPropertyChanged("SelectedHeatingRetSystem");
            }
        }

        /// <summary>
        /// Drainage is always read from and written to the selected variant, even for placed
        /// instances; the setter needs a non-null value.
        /// </summary>
        public BelviLixProjectSystem SelectedDrainageSystem
        {
            get
            {
                string systemId = Product.GetSelectedVariant().DrainageSystemId;
                return string.IsNullOrEmpty(systemId) ? null :
                    DrainageSystems.Find(system => system.ID == systemId);
            }
            set => Product.GetSelectedVariant().DrainageSystemId = value.ID;
        }

        #region visibility_enabled_states
        /// <summary>
        /// Plain flag set by the caller; nothing in this class changes it.
        /// </summary>
        public bool SystemsComboEnabled { get; set; }
        /// <summary>
        /// Symbol wanted and can be selected
        /// </summary>
        public bool SymbolButtonEnabled
        {
            get
            {
                // Cooling beams never allow a symbol; new products follow AllowSymbolSelection,
                // and placed instances additionally need the SymbolUpdated operation.
                if (Product.Class == "CoolingBeamType")
                    return false;
                if (Instance == null)
                    return Product.AllowSymbolSelection;
                if(Product.AllowSymbolSelection)
                    return Instance.Operation == ProductInstance.OperationType.SymbolUpdated;
                return false;
            }
        }
        /// <summary>
        /// Arrow symbol wanted and can be selected
        /// </summary>
        public bool ArrowSymbolButtonEnabled
        {
            get
            {
                // The four air terminal classes dSupplyType, dExtractType, dExhaustType and
                // dOutdoorType always get false; every other class, cooling beams included, uses
                // the same rule as SymbolButtonEnabled.
                if ((Product.Class != "dSupplyType"
                    && Product.Class != "dExtractType"
                    && Product.Class != "dExhaustType"
                    && Product.Class != "dOutdoorType")
                    || Product.Class == "CoolingBeamType") 
                {
                    if (Instance == null)
                        return Product.AllowSymbolSelection;
                    if (Product.AllowSymbolSelection)
                        return Instance.Operation == ProductInstance.OperationType.SymbolUpdated;
                    return false;
                }
                return false;
            }
        }
        #endregion

        #region data_model
        /// <summary>
        /// These pass straight through to Product.Symbol2D or AdditionalSymbol2D, so those objects
        /// must exist before binding.
        /// </summary>
        public string SymbolId
        {
            get => Product.Symbol2D.Id;
            set => Product.Symbol2D.Id = value;
        }
        public string Symbol2dRfaFilename
        {
            get => Product.Symbol2D.RfaFilename;
            set => Product.Symbol2D.RfaFilename = value;
        }
        public string SymbolSeriesId
        {
            get => Product.Symbol2D.SeriesId;
            set => Product.Symbol2D.SeriesId = value;
        }
        public string AdditionalSymbolId
        {
            get => Product.AdditionalSymbol2D.Id;
            set => Product.AdditionalSymbol2D.Id = value;
        }
        public byte[] SymbolModelData
        {
            get => Product.Symbol2D.GmModelData;
            set => Product.Symbol2D.GmModelData = value;
        }
        public int SymbolSize
        {
            get => Product.SymbolSize;
            set => Product.SymbolSize = value;
        }
        public string ClassName
        {
            get => Product.Class;
        }
        public string Mark
        {
            // Null for products that are not yet placed.
            get => Instance?.Mark;
        }
        #endregion
        
        /// <summary>
        /// Returns the first system that is also preselected, matching sysType unless that is
        /// Undefined. Without preselections the first system or null is returned. With
        /// preselections but no match it falls back to the first system, or null for an empty list.
        /// </summary>
        private BelviLixProjectSystem GetSelectedSystem(List<BelviLixProjectSystem> systems, PluginSystemTypes sysType = PluginSystemTypes.Undefined)
        {
            if (PreSelectedSystems == null)
            {
                return systems.Count > 0 ? systems.First() : null;
            }
            // The outer loop walks the candidates, so candidate order wins: with systems [A, B]
            // and preselections [B, A], A is returned.
            foreach (BelviLixProjectSystem sys in systems)
            {
                foreach (BelviLixProjectSystem presys in PreSelectedSystems)
                {
                    // Null preselection entries are skipped rather than dereferenced.
                    if (presys != null)
                    {
                        if (sys.ID == presys.ID
                            && (sysType == PluginSystemTypes.Undefined
                            || presys.PluginSystemType == sysType))
                        {
                            return sys;
                        }
                    }
                }
            }
            return systems.FirstOrDefault();
        }
        /// <summary>
        /// Climate beam variants are checked before fan coil variants; any other variant type, or
        /// an unlisted sysType, gives null. For example SupplyHeating with cooling false returns
        /// HeatingReturnSystem.
        /// </summary>
        private BelviLixProjectSystem GetSelectedPipeSystem(EWA_SystemType sysType, bool cooling)
        {
            if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
            {
                switch (sysType)
                {
                    case EWA_SystemType.SupplyCooling:
                        return cooling ? variant.CoolingSupplySystem : variant.HeatingSupplySystem;
                    case EWA_SystemType.SupplyHeating:
                        return cooling ? variant.CoolingReturnSystem : variant.HeatingReturnSystem;
                }
            }
            if (Product.GetSelectedVariant() is FanCoilVariant fan)
            {
                switch (sysType)
                {
                    case EWA_SystemType.SupplyCooling:
                        return cooling ? fan.CoolingSupplySystem : fan.HeatingSupplySystem;
                    case EWA_SystemType.SupplyHeating:
                        return cooling ? fan.CoolingReturnSystem : fan.HeatingReturnSystem;
                }
            }
            return null;
        }
        /// <summary>
        /// Writes into the same slot GetSelectedPipeSystem reads; other variant types are left
        /// unchanged, and no change event is raised here, so callers raise their own.
        /// </summary>
        private void SetSelectedPipeSystem(BelviLixProjectSystem system, EWA_SystemType sysType, bool cooling)
        {
            if (Product.GetSelectedVariant() is ClimateBeamVariant variant)
            {
                switch (sysType)
                {
                    case EWA_SystemType.SupplyCooling:
                        if (cooling)
                            variant.CoolingSupplySystem = system;
                        else
                            variant.HeatingSupplySystem = system;
                        break;
                    case EWA_SystemType.SupplyHeating:
                        if (cooling)
                            variant.CoolingReturnSystem = system;
                        else
                            variant.HeatingReturnSystem = system;
                        break;
                }
            }
            if (Product.GetSelectedVariant() is FanCoilVariant fan)
            {
                switch (sysType)
                {
                    case EWA_SystemType.SupplyCooling:
                        if (cooling)
                            fan.CoolingSupplySystem = system;
                        else
                            fan.HeatingSupplySystem = system;
                        break;
                    case EWA_SystemType.SupplyHeating:
                        if (cooling)
                            fan.CoolingReturnSystem = system;
                        else
                            fan.HeatingReturnSystem = system;
                        break;
                }
            }
        }

    }
}
