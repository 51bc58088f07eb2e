/*
 * Wraps the BricsCAD and Teigha .NET API in static helpers for a plugin. It reports the host
 * version, release year and language, and prompts the user for points, distances and selections.
 * It creates and erases drawing objects such as lines, block references, MText, layers and arrow
 * solids, and imports DXF files as block definitions. It also converts points, vectors and
 * matrices between WPF Media3D types and Teigha geometry, and between UCS and WCS. Objects move
 * between calls as hexadecimal handle strings, which GetObjectId turns back into ObjectIds. Two
 * pieces of static state are shared: the cursor point that Editor_PointMonitor records for
 * MeasureDistance, and the UCS matrix that InsertDxfBlock saves and RestoreCurrentCoordinateSystem
 * reapplies.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using BelviLix.Plugins.CAD.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Color = Teigha.Colors.Color;
using Database = Teigha.DatabaseServices.Database;
using Document = Bricscad.ApplicationServices.Document;
using Line = Teigha.DatabaseServices.Line;
using Point3d = Teigha.Geometry.Point3d;
using TextStyleTable = Teigha.DatabaseServices.TextStyleTable;
using Vector3d = Teigha.Geometry.Vector3d;

namespace BelviLix.Plugins.CAD.Utils
{
    using Bricscad = global::Bricscad.ApplicationServices.Application;

    /// <summary>
    /// Every member is static, so the class has no instance state; the fields mTrackedPoint,
    /// mTrackPoint and zmCurrentUCS are shared by every caller in the process.
    /// </summary>
    public class ACADUtils
    {
        public static Version GetCadVersion()
        {
            // Reads the version of the running host application; every version, year and title
            // helper below derives from this value.
            return Bricscad.Version;
        }

        /// <summary>
        /// Gets the cad version string.
        /// </summary>
        /// <param name="level">The level, 1 = Major, 2 = Minor, 3 = Full version string</param>
        /// <param name="separator">The separator, default '.' (dot).</param>
        /// <returns>Version in string format.</returns>
        public static String GetCadVersionString(int level = 3, char separator = '.')
        {
            string m;
            string i;

            // Level 1 gives only the major number, level 2 gives major and minor, and any other
            // level, including 0 or a negative number, gives major.minor.build; e.g. version
            // 23.1.5 with separator '_' yields "23", "23_1" and "23_1_5" for levels 1, 2 and 3.
            switch (level)
            {
                case 1:
                    m = Bricscad.Version.Major.ToString();
                    return m ?? "";
                case 2:
                    m = Bricscad.Version.Major.ToString();
                    i = Bricscad.Version.Minor.ToString();
                    return $"{m}{separator}{i}";
                default:
                    m = Bricscad.Version.Major.ToString();
                    i = Bricscad.Version.Minor.ToString();
                    var b = Bricscad.Version.Build.ToString();
                    return $"{m}{separator}{i}{separator}{b}";
            }
        }

        public static String GetCadLanguage()
        {
            // The product LCID from the dynamic linker selects a .NET culture, and only its
            // two-letter ISO code is returned, e.g. LCID 1033 gives "en"; an LCID that .NET does
            // not know makes the CultureInfo constructor throw, and nothing here catches it.
            CultureInfo ci = new CultureInfo(Teigha.Runtime.SystemObjects.DynamicLinker.ProductLcid);

            return ci.TwoLetterISOLanguageName;
        }

        public static String GetAutoCADTitle()
        {
            // Combines the fixed prefix with GetAutoCADYear, so it throws
            // ArgumentOutOfRangeException whenever the host version is not in the
            // VersionToAutoCADYear table.
            return $"AutoCAD {GetAutoCADYear()}";
        }

        public static String GetBricsCADTitle()
        {
            // Combines the fixed prefix with GetBricsCADYear, e.g. host major 23 gives "BricsCAD
            // 2023".
            return $"BricsCAD {GetBricsCADYear()}";
        }

        /// <summary>
        /// Gets the AutoCAD year.
        /// </summary>
        /// <returns></returns>
        public static int GetAutoCADYear()
        {
            // The host's own Version object is looked up in the release table, so the result
            // depends on the host reporting a major and minor pair that the table lists.
            return VersionToAutoCADYear(GetCadVersion());
        }

        /// <summary>
        /// Gets the BricsCAD year.
        /// </summary>
        /// <returns></returns>
        public static int GetBricsCADYear()
        {
            // Prefixes the major number with "20" as text and parses the result, e.g. major 23
            // gives "2023" and so 2023, while a single-digit major such as 9 gives 209.
            return int.Parse($"20{GetCadVersion().Major}");
        }

        /// <summary>
        /// Gets the release year of a AutoCAD version.
        /// </summary>
        /// <param name="acadRevisionMajor">The ACAD version major.</param>
        /// <param name="acadRevisionMinor">The ACAD revision minor.</param>
        /// <returns></returns>
        public static int VersionToAutoCADYear(int acadRevisionMajor, int acadRevisionMinor = 0)
        {
            // The Version constructor throws ArgumentOutOfRangeException for a negative major or
            // minor before the table is consulted; the build and revision numbers stay undefined
            // and are not used anyway.
            return VersionToAutoCADYear(new Version(acadRevisionMajor, acadRevisionMinor));
        }

        /// <summary>
        /// Gets the release year of a AutoCAD version.
        /// </summary>
        /// <param name="version">AutoCAD version</param>
        /// <returns></returns>
        public static int VersionToAutoCADYear(Version version)
        {
            //https://forums.autodesk.com/t5/net/maintain-backwards-compatiblity/td-p/4962161
            switch (version.Major)
            {
                // The lookup goes by major number and then by minor number, and only listed pairs
                // return. An unlisted minor under a known major breaks out to the throw at the
                // end. For example, 24.2 returns 2023 and 15.1 returns 2000, while 19.2 or 26.0
                // throws. Build and revision numbers never affect the result.
                case 1:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1982;

                        // Minors 2, 3 and 4 share one year, so all three map to 1983.
                        case 2:
                        case 3:
                        case 4:
                            return 1983;
                    }
                    break;

                case 2:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1984;

                        case 1:
                            return 1985;

                        case 5:
                            return 1986;

                        case 6:
                            return 1987;
                    }
                    break;

                case 9:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1987;
                    }
                    break;

                case 10:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1988;
                    }
                    break;

                case 11:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1990;
                    }
                    break;

                case 12:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1992;
                    }
                    break;

                case 13:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1994;
                    }
                    break;

                case 14:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1997;
                    }
                    break;

                case 15:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2000;

                        // 15.0 and 15.1 both map to 2000, so a year does not identify a single
                        // version and cannot be turned back into a minor number.
                        case 1:
                            return 2000;

                        case 2:
                            return 2002;
                    }
                    break;

                case 16:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2004;

                        case 1:
                            return 2005;

                        case 2:
                            return 2006;
                    }
                    break;

                case 17:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2007;

                        case 1:
                            return 2008;

                        case 2:
                            return 2009;
                    }
                    break;

                case 18:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2010;

                        case 1:
                            return 2011;

                        case 2:
                            return 2012;
                    }
                    break;

                case 19:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2013;

                        case 1:
                            return 2014;
                    }
                    break;

                case 20:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2015;

                        case 1:
                            return 2016;
                    }
                    break;

                case 21:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2017;
                    }
                    break;

                case 22:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2018;
                    }
                    break;

                case 23:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2019;

                        case 1:
                            return 2020;
                    }
                    break;

                // Major 24 is the only major with four listed minors, 24.0 through 24.3, mapping
                // to 2021 through 2024 in order.
                case 24:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2021;

                        case 1:
                            return 2022;
                        case 2:
                            return 2023;
                        case 3:
                            return 2024;
                    }
                    break;
                case 25:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2025;
                    }
                    break;
            }

            // Reached for any major that is not listed and for any unlisted minor of a listed
            // major; the exception names the parameter "version".
            throw new ArgumentOutOfRangeException("version", "Given version is unknown AutoCAD version.");
        }

        /// <summary>
        /// Ask a point from user.
        /// </summary>
        /// <param name="prompt"></param>
        /// <returns></returns>
        public static Point3D AcquirePoint(string prompt)
        {
            try
            {
                // The active document is read at call time, so the prompt goes to whichever
                // drawing has focus at that moment.
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                // The message is set through the Message property with a leading newline, so the
                // prompt starts on a fresh command line.
                PromptPointOptions pPtOpts = new PromptPointOptions("")
                {
                    Message = "\n" + prompt
                };
                // A cancelled prompt falls through and returns the origin.
                PromptPointResult pPtRes = doc.Editor.GetPoint(pPtOpts);
                if (pPtRes.Status == global::Bricscad.EditorInput.PromptStatus.OK)
                {
                    Point3d pt = pPtRes.Value;
                    // The coordinates are copied into a WPF Point3D exactly as the editor returns
                    // them, with no UCS or WCS transform applied here.
                    return new Point3D(pPtRes.Value.X, pPtRes.Value.Y, pPtRes.Value.Z);
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            // The origin is returned when prompting is cancelled or throws.
            return new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Inserts the block to drawing.
        /// </summary>
        /// <param name="insertPos">The insert position.</param>
        /// <param name="blockHandle">The block handle.</param>
        /// <returns></returns>
        public static string InsertBlockToDrawing(global::Teigha.Geometry.Point3d insertPos, string blockHandle)
        {
            // The handle string is read as hexadecimal; GetObjectId returns ObjectId.Null when no
            // object has that handle, and a non-hex string throws here, before the document is
            // locked.
            ObjectId blockId = GetObjectId(blockHandle);

            Document doc = Bricscad.DocumentManager.MdiActiveDocument;
            // Model space is modified, so the document is locked for writing; the lock and the
            // transaction are both released when the method exits, on success or on an exception.
            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);

            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt;
                bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord btr;
                // The reference always goes into model space, whichever space is current in the
                // editor.
                btr = tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                    OpenMode.ForWrite) as BlockTableRecord;

                BlockReference br;
                // insertPos is used exactly as given, with no UCS transform, unlike AddLine;
                // rotation and scale keep the constructor defaults.
                br = new BlockReference(insertPos, blockId);

                if (btr != null)
                {
                    btr.AppendEntity(br);
                }
                tr.AddNewlyCreatedDBObject(br, true);
                tr.Commit();

                // The new reference's handle is returned as a hexadecimal string, the same form
                // that GetObjectId, RemoveObject and DeleteObject accept.
                return br.Handle.ToString();
            }
        }

        /// <summary>
        /// Measures the length of the distance.
        /// </summary>
        /// <param name="text">The prompt.</param>
        /// <param name="callCancelCommand">if set to <c>true</c> the command is cancelled afterwards.</param>
        /// <returns></returns>
        public static double GetDistance(string text, bool callCancelCommand = true)
        {
            try
            {
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                var opts = new global::Bricscad.EditorInput.PromptDistanceOptions(text + "\n");
                // Registers a keyword whose global name is a carriage return, so the prompt can
                // end with PromptStatus.Keyword as well as OK.
                opts.Keywords.Add("\r", "", "", false, true);

                // The result's Value is returned whatever its status, so a cancel or keyword
                // result gives whatever Value that result carries; only an exception leads to the
                // 0 at the end.
                var distDouble = doc.Editor.GetDistance(opts);
                // Give CAD back it's normal functions
                if (callCancelCommand)
                {
                    // CancelCommand runs after the distance has been read, so the escape
                    // characters it queues do not interrupt this prompt.
                    CancelCommand();
                }
                return distDouble.Value;
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            return 0;
        }

        /// <summary>
        /// Last raw cursor position recorded by Editor_PointMonitor, shared across calls;
        /// MeasureDistance reads it as the end point of the measured vector.
        /// </summary>
        private static Point3d mTrackedPoint = new Point3d();
        /// <summary>
        /// Gate for Editor_PointMonitor, which records the point only while this is false; within
        /// this class the flag is only ever assigned false.
        /// </summary>
        private static bool mTrackPoint = false;
        /// <summary>
        /// Attached by MeasureDistance for the length of one measurement. RawPoint is the cursor
        /// position before object snap or ortho adjustment, so MeasureDistance applies the ortho
        /// rule to it itself.
        /// </summary>
        public static void Editor_PointMonitor(object sender, global::Bricscad.EditorInput.PointMonitorEventArgs e)
        {
            if (!mTrackPoint)
            {
                mTrackedPoint = e.Context.RawPoint;
                mTrackPoint = false;
            }
        }
        /// <summary>
        /// Measures the length of the distance.
        /// </summary>
        /// <param name="text">The prompt.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static bool MeasureDistance(string text, ref Point3D startPoint, ref Vector3D vector)
        {
            // The document is captured once, so the handler is removed from the same editor it was
            // added to, even if another drawing becomes active during the prompts.
            var doc = Bricscad.DocumentManager.MdiActiveDocument;

            // The result is true only after both prompts succeed; a failed point pick, or a
            // distance prompt ending in a status other than OK or Keyword, makes it false.
            bool measurePointsRetVal = true;
            try
            {
                mTrackPoint = false;
                // The handler is attached before the first prompt. Cursor motion during both the
                // base-point prompt and the distance prompt therefore keeps overwriting
                // mTrackedPoint. The last motion before the distance is accepted becomes the end
                // point.
                doc.Editor.PointMonitor += Editor_PointMonitor;

                // Get base point from user
                global::Bricscad.EditorInput.PromptDistanceResult measureLeangthRetVal;
                Teigha.Geometry.Point3d basePoint;
                measurePointsRetVal = AcquirePoint3d(text, out basePoint);
                if (measurePointsRetVal == true)
                {
                    // The base point is flattened to Z = 0 before it serves as the distance
                    // prompt's base and as the vector's origin.
                    basePoint = new Point3d(basePoint.X, basePoint.Y, 0);

                    // ask length from user
                    var distanceOpt = new global::Bricscad.EditorInput.PromptDistanceOptions("")
                    {
                        // With UseBasePoint set, the distance prompt measures from the flattened
                        // base point instead of asking for a first point.
                        BasePoint = basePoint,
                        UseBasePoint = true
                    };
                    distanceOpt.Keywords.Add("\r", "", "", false, true);
                    // Only the status of this result is used; the typed or picked length itself is
                    // discarded, and the vector comes from the tracked cursor point instead.
                    measureLeangthRetVal = doc.Editor.GetDistance(distanceOpt);

                    if (measureLeangthRetVal.Status == global::Bricscad.EditorInput.PromptStatus.OK || measureLeangthRetVal.Status == global::Bricscad.EditorInput.PromptStatus.Keyword)
                    {
                        bool orthoOn = false;
                        //The mTrackedPoint is in the current UCS, so we need to transform it to the WCS
                        var transformedMTrackedPoint = mTrackedPoint.TransformBy(Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());

                        orthoOn = IsOrthModeOn();
                        // The vector runs from the base point to the transformed tracked point,
                        // and all three components are kept.
                        Vector3D vec = new Vector3D(transformedMTrackedPoint.X - basePoint.X, transformedMTrackedPoint.Y - basePoint.Y, transformedMTrackedPoint.Z - basePoint.Z);
                        if (orthoOn)
                        {
                            // With ortho on, the smaller of the X and Y offsets is zeroed and Z is
                            // left alone. For example, a tracked point (5, 2, 0) from base (0, 0,
                            // 0) gives (5, 0, 0), and (1, -4, 0) gives (0, -4, 0). Equal
                            // magnitudes such as (3, 3, 0) keep both components.
                            Vector2d v1 = new Vector2d(transformedMTrackedPoint.X - basePoint.X, 0);
                            Vector2d v2 = new Vector2d(0, transformedMTrackedPoint.Y - basePoint.Y);
                            if (v1.Length < v2.Length)
                                vec.X = 0;
                            else if (v2.Length < v1.Length)
                                vec.Y = 0;
                        }

                        // The ref outputs are written only on success; on any failure the caller's
                        // startPoint and vector keep the values they were passed in.
                        vector = vec;

                        // startPoint is the flattened base point, so its Z is always 0.
                        startPoint = AcadPointToDotNetPoint(basePoint);

                        measurePointsRetVal = true;
                    }
                    else
                    {
                        measurePointsRetVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            // The handler is removed after the try/catch, so it is detached whether the prompts
            // succeeded, failed or threw.
            doc.Editor.PointMonitor -= Editor_PointMonitor;
            if (!measurePointsRetVal)
                CancelCommand();
            return measurePointsRetVal;
        }

        /// <summary>
        /// Calculates the length between 3d points.
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns></returns>
        public static double CalculateDistance(Point3D point1, Point3D point2)
        {
            // Euclidean distance between the two points; e.g. (0, 0, 0) and (3, 4, 0) give 5. The
            // Math.Abs calls do not change the value, because each difference is squared.
            return Math.Sqrt(Math.Pow((Math.Abs(point1.X - point2.X)), 2) + Math.Pow((Math.Abs(point1.Y - point2.Y)), 2) + Math.Pow((Math.Abs(point1.Z - point2.Z)), 2));
        }

        /// <summary>
        /// Selects the objects.
        /// </summary>
        /// <param name="prompt">The prompt.</param>
        /// <param name="retVal">The ret val.</param>
        /// <returns></returns>
        public static AcadHandlesList SelectObjects(string prompt, ref SelectObjectsRetVal retVal, bool singleOnly = false)
        {
            // The list is returned in every case and is filled only when the selection status is
            // OK.
            AcadHandlesList retSet = new AcadHandlesList();
            try
            {
                var doc = Bricscad.DocumentManager.MdiActiveDocument;
                // The document lock and the transaction live until the method exits, covering the
                // whole prompt and the reading of handles.
                using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);

                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // SingleOnly and SinglePickInSpace both follow singleOnly, and
                        // MessageForAdding is the prompt text shown while objects are added.
                        var opts = new global::Bricscad.EditorInput.PromptSelectionOptions() { SingleOnly = singleOnly, SinglePickInSpace = singleOnly, MessageForAdding = prompt };

                        var per = doc.Editor.GetSelection(opts);
                        if (per.Status == global::Bricscad.EditorInput.PromptStatus.OK)
                        {
                            global::Bricscad.EditorInput.SelectionSet sset = per.Value;
                            foreach (global::Bricscad.EditorInput.SelectedObject sObj in sset)
                            {
                                if (sObj != null)
                                {
                                    // Each selected id is opened for read only to read its handle;
                                    // objects that do not open as an Entity are skipped.
                                    Entity ent = tr.GetObject(sObj.ObjectId, OpenMode.ForRead) as Entity;
                                    if (ent != null)
                                    {
                                        retSet.Add(ent.Handle.ToString());
                                    }
                                }
                            }
                            // Each recognised status maps to a SelectObjectsRetVal value. retVal
                            // is assigned only in these branches, so if an exception is thrown
                            // first, the caller's value stays as it was passed in.
                            retVal = SelectObjectsRetVal.OK;
                        }
                        else if (per.Status == global::Bricscad.EditorInput.PromptStatus.Cancel)
                        {
                            retVal = SelectObjectsRetVal.Cancelled;
                        }
                        else if (per.Status == global::Bricscad.EditorInput.PromptStatus.Error)
                        {
                            retVal = SelectObjectsRetVal.Error;
                        }
                        else
                        {
                            // Every status not matched above, such as None, is reported as OK with
                            // the list left empty.
                            retVal = SelectObjectsRetVal.OK;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The transaction only reads and is never committed; on an exception it is
                        // aborted explicitly, and the list is returned with whatever handles were
                        // added before the failure.
                        tr.Abort();
                        ApplicationException tmp = new ApplicationException(ex.Message); ;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }

            return retSet;
        }

        /// <summary>
        /// Single the object selected.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns></returns>
        public static bool SingleObjectSelected(out string handle)
        {
            // handle starts empty and stays empty unless the preselected set holds exactly one
            // object.
            handle = string.Empty;
            try
            {
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                // SelectImplied reads the objects that were already selected when the command
                // started (the pickfirst set) without prompting the user.
                var sSetRes = doc.Editor.SelectImplied();
                if (sSetRes.Status == global::Bricscad.EditorInput.PromptStatus.OK)
                {
                    global::Bricscad.EditorInput.SelectionSet sSet = sSetRes.Value;
                    ObjectId[] oids = sSet.GetObjectIds();
                    if (oids.Length == 1)
                        handle = oids.First().Handle.ToString();
                    // True is returned for any successful implied selection, even one with two or
                    // more objects, so callers must also check that handle is not empty. For
                    // example, three preselected objects give true with an empty handle.
                    return true;
                }
            }
            catch
            {
                // Exceptions and any non-OK status both give false, with handle left empty.
                return false;
            }
            return false;
        }

        public static bool ObjectsSelected(out List<string> handles)
        {
            handles = new List<string>();
            try
            {
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                var sSetRes = doc.Editor.SelectImplied();
                if (sSetRes.Status == global::Bricscad.EditorInput.PromptStatus.OK)
                {
                    global::Bricscad.EditorInput.SelectionSet sSet = sSetRes.Value;
                    ObjectId[] oids = sSet.GetObjectIds();
                    // An OK status with no ids returns false, so a true result always comes with
                    // at least one handle.
                    if (!oids.Any())
                        return false;
                    // Handles are added as hexadecimal strings in the order the selection set
                    // reports its ids.
                    handles.AddRange(oids.Select(objectId => objectId.Handle.ToString()));
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Cancels drawing command.
        /// </summary>
        public static void CancelCommand()
        {
            // Queues two escape characters on the active document's command line with echo off;
            // SendStringToExecute queues them instead of running them before this method returns.
            Bricscad.DocumentManager.MdiActiveDocument.SendStringToExecute("\x1B\x1B", false, false, false);
        }

        #region Public methods in geometry

        /// <summary>
        /// Adds the line.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        public static string AddLine(Point3D startPoint, Point3D endPoint)
        {
            try
            {
                // The outer try covers locking the document and starting the transaction; the
                // inner try covers building and appending the line.
                var doc = Bricscad.DocumentManager.MdiActiveDocument;
                using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    Line line = null;
                    try
                    {
                        BlockTable bt;
                        bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;

                        BlockTableRecord btr;
                        btr = tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                            OpenMode.ForWrite) as BlockTableRecord;

                        // The given coordinates are taken as UCS coordinates: the line is built
                        // from them and then moved into WCS. For example, with a UCS whose origin
                        // is (10, 0, 0) and whose axes are unchanged, a line from (0, 0, 0) to (1,
                        // 0, 0) ends up from (10, 0, 0) to (11, 0, 0).
                        line = new Line(new Point3d(startPoint.X, startPoint.Y, startPoint.Z), new Point3d(endPoint.X, endPoint.Y, endPoint.Z));
                        // Position the line according to the current UCS.
                        line.TransformBy(doc.Editor.CurrentUserCoordinateSystem);
                        ObjectId idEntity = btr.AppendEntity(line);
                        tr.AddNewlyCreatedDBObject(line, true);
                        tr.Commit();
                        // The new line's handle is returned from inside the transaction's using
                        // block, after Commit; every failure path returns an empty string instead.
                        return idEntity.Handle.ToString();
                    }
                    catch (Exception ex)
                    {
                        // Aborting discards the partly built line, so a failure never leaves a
                        // half-added entity behind.
                        tr.Abort();
                        ApplicationException tmp = new ApplicationException(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            return "";
        }

        /// <summary>
        /// Builds a two-solid arrow, a cylindrical shaft plus a conical head, along arrowDirection,
        /// turned about that axis so local X follows arrowNormal. It appends both solids to
        /// entities without adding them to any database, so appending them to a drawing is up to
        /// the caller.
        /// </summary>
        public static void CreateArrow(ref List<Entity> entities, Point3D startPt, Vector3D arrowDirection, Vector3D arrowNormal, double length, int color, bool mirror)
        {
            // The head takes a fifth of the length, and the shaft takes what remains after twice
            // that. For example, length 10 gives a head height of 2, a head radius of 2, a shaft
            // height of 6 and a shaft radius of 2/3. These values are passed to CreateFrustum as
            // radii.
            var head = length / 5;
            var headDiameter = head;
            var tail = length - head * 2;
            var tailDiameter = headDiameter / 3;

            // Without mirroring, the reference point moves 2·head along the direction. The shaft
            // centre then lands at 2·head + tail/2 and the head centre at 2·head + tail, i.e. 7
            // and 10 for length 10. With mirroring, the reference point moves to the far end and
            // the direction flips, so the centres land at 7 and 4 from startPt.
            Point3D useStartPt = startPt;
            if (mirror)
            {
                useStartPt = useStartPt + (arrowDirection * length);
                arrowDirection = -arrowDirection;
            }
            else
            {
                useStartPt = useStartPt + (arrowDirection * head * 2);
            }

            Solid3d p3 = new Solid3d();
            Solid3d p4 = new Solid3d();

            // CreateFrustum takes height, base X radius, base Y radius and top X radius. A top
            // radius of 0 makes the head a cone, and equal top and base radii make the shaft a
            // cylinder; both are centred on the origin along Z.
            p3.CreateFrustum(head, headDiameter, headDiameter, 0);
            p4.CreateFrustum(tail, tailDiameter, tailDiameter, tailDiameter);

            p4.ColorIndex = color;
            p3.ColorIndex = color;

            // AlignCoordinateSystem maps a frame at the origin with direction Z and normal X onto
            // a frame at the target centre with arrowDirection and arrowNormal. Each solid's Z
            // axis therefore follows the arrow and its X axis follows arrowNormal before
            // conversion to a Teigha matrix.
            p4.TransformBy(DotNetMatrixToAcadMatrix(ACADUtils.AlignCoordinateSystem(new Point3D(0, 0, 0), new Vector3D(0, 0, 1), new Vector3D(1, 0, 0), MovePointByVector(useStartPt, arrowDirection * tail / 2.0), arrowDirection, arrowNormal)));
            p3.TransformBy(DotNetMatrixToAcadMatrix(ACADUtils.AlignCoordinateSystem(new Point3D(0, 0, 0), new Vector3D(0, 0, 1), new Vector3D(1, 0, 0), MovePointByVector(useStartPt, arrowDirection * tail), arrowDirection, arrowNormal)));
            // The shaft is added before the head, so callers find them in that order at the end of
            // the list.
            entities.Add(p4);
            entities.Add(p3);
        }

        #endregion

        #region Block creation methods

        /// <summary>
        /// Creates block and inserts it to drawing
        /// </summary>
        /// <param name="dxfFileName"></param>
        /// <returns></returns>
        public static string CreateBlockFromDxf(string dxfFileName, out string blockName)
        {
            // On return, blockName is empty after a failure and otherwise holds the repaired name
            // that the DXF was inserted under.
            blockName = string.Empty;

            string blockPlanReferenceHandle;
            var doc = Bricscad.DocumentManager.MdiActiveDocument;

            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Only the file-name part of the path feeds the name, e.g. a path ending in
                // "Plan.dxf" gives "Plan".
                string justTheNameFromPath = Path.GetFileName(dxfFileName);
                blockName = GetSafeBlockNameFromDxfFileName(justTheNameFromPath);

                // 1. Check if block exists already.
                string blockHandle = FindBlockByName(justTheNameFromPath);

                // 2. Insert dxf as a block
                blockPlanReferenceHandle = InsertDxfBlock(dxfFileName, blockName);
                // Failure needs both conditions: the lookup by file name found no handle that
                // IsRealAcadHandle accepts, and the insert returned an empty string. If either
                // produced a handle, the transaction is committed and InsertDxfBlock's result is
                // returned, which may still be empty.
                if (!AcadHandlesList.IsRealAcadHandle(blockHandle) && blockPlanReferenceHandle == string.Empty)
                {
                    blockName = string.Empty;
                    // The failure path returns the empty handle and leaves the DXF file on disk.
                    tr.Abort();
                    return blockPlanReferenceHandle;
                }

                tr.Commit();

                // The DXF file is deleted only after the commit, so a successful import consumes
                // its input file; an error from the delete reaches the caller after the
                // transaction has already been committed.
                System.IO.File.Delete(dxfFileName);                                
            }

            return blockPlanReferenceHandle;
        }

        /// <summary>
        /// Inserts the dxf block.
        /// Precondition: blockName must be safe!
        /// </summary>
        /// <param name="dxfFileName">Name of the DXF file.</param>
        /// <param name="blockName">Name of the block.</param>
        /// <returns></returns>
        public static string InsertDxfBlock(string dxfFileName, string blockName)
        {
            // The current UCS is stored in the shared zmCurrentUCS before anything else, also on
            // the early return for a missing file. On the normal path it is reapplied at the end,
            // and RestoreCurrentCoordinateSystem reuses the same stored matrix later.
            zmCurrentUCS = Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;

            string blkPlanRefHandle = "";
            // A missing file returns an empty string without importing anything and without
            // reapplying the stored UCS.
            if (!File.Exists(dxfFileName))
                return string.Empty;

            try
            {
                // A temporary database with no default objects and no document receives the DXF
                // through DxfIn, which logs to InsertDxfBlock.log under the temp folder. It is
                // disposed when the using block ends, so only the copied block definition survives
                // in the drawing.
                Database workdb = Bricscad.DocumentManager.MdiActiveDocument.Database;
                // Create a temporary database
                using (Database db = new Database(false, false))
                {
                    // Read the DXF file into this temporary database
                    db.DxfIn(dxfFileName, Path.GetTempPath() + "\\InsertDxfBlock.log");

                    // Now insert this temporary database into our main database in newly created blockTableRecord 
                    ObjectId id = workdb.Insert(blockName, db, true);
                    // Database.Insert copies the temporary database into a new block definition
                    // named blockName and returns that definition's id. The handle returned
                    // therefore identifies a block table record, not a block reference.
                    if (!id.IsNull && id.IsValid)
                        blkPlanRefHandle = id.Handle.ToString();
                    else
                        blkPlanRefHandle = "";
                } // Temporary database will be destroyed here
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            // Reapplying the saved matrix leaves the editor's UCS as it was when the method
            // started, whether the import succeeded or threw.
            Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem = zmCurrentUCS;
            return blkPlanRefHandle;
        }

        /// <summary>
        /// Gets safe name for block.
        /// </summary>
        /// <param name="dxfFileName">Name of the DXF file.</param>
        /// <returns></returns>
        public static string GetSafeBlockNameFromDxfFileName(string dxfFileName)
        {
            // GetSymbolNameFromPathName strips the "dxf" extension, and RepairSymbolName with
            // false replaces characters that symbol names do not allow, e.g. "Plan.dxf" becomes
            // "Plan".
            string blockName = SymbolUtilityServices.GetSymbolNameFromPathName(dxfFileName, "dxf");
            blockName = SymbolUtilityServices.RepairSymbolName(blockName, false);
            return blockName;
        }

        /// <summary>
        /// Searches for block inside drawing.
        /// </summary>
        /// <param name="blockName">Name of the block.</param>
        /// <returns></returns>
        public static string FindBlockByName(string blockName)
        {
            // Returns the block definition's handle, or an empty string when the name is absent or
            // any step throws.
            string retHandle = string.Empty;

            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt;
                    // The two trailing GetObject arguments keep erased objects from opening and
                    // force the open even on a locked layer.
                    bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead, false, true) as BlockTable;
                    if (bt != null)
                    {
                        // The name is matched exactly as passed; CreateBlockFromDxf passes the
                        // plain file name here, not the repaired block name.
                        if (bt.Has(blockName))
                        {
                            BlockTableRecord btr;
                            btr = tr.GetObject(bt[blockName],
                                                OpenMode.ForRead, false, true) as BlockTableRecord;
                            if (btr != null)
                                retHandle = btr.Handle.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationException tmp = new ApplicationException(ex.Message); ;
                }
                finally
                {
                    // Nothing is changed, so the transaction is aborted in finally on both the
                    // success path and the error path.
                    tr.Abort();
                }
            }
            return retHandle;
        }

        /// <summary>
        /// Gets blocks extents max and min as refernces
        /// </summary>
        /// <param name="blockName">Name of the block.</param>
        /// <param name="extMin">Block minimum extents</param>
        /// <param name="extMax">Block max extents</param>
        /// <returns></returns>
        public static bool GetBlockExtentsBlockByName(string blockName, ref Point3D extMin, ref Point3D extMax)
        {
            bool getExtentsOk = false;
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt;
                    bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead, false, true) as BlockTable;
                    if (bt != null)
                    {
                        if (bt.Has(blockName))
                        {
                            BlockTableRecord btr;
                            btr = tr.GetObject(bt[blockName],
                                                OpenMode.ForRead, false, true) as BlockTableRecord;
                            if (btr != null)
                            {
                                BlockReference br;
                                // A temporary reference at the WCS origin, with default rotation
                                // and scale, is built only to measure the definition; it is never
                                // added to the database and is disposed right afterwards.
                                br = new BlockReference(new Point3d(), btr.Id);

                                if (br != null)
                                {
                                    // When Bounds has no value, the result stays false and the ref
                                    // points are left as the caller passed them.
                                    if (br.Bounds.HasValue)
                                    {
                                        var extentsWCS = br.GeometricExtents;
                                        // The extents are copied into WPF points only on success,
                                        // and only then does the method report true.
                                        extMin = new Point3D(extentsWCS.MinPoint.X, extentsWCS.MinPoint.Y, extentsWCS.MinPoint.Z);
                                        extMax = new Point3D(extentsWCS.MaxPoint.X, extentsWCS.MaxPoint.Y, extentsWCS.MaxPoint.Z);
                                        getExtentsOk = true;
                                    }
                                    br.Dispose();
                                    br = null;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationException tmp = new ApplicationException(ex.Message); ;
                }
                finally
                {
                    tr.Abort();
                }
            }
            return getExtentsOk;
        }

        /// <summary>
        /// Returns block reference block name.
        /// </summary>
        /// <param name="blockReferenceHandle">The block reference handle.</param>
        /// <returns></returns>
        public static string GetBlockNameByBlockReferenceHandle(string blockReferenceHandle)
        {
            string name = string.Empty;
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            // The lock is taken even though the method only reads; the transaction below is
            // aborted in finally whatever happens.
            using (doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
            {
                using (Transaction tr = Bricscad.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockReference bRef;
                        // The object is opened through the document's transaction manager, which
                        // serves it inside the transaction started above. A non-block object, an
                        // unknown handle and a malformed hex string all end in an empty name,
                        // since GetObjectId runs inside the try.
                        bRef = Bricscad.DocumentManager.MdiActiveDocument.TransactionManager.GetObject(GetObjectId(blockReferenceHandle), OpenMode.ForRead) as BlockReference;
                        // BlockReference.Name gives the name of the definition that the reference
                        // points to.
                        if (bRef != null)
                            name = bRef.Name;
                    }
                    catch (Exception ex)
                    {
                        ApplicationException tmp = new ApplicationException(ex.Message); ;
                    }
                    finally
                    {
                        tr.Abort();
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Explodes the block to owner space.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="id">The block position ID.</param>
        /// <param name="erase">if set to <c>true</c> [erase].</param>
        public static void ExplodeBlock(Database db, ObjectId id, bool erase)
        {
            // Wraps the recursive overload in its own transaction and commits it, so the exploded
            // pieces and any erasures persist; the overload that takes a Transaction leaves
            // committing to its caller.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ExplodeBlock(tr, db, id, erase);
                tr.Commit();
            }
        }

        /// <summary>
        /// Explodes the block to owner space.
        /// </summary>
        /// <param name="tr">The transaction.</param>
        /// <param name="db">The database.</param>
        /// <param name="id">The block position ID.</param>
        /// <param name="erase">if set to <c>true</c> [erase].</param>
        public static void ExplodeBlock(Transaction tr, Database db, ObjectId id, bool erase)
        {
            // An id that is not a block reference returns without any change.
            BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
            if (br == null)
                return;
            ObjectIdCollection toExplode = new ObjectIdCollection();

            // ExplodeToOwnerSpace appends the reference's pieces to its owner space. This handler
            // records every block reference appended during that call, so nested blocks can be
            // exploded in turn.
            ObjectEventHandler cb = (s, e) =>
            {
                if (e.DBObject is BlockReference)
                    toExplode.Add(e.DBObject.ObjectId);
            };

            // The handler is attached only around this level's ExplodeToOwnerSpace call, and each
            // recursive level uses its own handler and collection.
            db.ObjectAppended += cb;
            br.ExplodeToOwnerSpace();

            db.ObjectAppended -= cb;
            // Recursion passes the same erase flag to every level. For example, take a block A
            // that contains a reference to B, which contains a line. Exploding A appends a B
            // reference, which is exploded in turn. With erase true, both the A reference and the
            // new B reference are erased, leaving the line in owner space.
            foreach (ObjectId eid in toExplode)
                ExplodeBlock(tr, db, eid, erase);

            toExplode.Clear();
            if (erase)
            {
                // The reference was opened for read, so it is upgraded for the erase and
                // downgraded afterwards.
                br.UpgradeOpen();
                br.Erase();
                br.DowngradeOpen();
            }
        }

        /// <summary>
        /// Removes the object.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public static void RemoveObject(string handle)
        {
            try
            {
                // A handle with no object gives ObjectId.Null, so GetObject throws and the inner
                // catch aborts; a malformed hex string throws in GetObjectId and lands in the
                // outer catch. In neither case does an exception reach the caller.
                ObjectId id = GetObjectId(handle);
                bool editingStarted = true;
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // An object that is not an Entity makes this cast throw, which the inner
                        // catch handles by aborting.
                        Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);

                        ent.Erase();
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        tr.Abort();
                        ApplicationException tmp = new ApplicationException(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
        }

        /// <summary>
        /// Gets the height of the installation (Z-position).
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns></returns>
        public static double GetInstallationHeight(string handle)
        {
            // Unlike most methods here, failures are rethrown as ApplicationException carrying the
            // original message instead of returning a default value.
            double height = 0;
            try
            {
                ObjectId id = GetObjectId(handle);
                bool editingStarted = true;
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                        // The explicit cast throws InvalidCastException for an entity that is not
                        // a block reference, and that exception reaches the caller wrapped in
                        // ApplicationException.
                        BlockReference block = (BlockReference)ent;
                        if (block != null)
                        {
                            // The height is the Z coordinate of the block reference's insertion
                            // point.
                            height = block.Position.Z;
                        }
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        tr.Abort();
                        throw new ApplicationException(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
            return height;
        }

        /// <summary>
        /// Gets the object id.
        /// </summary>
        /// <param name="handleStr">The handle STR.</param>
        /// <returns></returns>
        public static ObjectId GetObjectId(string handleStr)
        {
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            // The handle string is parsed as base 16, e.g. "2A3" gives 675; a non-hex string
            // throws here, before the try, so the exception reaches the caller.
            long l = Convert.ToInt64(handleStr, 16);

            Handle handle = new Handle(l);
            ObjectId id = ObjectId.Null;

            try
            {
                // The createIfNotFound argument is false, so an unknown handle does not create an
                // id; any lookup failure returns ObjectId.Null.
                id = doc.Database.GetObjectId(false, handle, 0);
            }
            catch (Exception)
            {
                return ObjectId.Null;
            }
            return id;
        }

        /// <summary>
        /// Determines whether [is MTEXT object] [the specified handle].
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>
        ///   <c>true</c> if [is MTEXT object] [the specified handle]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMTEXTObject(string handle)
        {
            // A malformed hex handle throws from GetObjectId here, before the try, and reaches the
            // caller.
            var id = GetObjectId(handle);
            var doc = Bricscad.DocumentManager.MdiActiveDocument;

            // This transaction is disposed when the method returns, which also ends it on the
            // exception path.
            using Transaction tr = doc.TransactionManager.StartTransaction();
            try
            {
                // Any failure to open the object, including ObjectId.Null from an unknown handle,
                // ends in false; only an MText object gives true.
                var o = tr.GetObject(id, OpenMode.ForRead);
                MText ttext = o as MText;
                tr.Commit();
                if (ttext != null)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gets the value of the orthogonal mode.
        /// </summary>
        /// <returns>Boolean that is true if the ortho mode is on</returns>
        public static bool IsOrthModeOn()
        {
            bool isOrthModeOn;
            try
            {
                var orthoModeOfAutoCad = Bricscad.GetSystemVariable("ORTHOMODE");
                // ORTHOMODE is converted to an integer and any positive value counts as on; a
                // failed read or conversion reports off.
                isOrthModeOn = Convert.ToInt32(orthoModeOfAutoCad) > 0;
            }
            catch (Exception)
            {
                isOrthModeOn = false;
            }

            return isOrthModeOn;
        }


        #region Colors

        /// <summary>
        /// Gets the ACAD color index from RGB.
        /// </summary>
        /// <param name="rgbColor">The RGB color.</param>
        /// <returns></returns>
        public static short GetACADColorIndexFromRGB(System.Windows.Media.Color rgbColor)
        {
            // Alpha is dropped and the RGB triple becomes a CAD color, whose ColorIndex is
            // returned as the color object reports it.
            System.Drawing.Color col = System.Drawing.Color.FromArgb(rgbColor.R, rgbColor.G, rgbColor.B);
            Color col2 = Color.FromColor(col);
            return col2.ColorIndex;
        }

        public static System.Windows.Media.Color GetRGBFromACADColorIndex(short colorIndex)
        {
            // The index is read as an ACI color and its red, green and blue components are copied;
            // FromRgb gives the WPF color an alpha of 255.
            Color acadColor = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
            return System.Windows.Media.Color.FromRgb(acadColor.Red, acadColor.Green, acadColor.Blue);
        }

        #endregion

        /// <summary>
        /// Gets the height of the active view port.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <param name="width">The width.</param>
        /// <param name="target">The target.</param>
        /// <param name="viewDir">The view dir.</param>
        /// <param name="viewTwist">The view twist.</param>
        /// <returns></returns>
        public static bool GetActiveViewPortInfo(ref double height, ref double width, ref Point3d target, ref Vector3d viewDir, ref double viewTwist, bool getViewCenter)
        {
            Editor ed = Bricscad.DocumentManager.MdiActiveDocument.Editor;

            // Writes the current on-screen view of the tiled viewports into the viewport table
            // first, so the "*Active" record read below reflects the view as displayed.
            ed.UpdateTiledViewportsInDatabase();

            Database db = HostApplicationServices.WorkingDatabase;

            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ViewportTable vtable = (ViewportTable)tr.GetObject(db.ViewportTableId, OpenMode.ForRead);

                // The "*Active" record describes the current tiled viewport: Height and Width give
                // the view size, Target and ViewDirection place the view, and ViewTwist is the
                // rotation about the view direction.
                ViewportTableRecord pVTR = (ViewportTableRecord)tr.GetObject(vtable["*Active"], OpenMode.ForRead);
                height = pVTR.Height;
                width = pVTR.Width;

                target = pVTR.Target;
                viewDir = pVTR.ViewDirection;
                viewTwist = pVTR.ViewTwist;

                // Only values were read, so the transaction is aborted.
                tr.Abort();
            }

            // The result is true whenever no exception is thrown; any failure, such as a missing
            // "*Active" record, propagates to the caller.
            return true;
        }

        #endregion

        #region Coordinate systems

        /// <summary>
        /// Transforms the point to WCS.
        /// </summary>
        /// <param name="pointToTransform">The point to transform.</param>
        /// <returns></returns>
        public static Point3D TransformPointToWCS(Point3D pointToTransform)
        {
            global::Teigha.Geometry.Point3d AcadPointToTransform = DotNetPointToAcadPoint(pointToTransform);

            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var ucs = ed.CurrentUserCoordinateSystem;
            var csys = ucs.CoordinateSystem3d;

            // Aligning the WCS origin and axes onto the UCS origin and axes gives the UCS-to-WCS
            // matrix, so a UCS point becomes a WCS point. For example, with the UCS origin at (10,
            // 0, 0) and axes unchanged, (1, 2, 3) becomes (11, 2, 3).
            global::Teigha.Geometry.Matrix3d mx = global::Teigha.Geometry.Matrix3d.AlignCoordinateSystem(global::Teigha.Geometry.Point3d.Origin, global::Teigha.Geometry.Vector3d.XAxis, global::Teigha.Geometry.Vector3d.YAxis, global::Teigha.Geometry.Vector3d.ZAxis,
                                                                                            csys.Origin, csys.Xaxis, csys.Yaxis, csys.Zaxis);

            Point3d result = AcadPointToTransform.TransformBy(mx);

            return AcadPointToDotNetPoint(result);
        }

        /// <summary>
        /// Transforms the point to WCS.
        /// </summary>
        /// <param name="pointToTransform">The point to transform.</param>
        /// <returns></returns>
        public static Point3d TransformPointToWCS(Point3d pointToTransform)
        {
            global::Teigha.Geometry.Point3d AcadPointToTransform = pointToTransform;

            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var ucs = ed.CurrentUserCoordinateSystem;
            var csys = ucs.CoordinateSystem3d;

            // The same computation as the Point3D overload, done directly on Teigha points without
            // any WPF conversion.
            Matrix3d mx = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                                                                            csys.Origin, csys.Xaxis, csys.Yaxis, csys.Zaxis);

            Point3d result = AcadPointToTransform.TransformBy(mx);

            return result;
        }

        /// <summary>
        /// Transforms the vector to WCS.
        /// </summary>
        /// <param name="vectorToTransForm">The vector to trans form.</param>
        /// <returns></returns>
        public static Vector3D TransformVectorToWCS(Vector3D vectorToTransForm)
        {
            global::Teigha.Geometry.Vector3d AcadVectorToTransForm = DotNetVectorToAcadVector(vectorToTransForm);
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var ucs = ed.CurrentUserCoordinateSystem;
            var csys = ucs.CoordinateSystem3d;

            global::Teigha.Geometry.Matrix3d mx = global::Teigha.Geometry.Matrix3d.AlignCoordinateSystem(global::Teigha.Geometry.Point3d.Origin, global::Teigha.Geometry.Vector3d.XAxis, global::Teigha.Geometry.Vector3d.YAxis, global::Teigha.Geometry.Vector3d.ZAxis,
                                                                                            csys.Origin, csys.Xaxis, csys.Yaxis, csys.Zaxis);

            // A vector ignores the translation part, so only the UCS rotation applies; with the
            // UCS X axis along WCS Y, (1, 0, 0) becomes (0, 1, 0).
            Vector3d result = AcadVectorToTransForm.TransformBy(mx);

            return AcadVectorToDotNetVector(result);
        }

        /// <summary>
        /// Transforms the by UCS.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static Vector3D TransformByUCS(Vector3D vector)
        {
            var acadVector = DotNetVectorToAcadVector(vector);
            // Applying CurrentUserCoordinateSystem directly gives the same result as
            // TransformVectorToWCS.
            acadVector = acadVector.TransformBy(Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            return AcadVectorToDotNetVector(acadVector);
        }

        /// <summary>
        /// Transforms vector by UCS inverse. (Converts from UCS to WCS).
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static Vector3D TransformByUCSInverse(Vector3D vector)
        {
            var acadVector = DotNetVectorToAcadVector(vector);
            // The inverse undoes TransformByUCS; with the UCS X axis along WCS Y, (0, 1, 0)
            // becomes (1, 0, 0).
            acadVector = acadVector.TransformBy(Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
            return AcadVectorToDotNetVector(acadVector);
        }

        /// <summary>
        /// Transforms the by UCS.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public static Point3D TransformByUCSNoInverse(Point3D point)
        {
            var acadPoint = DotNetPointToAcadPoint(point);
            // Applies the UCS matrix itself, giving the same result as TransformPointToWCS. The
            // point overload named TransformByUCS applies the inverse, unlike the vector overload
            // of that name.
            acadPoint = acadPoint.TransformBy(Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            return AcadPointToDotNetPoint(acadPoint);
        }

        /// <summary>
        /// Restores the stored coordinate system.
        /// </summary>
        public static void RestoreCurrentCoordinateSystem()
        {
            //// PlaneToUCS sets coordinate system so the z axis is pointing at y axis. It makes this method to fail.
            if (!(zmCurrentUCS.CoordinateSystem3d.Xaxis.Equals(zmCurrentUCS.CoordinateSystem3d.Yaxis)) ||
                !(zmCurrentUCS.CoordinateSystem3d.Xaxis.Equals(zmCurrentUCS.CoordinateSystem3d.Zaxis)))
            {
                // Reapplies the matrix last stored by InsertDxfBlock; before any such call the
                // field still holds its initial value. The restore is skipped only when the stored
                // X axis equals both the Y and the Z axes.
                var doc = Bricscad.DocumentManager.MdiActiveDocument;
                doc.Editor.CurrentUserCoordinateSystem = zmCurrentUCS;
            }
        }

        /// <summary>
        /// Transforms the by UCS.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public static Point3D TransformByUCS(Point3D point)
        {
            global::Teigha.Geometry.Point3d AcadPointToTransform = DotNetPointToAcadPoint(point);
            // Applies the inverse UCS matrix, taking a WCS point into UCS coordinates; e.g. with
            // the UCS origin at (10, 0, 0), (11, 2, 3) becomes (1, 2, 3).
            AcadPointToTransform = AcadPointToTransform.TransformBy(Bricscad.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
            return AcadPointToDotNetPoint(AcadPointToTransform);
        }
        #endregion

        #region Quck conversions

        /// <summary>
        /// Acads the point to dot net point.
        /// </summary>
        /// <param name="acadPoint">The acad point.</param>
        /// <returns></returns>
        public static Point3D AcadPointToDotNetPoint(Point3d acadPoint)
        {
            // The four point and vector converters copy X, Y and Z one to one; WPF Point3D and
            // Vector3D are structs, so each result is an independent value.
            return new Point3D(acadPoint.X, acadPoint.Y, acadPoint.Z);
        }

        /// <summary>
        /// Dots the net point to acad point.
        /// </summary>
        /// <param name="dotNetPoint">The dot net point.</param>
        /// <returns></returns>
        public static Point3d DotNetPointToAcadPoint(Point3D dotNetPoint)
        {
            return new Point3d(dotNetPoint.X, dotNetPoint.Y, dotNetPoint.Z);
        }

        /// <summary>
        /// Acads the vector to dot net vector.
        /// </summary>
        /// <param name="acadVector">The acad vector.</param>
        /// <returns></returns>
        public static Vector3D AcadVectorToDotNetVector(Vector3d acadVector)
        {
            return new Vector3D(acadVector.X, acadVector.Y, acadVector.Z);
        }

        /// <summary>
        /// Dots the net vector to acad vector.
        /// </summary>
        /// <param name="dotNetVector">The dot net vector.</param>
        /// <returns></returns>
        public static Vector3d DotNetVectorToAcadVector(Vector3D dotNetVector)
        {
            return new Vector3d(dotNetVector.X, dotNetVector.Y, dotNetVector.Z);
        }

        /// <summary>
        /// Dots the net matrix to acad matrix.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <returns></returns>
        public static Matrix3d DotNetMatrixToAcadMatrix(Matrix3D matrix)
        {
            // WPF Matrix3D works with row vectors and keeps translation in OffsetX/Y/Z on its
            // fourth row. Teigha Matrix3d takes a row-major array for column vectors, with
            // translation in the fourth column, so the elements are transposed. For example,
            // offsets (5, 6, 7) land at array positions 3, 7 and 11.
            var data = new double[16] {
                matrix.M11, matrix.M21, matrix.M31, matrix.OffsetX,
                matrix.M12, matrix.M22, matrix.M32, matrix.OffsetY,
                matrix.M13, matrix.M23, matrix.M33, matrix.OffsetZ,
                matrix.M14, matrix.M24, matrix.M34, matrix.M44
            };
            return new Matrix3d(data);
        }

        /// <summary>
        /// Converts an Autocad Matrix3d to an 3d Matrix3D
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <returns></returns>
        public static Matrix3D AcadMatrixToDotNetMatrix(Matrix3d matrix)
        {
            // get_ElementAt(row, column) is read column by column, the exact transpose of
            // DotNetMatrixToAcadMatrix, so a round trip returns the same 16 values; elements
            // (0,3), (1,3) and (2,3) become OffsetX, OffsetY and OffsetZ.
            return new Matrix3D(matrix.get_ElementAt(0, 0), matrix.get_ElementAt(1, 0), matrix.get_ElementAt(2, 0), matrix.get_ElementAt(3, 0),
                                matrix.get_ElementAt(0, 1), matrix.get_ElementAt(1, 1), matrix.get_ElementAt(2, 1), matrix.get_ElementAt(3, 1),
                                matrix.get_ElementAt(0, 2), matrix.get_ElementAt(1, 2), matrix.get_ElementAt(2, 2), matrix.get_ElementAt(3, 2),
                                matrix.get_ElementAt(0, 3), matrix.get_ElementAt(1, 3), matrix.get_ElementAt(2, 3), matrix.get_ElementAt(3, 3));
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Rotates the vector.
        /// </summary>
        /// <param name="angleFrom">From angle.</param>
        /// <param name="angleTo">To angle.</param>
        /// <param name="rotateByAngle">Angle to rotate by.</param>
        /// <returns></returns>
        public static Point3D RotateVectorByAngle(Vector3D angleFrom, Vector3D angleTo, Point3D rotateByAngle)
        {
            Vector2d iniAngle = new Vector2d(angleFrom.X, angleFrom.Y);
            Vector2d endAngle = new Vector2d(angleTo.X, angleTo.Y);
            Vector2d rotAngle = new Vector2d(rotateByAngle.X, rotateByAngle.Y);
            // Only X and Y take part. The angle from the first vector to the second is measured in
            // the XY plane, and the point's XY is rotated about the origin by that angle with Z
            // kept. For example, from (1, 0) to (0, 1) turns (2, 0, 5) into about (0, 2, 5).
            double alpha = iniAngle.GetAngleTo(endAngle);
            rotAngle = rotAngle.RotateBy(alpha);
            // Point3D is a struct passed by value, so the caller's point is unchanged and the
            // rotated copy is returned.
            rotateByAngle.X = rotAngle.X;
            rotateByAngle.Y = rotAngle.Y;
            return rotateByAngle;
        }

        /// <summary>
        /// Calculates the vector for the shortest distance from a point to a line.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="surfacePoint1">The surface point1.</param>
        /// <param name="surfacePoint2">The surface point2.</param>
        /// <returns></returns>
        public static Vector3D GetDistanceFromLineVector(Point3D point, Point3D surfacePoint1, Point3D surfacePoint2)
        {
            Vector3D p = new Vector3D(point.X - surfacePoint1.X, point.Y - surfacePoint1.Y, point.Z - surfacePoint1.Z);
            Vector3D l = new Vector3D(surfacePoint2.X - surfacePoint1.X, surfacePoint2.Y - surfacePoint1.Y, surfacePoint2.Z - surfacePoint1.Z);
            // The projection of p onto the line direction is subtracted, leaving the perpendicular
            // part from the nearest point on the infinite line to the point. For example, line
            // (0,0,0)-(10,0,0) and point (3,4,0) give lp = 30, a squared length of 100 and the
            // result (0, 4, 0). Coincident line points make every component NaN.
            double lp = Vector3D.DotProduct(p, l);
            // Shows the correcting vector in 3D for the wall
            Vector3D vc = p - lp / (l.LengthSquared) * l;
            return vc;
        }

        /// <summary>
        /// Rotates the vector by given angle.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <returns></returns>
        public static Vector3D RotateVector(Vector3D vector, double angle)
        {
            Vector2d vec = new Vector2d(vector.X, vector.Y);
            // Rotation is about the Z axis in the XY plane, counterclockwise for a positive angle,
            // with Z kept; e.g. (1, 0, 3) rotated by π/2 gives about (0, 1, 3), returned as a
            // copy.
            Vector2d rotated = vec.RotateBy(angle);
            vector.X = rotated.X;
            vector.Y = rotated.Y;
            return vector;
        }

        /// <summary>
        /// Rotates the vector by given angle and given axis.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <param name="axis">The vector.</param>
        /// <returns></returns>
        public static Vector3D RotateVector(Vector3D vector, double angle, Vector3D axis)
        {
            Vector3d vec = new Vector3d(vector.X, vector.Y, vector.Z);
            Vector3d ax = new Vector3d(axis.X, axis.Y, axis.Z);
            // Rotation is about an axis through the origin, e.g. (1, 0, 0) rotated by π/2 about
            // (0, 0, 1) gives about (0, 1, 0); the caller's struct is not modified.
            Vector3d rotated = vec.RotateBy(angle, ax);
            vector.X = rotated.X;
            vector.Y = rotated.Y;
            vector.Z = rotated.Z;
            return vector;
        }

        /// <summary>
        /// Gets the angle between vectors in radians.
        /// </summary>
        /// <param name="vector1">The vector1.</param>
        /// <param name="vector2">The vector2.</param>
        /// <returns></returns>
        public static double GetAngle(Vector3D vector1, Vector3D vector2)
        {
            Vector3d vec1 = new Vector3d(vector1.X, vector1.Y, vector1.Z);
            Vector3d vec2 = new Vector3d(vector2.X, vector2.Y, vector2.Z);
            // Vector3d.GetAngleTo gives the unsigned angle between the two directions, from 0 to
            // π, so the order of the arguments does not matter.
            return vec1.GetAngleTo(vec2);
        }

        /// <summary>
        /// Moves the point by modifying its position by vector given in parameter.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="moveByVector">The move by vector.</param>
        /// <returns></returns>
        public static Point3D MovePointByVector(Point3D position, Vector3D moveByVector)
        {
            // The array is a row-major 4×4 identity with the vector in the last column, so
            // transforming the point adds the vector; e.g. (1, 2, 3) moved by (4, 5, 6) gives (5,
            // 7, 9).
            double[] rotationArray = new double[16] { 1, 0, 0, moveByVector.X, 0, 1, 0, moveByVector.Y, 0, 0, 1, moveByVector.Z, 0, 0, 0, 1 };
            Matrix3d rotationMatrix = new Matrix3d(rotationArray);
            Point3d p3 = new Point3d(position.X, position.Y, position.Z);
            p3 = p3.TransformBy(rotationMatrix);
            return new Point3D(p3.X, p3.Y, p3.Z);
        }

        /// <summary>
        /// Converts angle in degrees to radians.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static double ToRadians(double val)
        {
            // e.g. 180 gives π and 90 gives π/2.
            return (Math.PI / 180) * val;
        }

        /// <summary>
        /// Creates the AlignCoordinateSystem transformation matrix in coordinates 
        /// </summary>
        /// <param name="p0">The coordinate origin point of system1.</param>
        /// <param name="dir0">The x-direction of system1.</param>
        /// <param name="nor0">The z-direction of system1.</param>
        /// <param name="p1">The coordinate origin point of system2.</param>
        /// <param name="dir1">The x-direction of system2.</param>
        /// <param name="nor1">The z-direction of system2.</param>
        /// <returns>Transformation matrix</returns>
        public static Matrix3D AlignCoordinateSystem(Point3D p0, Vector3D dir0, Vector3D nor0, Point3D p1, Vector3D dir1, Vector3D nor1)
        {
            // Each frame's Y axis is derived as normal × direction, so direction, derived Y and
            // normal form a right-handed frame. The result is a rigid motion when each direction
            // is a unit vector perpendicular to its normal.
            Vector3d d0 = new Vector3d(dir0.X, dir0.Y, dir0.Z);
            Vector3d n0 = new Vector3d(nor0.X, nor0.Y, nor0.Z);
            Vector3d d1 = new Vector3d(dir1.X, dir1.Y, dir1.Z);
            Vector3d n1 = new Vector3d(nor1.X, nor1.Y, nor1.Z);
            // NOTE that the y axis vector is not comming from input because it is derived
            Matrix3d accsMatrix = Matrix3d.AlignCoordinateSystem(new Point3d(p0.X, p0.Y, p0.Z), d0, n0.CrossProduct(d0), n0,
                                                                new Point3d(p1.X, p1.Y, p1.Z), d1, n1.CrossProduct(d1), n1);
            // Converted into the WPF row-vector layout before it is returned.
            return AcadMatrixToDotNetMatrix(accsMatrix);
        }

        public static Matrix3D GetTransformationMatrix(Point3D pos, Vector3D dir, Vector3D nor)
        {
            var posAcad = DotNetPointToAcadPoint(pos);
            var dirAcad = DotNetVectorToAcadVector(dir);
            var norAcad = DotNetVectorToAcadVector(nor);

            // The cross product nor × dir is passed as the Y axis and nor as the Z axis. WCS X
            // therefore maps to dir, Z to nor and the origin to pos. This is the same matrix that
            // AlignCoordinateSystem gives for a source frame at the origin with direction X and
            // normal Z.
            var zAxis = norAcad.CrossProduct(dirAcad);

            var accsMatrix = Matrix3d.AlignCoordinateSystem(new Point3d(), new Vector3d(1.0000, 0.0000, 0.0000), new Vector3d(0.0000, 1.0000, 0.0000), new Vector3d(0.0000, 0.0000, 1.0000),
                                                                                        posAcad, dirAcad, zAxis, norAcad);
            return AcadMatrixToDotNetMatrix(accsMatrix);
        }


        #endregion

        #region Geometry

        /// <summary>
        /// Gets the view port view direction.
        /// </summary>
        /// <returns></returns>
        public static Vector3D GetViewPortViewDirection()
        {
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            var view = doc.Editor.GetCurrentView();
            string a = doc.Editor.GetCurrentView().Name;
            // Returns the current view's direction scaled to unit length.
            return AcadVectorToDotNetVector(view.ViewDirection.GetNormal());
        }

        /// <summary>
        /// Creates the multiline text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="point">The point.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="width">The width.</param>
        /// <param name="layerName">Name of the layer.</param>
        /// <param name="styleName">Name of the style.</param>
        /// <param name="defaultTextHeight">Height of the default text.</param>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static object CreateMultilineText(string text, Point3D point, Vector3D dir, double width, string layerName, string styleName, double defaultTextHeight, int color = 0xff0, MtextAlign align = MtextAlign.Left)
        {
            // The point and direction are used as given, with no UCS transform.
            global::Teigha.Geometry.Point3d acadPoint = new Point3d(point.X, point.Y, point.Z);
            global::Teigha.Geometry.Vector3d acadDir = DotNetVectorToAcadVector(dir);

            ObjectId id = ObjectId.Null;
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            using var dl = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Database db = doc.Database;
                // The current layer is switched to the requested layer, which is created with the
                // given color if missing, so the text is placed on it. The saved layer id is
                // restored just before the commit.
                ObjectId originalLayer = db.Clayer;
                db.Clayer = GetLayer(tr, db, layerName, color);

                #region Create textStyle
                TextStyleTableRecord textStyle = null;
                // The style table is opened for write up front, so a new style can be added
                // without upgrading the open.
                TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                if (textStyleTable.Has(styleName))
                {
                    textStyle = (TextStyleTableRecord)tr.GetObject(textStyleTable[styleName], OpenMode.ForRead);
                }
                // A style is created only when the name is absent, using the "isocp" font and
                // defaultTextHeight as its prior size; an existing style is used unchanged, and
                // defaultTextHeight then has no effect.
                if (textStyle == null)
                {
                    textStyle = new TextStyleTableRecord();
                    textStyle.Name = styleName;
                    textStyle.Font = new FontDescriptor("isocp", false, false, 0, 0);
                    textStyle.PriorSize = defaultTextHeight;
                    textStyleTable.Add(textStyle);
                    tr.AddNewlyCreatedDBObject(textStyle, true);
                }
                #endregion

                // The style also becomes the drawing's current text style and stays current after
                // the method returns.
                db.Textstyle = textStyle.Id;

                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                MText mtext = new MText();
                // SetDatabaseDefaults runs first, so the explicit settings that follow override
                // the drawing defaults.
                mtext.SetDatabaseDefaults();
                mtext.Location = acadPoint;
                mtext.Direction = acadDir;
                mtext.Width = width;
                mtext.Contents = text;
                mtext.TextStyleId = textStyle.Id;
                mtext.SetLayerId(db.Clayer, true);
                // Each listed alignment attaches at the vertical middle of the text box; a value
                // not in the switch keeps the attachment set by SetDatabaseDefaults.
                switch (align)
                {
                    case MtextAlign.Left:
                        mtext.Attachment = AttachmentPoint.MiddleLeft;
                        break;
                    case MtextAlign.Center:
                        mtext.Attachment = AttachmentPoint.MiddleCenter;
                        break;
                    case MtextAlign.Right:
                        mtext.Attachment = AttachmentPoint.MiddleRight;
                        break;
                }

                btr.AppendEntity(mtext);
                tr.AddNewlyCreatedDBObject(mtext, true);
                id = mtext.Id;
                db.Clayer = originalLayer;
                tr.Commit();
            }
            // The ObjectId is returned boxed as object, so callers must unbox it to ObjectId; if
            // no text was created it is ObjectId.Null.
            return id;
        }

        #endregion

        /// <summary>
        /// Gets or creates the layer.
        /// </summary>
        /// <param name="trans">The transaction object.</param>
        /// <param name="db">The database object.</param>
        /// <param name="layerName">Name of the layer.</param>
        /// <param name="defaultColor">Color of the default.</param>
        /// <returns></returns>
        public static ObjectId GetLayer(Transaction trans, Database db, string layerName, int defaultColor = 0xff00)
        {
            // An existing layer is returned as it is, without its color being changed.
            LayerTable layerTable = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTable != null && !layerTable.Has(layerName))
            {
                using LayerTableRecord layerTableRecord = new LayerTableRecord();
                //  Split the combined value into its R, G, B parts
                int r = ((defaultColor >> 16) & 0xff);
                int g = ((defaultColor >> 8) & 0xff);
                int b = (defaultColor & 0xff);

                #region Create layer
                // The three bytes come from the low 24 bits, e.g. 0x336699 gives 51, 102 and 153,
                // and any higher bits are ignored; the color is set only when the layer is
                // created.
                layerTableRecord.Color = Color.FromRgb((byte)r, (byte)g, (byte)b);
                layerTableRecord.Name = layerName;
                // Requesting the already open layer table for write upgrades it, so Add can be
                // called on the same object.
                trans.GetObject(db.LayerTableId, OpenMode.ForWrite);
                layerTable.Add(layerTableRecord);
                trans.AddNewlyCreatedDBObject(layerTableRecord, true);
                #endregion

            }
            if (layerTable != null && layerTable.Has(layerName))
            {
                return layerTable[layerName];
            }
            // The current layer id is the fallback only when the layer table does not open as a
            // LayerTable.
            return db.Clayer;
        }


        #region Lock - unlock layer

        /// <summary>
        /// Locks the layer from given string.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public static void LockLayer(string layer)
        {
            // LockLayer passes unlock = false, so IsLocked becomes true; UnlockLayer does the
            // opposite.
            LockOrUnlockLayer(layer, false);
        }

        /// <summary>
        /// Unlocks the layer from given string.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public static void UnlockLayer(string layer)
        {
            LockOrUnlockLayer(layer, true);
        }

        /// <summary>
        /// Locks or unlocks the layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="unlock">if set to <c>true</c> [unlock].</param>
        private static void LockOrUnlockLayer(string layer, bool unlock)
        {
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                // A missing layer is created directly in the requested state, so unlocking an
                // unknown name creates a new, unlocked layer.
                if (layerTable != null && !layerTable.Has(layer))
                {
                    using LayerTableRecord layerTableRecord = new LayerTableRecord();
                    layerTableRecord.Name = layer;
                    layerTableRecord.IsLocked = !unlock;
                    tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                    layerTable.Add(layerTableRecord);
                    tr.AddNewlyCreatedDBObject(layerTableRecord, true);
                }
                else if (layerTable != null)
                {
                    LayerTableRecord layerTableRecord = tr.GetObject(layerTable[layer], OpenMode.ForWrite) as LayerTableRecord;
                    if (layerTableRecord != null)
                    {
                        layerTableRecord.IsLocked = !unlock;
                    }
                }
                // The commit covers both branches, creating the layer or changing the lock state
                // of an existing one.
                tr.Commit();
            }
        }

        #endregion

        #region Delete methods

        /// <summary>
        /// Deletes the object with given handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public static bool DeleteObject(string handle)
        {
            try
            {
                // Any failure, such as a malformed or unknown handle, a non-entity object or a
                // failed erase, returns false; true means the erase was committed and the display
                // regenerated.
                var id = GetObjectId(handle);
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    var ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);

                    ent.Erase();
                    tr.Commit();
                    var doc = Bricscad.DocumentManager.MdiActiveDocument;
                    // Regen redraws the display so that the erased entity disappears at once.
                    doc.Editor.Regen();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes entities.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        public static bool DeleteEntities(List<Entity> entities)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Each entity must already be in the database, since only its Id is used to reopen
                // it for write. An exception from any entity propagates, and because Commit is not
                // reached, none of them are erased.
                foreach (Entity acadEntity in entities)
                {
                    var ent = (Entity)tr.GetObject(acadEntity.Id, OpenMode.ForWrite);
                    ent.Erase();
                }

                tr.Commit();
                var doc = Bricscad.DocumentManager.MdiActiveDocument;
                doc.Editor.Regen();
            }
            // The result is always true when the method returns normally.
            return true;
        }
        #endregion

        /// <summary>
        /// Gets the last object ID.
        /// </summary>
        /// <returns></returns>
        public static ObjectId GetLastObjectId()
        {
            // The default ObjectId is returned when the tables cannot be read or model space is
            // empty.
            ObjectId id = new ObjectId();
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (bt == null)
                {
                    return id;
                }

                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                if (btr == null)
                {
                    return id;
                }

                // Model space is enumerated to the end and the last id is kept, so the result is
                // the final entry in enumeration order.
                foreach (ObjectId objId in btr)
                {
                    id = objId;
                }
            }
            return id;
        }

        /// <summary>
        /// Gets the installed object handles.
        /// </summary>
        /// <param name="lastObjectId">The last object id.</param>
        /// <returns></returns>
        public static List<string> GetInstalledObjectHandles(ObjectId lastObjectId)
        {
            List<string> result = new List<string>();
            var doc = Bricscad.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (bt == null)
                {
                    return result;
                }

                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                if (btr == null)
                {
                    return result;
                }

                // Returns handles of the model-space entries that follow lastObjectId, the
                // counterpart of GetLastObjectId taken before objects are added. For example, ids
                // A, B, C, D with lastObjectId B give the handles of C and D. If lastObjectId is
                // never matched, including the null id from an empty model space, the list is
                // empty.
                bool found = false;
                foreach (ObjectId objId in btr)
                {
                    if (found)
                    {
                        result.Add(objId.Handle.ToString());
                    }
                    else
                    {
                        if (objId == lastObjectId)
                        {
                            found = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the celt scale.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public static void SetCeltScale(int scale)
        {
            // The integer is written to the CELTSCALE system variable, the linetype scale for
            // newly created entities.
            Bricscad.SetSystemVariable("CELTSCALE", scale);
        }

        /// <summary>
        /// Gets the celt scale.
        /// </summary>
        /// <returns></returns>
        public static int GetCeltScale()
        {
            // Convert.ToInt32 rounds a fractional value to the nearest integer, with halves going
            // to the even neighbour, e.g. 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(Bricscad.GetSystemVariable("CELTSCALE"));
        }

        /// <summary>
        /// Gets all object handles.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllObjectHandles()
        {
            List<string> result = new List<string>();

            Database dataDasebase = Bricscad.DocumentManager.MdiActiveDocument.Database;
            try
            {
                using (Transaction tr = dataDasebase.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(dataDasebase.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (bt == null)
                    {
                        return result;
                    }


                    // Model space is looked up by its name; each entry's handle is added in
                    // enumeration order.
                    ObjectId msId = bt["*MODEL_SPACE"];
                    BlockTableRecord btr = tr.GetObject(msId, OpenMode.ForRead) as BlockTableRecord;
                    if (btr == null)
                    {
                        return result;
                    }

                    foreach (ObjectId objId in btr)
                    {
                        result.Add(objId.Handle.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown unchanged, so callers still
                // receive it.
                Console.WriteLine(e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteMessage(string message)
        {
            // The text is written to the active document's command line as given; no newline is
            // added.
            Bricscad.DocumentManager.MdiActiveDocument.Editor.WriteMessage(message);
        }

        #region Privates

        /// <summary>
        /// MeasureDistance uses this to get the base point. It reports success as a bool and
        /// returns the Teigha point through out, so a cancel can be told apart from a pick at the
        /// origin.
        /// </summary>
        private static bool AcquirePoint3d(string text, out Teigha.Geometry.Point3d point)
        {
            try
            {
                var doc = Bricscad.DocumentManager.MdiActiveDocument;

                PromptPointOptions pPtOpts = new PromptPointOptions("")
                {
                    Message = "\n" + text
                };
                PromptPointResult pPtRes = doc.Editor.GetPoint(pPtOpts);
                if (pPtRes.Status == global::Bricscad.EditorInput.PromptStatus.OK)
                {
                    {
                        point = pPtRes.Value;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationException tmp = new ApplicationException(ex.Message); ;
            }
            // On a cancel, a non-OK status or an exception, the out point is the default all-zero
            // Point3d and the result is false.
            point = new Teigha.Geometry.Point3d();
            return false;
        }

        #endregion

        /// <summary>
        /// Shared UCS snapshot: InsertDxfBlock writes it on every call and reads it back for its
        /// own restore, and RestoreCurrentCoordinateSystem reads it too.
        /// </summary>
        private static Matrix3d zmCurrentUCS = new Matrix3d();
    }
}
