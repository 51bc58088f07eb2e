/*
 * Reads and writes part attributes through the object returned by MagiCom.GetInstance(),
 * addressing them by part handle and slash-separated attribute path. Attribute values arrive as
 * strings and are turned into T with the TypeDescriptor converter for T. Points and vectors are
 * written as three components, and other values as their ToString text. Binary variables are sized
 * first and then filled in hex-encoded chunks. Package part lists are stored as one
 * space-separated string of handles and are read back into a sorted set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.IO;
using System.Text;
using System.ComponentModel;

namespace Welvidor.PluginService
{
    public static class MagiComAttributeUtils
    {
        /// <summary>
        /// Test if the Part is part of the given family type
        /// </summary>
        /// <param name="PartHandle">Part handle</param>
        /// <param name="PartTypeID">Part type id</param>
        public static bool IsPartOfType(string PartHandle, int PartTypeID)
        {
            // Compares the converted "/Part/Type/ID" value; a value that cannot be converted to
            // int throws instead of returning false.
            return GetPartAttribute<int>(PartHandle, "/Part/Type/ID") == PartTypeID;
        }

        /// <param name="PartHandle">Part handle</param>
        /// <param name="PartTypeDefine">Part type define</param>
        public static bool IsPartOfType(string PartHandle, string PartTypeDefine)
        {
            return GetPartAttribute<string>(PartHandle, "/Part/Type/Define") == PartTypeDefine;
        }

        /// <summary>
        /// Get part's attribute
        /// </summary>
        /// <param name="_handle">Part handle</param>
        /// <param name="_name">Attribute name</param>
        /// <returns>Attribute value</returns>
        public static T GetPartAttribute<T>(string _handle, string _name)
        {
            // Passes default(T), so for value types the fallback is never null.
            return GetPartAttribute<T>(_handle, _name, default(T));
        }

        /// <summary>
        /// Get part's attribute
        /// </summary>
        /// <param name="_handle">Part handle</param>
        /// <param name="_name">Attribute name</param>
        /// <param name="_default_value">Attribute value if the attribute does not exist.</param>
        /// <returns>Attribute value</returns>
        public static T GetPartAttribute<T>(string _handle, string _name, T _default_value)
        {
            string strAttr = MagiCom.GetInstance().GetPartAtt(_handle, _name);

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));

            // The default value is used only when no converter is found; errors thrown by
            // ConvertFromString propagate to the caller.
            if (converter != null)
            {
                return (T)converter.ConvertFromString(strAttr);
            }
            else if (_default_value != null)
            {
                return _default_value;
            }
            else
            {
                throw new System.ArgumentException("Can not convert attribute from string. Generic paramter of type " + typeof(T).ToString() + " do not have a converter.");
            }
        }

        /// <summary>
        /// Set part's attribute value
        /// </summary>
        /// <param name="_handle">Part handle</param>
        /// <param name="_name">Attribute name</param>
        /// <param name="_value">Attribute value</param>
        public static void SetPartAtt<T>(string _handle, string _name, T _value)
        {
            // Point3D and Vector3D go through the point setter as X, Y, Z; every other value is
            // sent as its ToString text.
            if (_value is Point3D)
            {
                Point3D pt = (Point3D)(Object)_value;
                MagiCom.GetInstance().SetPartAttPoint(_handle, _name, pt.X, pt.Y, pt.Z);
            }
            else if (_value is Vector3D)
            {
                Vector3D pt = (Vector3D)(Object)_value;
                MagiCom.GetInstance().SetPartAttPoint(_handle, _name, pt.X, pt.Y, pt.Z);
            }
            else
            {
                MagiCom.GetInstance().SetPartAtt(_handle, _name, _value.ToString() );
            }
        }

        /// <summary>
        /// Sets the variable's total size first, then reads the stream in 8192-byte chunks. Each
        /// byte is sent as two uppercase hex digits at its byte offset. Example: a 10000-byte
        /// stream is sent at offset 0 (16384 characters) and offset 8192 (1808 bytes, 3616
        /// characters). The loop stops early if Read returns 0.
        /// </summary>
        public static void BinVariableSetData(int ivar, Stream data_stream)
        {
            MagiCom.GetInstance().SetBinVariableSize(ivar, (int)data_stream.Length);

            StringBuilder hexOutput = new StringBuilder();
            byte[] buffer = new byte[8192];
            int total_size = (int)data_stream.Length;
            int pos = 0;
            while (0 < total_size)
            {
                int read_size = data_stream.Read(buffer, 0, 8192);

                if (0 < read_size)
                {
                    hexOutput.Clear();
                    for (int i = 0; i < read_size; i++)
                        hexOutput.Append(string.Format("{0:X2}", buffer[i]));
                    MagiCom.GetInstance().SetBinVariableData(ivar, pos, hexOutput.ToString());
                }
                else
                {
                    break;
                }

                pos += read_size;
                total_size -= read_size;
            }
        }

        public static void BinVariableSetData(int ivar, string filename)
        {
            // The whole file is sent from its current start; the stream is closed after the upload
            // returns.
            FileStream data_stream = System.IO.File.OpenRead(filename);
            BinVariableSetData(ivar, data_stream);
            data_stream.Close();
        }

        public static void BinVariableFree(int ivar)
        {
            MagiCom.GetInstance().FreeBinVariable(ivar);
        }

        public static string GetMainPartAtt(string PartHandle)
        {
            // Returns an empty string when the attribute is absent and no value is converted.
            return GetPartAttribute<string>(PartHandle, "/part/package/mainpart", "");
        }

        public static SortedSet<string> GetPackageList(string mainPartHandle)
        {
            List<string> package_list = new List<string>();
            // Splits on single spaces, so an empty attribute gives one empty entry and repeated
            // handles collapse into one set element.
            package_list.AddRange(MagiComAttributeUtils.GetPartAttribute<string>(mainPartHandle, "/Part/Package/PartList", "").Split(' ').ToList());

            //rebuild package handle list
            SortedSet<string> packageHandleSet = new SortedSet<string>();
            package_list.ForEach(i => packageHandleSet.Add(i));

            return packageHandleSet;
        }

        public static void SetPackageList(string mainPartHandle, SortedSet<string> packageHandleSet)
        {
            SetPartAtt<string>(mainPartHandle, "/Part/Package/PartList", GetPartListString(packageHandleSet));
        }

        /// <summary>
        /// Joins with single spaces and skips empty entries. Example: the set {"", "1A", "2B"}
        /// gives "1A 2B", because the empty string sorts first and adds nothing.
        /// </summary>
        public static string GetPartListString(SortedSet<string> partListSet)
        {
            string ownedSecondary = "";
            if (partListSet.Count > 0)
            {
                foreach (string s in partListSet)
                {
                    if (ownedSecondary != string.Empty)
                        ownedSecondary += " ";
                    if (s.Length > 0)
                        ownedSecondary += s;
                }
            }
            return ownedSecondary;
        }

        public static T GetFloorPosition<T>()
        {
            // Read with an empty handle, which addresses a drawing-level attribute rather than a
            // part.
            return MagiComAttributeUtils.GetPartAttribute<T>("", "/dwg/floor/position/wcs");
        }
    }

}
