// Stand-in for the MEP CAD application's product search server (namespace MagiQpdSrv): indexes the
// product database files (*.qpd, format in QpdFile.cs) of the folders given to init and serves their
// product tree, sizes, properties and Q-model geometry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magiqpd;
using Qdraw;

namespace MagiQpdSrv
{
    public enum dataSourceIds
    {
        Local
    }

    /// <summary>Part classes of tree nodes; the Pt* values name whole part trees.</summary>
    public enum partClassId
    {
        none,
        PtHousing,
        VentilationHood,
        GrilleGroup,
        DiffuserGroup
    }

    /// <summary>
    /// The process-wide product search server. init names the folders; the content index holds the
    /// database files read from them, kept up to date through checkContentIndexUpdate and
    /// update/deleteContentIndexOf.
    /// </summary>
    public static class QpdSrv
    {
        private static readonly object sync = new object();
        private static string[] folders;
        private static bool indexChecked;
        private static readonly Dictionary<string, KeyValuePair<DateTime, QpdFile>> index = new Dictionary<string, KeyValuePair<DateTime, QpdFile>>();

        internal static List<QpdFile> Files
        {
            get { lock (sync) return index.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Value.Value).ToList(); }
        }

        public static bool isInitialized()
        {
            lock (sync) return folders != null;
        }

        /// <summary>Both folders must exist; the .qpd files of both are indexed.</summary>
        public static bool init(string contentFolder, string databaseFolder, string options)
        {
            lock (sync)
            {
                string[] dirs = { QpdFile.LocalPath(contentFolder ?? ""), QpdFile.LocalPath(databaseFolder ?? "") };
                if (dirs.Any(d => d.Length == 0 || !Directory.Exists(d)))
                    return false;
                folders = dirs.Select(d => Path.GetFullPath(d)).Distinct().ToArray();
                indexChecked = false;
                index.Clear();
                return true;
            }
        }

        public static bool isContentIndexUpdateChecked()
        {
            lock (sync) return indexChecked;
        }

        /// <summary>Lists the database files that are new or changed (updates) and the indexed ones that are gone (deletions).</summary>
        public static bool checkContentIndexUpdate(ref string[] updates, ref string[] deletions)
        {
            lock (sync)
            {
                if (folders == null)
                    return false;
                List<string> present = folders.SelectMany(d => Directory.GetFiles(d, "*.qpd")).Select(Path.GetFullPath).Distinct().ToList();
                updates = present.Where(p => !index.ContainsKey(p) || index[p].Key != File.GetLastWriteTimeUtc(p)).ToArray();
                deletions = index.Keys.Where(p => !present.Contains(p)).ToArray();
                return true;
            }
        }

        public static void deleteContentIndexOf(string path)
        {
            lock (sync) index.Remove(Path.GetFullPath(QpdFile.LocalPath(path)));
        }

        public static void updateContentIndexOf(string path)
        {
            string full = Path.GetFullPath(QpdFile.LocalPath(path));
            QpdFile file = QpdFile.Load(full);
            lock (sync) index[full] = new KeyValuePair<DateTime, QpdFile>(File.GetLastWriteTimeUtc(full), file);
        }

