/*
 * Reads tool setup data from the server-side database through the tool-setup handler that
 * DBManager provides. A lookup goes either by program ID or by the full set of program keys, and
 * the first matching row comes back as a map from column name to text. The existence check is just
 * the by-ID lookup with a non-empty result, so it costs one query and reads at most one row.
 * Neither lookup returns null: when nothing matches, both return an empty map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// プログラムIDに紐付く治工具(ToolSetup)の存在確認・取得を行うクラスです。
    /// </summary>
    public class FuncIsExistToolSetupByProgramId : BaseFunction
    {
        #region Private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能処理のデータストア</param>
        public FuncIsExistToolSetupByProgramId(FuncData funcData) : base(funcData) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// プログラムIDに紐付く治工具が存在するかを返します。
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>存在する場合 true</returns>
        public bool isExistToolSetupByProgramId(string programId)
        {
            // Count is the number of columns read from the first matching row, so any match with
            // at least one column gives true, and no match gives an empty map and false.
            return selectToolSetupByProgramId(programId).Count > 0;
        }

        /// <summary>
        /// プログラムIDに紐付く治工具の列(列名→値)を取得します。見つからない場合は空です。
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>治工具の列</returns>
        public IDictionary<string, string> selectToolSetupByProgramId(string programId)
        {
            Hashtable selKey = new Hashtable();
            selKey.Add("@ProgramID", programId);
            IDictionary<string, string> columns = new Dictionary<string, string>();
            using (VSDDDataReader reader = DBManager.GetServerHandlingToolSetup().SelectToolSetupByProgramId(selKey))
            {
                // Only the first row is read, so further rows for the same program ID are ignored.
                // Each field is stored as text through ToString. If two columns share a name, the
                // indexer assignment keeps the later value instead of throwing.
                if (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columns[reader.GetName(i)] = reader.GetValue(i).ToString();
                    }
                }
            }
            log.DebugFormat("selectToolSetupByProgramId({0}) : {1}", programId, columns.Count);
            return columns;
        }

        /// <summary>
        /// プログラムのキーに一致する治工具の列(列名→値)を取得します。見つからない場合は空です。
        /// </summary>
        /// <returns>治工具の列</returns>
        public IDictionary<string, string> selectToolSetupByProgramKeys(string componentId, string instanceName, string assySetupName,
            string processName, string machineName, string programName, string layoutName, string assignmentName, string line)
        {
            // ProgramKeys is built with null as its first argument. assySetupName is not among the
            // keys: it goes to SelectToolSetupByKeys separately, next to componentId.
            ProgramKeys keys = new ProgramKeys(null, componentId, instanceName, processName, machineName, programName, layoutName, assignmentName, line);
            IList<IDictionary<string, string>> found = DBManager.GetServerHandlingToolSetup().SelectToolSetupByKeys(componentId, keys, assySetupName);
            // Only the first of the returned rows is used; when the list is empty a new empty map
            // is returned, so callers can test Count instead of null.
            return found.Count > 0 ? found[0] : new Dictionary<string, string>();
        }

        #endregion
    }
}
