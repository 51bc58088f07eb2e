/*
 * Links product records with the active AutoCAD drawing. It builds product objects from server
 * items and places them as custom parts whose geometry comes from a QpdProductManager, then reads
 * them back from selected entities. Each placed part carries its product serialized as XData under
 * the application name with the key "ExpData". Export writes that XData, and the import, select
 * and hole-editing methods only find parts that carry it. Hole editing deserializes a selected
 * hood, prompts for circle or rectangle holes in hood-local coordinates, then regenerates geometry
 * from GenerateQPDParams and rewrites the XData. A counter shared by all instances numbers the
 * devices sent to a BelviLix project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Threading.Tasks;


using Brarania.BusinessLayerEntities;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Welvidor.GlobalEntities;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Welvidor.PluginService
{
  public class QpdService
  {
    #region --- DATAMEMBERS ---
    //For Exports
    static private Object lockker = new Object();
    /// <summary>
    /// Static, so numbering continues across every QpdService instance for the life of the process;
    /// ExportQpdProductToBelvilix increments it before use, so the first device is named "AcDev1".
    /// </summary>
    static int m_HowManyDevicesHasBeenImported = 0;
    /// <summary>
    /// Receives exceptions caught in ExportQpdProductToAutocad; the selection and hole-editing
    /// methods let theirs propagate to the caller.
    /// </summary>
    IErrorHandler m_ErrorHandler;
    #endregion

    /// <summary>
    /// Passed to the QpdProductManager used for parameter and DXF lookups; the geometry requests
    /// below use a fixed identifier instead.
    /// </summary>
    private readonly string m_ManufacturerID;
    /// <summary>
    /// Application name under which the "ExpData" XData is read and written, so parts written under
    /// another name are not found by the import and edit methods.
    /// </summary>
    private readonly string m_ApplicationName;
    private readonly string m_ApplicationTempFolder;   // 1.95i
    public QpdService(IErrorHandler errorhandler, string pManufacturerID, string pApplicationName, string pAppTempFolder)  
    {
      m_ManufacturerID = pManufacturerID;
      m_ApplicationName = pApplicationName;
      m_ErrorHandler = errorhandler;
      m_ApplicationTempFolder = pAppTempFolder;    // 1.95i
    }

    /// <summary>
    /// Search from plugin service for qpd-products having the wanted type or its subclasses
    /// </summary>
    /// <param name="QpdProducts"></param>
    /// <returns>List of specific type objects</returns>
    public List<T> GetAllOfType<T, U>(List<U> QpdProducts, bool drawPicture = false, bool getQPDParams = true) where T : IQpdProduct, new() where U : Welvidor.GlobalEntities.ProductItem
    {
      // Produces exactly one T per input item, in input order; an empty input list gives an empty
      // result.
      List<T> AllOfType = new List<T>();
      // One manager serves the whole loop; with getQPDParams it makes one GetQpdParams request per
      // item.
      QpdProductManager QPD = new QpdProductManager(this.m_ManufacturerID);
      foreach (var obj in QpdProducts)
      {
        T BraraniaProduct = new T();
        BraraniaProduct.QpdServerID = obj.ID;
        BraraniaProduct.ProductCode = obj.ProductCode;
        // Every product gets the string form of partClassId.none as its class id, whatever the
        // input item's kind.
        partClassId classid = partClassId.none;
        BraraniaProduct.QpdClassId = classid.ToString();
        if (getQPDParams)
        {
          BraraniaProduct.QpdParams = QPD.GetQpdParams(obj.ID);
        }
        AllOfType.Add(BraraniaProduct);
      }
      return AllOfType;
    }


    #region --- Export to AutoCADV1.95a ---
    /// <summary>
    /// Steps: fetch the DXF, create the custom part at a default or inherited pose, attach
    /// geometry, then either let the user drag a new part or erase the replaced one. It then adds
    /// info text for some product kinds and finally writes the serialized product as XData. A
    /// failure while creating the part logs the error and returns before anything is erased.
    /// </summary>
    public void ExportQpdProductToAutocad<T, U>(T obj, ISerializer<U> Serializer, string OldDeviceHandle) where T : IQpdProduct where U : class, T
    {
      try
      {
        QpdProductManager QPD = new QpdProductManager(this.m_ManufacturerID);

        // Downloads the DXF for the product's current parameters into the application temp folder.
        string dxfFilePath = QPD.GetDxfFile(obj.QpdServerID, m_ApplicationTempFolder, obj.GenerateQPDParams());  //1.95i

        // This is always false, so the create block always runs. If it fails, the error is logged
        // and the export stops.
        bool ignoreUeErrors = false;
        string handle = string.Empty;

        if (!ignoreUeErrors)
        {
          try
          {
            string part_type = @"1";
            // Default pose for a new part: at the origin, pointing along +X, with Z up.
            Point3D position = new Point3D(0, 0, 0);
            Vector3D direction = new Vector3D(1, 0, 0);
            Vector3D normal = new Vector3D(0, 0, 1);

            // For hoods, left-handed points along -Y and right-handed along +Y; if both checks
            // were true, +Y would win because it is assigned second.
            if (obj is Hood)
            {
              Hood h = obj as Hood;
              if (h.IsLeftHanded())
              {
                direction = new Vector3D(0, -1, 0);
              }
              if (h.IsRightHanded())
              {
                direction = new Vector3D(0, 1, 0);
              }
            }

            // When replacing a device, the new part takes the old part's position, direction and
            // normal, overriding the hood-hand direction chosen above.
            if (!string.IsNullOrEmpty(OldDeviceHandle))
            {
              position = MagiComAttributeUtils.GetPartAttribute<Point3D>(OldDeviceHandle, "/part/position/wcs");
              direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(OldDeviceHandle, "/part/direction/wcs");
              normal = MagiComAttributeUtils.GetPartAttribute<Vector3D>(OldDeviceHandle, "/part/normal/wcs");
            }

            handle = MagiComPartsUtils.CreateCustomObject(part_type, position, direction, normal, "", obj.ProductCode, "");

            //setting custom geometry
            var qpdclient = new QpdProductManager("BelviLix plugin for Brarania");
            string qpdparams = obj.GenerateQPDParams();
            var ms = qpdclient.GetQmodelAsStream(obj.QpdServerID, qpdparams);

            MagiComPartsUtils.SetGeometryForCustomObject(handle, ms, qpdparams, null);

          }
          catch (System.Exception e)
          {
            // Returning here skips both Move and the erase below, so on a replacement the old
            // device is left in the drawing.
            m_ErrorHandler.AddError(e);
            return;
          }
        }

        // A new part is positioned interactively by the user; a replacement instead keeps the old
        // pose, and the old part is removed.
        if (string.IsNullOrEmpty(OldDeviceHandle))
        {  //1.06d
          Move(handle);
        }
        else
        {
          // The old part and its info-text entity are erased together; the text's handle is taken
          // from the old part's own stored XData.
          AutocadHandles handles = new AutocadHandles();     //1.67d
          handles.Add(OldDeviceHandle);                      //1.73a
          string Data = AutoCADUtils.GetXData(OldDeviceHandle, m_ApplicationName, "ExpData");
          U AOldDev = Serializer.DeSerialize(Data);
          if (!string.IsNullOrEmpty(AOldDev.InfoTextId))
          {
            handles.Add(AOldDev.InfoTextId);
          }
          MagiComUtils.ErasePart(handles);
        }
        //create mtext
        //1.67g
        string textStyle = "BraraniaTextStyle";
        // Info text for a DeviceInfo is only drawn for Extract or Supply air sides and only when
        // IsAdditionalText is set.
        DeviceInfo DevInfo = obj as DeviceInfo;
        if (DevInfo != null && (DevInfo.Airside == eAirSide.Extract || DevInfo.Airside == eAirSide.Supply) && DevInfo.IsAdditionalText)
        {
          // The pose is read back from the drawing because the jig may have moved the part after
          // it was created.
          DevInfo.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
          DevInfo.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
          Point3D AdditionalTextPosition = DevInfo.GetInfoTextLocation();

          // Keeps text readable: direction (-1,0,0) gives 180°, so it is flipped to (1,0,0);
          // (0,-1,0) gives 90° with Y below 0.01, so it is flipped to (0,1,0); (0,1,0) gives 90°
          // with Y = 1, so it is kept. Z is never changed.
          float angle_between = (float)Vector3D.AngleBetween(DevInfo.Direction, new Vector3D(1, 0, 0));
          if (angle_between > 90 || (Math.Abs(angle_between - 90) < 0.01 && DevInfo.Direction.Y < 0.01))
          {
            DevInfo.Direction = new Vector3D(DevInfo.Direction.X * -1, DevInfo.Direction.Y * -1, DevInfo.Direction.Z);
          }

          string infotext = DevInfo.GetInfoText();
          // Width and height are passed as absolute values, so negative stored sizes still give
          // positive text sizes.
          ObjectId newMText = AutoCADUtils.CreateMultilineText(infotext, AdditionalTextPosition, new Vector3d(DevInfo.Direction.X, DevInfo.Direction.Y, DevInfo.Direction.Z), Math.Abs(DevInfo.TextWidth), textStyle, Math.Abs(DevInfo.TextHeight));
          //1.70
          obj.InfoTextId = System.Convert.ToString(newMText.Handle.Value, 16);
        }
        // Same text steps as above for lights, with no air-side condition; if obj matched several
        // of these kinds, the last block's InfoTextId would be the one kept.
        Brarania.BusinessLayerEntities.Light LightInfo = obj as Brarania.BusinessLayerEntities.Light;
        if (LightInfo != null && LightInfo.IsAdditionalText)
        {
          LightInfo.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
          LightInfo.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
          Point3D AdditionalTextPosition = LightInfo.GetInfoTextLocation();

          float angle_between = (float)Vector3D.AngleBetween(LightInfo.Direction, new Vector3D(1, 0, 0));
          if (angle_between > 90 || (Math.Abs(angle_between - 90) < 0.01 && LightInfo.Direction.Y < 0.01))
          {
            LightInfo.Direction = new Vector3D(LightInfo.Direction.X * -1, LightInfo.Direction.Y * -1, LightInfo.Direction.Z);
          }

          string infotext = LightInfo.GetInfoText();
          ObjectId newMText = AutoCADUtils.CreateMultilineText(infotext, AdditionalTextPosition, new Vector3d(LightInfo.Direction.X, LightInfo.Direction.Y, LightInfo.Direction.Z), Math.Abs(LightInfo.TextWidth), textStyle, Math.Abs(LightInfo.TextHeight));
          //1.70
          obj.InfoTextId = System.Convert.ToString(newMText.Handle.Value, 16);
        }
        // Same text steps for distribution boxes.
        DistributionBox DistBoxInfo = obj as DistributionBox;
        if (DistBoxInfo != null && DistBoxInfo.IsAdditionalText)
        {
          DistBoxInfo.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
          DistBoxInfo.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
          Point3D AdditionalTextPosition = DistBoxInfo.GetInfoTextLocation();

          float angle_between = (float)Vector3D.AngleBetween(DistBoxInfo.Direction, new Vector3D(1, 0, 0));
          if (angle_between > 90 || (Math.Abs(angle_between - 90) < 0.01 && DistBoxInfo.Direction.Y < 0.01))
          {
            DistBoxInfo.Direction = new Vector3D(DistBoxInfo.Direction.X * -1, DistBoxInfo.Direction.Y * -1, DistBoxInfo.Direction.Z);
          }

          string infotext = DistBoxInfo.GetInfoText();
          ObjectId newMText = AutoCADUtils.CreateMultilineText(infotext, AdditionalTextPosition, new Vector3d(DistBoxInfo.Direction.X, DistBoxInfo.Direction.Y, DistBoxInfo.Direction.Z), Math.Abs(DistBoxInfo.TextWidth), textStyle, Math.Abs(DistBoxInfo.TextHeight));
          //1.70
          obj.InfoTextId = System.Convert.ToString(newMText.Handle.Value, 16);
        }

        //Save our xtended data
        string XData = Serializer.Serialize((obj as U));
        // Written last so the serialized data includes any InfoTextId set above; the data is
        // attached to the new part's handle.
        AutoCADUtils.SetXData(handle, m_ApplicationName, "ExpData", XData);
      }
      catch (System.Reflection.ReflectionTypeLoadException ex)
      {
        // Collects every loader exception's message, plus the fusion log when the cause is a
        // missing file, separated by blank lines, into one logged exception.
        var sb = new StringBuilder();
        foreach (System.Exception exSub in ex.LoaderExceptions)
        {
          sb.AppendLine(exSub.Message);
          FileNotFoundException exFileNotFound = exSub as FileNotFoundException;
          if (exFileNotFound != null)
          {
            if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
            {
              sb.AppendLine("Fusion Log:");
              sb.AppendLine(exFileNotFound.FusionLog);
            }
          }
          sb.AppendLine();
        }
        string errorMessage = sb.ToString();

        //Display or log the error based on your application.
        m_ErrorHandler.AddError(new System.Exception(errorMessage));
      }

      catch (System.Exception e)
      {
        // Any other failure is only logged; parts already created or erased stay as they are.
        m_ErrorHandler.AddError(e);
      }
    } //---ExportQpdProductToAutocad---

    /// <summary>
    /// Runs the jig on the single part, starting from its current position. Any result other than
    /// OK erases the part and returns false; ExportQpdProductToAutocad ignores this return value.
    /// </summary>
    private bool Move(string handle, double installationHeight = 0)
    {
      double inst_height = installationHeight;

      AutocadHandles working_handles = new AutocadHandles();     //1.67d
      working_handles.Add(handle);
      Point3D flowstart_position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
      JigglerUtils.JigglingResult result = JigglerUtils.Jigg(working_handles, flowstart_position, true, false, true);
      if (result != JigglerUtils.JigglingResult.JigglingResultOk)
      {
        MagiComUtils.ErasePart(working_handles);
        handle = string.Empty;
        return false;
      }
      return true;
    }//--- Move ---

    #endregion

    #region --- Import from AutoCADV1.95a ---
    public List<T> ImportQpdProductsFromAutocad<T>(ISerializer<T> Serializer, TaskScheduler backToMainThread) where T : IProductGeometry, IQpdProduct
    {
      List<T> products = new List<T>();



      AutoCADUtils.SelectObjectsRetVal selectResult = AutoCADUtils.SelectObjectsRetVal.OK;    //1.67e
      // Prompts the user; every handle in the returned set is processed below.
      AutocadHandles handles = AutoCADUtils.GetSelectionSet("Select Brarania objects to export", ref selectResult);

      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      // The document is locked, and entities are opened inside a transaction that is disposed
      // without a commit, since nothing is written.
      using (doc.LockDocument())
      {
        using (Transaction tr = doc.TransactionManager.StartTransaction())
        {
          foreach (string handle in handles)
          {
            DBObject dbObj = tr.GetObject(AutoCADUtils.GetObjectId(handle), OpenMode.ForRead);
            string XData = null;

            // Entities without "ExpData" return empty here and are skipped below.
            XData = AutoCADUtils.GetXData(handle, m_ApplicationName, "ExpData");

            // Selected objects with no "ExpData" are skipped, so objects that are not Brarania
            // objects drop out quietly.
            if (!string.IsNullOrEmpty(XData))
            {
              T product = Serializer.DeSerialize(XData);
              // The pose stored in the XData is replaced by the part's live pose from the drawing,
              // so moves made in AutoCAD are picked up.
              product.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
              product.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
              product.Normal = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/normal/wcs");

              //read qpd params from autocad geometry so user can refresh model geometry after change in qpdparams
              if (product is Hood)
              {
                // For hoods, the params stored with the geometry override the serialized ones; a
                // failed read or an empty value leaves the deserialized params unchanged.
                string qpdParams = string.Empty;
                try
                {
                  qpdParams = MagiComAttributeUtils.GetPartAttribute<string>(handle, "/part/geometry/source[3]/qmodel/params");
                }
                catch (System.Exception)
                {
                }
                if (!string.IsNullOrEmpty(qpdParams))
                {
                  product.QpdParams = qpdParams;
                }
              }

              // Results follow the order of the selection set.
              products.Add(product);
            }
          }
        }
      }
      return products;
    }//--- ImportQpdProductsFromAutocad ---

    /// <summary>
    /// Same steps as ImportQpdProductsFromAutocad, but each product also records its handle so it
    /// can be edited in place; hood params are not refreshed. Every selected part with XData is
    /// returned, even though the prompt asks for a single object.
    /// </summary>
    public List<T> SelectQpdProductFromAutocad<T>(ISerializer<T> Serializer, TaskScheduler backToMainThread) where T : IProductGeometry, IQpdProduct
    {
      List<T> products = new List<T>();

      AutoCADUtils.SelectObjectsRetVal selectResult = AutoCADUtils.SelectObjectsRetVal.OK;    //1.67e
      AutocadHandles handles = AutoCADUtils.GetSelectionSet("Select Brarania object for editing", ref selectResult);

      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      using (doc.LockDocument())
      {
        using (Transaction tr = doc.TransactionManager.StartTransaction())
        {
          foreach (string handle in handles)
          {
            DBObject dbObj = tr.GetObject(AutoCADUtils.GetObjectId(handle), OpenMode.ForRead);
            string XData = null;

            XData = AutoCADUtils.GetXData(handle, m_ApplicationName, "ExpData");

            if (!string.IsNullOrEmpty(XData))
            {
              T product = Serializer.DeSerialize(XData);
              product.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
              product.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
              product.Normal = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/normal/wcs");
              product.Handle = handle;

              products.Add(product);
            }
          }
        }
      }
      return products;
    }//--- SelectQpdProductFromAutocad ---

    #region Brarania Edit Feature

    /// <summary>
    /// Returns 0 if at least one selected entity deserialized to a non-null hood and -1 otherwise.
    /// Each such hood has all four hole slots reset, its geometry regenerated and its XData
    /// rewritten.
    /// </summary>
    public int RemoveHoles(ISerializer<Hood> Serializer, TaskScheduler backToMainThread)
    {
      Hood hood = null;
      AutoCADUtils.SelectObjectsRetVal selectResult = AutoCADUtils.SelectObjectsRetVal.OK;    //1.67e
      AutocadHandles handles = AutoCADUtils.GetSelectionSet("\nSelect Brarania hood where all holes will be removed", ref selectResult, true);

      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      using (doc.LockDocument())
      {
        using (Transaction tr = doc.TransactionManager.StartTransaction())
        {
          foreach (string handle in handles)
          {
            // All selected hoods share one transaction, which is committed once after the loop.
            DBObject dbObj = tr.GetObject(AutoCADUtils.GetObjectId(handle), OpenMode.ForWrite);
            string XData = null;

            XData = AutoCADUtils.GetXData(handle, m_ApplicationName, "ExpData");

            if (!string.IsNullOrEmpty(XData))
            {

              // With several hoods selected, this holds the last one processed; after the loop it
              // only serves the null check.
              hood = Serializer.DeSerialize(XData);

              if (hood != null)
              {
                hood.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
                hood.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
                hood.Normal = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/normal/wcs");
                hood.Handle = handle;

                // All four slots get newly constructed Hole objects before regeneration, so the
                // generated params are built from these defaults.
                hood.hoodBuildInfo.Hole1 = new Hole();
                hood.hoodBuildInfo.Hole2 = new Hole();
                hood.hoodBuildInfo.Hole3 = new Hole();
                hood.hoodBuildInfo.Hole4 = new Hole();


                //Update geometry to database.
                var qpdclient = new QpdProductManager("BelviLix plugin for Brarania");
                string qpdparams = hood.GenerateQPDParams();
                var ms = qpdclient.GetQmodelAsStream(hood.QpdServerID, qpdparams);
                MagiComPartsUtils.SetGeometryForCustomObject(hood.Handle, ms, qpdparams, null);

                //Save XDATA to database.
                string hood_serialized = Serializer.Serialize(hood);
                AutoCADUtils.SetXData(hood.Handle, m_ApplicationName, "ExpData", hood_serialized);
              }
            }
          }
          tr.Commit();
        }
      }

      // This check runs after the commit, so the message only appears when no hood was processed
      // at all.
      if (hood == null)
      {
        MessageBox.Show("Brarania hood is not found. Operation is cancelled.");
        return -1;
      }
      return 0;
    }//--- RemoveHoles ---

    public int CreateHole(ISerializer<Hood> Serializer, TaskScheduler backToMainThread)
    {
      // Ends up holding the last valid hood in the selection; only that hood gets holes added.
      Hood hood = null;
      AutoCADUtils.SelectObjectsRetVal selectResult = AutoCADUtils.SelectObjectsRetVal.OK;    //1.67e
      AutocadHandles handles = AutoCADUtils.GetSelectionSet("\nSelect Brarania hood where holes will be added", ref selectResult, true);

      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      using (doc.LockDocument())
      {
        using (Transaction tr = doc.TransactionManager.StartTransaction())
        {
          foreach (string handle in handles)
          {
            // Read-only pass: the transaction is never committed, and all edits happen later in
            // AddHolesToHood.
            DBObject dbObj = tr.GetObject(AutoCADUtils.GetObjectId(handle), OpenMode.ForRead);
            string XData = null;

            XData = AutoCADUtils.GetXData(handle, m_ApplicationName, "ExpData");

            if (!string.IsNullOrEmpty(XData))
            {

              Hood temp_hood = Serializer.DeSerialize(XData);

              if (temp_hood != null)
              {
                // Case-insensitive, so "ak" and "Akt" are also refused. The whole operation stops
                // with -1 at the first such hood, even if other hoods were selected.
                if ((temp_hood.ProductCode.ToUpper().Equals("AK") || temp_hood.ProductCode.ToUpper().Equals("AKT")))
                {
                  MessageBox.Show("Creating holes for AK or AKT hoods are not allowed.");
                  return -1;
                }
                // The live pose is needed because the hole prompts convert picked points into this
                // hood's local frame.
                temp_hood.Position = MagiComAttributeUtils.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
                temp_hood.Direction = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
                temp_hood.Normal = MagiComAttributeUtils.GetPartAttribute<Vector3D>(handle, "/part/normal/wcs");
                temp_hood.Handle = handle;

                hood = temp_hood;
              }
            }
          }
        }
      }

      if (hood == null)
      {
        MessageBox.Show("Brarania hood is not found. Operation is cancelled.");
        return -1;
      }

      // Runs after the lock and the read transaction have been released; it starts its own
      // transactions.
      AddHolesToHood(hood, Serializer);
      return 0;
    }//--- CreateHole ---


    /// <summary>
    /// The loop is driven by rv: 1 means prompt for a circle next, 2 a rectangle, and 0 stop. It
    /// starts with a circle, and each routine returns its own code, so the mode persists until the
    /// user switches with a keyword. After every prompt, including a cancelled one, geometry and
    /// XData are rewritten.
    /// </summary>
    private void AddHolesToHood(Hood hood, ISerializer<Hood> Serializer)
    {
      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      Database db = doc.Database;
      int rv = 1;
      int i = 0;
      // i counts prompts, not holes, and is capped at 4. A keyword switch happens inside one
      // routine call, so it uses no extra iteration.
      while (rv > 0 && i < 4)
      {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
          BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
          BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

          // Example: circle placed, rv = 1; at the next circle prompt the user types Rectangle,
          // the rectangle routine runs and returns 2, so the third prompt asks for a rectangle.
          if (rv == 1)
            rv = CreateHoleCircle(hood, doc);
          else
            rv = CreateHoleRectangle(hood, doc);

          var qpdclient = new QpdProductManager("BelviLix plugin for Brarania");
          string qpdparams = hood.GenerateQPDParams();
          var ms = qpdclient.GetQmodelAsStream(hood.QpdServerID, qpdparams);

          MagiComPartsUtils.SetGeometryForCustomObject(hood.Handle, ms, qpdparams, null);


          //Update our xtended data
          string swap = Serializer.Serialize(hood);
          AutoCADUtils.SetXData(hood.Handle, m_ApplicationName, "ExpData", swap);


          // Each prompt's result is committed in its own transaction, so holes already added stay
          // if a later prompt is cancelled.
          tr.Commit();
        }
        i++;
      }
    }//--- AddHolesToHood ---

    /// <summary>
    /// Read on every access, so each prompt uses the UCS current at that moment.
    /// </summary>
    private Matrix3d UCS
    {
      get
      {
        return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
      }
    }

    private int CreateHoleRectangle(Hood hood, Document acDoc)
    {

      // Once the fourth slot is valid, no prompt is shown and 0 stops the caller's loop.
      if (hood.hoodBuildInfo.Hole4.IsValid())
      {
        return 0;
      }


      Point3d hood_pos_wcs = new Point3d(hood.Position.X, hood.Position.Y, hood.Position.Z);
      Vector3d hood_dir_wcs = new Vector3d(hood.Direction.X, hood.Direction.Y, hood.Direction.Z);

      // Aligning from the UCS onto the world axes gives a matrix that turns WCS coordinates into
      // UCS coordinates. The prompt's base point must be given in UCS.
      Matrix3d world2ucs = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(UCS.CoordinateSystem3d.Origin, UCS.CoordinateSystem3d.Xaxis, UCS.CoordinateSystem3d.Yaxis, UCS.CoordinateSystem3d.Zaxis,
                                                                                    Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

      Point3d basepoint_to_show = hood_pos_wcs.TransformBy(world2ucs);

      PromptPointOptions pPtOpts = new PromptPointOptions("\nSelect the first corner for rectangle hole or change to circle hole");
      pPtOpts.Keywords.Add("Circle");
      // A hidden, enabled keyword; any keyword other than Circle reaches the return 0 below and
      // ends the loop.
      pPtOpts.Keywords.Add("\r", string.Empty, string.Empty, false, true);
      pPtOpts.BasePoint = basepoint_to_show;
      pPtOpts.UseBasePoint = true;
      PromptPointResult pPtRes = acDoc.Editor.GetPoint(pPtOpts);

      switch (pPtRes.Status)
      {
        case PromptStatus.Keyword:
          switch (pPtRes.StringResult)
          {
            case "Circle":
              // Hands over to the circle prompt and returns its code, so a placed circle (1)
              // switches the loop to circle mode.
              return CreateHoleCircle(hood, acDoc);
          }
          return 0;
        case PromptStatus.OK:
          break;
        default:
          return 0;
      }

      PromptPointOptions opt_point = new PromptPointOptions("\nSelect the opposite corner for rectangle hole");
      // Rubber-bands from the first corner while the opposite corner is picked.
      opt_point.BasePoint = pPtRes.Value;
      opt_point.UseBasePoint = true;
      PromptPointResult res_point = acDoc.Editor.GetPoint(opt_point);

      if (res_point.Status != PromptStatus.OK)
      {
        return 0;
      }
      //USC to [0,0,0]
      Matrix3d UCS_2_World = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,
                                                                                      UCS.CoordinateSystem3d.Origin, UCS.CoordinateSystem3d.Xaxis, UCS.CoordinateSystem3d.Yaxis, UCS.CoordinateSystem3d.Zaxis);

      // Picked points come back in UCS; this matrix, the reverse alignment, brings them to WCS.
      Point3d hh = pPtRes.Value.TransformBy(UCS_2_World);
      Point3d ss = res_point.Value.TransformBy(UCS_2_World);


      //From selected points we create new Processing hole.
      Matrix3d moveGeomToWCS = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(hood_pos_wcs, hood.IsRightHanded() ? hood_dir_wcs.Negate() : hood_dir_wcs, hood.IsTShaped() ? hood_dir_wcs.CrossProduct(Vector3d.ZAxis) : hood_dir_wcs.CrossProduct(Vector3d.ZAxis).Negate(), Vector3d.ZAxis,
                                                                                      Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
      // Maps WCS into the hood frame: origin at the hood, X along its direction (negated if
      // right-handed), and Y as direction × Z (negated unless T-shaped). Example: hood at
      // (1000,500,0) with direction (1,0,0), neither right-handed nor T-shaped, gives Y = (0,1,0),
      // so (1200,650,0) becomes (200,150,0).
      hh = hh.TransformBy(moveGeomToWCS);
      ss = ss.TransformBy(moveGeomToWCS);


      // Size and center come from the two local corners. Corners (200,150) and (350,100) give
      // length 150, width 50, x = 200 - (-150)/2 = 275 and y = 150 - 25 = 125.
      double length = Math.Abs(hh.X - ss.X);
      double width = Math.Abs(hh.Y - ss.Y);


      double x = hh.X - (hh.X - ss.X) / 2.0;
      double y = hh.Y - (hh.Y - ss.Y) / 2.0;

      // Truncation is toward zero, so 275.9 becomes 275 and -12.7 becomes -12.
      length = Math.Truncate(length);
      width = Math.Truncate(width);
      x = Math.Truncate(x);
      y = Math.Truncate(y);
      hood.hoodBuildInfo.AddHole(new Hole { PosX = x, PosY = y, Length = length, Width = width });
      // Returning 2 keeps the caller in rectangle mode.
      return 2;
    }//--- CreateHoleRectangle ---

    private int CreateHoleCircle(Hood hood, Document acDoc)
    {
      // A full fourth slot ends the loop with 0 before any prompt, as in the rectangle routine.
      if (hood.hoodBuildInfo.Hole4.IsValid())
      {
        return 0;
      }

      Point3d hood_pos_wcs = new Point3d(hood.Position.X, hood.Position.Y, hood.Position.Z);

      Matrix3d world2ucs = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(UCS.CoordinateSystem3d.Origin, UCS.CoordinateSystem3d.Xaxis, UCS.CoordinateSystem3d.Yaxis, UCS.CoordinateSystem3d.Zaxis,
                                                                                    Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

      Point3d basepoint_to_show = hood_pos_wcs.TransformBy(world2ucs);

      PromptPointOptions pPtOpts = new PromptPointOptions("\nSelect center point for circle hole or change to rectangle hole");
      pPtOpts.Keywords.Add("Rectangle");
      pPtOpts.Keywords.Add("\r", string.Empty, string.Empty, false, true);
      pPtOpts.BasePoint = basepoint_to_show;
      pPtOpts.UseBasePoint = true;
      PromptPointResult pPtRes = acDoc.Editor.GetPoint(pPtOpts);

      switch (pPtRes.Status)
      {
        case PromptStatus.Keyword:
          switch (pPtRes.StringResult)
          {
            case "Rectangle":
              return CreateHoleRectangle(hood, acDoc);
          }
          // Any other keyword breaks out here and then fails the OK check, returning 0.
          break;
      }

      if (pPtRes.Status != PromptStatus.OK)
      {
        return 0;
      }


      PromptDistanceOptions pDisOpts = new PromptDistanceOptions("\nGive radius for circle hole");
      pDisOpts.BasePoint = pPtRes.Value;
      pDisOpts.UseBasePoint = true;
      // The radius can be typed or dragged from the picked center.
      PromptDoubleResult pDisRes = acDoc.Editor.GetDistance(pDisOpts);

      if (pDisRes.Status != PromptStatus.OK)
      {
        return 0;
      }


      Vector3d hood_dir_wcs = new Vector3d(hood.Direction.X, hood.Direction.Y, hood.Direction.Z);


      //USC to [0,0,0]
      Matrix3d UCS_2_World = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,
                                                                                      UCS.CoordinateSystem3d.Origin, UCS.CoordinateSystem3d.Xaxis, UCS.CoordinateSystem3d.Yaxis, UCS.CoordinateSystem3d.Zaxis);

      Point3d hood_center_wcs = pPtRes.Value.TransformBy(UCS_2_World);


      //From selected points we create new Processing hole.
      Matrix3d moveGeomToWCS = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(hood_pos_wcs, hood.IsRightHanded() ? hood_dir_wcs.Negate() : hood_dir_wcs, hood.IsTShaped() ? hood_dir_wcs.CrossProduct(Vector3d.ZAxis) : hood_dir_wcs.CrossProduct(Vector3d.ZAxis).Negate(), Vector3d.ZAxis,
                                                                                      Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

      // Same hood-frame mapping as for rectangles, applied to the center point after converting it
      // from UCS to WCS.
      Point3d hh = hood_center_wcs.TransformBy(moveGeomToWCS);


      double x = hh.X;
      double y = hh.Y;
      // The prompt asks for a radius, but a diameter is stored: radius 37.6 doubles to 75.2, which
      // truncates to 75.
      double r = pDisRes.Value * 2;

      x = Math.Truncate(x);
      y = Math.Truncate(y);
      r = Math.Truncate(r);

      hood.hoodBuildInfo.AddHole(new Hole { PosX = x, PosY = y, Diameter = r });
      // Returning 1 keeps the caller in circle mode.
      return 1;

    }//--- CreateHoleCircle ---


    #endregion



    #region --- Helper functions ---
    /// <summary>
    /// The block name is the DXF file name turned into a repaired symbol name. On an empty handle
    /// the transaction is aborted, blockName is left unchanged and the empty string is returned;
    /// otherwise it is committed and blockName is set.
    /// </summary>
    protected string CreateACADBlockFromDXF(string applicationName, string dxfFileName, ref string blockName)
    {
      string block_handle = string.Empty;
      Document doc = AcadApp.DocumentManager.MdiActiveDocument;
      using (doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
      {
        using (Transaction tr = doc.TransactionManager.StartTransaction())
        {
          //Use filename as blockname
          string name = SymbolUtilityServices.GetSymbolNameFromPathName(dxfFileName, "dxf");
          name = SymbolUtilityServices.RepairSymbolName(name, false); //fix blockname


          block_handle = InsertDxfBlock(dxfFileName, name);
          if (block_handle == string.Empty)
          {
            tr.Abort();
            return block_handle;
          }

          //Save the new object to the database
          tr.Commit();
          blockName = name;
        }
      }
      return block_handle;
    }//--- CreateACADBlockFromDXF---

    /// <summary>
    /// True for any non-empty handle other than "0" or a single space.
    /// </summary>
    private bool IsRealAcadHandle(string block_handle)
    {
      return !string.IsNullOrEmpty(block_handle) && block_handle != "0" && block_handle != " ";
    }

    /// <summary>
    /// Reads the DXF into a separate in-memory database and inserts it into the active drawing as a
    /// block definition named BlockName. Returns that block's handle string, or empty when the file
    /// is missing or the insert fails.
    /// </summary>
    private string InsertDxfBlock(string DxfFileName, string BlockName)
    {
      // Captured before the DXF import and reassigned after it, on both the success and the
      // failure path.
      Matrix3d OldUcs = AcadApp.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
      string blockHandle = string.Empty;
      if (!File.Exists(DxfFileName)) return string.Empty;
      try
      {
        Autodesk.AutoCAD.DatabaseServices.Database curDb = AcadApp.DocumentManager.MdiActiveDocument.Database;
        using (Autodesk.AutoCAD.DatabaseServices.Database oldDb = new Autodesk.AutoCAD.DatabaseServices.Database(false, false))
        {
          // Import messages go to a log file in the system temp folder.
          oldDb.DxfIn(DxfFileName, Path.GetTempPath() + @"\InsertDxfBlock.log");
          ObjectId id = curDb.Insert(BlockName, oldDb, true);
          if (!id.IsNull && id.IsValid) blockHandle = id.Handle.ToString();
        }
      }
      catch (System.Exception ex)
      {
        // On failure blockHandle stays empty, which callers treat as no block.
        CustomException myEx = new CustomException(ex.Message);
      }
      AcadApp.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem = OldUcs;
      return blockHandle;
    }//--- InsertDxfBlock---

    /// <summary>
    /// Returns the handle string of the block definition with this name, or empty if it is absent
    /// or cannot be opened.
    /// </summary>
    private string FindBlockByName(string BlockName)
    {
      string retVal = string.Empty;
      Autodesk.AutoCAD.DatabaseServices.Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
      // Change the line below, if you need to search for a block outside of an Application
      // or using MDI interface
      using (AcadApp.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
      {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
          try
          {
            BlockTable acBlkTbl;
            acBlkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;
            if (acBlkTbl != null)
            {
              if (acBlkTbl.Has(BlockName))
              {
                //If the name exists then see if we can open it
                BlockTableRecord btr = tr.GetObject(acBlkTbl[BlockName], OpenMode.ForRead, false) as BlockTableRecord;
                if (btr != null)
                  retVal = btr.Handle.ToString();
              }
            }
          }
          catch (System.Exception ex)
          {
            CustomException myEx = new CustomException(ex.Message);
          }
          finally
          {
            // Aborting in finally ends this read-only transaction on both the success and the
            // failure path.
            tr.Abort();
          }
        }
      }
      return retVal;
    }//--- FindBlockByName ---



    #endregion

    #endregion

    #region --- Export to BelviLixV1.96b ---
    /// <summary>
    /// Numbers each device sent to the project. The counter rises even when the lookup fails, so
    /// names can skip: if the second call fails, the third device is still named "AcDev3".
    /// </summary>
    public void ExportQpdProductToBelvilix<T>(T obj, string product_database) where T : IQpdProduct
    {
      m_HowManyDevicesHasBeenImported++;

      string productKey = string.Empty;
      string familyID = string.Empty;
      QPDUtils.GetProductKeyAndFamilyIDFromQpdServerID(obj.QpdServerID, out productKey, out familyID);
      // The device is added only when neither the product key nor the family ID came back as
      // "ERROR".
      if (familyID != "ERROR" && productKey != "ERROR")
        MagiComProjectUtils.AddDeviceToBelviLixProject(product_database, obj.QpdClassId, "AcDev" + m_HowManyDevicesHasBeenImported.ToString(), familyID, productKey);
    }//--- ExportQpdProductToBelvilix ---
    #endregion

  }//--- class QpdService ---
}//--- namespace Welvidor.PluginService ---
