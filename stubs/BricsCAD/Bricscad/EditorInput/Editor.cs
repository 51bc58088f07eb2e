// Stand-in for BricsCAD's .NET API (Bricscad.EditorInput.Editor): the command line of a document.
// Every prompt, selection and jig reads one line from standard input (where text queued by
// SendStringToExecute comes first); at the end of the input it returns Cancel. Written from
// the plug-ins' calls.
//
// Answer forms (one line each; numbers with a decimal point):
//   point       "x,y" or "x,y,z" in the current UCS; "@dx,dy[,dz]" is relative to the base point
//               (or, without one, to the last point answered)
//   distance    a number, or a point: its distance from the base point
//   angle       (jigs) degrees, or a point: its direction seen from the base point
//   keyword     its name, or the start of it when that is unique
//   selection   handles in hexadecimal, separated by spaces or commas, e.g. "1A3 1B0"
//   empty line  None (a selection gives Error); with a hidden "\r" keyword,
//               that keyword
//   Escape      a line holding ESC or "*Cancel*", or the end of the input: Cancel
// An answer that fits none of these is refused with "Invalid input." and the prompt asks again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.StandIn;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public sealed class Editor
    {
        internal Editor(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        /// <summary>
        /// Maps UCS coordinates to world coordinates; the identity is the world system.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        /// <summary>
        /// Raised with the world position of every point answered.
        /// </summary>
        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message) => CommandLine.Write(message);

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        /// <summary>
        /// The point in UCS coordinates.
        /// </summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Point3d point = default;
            var status = Ask(options.Message, options.Keywords, s => TryParsePoint(s, null, out point), out string text);
            if (status != PromptStatus.OK)
                return new PromptPointResult(status, text, default);
            PointAnswered(point);
            return new PromptPointResult(status, text, point);
        }

        public PromptDistanceResult GetDistance(PromptDistanceOptions options)
        {
            double value = 0;
            Point3d? picked = null;
            var status = Ask(options.Message, options.Keywords, s =>
            {
                if (TryParseNumber(s, out value))
                    return true;
                if (!options.UseBasePoint || !TryParsePoint(s, options.BasePoint, out var point))
                    return false;
                picked = point;
                value = options.BasePoint.DistanceTo(point);
                return true;
            }, out string text);
            if (status == PromptStatus.OK && picked.HasValue)
                PointAnswered(picked.Value);
            return new PromptDistanceResult(status, text, status == PromptStatus.OK ? value : 0);
        }

        /// <summary>
        /// Entities by handle; unknown or erased handles are left out, and a line that names none
        /// is asked again. An empty line gives Error.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            List<ObjectId> ids = null;
            var status = Ask(options.MessageForAdding ?? "\nSelect objects:", null, s =>
            {
                ids = FindEntities(s);
                return ids.Count > 0;
            }, out _);
            if (status == PromptStatus.None)
                return new PromptSelectionResult(PromptStatus.Error, null);
            if (status != PromptStatus.OK)
                return new PromptSelectionResult(status, null);
            if (options.SingleOnly)
                ids = ids.Take(1).ToList();
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>
        /// The objects selected before the command: a console host selects none, so Error.
        /// </summary>
        public PromptSelectionResult SelectImplied() => new PromptSelectionResult(PromptStatus.Error, null);

        /// <summary>
        /// One drag: the jig's sampler reads one answer, the jig updates from it, and the status
        /// of that answer is returned (Cancel if the sampler cancels).
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            var sampled = jig.Sampler(prompts);
            if (sampled == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel, prompts.Last?.StringResult);
            if (sampled == SamplerStatus.OK)
                jig.Refresh();
            return new PromptResult(prompts.Last?.Status ?? PromptStatus.OK, prompts.Last?.StringResult);
        }

        /// <summary>
        /// A copy of the view of the "*Active" viewport.
        /// </summary>
        public ViewTableRecord GetCurrentView()
        {
            var view = new ViewTableRecord();
            view.CopyViewFrom(ActiveViewport);
            return view;
        }

        /// <summary>
        /// The "*Active" viewport record is the view itself, so there is nothing to copy.
        /// </summary>
        public void UpdateTiledViewportsInDatabase()
        {
        }

        /// <summary>
        /// A console host shows nothing, so there is nothing to redraw.
        /// </summary>
        public void Regen()
        {
        }

        /// <summary>
        /// Runs a command now: the first value names it, the others answer its prompts in order
        /// (strings as they are, numbers and points in the answer forms above). Values left over
        /// when it ends are read as further commands.
        /// </summary>
        public void Command(params object[] parameter)
        {
            if (parameter == null || parameter.Length == 0)
                return;
            var items = parameter.Select(ToAnswer).ToList();
            CommandLine.RunWithAnswers(items[0], items.Skip(1));
        }

        // --- jig prompts ---

        internal PromptPointResult AcquireJigPoint(JigPromptPointOptions options)
        {
            var ucs = CurrentUserCoordinateSystem;
            Point3d? basePoint = options.UseBasePoint ? options.BasePoint.TransformBy(ucs.Inverse()) : (Point3d?)null;
            Point3d point = default;
            var status = Ask(options.Message, options.Keywords, s => TryParsePoint(s, basePoint, out point), out string text);
            if (status != PromptStatus.OK)
                return new PromptPointResult(status, text, default);
            PointAnswered(point);
            return new PromptPointResult(status, text, point.TransformBy(ucs));
        }

        internal PromptDoubleResult AcquireJigAngle(JigPromptAngleOptions options)
        {
            Point3d basePoint = options.BasePoint.TransformBy(CurrentUserCoordinateSystem.Inverse());
            double value = 0;
            Point3d? picked = null;
            var status = Ask(options.Message, options.Keywords, s =>
            {
                if (TryParseNumber(s, out value))
                {
                    value = value * Math.PI / 180;
                    return true;
                }
                if (!options.UseBasePoint || !TryParsePoint(s, basePoint, out var point))
                    return false;
                picked = point;
                value = Math.Atan2(point.Y - basePoint.Y, point.X - basePoint.X);
                if (value < 0)
                    value += 2 * Math.PI;
                return true;
            }, out string text);
            if (status == PromptStatus.OK && picked.HasValue)
                PointAnswered(picked.Value);
            return new PromptDoubleResult(status, text, status == PromptStatus.OK ? value : 0);
        }

        // --- reading answers ---

        /// <summary>
        /// Reads until an answer fits: Cancel at the end of input or on Escape; for an empty line
        /// None (or the hidden "\r" keyword); a keyword gives Keyword with its global name;
        /// otherwise accept decides, and a refused answer is asked again.
        /// </summary>
        private PromptStatus Ask(string message, KeywordCollection keywords, Func<string, bool> accept, out string text)
        {
            while (true)
            {
                string line = ReadAnswer(message, keywords);
                if (line == null)
                {
                    text = string.Empty;
                    return PromptStatus.Cancel;
                }
                string answer = line.Trim();
                if (answer.Length == 0)
                {
                    var enter = keywords?.ForEmptyAnswer;
                    text = enter?.GlobalName ?? string.Empty;
                    return enter != null ? PromptStatus.Keyword : PromptStatus.None;
                }
                var keyword = keywords?.Match(answer);
                if (keyword != null)
                {
                    text = keyword.GlobalName;
                    return PromptStatus.Keyword;
                }
                if (accept(answer))
                {
                    text = answer;
                    return PromptStatus.OK;
                }
                WriteMessage("\nInvalid input.");
            }
        }

        /// <summary>
        /// Shows the prompt, reads one line and echoes it; null means Cancel.
        /// </summary>
        private string ReadAnswer(string message, KeywordCollection keywords)
        {
            WriteMessage((message ?? string.Empty) + (keywords?.Display() ?? string.Empty) + " ");
            string line = CommandLine.ReadAnswer();
            if (line == null || line.IndexOf('\x1b') >= 0 || string.Equals(line.Trim(), "*Cancel*", StringComparison.OrdinalIgnoreCase))
            {
                CommandLine.Write("*Cancel*\n");
                return null;
            }
            CommandLine.Write(line + "\n");
            return line;
        }

        private void PointAnswered(Point3d ucsPoint)
        {
            Application.SetSystemVariable("LASTPOINT", ucsPoint);
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(ucsPoint.TransformBy(CurrentUserCoordinateSystem))));
        }

        private static bool TryParsePoint(string text, Point3d? basePoint, out Point3d point)
        {
            point = default;
            bool relative = text.StartsWith("@", StringComparison.Ordinal);
            var parts = (relative ? text.Substring(1) : text).Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            var values = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!TryParseNumber(parts[i].Trim(), out values[i]))
                    return false;
            point = new Point3d(values[0], values[1], values[2]);
            if (relative)
                point = (basePoint ?? (Point3d)Application.GetSystemVariable("LASTPOINT")) + (point - Point3d.Origin);
            return true;
        }

        private static bool TryParseNumber(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) && !double.IsInfinity(value);

        private List<ObjectId> FindEntities(string text)
        {
            var ids = new List<ObjectId>();
            var database = Document.Database;
            foreach (var part in text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!long.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value) || value <= 0)
                    continue;
                ObjectId id;
                try
                {
                    id = database.GetObjectId(false, new Handle(value), 0);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                if (id.Object is Entity && !id.IsErased && !ids.Contains(id))
                    ids.Add(id);
            }
            return ids;
        }

        private ViewportTableRecord ActiveViewport
        {
            get
            {
                var table = (ViewportTable)Document.Database.ViewportTableId.Object;
                return (ViewportTableRecord)table["*Active"].Object;
            }
        }

        private static string ToAnswer(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case Point3d p:
                    return FormattableString.Invariant($"{p.X:R},{p.Y:R},{p.Z:R}");
                case Point2d p:
                    return FormattableString.Invariant($"{p.X:R},{p.Y:R}");
                case ObjectId id:
                    return id.Handle.ToString();
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
