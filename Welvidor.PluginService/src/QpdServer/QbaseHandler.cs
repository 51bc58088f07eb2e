/*
 * Works on a Qbase database opened from a ddq definition file and a data file. It copies
 * pressure-curve and sound tables between air-device records, and builds a temporary database that
 * holds a copied family record, a new variant record, the family's product key list and the
 * matching Qdraw model with its attachment. Every read or write acts on the record that
 * fetchEqualRec or createRec last made current, so the helpers rely on the exact order of fetches.
 * The shared qbase field must be opened before the helpers run and is closed again by the public
 * method that opened it.
 */
using Magiqpd;
using Qbase;
using Qdraw;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welvidor.PluginService.QpdServer
{
	public class QbaseHandler
	{
		private const uint T_AIRDEVICE = 4474177;
		private const uint T_QDRAW_MODEL = 4476241;
		private const short A_IMPERIAL_3DMODELNAME = 1507;
		private const short A_CONN_DUCT_TYPE = 1525;
		private const short A_QDRAW_MODELNAME = 1549;
		private const short A_PRODUCTTREE_KEY_TABLE = 1604;
		private const short A_AIRDEVICE_DIM = 1650;
		private const short A_DP_CURVE_TABLE = 1652;
		private const short A_DP_LW_TABLE = 1653;

		/// <summary>
		/// Shared by every method; each fetchEqualRec on it moves its current record, which later
		/// get, set and copyRecTo calls use.
		/// </summary>
		protected CQbaseFile qbase = new CQbaseFile();
		protected string QbaseFilePath { get; set; }
		protected string DdqFilePath { get; set; }
		public QbaseHandler(string ddqFilePath, string qbaseFilePath)
		{
			QbaseFilePath = qbaseFilePath;
			DdqFilePath = ddqFilePath;
		}
		/// <summary>
		/// Makes the air-device record with this ID current on the given database and reads the
		/// attribute as an array of the given type; returns null when no record has that ID.
		/// </summary>
		public object[] GetStructureArrayAttribute(CQbaseFile qbase, short attributeID, string ID, Type type)
		{
			bool result = qbase.fetchEqualRec(T_AIRDEVICE, ID);
			if (result)
			{

				var resultdata = (object[])qbase.getStructArray(attributeID, type);
				return resultdata;
			}
			else
				return null;
		}
		public object GetStructureAttribute(CQbaseFile qbase, short attributeID, string ID, Type type)
		{
			bool result = qbase.fetchEqualRec(T_AIRDEVICE, ID);
			if (result)
			{
				object resultdata = qbase.getStruct(attributeID, type);
				return resultdata;
			}
			else
				return null;
		}
		/// <summary>
		/// Opens the database without creating it, reads both tables from the source record and
		/// writes them onto the target record. Nothing is copied when the source has no curve table
		/// or the target is missing, and any exception is swallowed.
		/// </summary>
		public void CopyExtractDeviceTechnicalData(string IDCopyFrom, string IDCopyTo)
		{
			try
			{
				bool result = qbase.openDatabase(DdqFilePath, QbaseFilePath, false);
				if (result)
				{
					var copyFromData = GetStructureArrayAttribute(qbase, A_DP_CURVE_TABLE, IDCopyFrom, typeof(CaDpCurves));
					var copyFromLW = GetStructureArrayAttribute(qbase, A_DP_LW_TABLE, IDCopyFrom, typeof(CQvDpLwPoints));

					if (copyFromData != null)
					{
						// Item to be store the Extract Data
						bool result2 = qbase.fetchEqualRec(T_AIRDEVICE, IDCopyTo);
						if (result2)
						{

							qbase.setStructArray(A_DP_CURVE_TABLE, copyFromData);
							// The sound table is written even when GetStructureArrayAttribute
							// returned null for it.
							qbase.setStructArray(A_DP_LW_TABLE, copyFromLW);
							qbase.saveRec();
						}
					}
					qbase.closeDatabase();
				}
			}
			catch (Exception ex)
			{
			}
		}
		public void AddExhaustSpigotToTempDB(string tempDBPath, string exhaustSpigotDataRecID, string CopyFromFamilyID, string CopyFromRecordID, string CopyToRecordID)
		{
			try
			{
				// Exhaust spigot is always in seperate .ddq file, so we need to copy it to the system database so it will be included in our ikko database
				bool result = qbase.openDatabase(DdqFilePath, QbaseFilePath, false);
				if (result)
				{
					// Leaves the source variant as qbase's current record, which CopyVariant
					// copies with copyRecTo.
					var getOrigFamily = qbase.fetchEqualRec(T_AIRDEVICE, CopyFromRecordID);
					if (getOrigFamily)
					{
						CQbaseFile newDB = new CQbaseFile();

						// An existing temp file is reopened and extended, so repeated calls add
						// variants to one database; only a missing file is created.
						bool createNewDB = true;
						if (File.Exists(tempDBPath))
							createNewDB = false;

						var createdQBase = newDB.openDatabase(DdqFilePath, tempDBPath, createNewDB);
						var copyToRecord = CopyVariant(CopyFromRecordID, CopyToRecordID, exhaustSpigotDataRecID, newDB);

						var productKeyList = new List<string>();
						// In a new database the key list starts empty, so the family ends up
						// listing only this variant.
						if (createNewDB)
						{
							CopyFamily(CopyFromFamilyID, ref getOrigFamily, newDB, ref copyToRecord);
						}
						else
						{
							// Reuses the key table already stored on the family so earlier
							// variants stay in the list; a family missing there is copied as for
							// a new database.
							getOrigFamily = newDB.fetchEqualRec(T_AIRDEVICE, CopyFromFamilyID);
							string[] productKeyDBArray = null;
							if (getOrigFamily)
								newDB.getStrArray(A_PRODUCTTREE_KEY_TABLE, ref productKeyDBArray);
							else
								CopyFamily(CopyFromFamilyID, ref getOrigFamily, newDB, ref copyToRecord);
							if (productKeyDBArray != null)
								for (int i = 0; i < productKeyDBArray.Length; i++)
									productKeyList.Add(productKeyDBArray[i]);
						}
						// No duplicate check is made; adding the same target ID twice puts it in
						// the list twice.
						productKeyList.Add(CopyToRecordID);
						// Written to newDB's current record, which here is the family record
						// created by CopyFamily or fetched above, so this save also stores a newly
						// copied family.
						newDB.setStrArray(A_PRODUCTTREE_KEY_TABLE, productKeyList.ToArray());
						newDB.saveRec();
						// CopyQModel reads model names from whichever record qbase last fetched:
						// the family after CopyFamily, otherwise the source variant refetched in
						// CopyVariant.
						CopyQModel(ref getOrigFamily, newDB, ref copyToRecord);

						newDB.closeDatabase();
					}
					qbase.closeDatabase();
				}
			}
			catch (Exception ex)
			{
				// The caller must not go on with an incomplete temp database.
				throw;
			}
		}

		/// <summary>
		/// Looks for a model record named by the current record's model-name attribute and, if
		/// found and creatable in newDB, copies its fields and attachment and stops. Otherwise it
		/// tries the name in the duct-type attribute. getOrigFamily ends holding the result of the
		/// last lookup.
		/// </summary>
		private void CopyQModel(ref bool getOrigFamily, CQbaseFile newDB, ref CQbRecord copyToRecord)
		{
			string modelNameImp = "";
			string modifyToRoundTypeName = "";

			qbase.getStr(A_QDRAW_MODELNAME, ref modelNameImp);
			qbase.getStr(A_CONN_DUCT_TYPE, ref modifyToRoundTypeName);
			getOrigFamily = qbase.fetchEqualRec(T_QDRAW_MODEL, modelNameImp);
			// Does not have separate spigot data
			if (getOrigFamily)
			{
				qbase.copyRecTo(ref copyToRecord);
				// If createRec fails, for example because the record already exists, control falls
				// through to the second lookup.
				if (newDB.createRec(T_QDRAW_MODEL, modelNameImp))
				{
					newDB.copyRecFrom(copyToRecord);
					MemoryStream attachment = null;
					qbase.getAttachment(ref attachment);
					newDB.setAttachment(attachment);
					newDB.saveRec();
					return;
				}
			}
			getOrigFamily = qbase.fetchEqualRec(T_QDRAW_MODEL, modifyToRoundTypeName);
			// Originalmodel has separate spigot data
			if (getOrigFamily)
			{
				qbase.copyRecTo(ref copyToRecord);
				if (newDB.createRec(T_QDRAW_MODEL, modifyToRoundTypeName))
				{
					newDB.copyRecFrom(copyToRecord);
					MemoryStream attachment = null;
					qbase.getAttachment(ref attachment);
					newDB.setAttachment(attachment);
					newDB.saveRec();
				}
			}
		}

		/// <summary>
		/// The new family record is not saved here; AddExhaustSpigotToTempDB saves it after setting
		/// its key table, so calling this alone writes nothing.
		/// </summary>
		private void CopyFamily(string CopyFromFamilyID, ref bool getOrigFamily, CQbaseFile newDB, ref CQbRecord copyToRecord)
		{
			getOrigFamily = qbase.fetchEqualRec(T_AIRDEVICE, CopyFromFamilyID);
			qbase.copyRecTo(ref copyToRecord);
			newDB.createRec(T_AIRDEVICE, CopyFromFamilyID);
			newDB.copyRecFrom(copyToRecord);
		}

		/// <summary>
		/// Copies qbase's current record, which must be the source variant, into a new record under
		/// CopyToRecordID. It then takes pressure curves and sound tables from the exhaust spigot
		/// record and dimension data and imperial model name from the source. If createRec fails,
		/// nothing is written and the copied buffer is still returned for reuse.
		/// </summary>
		private CQbRecord CopyVariant(string CopyFromRecordID, string CopyToRecordID, string exhaustSpigotDataRecID, CQbaseFile newDB)
		{
			CQbRecord copyToRecord = null;
			qbase.copyRecTo(ref copyToRecord);
			if (newDB.createRec(T_AIRDEVICE, CopyToRecordID))
			{
				newDB.copyRecFrom(copyToRecord);
				string imperialModelName = String.Empty;
				// Each of these calls refetches a record and moves qbase's current record, so the
				// source is fetched again before its model name is read.
				var copyFromData = GetStructureArrayAttribute(qbase, A_DP_CURVE_TABLE, exhaustSpigotDataRecID, typeof(CaDpCurves));
				var copyFromLW = GetStructureArrayAttribute(qbase, A_DP_LW_TABLE, exhaustSpigotDataRecID, typeof(CQvDpLwPoints));
				var copyFromDimData = GetStructureAttribute(qbase, A_AIRDEVICE_DIM, CopyFromRecordID, typeof(CAirDeviceDimData));
				bool hasModel = qbase.fetchEqualRec(T_AIRDEVICE, CopyFromRecordID);
				if (hasModel)
				{
					qbase.getStr(A_IMPERIAL_3DMODELNAME, ref imperialModelName);
					newDB.setStr(A_IMPERIAL_3DMODELNAME, imperialModelName);
				}
				// These setters act on newDB, whose current record is still the one created above
				// because only qbase was moved.
				newDB.setStructArray(A_DP_CURVE_TABLE, copyFromData);
				newDB.setStructArray(A_DP_LW_TABLE, copyFromLW);
				newDB.setStruct(A_AIRDEVICE_DIM, copyFromDimData);
				newDB.saveRec();
			}
			return copyToRecord;
		}
		/// <summary>
		/// Returns true when the file was absent or was deleted, and false if File.Delete throws.
		/// </summary>
		public static bool DeleteDatabase(string databaseFilePath)
		{
			try
			{
				if (File.Exists(databaseFilePath) == true)
				{
					File.Delete(databaseFilePath);
				}
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}

		}
	}
}
