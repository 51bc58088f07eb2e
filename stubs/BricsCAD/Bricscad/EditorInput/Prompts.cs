// Stand-in for BricsCAD's .NET API (Bricscad.EditorInput): prompt options, results, keywords and
// selection sets. Written from the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public enum PromptStatus
    {
        None,
        OK,
        Keyword,
        Cancel,
        Error
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName, string displayName, bool visible, bool enabled)
        {
            GlobalName = globalName;
            LocalName = localName;
            DisplayName = displayName;
            Visible = visible;
            Enabled = enabled;
        }

        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName { get; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The keywords a prompt accepts besides its value. An answer names a keyword by its global,
    /// local or display name (without case) or by the start of its local name, if only one
    /// keyword starts so; the result carries the global name. A hidden keyword "\r" makes an
    /// empty answer a Keyword result with the text "\r".
    /// </summary>
    public class KeywordCollection
    {
        private readonly List<Keyword> keywords = new List<Keyword>();

        public void Add(string globalAndLocalName) => Add(globalAndLocalName, globalAndLocalName, globalAndLocalName, true, true);

        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) =>
            keywords.Add(new Keyword(globalName, localName, displayName, visible, enabled));

        internal Keyword ForEmptyAnswer => keywords.FirstOrDefault(k => k.Enabled && k.GlobalName == "\r");

        internal Keyword Match(string answer)
        {
            var named = keywords.Where(k => k.Enabled && !string.IsNullOrEmpty(k.LocalName) && k.GlobalName != "\r").ToList();
            var exact = named.FirstOrDefault(k => string.Equals(answer, k.GlobalName, StringComparison.OrdinalIgnoreCase)
                                                  || string.Equals(answer, k.LocalName, StringComparison.OrdinalIgnoreCase)
                                                  || string.Equals(answer, k.DisplayName, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;
            var prefixed = named.Where(k => k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase)).ToList();
            return prefixed.Count == 1 ? prefixed[0] : null;
        }

        internal string Display()
        {
            var visible = keywords.Where(k => k.Visible && k.Enabled && !string.IsNullOrEmpty(k.DisplayName)).Select(k => k.DisplayName).ToList();
            return visible.Count == 0 ? string.Empty : " [" + string.Join("/", visible) + "]";
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }

    }

    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string message) : base(message)
        {
        }

        /// <summary>
        /// In UCS coordinates; with UseBasePoint a point answer gives its distance from here.
        /// </summary>
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public string MessageForAdding { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult ?? string.Empty;
        }

        public PromptStatus Status { get; }

        /// <summary>
        /// The text answered, or for a keyword its global name.
        /// </summary>
        public string StringResult { get; }

        public override string ToString() => $"({Status},{StringResult})";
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

    public class PromptDistanceResult : PromptDoubleResult
    {
        internal PromptDistanceResult(PromptStatus status, string stringResult, double value) : base(status, stringResult, value)
        {
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        /// <summary>
        /// The selected objects; null unless Status is OK.
        /// </summary>
        public SelectionSet Value { get; }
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
        private readonly List<SelectedObject> items;

        internal SelectionSet(IEnumerable<ObjectId> ids)
        {
            items = ids.Select(id => new SelectedObject(id)).ToList();
        }

        public ObjectId[] GetObjectIds() => items.Select(i => i.ObjectId).ToArray();

        public IEnumerator<SelectedObject> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }
    }

    /// <summary>
    /// Where the cursor is: raised for every point answered, in world coordinates.
    /// </summary>
    public class InputPointContext
    {
        internal InputPointContext(Point3d point)
        {
            RawPoint = point;
        }

        public Point3d RawPoint { get; }
    }
}
