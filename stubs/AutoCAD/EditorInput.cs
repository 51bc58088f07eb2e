// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): prompts, selections and jigs.
// Every prompt reads its answer as one line of command-line input (standard input): a point as
// "x,y" or "x,y,z", a number, a keyword, or handles separated by spaces for a selection. An empty
// line answers with the hidden "\r" keyword where the prompt has one. A cancelled prompt (end of
// input or an escape) returns Cancel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Keyword = -5005, OK = 5100, Cancel = -5002, Error = -5001 }

    public enum SamplerStatus { OK, NoChange, Cancel }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 8,
        Accept3dCoordinates = 128,
        GovernedByUCSDetect = 2048,
        UseBasePointElevation = 4096
    }

    public class KeywordCollection
    {
        private readonly List<(string GlobalName, string LocalName)> keywords = new List<(string GlobalName, string LocalName)>();

        public void Add(string globalName) => Add(globalName, globalName, globalName, true, true);

        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
        {
            if (enabled)
                keywords.Add((globalName, localName));
        }

        /// <summary>The global name of the keyword the input names; an empty line names "\r".</summary>
        internal string Match(string input)
        {
            string name = input.Length == 0 ? "\r" : input;
            return keywords.FirstOrDefault(k => string.Equals(k.GlobalName, name, StringComparison.OrdinalIgnoreCase)
                                             || (name != "\r" && string.Equals(k.LocalName, name, StringComparison.OrdinalIgnoreCase))).GlobalName;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public string MessageForAdding { get; set; }
    }

    public abstract class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message)
        {
        }

        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions(string message) : base(message)
        {
        }

        public bool UseBasePoint { get; set; }
    }

    public class JigPromptAngleOptions : JigPromptOptions
    {
        public JigPromptAngleOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class JigPromptDistanceOptions : JigPromptOptions
    {
        public JigPromptDistanceOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> objects;

        internal SelectionSet(List<SelectedObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<SelectedObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null)
        {
            Value = value;
        }

        public SelectionSet Value { get; }
    }

    public class Editor
    {
        internal Editor()
        {
        }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public PromptPointResult GetPoint(PromptPointOptions options) => ReadPoint(options.Message, options.Keywords);

        /// <summary>A number, or a point whose distance from the base point is taken.</summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            string line = CommandLine.ReadLine(options.Message + " ");
            if (line == null)
                return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
            if (TryParseNumber(line, out double value))
                return new PromptDoubleResult(PromptStatus.OK, null, value);
            if (options.UseBasePoint && TryParsePoint(line, out Point3d point))
                return new PromptDoubleResult(PromptStatus.OK, null, (point - options.BasePoint).Length);
            return new PromptDoubleResult(line.Trim().Length == 0 ? PromptStatus.None : PromptStatus.Error, null, 0);
        }

        /// <summary>The handles named on the line that belong to the drawing are selected.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string line = CommandLine.ReadLine((options.MessageForAdding ?? "Select objects:") + " ");
            if (line == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            Database database = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            List<SelectedObject> selected = new List<SelectedObject>();
            foreach (string handle in line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value) && database.Objects.ContainsKey(value))
                    selected.Add(new SelectedObject(database.GetObjectId(false, new Handle(value), 0)));
            }
            if (options.SingleOnly && selected.Count > 1)
                selected.RemoveRange(1, selected.Count - 1);
            return selected.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(selected));
        }

        /// <summary>
        /// One drag step: the jig samples one answer from the command line, then redraws its
        /// preview. The result carries that answer's status and keyword.
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts();
            SamplerStatus status = jig.Sample(prompts);
            if (status == SamplerStatus.Cancel || prompts.Last == null)
                return new PromptResult(PromptStatus.Cancel, null);
            // This stub samples and draws once per Drag call, so a jig's redraw count grows by one
            // per call. AutoCAD keeps sampling and redrawing while the cursor moves until the user
            // answers, so one drag can cause many redraws.
            jig.Draw(new WorldDraw());
            return new PromptResult(prompts.Last.Status, prompts.Last.StringResult);
        }

        internal static PromptPointResult ReadPoint(string message, KeywordCollection keywords)
        {
            string line = CommandLine.ReadLine(message + " ");
            if (line == null)
                return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
            string keyword = keywords.Match(line.Trim());
            if (keyword != null)
                return new PromptPointResult(PromptStatus.Keyword, keyword, Point3d.Origin);
            if (TryParsePoint(line, out Point3d point))
                return new PromptPointResult(PromptStatus.OK, null, point);
            return new PromptPointResult(line.Trim().Length == 0 ? PromptStatus.None : PromptStatus.Error, null, Point3d.Origin);
        }

        internal static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            string[] parts = text.Split(',');
            double[] c = new double[3];
            point = Point3d.Origin;
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!TryParseNumber(parts[i], out c[i]))
                    return false;
            }
            point = new Point3d(c[0], c[1], c[2]);
            return true;
        }
    }

    /// <summary>Answers a jig's prompts from the command line and remembers the last answer.</summary>
    public class JigPrompts
    {
        internal PromptResult Last;

        /// <summary>
        /// The UseBasePoint and UserInputControls options are ignored in this stub, so no
        /// rubber-band line is drawn from a base point. An empty line answers None unless a "\r"
        /// keyword exists, whatever NullResponseAccepted says.
        /// </summary>
        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult result = Editor.ReadPoint(options.Message, options.Keywords);
            Last = result;
            return result;
        }

        /// <summary>An angle is typed in degrees and returned in radians.</summary>
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options) =>
            AcquireDouble(options, line => Editor.TryParseNumber(line, out double degrees) ? degrees * Math.PI / 180 : (double?)null);

        /// <summary>A number, or a point whose distance from the base point is taken.</summary>
        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options) =>
            AcquireDouble(options, line => Editor.TryParseNumber(line, out double value) ? value
                : options.UseBasePoint && Editor.TryParsePoint(line, out Point3d point) ? (point - options.BasePoint).Length : (double?)null);

        private PromptDoubleResult AcquireDouble(JigPromptOptions options, Func<string, double?> read)
        {
            string line = CommandLine.ReadLine(options.Message + " ");
            PromptDoubleResult result;
            string keyword = line == null ? null : options.Keywords.Match(line.Trim());
            double? value = line == null || keyword != null ? null : read(line);
            if (line == null)
                result = new PromptDoubleResult(PromptStatus.Cancel, null, 0);
            else if (keyword != null)
                result = new PromptDoubleResult(PromptStatus.Keyword, keyword, 0);
            else if (value != null)
                result = new PromptDoubleResult(PromptStatus.OK, null, value.Value);
            else
                result = new PromptDoubleResult(line.Trim().Length == 0 ? PromptStatus.None : PromptStatus.Error, null, 0);
            Last = result;
            return result;
        }
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);

        /// <summary>
        /// This body is empty, so a jig that derives straight from Jig draws no preview here. In
        /// AutoCAD, EntityJig draws its entity.
        /// </summary>
        internal virtual void Draw(WorldDraw draw)
        {
        }
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(WorldDraw draw);

        internal override void Draw(WorldDraw draw) => WorldDraw(draw);
    }
}
