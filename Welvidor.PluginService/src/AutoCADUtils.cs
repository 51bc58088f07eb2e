using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Welvidor.GlobalEntities;
using System;
using System.Text;

namespace Welvidor.PluginService
{
    public static class AutoCADUtils
    {
        #region Public Enums

        public enum SelectObjectsRetVal
        {
            OK,
            Cancelled,
            Error
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dynamically retrieves the AutoCAD version
        /// </summary>
        /// <returns>AutoCAD version in the form of Major.Minor</returns>
        public static string GetAutoCADVersion()
        {
            // This reports the host application's running version as Major.Minor, for example
            // "24.1".
            return $@"{Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major.ToString()}.{Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Minor.ToString()}";
        }

        /// <summary>
        /// This creates an MText in model space on the "Brarania texts" layer, creating that layer
        /// if needed. It returns the new ObjectId. The document is locked because
        /// the database is modified.
        /// </summary>
        public static ObjectId CreateMultilineText(string text, System.Windows.Media.Media3D.Point3D point, Vector3d direction, double width, string styleName, double defaultTextHeight)
        {
            // create the insertion point for the MultilineText
            Point3d insertPoint = new Point3d(point.X, point.Y, point.Z);

            ObjectId multilineTextId = new ObjectId();

            // get the current document and database
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acDb = acDoc.Database;

            // Save the current layer - will be used to revert back after entity is added
            ObjectId saveLayerId = acDb.Clayer;

            // start a transaction
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acDb.TransactionManager.StartTransaction())
                {
                    // The text layer becomes current only while the entity is created. The MText
                    // layer is set explicitly below, so reverting Clayer before commit does not
                    // move the new text.
                    acDb.Clayer = GetLayer(acTrans, acDb, "Brarania texts");
                    BlockTable acBlkTbl;
                    acBlkTbl = acTrans.GetObject(acDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // open the block table record Model space for write
                    BlockTableRecord acBlkTblRec;
                    acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForWrite) as BlockTableRecord;

                    // create the multiline text object

                    MText acMText = new MText();
                    acMText.SetDatabaseDefaults();

                    acMText.Location = insertPoint;
                    acMText.Direction = direction;
                    acMText.Width = width;
                    acMText.TextHeight = defaultTextHeight;

                    acMText.LineWeight = LineWeight.ByLayer;

                    acMText.Contents = text;
                    // This pins the entity to the layer chosen above, independent of whatever
                    // becomes current later.
                    acMText.SetLayerId(acDb.Clayer, true);
                    // add the new object to the block table record and the transaction
                    acBlkTblRec.AppendEntity(acMText);
                    acTrans.AddNewlyCreatedDBObject(acMText, true);

                    // The Id is only valid after AppendEntity. It is captured here so it can be
                    // returned after the transaction is disposed.
                    multilineTextId = acMText.Id;

                    // Revert back to the "saved" layer
                    acDb.Clayer = saveLayerId;

                    // save the new object to the database
                    acTrans.Commit();
                }
            }

            // return the ObjectId of the new entity
            return multilineTextId;
        }

        /// <summary>
        /// Returns a layer coresponding to the given layer name
        /// If the layer can't be found, it will create a new layer with this name
        /// </summary>
        /// <param name="trans">Transaction context</param>
        /// <param name="db">Database context</param>
        /// <param name="layerName">Layer name you want to get</param>
        /// <returns>Object id corresponding to the given layer name</returns>
        public static ObjectId GetLayer(Transaction trans, Database db, string layerName)
        {
            LayerTable acLyrTbl;
            acLyrTbl = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            // The layer is created only when missing. Its color is ACI index 3, and the table is
            // reopened for write just before Add.
            if (acLyrTbl != null && !acLyrTbl.Has(layerName))
            {
                using (LayerTableRecord acLyrTblRec = new LayerTableRecord())
                {
                    // Assign the layer a color 
                    acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, 3);
                    // Create a layer with name layerName 
                    acLyrTblRec.Name = layerName;
                    // Upgrade the Layer table for write 
                    trans.GetObject(db.LayerTableId, OpenMode.ForWrite);
                    // Append the new layer to the Layer table and the transaction 
                    acLyrTbl.Add(acLyrTblRec);
                    trans.AddNewlyCreatedDBObject(acLyrTblRec, true);
                }
            }

