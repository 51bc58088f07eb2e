// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): the ASCII DXF reader behind
// Database.DxfIn. Written for this stand-in from the DXF file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    internal static class DxfReader
    {
        public static void Read(Database database, string fileName, string logFileName)
        {
            var records = ReadRecords(fileName);
            var layers = new List<Record>();
            var blocks = new List<KeyValuePair<Record, List<Record>>>();
            var modelEntities = new List<Record>();
            string section = null;
            List<Record> currentBlock = null;
            foreach (var record in records)
            {
                switch (record.Type)
                {
                    case "SECTION":
                        section = record.Text(2);
                        continue;
                    case "ENDSEC":
                        section = null;
                        continue;
                    case "EOF":
                        continue;
                }
                if (section == "TABLES")
                {
                    if (record.Type == "LAYER")
                        layers.Add(record);
                }
                else if (section == "BLOCKS")
                {
                    if (record.Type == "BLOCK")
                    {
                        currentBlock = new List<Record>();
                        blocks.Add(new KeyValuePair<Record, List<Record>>(record, currentBlock));
                    }
                    else if (record.Type == "ENDBLK")
                        currentBlock = null;
                    else
                        currentBlock?.Add(record);
                }
                else if (section == "ENTITIES")
                    modelEntities.Add(record);
            }

            foreach (var layer in layers)
                GetLayer(database, layer.Text(2, "0"), layer);

            var blockTable = (BlockTable)database.BlockTableId.Object;
            var blockIds = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
            foreach (var block in blocks)
            {
                string name = block.Key.Text(2);
                if (string.IsNullOrEmpty(name) || name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase)
                                               || name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase))
                    continue;
                var existing = blockTable.FindRecord(name);
                blockIds[name] = existing?.ObjectId ?? blockTable.Add(new BlockTableRecord { Name = name, Origin = block.Key.Point(10) });
            }

            int read = 0;
            var skipped = new SortedDictionary<string, int>();
            void AddAll(IEnumerable<Record> entities, BlockTableRecord owner)
            {
                foreach (var record in entities)
                {
                    var entity = CreateEntity(database, record, blockIds);
                    if (entity == null)
                    {
                        skipped.TryGetValue(record.Type, out int count);
                        skipped[record.Type] = count + 1;
                        continue;
                    }
                    owner.AppendEntity(entity);
                    read++;
                }
            }
            foreach (var block in blocks)
                if (blockIds.TryGetValue(block.Key.Text(2), out var id))
                    AddAll(block.Value, (BlockTableRecord)id.Object);
            AddAll(modelEntities, (BlockTableRecord)blockTable.FindRecord(BlockTableRecord.ModelSpace));

            if (!string.IsNullOrEmpty(logFileName))
            {
                var log = new List<string> { "DXFIN " + fileName, read + " entities read" };
                log.AddRange(skipped.Select(s => "skipped " + s.Value + " " + s.Key));
                File.WriteAllLines(logFileName, log);
            }
        }

        private static Entity CreateEntity(Database database, Record record, Dictionary<string, ObjectId> blockIds)
        {
            Entity entity;
            Vector3d normal = record.Vector(210, Vector3d.ZAxis);
            switch (record.Type)
            {
                case "LINE":
                    entity = new Line(record.Point(10), record.Point(11));
                    break;
                case "LWPOLYLINE":
                    entity = CreatePolyline(record, normal);
                    break;
                case "CIRCLE":
                    entity = new Circle(record.Point(10).TransformBy(Ocs.ToWorld(normal, 0)), normal, record.Number(40, 0));
                    break;
                case "3DFACE":
                    int hidden = (int)record.Number(70, 0);
                    entity = new Face(record.Point(10), record.Point(11), record.Point(12), record.Point(13),
                                      (hidden & 1) == 0, (hidden & 2) == 0, (hidden & 4) == 0, (hidden & 8) == 0);
                    break;
                case "INSERT":
                    if (!blockIds.TryGetValue(record.Text(2), out var blockId))
                        return null;
                    var reference = new BlockReference(Point3d.Origin, blockId);
                    double sx = record.Number(41, 1), sy = record.Number(42, 1), sz = record.Number(43, 1);
                    var scaling = new Matrix3d(new double[] { sx, 0, 0, 0, 0, sy, 0, 0, 0, 0, sz, 0, 0, 0, 0, 1 });
                    var rotation = Matrix3d.Rotation(record.Number(50, 0) * Math.PI / 180, Vector3d.ZAxis, Point3d.Origin);
                    reference.SetPlacement(Ocs.ToWorld(normal, 0) * Matrix3d.Displacement(record.Point(10) - Point3d.Origin) * rotation * scaling);
                    entity = reference;
                    break;
                // Only LINE, LWPOLYLINE, CIRCLE, 3DFACE and INSERT are built in this stub; any
                // other entity type, such as TEXT, ARC or HATCH, is dropped and only counted in
                // the log, while BricsCAD's DxfIn imports them.
                default:
                    return null;
            }
            entity.LayerId = GetLayer(database, record.Text(8, "0"), null);
            // Only the color index of group 62 is kept; a true color in group 420 is not read
            // here, unlike BricsCAD.
            entity.ColorIndex = Math.Min(256, Math.Abs((int)record.Number(62, 256)));
            return entity;
        }

        private static Polyline CreatePolyline(Record record, Vector3d normal)
        {
            var polyline = new Polyline { Normal = normal, Elevation = record.Number(38, 0), Closed = ((int)record.Number(70, 0) & 1) != 0 };
            double x = 0, y = 0;
            bool pending = false;
            void Flush()
            {
                if (pending)
                    polyline.AddVertexAt(polyline.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            }
            // Widths and bulges (groups 40, 41 and 42) are ignored, so every segment comes out
            // straight and without width, unlike BricsCAD, which keeps them.
            foreach (var pair in record.Codes)
            {
                if (pair.Key == 10)
                {
                    Flush();
                    pending = true;
                    x = ParseNumber(pair.Value);
                }
                else if (pair.Key == 20)
                    y = ParseNumber(pair.Value);
            }
            Flush();
            return polyline;
        }

        private static ObjectId GetLayer(Database database, string name, Record definition)
        {
            var layerTable = (LayerTable)database.LayerTableId.Object;
            var layer = layerTable.FindRecord(name) as LayerTableRecord;
            if (layer == null)
            {
                layer = new LayerTableRecord { Name = name };
                layerTable.Add(layer);
            }
            if (definition != null)
            {
                // Only the color and the locked bit are read; linetype and the frozen bit are not,
                // and a negative color, which in DXF marks a layer that is off, merely loses its
                // sign here.
                short color = (short)Math.Abs((int)definition.Number(62, 7));
                layer.Color = Color.FromColorIndex(ColorMethod.ByAci, color < 1 || color > 255 ? (short)7 : color);
                layer.IsLocked = ((int)definition.Number(70, 0) & 4) != 0;
            }
            return layer.ObjectId;
        }

        private static List<Record> ReadRecords(string fileName)
        {
            // Only ASCII DXF is read: a binary DXF file fails at its first line with
            // InvalidDataException, while BricsCAD reads both forms.
            var lines = File.ReadAllLines(fileName);
            var records = new List<Record>();
            Record current = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    throw new InvalidDataException($"{fileName} line {i + 1}: a DXF group code was expected.");
                string value = lines[i + 1].Trim();
                if (code == 0)
                {
                    current = new Record(value);
                    records.Add(current);
                }
                else
                    current?.Codes.Add(new KeyValuePair<int, string>(code, value));
            }
            return records;
        }

        private static double ParseNumber(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>
        /// One DXF object: its type (the value of group 0) and the groups that follow it.
        /// </summary>
        private class Record
        {
            public Record(string type)
            {
                Type = type;
            }

            public string Type { get; }

            public List<KeyValuePair<int, string>> Codes { get; } = new List<KeyValuePair<int, string>>();

            public string Text(int code, string fallback = null)
            {
                foreach (var pair in Codes)
                    if (pair.Key == code)
                        return pair.Value;
                return fallback;
            }

            public double Number(int code, double fallback)
            {
                string text = Text(code);
                return text == null ? fallback : ParseNumber(text);
            }

            public Point3d Point(int code) => new Point3d(Number(code, 0), Number(code + 10, 0), Number(code + 20, 0));

            public Vector3d Vector(int code, Vector3d fallback) =>
                Text(code) == null ? fallback : new Vector3d(Number(code, 0), Number(code + 10, 0), Number(code + 20, 0));
        }
    }
}
