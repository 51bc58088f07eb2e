// Stand-in for the MEP CAD application's product database files (*.qpd): reads and writes the plain
// text format below, which is this stand-in's own. MagiQpdSrv (product search), Qbase (records)
// and MagiComSrv (project product data) all read product data through it.
//
// Product database file: UTF-8 text, one item a line. Blank lines and lines starting with '#' are
// skipped, leading blanks are ignored. A line is a word, then its fields separated by '|'.
//   QPD 1                                     first line
//   database <description>                    the database (manufacturer) name; the database key is
//                                             the file name without extension
//   discipline <key> | <description>          product tree: each node belongs to the last node of
//   group <key> | <description>               the kind above it (discipline > group > class >
//   class <key> | <rectype> | <description>   family > [subfamily] > size); <rectype> is the record
//   family <key> | <code> | <description>     type of the class's families and sizes, which are
//   subfamily <key> | <code> | <description>  also records (<rectype>, <key>)
//   size <key> | <code> | <description>
//   record <rectype> | <key> [| <code> [| <description>]]   a record outside the tree
// Lines that describe the node or record above them:
//   pc <partClassId>                          part class (on a node, or on 'database' for the part
//                                             tree the whole file belongs to, e.g. pc PtHousing)
//   prop <description> = <value>              property shown by the product search
//   attr <id> = <text>                        string attribute (short id)
//   attr <id>[] = <text> | <text> ...         string array attribute
//   struct <id> = <value> | <value> ...       struct attribute: the public fields of the struct
//                                             type, in declaration order
//   struct <id>[] = <value> | <value> ...     one element of a struct array (one line each)
//   qmodel <name>                             same as attr 1549: name of the record of type QMD that
//                                             holds the Q-model of this product as its attachment
//   params <name>=<value>;...                 same as attr 1507: the product's Q-model parameters
//   attachment base64 <data>                  the record's attachment (binary data)
//   attachment                                the record's attachment as text: the lines that
//   ...                                       follow, as they are, up to a line 'end'
//   end
// <rectype> is a number, or three letters packed low byte first (QMD = 4476241, AED = 4474177).
// Search ids of tree nodes are the keys from the discipline down joined by ';', with the database
// key in second place, e.g. "Ventilation;Brarania_22a;Hoods;HOOD;Hood family;Hood 1200".
// A family without attr 1604 (product key table) gets the keys of its sizes there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Magiqpd
{
    internal sealed class QpdAttr
    {
        public char Kind;              // 's' string, 'a' string array, 't' struct, 'T' struct array
        public List<string[]> Rows = new List<string[]>();

        public QpdAttr Clone()
        {
            return new QpdAttr { Kind = Kind, Rows = Rows.Select(r => (string[])r.Clone()).ToList() };
        }
    }

    internal sealed class QpdNode
    {
        public string Kind;            // discipline, group, class, family, subfamily, size or record
        public string Key = "";
        public string Code = "";
        public string Desc = "";
        public uint RecType;
        public string Pc = "";
        public QpdNode Parent;
        public List<QpdNode> Children = new List<QpdNode>();
        public List<KeyValuePair<string, string>> Props = new List<KeyValuePair<string, string>>();
        public SortedDictionary<short, QpdAttr> Attrs = new SortedDictionary<short, QpdAttr>();
        public byte[] Attachment;

        public bool IsRecord { get { return Kind == "family" || Kind == "subfamily" || Kind == "size" || Kind == "record"; } }

        public string GetStr(short id)
        {
            QpdAttr a;
            return Attrs.TryGetValue(id, out a) && a.Rows.Count > 0 && a.Rows[0].Length > 0 ? a.Rows[0][0] : null;
        }

        /// <summary>First value of the attribute on this node or on the nearest ancestor that has it.</summary>
        public string GetInheritedStr(short id)
        {
            for (QpdNode n = this; n != null; n = n.Parent)
            {
                string s = n.GetStr(id);
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
            return null;
        }

        public IEnumerable<QpdNode> Descendants()
        {
            foreach (QpdNode c in Children)
            {
                yield return c;
                foreach (QpdNode d in c.Descendants())
                    yield return d;
            }
        }
    }

    internal sealed class QpdFile
    {
        public const short A_QMODEL_PARAMS = 1507;
        public const short A_QMODEL_NAME = 1549;
        public const short A_PRODUCT_KEY_TABLE = 1604;
        public static readonly uint T_QMODEL = RecType("QMD");

        private static readonly string[] TreeKinds = { "discipline", "group", "class", "family", "subfamily", "size" };

        public string Name = "";       // database key: file name without extension
        public string Desc = "";
        public string Pc = "";
        public List<QpdNode> Disciplines = new List<QpdNode>();
        public List<QpdNode> Records = new List<QpdNode>();    // records outside the tree

        /// <summary>Paths written by Windows code ("dir\file.qpd") point at the same file here.</summary>
        public static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' && path != null ? path.Replace('\\', '/') : path;
        }

        public static uint RecType(string text)
        {
            uint value;
            text = text.Trim();
            if (uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            if (text.Length != 3)
                throw new FormatException("Record type must be a number or three letters: " + text);
            return (uint)(text[0] | text[1] << 8 | text[2] << 16);
        }

        public static QpdFile Load(string path)
        {
            path = LocalPath(path);
            return Parse(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
        }

        public static QpdFile Parse(byte[] data, string name)
        {
            var file = new QpdFile { Name = name };
            string[] lines = Encoding.UTF8.GetString(data).Replace("\r\n", "\n").Split('\n');
            if (lines.Length == 0 || lines[0].Trim().TrimStart('\uFEFF') != "QPD 1")
                throw new FormatException("Not a product database file: " + name);
            var last = new Dictionary<string, QpdNode>();
            QpdNode cur = null;
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int sp = line.IndexOf(' ');
                string word = sp < 0 ? line : line.Substring(0, sp);
                string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                string[] f = rest.Split('|').Select(s => s.Trim()).ToArray();
                int level = Array.IndexOf(TreeKinds, word);
                if (word == "database")
                {
                    file.Desc = rest;
                    cur = null;
                }
                else if (level >= 0)
                {
                    cur = new QpdNode { Kind = word, Key = f[0] };
                    if (word == "class")
                    {
                        cur.RecType = RecType(Field(f, 1, line));
                        cur.Desc = f.Length > 2 ? f[2] : "";
                    }
                    else if (word == "family" || word == "subfamily" || word == "size")
                    {
                        cur.Code = f.Length > 1 ? f[1] : "";
                        cur.Desc = f.Length > 2 ? f[2] : "";
                    }
                    else
                        cur.Desc = f.Length > 1 ? f[1] : "";
                    if (level == 0)
                        file.Disciplines.Add(cur);
                    else
                    {
                        // A size hangs under the last subfamily of its family, or under the family.
                        string above = TreeKinds[level - 1];
                        if (word == "size" && !last.ContainsKey("subfamily"))
                            above = "family";
                        QpdNode parent;
                        if (!last.TryGetValue(above, out parent))
                            throw new FormatException("Line " + (i + 1) + ": " + word + " without a node above it");
                        cur.Parent = parent;
                        parent.Children.Add(cur);
                        if (cur.IsRecord)
                            cur.RecType = ClassOf(cur).RecType;
                    }
                    last[word] = cur;
                    for (int k = level + 1; k < TreeKinds.Length; k++)
                        last.Remove(TreeKinds[k]);
                }
                else if (word == "record")
                {
                    cur = new QpdNode { Kind = "record", RecType = RecType(f[0]), Key = Field(f, 1, line) };
                    cur.Code = f.Length > 2 ? f[2] : "";
                    cur.Desc = f.Length > 3 ? f[3] : "";
                    file.Records.Add(cur);
                }
                else if (word == "pc")
                {
                    if (cur == null)
                        file.Pc = rest;
                    else
                        cur.Pc = rest;
                }
                else
                {
                    if (cur == null)
                        throw new FormatException("Line " + (i + 1) + ": '" + word + "' needs a node or record above it");
                    if (word == "attachment")
                    {
                        if (rest.StartsWith("base64 "))
                            cur.Attachment = Convert.FromBase64String(rest.Substring(7).Trim());
                        else
                        {
                            var text = new StringBuilder();
                            while (++i < lines.Length && lines[i].Trim() != "end")
                                text.Append(lines[i]).Append('\n');
                            cur.Attachment = Encoding.UTF8.GetBytes(text.ToString());
                        }
                    }
                    else if (word == "prop")
                        cur.Props.Add(new KeyValuePair<string, string>(Before(rest, '='), After(rest, '=')));
                    else if (word == "qmodel")
                        SetAttr(cur, A_QMODEL_NAME, 's', new[] { rest });
                    else if (word == "params")
                        SetAttr(cur, A_QMODEL_PARAMS, 's', new[] { rest });
                    else if (word == "attr" || word == "struct")
                    {
                        string id = Before(rest, '=');
                        bool array = id.EndsWith("[]");
                        short attrId = short.Parse(array ? id.Substring(0, id.Length - 2) : id, CultureInfo.InvariantCulture);
                        string value = After(rest, '=');
                        string[] values = array || word == "struct" ? value.Split('|').Select(s => s.Trim()).ToArray() : new[] { value };
                        if (word == "struct" && array)
                        {
                            QpdAttr a;
                            if (!cur.Attrs.TryGetValue(attrId, out a) || a.Kind != 'T')
                                cur.Attrs[attrId] = a = new QpdAttr { Kind = 'T' };
                            a.Rows.Add(values);
                        }
                        else
                            SetAttr(cur, attrId, word == "struct" ? 't' : array ? 'a' : 's', values);
                    }
                    else
                        throw new FormatException("Line " + (i + 1) + ": unknown item '" + word + "'");
                }
            }
            foreach (QpdNode family in file.AllNodes().Where(n => n.Kind == "family" || n.Kind == "subfamily"))
                if (!family.Attrs.ContainsKey(A_PRODUCT_KEY_TABLE))
                    SetAttr(family, A_PRODUCT_KEY_TABLE, 'a', family.Descendants().Where(n => n.Kind == "size").Select(n => n.Key).ToArray());
            return file;
        }

        private static string Field(string[] f, int index, string line)
        {
            if (f.Length <= index || f[index].Length == 0)
                throw new FormatException("Missing field " + (index + 1) + " in: " + line);
            return f[index];
        }

        private static string Before(string s, char c)
        {
            int i = s.IndexOf(c);
            return (i < 0 ? s : s.Substring(0, i)).Trim();
        }

        private static string After(string s, char c)
        {
            int i = s.IndexOf(c);
            return i < 0 ? "" : s.Substring(i + 1).Trim();
        }

        public static void SetAttr(QpdNode node, short id, char kind, string[] values)
        {
            var a = new QpdAttr { Kind = kind };
            a.Rows.Add(values);
            node.Attrs[id] = a;
        }

        public static QpdNode ClassOf(QpdNode node)
        {
            while (node != null && node.Kind != "class")
                node = node.Parent;
            if (node == null)
                throw new FormatException("Product without a class above it");
            return node;
        }

        public IEnumerable<QpdNode> AllNodes()
        {
            foreach (QpdNode d in Disciplines)
            {
                yield return d;
                foreach (QpdNode n in d.Descendants())
                    yield return n;
            }
            foreach (QpdNode r in Records)
                yield return r;
        }

        /// <summary>The record (family, subfamily, size or plain record) with this type and key.</summary>
        public QpdNode FindRecord(uint recType, string key)
        {
            return AllNodes().FirstOrDefault(n => n.IsRecord && n.RecType == recType && n.Key == key);
        }

        /// <summary>The first record with this key, whatever its type.</summary>
        public QpdNode FindRecord(string key)
        {
            return AllNodes().FirstOrDefault(n => n.IsRecord && n.Key == key);
        }

        /// <summary>The Q-model bytes a product uses: the QMD record named by attr 1549 on it or above it.</summary>
        public byte[] QModelOf(QpdNode node)
        {
            string name = node.GetInheritedStr(A_QMODEL_NAME);
            QpdNode model = name == null ? null : FindRecord(T_QMODEL, name);
            return model == null ? null : model.Attachment;
        }

        public void Save(string path)
        {
            File.WriteAllBytes(LocalPath(path), Encoding.UTF8.GetBytes(ToText()));
        }

        public string ToText()
        {
            var sb = new StringBuilder("QPD 1\n");
            if (Desc.Length > 0)
                sb.Append("database ").Append(Desc).Append('\n');
            if (Pc.Length > 0)
                sb.Append("pc ").Append(Pc).Append('\n');
            foreach (QpdNode d in Disciplines)
                WriteTree(sb, d, 0);
            foreach (QpdNode r in Records)
            {
                sb.Append("record ").Append(r.RecType.ToString(CultureInfo.InvariantCulture)).Append(" | ").Append(r.Key);
                if (r.Code.Length > 0 || r.Desc.Length > 0)
                    sb.Append(" | ").Append(r.Code);
                if (r.Desc.Length > 0)
                    sb.Append(" | ").Append(r.Desc);
                sb.Append('\n');
                WriteItems(sb, r, "  ");
            }
            return sb.ToString();
        }

        private static void WriteTree(StringBuilder sb, QpdNode n, int depth)
        {
            string indent = new string(' ', depth * 2);
            sb.Append(indent).Append(n.Kind).Append(' ').Append(n.Key);
            if (n.Kind == "class")
                sb.Append(" | ").Append(n.RecType.ToString(CultureInfo.InvariantCulture));
            else if (n.IsRecord)
                sb.Append(" | ").Append(n.Code);
            sb.Append(" | ").Append(n.Desc).Append('\n');
            WriteItems(sb, n, indent + "  ");
            foreach (QpdNode c in n.Children)
                WriteTree(sb, c, depth + 1);
        }

        private static void WriteItems(StringBuilder sb, QpdNode n, string indent)
        {
            if (n.Pc.Length > 0)
                sb.Append(indent).Append("pc ").Append(n.Pc).Append('\n');
            foreach (var p in n.Props)
                sb.Append(indent).Append("prop ").Append(p.Key).Append(" = ").Append(p.Value).Append('\n');
            foreach (var a in n.Attrs)
            {
                string id = a.Key.ToString(CultureInfo.InvariantCulture);
                foreach (string[] row in a.Value.Rows)
                {
                    string word = a.Value.Kind == 't' || a.Value.Kind == 'T' ? "struct " : "attr ";
                    string suffix = a.Value.Kind == 'a' || a.Value.Kind == 'T' ? "[]" : "";
                    sb.Append(indent).Append(word).Append(id).Append(suffix).Append(" = ").Append(string.Join(" | ", row)).Append('\n');
                }
            }
            if (n.Attachment != null)
            {
                string text = Encoding.UTF8.GetString(n.Attachment);
                bool plain = Encoding.UTF8.GetBytes(text).SequenceEqual(n.Attachment) && text.IndexOf('\0') < 0 && text.IndexOf('\r') < 0
                    && (text.Length == 0 || text.EndsWith("\n")) && !text.Split('\n').Any(l => l.Trim() == "end");
                if (plain)
                    sb.Append(indent).Append("attachment\n").Append(text).Append(indent).Append("end\n");
                else
                    sb.Append(indent).Append("attachment base64 ").Append(Convert.ToBase64String(n.Attachment)).Append('\n');
            }
        }
    }
}
