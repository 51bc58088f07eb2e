// Stand-in for the MEP CAD application's product database record library (namespaces Qbase and
// Magiqpd): records of a product database file (format in QpdFile.cs) read and written by type and key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Magiqpd;

namespace Qbase
{
    /// <summary>A copy of one record's code, description, attributes and attachment.</summary>
    public class CQbRecord
    {
        internal string Code = "";
        internal string Desc = "";
        internal SortedDictionary<short, QpdAttr> Attrs = new SortedDictionary<short, QpdAttr>();
        internal byte[] Attachment;
    }

    /// <summary>
    /// One open product database file. A record is made current by fetchEqualRec, fetchFirstRec/
    /// fetchNextRec or createRec; the get/set calls work on the current record, and saveRec writes
    /// the file.
    /// </summary>
    public class CQbaseFile
    {
        private QpdFile file;
        private string filePath;
        private QpdNode current;
        private List<QpdNode> scan;
        private int scanPos;

        /// <summary>
        /// Opens (or with create, makes a new empty) database file. The data dictionary file must
        /// exist; its content is not read by this stand-in.
        /// </summary>
        public bool openDatabase(string ddqFile, string databaseFile, bool create)
        {
            current = null;
            file = null;
            if (string.IsNullOrEmpty(ddqFile) || !File.Exists(QpdFile.LocalPath(ddqFile)) || string.IsNullOrEmpty(databaseFile))
                return false;
            filePath = databaseFile;
            if (create)
            {
                file = new QpdFile { Name = Path.GetFileNameWithoutExtension(QpdFile.LocalPath(databaseFile)) };
                file.Save(filePath);
                return true;
            }
            if (!File.Exists(QpdFile.LocalPath(databaseFile)))
                return false;
            file = QpdFile.Load(databaseFile);
            return true;
        }

        public bool closeDatabase()
        {
            bool open = file != null;
            file = null;
            current = null;
            return open;
        }

        public bool fetchEqualRec(uint recType, string key)
        {
            current = file == null ? null : file.FindRecord(recType, key);
            return current != null;
        }

        /// <summary>Makes the first record of the type (0: of any type) current, in file order; fetchNextRec goes on from it.</summary>
        public bool fetchFirstRec(uint recType)
        {
            scan = file == null ? new List<QpdNode>() : file.AllNodes().Where(n => n.IsRecord && (recType == 0 || n.RecType == recType)).ToList();
            scanPos = 0;
            current = scan.FirstOrDefault();
            return current != null;
        }

        public bool fetchNextRec()
        {
            scanPos++;
            current = scan != null && scanPos < scan.Count ? scan[scanPos] : null;
            return current != null;
        }

        /// <summary>Type, key and product code of the current record.</summary>
        public bool getRecInfo(ref uint recType, ref string key, ref string code)
        {
            if (current == null)
                return false;
            recType = current.RecType;
            key = current.Key;
            code = current.Code;
            return true;
        }

        public bool setRecCode(string code, string description)
        {
            if (current == null)
                return false;
            current.Code = code ?? "";
            current.Desc = description ?? "";
            return true;
        }

        public bool createRec(uint recType, string key)
        {
            if (file == null || file.FindRecord(recType, key) != null)
                return false;
            current = new QpdNode { Kind = "record", RecType = recType, Key = key };
            file.Records.Add(current);
            return true;
        }

        public bool saveRec()
        {
            if (current == null)
                return false;
            file.Save(filePath);
            return true;
        }

        public object getStructArray(short attrId, Type type)
        {
            QpdAttr a = Attr(attrId);
            if (a == null || a.Kind != 'T')
                return null;
            return a.Rows.Select(r => ToStruct(r, type)).ToArray();
        }

        public object getStruct(short attrId, Type type)
        {
            QpdAttr a = Attr(attrId);
            return a == null || a.Kind != 't' ? null : ToStruct(a.Rows[0], type);
        }

        /// <summary>Null removes the attribute.</summary>
        public bool setStructArray(short attrId, object[] values)
        {
            if (current == null)
                return false;
            if (values == null)
                current.Attrs.Remove(attrId);
            else
                current.Attrs[attrId] = new QpdAttr { Kind = 'T', Rows = values.Select(FromStruct).ToList() };
            return true;
        }

