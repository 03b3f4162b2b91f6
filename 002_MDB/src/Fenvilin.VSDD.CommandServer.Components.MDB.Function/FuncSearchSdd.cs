/*
 * Determines how far an SDD part is already registered for a folder, part, machine and layout,
 * writing the IDs found into the caller's ref arguments. SearchSdd resolves the folder handle when
 * it is missing and finds the component through searchSddComponent. It then finds the process,
 * sequence, program and node through searchSddProgram and maps which of these came back empty onto
 * an ExistSdd value. Both searches use the SearchSdd handler from DBManager. The public entry is
 * synchronized on the instance, so concurrent callers on one object run one at a time.
 */
using Fenvilin.VSDD.CommandServer;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine.Persistences;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSearchSdd : BaseFunction
    {
        /// <summary>ログ</summary>
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncSearchSdd(FuncData funcData)
            : base(funcData)
        {
        }
        /// <summary>
        /// SDD検索戻り値
        /// </summary>
        public enum ExistSdd
        {
            /// <summary>
            /// 部品未登録
            /// </summary>
            NotExistPart,
            /// <summary>
            /// 部品のみ（sddbend）登録の場合
            /// </summary>
            ExistOnlyPart,
            /// <summary>
            /// 同じ機械でNCデータなし
            /// </summary>
            NotExistSameMachine,
            /// <summary>
            /// 同じレイアウトでNCデータなし
            /// </summary>
            NotExistSameLayout,
            /// <summary>
            /// プログラム有り
            /// </summary>
            ExistProgram
        };

        /// <summary>
        /// SDD情報取得
        /// </summary>
        /// <param name="folderKey"></param>
        /// <param name="partName"></param>
        /// <param name="partType"></param>
        /// <param name="prgMode"></param>
        /// <param name="machineName"></param>
        /// <param name="layoutName"></param>
        /// <param name="componentId"></param>
        /// <param name="processId"></param>
        /// <param name="sequenceId"></param>
        /// <param name="programId"></param>
        /// <param name="nodeName"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ExistSdd SearchSdd(
            ref IEntityKey folderKey,
            string partName,
            string partType,
            string prgMode,
            string machineName,
            string layoutName,
            ref string componentId,
            ref string processId,
            ref string sequenceId,
            ref string programId,
            ref string nodeName
            )
        {
            // A key without a handle is resolved by loading the folder, and the FolderID from the
            // result is written back into folderKey, so the caller's key carries the handle
            // afterwards.
            if (string.IsNullOrEmpty(folderKey.Handle))
            {
                var loadFolder = new FuncLoadFolder(this.FuncData);
                var ret = loadFolder.LoadFolder(null, folderKey);
                folderKey.Handle = (string)ret["FolderID"];
            }

            //　部品検索
            searchSddComponent(folderKey.Handle, partName, partType, prgMode, machineName, layoutName, ref componentId);

            // An empty componentId after the search ends here, before any program lookup. Because
            // the IDs are ref parameters, a value the caller passed in that the handler leaves
            // unchanged counts as found.
            if (string.IsNullOrEmpty(componentId))
            {
                logger.Info("ExistSdd.NotExistPart");
                return ExistSdd.NotExistPart;
            }
            // プログラム検索
            searchSddProgram(componentId, machineName, layoutName, ref processId, ref sequenceId, ref programId, ref nodeName);

            // Outcomes are tested from the outermost ID inward. No process gives ExistOnlyPart, a
            // process without a sequence gives NotExistSameMachine, and a sequence without a
            // program gives NotExistSameLayout. All three present gives ExistProgram. For example,
            // processId "P1", sequenceId "S1" and an empty programId return NotExistSameLayout.
            if (string.IsNullOrEmpty(processId))
            {
                return ExistSdd.ExistOnlyPart;
            }
            if ((!string.IsNullOrEmpty(processId)) && string.IsNullOrEmpty(sequenceId))
            {
                logger.Info("ExistSdd.NotExistSameMachine");
                return ExistSdd.NotExistSameMachine;
            }
            if ((!string.IsNullOrEmpty(processId)) && (!string.IsNullOrEmpty(sequenceId)) && string.IsNullOrEmpty(programId))
            {
                logger.Info("ExistSdd.NotExistSameLayout");
                return ExistSdd.NotExistSameLayout;
            }
            logger.Info("ExistSdd.ExistProgram");
            return ExistSdd.ExistProgram;
        }

        /// <summary>
        /// SDD検索
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="partName"></param>
        /// <param name="partType"></param>
        /// <param name="prgMode"></param>
        /// <param name="machineName"></param>
        /// <param name="layoutName"></param>
        /// <param name="componentId"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void searchSddComponent(
            string folderId,
            string partName,
            string partType,
            string prgMode,
            string machineName,
            string layoutName,
            ref string componentId)
        {
            logger.DebugFormat("START");
            DBHandling.IDbSearchSdd dbSearchSdd = (DBHandling.IDbSearchSdd)this.DBManager.GetServerHandling("SearchSdd");

            // FOLDERIDは、Real＿Idを渡す必要する
            string realFolderId = Fenvilin.VSDD.Components.Folder.GetRealId(folderId);

            // prgMode "2" or "3" looks up the component by an SDDBEND key built from machine and
            // layout; for example, machine M1 and layout L1 give "SDDBEND$M1$L1". Any other mode,
            // including null, searches by part type instead. Both searches also match the part
            // name and the real folder ID.
            if ((string.Compare(prgMode, "2") == 0) || (string.Compare(prgMode, "3") == 0))
            {
                string sddBend = "SDDBEND" + "$" +
                    machineName + "$" + layoutName;
                Hashtable syswhereHT = new Hashtable();
                syswhereHT.Clear();
                syswhereHT.Add("@SDDBEND", sddBend);
                syswhereHT.Add("@PARTNAME", partName);
                syswhereHT.Add("@FOLDERID", realFolderId);

                dbSearchSdd.GetComponentIdFromSDDBEND(syswhereHT, ref componentId);
            }
            else
            {
                Hashtable syswhereHT = new Hashtable();
                syswhereHT.Clear();
                syswhereHT.Add("@TYPE", partType);
                syswhereHT.Add("@PARTNAME", partName);
                syswhereHT.Add("@FOLDERID", realFolderId);

                dbSearchSdd.GetComponentIdFromSDD(syswhereHT, ref componentId);
            }
        }

        /// <summary>
        /// SDDプログラム検索
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="machineName"></param>
        /// <param name="layoutName"></param>
        /// <param name="processId"></param>
        /// <param name="sequenceId"></param>
        /// <param name="programId"></param>
        /// <param name="NodeName"></param>
        private void searchSddProgram(
            string componentId,
            string machineName,
            string layoutName,
            ref string processId,
            ref string sequenceId,
            ref string programId,
            ref string NodeName)
        {
            // Looks up the process, sequence, program and node IDs for the component on this
            // machine and layout. GetProgramInfo writes them straight into the caller's ref
            // arguments.
            DBHandling.IDbSearchSdd dbSearchSdd = (DBHandling.IDbSearchSdd)this.DBManager.GetServerHandling("SearchSdd");

            string realComponentId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);

            Hashtable syswhereHT = new Hashtable();
            syswhereHT.Clear();
            syswhereHT.Add("@ComponentId", componentId);
            syswhereHT.Add("@MachineName", machineName);
            syswhereHT.Add("@LayoutName", layoutName);

            dbSearchSdd.GetProgramInfo(syswhereHT, ref processId, ref sequenceId, ref programId, ref NodeName);

        }
    }
}