            // Return the layer id
            if (acLyrTbl != null && acLyrTbl.Has(layerName))
            {
                return acLyrTbl[layerName];
            }
            else
                return db.Clayer;
        }
        /// <summary>
        /// Retrieves a selection of objects from Autocad
        /// </summary>
        /// <param name="prompt">Prompt that will be displayed in the command line</param>
        /// <param name="retVal">Return constant of the selection</param>
        /// <param name="singleSelection">Permits only to select a single entity if the property is set to true, false is the default value</param>
        /// <returns>Strings containing the handles of the selected objects</returns>
        public static AutocadHandles GetSelectionSet(string prompt, ref SelectObjectsRetVal retVal, bool singleSelection = false)
        {
            // The handle list is returned even on failure. Callers should check retVal.
            AutocadHandles handleList = new AutocadHandles();

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (DocumentLock doclock = doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            PromptSelectionOptions opts = new PromptSelectionOptions();
                            opts.SingleOnly = singleSelection;
                            opts.SinglePickInSpace = singleSelection;
                            opts.MessageForAdding = prompt;

                            // SingleOnly together with SinglePickInSpace ends the prompt after one
                            // pick when singleSelection is true.
                            PromptSelectionResult res = doc.Editor.GetSelection(opts);

                            if (res.Status == PromptStatus.OK)
                            {
                                SelectionSet set = res.Value;
                                // Only entities contribute handles. Each handle is stored as its
                                // hexadecimal string.
                                foreach (SelectedObject obj in set)
                                {
                                    if (obj != null)
                                    {
                                        Entity ent = tr.GetObject(obj.ObjectId, OpenMode.ForRead) as Entity;
                                        if (ent != null)
                                            handleList.Add(ent.Handle.ToString());
                                    }
                                }
                                // The list is empty unless the status is OK. Statuses other than
                                // Cancel and Error are also reported as OK.
                                retVal = SelectObjectsRetVal.OK;
                            }
                            else if (res.Status == PromptStatus.Cancel)
                                retVal = SelectObjectsRetVal.Cancelled;
                            else if (res.Status == PromptStatus.Error)
                                retVal = SelectObjectsRetVal.Error;
                            else
                                retVal = SelectObjectsRetVal.OK;
                        }
                        catch (Exception e)
                        {
                            tr.Abort();
                            new Exception(e.Message);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                new Exception(e1.Message);
            }
            return handleList;
        }
        /// <summary>
        /// Retrieves the xdata value stored in a given xdata key
        /// </summary>
        /// <param name="AcadObject">Autocad handle of the object</param>
        /// <param name="AppName">XData name</param>
        /// <param name="StringName">XData string name</param>
        /// <returns>Xdata value for the given name</returns>
        public static string GetXData(object AcadObject, string AppName, string StringName)
        {
            StringBuilder iStringValue = new StringBuilder();
            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // This is a read-only lookup with no document lock. The transaction is always
                // aborted in finally because nothing is changed.
                using (Transaction tr = acDoc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The handle arrives as an object and is parsed as hexadecimal through
                        // dynamic dispatch, so anything Convert.ToInt64(x, 16) accepts will work.
                        long handleValue = Convert.ToInt64((dynamic)AcadObject, 16);
                        Entity acEnt = (Entity)tr.GetObject(acDoc.Database.GetObjectId(false, new Handle(handleValue), 0), OpenMode.ForRead);
                        if (acEnt != null)
                        {
                            using (ResultBuffer acRb = acEnt.GetXDataForApplication(AppName))
                            {
                                if (acRb != null)
                                {
                                    TypedValue[] values = acRb.AsArray();
                                    bool bFinish = true;
                                    // Chunks are read in index order 1, 2, 3 and so on, stopping
                                    // at the first missing index. This relies on SetXData writing
                                    // consecutive indices. There can never be more chunks than
                                    // XData entries, which is why the loop is bounded by
                                    // values.Length.
                                    for (int i = 0; i < values.Length && bFinish; i++)
                                    {
                                        StringBuilder sTmp = new StringBuilder();
                                        // The prefix includes the opening quote, so "Desc:1=\""
                                        // cannot match the chunk "Desc:10=\"".
                                        sTmp.AppendFormat("{0}:{1}=\"", StringName, i + 1);
                                        bFinish = false;
                                        for (int j = 0; j < values.Length; j++)
                                        {
                                            if (values[j].TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                            {
                                                if (((string)values[j].Value).IndexOf(sTmp.ToString()) == 0)
                                                {
                                                    // This drops the Name:index=" prefix and the single
                                                    // closing quote, leaving only the chunk text to
                                                    // append.
                                                    iStringValue.Append(((string)values[j].Value).Substring(sTmp.Length, ((string)values[j].Value).Length - sTmp.Length - 1));
                                                    bFinish = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        new CustomException(e.ToString());
                    }
                    finally
                    {
                        tr.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                new CustomException(e.ToString());
            }
            // If the object or the app data is not found, this returns an empty string.
            return iStringValue.ToString();
        }
        /// <summary>
        /// Stores a value in a given Xdata key
        /// </summary>
        /// <param name="ObjectHandle">Autocad handle of the object</param>
        /// <param name="AppName">XData name</param>
        /// <param name="StringName">XData string name</param>
        /// <param name="StringValue">Value you want to store</param>
        public static void SetXData(string ObjectHandle, string AppName, string StringName, string StringValue)
        {
            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (DocumentLock doclock = acDoc.LockDocument())
                {
                    using (Transaction tr = acDoc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Handles are hex strings, the same form GetSelectionSet returns.
                            Handle h = new Handle(Convert.ToInt64(ObjectHandle, 16));
                            Entity acEnt = (Entity)tr.GetObject(acDoc.Database.GetObjectId(false, h, 0), OpenMode.ForWrite);
                            // The app name must be registered in the RegApp table before XData
                            // tagged with it is assigned to the entity.
                            AddRegAppTableRecord(tr, acDoc.Database, AppName);
                            ResultBuffer acRb = new ResultBuffer(
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, AppName));
                            // Each chunk is stored as Name:index="chunk" in one XData string of
                            // at most 255 characters, so the chunk size is 255 less the name
                            // length, two index digits and four characters for the separators
                            // and quotes. With StringName "Desc" that gives 255 - 4 - 2 - 4 =
                            // 245 characters per chunk.
                            int iDataSize = 255 - StringName.Length - 2 - 4;
                            // lCounter is one more than the number of chunks, because the loop
                            // below runs from 1 while i < lCounter. For a 500-character value
                            // and a 245 chunk size, 500 / 245 = 2 with remainder 10, so there
                            // are 3 chunks and lCounter = 4. An empty value gives lCounter = 1,
                            // so no strings are added and only the app name is stored.
                            int lCounter = 1 + ((StringValue.Length % iDataSize == 0) ? StringValue.Length / iDataSize : StringValue.Length / iDataSize + 1);
                            for (int i = 1; i < lCounter; i++)
                            {
                                // Chunk i covers characters from (i - 1) * iDataSize. Every chunk
                                // but the last is full size, and the last takes the rest: 500 -
                                // 2 * 245 = 10 in the example. Indices are 1-based to match
                                // what GetXData looks for.
                                acRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, string.Format("{0}:{1}=\"{2}\"", StringName, i, StringValue.Substring((i - 1) * iDataSize, i * iDataSize < StringValue.Length ? iDataSize : StringValue.Length - (i - 1) * iDataSize))));
                            }
                            using (acRb)
                            {
                                // Assigning XData that starts with an app name replaces that
                                // application's earlier XData on the entity, so stale chunks from
                                // a longer earlier value do not survive.
                                acEnt.XData = acRb;
                            }
                            tr.Commit();
                        }
                        catch (Exception e)
                        {
                            tr.Abort();
                            new CustomException(e.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new CustomException(e.ToString());
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the ObjectId corresponding to the handle
        /// </summary>
        /// <param name="handleStr">Handle of the object</param>
        /// <returns>ObjectID for the object referenced by the given handle</returns>
        public static ObjectId GetObjectId(string handleStr)
        {
            // get the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // This expects a hex handle string. Parsing happens outside the try, so a malformed
            // string throws rather than returning a null id.
            long handleLong = Convert.ToInt64(handleStr, 16);

            Handle handle = new Handle(handleLong);

            ObjectId objId = new ObjectId();

            try
            {
                // attempt to get the objectId:
                objId = acDoc.Database.GetObjectId(false, handle, 0);
            }
            catch (Exception)
            {
                // if this failed, return null without throw 
                ObjectId nullId = new ObjectId();
                // A handle that is not in the drawing yields ObjectId.Null instead of an
                // exception.
                return nullId;
            }

            return objId;
        }
        /// <summary>
        /// Common method to add RegAppTableRecord from the transaction
        /// </summary>
        /// <param name="tr">Transaction in which RegAppTableRecord has to be added</param>
        /// <param name="db">AutoCAD database</param>
        /// <param name="name">RegApp name which should be added in RegAppTable</param>
        private static void AddRegAppTableRecord(Transaction tr, Database db, string name)
        {
            RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
            // The table is upgraded to write only when a new record is needed, so repeated calls
            // with the same name change nothing.
            if (!rat.Has(name))
            {
                rat.UpgradeOpen();
                RegAppTableRecord ratr = new RegAppTableRecord();
                ratr.Name = name;

                rat.Add(ratr); tr.AddNewlyCreatedDBObject(ratr, true);
            }
        }
        #endregion
    }
}