        /// <summary>Null removes the attribute.</summary>
        public bool setStruct(short attrId, object value)
        {
            if (current == null)
                return false;
            if (value == null)
                current.Attrs.Remove(attrId);
            else
                QpdFile.SetAttr(current, attrId, 't', FromStruct(value));
            return true;
        }

        public bool getStrArray(short attrId, ref string[] values)
        {
            QpdAttr a = Attr(attrId);
            if (a == null || a.Kind != 'a')
                return false;
            values = (string[])a.Rows[0].Clone();
            return true;
        }

        public bool setStrArray(short attrId, string[] values)
        {
            if (current == null || values == null)
                return false;
            QpdFile.SetAttr(current, attrId, 'a', (string[])values.Clone());
            return true;
        }

        public bool getStr(short attrId, ref string value)
        {
            QpdAttr a = Attr(attrId);
            if (a == null || a.Kind != 's')
                return false;
            value = a.Rows[0][0];
            return true;
        }

        public bool setStr(short attrId, string value)
        {
            if (current == null || value == null)
                return false;
            QpdFile.SetAttr(current, attrId, 's', new[] { value });
            return true;
        }

        public bool copyRecTo(ref CQbRecord record)
        {
            if (current == null)
                return false;
            record = new CQbRecord
            {
                Code = current.Code,
                Desc = current.Desc,
                Attrs = new SortedDictionary<short, QpdAttr>(current.Attrs.ToDictionary(a => a.Key, a => a.Value.Clone())),
                Attachment = current.Attachment == null ? null : (byte[])current.Attachment.Clone()
            };
            return true;
        }

        public bool copyRecFrom(CQbRecord record)
        {
            if (current == null || record == null)
                return false;
            current.Code = record.Code;
            current.Desc = record.Desc;
            current.Attrs = new SortedDictionary<short, QpdAttr>(record.Attrs.ToDictionary(a => a.Key, a => a.Value.Clone()));
            current.Attachment = record.Attachment == null ? null : (byte[])record.Attachment.Clone();
            return true;
        }

        public bool getAttachment(ref MemoryStream data)
        {
            if (current == null || current.Attachment == null)
                return false;
            if (data == null)
                data = new MemoryStream();
            data.SetLength(0);
            data.Write(current.Attachment, 0, current.Attachment.Length);
            data.Position = 0;
            return true;
        }

        public bool setAttachment(MemoryStream data)
        {
            if (current == null)
                return false;
            current.Attachment = data == null ? null : data.ToArray();
            return true;
        }

        private QpdAttr Attr(short attrId)
        {
            QpdAttr a;
            return current != null && current.Attrs.TryGetValue(attrId, out a) ? a : null;
        }

        private static FieldInfo[] Fields(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        private static object ToStruct(string[] values, Type type)
        {
            object o = Activator.CreateInstance(type);
            FieldInfo[] fields = Fields(type);
            for (int i = 0; i < fields.Length && i < values.Length; i++)
                fields[i].SetValue(o, Convert.ChangeType(values[i], fields[i].FieldType, CultureInfo.InvariantCulture));
            return o;
        }

        private static string[] FromStruct(object value)
        {
            return Fields(value.GetType()).Select(f => Convert.ToString(f.GetValue(value), CultureInfo.InvariantCulture)).ToArray();
        }
    }
}

namespace Magiqpd
{
    /// <summary>Pressure drop curve of an air device: a reference flow (l/s) and its pressure drop (Pa).</summary>
    public class CaDpCurves
    {
        public float flowRef;
        public float dpRef;
    }

    /// <summary>Sound point of an air device: flow (l/s), pressure drop (Pa) and sound power per octave band (dB).</summary>
    public class CQvDpLwPoints
    {
        public float flow;
        public float dp;
        public float lw63, lw125, lw250, lw500, lw1k, lw2k, lw4k, lw8k;
    }

    /// <summary>Dimensioning data of an air device: connection shape and sizes (mm), flow (l/s) and pressure drop (Pa) ranges.</summary>
    public class CAirDeviceDimData
    {
        public short function;
        public short d1;
        public short d2;
        public float flowMin;
        public float flowMax;
        public float dpMin;
        public float dpMax;
    }
}
