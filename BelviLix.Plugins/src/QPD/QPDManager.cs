using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models.HoodProject;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Models.Ventilation;
using Magiqpd;
using Qbase;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Reads and writes product databases (QPD files) of the MEP CAD application. One database is
    /// opened for reading (OpenDb ... CloseDatabase) and one temporary database for writing a
    /// product's records (OpenTempDb ... CloseDB); both may be open at once. A database given as a
    /// stream is read from a temporary copy on disk, which is deleted when it is closed.
    ///
    /// Records are found by type and key. The record type of a product class comes from
    /// MagiQpdClassId, a pump's is HPU; a product family record and its sizes share it, and a
    /// family lists the keys of its sizes in attribute 1604. The geometry model is a record of type
    /// QMD named by attribute 1549 (or the older 1525) of the product; 1507 holds a size's model
    /// parameters, 1517 the device type, 1518 the applications a record is meant for (e.g.
    /// "MC,CLOUD"), 1650 the air device dimensioning data, 1652 the pressure drop curves and 1654
    /// the attenuation per octave band (63 Hz .. 8 kHz).
    /// </summary>
    public class QPDManager
    {
        private const uint T_QDRAW_MODEL = 4476241;
        private const uint T_PUMP = 5591112;
        private const short A_QMODEL_PARAMS = 1507;
        private const short A_APPLICATION = 1518;
        private const short A_ELEMENT_GEOMETRY = 1525;
        private const short A_QDRAW_MODELNAME = 1549;
        private const short A_PRODUCTTREE_KEY_TABLE = 1604;
        private const short A_AIRDEVICE_DIM = 1650;
        private const short A_DP_CURVE_TABLE = 1652;
        private const short A_ATTENUATION = 1654;

        /// <summary>
        /// Record types of the product classes: three letters packed low byte first.
        /// </summary>
        private static readonly Dictionary<string, string> ClassRecordTypes = new Dictionary<string, string>
        {
            { "dSupplyType", "ASD" },
            { "dExtractType", "AED" },
            { "dExhaustType", "AEX" },
            { "dOutdoorType", "AOD" },
            { "dOtherComponentType", "AXW" },
            { "dSilencerType", "ASI" },
            { "dFlowDamperType", "AFD" },
            { "dFireDamperType", "AFR" },
            { "dFanType", "AFN" },
            { "CoolingBeamType", "ACB" },
            { "FancoilUnitType", "AFC" }
        };

        private readonly CQbaseFile db = new CQbaseFile();
        private readonly CQbaseFile tempDb = new CQbaseFile();
        private bool dbOpen;
        private string dbStreamFile;

        /// <summary>
        /// The data dictionary file that every product database is opened with.
        /// </summary>
        private static string DdqFilePath => Path.Combine(InstallationInfo.GetInstance().GetDatabaseFilePath(), "Magiqpd.ddq");

        /// <summary>
        /// Record type of a product class, e.g. "dOutdoorType" gives 4476737 ("AOD"); 0 for a class
        /// that has none.
        /// </summary>
        public static uint MagiQpdClassId(string className)
        {
            if (className == null || !ClassRecordTypes.TryGetValue(className, out string letters))
                return 0;

            return (uint)(letters[0] | letters[1] << 8 | letters[2] << 16);
        }

        public static int MagiQpdSrvClassId(string className)
        {
            return (int)MagiQpdClassId(className);
        }

        /// <summary>
        /// Opens a database file; an empty path opens the manufacturer's database in the
        /// installation's Database folder (CustomerData.QpdDBFilename, else the manufacturer name
        /// with .qpd).
        /// </summary>
        public bool OpenDb(string databaseFilePath = "")
        {
            CloseDatabase();
            dbOpen = db.openDatabase(DdqFilePath, string.IsNullOrEmpty(databaseFilePath) ? ManufacturerDatabasePath() : databaseFilePath, false);
            return dbOpen;
        }

        public bool OpenDb(MemoryStream database)
        {
            CloseDatabase();
            if (database == null)
                return false;

            dbStreamFile = WriteTempFile(database);
            dbOpen = db.openDatabase(DdqFilePath, dbStreamFile, false);
            return dbOpen;
        }

        /// <summary>
        /// False when no database was open.
        /// </summary>
        public bool CloseDatabase()
        {
            bool closed = db.closeDatabase();
            dbOpen = false;
            if (dbStreamFile != null)
            {
                File.Delete(dbStreamFile);
                dbStreamFile = null;
            }

            return closed;
        }

        public bool FetchEqualRec(uint recordType, string recordId)
        {
            return db.fetchEqualRec(recordType, recordId);
        }

        /// <summary>
        /// A string attribute of the current record; empty when it has none.
        /// </summary>
        public string GetStringAttribute(int attributeId)
        {
            string value = string.Empty;
            return db.getStr((short)attributeId, ref value) ? value : string.Empty;
        }

        /// <summary>
        /// Key of the first family record (or, with isVariant, size record) of the class with this
        /// product code, leaving it the current record. Records meant for an application in the
        /// comma separated excludeApplications (attribute 1518) are passed over. Empty when none
        /// is found.
        /// </summary>
        public string FindRecordIDWithProductCode(string productCode, string className, bool isVariant = false, string excludeApplications = "")
        {
            string[] excluded = SplitList(excludeApplications);
            for (bool found = db.fetchFirstRec(MagiQpdClassId(className)); found; found = db.fetchNextRec())
            {
                uint type = 0;
                string key = null, code = null;
                string[] sizes = null;
                string application = string.Empty;
                db.getRecInfo(ref type, ref key, ref code);
                if (code != productCode || db.getStrArray(A_PRODUCTTREE_KEY_TABLE, ref sizes) == isVariant)
                    continue;

                db.getStr(A_APPLICATION, ref application);
                if (!SplitList(application).Intersect(excluded).Any())
                    return key;
            }

            return string.Empty;
        }

        /// <summary>
        /// The Q-model record's data; null when there is no such model.
        /// </summary>
        public MemoryStream GetQmodelStream(string modelName)
        {
            MemoryStream model = null;
            return db.fetchEqualRec(T_QDRAW_MODEL, modelName) && db.getAttachment(ref model) ? model : null;
        }

        /// <summary>
        /// The Q-model of a product record; null when the record or its model is missing.
        /// </summary>
        public MemoryStream GetQmodelStreamForRecord(uint recordType, string recordId)
        {
            if (!db.fetchEqualRec(recordType, recordId))
                return null;

            string modelName = GetStringAttribute(A_QDRAW_MODELNAME);
            if (string.IsNullOrEmpty(modelName))
                modelName = GetStringAttribute(A_ELEMENT_GEOMETRY);
            return GetQmodelStream(modelName);
        }

        /// <summary>
        /// A new database holding copies of the records (key, record type) of the open database.
        /// </summary>
        public MemoryStream CopyRecordsToStream(Dictionary<string, uint> recordIds)
        {
            string file = NewTempFilePath();
            var target = new CQbaseFile();
            target.openDatabase(DdqFilePath, file, true);
            foreach (var record in recordIds)
                CopyRecord(db, target, record.Value, record.Key);
            target.closeDatabase();
            return ReadAndDeleteFile(file);
        }

        /// <summary>
        /// The first pressure drop curve of the current record; flow and pressure drop are 0 when
        /// it has none.
        /// </summary>
        public DpCurve GetDpCurveAttribute()
        {
            var curves = db.getStructArray(A_DP_CURVE_TABLE, typeof(CaDpCurves)) as object[];
            var curve = curves?.Cast<CaDpCurves>().FirstOrDefault();
            return curve == null ? new DpCurve() : new DpCurve { FlowRef = curve.flowRef, DpRef = curve.dpRef };
        }

        /// <summary>
        /// The attenuation (dB) per octave band of the current record; null when it has none.
        /// </summary>
        public List<double> GetAttenuationAttribute()
        {
            string[] values = null;
            if (!db.getStrArray(A_ATTENUATION, ref values))
                return null;

            return values.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Connection of the current air device record: round (shape 0, diameter in dim1) or
        /// rectangular (shape 1, dim2 above 0).
        /// </summary>
        public bool GetConnectionInfoFromAirDeviceDimData(out int shape, out double dim1, out double dim2)
        {
            shape = 0;
            dim1 = 0;
            dim2 = 0;
            if (!(db.getStruct(A_AIRDEVICE_DIM, typeof(CAirDeviceDimData)) is CAirDeviceDimData dimData))
                return false;

            dim1 = dimData.d1;
            dim2 = dimData.d2;
            shape = (int)(dim2 > 0 ? MagiDefines.EWA_ShapeIDs.ShapeRectangular : MagiDefines.EWA_ShapeIDs.ShapeRound);
            return true;
        }

        /// <summary>
        /// Creates an empty temporary database for the hood and names it in QpdTempFileName.
        /// </summary>
        public bool OpenTempDb(ref Hood hood)
        {
            hood.QpdTempFileName = NewTempFilePath();
            return tempDb.openDatabase(DdqFilePath, hood.QpdTempFileName, true);
        }

        /// <summary>
        /// Creates an empty temporary database for the product and names it in QpdTempFileName.
        /// </summary>
        public bool OpenTempDb<T>(ref T product) where T : DBCommon
        {
            product.QpdTempFileName = NewTempFilePath();
            return tempDb.openDatabase(DdqFilePath, product.QpdTempFileName, true);
        }

        public bool CloseDB()
        {
            return tempDb.closeDatabase();
        }

        public void DeleteDB(string databaseFilePath)
        {
            File.Delete(databaseFilePath);
        }

        /// <summary>
        /// Copies every record of the hood's database (QpdMemoryStream) to the temporary database.
        /// </summary>
        public void CopyHoodRecords(ref Hood hood)
        {
            string file = WriteTempFile(hood.QpdMemoryStream);
            var source = new CQbaseFile();
            source.openDatabase(DdqFilePath, file, false);
            var records = new List<KeyValuePair<uint, string>>();
            for (bool found = source.fetchFirstRec(0); found; found = source.fetchNextRec())
            {
                uint type = 0;
                string key = null, code = null;
                source.getRecInfo(ref type, ref key, ref code);
                records.Add(new KeyValuePair<uint, string>(type, key));
            }

            foreach (var record in records)
                CopyRecord(source, tempDb, record.Key, record.Value);
            source.closeDatabase();
            File.Delete(file);
        }

        /// <summary>
        /// Copies the device's family record, its Q-model and its size records to the temporary
        /// database, from the open database or else from the device's own database stream.
        /// </summary>
        public void CopyAirDeviceRecords(ref AirDevice device)
        {
            CQbaseFile source = db;
            string file = null;
            if (!dbOpen)
            {
                file = WriteTempFile(device.QpdMemoryStream ?? device.SourceDatabaseStream);
                source = new CQbaseFile();
                source.openDatabase(DdqFilePath, file, false);
            }

            uint type = MagiQpdClassId(device.Class);
            string modelName = string.Empty;
            if (source.fetchEqualRec(type, device.ID) && !source.getStr(A_QDRAW_MODELNAME, ref modelName))
                source.getStr(A_ELEMENT_GEOMETRY, ref modelName);
            CopyRecord(source, tempDb, type, device.ID);
            CopyRecord(source, tempDb, T_QDRAW_MODEL, modelName);
            foreach (string variantId in device.GetDatabaseVariantIdList())
                CopyRecord(source, tempDb, type, variantId);

            if (file != null)
            {
                source.closeDatabase();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Writes the device, its sizes and its Q-model as records of the temporary database.
        /// </summary>
        public void CreateAirDeviceRecords(AirDevice device)
        {
            CreateProductRecords(tempDb, device, device.Variants);
        }

        public void CreatePumpRecords(Pump pump)
        {
            CreateProductRecords(tempDb, pump, pump.Variants);
        }

        /// <summary>
        /// Replaces the hood product's QpdMemoryStream with a database of its records.
        /// </summary>
        public void CreateHoodProductDatabaseStream(HoodProduct hoodProduct)
        {
            string file = NewTempFilePath();
            var target = new CQbaseFile();
            target.openDatabase(DdqFilePath, file, true);
            CreateProductRecords(target, hoodProduct, hoodProduct.Variants);
            target.closeDatabase();
            hoodProduct.QpdMemoryStream = ReadAndDeleteFile(file);
        }

        /// <summary>
        /// Writes the device's temporary database (QpdTempFileName): created from the device when
        /// ShouldCreateDatabase, else copied from its database stream.
        /// </summary>
        public static void CreateTempDatabase(ref AirDevice airDevice)
        {
            var manager = new QPDManager();
            manager.OpenTempDb(ref airDevice);
            if (airDevice.ShouldCreateDatabase())
                manager.CreateAirDeviceRecords(airDevice);
            else
                manager.CopyAirDeviceRecords(ref airDevice);
            manager.CloseDB();
        }

        public static void DeleteTempDatabase(string databaseFilePath)
        {
            File.Delete(databaseFilePath);
        }

        /// <summary>
        /// The family record (its sizes in attribute 1604 and its Q-model named in 1549), a record
        /// per size with its model parameters (1507), and the Q-model record.
        /// </summary>
        private static void CreateProductRecords(CQbaseFile target, DBCommon product, IEnumerable<ProductVariant> variants)
        {
            uint type = product is Pump ? T_PUMP : MagiQpdClassId(product.Class);
            string modelName = string.IsNullOrEmpty(product.GeometryModelID) ? product.ID : product.GeometryModelID;
            List<ProductVariant> sizes = variants.ToList();

            if (target.createRec(T_QDRAW_MODEL, modelName))
            {
                target.setAttachment(product.GetModelStream());
                target.saveRec();
            }

            target.createRec(type, product.ID);
            target.setRecCode(product.ProductCode, product.GetDescriptionAll());
            target.setStr(A_QDRAW_MODELNAME, modelName);
            target.setStrArray(A_PRODUCTTREE_KEY_TABLE, sizes.Select(size => size.ID).ToArray());
            target.saveRec();

            foreach (ProductVariant size in sizes)
            {
                target.createRec(type, size.ID);
                target.setRecCode(size.ProductCode, size.GetDescriptionAll());
                target.setStr(A_QMODEL_PARAMS, size.GeometryModelParams ?? string.Empty);
                target.saveRec();
            }
        }

        private static string ManufacturerDatabasePath()
        {
            var customerData = CustomerData.CustomerSpecificData;
            return Path.Combine(InstallationInfo.GetInstance().GetDatabaseFilePath(), customerData.QpdDBFilename ?? customerData.ManufacturerName + ".qpd");
        }

        private static bool CopyRecord(CQbaseFile source, CQbaseFile target, uint recordType, string recordId)
        {
            CQbRecord record = null;
            if (!source.fetchEqualRec(recordType, recordId) || !source.copyRecTo(ref record) || !target.createRec(recordType, recordId))
                return false;

            target.copyRecFrom(record);
            return target.saveRec();
        }

        private static string[] SplitList(string list)
        {
            return (list ?? string.Empty).Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();
        }

        private static string NewTempFilePath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qpd");
        }

        private static string WriteTempFile(MemoryStream data)
        {
            string file = NewTempFilePath();
            File.WriteAllBytes(file, data.ToArray());
            return file;
        }

        private static MemoryStream ReadAndDeleteFile(string file)
        {
            var data = new MemoryStream(File.ReadAllBytes(file));
            File.Delete(file);
            return data;
        }
    }
}
