/*
 * Exercises the shunt model and the shunt service's update logic on shunts built by NewShunt.
 * Those shunts have a primary circuit at 70/40, a secondary circuit at 40/30, a 34000 Pa driving
 * pressure and 9 kPa across the control valve. The tests cover the temperature difference, the
 * balancing valve's KV, product data comparison and XML round-tripping. They also cover how
 * UpdateSingleShunt and UpdateMultipleShunts turn the overridable update and replace calls into
 * statuses. RecordingShuntService records which of those calls ran and lets a test choose what
 * they return.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Services;
using Xunit;

namespace Plugins.Tests.Core
{
    public class ShuntTests
    {
        /// <summary>
        /// Tests pass another Q-model parameter string to make the geometry differ, or a
        /// calculation status to mark the shunt as the calculation left it.
        /// </summary>
        private static Shunt NewShunt(string qmodelParams = "W=300; H=200", short calcStatus = 0) => new Shunt
        {
            UserCode = "SH1",
            ProductCode = "PRU-2-40",
            GeometryModelID = "shu40",
            QModelParams = qmodelParams,
            CalcStatus = calcStatus,
            PrimCircuit = new PrimaryCircuit { TempSupply = "70", TempReturn = "40", Flow_ls = 0.5, DrivingPressure_Pa = 34000 },
            SecCircuit = new SecondaryCircuit { TempSupply = "40", TempReturn = "30", Flow_ls = 1.2, PressureDrop_pa = 8000 },
            CValve = new ControlValve { Type = 0, Position = 0, PressureDropKpa = 9, KV = 2.5 },
            BValve = new BalancingValve { Type = 1 },
            ProductInfo = new List<ProductInfoItem> { new ProductInfoItem { Count = "1", Item = "Pump", Value = "P40" } }
        };

        [Fact]
        public void DeltaTIsPrimarySupplyAgainstSecondaryReturn()
        {
            // 40 is the primary supply of 70 minus the secondary return of 30.
            Assert.Equal(40, NewShunt().DeltaT());
            var shunt = NewShunt();
            shunt.PrimCircuit.TempSupply = "n/a";
            // With a primary supply that is not a number, the result is 30 instead of 40.
            Assert.Equal(30, shunt.DeltaT());
        }

        [Fact]
        public void BalancingValveKvFollowsThePressureLeftAfterTheControlValve()
        {
            var shunt = NewShunt();
            shunt.CalculateBValveKV(shunt);
            // Worked through: primary flow 0.5 l/s is 1.8 m³/h and 34 − 9 = 25 kPa is 0.25 bar, so
            // KV = 1.8 / √0.25 = 3.6.
            Assert.Equal(3.6, shunt.BValve.KV, 10);

            var moved = NewShunt();
            moved.CValve.Position = 1;
            moved.CalculateBValveKV(moved);
            // With the control valve at position 1, the balancing valve's KV stays 0.
            Assert.Equal(0, moved.BValve.KV);
        }

        [Fact]
        public void ProductDataComparesModelAndParametersInAnyOrder()
        {
            // Order and the space after a semicolon do not matter: "W=300; H=200" equals
            // "H=200;W=300".
            Assert.True(NewShunt().ProductDataComparison(NewShunt("H=200;W=300")));
            Assert.False(NewShunt().ProductDataComparison(NewShunt("W=300;H=250")));
            // A trailing semicolon leaves an empty entry, and building the parameter dictionary
            // throws FormatException on it.
            Assert.Throws<FormatException>(() => NewShunt("W=300;").CreateQModelParamsDictionary());
        }

        [Fact]
        public void ShuntRoundTripsThroughXml()
        {
            string xml = XmlSerializeUtils.SerializeObject(new Shunts { NewShunt() });
            Shunt read = XmlSerializeUtils.DeserializeObject<Shunts>(xml)[0];

            // The geometry model ID shu40 is written in capitals under qmodel_id.
            Assert.Contains("<qmodel_id>SHU40</qmodel_id>", xml);
            Assert.Equal("SH1", read.UserCode);
            // The 34000 Pa set as DrivingPressure_Pa reads back as 34 through the kPa property.
            Assert.Equal(34, read.PrimCircuit.DrivingPressure_kPa);
            Assert.Equal("30", read.SecCircuit.TempReturn);
            Assert.Equal(9, read.CValve.PressureDropKpa);
            Assert.Equal(2.5, read.CValve.KV);
            Assert.Equal("P40", read.ProductInfo[0].Value);
            // Equals against a fresh default shunt shows the round trip kept every value Equals
            // compares.
            Assert.True(read.Equals(NewShunt()));
        }

        /// <summary>
        /// Each update or replace call appends U or R to Called and returns Result. Inserting
        /// throws, and the data and pressure updates do nothing, so only the unit calls can affect
        /// the outcome.
        /// </summary>
        private class RecordingShuntService : ShuntService
        {
            public bool Result = true;
            public string Called = string.Empty;
            public override bool InsertShunt(Shunt shunt) => throw new NotSupportedException();
            public override bool UpdateShuntUnit(Shunt belviLixShunt, Shunt updatedShunt) { Called += "U"; return Result; }
            public override bool ReplaceShuntUnit(Shunt belviLixShunt, Shunt updatedShunt) { Called += "R"; return Result; }
            public override void UpdateShuntData(ref Shunt shunt, List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2) { }
            public override void UpdateShuntPressureReq(ref Shunt shunt, double? primaryPressure) { }
        }

        [Fact]
        public void SingleShuntUpdateReportsItsStatus()
        {
            var service = new RecordingShuntService();
            // Identical Q-model parameters take the update path, reported as AutoUpdate.
            Assert.Equal(ShuntService.UpdateStatus.AutoUpdate, service.UpdateSingleShunt(NewShunt(), NewShunt(), out string message));
            Assert.Equal("Shunt SH1 updated successfully. No changes in shunt unit geometry.", message);

            // A different W makes the service replace the unit, and the message names the updated
            // shunt's product code.
            Assert.Equal(ShuntService.UpdateStatus.ReplaceUpdate, service.UpdateSingleShunt(NewShunt(), NewShunt("W=400;H=200"), out message));
            Assert.Contains("New unit is PRU-2-40", message);
            // One update followed by one replace.
            Assert.Equal("UR", service.Called);

            service.Result = false;
            // With the update call returning false, the status is Failure and the message reports
            // the failed shunt.
            Assert.Equal(ShuntService.UpdateStatus.Failure, service.UpdateSingleShunt(NewShunt(), NewShunt(), out message));
            Assert.Equal("Shunt SH1 update failed.", message);
        }

        [Fact]
        public void MultipleUpdateSkipsShuntsTheCalculationRejected()
        {
            var service = new RecordingShuntService();
            var originals = new List<Shunt> { NewShunt(), NewShunt(), NewShunt() };
            var updated = new List<Shunt> { NewShunt(), NewShunt("W=1;H=1", (short)Shunt.CalculationStatus.New), NewShunt(calcStatus: (short)Shunt.CalculationStatus.Error) };
            // Results follow input order: the unchanged pair gives 3, the changed shunt whose
            // status is New gives 2, and the one whose status is Error gives -2.
            Assert.Equal(new List<int> { 3, 2, -2 }, service.UpdateMultipleShunts(originals, updated));
        }

        // Only a PR2 shunt whose calculation data holds "main_pump" with the value 0 runs
        // without a main pump.
        [Fact]
        public void OnlyAPr2ShuntWhoseMainPumpIsZeroRunsWithoutMainPump()
        {
            Shunt ShuntWith(string manufacturer, string code, string data) => new Shunt { Manufacturer = manufacturer, ProductCode = code, CalcToolData = data };
            Assert.True(ShuntWith("Prema", "PRU-2-40", "{\"main_pump\":\"0\"}").IsPremaShuntWithoutMainPump());
            Assert.False(ShuntWith("Prema", "PRU-2-40", "{}").IsPremaShuntWithoutMainPump());
            // A 0 under other keys such as dp does not count.
            Assert.False(ShuntWith("Prema", "PRU-2-40", "{\"flow\":\"0.5\",\"dp\":\"0\"}").IsPremaShuntWithoutMainPump());
            // The same data under another manufacturer and product code gives false.
            Assert.False(ShuntWith("TeltaTec", "TTM-40", "{\"main_pump\":\"0\"}").IsPremaShuntWithoutMainPump());
        }
    }
}
