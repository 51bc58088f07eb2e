using System;
using System.Collections;
using System.Linq;
using System.Text;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace BelviLix.Plugins.CAD.Utils
{
    /// <summary>
    /// Plug-in data kept in the drawing: text Xrecords in an object's extension dictionary (under
    /// a dictionary named after the application, one Xrecord per variable), and custom document
    /// properties.
    /// </summary>
    public static class XDataUtils
    {
        /// <summary>
        /// Text values longer than this are kept in several pieces.
        /// </summary>
        private const int TextChunkLength = 255;

        /// <summary>
        /// The text of the Xrecord, or an empty string when the object or the Xrecord is missing.
        /// </summary>
        public static string GetXrecord(string handle, string applicationName, string variableName)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    DBObject obj = tr.GetObject(ACADUtils.GetObjectId(handle), OpenMode.ForRead);
                    if (obj.ExtensionDictionary.IsNull)
                        return string.Empty;
                    DBDictionary extensionDictionary = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForRead);
                    if (!extensionDictionary.Contains(applicationName))
                        return string.Empty;
                    DBDictionary applicationDictionary = (DBDictionary)tr.GetObject(extensionDictionary.GetAt(applicationName), OpenMode.ForRead);
                    if (!applicationDictionary.Contains(variableName))
                        return string.Empty;
                    Xrecord xrecord = (Xrecord)tr.GetObject(applicationDictionary.GetAt(variableName), OpenMode.ForRead);
                    StringBuilder text = new StringBuilder();
                    foreach (TypedValue value in xrecord.Data.AsArray().Where(v => v.TypeCode == (short)DxfCode.Text))
                        text.Append((string)value.Value);
                    return text.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the text as the Xrecord, replacing an earlier one. Nothing is written when the
        /// handle names no object.
        /// </summary>
        public static void SetXrecord(string handle, string applicationName, string variableName, string value)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    DBObject obj = tr.GetObject(ACADUtils.GetObjectId(handle), OpenMode.ForWrite);
                    if (obj.ExtensionDictionary.IsNull)
                        obj.CreateExtensionDictionary();
                    DBDictionary extensionDictionary = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
                    DBDictionary applicationDictionary;
                    if (extensionDictionary.Contains(applicationName))
                    {
                        applicationDictionary = (DBDictionary)tr.GetObject(extensionDictionary.GetAt(applicationName), OpenMode.ForWrite);
                    }
                    else
                    {
                        applicationDictionary = new DBDictionary();
                        extensionDictionary.SetAt(applicationName, applicationDictionary);
                        tr.AddNewlyCreatedDBObject(applicationDictionary, true);
                    }

                    ResultBuffer data = new ResultBuffer();
                    string text = value ?? string.Empty;
                    for (int i = 0; i == 0 || i < text.Length; i += TextChunkLength)
                        data.Add(new TypedValue((int)DxfCode.Text, text.Substring(i, Math.Min(TextChunkLength, text.Length - i))));
                    Xrecord xrecord = new Xrecord { Data = data };
                    applicationDictionary.SetAt(variableName, xrecord);
                    tr.AddNewlyCreatedDBObject(xrecord, true);
                    tr.Commit();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The custom document property of that name, or null when the drawing has none.
        /// </summary>
        public static string GetDataFromCustomDocProperties(string propertyName)
        {
            IDictionaryEnumerator properties = Application.DocumentManager.MdiActiveDocument.Database.SummaryInfo.CustomProperties;
            while (properties.MoveNext())
            {
                if (properties.Key.ToString() == propertyName)
                    return properties.Value?.ToString();
            }
            return null;
        }

        /// <summary>
        /// Sets the custom document property, adding it when missing.
        /// </summary>
        public static void SaveDataToCustomDocProperties(string propertyName, string value)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                DatabaseSummaryInfoBuilder builder = new DatabaseSummaryInfoBuilder(doc.Database.SummaryInfo);
                builder.CustomPropertyTable[propertyName] = value;
                doc.Database.SummaryInfo = builder.ToDatabaseSummaryInfo();
            }
        }
    }
}
