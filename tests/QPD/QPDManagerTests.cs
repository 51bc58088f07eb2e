/*
 * Drives QPDManager against a small database written to a unique temporary file for each test
 * instance and deleted in Dispose. One test finds a family, its Q-model and a size by product
 * code, copies those three records into a stream and opens the stream as a database. That shows
 * the copied records and the model bytes survive, while uncopied ones are absent. The other test
 * shows the lookups that return empty: a family excluded by its application tag, a size code
 * searched among families, and calls on a database that failed to open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelviLix.Plugins.QPD;
using Xunit;

namespace Plugins.Tests.QPD
{
    public class QPDManagerTests : IDisposable
    {
        /// <summary>
        /// Comma-separated application codes; a family whose attr 1518 names one of them is
        /// skipped.
        /// </summary>
        private const string Exclude = "MC,MRV,CLOUD,CRV";

        // A roof cowl family twice under one product code (the first one only for the MC
        // application), a size of the other, a family only for MC, and the cowl's Q-model.
        private static readonly string Database = string.Join("\n",
            "QPD 1",
            "database Test cowls",
            "discipline Ventilation | Ventilation",
            "  group Cowls | Roof cowls",
            "    class Exhaust | AEX | Exhaust cowls",
            "      family CK-MC | DELTA-CK | Cowl",
            "        attr 1518 = MC",
            "        qmodel CK-MC",
            "      family CK | DELTA-CK | Cowl",
            "        qmodel CK-Q",
            "        size CK-315 | DELTA-CK-315 | Cowl 315",
            "          params D=315",
            "      family CU-MC | DELTA-CU | Cowl",
            "        attr 1518 = CRV, MC",
            "record QMD | CK-Q",
            "  attachment",
            "QMODEL 1",
            "PARAM D 250",
            "CYL 0 0 0 0 0 500 D",
            "end",
            "");

        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes and deletes its own
        /// file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qpd");

        public QPDManagerTests()
        {
            File.WriteAllText(path, Database);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ProductRecordsAreFoundAndCopiedToAStream()
        {
            uint exhaust = QPDManager.MagiQpdClassId("dExhaustType");
            var qpd = new QPDManager();
            Assert.True(qpd.OpenDb(path));

            // DELTA-CK first matches CK-MC, which is tagged MC and excluded, so the family CK is
            // found.
            string family = qpd.FindRecordIDWithProductCode("DELTA-CK", "dExhaustType", false, Exclude);
            // The find leaves CK as the current record, and attribute 1549 returns its qmodel name
            // CK-Q.
            string modelName = qpd.GetStringAttribute(1549);
            byte[] model = qpd.GetQmodelStream(modelName).ToArray();
            // With true the search covers sizes and finds CK-315; attribute 1507 then returns that
            // size's params line.
            string size = qpd.FindRecordIDWithProductCode("DELTA-CK-315", "dExhaustType", true, "");
            Assert.Equal("D=315", qpd.GetStringAttribute(1507));
            // Keys are record IDs and values the class number each record is copied under; the
            // Q-model record gets its own number.
            var copy = qpd.CopyRecordsToStream(new Dictionary<string, uint> { { family, exhaust }, { modelName, 4476241u }, { size, exhaust } });
            Assert.True(qpd.CloseDatabase());

            Assert.Equal(5784897u, exhaust);
            Assert.Equal(new[] { "CK", "CK-Q", "CK-315" }, new[] { family, modelName, size });
            Assert.StartsWith("QMODEL 1\n", System.Text.Encoding.UTF8.GetString(model));

            var copied = new QPDManager();
            Assert.True(copied.OpenDb(copy));
            // The model fetched for family CK from the copy equals the original bytes.
            Assert.Equal(model, copied.GetQmodelStreamForRecord(exhaust, "CK").ToArray());
            Assert.True(copied.FetchEqualRec(exhaust, "CK-315"));
            Assert.Equal("D=315", copied.GetStringAttribute(1507));
            // CK-MC was not among the copied records.
            Assert.False(copied.FetchEqualRec(exhaust, "CK-MC"));
            Assert.True(copied.CloseDatabase());
        }

        [Fact]
        public void ExcludedOrMissingProductsAndDatabasesAreNotFound()
        {
            var qpd = new QPDManager();
            qpd.OpenDb(path);
            // DELTA-CU has only the MC-tagged family, so with the exclusion list it is not found.
            Assert.Equal(string.Empty, qpd.FindRecordIDWithProductCode("DELTA-CU", "dExhaustType", false, Exclude));
            // Called without the size flag and the exclusion list, the same search returns CU-MC.
            Assert.Equal("CU-MC", qpd.FindRecordIDWithProductCode("DELTA-CU", "dExhaustType"));
            // A size's product code is not found by a family search.
            Assert.Equal(string.Empty, qpd.FindRecordIDWithProductCode("DELTA-CK-315", "dExhaustType"));
            qpd.CloseDatabase();

            var missing = new QPDManager();
            // On a file that does not exist, opening, fetching and closing all return false.
            Assert.False(missing.OpenDb(path + ".missing"));
            Assert.False(missing.FetchEqualRec(QPDManager.MagiQpdClassId("dExhaustType"), "CK"));
            Assert.False(missing.CloseDatabase());
        }
    }
}
