/*
 * Installs a DXF drawing as a block reference and lets the user place it interactively. The
 * constructor checks the file name. InstallDxf builds or reuses a block, inserts it at the origin,
 * optionally tags it with metadata in an Xrecord, then hands it to the jig.
 */
using g3 = Teigha.Geometry;
using System;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.CAD.Utils;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.CAD.ACAD
{
    public class InstallService
    {
        private string MetaData { get; }
        private string DxfFileName { get; }

        public InstallService(string dxfFileName, string metaData = "")
        {
            // The check only needs the text ".dxf" somewhere in the name, matched
            // case-sensitively, so "a.DXF" is rejected.
            if (string.IsNullOrEmpty(dxfFileName) || !dxfFileName.Contains(".dxf"))
                throw new ArgumentException("Invalid parameter value: DXF file name and path.");

            DxfFileName = dxfFileName;
            MetaData = metaData;
        }

        public bool InstallDxf(out string blockRefHandle, string blockHandle = "", double? installationHeight = null)
        {
            if (string.IsNullOrEmpty(blockHandle))
                blockHandle = ACADUtils.CreateBlockFromDxf(DxfFileName, out var blockName);
            
            blockRefHandle = ACADUtils.InsertBlockToDrawing(new g3.Point3d(0, 0, 0), blockHandle);
            if (!string.IsNullOrEmpty(MetaData))
                XDataUtils.SetXrecord(blockRefHandle, CustomerSpecificData.XRecordApplicationName,
                    CustomerSpecificData.XRecordVariableName, MetaData);

            // blockRefHandle is already set when the jig runs, so the caller gets it even when
            // this returns false.
            return JigglerUtils.Jigg(new AcadHandlesList(blockRefHandle), new Point3D(0, 0, 0), installationHeight) == JigglerUtils.JigglingResult.AllGood;
        }
    }
}
