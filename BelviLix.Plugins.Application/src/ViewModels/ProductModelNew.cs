/*
 * Presents one product row of an insert or edit dialog, either as a new placement (Instance is
 * null) or as an already placed instance being edited. Almost every property routes reads and
 * writes to Instance when it exists and otherwise to the variant that Product marks as selected.
 * The static ViewModel, IsAutoCad and AllProductsModels are shared by every row. The UserCode and
 * symbol setters use AllProductsModels to copy a value to each row with the same FamilyId. Height
 * levels come from the product geometry through QmodelService, and the offsets cached by those
 * getters are what SetHeightLevel subtracts, so those getters must be read first.
 * SetPreSelectedSystems picks the initial ventilation and pipe systems from SystemsByType and the
 * ViewModel lists, honouring PreSelectedSystems.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using static BelviLix.Plugins.Utils;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Converters;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using static BelviLix.Plugins.MagiDefines;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Extensions;

namespace BelviLix.Plugins.Application.ViewModels
{
  /// <summary>
  /// Row view model for one product. Mode is decided by Instance: null means a new product whose
  /// values live on the selected AirDevice variant, non-null means an existing placement whose
  /// values live on the instance.
  /// </summary>
  public class ProductModelNew : BrivoLin.ViewModels.VMBase
  {
    #region Fields
    /// <summary>
    /// Shared by all rows. SetPreSelectedSystems reads its CoolingSystems, ReturnCoolingSystems,
    /// HeatingSystems and ReturnHeatingSystems lists, so it must be assigned before that method
    /// runs for a cooling or heating device.
    /// </summary>
    public static InsertProductsViewModelNew ViewModel;
    /// <summary>
    /// When true, SetPreSelectedSystems skips the cooling and heating return systems.
    /// GetSelectedSystem then also falls back to the first listed system for a specific pipe type,
    /// not only for All.
    /// </summary>
    public static bool IsAutoCad { get; set; }
    /// <summary>
    /// Every row model of the dialog. Setters for UserCode and the symbol properties copy their
    /// value to each listed model whose Instance has the same FamilyId. When this is null, that
    /// copying is skipped.
    /// </summary>
    public static List<ProductModelNew> AllProductsModels;

    public PlatformSettings Settings { get; set; }
    public bool IsSelected { get; set; }
    public ProductInstance Instance { get;  set; }
    public ProductInstance OrigInstance { get; set; }
    public AirDevice Product { get; set; }
    public string ProductCode { get; set; }
    public string VariantCode { get; set; }
    public string OrigVariantCode { get; set; }
    public List<AirDeviceVariant> Variants => Product.Variants;

    /// <summary>
    /// The getter, in edit mode, finds the variant whose ID equals Instance.VariantId, and
    /// otherwise asks Product for its selected variant. The setter matches by ProductCode, clears
    /// Selected on every variant and marks the match with "1". An unmatched code leaves the
    /// selection as it was. Only an Airflow change is notified.
    /// </summary>
    public ProductVariant SelectedVariant { get { return Instance != null ? Product.Variants.Find(vari => vari.ID == Instance.VariantId) : Product.GetSelectedVariant(); } set { var newVariant = Product.Variants.Find(vari => vari.ProductCode == value.ProductCode); if (newVariant != null) { Product.Variants.ForEach(vari => vari.Selected = ""); newVariant.Selected = "1"; NotifyPropertyChanged("Airflow"); } } }
    /// <summary>
    /// The variant of an existing instance cannot be changed. A new product shows the combo only
    /// when it has two or more variants.
    /// </summary>
    public bool VariantComboEnabled => (Instance != null) ? false : Product.Variants.Count > 1;

    public string SpaceName { get; set; }
    public string OperationType { get; set; }
    /// <summary>
    /// Reads false when there is no instance. Writes are dropped in that case.
    /// </summary>
    public bool OperationWanted { get { return Instance?.CanExecuteOperation == true; } set { if (Instance != null) Instance.CanExecuteOperation = value; } }

    /// <summary>
    /// The stored value is always in liters per second. When Settings is present, the value shown
    /// and entered is converted to and from Settings.AirFlowUnit. With Settings null, entering 50
    /// stores 50 unchanged.
    /// </summary>
    public float Airflow
    {
      get
      {
        // In edit mode the instance airflow is used, and the variants are not consulted.
        var airDeviceInstance = Instance as AirDeviceInstance;
        if (airDeviceInstance != null) // editing instance
        {
          if (Settings == null) return (float)airDeviceInstance.AirFlow;
          else
          {
            return UnitConverter.LitersPerSecondToTargetUnit(
                (float)airDeviceInstance.AirFlow, Settings.AirFlowUnit.Value);
          }
        }
        else 
        {
          if (Settings == null) 
          {
            // With no Settings, the selected variant is reached by index instead of through
            // GetSelectedVariant.
            return Product.Variants[Product.GetSelectedVariantIndex()].AirFlow;
          }
          else 
          {
            var airFlow = Product.GetSelectedVariant().AirFlow;            
            return UnitConverter.LitersPerSecondToTargetUnit(airFlow, Settings.AirFlowUnit.Value);
          }
        }
      }
      set
      {
        // Convert the entered value back to liters per second so the stored field keeps one unit
        // whatever the display unit is.
        var tempValue = value;
        if (Settings != null) tempValue = UnitConverter.UnitToLitersPerSecond(value, Settings.AirFlowUnit.Value);

        var airDeviceInstance = Instance as AirDeviceInstance;
        if (airDeviceInstance != null)
          airDeviceInstance.AirFlow = tempValue;
        else
          Product.GetSelectedVariant().AirFlow = tempValue;
      }
    }

    public string UserCode { 
      get 
      { 
        if (Instance != null)
          return Instance.UserCode; // read UserCode if edit mode   
        else
          return Product.GetSelectedVariant().UserCode;
      } 
      set 
      {
        // In edit mode the code is written to the instance and to its own variant. It is then
        // pushed to every row of the same family, and each of those rows is notified so its field
        // refreshes.
        if (Instance != null)
        {
          Instance.UserCode = value; 
          var selVariant = Product.GetVariantById(Instance.VariantId);
          if (selVariant != null) selVariant.UserCode = value;
          if (AllProductsModels != null)
          {
            // The predicate reads model.Instance, so each listed model needs a non-null Instance
            // when this runs.
            var prods = AllProductsModels.FindAll(
              model => model.Instance.FamilyId == Instance.FamilyId);

            foreach (var prod in prods)
            {
              prod.Instance.UserCode = Instance.UserCode;
              prod.NotifyPropertyChanged("UserCode");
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
        // In Revit with MC, the code is locked whenever adding to the MC dataset is disabled.
        // Otherwise only an UPDATE instance is locked; UPDATE_2 still allows editing here, whereas
        // AddToMcDataSetEnabled blocks both.
        if (Settings != null && Settings.IsRevitWithMc && !AddToMcDataSetEnabled) return false;
        else if (Instance != null)
        {
          return ((Instance.Operation != ProductInstance.OperationType.UPDATE));
        }
        else
          return true;
      }
    }

    public bool AddToMcDataset
    {
      get { return Product.AddtoMcDataSet; }
      set { Product.AddtoMcDataSet = value;}
    }

    public bool AddToMcDataSetEnabled { 
      get { 
        // Disabled for instances being updated (UPDATE or UPDATE_2), and for any product whose RFA
        // family already exists.
        if (Instance != null && (Instance.Operation == ProductInstance.OperationType.UPDATE
          || Instance.Operation == ProductInstance.OperationType.UPDATE_2)) return false;
        else
        {
          if (Product.RfaFamilyExists) return false;
          else return true;
        }                      
      } 
    }

    /// <summary>
    /// Rounded with Math.Round, whose default midpoint rule is to even, so 1234.5 shows as 1234.
    /// The sources are tried in order: the beam instance, then a beam variant, then a fan coil
    /// variant, and 0 otherwise. A result of 0 makes IsCoolingDevice false.
    /// </summary>
    public double CoolingPower
    {
      get
      {
        if (Instance is ClimateBeamInstance) return Math.Round(((ClimateBeamInstance)Instance).CoolingPower);
        else
        {
          var beam = Product.GetSelectedVariant() as ClimateBeamVariant;
          if (beam != null) return Math.Round(beam.CoolingPower);
          else
          {
            var fanCoil = Product.GetSelectedVariant() as FanCoilVariant;
            if (fanCoil != null) return Math.Round(fanCoil.CoolingPower);
            else return 0;
          }
        }
      }
      // Writes both the beam instance and the beam variant when they exist. Fan coil variants are
      // not written by this setter.
      set
      {
        var beamInstance = Instance as ClimateBeamInstance;
        if (beamInstance != null) beamInstance.CoolingPower = value;
        var beam = Product.GetSelectedVariant() as ClimateBeamVariant;
        if (beam != null) beam.CoolingPower = value;
      }
    }

    public double HeatingPower
    {
      get
      {
        // The instance value is returned unrounded, while both variant branches below round it.
        if (Instance is ClimateBeamInstance) return ((ClimateBeamInstance)Instance).HeatingPower;
        else
        {
          var beam = Product.GetSelectedVariant() as ClimateBeamVariant;
          if (beam != null) return Math.Round(beam.HeatingPower);
          else
          {
            var fanCoil = Product.GetSelectedVariant() as FanCoilVariant;
            if (fanCoil != null) return Math.Round(fanCoil.HeatingPower);
            else return 0;
          }
        }
      }
      set
      {
        var beamInstance = Instance as ClimateBeamInstance;
        if (beamInstance != null) beamInstance.HeatingPower = value;
        var beam = Product.GetSelectedVariant() as ClimateBeamVariant;
        if (beam != null) beam.HeatingPower = value;
      }
    }

    /// <summary>
    /// Height of the product's insertion point: the instance Z coordinate in edit mode, or the
    /// variant Offset for a new product.
    /// </summary>
    public float HeightLevel
    {
      get
      {
        if (Instance != null)
        {
          return (float)Instance.Position.Z;
        }
        else
          return Product.GetSelectedVariant().Offset;
      }
      set
      {
        if (Instance != null)
        {
          // Point3D is a struct, so a new point is built that keeps X and Y and replaces only Z.
          Instance.Position = new System.Windows.Media.Media3D.Point3D(Instance.Position.X, Instance.Position.Y, value);
        }
        else
        {
          Product.GetSelectedVariant().Offset = value;
        }
      }
    }

    /// <summary>
    /// Offsets of the model's lowest point, highest point and first ventilation port relative to
    /// HeightLevel. They are filled lazily by the getters below and used by SetHeightLevel. A value
    /// of 0 doubles as "not yet computed".
    /// </summary>
    private double relativeTopLevel = 0;
    private double relativeBottomLevel = 0;
    private double relativeConnectionLevel = 0;

    /// <summary>
    /// On the first read, builds a QmodelService from the model stream and the variant geometry
    /// parameters. GetPartMinAndMaxLevel fills both the bottom and top offsets by ref. If it fails,
    /// 0 is returned. Example: HeightLevel 2.5 with a bottom offset of -0.3 gives 2.2. A model
    /// whose real bottom offset is 0 is recomputed on every read.
    /// </summary>
    public float BottomHeightLevel
    {
      get
      {
        if (relativeBottomLevel == 0)
        {
          QmodelService s = new QmodelService(Product.GetModelStream(), SelectedVariant.GeometryModelParams);

          if (s.GetPartMinAndMaxLevel(ref relativeBottomLevel, ref relativeTopLevel))
          {
            return HeightLevel + (float)relativeBottomLevel;
          }
        }
        else
        {
          return HeightLevel + (float)relativeBottomLevel;
        }

        return 0;
      }
    }

    /// <summary>
    /// Same lazy scheme as BottomHeightLevel. Reading either getter caches both offsets, unless an
    /// offset is itself 0, in which case it is recomputed.
    /// </summary>
    public float TopHeightLevel
    {
      get
      {
        if (relativeTopLevel == 0)
        {
          QmodelService s = new QmodelService(Product.GetModelStream(), SelectedVariant.GeometryModelParams);

          if (s.GetPartMinAndMaxLevel(ref relativeBottomLevel, ref relativeTopLevel))
          {
            return HeightLevel + (float)relativeTopLevel;
          }
        }
        else
        {
          return HeightLevel + (float)relativeTopLevel;
        }

        return 0;
      }
    }

    /// <summary>
    /// Not cached: the model is loaded on every read, and the Z of the first ventilation port is
    /// stored for SetHeightLevel. With no ports the result is 0, and relativeConnectionLevel keeps
    /// its previous value.
    /// </summary>
    public float ConnectionHeightLevel
    {
      get
      {
        QmodelService s = new QmodelService(Product.GetModelStream(), SelectedVariant.GeometryModelParams);
        var ventConnectionPorts = s.GetVentilationConnectionPorts();

        if (ventConnectionPorts.Count > 0)
        {
          relativeConnectionLevel = ventConnectionPorts[0].Position.Z;
          return HeightLevel + (float)relativeConnectionLevel;
        }

        return 0;        
      }
    }

    /// <summary>
    /// All candidate ventilation systems. SystemsByType filters this list, and SelectedSystem
    /// resolves IDs against it.
    /// </summary>
    public List<BelviLixProjectSystem> Systems { get; set; }
    public List<BelviLixProjectSystem> PipingSystems { get; set; } = new List<BelviLixProjectSystem>();
    public List<BelviLixProjectSystem> PreSelectedSystems { get; set; }
    /// <summary>
    /// Always includes systems of type Unknown, followed by those matching the product class. A
    /// cooling beam with dimension data gets supply and extract systems, plus an unnamed Unknown
    /// dummy appended at the end. A fan coil with dimension data gets supply systems. Fire dampers,
    /// flow dampers and silencers return a single dummy and never read Systems. Any other class,
    /// fans included, gets only Unknown systems.
    /// </summary>
    public List<BelviLixProjectSystem> SystemsByType
    {
      get
      {
        var haveActiveSystems = false;
        var searchableSystems = new List<EWA_SystemType> { EWA_SystemType.SYSTEM_Unknown };

        switch (Product.Class)
        {
          case Utils.DallasType.SupplyType: searchableSystems.Add(EWA_SystemType.SYSTEM_Supply); break;
          case Utils.DallasType.ExtractType: searchableSystems.Add(EWA_SystemType.SYSTEM_Extract); break;
          case Utils.DallasType.ExhaustType: searchableSystems.Add(EWA_SystemType.SYSTEM_Exhaust); break;
          case Utils.DallasType.OutdoorType: searchableSystems.Add(EWA_SystemType.SYSTEM_Intake); break;
          case Utils.DallasType.CoolingBeamType:
            {
              if (Product.AirDeviceDimData != null)
              {
                searchableSystems.Add(EWA_SystemType.SYSTEM_Supply);
                searchableSystems.Add(EWA_SystemType.SYSTEM_Extract);
                haveActiveSystems = true;
              }
              break;
            }
          case Utils.DallasType.FancoilUnitType:
            if (Product.AirDeviceDimData != null) searchableSystems.Add(EWA_SystemType.SYSTEM_Supply);
            break;
          case Utils.DallasType.FireDamperType: case Utils.DallasType.FlowDamperType: case Utils.DallasType.SilencerType:
            return new List<BelviLixProjectSystem> { BelviLixProjectSystem.DummySystem("", EWA_SystemType.SYSTEM_Unknown, Utils.PipeSystemType.NONE) };
        }

        var tempSystems = new List<BelviLixProjectSystem>();
        foreach (EWA_SystemType systemType in searchableSystems)
        {
          // Systems must be non-null here for every class that reaches this loop.
          tempSystems.AddRange(Systems.FindAll(sys => sys.SystemTypeID == systemType));
        }

        if (haveActiveSystems)
        {
          tempSystems.Add(BelviLixProjectSystem.DummySystem("", EWA_SystemType.SYSTEM_Unknown, Utils.PipeSystemType.NONE));
        }                

        return tempSystems;
      }
    }
    public List<BelviLixProjectSystem> DrainageSystems { get; set; } = new List<BelviLixProjectSystem>();

    /// <summary>
    /// Derived from CoolingPower. A product with neither a beam variant nor a fan coil variant is
    /// never a cooling device.
    /// </summary>
    public bool IsCoolingDevice { get => CoolingPower > 0; }

    public bool IsHeatingDevice { get => HeatingPower > 0; }

    /// <summary>
    /// True only for fan coil products whose selected variant reports a cooling feature.
    /// </summary>
    public bool HasDrainage
    {
      get
      {
        if (!(Product is FanCoil)) return false;
        FanCoilVariant fc = Product.GetSelectedVariant() as FanCoilVariant;
        return fc != null && fc.HasCoolingFeature();
      }
    }
    public bool HeightLevelReadOnly { get => Instance != null; }

    public BelviLixProjectSystem SelectedSystem 
    {
      get
      {
        // An ID that is missing from Systems resolves to null. The same is true of an empty
        // variant ID.
        if (Instance != null)
        {
          return Instance.SystemId == null ? null : Systems.Find(system => system.ID == Instance.SystemId);
        }
        else
        {
          string systemId = Product.GetSelectedVariant().SystemId;
          return string.IsNullOrEmpty(systemId) ? null : Systems.Find(system => system.ID == systemId);
        }
      }
      set
      {
        // A null value is ignored, so the selection cannot be cleared through this setter. A
        // notification is raised only when a value is actually stored.
        if (value != null)
        {
          if (Instance != null) Instance.SystemId = value.ID;
          else Product.GetSelectedVariant().SystemId = value.ID;

          NotifyPropertyChanged("SelectedSystem");
        }
      }
    }

    public BelviLixProjectSystem SelectedCoolingSystem
    {
      get
      {
        // In edit mode only a ClimateBeamInstance carries pipe systems. A new product reads the
        // selected beam or fan coil variant.
        if (Instance != null)
        {
          if (Instance is ClimateBeamInstance)
            return ((ClimateBeamInstance)Instance).CoolingSystem;
          else
            return null;
        }
        else
          return GetSelectedPipeSystem(EWA_SystemType.SYSTEM_CoolingSupply, true);
      }
      set
      {
        if (Instance is ClimateBeamInstance)
          ((ClimateBeamInstance)Instance).CoolingSystem = value;
        else
          SetSelectedPipeSystem(value, EWA_SystemType.SYSTEM_CoolingSupply, true);

        NotifyPropertyChanged("SelectedCoolingSystem");
      }
    }

    public BelviLixProjectSystem SelectedCoolingRetSystem
    {
      get
      {
        if (Instance != null)
        {
          if (Instance is ClimateBeamInstance)
            return ((ClimateBeamInstance)Instance).CoolinRetSystem;
          else
            return null;
        }
        else
          return GetSelectedPipeSystem(EWA_SystemType.SYSTEM_CoolingReturn, true);
      }
      set
      {
        if (Instance is ClimateBeamInstance)
          ((ClimateBeamInstance)Instance).CoolinRetSystem = value;
        else
          SetSelectedPipeSystem(value, EWA_SystemType.SYSTEM_CoolingReturn, true);

        NotifyPropertyChanged("SelectedCoolingRetSystem");
      }
    }

    /// <summary>
    /// The heating getters and setters reuse the CoolingSupply and CoolingReturn enum values as
    /// supply and return selectors. Passing cooling=false makes GetSelectedPipeSystem and
    /// SetSelectedPipeSystem pick the heating members.
    /// </summary>
    public BelviLixProjectSystem SelectedHeatingSystem
    {
      get
      {
        if (Instance != null)
        {
          if (Instance is ClimateBeamInstance)
            return ((ClimateBeamInstance)Instance).HeatingSystem;
          else
            return null;
        }
        else
          return GetSelectedPipeSystem(EWA_SystemType.SYSTEM_CoolingSupply, false);
      }
      set
      {
        if (Instance is ClimateBeamInstance)
          ((ClimateBeamInstance)Instance).HeatingSystem = value;
        else
          SetSelectedPipeSystem(value, EWA_SystemType.SYSTEM_CoolingSupply, false);

        NotifyPropertyChanged("SelectedHeatingSystem");
      }
    }

    public BelviLixProjectSystem SelectedHeatingRetSystem
    {
      get
      {
        if (Instance != null)
        {
          if (Instance is ClimateBeamInstance)
            return ((ClimateBeamInstance)Instance).HeatingRetSystem;
          else
            return null;
        }
        else
          return GetSelectedPipeSystem(EWA_SystemType.SYSTEM_CoolingReturn, false);
      }
      set
      {
        if (Instance is ClimateBeamInstance)
          ((ClimateBeamInstance)Instance).HeatingRetSystem = value;
        else
          SetSelectedPipeSystem(value, EWA_SystemType.SYSTEM_CoolingReturn, false);

        NotifyPropertyChanged("SelectedHeatingRetSystem");
      }
    }

    public double CoolingSysSpecificHeatCapacity
    {
      get
      {
        // A stored value approximately equal to 0 is overwritten with 4.186 on the system itself,
        // so reading this getter can change that system. When there is no system, 4.186 is
        // returned without storing anything.
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).CoolingSystem != null)
        {
          if (((ClimateBeamInstance)Instance).CoolingSystem.SpecificHeatCapacity.IsApproximatelyEqualTo(0))
            ((ClimateBeamInstance)Instance).CoolingSystem.SpecificHeatCapacity = 4.186;

          return ((ClimateBeamInstance)Instance).CoolingSystem.SpecificHeatCapacity;
        }
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.CoolingSupplySystem != null)
          {
            if (beam.CoolingSupplySystem.SpecificHeatCapacity.IsApproximatelyEqualTo(0))
              beam.CoolingSupplySystem.SpecificHeatCapacity = 4.186;

            return beam.CoolingSupplySystem.SpecificHeatCapacity;
          }
          else
            return 4.186;
        }
      }
      set
      {
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).CoolingSystem != null)
          ((ClimateBeamInstance)Instance).CoolingSystem.SpecificHeatCapacity = value;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.CoolingSupplySystem != null)
            beam.CoolingSupplySystem.SpecificHeatCapacity = value;
        }
      }
    }

    public double CoolingRetSysSpecificHeatCapacity
    {
      get
      {
        // Same default rule as the cooling supply capacity, applied to the cooling return system.
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).CoolinRetSystem != null)
        {
          if (((ClimateBeamInstance)Instance).CoolinRetSystem.SpecificHeatCapacity.IsApproximatelyEqualTo(0))
            ((ClimateBeamInstance)Instance).CoolinRetSystem.SpecificHeatCapacity = 4.186;

          return ((ClimateBeamInstance)Instance).CoolinRetSystem.SpecificHeatCapacity;
        }
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.CoolingReturnSystem != null)
          {
            if (beam.CoolingReturnSystem.SpecificHeatCapacity.IsApproximatelyEqualTo(0))
              beam.CoolingReturnSystem.SpecificHeatCapacity = 4.186;

            return beam.CoolingReturnSystem.SpecificHeatCapacity;
          }
          else
            return 4.186;
        }
      }
      set
      {
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).CoolinRetSystem != null)
          ((ClimateBeamInstance)Instance).CoolinRetSystem.SpecificHeatCapacity = value;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.CoolingReturnSystem != null)
            beam.CoolingReturnSystem.SpecificHeatCapacity = value;
        }
      }
    }

    public double HeatingSysSpecificHeatCapacity
    {
      get
      {
        // Unlike the cooling capacities, a stored 0 is returned as is. The 4.186 default applies
        // only when no heating system exists.
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).HeatingSystem != null)
          return ((ClimateBeamInstance)Instance).HeatingSystem.SpecificHeatCapacity;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.HeatingSupplySystem != null)
            return beam.HeatingSupplySystem.SpecificHeatCapacity;
          else
            return 4.186;
        }
      }
      set
      {
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).HeatingSystem != null)
          ((ClimateBeamInstance)Instance).HeatingSystem.SpecificHeatCapacity = value;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.HeatingSupplySystem != null)
            beam.HeatingSupplySystem.SpecificHeatCapacity = value;
        }
      }
    }

    public double HeatingRetSysSpecificHeatCapacity
    {
      get
      {
        // Same rule as the heating supply capacity, applied to the heating return system.
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).HeatingRetSystem != null)
          return ((ClimateBeamInstance)Instance).HeatingRetSystem.SpecificHeatCapacity;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.HeatingReturnSystem != null)
            return beam.HeatingReturnSystem.SpecificHeatCapacity;
          else
            return 4.186;
        }
      }
      set
      {
        if (Instance is ClimateBeamInstance && ((ClimateBeamInstance)Instance).HeatingRetSystem != null)
          ((ClimateBeamInstance)Instance).HeatingRetSystem.SpecificHeatCapacity = value;
        else
        {
          ClimateBeamVariant beam = SelectedVariant as ClimateBeamVariant;
          if (beam != null && beam.HeatingReturnSystem != null)
            beam.HeatingReturnSystem.SpecificHeatCapacity = value;
        }
      }
    }

    public BelviLixProjectSystem SelectedDrainageSystem
    {
      get
      {
        // Always read from the selected variant, even in edit mode, and resolved against
        // DrainageSystems. The setter ignores null in the same way as SelectedSystem.
        string systemId = Product.GetSelectedVariant().DrainageSystemId;
        return string.IsNullOrEmpty(systemId) ? null : DrainageSystems.Find(system => system.ID == systemId);
      }
      set
      {
        if (value != null)
        {
          Product.GetSelectedVariant().DrainageSystemId = value.ID;
          NotifyPropertyChanged("SelectedDrainageSystem");
        }
      }
    }

    /// <summary>
    /// Set by GetSelectedSystem when a pre-selected system of that pipe type is matched. Nothing in
    /// this class clears them.
    /// </summary>
    public bool CoolingSystemSelectionLocked { get; set; }
    public bool HeatingSystemSelectionLocked { get; set; }
    public bool CoolingReturnSystemSelectionLocked { get; set; }
    public bool HeatingReturnSystemSelectionLocked { get; set; }

    public bool SymbolButtonEnabled
    {
      get
      {
        // Cooling beams never allow a symbol choice. A new product follows AllowSymbolSelection.
        // An existing instance allows it only when its operation is ADD.
        if (Product.Class != Utils.DallasType.CoolingBeamType)
        {
          if (Instance == null)
          {
            return Product.AllowSymbolSelection;
          }
          else
          {
            if (Product.AllowSymbolSelection)
            {
              return Instance.Operation == ProductInstance.OperationType.ADD;
            }
            else
            {
              return false;
            }
          }
        }
        else
        {
          return false;
        }
      }
    }

    public bool AdditionalSymbolSupported
    {
      get
      {
        // Limited to supply, extract, exhaust, outdoor and cooling beam classes. Unlike
        // SymbolButtonEnabled, this includes cooling beams. Within those classes the same
        // new-product and ADD rules apply.
        if (Product.Class != Utils.DallasType.SupplyType && Product.Class != Utils.DallasType.ExtractType
            && Product.Class != Utils.DallasType.ExhaustType && Product.Class != Utils.DallasType.OutdoorType
            && Product.Class != Utils.DallasType.CoolingBeamType) return false;

        else if (Instance == null) return Product.AllowSymbolSelection;
        else if (Product.AllowSymbolSelection) return Instance.Operation == ProductInstance.OperationType.ADD;

        return false;
      }
    }

    public string SymbolId
    {
      get => Product.Symbol2D.Id;
      // The value is written to this product and then to the Product of every row in the same
      // family. When AllProductsModels is set, this row's Instance is read for its FamilyId.
      set
      {
        Product.Symbol2D.Id = value;

        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.Symbol2D.Id = value);
      }
    }

    public string AdditionalSymbolId
    {
      get { return Product.AdditionalSymbol2D.Id; }
      set
      {
        Product.AdditionalSymbol2D.Id = value;

        // Additionally returns early when the list holds one row or none.
        if (AllProductsModels == null || AllProductsModels.Count <= 1) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.AdditionalSymbol2D.Id = value);
      }
    }

    public string Symbol2dRfaFilename
    {
      get { return Product.Symbol2D.RfaFilename; }
      set
      {
        Product.Symbol2D.RfaFilename = value;

        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.Symbol2D.RfaFilename = value);
      }
    }

    public string AdditionalSymbol2dRfaFilename
    {
      get => Product.AdditionalSymbol2D.RfaFilename; 
      set
      {
        Product.AdditionalSymbol2D.RfaFilename = value;

        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.AdditionalSymbol2D.RfaFilename = value);
      }
    }

    public string SymbolSeriesId
    {
      get => Product.Symbol2D.SeriesId;
      set
      {
        Product.Symbol2D.SeriesId = value;

        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.Symbol2D.SeriesId = value);
      }
    }

    public string AdditionalSymbolSeriesId
    {
      get => Product.AdditionalSymbol2D.SeriesId; 
      set
      {
        Product.AdditionalSymbol2D.SeriesId = value;

        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.Product.AdditionalSymbol2D.SeriesId = value);
      }
    }

    /// <summary>
    /// Backing fields for the symbol previews. Their setters write them directly on rows of the
    /// same family.
    /// </summary>
    private BitmapImage symbolImage;
    private BitmapImage additionalSymbolImage;

    public BitmapImage SymbolImage
    {
      get => symbolImage;
      // Other rows receive the image through their backing field, and no NotifyPropertyChanged is
      // raised for them or for this row.
      set
      {
        symbolImage = value;
        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.symbolImage = value);
      }
    }

    public BitmapImage AdditionalSymbolImage
    {
      get => additionalSymbolImage;
      set
      {
        additionalSymbolImage = value;
        if (AllProductsModels == null) return;
        var prods = AllProductsModels.FindAll(
          model => model.Instance.FamilyId == Instance.FamilyId);

        prods.ForEach(prod => prod.additionalSymbolImage = value);
      }
    }

    /// <summary>
    /// These pass straight through to Product and are not copied to other rows of the family.
    /// </summary>
    public byte[] SymbolModelData { get => Product.Symbol2D.GmModelData; set => Product.Symbol2D.GmModelData = value; }

    public byte[] AdditionalSymbolModelData { get => Product.AdditionalSymbol2D.GmModelData; set => Product.AdditionalSymbol2D.GmModelData = value; }

    public string SymbolDescription { get => Product.Symbol2D.Description; set => Product.Symbol2D.Description = value; }

    public string AdditionalSymbolDescription { get => Product.AdditionalSymbol2D.Description; set => Product.AdditionalSymbol2D.Description = value; }

    public int SymbolSize { get => Product.SymbolSize; set => Product.SymbolSize = value; }

    public string ClassName { get => Product.Class; }

    /// <summary>
    /// Null for a new product, which has no instance.
    /// </summary>
    public string Mark { get => Instance?.Mark; }
    #endregion

    #region Methods

    /// <summary>
    /// Turns an absolute level of the chosen reference point into HeightLevel by subtracting the
    /// cached offset. Example: level 3.0 based on BottomHeightLevel with an offset of -0.2 sets
    /// HeightLevel to 3.2. The offset is only filled after the matching getter has been read;
    /// before that 0 is subtracted. An unknown basedOnLevel string changes nothing.
    /// </summary>
    public void SetHeightLevel(double level, string basedOnLevel)
    {
      switch (basedOnLevel)
      {
        case "BottomHeightLevel":          
          HeightLevel = (float)(level - relativeBottomLevel);
          break;
        case "TopHeightLevel":
          HeightLevel = (float)(level - relativeTopLevel);
          break;
        case "ConnectionHeightLevel":
          HeightLevel = (float)(level - relativeConnectionLevel);
          break;
      }           
    }

    /// <summary>
    /// The ventilation system is set first, then cooling supply and return, then heating supply and
    /// return. An UPDATE instance restores its stored IDs, and that path casts Instance to
    /// AirDeviceInstance. A new product or an ADD instance chooses through GetSelectedSystem. For
    /// other operations the pipe systems are left untouched. An ID that is not found yields null,
    /// which the pipe setters store.
    /// </summary>
    public void SetPreSelectedSystems()
    {
      if (Instance != null && Instance.Operation == ProductInstance.OperationType.UPDATE)
        SelectedSystem = SystemsByType.Find(sys => sys.ID == ((AirDeviceInstance)Instance).SystemId);
      else
        SelectedSystem = GetSelectedSystem(SystemsByType, PluginSystemTypes.All);

      if (IsCoolingDevice)
      {
        // The null-conditional gives a null ID when no system is stored. Find then matches only a
        // listed system whose own ID is null.
        if (Instance is ClimateBeamInstance && Instance.Operation == ProductInstance.OperationType.UPDATE)
          SelectedCoolingSystem = ViewModel.CoolingSystems.Find(sys => sys.ID == ((ClimateBeamInstance)Instance).CoolingSystem?.ID);
        else if (Instance == null || Instance.Operation == ProductInstance.OperationType.ADD)
          SelectedCoolingSystem = GetSelectedSystem(ViewModel.CoolingSystems, PluginSystemTypes.CoolingSupply);
      }

      // Return systems are not chosen in AutoCAD.
      if (IsCoolingDevice && !IsAutoCad)
      {
        if (Instance is ClimateBeamInstance && Instance.Operation == ProductInstance.OperationType.UPDATE)
          SelectedCoolingRetSystem = ViewModel.ReturnCoolingSystems.Find(sys => sys.ID == ((ClimateBeamInstance)Instance).CoolinRetSystem?.ID);
        else if (Instance == null || Instance.Operation == ProductInstance.OperationType.ADD)
          SelectedCoolingRetSystem = GetSelectedSystem(ViewModel.ReturnCoolingSystems, PluginSystemTypes.CoolingReturn);
      }

      if (IsHeatingDevice)
      {
        if (Instance is ClimateBeamInstance && Instance.Operation == ProductInstance.OperationType.UPDATE)
          SelectedHeatingSystem = ViewModel.HeatingSystems.Find(sys => sys.ID == ((ClimateBeamInstance)Instance).HeatingSystem?.ID);
        else if (Instance == null || Instance.Operation == ProductInstance.OperationType.ADD)
          SelectedHeatingSystem = GetSelectedSystem(ViewModel.HeatingSystems, PluginSystemTypes.HeatingSupply);
      }

      if (IsHeatingDevice && !IsAutoCad)
      {
        if (Instance is ClimateBeamInstance && Instance.Operation == ProductInstance.OperationType.UPDATE)
          SelectedHeatingRetSystem = ViewModel.ReturnHeatingSystems.Find(sys => sys.ID == ((ClimateBeamInstance)Instance).HeatingRetSystem?.ID);
        if (Instance == null || Instance.Operation == ProductInstance.OperationType.ADD)
          SelectedHeatingRetSystem = GetSelectedSystem(ViewModel.ReturnHeatingSystems, PluginSystemTypes.HeatingReturn);
      }
    }

    /// <summary>
    /// True for air terminals, cooling beams and fan coils that have dimension data, and for fans
    /// that serve more than one system. False for dampers, silencers, single-system fans and any
    /// other class.
    /// </summary>
    internal bool EnableVentilationSystems()
    {
      switch (Product.Class)
      {
        case Utils.DallasType.SupplyType:
        case Utils.DallasType.ExtractType:
        case Utils.DallasType.ExhaustType:
        case Utils.DallasType.OutdoorType:
        case Utils.DallasType.CoolingBeamType:
        case Utils.DallasType.FancoilUnitType:
          // if aird has not dimension data then donot try to connect aird
          if (Product.AirDeviceDimData == null) return false;
          return true;
        case Utils.DallasType.FireDamperType: case Utils.DallasType.FlowDamperType: case Utils.DallasType.SilencerType:
          return false;
        case Utils.DallasType.FanType:
          if (Product.IsFanForOneSystem()) return false; // Fan for one system, for example extraction ventilator
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// With no PreSelectedSystems, returns the first entry only for All or in AutoCAD, and null
    /// otherwise. With them, scans systems in order and returns the first whose ID matches a
    /// non-null pre-selected entry of the requested type, or of any type for All, locking that pipe
    /// type. Example: systems [A, B], B pre-selected as CoolingSupply, request CoolingSupply
    /// returns B and sets CoolingSystemSelectionLocked. With no match, the first system is
    /// returned, or null for an empty list.
    /// </summary>
    private BelviLixProjectSystem GetSelectedSystem(List<BelviLixProjectSystem> systems, PluginSystemTypes sysType = PluginSystemTypes.All)
    {
      if (PreSelectedSystems == null)
      {
        if (IsAutoCad || sysType == PluginSystemTypes.All)
          return systems.Count > 0 ? systems.First() : null;
        return null;
      }
      else
      {
        foreach (var system in systems)
        {
          foreach (var selSys in PreSelectedSystems)
          {
            if (selSys != null)
            {
              if (system.ID == selSys.ID && (sysType == PluginSystemTypes.All || selSys.PluginSystemType == sysType))
              {
                if (sysType == PluginSystemTypes.CoolingSupply) CoolingSystemSelectionLocked = true;
                else if (sysType == PluginSystemTypes.CoolingReturn) CoolingReturnSystemSelectionLocked = true;
                else if (sysType == PluginSystemTypes.HeatingSupply) HeatingSystemSelectionLocked = true;
                else if (sysType == PluginSystemTypes.HeatingReturn) HeatingReturnSystemSelectionLocked = true;

                return system;
              }
            }
          }
        }
        return systems?.Count > 0 ? systems.First() : null;        
      }
    }

    /// <summary>
    /// sysType selects supply or return, and cooling selects the cooling or heating member. A beam
    /// variant is checked before a fan coil variant. Any other sysType, or any other variant kind,
    /// yields null.
    /// </summary>
    private BelviLixProjectSystem GetSelectedPipeSystem(EWA_SystemType sysType, bool cooling)
    {
      ClimateBeamVariant beam = Product.GetSelectedVariant() as ClimateBeamVariant;
      if (beam != null)
      {
        switch (sysType)
        {
          case EWA_SystemType.SYSTEM_CoolingSupply:
            return cooling ? beam.CoolingSupplySystem : beam.HeatingSupplySystem;
          case EWA_SystemType.SYSTEM_CoolingReturn:
            return cooling ? beam.CoolingReturnSystem : beam.HeatingReturnSystem;
        }
      }

      FanCoilVariant fanCoil = Product.GetSelectedVariant() as FanCoilVariant;
      if (fanCoil != null)
      {
        switch (sysType)
        {
          case EWA_SystemType.SYSTEM_CoolingSupply:
            return cooling ? fanCoil.CoolingSupplySystem : fanCoil.HeatingSupplySystem;
          case EWA_SystemType.SYSTEM_CoolingReturn:
            return cooling ? fanCoil.CoolingReturnSystem : fanCoil.HeatingReturnSystem;
        }
      }

      return null;
    }

    /// <summary>
    /// Mirrors GetSelectedPipeSystem for writing. Other sysType values, or a variant that is
    /// neither a beam nor a fan coil, store nothing.
    /// </summary>
    private void SetSelectedPipeSystem(BelviLixProjectSystem system, EWA_SystemType sysType, bool cooling)
    {
      ClimateBeamVariant beam = Product.GetSelectedVariant() as ClimateBeamVariant;
      if (beam != null)
      {
        switch (sysType)
        {
          case EWA_SystemType.SYSTEM_CoolingSupply:
            if (cooling) beam.CoolingSupplySystem = system;
            else beam.HeatingSupplySystem = system;
            break;
          case EWA_SystemType.SYSTEM_CoolingReturn:
            if (cooling) beam.CoolingReturnSystem = system;
            else beam.HeatingReturnSystem = system;
            break;
        }        
      }

      FanCoilVariant fanCoil = Product.GetSelectedVariant() as FanCoilVariant;
      if (fanCoil != null)
      {
        switch (sysType)
        {
          case EWA_SystemType.SYSTEM_CoolingSupply:
            if (cooling) fanCoil.CoolingSupplySystem = system;
            else fanCoil.HeatingSupplySystem = system;
            break;
          case EWA_SystemType.SYSTEM_CoolingReturn:
            if (cooling) fanCoil.CoolingReturnSystem = system;
            else fanCoil.HeatingReturnSystem = system;
            break;
        }
      }
    }
    #endregion
  }
}
