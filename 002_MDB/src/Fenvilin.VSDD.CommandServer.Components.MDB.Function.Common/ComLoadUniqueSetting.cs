/*
 * Reads two unique-constraint flags, one for checks between the same type and one for checks
 * between different types. Each call creates a new vSDDSystem and returns the flag it loads.
 */
using System.Reflection;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Database;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using log4net;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// ユニーク制約設定取得クラス
    /// </summary>
    internal class ComLoadUniqueSetting : BaseFunction {
        /// <summary>12.3.デバッグスイッチフラグ</summary>
        private bool isDebug;

        /// <summary>
        /// ComLoadUniqueSetting(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public ComLoadUniqueSetting(FuncData funcData)
            : base(funcData) {
        }

        /// <summary>
        /// ユニーク制約設定を取得します。
        /// 印刷同士でユニーク制約を確認するか否かを示すフラグを取得します。
        /// </summary>
        /// <returns>ユニーク制約設定マスタ（印刷同士フラグ）</returns>
        public int LoadUniqueSettingBetweenSameTypes()
        {
            // A fresh vSDDSystem is created on every call, and its int result is returned
            // unchanged.
            vSDDSystem system = new vSDDSystem();
            return system.LoadUniqueSettingBetweenSameTypes();
        }

        /// <summary>
        /// ユニーク制約設定を取得します。
        /// 印刷と曲げでユニーク制約を確認するか否かを示すフラグを取得します。
        /// </summary>
        /// <returns>ユニーク制約設定マスタ（種類間フラグ）</returns>
        public int LoadUniqueSettingBetweenOtherTypes()
        {
            // This matches the same-type loader but returns the flag for checks between different
            // types.
            vSDDSystem system = new vSDDSystem();
            return system.LoadUniqueSettingBetweenOtherTypes();
        }

        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
