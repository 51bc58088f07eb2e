using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using BelviLix.Plugins.CAD;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Common;
using MagiComSrv;
using Microsoft.VisualBasic;
using static BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// The plug-ins' access to the MEP CAD application's COM server (ProgId "MagiComSrv.BelviLix"):
    /// part attributes, parts created and moved through XML requests, and the project's systems,
    /// duct series and products. One instance per process.
    /// Project attributes read here (handle ""): /dwg/epjfilename (the open project file);
    /// /Project/&lt;group&gt;/System[i]/{ID, Name, UserCode, Type/ID, Usage/ID, Temp/Supply, Temp/Return,
    /// Fluid/Density (kg/m3), Fluid/SpecificHeatCapacity (kJ/(kg K); where given, the project sets it)}
    /// with the groups DuctWork, Heating, Sewer, Sprinkler and Water;
    /// /Project/DuctWork/Serie[i]/{ID, UserCode, Name, Shape/ID (1 rectangular), Size[j]/Name};
    /// /Project/ProductData/Product[i]/{QPDClass/Name, Usercode, Productfamilykey, Productkey, Hyperlink};
    /// /Project/Units/{AirFlow, LiquidFlow, LiquidPressure, LiquidTemperature}/{ID, Name};
    /// /Project/Units/SystemType[i]/ID (a pipe system type) with /Project/Units/SystemType[i]/{LiquidFlow,
    /// LiquidPressure, LiquidTemperature}/{ID, Name}, the liquid units of that system type.
    /// A part's connections: /Part/Connection[i]/{Position/WCS, Direction/WCS, Normal/WCS, ConnectedTo,
    /// DuctSize/{Shape/ID (0 round, 1 rectangular), Diameter, Width, Height}}.
    /// </summary>
    public class MagiComUtils
    {
        public enum SystemTypeName
        {
            SystemTypeDuct,
            SystemTypePipe,
            SystemTypeSewer,
            SystemTypeSprinkler,
            SystemTypeWater
        }

        private const string ProgId = "MagiComSrv.BelviLix";

        /// <summary>
        /// The first application version (YYYYMMnn) that calculates sound attenuation of
        /// connection stubs.
        /// </summary>
        private const int SoundAttenuationCalcVersion = 20180000;

        /// <summary>
        /// Binary variable that product databases and models are handed over in; it is freed
        /// after each call.
        /// </summary>
        private const int TransferBinVariable = 1;

        private static MagiComUtils instance;

        private readonly IBelviLix201104 magiCom;

        private MagiComUtils()
        {
            try
            {
                object server;
                try
                {
                    server = Marshal.GetActiveObject(ProgId);
                }
                catch (Exception)
                {
                    server = Interaction.CreateObject(ProgId);
                }
                magiCom = server as IBelviLix201104;
            }
            catch (Exception)
            {
                magiCom = null;
            }
        }

        /// <summary>
        /// The instance; while the application is not reached, each call tries again.
        /// </summary>
        public static MagiComUtils GetMagiComUtilsInstance()
        {
            if (instance == null || instance.magiCom == null)
                instance = new MagiComUtils();
            return instance;
        }

        #region Application and project

        /// <summary>
        /// The application is reached, is at least of the given version (YYYYMMnn) and has a
        /// project open in the drawing.
        /// </summary>
        public bool IsBelviLixLoaded(int version)
        {
            try
            {
                return magiCom != null && magiCom.getVersion() >= version && !string.IsNullOrEmpty(GetPartAttribute<string>("", "/dwg/epjfilename"));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// As IsBelviLixLoaded; with showMessage, tells on the command line which of the two is
        /// missing.
        /// </summary>
        public bool IsBelviLixAndProjectLoaded(int version, bool showMessage)
        {
            if (IsBelviLixLoaded(version))
                return true;
            if (showMessage)
            {
                bool applicationLoaded = magiCom != null && magiCom.getVersion() >= version;
                ACADUtils.WriteMessage(applicationLoaded
                    ? "\nNo BelviLix project is open in the drawing."
                    : $"\nBelviLix {version / 10000} or newer is not loaded.");
            }
            return false;
        }

        /// <summary>
        /// The CAD platform and versions, with the project's units where it names them, and the
        /// liquid units of each pipe system type that has its own (the general ones where it names none).
        /// </summary>
        public PlatformSettings ReadPlatformSettings()
        {
            PlatformSettings settings = new PlatformSettings
            {
                Platform = "BricsCAD",
                PlatformId = "BricsCAD",
                PlatformVersion = ACADUtils.GetCadVersionString(2),
                BelviLixVersion = magiCom == null ? string.Empty : magiCom.getVersion().ToString(CultureInfo.InvariantCulture),
                IsBricsCad = true,
                // The MEP application's DWG platform: the dialogs and web tools know it as AutoCAD.
                IsAutoCad = true
            };
            settings.AirFlowUnit = ReadUnit("AirFlow", settings.AirFlowUnit);
            settings.LiquidFlowUnit = ReadUnit("LiquidFlow", settings.LiquidFlowUnit);
            settings.LiquidPressureUnit = ReadUnit("LiquidPressure", settings.LiquidPressureUnit);
            settings.LiquidTemperatureUnit = ReadUnit("LiquidTemperature", settings.LiquidTemperatureUnit);
            int systemTypes = GetPartAttribute("", "Count(/Project/Units/SystemType)", 0);
            for (int i = 0; i < systemTypes; i++)
            {
                string units = "SystemType[" + i + "]/";
                settings.SystemTypeLiquidUnits[GetPartAttribute("", "/Project/Units/" + units + "ID", EWA_SystemType.EWAT_UNKNOWN)] = new[]
                {
                    ReadUnit(units + "LiquidFlow", settings.LiquidFlowUnit),
                    ReadUnit(units + "LiquidPressure", settings.LiquidPressureUnit),
                    ReadUnit(units + "LiquidTemperature", settings.LiquidTemperatureUnit)
                };
            }
            return settings;
        }

        /// <summary>
        /// The project's systems of one kind, in their order in the project.
        /// </summary>
        public List<BelviLixProjectSystem> GetSystems(SystemTypeName systemType)
        {
            string group = "/Project/" + SystemGroups[systemType] + "/System";
            List<BelviLixProjectSystem> systems = new List<BelviLixProjectSystem>();
            int count = GetPartAttribute("", "Count(" + group + ")", 0);
            for (int i = 0; i < count; i++)
            {
                string system = group + "[" + i + "]";
                systems.Add(new BelviLixProjectSystem
                {
                    ID = GetPartAttribute<string>("", system + "/ID"),
                    Name = GetPartAttribute("", system + "/Name", string.Empty),
                    UserCode = GetPartAttribute("", system + "/UserCode", string.Empty),
                    Index = i,
                    SystemTypeID = (EWA_SystemType)GetPartAttribute("", system + "/Type/ID", (int)EWA_SystemType.EWAT_UNKNOWN),
                    PipeSystemType = (Utils.PipeSystemType)GetPartAttribute("", system + "/Usage/ID", 0),
                    Temp1 = GetPartAttribute("", system + "/Temp/Supply", 0d),
                    Temp2 = GetPartAttribute<double?>("", system + "/Temp/Return"),
                    FluidDensity = GetPartAttribute("", system + "/Fluid/Density", 0d),
                    SpecificHeatCapacity = GetPartAttribute("", system + "/Fluid/SpecificHeatCapacity", 0d),
                    ShcValueDefineByBelviLix = GetPartAttribute<double?>("", system + "/Fluid/SpecificHeatCapacity") != null
                });
            }
            return systems;
        }

        public List<MagiProjDuctSerie> GetDuctSeries()
        {
            List<MagiProjDuctSerie> series = new List<MagiProjDuctSerie>();
            int count = GetPartAttribute("", "Count(/Project/DuctWork/Serie)", 0);
            for (int i = 0; i < count; i++)
            {
                string serie = "/Project/DuctWork/Serie[" + i + "]";
                int sizes = GetPartAttribute("", "Count(" + serie + "/Size)", 0);
                series.Add(new MagiProjDuctSerie
                {
                    ID = GetPartAttribute<string>("", serie + "/ID"),
                    UserCode = GetPartAttribute("", serie + "/UserCode", string.Empty),
                    Name = GetPartAttribute("", serie + "/Name", string.Empty),
                    IsRectangularSeries = GetPartAttribute("", serie + "/Shape/ID", 0) == 1,
                    Sizes = Enumerable.Range(0, sizes).Select(j => new MagiProjDuctSize { Name = GetPartAttribute("", serie + "/Size[" + j + "]/Name", string.Empty) }).ToList()
                });
            }
            return series;
        }

        /// <summary>
        /// Adds a size to the duct series; 0 when done, a negative error code otherwise.
        /// </summary>
        public int AddDuctSizeToDuctSerie(string serieId, string sizeName, string inUse, string isStandard, string lengthTolerance)
        {
            int count = GetPartAttribute("", "Count(/Project/DuctWork/Serie)", 0);
            for (int i = 0; i < count; i++)
            {
                string serie = "/Project/DuctWork/Serie[" + i + "]";
                if (GetPartAttribute<string>("", serie + "/ID") != serieId)
                    continue;
                string size = serie + "/Size[" + GetPartAttribute("", "Count(" + serie + "/Size)", 0) + "]";
                int result = SetAttribute("", size + "/Name", sizeName);
                if (result == 0)
                    result = SetAttribute("", size + "/InUse", inUse);
                if (result == 0)
                    result = SetAttribute("", size + "/Standard", isStandard);
                if (result == 0)
                    result = SetAttribute("", size + "/LengthTolerance", lengthTolerance);
                return result;
            }
            return -1;
        }

        public bool BelviLixSupportsSoundAttenuationCalc()
        {
            return magiCom != null && magiCom.getVersion() >= SoundAttenuationCalcVersion;
        }

        /// <summary>
        /// Values that the dialogs of the product class's insert command open with, e.g. from
        /// McDialogControl.
        /// </summary>
        public void SetDialogDefaultValues(string qpdClassName, Dictionary<string, string> dialogControls)
        {
            foreach (KeyValuePair<string, string> control in dialogControls)
                SetAttribute("", "/dwg/DialogDefaults/" + qpdClassName + "/" + control.Key, control.Value);
        }

        /// <summary>
        /// Puts the data into the application's binary variable; 0 when done.
        /// </summary>
        public int BinVariableSetData(int binVariable, byte[] data)
        {
            if (magiCom == null)
                return -1;
            int result = magiCom.setBinVariableSize(binVariable, data.Length);
            StringBuilder hex = new StringBuilder();
            for (int offset = 0; result == 0 && offset < data.Length; offset += 8192)
            {
                hex.Clear();
                for (int i = offset; i < Math.Min(data.Length, offset + 8192); i++)
                    hex.Append(data[i].ToString("X2"));
                result = magiCom.setBinVariableData(binVariable, offset, hex.ToString());
            }
            return result;
        }

        #endregion

        #region Products of the project

        /// <summary>
        /// Adds the product (family, and variant when given) from the product database file to
        /// the project under the user code. Returns 0 when done, else the error code with its
        /// message in errorMessage.
        /// </summary>
        public int AddDeviceToBelviLixProject(string qpdFileName, string qpdClassName, string userCode, string familyId, string variantId, out string errorMessage)
        {
            return AddProduct(new XElement("QPD", new XElement("Filename", qpdFileName)), qpdClassName, userCode, familyId, variantId, out errorMessage);
        }

        public int AddDeviceToBelviLixProject(MemoryStream qpdStream, string qpdClassName, string userCode, string familyId, string variantId, out string errorMessage)
        {
            errorMessage = string.Empty;
            int result = BinVariableSetData(TransferBinVariable, qpdStream.ToArray());
            if (result == 0)
                result = AddProduct(new XElement("QPD", new XElement("binvar", TransferBinVariable)), qpdClassName, userCode, familyId, variantId, out errorMessage);
            else
                errorMessage = LastError();
            magiCom?.freeBinVariable(TransferBinVariable);
            return result;
        }

        /// <summary>
        /// Adds each device from one product database; stops at the first error.
        /// </summary>
        public int AddDevicesToBelviLixProject(MemoryStream qpdStream, List<MagiDevice> devices, out string errorMessage)
        {
            errorMessage = string.Empty;
            int result = BinVariableSetData(TransferBinVariable, qpdStream.ToArray());
            if (result != 0)
                errorMessage = LastError();
            foreach (MagiDevice device in devices.TakeWhile(d => result == 0))
                result = AddProduct(new XElement("QPD", new XElement("binvar", TransferBinVariable)), device.ClassName, device.UserCode, device.FamilyId, device.VariantId, out errorMessage);
            magiCom?.freeBinVariable(TransferBinVariable);
            return result;
        }

        /// <summary>
        /// The user code under which the project holds the product family, or an empty string.
        /// </summary>
        public string FindProductInBelviLixProject(string qpdClassName, string familyId)
        {
            return ProjectProducts().Where(p => p.Item1 == qpdClassName && p.Item3 == familyId).Select(p => p.Item2).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The place of the variant among the project's products of that family (0 when it is
        /// not there).
        /// </summary>
        public uint FindVariantSizeIndexFromFamily(string qpdClassName, string familyId, string variantId)
        {
            List<string> variants = ProjectProducts().Where(p => p.Item1 == qpdClassName && p.Item3 == familyId).Select(p => p.Item4).ToList();
            return (uint)Math.Max(0, variants.IndexOf(variantId));
        }

        #endregion

        #region Part creation

        /// <summary>
        /// Creates an air terminal device of a project product; a grille angle or collar length of
        /// 0 leaves the application's own. Returns the new part's handle, or an empty string.
        /// </summary>
        public string CreateAirTerminalDevice(string qpdClassName, string userCode, string familyId, string variantId, string partTypeDefine, string systemId,
                                              Point3D position, Vector3D direction, Vector3D normal, double airFlow, int grilleAngle = 90, int collarLength = 0)
        {
            XElement part = PartElement(partTypeDefine, systemId, position, direction, normal);
            part.Add(new XElement("qv_set", new XElement("ls", Text(airFlow))));
            if (grilleAngle > 0)
                part.Add(new XElement("GrilleAngle", grilleAngle));
            if (collarLength > 0)
                part.Add(new XElement("CollarLength", collarLength));
            return CreatePart(ProductElements(qpdClassName, userCode, familyId, variantId), part);
        }

        /// <summary>
        /// Creates a climate beam of a project product with its cooling and heating systems ("-1"
        /// for none) and powers in watts.
        /// </summary>
        public string CreateClimateBeam(string qpdClassName, string userCode, string familyId, string variantId, string systemId,
                                        Point3D position, Vector3D direction, Vector3D normal, double airFlow,
                                        string coolingSystemId, double coolingPower, string heatingSystemId, double heatingPower)
        {
            XElement part = PartElement(null, systemId, position, direction, normal);
            part.Add(new XElement("qv_set", new XElement("ls", Text(airFlow))));
            string handle = CreatePart(ProductElements(qpdClassName, userCode, familyId, variantId), part);
            if (!string.IsNullOrEmpty(handle))
                SetWaterCircuits(handle, coolingSystemId, coolingPower, heatingSystemId, heatingPower);
            return handle;
        }

        /// <summary>
        /// Creates a fan coil of a project product; as CreateClimateBeam, with the supply system,
        /// and the return and drainage systems where given. Returns null when it fails.
        /// </summary>
        public string CreateFanCoil(string qpdClassName, string userCode, string familyId, string variantId, string supplySystemId,
                                    Point3D position, Vector3D direction, Vector3D normal,
                                    string coolingSystemId, double coolingPower, string heatingSystemId, double heatingPower,
                                    double airFlow, string systemId, string coolingReturnSystemId, string heatingReturnSystemId, string drainageSystemId, string description)
        {
            XElement part = PartElement(null, systemId, position, direction, normal);
            part.Add(new XElement("qv_set", new XElement("ls", Text(airFlow))));
            if (!string.IsNullOrEmpty(description))
                part.Add(new XElement("Description", description));
            string handle = CreatePart(ProductElements(qpdClassName, userCode, familyId, variantId), part);
            if (string.IsNullOrEmpty(handle))
                return null;
            SetWaterCircuits(handle, coolingSystemId, coolingPower, heatingSystemId, heatingPower);
            SetAttribute(handle, "/internal/part/supply/system/id", supplySystemId);
            if (!string.IsNullOrEmpty(coolingReturnSystemId))
                SetAttribute(handle, "/internal/part/cooling/return/system/id", coolingReturnSystemId);
            if (!string.IsNullOrEmpty(heatingReturnSystemId))
                SetAttribute(handle, "/internal/part/heating/return/system/id", heatingReturnSystemId);
            if (!string.IsNullOrEmpty(drainageSystemId))
                SetAttribute(handle, "/internal/part/drainage/system/id", drainageSystemId);
            return handle;
        }

        /// <summary>
        /// Creates a custom object (part type EWAPART_CUSTOM) on the layer; its geometry comes
        /// with SetGeometryForCustomObject_QModel.
        /// </summary>
        public string CreateCustomObject(string systemId, Point3D position, Vector3D direction, Vector3D normal, string customPartType, string productCode, string layerName)
        {
            XElement part = PartElement("EWAPART_CUSTOM", systemId, position, direction, normal);
            part.Add(new XElement("CustomPartType", string.IsNullOrEmpty(customPartType) ? "Special" : customPartType),
                     new XElement("ifcClassType", string.IsNullOrEmpty(productCode) ? "Special" : productCode),
                     new XElement("Geometry", new XElement("Layer", new XElement("Name", layerName))));
            if (!string.IsNullOrEmpty(productCode))
                part.Add(new XElement("Productcode", productCode));
            return CreatePart(null, part);
        }

        /// <summary>
        /// Gives the part the Q-model and its parameters as geometry; its ports become the part's
        /// connections.
        /// </summary>
        public void SetGeometryForCustomObject_QModel(string partHandle, MemoryStream qModelStream, string qModelParams)
        {
            if (qModelStream == null || qModelStream.Length == 0)
                return;
            if (BinVariableSetData(TransferBinVariable, qModelStream.ToArray()) == 0)
            {
                SetAttribute(partHandle, "/Part/Geometry/Source[0]/QModel/binvar", TransferBinVariable.ToString(CultureInfo.InvariantCulture));
                SetAttribute(partHandle, "/Part/Geometry/Source[0]/QModel/Params", qModelParams ?? string.Empty);
            }
            magiCom?.freeBinVariable(TransferBinVariable);
        }

        /// <summary>
        /// A straight duct of the series from a connection of one part to one of another, round
        /// (dim1 the diameter) or rectangular (dim1 x dim2). An insulation series below 0 means
        /// none. Returns the duct's handle, or an empty string.
        /// </summary>
        public string CreateDuct(string fromHandle, Point3D fromPosition, string toHandle, Point3D toPosition, string systemId, int insulationSerieId,
                                 Vector3D direction, Vector3D normal, string serieId, bool isRound, double dim1, double dim2)
        {
            XElement part = PartElement("EWAPART_DUCT", systemId, fromPosition, direction, normal);
            part.Add(new XElement("Serie", new XElement("ID", serieId)),
                     new XElement("Length", Text((toPosition - fromPosition).Length)),
                     new XElement("Shape", new XElement("ID", isRound ? 0 : 1)),
                     new XElement("Connection", new XElement("Position", new XElement("WCS", Text(fromPosition))), new XElement("ConnectedTo", fromHandle)),
                     new XElement("Connection", new XElement("Position", new XElement("WCS", Text(toPosition))), new XElement("ConnectedTo", toHandle)));
            if (isRound)
                part.Add(new XElement("Diameter", Text(dim1)));
            else
                part.Add(new XElement("Width", Text(dim1)), new XElement("Height", Text(dim2)));
            if (insulationSerieId >= 0)
                part.Add(new XElement("Insulation", new XElement("Serie", new XElement("ID", insulationSerieId))));
            return CreatePart(null, part);
        }

        /// <summary>
        /// A connection stub on the parent part with the given connections (the first gives its
        /// position), system, flow and pressure drop (l/s, Pa), the reference point of its
        /// pressure-drop curve and, where given, its sound power and attenuation per octave band.
        /// Returns the stub's handle, or an empty string.
        /// </summary>
        public string CreateConnectionStub(string stubType, string parentHandle, int systemId, int systemType, string userCode,
                                           double airFlow, double pressureDrop, double flowRef, double dpRef, double kFactor,
                                           List<double> soundPower, List<double> attenuation, IEnumerable<IBelviLixConnectionStub> connections)
        {
            IBelviLixConnectionStub first = connections.First();
            XElement part = PartElement("EWAPART_CONNECTIONSTUB", systemId.ToString(CultureInfo.InvariantCulture), first.Position, first.Direction, first.Normal);
            part.Add(new XElement("ConnectionStub", new XElement("Type", stubType)),
                     new XElement("SystemType", new XElement("ID", systemType)),
                     new XElement("qv_set", new XElement("ls", Text(airFlow))),
                     new XElement("dp_set", new XElement("pa", Text(pressureDrop))),
                     new XElement("DpCurve", new XElement("FlowRef", Text(flowRef)), new XElement("DpRef", Text(dpRef)), new XElement("K", Text(kFactor))));
            if (soundPower != null)
                part.Add(new XElement("Sound", new XElement("Lw", string.Join(" ", soundPower.Select(Text)))));
            if (attenuation != null)
                part.Add(new XElement("Sound", new XElement("Attenuation", string.Join(" ", attenuation.Select(Text)))));
            foreach (IBelviLixConnectionStub connection in connections)
            {
                XElement element = new XElement("Connection",
                    new XElement("ID", connection.Id),
                    new XElement("Position", new XElement("WCS", Text(connection.Position))),
                    new XElement("Direction", new XElement("WCS", Text(connection.Direction))),
                    new XElement("Normal", new XElement("WCS", Text(connection.Normal))));
                XElement size = new XElement("DuctSize", new XElement("Shape", new XElement("ID", connection.ShapeID)));
                if (connection.ShapeID == (int)EWA_ShapeIDs.ShapeRound)
                    size.Add(new XElement("Diameter", Text(connection.Diameter)));
                else
                    size.Add(new XElement("Width", Text(connection.Width)), new XElement("Height", Text(connection.Height)));
                element.Add(size);
                part.Add(element);
            }
            if (!string.IsNullOrEmpty(userCode))
                part.Add(new XElement("Usercode", userCode));

            if (magiCom == null)
                return string.Empty;
            string xml = new XElement("CreateConnectionStub", new XElement("Parent", parentHandle), part).ToString(SaveOptions.DisableFormatting);
            return magiCom.createConnectionStub(xml, out string handle) == 0 ? handle : string.Empty;
        }

        /// <summary>
        /// The same, with the connections given third.
        /// </summary>
        public string CreateConnectionStub(string stubType, string parentHandle, IEnumerable<IBelviLixConnectionStub> connections, int systemId, int systemType, string userCode,
                                           double airFlow, double pressureDrop, double flowRef, double dpRef, double kFactor,
                                           List<double> soundPower, List<double> attenuation)
        {
            return CreateConnectionStub(stubType, parentHandle, systemId, systemType, userCode, airFlow, pressureDrop, flowRef, dpRef, kFactor, soundPower, attenuation, connections);
        }

        /// <summary>
        /// Links the connection stub to a project product (family, variant, user code) whose
        /// data it then carries.
        /// </summary>
        public void LinkStubToProduct(string stubHandle, string familyId, string variantId, string userCode)
        {
            SetAttribute(stubHandle, "/Part/Product/Productfamilykey", familyId);
            SetAttribute(stubHandle, "/Part/Product/Productkey", variantId);
            SetAttribute(stubHandle, "/Part/Product/Usercode", userCode);
        }

        /// <summary>
        /// Makes the parts a package with the main part: how it is selected, whether its parts
        /// show, and how it moves.
        /// </summary>
        public void CreateProductPackage(string mainPartHandle, AcadHandlesList partHandles, string selectMode, string showMode, string moveMode, string packageName = "")
        {
            SetAttribute(mainPartHandle, "/Part/Package/PartList", partHandles.ToString());
            SetAttribute(mainPartHandle, "/Part/Package/Select", selectMode);
            SetAttribute(mainPartHandle, "/Part/Package/Show", showMode);
            SetAttribute(mainPartHandle, "/Part/Package/Move", moveMode);
            if (!string.IsNullOrEmpty(packageName))
                SetAttribute(mainPartHandle, "/Part/Package/Name", packageName);
        }

        #endregion

        #region Part editing and queries

        /// <summary>
        /// Moves the parts by the transformation that takes the first frame (position, direction,
        /// normal, WCS) to the second.
        /// </summary>
        public void MovePart(AcadHandlesList partHandles, Point3D fromPosition, Vector3D fromDirection, Vector3D fromNormal, Point3D toPosition, Vector3D toDirection, Vector3D toNormal)
        {
            magiCom?.movePart(new XElement("MovePart",
                new XElement("PartList", partHandles.ToString()),
                new XElement("FromPosition", FrameElements(fromPosition, fromDirection, fromNormal)),
                new XElement("ToPosition", FrameElements(toPosition, toDirection, toNormal))).ToString(SaveOptions.DisableFormatting));
        }

        public void ErasePart(AcadHandlesList partHandles)
        {
            magiCom?.erasePart(new XElement("ErasePart", new XElement("PartList", partHandles.ToString())).ToString(SaveOptions.DisableFormatting));
        }

        public void ErasePart(string partHandle)
        {
            ErasePart(new AcadHandlesList(partHandle));
        }

        /// <summary>
        /// The other parts of the part's package (the part itself left out).
        /// </summary>
        public AcadHandlesList GetPackagePartList(string partHandle)
        {
            AcadHandlesList package = new AcadHandlesList();
            foreach (string handle in new AcadHandlesList(GetPartAttribute(partHandle, "/Part/Package/PartList", string.Empty)))
            {
                if (!string.Equals(handle, partHandle, StringComparison.OrdinalIgnoreCase))
                    package.Add(handle);
            }
            return package;
        }

        /// <summary>
        /// The parts connected to the part's connections; with includePackageParts also those
        /// connected to the other parts of its package.
        /// </summary>
        public List<string> GetAllConnectedParts(string partHandle, bool includePackageParts)
        {
            List<string> parts = new List<string> { partHandle };
            if (includePackageParts)
                parts.AddRange(GetPackagePartList(partHandle));
            List<string> connected = new List<string>();
            foreach (string part in parts)
            {
                int count = GetPartAttribute(part, "Count(/Part/Connection)", 0);
                for (int i = 0; i < count; i++)
                {
                    string other = GetPartAttribute(part, "/Part/Connection[" + i + "]/ConnectedTo", string.Empty);
                    if (AcadHandlesList.IsRealAcadHandle(other) && !parts.Contains(other, StringComparer.OrdinalIgnoreCase) && !connected.Contains(other, StringComparer.OrdinalIgnoreCase))
                        connected.Add(other);
                }
            }
            return connected;
        }

        /// <summary>
        /// The attribute's value; defaultValue when the part or the attribute is missing, or the
        /// value does not convert to T. Points and vectors are read from "x y z".
        /// </summary>
        public T GetPartAttribute<T>(string partHandle, string attributeName, T defaultValue = default(T))
        {
            try
            {
                if (magiCom == null || magiCom.getPartAtt(partHandle, attributeName, out string value) != 0)
                    return defaultValue;
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the attribute, numbers and points in invariant text.
        /// </summary>
        public void SetPartAttribute<T>(string partHandle, string attributeName, T value)
        {
            SetAttribute(partHandle, attributeName, TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
        }

        /// <summary>
        /// Whether the part's QPD class has this id.
        /// </summary>
        public bool IsPartOfType(string partHandle, uint qpdClassId)
        {
            return GetPartAttribute(partHandle, "/Part/QPDClass/ID", 0u) == qpdClassId;
        }

        /// <summary>
        /// Whether the part has this type define, e.g. EWAPART_DUCT.
        /// </summary>
        public bool IsPartOfType(string partHandle, string partTypeDefine)
        {
            return GetPartAttribute<string>(partHandle, "/Part/Type/Define") == partTypeDefine;
        }

        public bool IsPartOfManufacturer(string partHandle, string manufacturer)
        {
            return string.Equals(GetPartAttribute<string>(partHandle, "/Part/Product/Manufacturer"), manufacturer, StringComparison.OrdinalIgnoreCase);
        }

        public List<PartConnectionData> GetPartConnectionsData(string partHandle)
        {
            return Enumerable.Range(0, GetPartAttribute(partHandle, "Count(/Part/Connection)", 0)).Select(i => GetPartConnectionData(partHandle, i)).ToList();
        }

        /// <summary>
        /// The connection with that index; shape 0 is round (a diameter), others width and height.
        /// </summary>
        public PartConnectionData GetPartConnectionData(string partHandle, int connectionIndex)
        {
            string connection = "/Part/Connection[" + connectionIndex + "]";
            return new PartConnectionData
            {
                Position = GetPartAttribute<Point3D>(partHandle, connection + "/Position/WCS"),
                Direction = GetPartAttribute<Vector3D>(partHandle, connection + "/Direction/WCS"),
                Normal = GetPartAttribute<Vector3D>(partHandle, connection + "/Normal/WCS"),
                ShapeId = GetPartAttribute(partHandle, connection + "/DuctSize/Shape/ID", 0),
                Diameter = GetPartAttribute(partHandle, connection + "/DuctSize/Diameter", 0d),
                Width = GetPartAttribute(partHandle, connection + "/DuctSize/Width", 0d),
                Height = GetPartAttribute(partHandle, connection + "/DuctSize/Height", 0d)
            };
        }

        /// <summary>
        /// The handles (separated by blanks) of the parts of the entity class that the polygon
        /// (WCS) takes in: mode CP (crossing) or WP (window).
        /// </summary>
        public string SelectPart(List<Point3D> polygon, string entityClass, string mode)
        {
            if (magiCom == null)
                return string.Empty;
            XElement request = new XElement("SelectPart", new XElement("EntityClass", entityClass), new XElement("Mode", mode.Trim()));
            foreach (Point3D point in polygon)
                request.Add(new XElement("Point", Text(point)));
            return magiCom.selectPart(request.ToString(SaveOptions.DisableFormatting), out string handles) == 0 ? handles : string.Empty;
        }

        /// <summary>
        /// The web link of the project product of the part's family (/Part/Productfamilykey), or an
        /// empty string.
        /// </summary>
        public string GetPartHyperlink(string partHandle)
        {
            string familyId = GetPartAttribute<string>(partHandle, "/Part/Productfamilykey");
            int count = GetPartAttribute("", "Count(/Project/ProductData/Product)", 0);
            for (int i = 0; i < count; i++)
            {
                string product = "/Project/ProductData/Product[" + i + "]";
                if (GetPartAttribute("", product + "/Productfamilykey", string.Empty) == familyId)
                    return GetPartAttribute("", product + "/Hyperlink", string.Empty);
            }
            return string.Empty;
        }

        #endregion

        #region Privates

        private static readonly Dictionary<SystemTypeName, string> SystemGroups = new Dictionary<SystemTypeName, string>
        {
            { SystemTypeName.SystemTypeDuct, "DuctWork" },
            { SystemTypeName.SystemTypePipe, "Heating" },
            { SystemTypeName.SystemTypeSewer, "Sewer" },
            { SystemTypeName.SystemTypeSprinkler, "Sprinkler" },
            { SystemTypeName.SystemTypeWater, "Water" }
        };

        private int SetAttribute(string partHandle, string attributeName, string value)
        {
            return magiCom == null ? -1 : magiCom.setPartAtt(partHandle, attributeName, value);
        }

        private string LastError()
        {
            return magiCom == null ? "BelviLix is not loaded" : magiCom.getLastError();
        }

        private KeyValuePair<int, string> ReadUnit(string quantity, KeyValuePair<int, string> defaultUnit)
        {
            string name = GetPartAttribute<string>("", "/Project/Units/" + quantity + "/Name");
            return string.IsNullOrEmpty(name) ? defaultUnit : new KeyValuePair<int, string>(GetPartAttribute("", "/Project/Units/" + quantity + "/ID", 0), name);
        }

        /// <summary>
        /// The project's products as (class, user code, family, variant).
        /// </summary>
        private List<Tuple<string, string, string, string>> ProjectProducts()
        {
            int count = GetPartAttribute("", "Count(/Project/ProductData/Product)", 0);
            return Enumerable.Range(0, count).Select(i => "/Project/ProductData/Product[" + i + "]").Select(p => Tuple.Create(
                GetPartAttribute("", p + "/QPDClass/Name", string.Empty), GetPartAttribute("", p + "/Usercode", string.Empty),
                GetPartAttribute("", p + "/Productfamilykey", string.Empty), GetPartAttribute("", p + "/Productkey", string.Empty))).ToList();
        }

        private int AddProduct(XElement qpd, string qpdClassName, string userCode, string familyId, string variantId, out string errorMessage)
        {
            XElement request = new XElement("ManageProductData", new XElement("Function", new XElement("Name", "Add")), qpd, ProductElements(qpdClassName, userCode, familyId, variantId));
            int result = magiCom == null ? -1 : magiCom.manageProductData(request.ToString(SaveOptions.DisableFormatting));
            errorMessage = result == 0 ? string.Empty : LastError();
            return result;
        }

        private static object[] ProductElements(string qpdClassName, string userCode, string familyId, string variantId)
        {
            List<object> elements = new List<object> { new XElement("QPDClass", new XElement("Name", qpdClassName)), new XElement("Usercode", userCode), new XElement("Productfamilykey", familyId) };
            if (!string.IsNullOrEmpty(variantId))
                elements.Add(new XElement("Productkey", variantId));
            return elements.ToArray();
        }

        private static XElement PartElement(string partTypeDefine, string systemId, Point3D position, Vector3D direction, Vector3D normal)
        {
            XElement part = new XElement("Part", new XElement("System", new XElement("ID", systemId)), FrameElements(position, direction, normal));
            if (partTypeDefine != null)
                part.AddFirst(new XElement("Type", new XElement("Define", partTypeDefine)));
            return part;
        }

        private static object[] FrameElements(Point3D position, Vector3D direction, Vector3D normal)
        {
            return new object[]
            {
                new XElement("Position", new XElement("WCS", Text(position))),
                new XElement("Direction", new XElement("WCS", Text(direction))),
                new XElement("Normal", new XElement("WCS", Text(normal)))
            };
        }

        private string CreatePart(object[] productElements, XElement part)
        {
            if (magiCom == null)
                return string.Empty;
            string xml = new XElement("CreatePart", productElements, part).ToString(SaveOptions.DisableFormatting);
            return magiCom.createPart(xml, out string handle) == 0 ? handle : string.Empty;
        }

        private void SetWaterCircuits(string handle, string coolingSystemId, double coolingPower, string heatingSystemId, double heatingPower)
        {
            SetAttribute(handle, "/internal/part/cooling/system/id", coolingSystemId);
            SetAttribute(handle, "/internal/part/cooling/p/w", Text(coolingPower));
            SetAttribute(handle, "/internal/part/heating/system/id", heatingSystemId);
            SetAttribute(handle, "/internal/part/heating/p/w", Text(heatingPower));
        }

        private static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Text(Point3D point)
        {
            return Text(point.X) + " " + Text(point.Y) + " " + Text(point.Z);
        }

        private static string Text(Vector3D vector)
        {
            return Text(vector.X) + " " + Text(vector.Y) + " " + Text(vector.Z);
        }

        #endregion
    }
}
