using System;
using System.Collections;
using System.Collections.Generic;

namespace Welvidor.GlobalEntities.Client.DataStructures
{
    /// <summary>
    /// A list of AutoCAD handles (hexadecimal strings), read from and written as one
    /// space-separated string, the form the CAD application's part lists use.
    /// </summary>
    public class AutocadHandles : IEnumerable<string>
    {
        private readonly List<string> handles = new List<string>();

        public AutocadHandles()
        {
        }

        public AutocadHandles(string spaceSeparated)
        {
            handles.AddRange(spaceSeparated.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public void Add(string handle)
        {
            handles.Add(handle);
        }

        public string GetAcadHandlesString()
        {
            return string.Join(" ", handles);
        }

        public List<string> GetHandlesList()
        {
            return new List<string>(handles);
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
