using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.CAD
{
    /// <summary>
    /// Drawing handles as hexadecimal strings, e.g. the parts of a product package. A string of
    /// several handles (as the MEP CAD server answers them) is split at blanks.
    /// </summary>
    public class AcadHandlesList : IEnumerable<string>
    {
        private readonly List<string> handles = new List<string>();

        public AcadHandlesList()
        {
        }

        /// <summary>
        /// One handle, or several separated by blanks; an empty or null string gives an empty list.
        /// </summary>
        public AcadHandlesList(string handles)
        {
            Add(handles);
        }

        public AcadHandlesList(List<string> handles)
        {
            foreach (string handle in handles)
                Add(handle);
        }

        public int Count => handles.Count;

        /// <summary>
        /// Adds the handle, or each of several handles separated by blanks.
        /// </summary>
        public void Add(string handle)
        {
            if (handle != null)
                handles.AddRange(handle.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public void Add(AcadHandlesList other)
        {
            handles.AddRange(other.handles);
        }

        public void Clear()
        {
            handles.Clear();
        }

        public List<string> GetHandlesList()
        {
            return handles.ToList();
        }

        /// <summary>
        /// A real handle is neither empty nor "0" (the null handle).
        /// </summary>
        public static bool IsRealAcadHandle(string handle)
        {
            return !string.IsNullOrWhiteSpace(handle) && handle.Trim() != "0";
        }

        /// <summary>
        /// The handles separated by single blanks, as the MEP CAD server takes them.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", handles);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return handles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