        public static void setContentIndexUpdateCheckedFlag()
        {
            lock (sync) indexChecked = true;
        }
    }

    public class CProductSearchItem
    {
        public string id = "";
        public string code = "";
        public string desc = "";
        internal string kind = "";
        internal string pc = "";

        public bool isDiscipline() { return kind == "discipline"; }
        public bool isDatabase() { return kind == "database"; }
        public bool isProductGroup() { return kind == "group"; }
        public bool isProductClass() { return kind == "class"; }
        public bool isProductFamily() { return kind == "family"; }
        public bool isProductSubFamily() { return kind == "subfamily"; }
        public bool isProductSize() { return kind == "size"; }

        public partClassId pcId()
        {
            partClassId value;
            return Enum.TryParse(pc, out value) ? value : partClassId.none;
        }
    }

    public class CPropertyItem
    {
        public string desc = "";
        public string txtValue = "";
    }

    /// <summary>
    /// Searches the indexed product databases. Items are found by their id (see QpdFile.cs); a part
    /// class set with setPc hides the nodes marked with another part class, unless the set one is
    /// on the node's database or above it. There is one data source (the local files) and one
    /// description per node, so setDataSource and setDescriptionLng change nothing.
    /// </summary>
    public class CProductSearch
    {
        private short maxQmodelVersion = short.MaxValue;
        private partClassId partClass = partClassId.none;

        public void setQmodelMaxVersionId(short versionId) { maxQmodelVersion = versionId; }
        public void setDataSource(dataSourceIds source) { }
        public void setDescriptionLng(string descriptionLanguage) { }
        public void setPc(partClassId pc) { partClass = pc; }

        public bool getDisciplineNodes(ref CProductSearchItem[] nodes)
        {
            nodes = QpdSrv.Files.SelectMany(f => f.Disciplines.Where(d => Visible(f, d)))
                .GroupBy(d => d.Key).Select(g => Item(g.Key, g.First())).ToArray();
            return true;
        }

        public bool getSubNodesOf(ref CProductSearchItem item, ref CProductSearchItem[] nodes)
        {
            string[] path = (item.id ?? "").Split(';');
            if (path.Length == 1)
            {
                nodes = QpdSrv.Files.Where(f => f.Disciplines.Any(d => d.Key == path[0] && Visible(f, d)))
                    .Select(f => new CProductSearchItem { id = path[0] + ";" + f.Name, desc = f.Desc, kind = "database", pc = f.Pc }).ToArray();
                return nodes.Length > 0;
            }
            QpdFile file;
            QpdNode node = Find(item.id, out file);
            if (node == null)
                return false;
            string id = item.id;
            nodes = node.Children.Where(c => Visible(file, c)).Select(c => Item(id + ";" + c.Key, c)).ToArray();
            return true;
        }

        /// <summary>All sizes of a family, also those under its subfamilies.</summary>
        public bool getSizeNodesOf(ref CProductSearchItem item, ref CProductSearchItem[] nodes)
        {
            QpdFile file;
            QpdNode family = Find(item.id, out file);
            if (family == null || (family.Kind != "family" && family.Kind != "subfamily"))
                return false;
            var sizes = new List<CProductSearchItem>();
            AddSizes(item.id, family, sizes);
            nodes = sizes.ToArray();
            return true;
        }

        /// <summary>The Q-model of a family or size (attr 1549 on it or above it) with its parameter values (attr 1507).</summary>
        public bool getProductGeometry(ref CProductSearchItem item, ref C3dGeometry geometry)
        {
            QpdFile file;
            QpdNode node = Find(item.id, out file);
            byte[] data = node == null || !node.IsRecord ? null : file.QModelOf(node);
            if (data == null)
                return false;
            var found = new C3dGeometry();
            found.SetModel(data);
            if (found.Model.Version > maxQmodelVersion)
                return false;
            found.setQmodelParameterSetValues(node.GetInheritedStr(QpdFile.A_QMODEL_PARAMS) ?? "");
            geometry = found;
            return true;
        }

        /// <summary>Properties of the product (found by id, else by code), then those of its family.</summary>
        public bool getProductPropertiesInfo(ref CProductSearchItem item, ref CPropertyItem[] properties)
        {
            QpdFile file;
            QpdNode node = Find(item.id, out file);
            string code = item.code;
            if (node == null && !string.IsNullOrEmpty(code))
                node = QpdSrv.Files.SelectMany(f => f.AllNodes()).FirstOrDefault(n => n.IsRecord && n.Code == code);
            if (node == null)
                return false;
            var list = new List<CPropertyItem>();
            for (QpdNode n = node; n != null && n.IsRecord; n = n.Parent)
                list.AddRange(n.Props.Select(p => new CPropertyItem { desc = p.Key, txtValue = p.Value }));
            properties = list.ToArray();
            return true;
        }

        /// <summary>Writes a database file holding the family, its sizes, the nodes above it and the Q-models they use.</summary>
        public bool createFamilyStreamFile(ref CProductSearchItem item, string filePath)
        {
            QpdFile file;
            QpdNode family = Find(item.id, out file);
            if (family == null || (family.Kind != "family" && family.Kind != "subfamily"))
                return false;
            var export = new QpdFile { Name = Path.GetFileNameWithoutExtension(QpdFile.LocalPath(filePath)), Desc = file.Desc, Pc = file.Pc };
            QpdNode copy = Copy(family, true);
            for (QpdNode above = family.Parent; above != null; above = above.Parent)
            {
                QpdNode a = Copy(above, false);
                a.Children.Add(copy);
                copy.Parent = a;
                copy = a;
            }
            export.Disciplines.Add(copy);
            var models = new[] { family }.Concat(family.Descendants()).Select(n => n.GetInheritedStr(QpdFile.A_QMODEL_NAME)).Where(n => n != null).Distinct();
            foreach (string name in models)
            {
                QpdNode model = file.FindRecord(QpdFile.T_QMODEL, name);
                if (model != null)
                    export.Records.Add(Copy(model, false));
            }
            export.Save(filePath);
            return true;
        }

        private static QpdNode Copy(QpdNode n, bool deep)
        {
            var c = new QpdNode
            {
                Kind = n.Kind, Key = n.Key, Code = n.Code, Desc = n.Desc, RecType = n.RecType, Pc = n.Pc,
                Props = n.Props.ToList(),
                Attrs = new SortedDictionary<short, QpdAttr>(n.Attrs.ToDictionary(a => a.Key, a => a.Value.Clone())),
                Attachment = n.Attachment
            };
            if (deep)
                foreach (QpdNode child in n.Children)
                {
                    QpdNode cc = Copy(child, true);
                    cc.Parent = c;
                    c.Children.Add(cc);
                }
            return c;
        }

        private void AddSizes(string id, QpdNode node, List<CProductSearchItem> sizes)
        {
            foreach (QpdNode c in node.Children)
            {
                if (c.Kind == "size")
                    sizes.Add(Item(id + ";" + c.Key, c));
                else
                    AddSizes(id + ";" + c.Key, c, sizes);
            }
        }

        private static CProductSearchItem Item(string id, QpdNode n)
        {
            return new CProductSearchItem { id = id, code = n.Code, desc = n.Desc, kind = n.Kind, pc = n.Pc };
        }

        private bool Visible(QpdFile file, QpdNode node)
        {
            if (partClass == partClassId.none || node.Pc.Length == 0 || file.Pc == partClass.ToString())
                return true;
            for (QpdNode n = node; n != null; n = n.Parent)
                if (n.Pc == partClass.ToString())
                    return true;
            return false;
        }

        /// <summary>The tree node of an id "discipline;database;key;key...", below the discipline.</summary>
        private static QpdNode Find(string id, out QpdFile file)
        {
            file = null;
            string[] path = (id ?? "").Split(';');
            if (path.Length < 2)
                return null;
            file = QpdSrv.Files.FirstOrDefault(f => string.Equals(f.Name, path[1], StringComparison.OrdinalIgnoreCase));
            QpdNode node = file == null ? null : file.Disciplines.FirstOrDefault(d => d.Key == path[0]);
            for (int i = 2; i < path.Length && node != null; i++)
                node = node.Children.FirstOrDefault(c => c.Key == path[i]);
            return node;
        }
    }
}
