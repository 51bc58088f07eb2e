// Stand-in for the MEP CAD application's Q-model geometry library (namespace Qdraw): reads Q-models
// in the plain text format below, which is this stand-in's own, applies parameter values, and draws
// them as PNG pictures or DXF lines.
//
// Q-model: UTF-8 text, one item a line, fields separated by blanks; blank lines and lines starting
// with '#' are skipped.
//   QMODEL <version>                          first line (a search with a lower max version skips it)
//   PARAM <name> <default>                    a parameter and its default value
//   BOX <x1> <y1> <z1> <x2> <y2> <z2>         box between two opposite corners
//   CYL <x1> <y1> <z1> <x2> <y2> <z2> <d>     cylinder of diameter d from point 1 to point 2
//   LINE <x1> <y1> <z1> <x2> <y2> <z2>        line
//   PORT <id> <kind> <x> <y> <z> <dx> <dy> <dz> <nx> <ny> <nz> <shape> <d1> [<d2>]
//                                             connection: kind (DUCT, PIPE, SEWER, WATER...), position,
//                                             direction (out of the product), normal; shape 1 round
//                                             (d1 = diameter) or 2 rectangular (d1 width, d2 height)
// Coordinates are in mm in the product's own frame (x along its direction, z along its normal).
// A number may be written as an expression of numbers and parameter names with + - * / and ( ),
// without blanks, e.g. WDT/2 or (HGT-20)*2. Parameter values are set as "NAME=value;NAME=value".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Qdraw
{
    public enum viewMode
    {
        VIEWMODE_ORTHOGONAL,
        VIEWMODE_ORTHOGONAL_3DROTATED
    }

    /// <summary>A connection of a Q-model with its values worked out, in the product's frame.</summary>
    public class CConnectionPort
    {
        public short id;
        public string kind;
        public double px, py, pz;
        public double dx, dy, dz;
        public double nx, ny, nz;
        public short shape;
        public double dim1, dim2;
    }

    /// <summary>
    /// The geometry of one product: its Q-model and parameter values. Pictures are drawn looking
    /// from the view angle (horizontal angle from +X, elevation from the XY plane; default 225, 35);
    /// VIEWMODE_ORTHOGONAL_3DROTATED also writes the overall sizes in the dimension text colour.
    /// </summary>
    public class C3dGeometry
    {
        private QModel model;
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        private viewMode mode = viewMode.VIEWMODE_ORTHOGONAL;
        private Color background = Color.White;
        private Color dimText = Color.Black;
        private int azimuth = 225, elevation = 35, turn;
        private float zoom = 1f;

        internal QModel Model { get { return model; } }

        internal void SetModel(byte[] data)
        {
            model = data == null ? null : QModel.Parse(data);
        }

        /// <summary>Loads the Q-model from the stream (read from its start).</summary>
        public bool setQModel(MemoryStream data)
        {
            if (data == null || data.Length == 0)
                return false;
            SetModel(data.ToArray());
            return true;
        }

        /// <summary>Writes the Q-model with the current parameter values as its defaults; the stream is left at its start.</summary>
        public bool getQModel(ref MemoryStream data)
        {
            if (model == null)
                return false;
            byte[] bytes = Encoding.UTF8.GetBytes(model.ToText(Values()));
            if (data == null)
                data = new MemoryStream();
            data.SetLength(0);
            data.Write(bytes, 0, bytes.Length);
            data.Position = 0;
            return true;
        }

        public void setQmodelParameterSetValues(string parameterValues)
        {
            values.Clear();
            foreach (KeyValuePair<string, string> p in QModel.ParseValues(parameterValues))
                SetValue(p.Key, p.Value);
        }

        /// <summary>All parameters with their values: the model's defaults, replaced by the values set.</summary>
        public void getQmodelParameterSetValues(ref string parameterValues)
        {
            parameterValues = string.Join(";", Values().Select(p => p.Key + "=" + p.Value));
        }

        public void setViewMode(viewMode viewMode)
        {
            mode = viewMode;
        }

        public void setRenderBkgColor(short r, short g, short b)
        {
            background = Color.FromArgb(r, g, b);
        }

        public void setDimtextColor(int r, int g, int b)
        {
            dimText = Color.FromArgb(r, g, b);
        }

        public void setViewAngle(int horizontalDeg, int elevationDeg)
        {
            azimuth = horizontalDeg;
            elevation = elevationDeg;
            turn = 0;
        }

        /// <summary>Turns the picture about the view direction.</summary>
        public void rotateViewAngleHorizontal(int deg)
        {
            turn += deg;
        }

        /// <summary>Scales the drawing; 1 fits the model to the picture.</summary>
        public void setZoomFactor(float factor)
        {
            zoom = factor;
        }

        public bool getConnectionPorts(ref CConnectionPort[] ports)
        {
            if (model == null)
                return false;
            ports = model.Evaluate(Values()).Ports.ToArray();
            return true;
        }

        public bool getBoundingBox(ref double xMin, ref double yMin, ref double zMin, ref double xMax, ref double yMax, ref double zMax)
        {
            if (model == null)
                return false;
            double[] b = model.Evaluate(Values()).Bounds();
            if (b == null)
                return false;
            xMin = b[0]; yMin = b[1]; zMin = b[2]; xMax = b[3]; yMax = b[4]; zMax = b[5];
            return true;
        }

        public bool drawPng(string filePath, short width, short height)
        {
            using (Bitmap bitmap = Draw(width, height))
            {
                if (bitmap == null)
                    return false;
                bitmap.Save(Magiqpd.QpdFile.LocalPath(filePath), ImageFormat.Png);
                return true;
            }
        }

        /// <summary>Writes the PNG into the stream (a new one when null); the stream is left at its start.</summary>
        public bool drawPng(ref MemoryStream data, short width, short height)
        {
            using (Bitmap bitmap = Draw(width, height))
            {
                if (bitmap == null)
                    return false;
                if (data == null)
                    data = new MemoryStream();
                data.SetLength(0);
                bitmap.Save(data, ImageFormat.Png);
                data.Position = 0;
                return true;
            }
        }

        /// <summary>Writes the model's edges as DXF lines (ENTITIES section only).</summary>
        public bool writeDxf(string filePath)
        {
            if (model == null)
                return false;
            var dxf = new StringBuilder();
            dxf.Append("0\nSECTION\n2\nENTITIES\n");
            foreach (double[] e in model.Evaluate(Values()).Edges())
            {
                dxf.Append("0\nLINE\n8\n0\n");
                for (int i = 0; i < 6; i++)
                    dxf.Append((i % 3 + 1) * 10 + (i / 3)).Append('\n').Append(e[i].ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            }
            dxf.Append("0\nENDSEC\n0\nEOF\n");
            File.WriteAllText(Magiqpd.QpdFile.LocalPath(filePath), dxf.ToString());
            return true;
        }

        private void SetValue(string name, string value)
        {
            int i = values.FindIndex(p => p.Key == name);
            if (i >= 0)
                values[i] = new KeyValuePair<string, string>(name, value);
            else
                values.Add(new KeyValuePair<string, string>(name, value));
        }

        private List<KeyValuePair<string, string>> Values()
        {
            var all = model == null ? new List<KeyValuePair<string, string>>() : model.Params.ToList();
            foreach (KeyValuePair<string, string> v in values)
            {
                int i = all.FindIndex(p => p.Key == v.Key);
                if (i >= 0)
                    all[i] = v;
                else
                    all.Add(v);
            }
            return all;
        }

        private Bitmap Draw(short width, short height)
        {
            if (model == null || width <= 0 || height <= 0)
                return null;
            QModel.Shape shape = model.Evaluate(Values());
            double[] box = shape.Bounds();
            if (box == null)
                return null;
            double a = azimuth * Math.PI / 180, e = elevation * Math.PI / 180, t = -turn * Math.PI / 180;
            double[] right = { -Math.Sin(a), Math.Cos(a), 0 };
            double[] up = { -Math.Sin(e) * Math.Cos(a), -Math.Sin(e) * Math.Sin(a), Math.Cos(e) };
            Func<double, double, double, PointF> project = (x, y, z) =>
            {
                double sx = x * right[0] + y * right[1] + z * right[2];
                double sy = x * up[0] + y * up[1] + z * up[2];
                return new PointF((float)(sx * Math.Cos(t) - sy * Math.Sin(t)), (float)(sx * Math.Sin(t) + sy * Math.Cos(t)));
            };
            var lines = shape.Edges().Select(d => new[] { project(d[0], d[1], d[2]), project(d[3], d[4], d[5]) }).ToList();
            var ports = shape.Ports.Select(p => new[] { project(p.px, p.py, p.pz), project(p.px + p.dx * p.dim1, p.py + p.dy * p.dim1, p.pz + p.dz * p.dim1) }).ToList();
            var all = lines.Concat(ports).SelectMany(l => l).ToList();
            float minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            float margin = Math.Min(width, height) * 0.1f;
            float scale = zoom * Math.Min((width - 2 * margin) / Math.Max(maxX - minX, 1e-3f), (height - 2 * margin) / Math.Max(maxY - minY, 1e-3f));
            Func<PointF, PointF> toImage = p => new PointF(width / 2f + (p.X - (minX + maxX) / 2) * scale, height / 2f - (p.Y - (minY + maxY) / 2) * scale);
            var bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(64, 64, 64)))
            using (var portPen = new Pen(Color.Blue, 2))
            {
                g.Clear(background);
                foreach (PointF[] l in lines)
                    g.DrawLine(pen, toImage(l[0]), toImage(l[1]));
                foreach (PointF[] l in ports)
                    g.DrawLine(portPen, toImage(l[0]), toImage(l[1]));
                if (mode == viewMode.VIEWMODE_ORTHOGONAL_3DROTATED)
                    using (var brush = new SolidBrush(dimText))
                    using (var font = new Font(FontFamily.GenericSansSerif, 8))
                        g.DrawString(string.Format(CultureInfo.InvariantCulture, "{0:0} x {1:0} x {2:0}", box[3] - box[0], box[4] - box[1], box[5] - box[2]), font, brush, 2, 2);
            }
            return bitmap;
        }
    }

    internal sealed class QModel
    {
        public int Version;
        public List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();
        private readonly List<string[]> items = new List<string[]>();
        private string[] lines;

        internal sealed class Shape
        {
            public List<double[]> Boxes = new List<double[]>(), Cylinders = new List<double[]>(), Lines = new List<double[]>();
            public List<CConnectionPort> Ports = new List<CConnectionPort>();

            /// <summary>Edges of the solids and lines; a cylinder as two 16-sided rims and 16 side lines.</summary>
            public IEnumerable<double[]> Edges()
            {
                foreach (double[] b in Boxes)
                {
                    double[] x = { b[0], b[3] }, y = { b[1], b[4] }, z = { b[2], b[5] };
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 2; j++)
                        {
                            yield return new[] { x[0], y[i], z[j], x[1], y[i], z[j] };
                            yield return new[] { x[i], y[0], z[j], x[i], y[1], z[j] };
                            yield return new[] { x[i], y[j], z[0], x[i], y[j], z[1] };
                        }
                }
                foreach (double[] c in Cylinders)
                {
                    List<double[]> ring = Ring(c, 16);
                    for (int k = 0; k < ring.Count; k++)
                    {
                        double[] p = ring[k], q = ring[(k + 1) % ring.Count];
                        yield return new[] { c[0] + p[0], c[1] + p[1], c[2] + p[2], c[3] + p[0], c[4] + p[1], c[5] + p[2] };
                        yield return new[] { c[0] + p[0], c[1] + p[1], c[2] + p[2], c[0] + q[0], c[1] + q[1], c[2] + q[2] };
                        yield return new[] { c[3] + p[0], c[4] + p[1], c[5] + p[2], c[3] + q[0], c[4] + q[1], c[5] + q[2] };
                    }
                }
                foreach (double[] l in Lines)
                    yield return l;
            }

            /// <summary>Smallest and largest x, y, z of all edges, or null when there are none.</summary>
            public double[] Bounds()
            {
                List<double[]> edges = Edges().ToList();
                if (edges.Count == 0)
                    return null;
                var b = new double[6];
                for (int i = 0; i < 3; i++)
                {
                    b[i] = edges.Min(d => Math.Min(d[i], d[i + 3]));
                    b[i + 3] = edges.Max(d => Math.Max(d[i], d[i + 3]));
                }
                return b;
            }

            /// <summary>Offsets from a cylinder's axis to points on its rim.</summary>
            private static List<double[]> Ring(double[] c, int n)
            {
                double[] axis = Norm(new[] { c[3] - c[0], c[4] - c[1], c[5] - c[2] });
                double[] u = Norm(Cross(axis, Math.Abs(axis[2]) < 0.9 ? new double[] { 0, 0, 1 } : new double[] { 1, 0, 0 }));
                double[] v = Cross(axis, u);
                double r = c[6] / 2;
                var ring = new List<double[]>();
                for (int k = 0; k < n; k++)
                {
                    double w = 2 * Math.PI * k / n;
                    ring.Add(new[] { r * (Math.Cos(w) * u[0] + Math.Sin(w) * v[0]), r * (Math.Cos(w) * u[1] + Math.Sin(w) * v[1]), r * (Math.Cos(w) * u[2] + Math.Sin(w) * v[2]) });
                }
                return ring;
            }
        }

        public static QModel Parse(byte[] data)
        {
            var m = new QModel();
            m.lines = Encoding.UTF8.GetString(data).Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            string[] head = m.lines[0].Trim().TrimStart('\uFEFF').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (head.Length != 2 || head[0] != "QMODEL")
                throw new FormatException("Not a Q-model");
            m.Version = int.Parse(head[1], CultureInfo.InvariantCulture);
            foreach (string line in m.lines.Skip(1))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                    continue;
                int need = f[0] == "PARAM" ? 3 : f[0] == "BOX" || f[0] == "LINE" ? 7 : f[0] == "CYL" ? 8 : f[0] == "PORT" ? 14 : -1;
                if (need < 0 || f.Length < need || (f[0] == "PORT" && f.Length > 15))
                    throw new FormatException("Q-model line not understood: " + line);
                if (f[0] == "PARAM")
                    m.Params.Add(new KeyValuePair<string, string>(f[1], f[2]));
                else
                    m.items.Add(f);
            }
            return m;
        }

        public static IEnumerable<KeyValuePair<string, string>> ParseValues(string text)
        {
            foreach (string part in (text ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    yield return new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim());
            }
        }

        /// <summary>The model text with the given values as the parameter defaults.</summary>
        public string ToText(List<KeyValuePair<string, string>> values)
        {
            var sb = new StringBuilder(lines[0].Trim()).Append('\n');
            foreach (KeyValuePair<string, string> v in values.Where(v => !Params.Any(p => p.Key == v.Key)))
                sb.Append("PARAM ").Append(v.Key).Append(' ').Append(v.Value).Append('\n');
            foreach (string line in lines.Skip(1))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 3 && f[0] == "PARAM")
                    sb.Append("PARAM ").Append(f[1]).Append(' ').Append(values.First(v => v.Key == f[1]).Value).Append('\n');
                else
                    sb.Append(line).Append('\n');
            }
            return sb.ToString();
        }

        public Shape Evaluate(List<KeyValuePair<string, string>> values)
        {
            var vars = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> v in values)
                vars[v.Key] = v.Value;
            var shape = new Shape();
            foreach (string[] f in items)
            {
                if (f[0] == "PORT")
                {
                    double[] n = f.Skip(3).Select(x => new Expr(x, vars).Value()).ToArray();
                    shape.Ports.Add(new CConnectionPort
                    {
                        id = short.Parse(f[1], CultureInfo.InvariantCulture),
                        kind = f[2].ToUpperInvariant(),
                        px = n[0], py = n[1], pz = n[2],
                        dx = n[3], dy = n[4], dz = n[5],
                        nx = n[6], ny = n[7], nz = n[8],
                        shape = (short)n[9],
                        dim1 = n[10],
                        dim2 = n.Length > 11 ? n[11] : 0
                    });
                }
                else
                {
                    double[] n = f.Skip(1).Select(x => new Expr(x, vars).Value()).ToArray();
                    (f[0] == "BOX" ? shape.Boxes : f[0] == "CYL" ? shape.Cylinders : shape.Lines).Add(n);
                }
            }
            return shape;
        }

        internal static double[] Norm(double[] v)
        {
            double l = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return l == 0 ? v : new[] { v[0] / l, v[1] / l, v[2] / l };
        }

        internal static double[] Cross(double[] a, double[] b)
        {
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        /// <summary>Arithmetic on numbers and parameter names: + - * / and ( ) with the usual precedence.</summary>
        private sealed class Expr
        {
            private readonly string text;
            private readonly Dictionary<string, string> vars;
            private int pos;

            public Expr(string text, Dictionary<string, string> vars)
            {
                this.text = text;
                this.vars = vars;
            }

            public double Value()
            {
                double v = Sum();
                if (pos != text.Length)
                    throw new FormatException("Bad Q-model value: " + text);
                return v;
            }

            private double Sum()
            {
                double v = Product();
                while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                    v = text[pos++] == '+' ? v + Product() : v - Product();
                return v;
            }

            private double Product()
            {
                double v = Factor();
                while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
                    v = text[pos++] == '*' ? v * Factor() : v / Factor();
                return v;
            }

            private double Factor()
            {
                if (pos < text.Length && text[pos] == '-')
                {
                    pos++;
                    return -Factor();
                }
                if (pos < text.Length && text[pos] == '(')
                {
                    pos++;
                    double v = Sum();
                    if (pos >= text.Length || text[pos++] != ')')
                        throw new FormatException("Missing ')' in Q-model value: " + text);
                    return v;
                }
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
                    pos++;
                string word = text.Substring(start, pos - start);
                double number;
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return number;
                string value;
                if (word.Length == 0 || !vars.TryGetValue(word, out value))
                    throw new FormatException("Unknown Q-model parameter '" + word + "' in: " + text);
                return new Expr(value, vars).Value();
            }
        }
    }
}
