/*
 * Extension helpers for DBCommon records: they load a geometry model as a memory stream, test the
 * record's class or device-type string, pick the "ALL" entries from its descriptions and web
 * links, track whether its database exists, and turn raw model bytes into CGmModel frames.
 * GetModelStream takes the first available source: in-memory bytes, then a Base64 string, then a
 * .qmd file on disk. ToGmModel and its two private converters share a fixed 28-byte frame layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Devices.Models;

namespace BelviLix.Plugins.Models.Extensions
{
    public static class DbCommonExtensions
    {
        /// <summary>
        /// Throws when no stored bytes, Base64 string or matching file is found, or when the temp
        /// folder holds more than one file whose name starts with the model ID.
        /// </summary>
        public static MemoryStream GetModelStream(this DBCommon dbCommon)
        {
            if (dbCommon.QModel != null)
                return new MemoryStream(dbCommon.QModel);

            if (!string.IsNullOrEmpty(dbCommon.GeometryModelBase64Encoded))
            {
                return new MemoryStream(Convert.FromBase64String(dbCommon.GeometryModelBase64Encoded));
            }

            bool fileOnly = true;
            string qmdFilePath = string.Empty;
            var qmdDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // Searches every folder below the assembly folder; the temp folder is used only when
            // no .qmd file for the model ID exists there.
            FileInfo[] qmdQueue = qmdDir.GetFiles("*.qmd", SearchOption.AllDirectories);
            // The temp-folder search accepts any file whose name starts with the model ID,
            // whatever its extension. It therefore clears fileOnly, which skips the name checks in
            // the loop below.
            if (!qmdQueue.Any(f => f.Name.Equals(dbCommon.GeometryModelID + ".qmd", StringComparison.CurrentCultureIgnoreCase))
                && !string.IsNullOrEmpty(CustomerData.CustomerSpecificData.AppTempPath))
            {
                fileOnly = false;
                qmdDir = new DirectoryInfo(CustomerData.CustomerSpecificData.AppTempPath);
                qmdQueue = qmdDir.GetFiles(dbCommon.GeometryModelID + "*");
                if (qmdQueue.Length > 1)
                    throw new Exception("Ambiguous geometry model information");
            }

            foreach (FileInfo q in qmdQueue)
            {
                // Below the assembly folder, only a file named exactly ID.qmd, compared
                // case-insensitively, is accepted, and the first such file found wins.
                if (fileOnly)
                {
                    if (!q.Name.Equals(dbCommon.GeometryModelID + ".qmd",
                        StringComparison.CurrentCultureIgnoreCase)) continue;

                    if (!q.Name.ToUpper().Contains(dbCommon.GeometryModelID.ToUpper()))
                        continue;
                }

                qmdFilePath = q.FullName;
                break;
            }

            if (string.IsNullOrEmpty(qmdFilePath))
                throw new Exception("No geometry model data.");

            byte[] model;

            // The whole file is read into a byte array, so the returned stream does not keep the
            // file open.
            using (var fileStream = new FileStream(qmdFilePath, FileMode.Open, FileAccess.Read))
            {
                model = new byte[fileStream.Length];
                fileStream.Read(model, 0, (int)fileStream.Length);
            }

            return new MemoryStream(model);
        }

        /// <summary>
        /// Each of these type tests compares Class or DeviceType with a fixed string by ordinal
        /// equality. A null record yields false through the null-conditional operator.
        /// </summary>
        public static bool IsFanType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dFanType";
        }

        public static bool IsCoolingBeamType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "CoolingBeamType";
        }

        public static bool IsSilencerType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dSilencerType";
        }

        public static bool IsFireDamperType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dFireDamperType";
        }

        public static bool IsFlowDamperType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dFlowDamperType";
        }

        public static bool IsOtherComponentType(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dOtherComponentType";
        }

        public static bool IsFanForOneSystem(this DBCommon dbCommon)
        {
            return dbCommon?.DeviceType == "FAN_ONE_SYSTEM";
        }

        public static bool IsAirTerminalDevice(this DBCommon dbCommon)
        {
            return dbCommon?.Class == "dOutdoorType" || dbCommon?.Class == "dExhaustType" ||
                   dbCommon?.Class == "dSupplyType" || dbCommon?.Class == "dExtractType";
        }

        /// <summary>
        /// Single throws when no entry, or more than one entry, has Language "ALL", and the catch
        /// turns that into an empty string. A null list also gives an empty string.
        /// </summary>
        public static string GetDescriptionAll(this DBCommon dbCommon)
        {
            string descriptionAll;
            try
            {
                descriptionAll = dbCommon.Descriptions == null ? string.Empty : dbCommon.Descriptions.Single(dc => dc.Language == "ALL").Description;
            }
            catch
            {
                descriptionAll = string.Empty;
            }

            return descriptionAll;
        }

        /// <summary>
        /// Follows the same pattern as GetDescriptionAll, keyed on MarketArea "ALL". An entry with
        /// a null MarketArea throws inside the lambda and also yields an empty string.
        /// </summary>
        public static string GetWebLinkAll(this DBCommon dbCommon)
        {
            string linkAll;
            try
            {
                linkAll = dbCommon.WebLinks == null ? string.Empty : dbCommon.WebLinks.Single(link => link.MarketArea.Equals("ALL")).WebLink;
            }
            catch
            {
                linkAll = string.Empty;
            }

            return linkAll;
        }

        /// <summary>
        /// DatabaseExistent is a nullable flag, and both null and false mean the database still has
        /// to be created.
        /// </summary>
        public static bool ShouldCreateDatabase(this DBCommon dbCommon)
        {
            return dbCommon.DatabaseExistent == null || dbCommon.DatabaseExistent == false;
        }

        public static void SetDatabaseExistence(this DBCommon dbCommon, bool value = true)
        {
            dbCommon.DatabaseExistent = value;
        }
        
        public static void SetBehavior(this DBCommon dbCommon, System.Collections.Generic.List<Common.Behavior> flags)
        {
            // Stores each Behavior flag as its integer value, keeping the list order and any
            // duplicates.
            dbCommon.Behavior = flags.Select(flag => (int) flag).ToList();
        }

        /// <summary>
        /// Each 28-byte frame holds two 16-bit values followed by six 32-bit coordinates (2×2 + 6×4
        /// = 28), so 56 bytes give two models and an empty array gives none. Any exception, for
        /// example from null data or a length that is not a multiple of 28, returns a one-element
        /// array holding the default CGmModel value instead.
        /// </summary>
        public static CGmModel[] ToGmModel(this byte[] data)
        {
            try
            {
                int bytesPerFrame = 28;

                CGmModel[] gmModel = new CGmModel[data.Length / bytesPerFrame];
                int frame = 0;
                for (int i = 0; i < data.Length; i += bytesPerFrame)
                {
                    gmModel[frame++] = new CGmModel
                    {
                        nodetype = BytesToShort(data[i], data[i + 1]),
                        linetype = BytesToShort(data[i + 2], data[i + 3]),
                        px1 = BytesToInt(data[i + 4], data[i + 5], data[i + 6], data[i + 7]),
                        px2 = BytesToInt(data[i + 8], data[i + 9], data[i + 10], data[i + 11]),
                        py1 = BytesToInt(data[i + 12], data[i + 13], data[i + 14], data[i + 15]),
                        py2 = BytesToInt(data[i + 16], data[i + 17], data[i + 18], data[i + 19]),
                        pz1 = BytesToInt(data[i + 20], data[i + 21], data[i + 22], data[i + 23]),
                        pz2 = BytesToInt(data[i + 24], data[i + 25], data[i + 26], data[i + 27]),
                    };
                }

                return gmModel;
            }
            catch
            {
                return new CGmModel[1];
            }
        }

        /// <summary>
        /// Byte order follows BitConverter, which uses the machine's endianness, with b1 at the
        /// lowest address. The same holds for BytesToInt.
        /// </summary>
        private static short BytesToShort(byte b1, byte b2)
        {
            byte[] bytes = { b1, b2 };
            return BitConverter.ToInt16(bytes, 0);
        }

        private static int BytesToInt(byte b1, byte b2, byte b3, byte b4)
        {
            byte[] bytes = { b1, b2, b3, b4 };
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
