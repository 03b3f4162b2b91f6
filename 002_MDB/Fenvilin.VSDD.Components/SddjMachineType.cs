/*
 * Decides whether an SDD process type string names a laser, punch or combined machine, using
 * case-insensitive ordinal matching against three small public arrays. Each check is independent,
 * so a string outside all three lists gives false from every method.
 */
using System;
using System.Linq;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// SDD から取り込んだ加工データの工程の種類（ProcessType）のうち、
    /// vSDD の "Laser"／"Punching"／"PunchLaser" 以外の呼び名を判定します。
    /// </summary>
    public static class SddjMachineType
    {
        #region 種類の一覧

        /// <summary>レーザー加工機を表す SDD の工程の種類</summary>
        public static readonly string[] GetMachineTypeLaser = { "CO2Laser", "FiberLaser" };

        /// <summary>パンチ加工機を表す SDD の工程の種類</summary>
        public static readonly string[] GetMachineTypePunch = { "Punch" };

        /// <summary>複合加工機（パンチ・レーザー）を表す SDD の工程の種類</summary>
        public static readonly string[] GetMachineTypeCombi = { "Combi", "Combination" };

        #endregion

        #region 判定

        /// <summary>レーザー加工機の工程の種類か判定します。</summary>
        /// <param name="processType">工程の種類</param>
        public static bool isLaser(string processType)
        {
            // For example, "fiberlaser" matches "FiberLaser" and gives true.
            return Contains(GetMachineTypeLaser, processType);
        }

        /// <summary>パンチ加工機の工程の種類か判定します。</summary>
        /// <param name="processType">工程の種類</param>
        public static bool isPunch(string processType)
        {
            return Contains(GetMachineTypePunch, processType);
        }

        /// <summary>複合加工機の工程の種類か判定します。</summary>
        /// <param name="processType">工程の種類</param>
        public static bool isCombi(string processType)
        {
            // Both "Combi" and "Combination" count as combined, and "combination" in lower case
            // does too.
            return Contains(GetMachineTypeCombi, processType);
        }

        private static bool Contains(string[] types, string processType)
        {
            // With a null processType, string.Equals returns false for every entry, so all three
            // checks return false.
            return types.Any(t => string.Equals(t, processType, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
