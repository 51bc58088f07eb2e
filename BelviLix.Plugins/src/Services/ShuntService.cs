/*
 * Base for shunt services. Derived classes implement inserting, updating, replacing and
 * recalculating shunts, and the shared methods here choose between an in-place update and a
 * replacement. When ProductDataComparison reports a match the unit is updated in place; otherwise
 * it is replaced. The outcome is reported as an UpdateStatus code. Circuit readers default to
 * empty objects or null, and CheckSecCircuitBalancing guards against unbalanced circuits.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.Services
{
    public abstract class ShuntService
    {
        public abstract bool InsertShunt(Shunt shunt);
        public abstract bool UpdateShuntUnit(Shunt belviLixShunt, Shunt updatedShunt);
        public abstract bool ReplaceShuntUnit(Shunt belviLixShunt, Shunt updatedShunt);
        public abstract void UpdateShuntData(ref Shunt shunt, List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2);
        public abstract void UpdateShuntPressureReq(ref Shunt shunt, double? primaryPressure);

        /// <summary>
        /// The message is built from the updated shunt's UserCode before the try, then completed
        /// with the outcome. A false result from either abstract call is turned into an exception
        /// so it shares the failure path with real exceptions, giving " update failed." and Failure
        /// (-1).
        /// </summary>
        public int UpdateSingleShunt(Shunt originalShunt, Shunt updatedShunt, out string message)
        {
            message = $"Shunt {updatedShunt.UserCode}";
            try
            {
                if (originalShunt.ProductDataComparison(updatedShunt))
                {
                    if (UpdateShuntUnit(originalShunt, updatedShunt))
                    {
                        message += " updated successfully. No changes in shunt unit geometry.";
                        return UpdateStatus.AutoUpdate;
                    }
                    throw new Exception();
                }
                if (ReplaceShuntUnit(originalShunt, updatedShunt))
                {
                    message += " updated successfully. Shunt unit geometry changed. New unit is " + updatedShunt.ProductCode +". Reconnect the shunt unit to pipe network.";
                    return UpdateStatus.ReplaceUpdate;
                }
                throw new Exception();
            }
            catch (Exception)
            {
                message += " update failed.";
            }
            return UpdateStatus.Failure;
        }

        /// <summary>
        /// Pairs the two lists by index and returns one status per updated shunt. Shunts whose
        /// CalcStatus is neither Updated nor New get NotUpdated (-2).
        /// </summary>
        public List<int> UpdateMultipleShunts(List<Shunt> belviLixShuntList_, List<Shunt> updatedShuntList_)
        {
            var statusList = new List<int>();
            // Every entry starts as Failure so that if an exception stops the loop, the remaining
            // shunts are reported as failed. For example, a throw at index 1 of 3 leaves entries 1
            // and 2 at -1.
            for (int i = 0; i < updatedShuntList_.Count; i++)
            {
                statusList.Add(UpdateStatus.Failure);
            }
            try
            {
                for (int i = 0; i < updatedShuntList_.Count; i++)
                {
                    var updatedShunt = updatedShuntList_[i];
                    if (updatedShunt.CalcStatus == (int)Shunt.CalculationStatus.Updated
                        || updatedShunt.CalcStatus == (int)Shunt.CalculationStatus.New)
                    {
                        var belviLixShunt = belviLixShuntList_[i];
                        if (updatedShunt.ProductDataComparison(belviLixShunt))
                        {
                            statusList[i] =
                            UpdateShuntUnit(belviLixShunt, updatedShunt) ? UpdateStatus.AutoUpdate : UpdateStatus.Failure;
                        }
                        else
                        {
                            statusList[i] =
                            ReplaceShuntUnit(belviLixShunt, updatedShunt) ? UpdateStatus.ReplaceUpdate : UpdateStatus.Failure;
                        }
                    }
                    else
                    {
                        statusList[i] = UpdateStatus.NotUpdated;
                    }
                }
            }
            catch (Exception)
            {
            }
            return statusList;
        }

        /// <summary>
        /// Negative codes mean nothing was applied, and positive codes name the kind of successful
        /// update.
        /// </summary>
        public class UpdateStatus
        {
            public const int NotUpdated = -2;
            public const int Failure = -1;
            public const int ReplaceUpdate = 2;
            public const int AutoUpdate = 3;
        }

        public virtual PrimaryCircuit ReadPrimaryCircuitDataFromSystem(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2, List<string> systemIds)
        {
            return new PrimaryCircuit();
        }

        public virtual SecondaryCircuit ReadSecCircuitPipeData(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            return new SecondaryCircuit();
        }

        public virtual double? ReadPrimCircuitPipeData(List<BelviLixProjectSystem> systems)
        {
            return null;
        }

        /// <summary>
        /// Throws unless both values are strictly positive, so zero, negative or NaN input fails
        /// the check.
        /// </summary>
        protected void CheckSecCircuitBalancing(double pressureDrop, double flow)
        {
            if (!(pressureDrop > 0 && flow > 0))
            {
                throw new Exception("Secondary circuit is not balanced." + Environment.NewLine +
                                    "Balance circuit before inserting a new shunt unit.");
            }
        }
    }
}
