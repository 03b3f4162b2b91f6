using System.Collections.Generic;
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function Load BMF TO SEM Path.
    /// </summary>
    public class FuncLoadBmfToSemPath : BaseFunction
    {
        #region コンストラクタ

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncLoadBmfToSemPath"/> class.
        /// </summary>
        public FuncLoadBmfToSemPath(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// LoadBmfToSemPath.
        /// </summary>
        public List<string> LoadBmfToSemPath(CommandContext commandContext, string sddServerName, string userName, string password, string partName, string machineName, string bftPath, string unit, string stThickness, string materialName, string materialType)
        {
            // Returns null for any arguments, so callers must check for null before using the
            // list.
            return null;
        }

        #endregion メソッド

        #region クラス変数

        /// <summary>
        /// ログが出力されます。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion クラス変数
    }
}
