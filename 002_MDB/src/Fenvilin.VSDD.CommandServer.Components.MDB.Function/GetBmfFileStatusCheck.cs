/*
 * Reports whether a component has a BMF file entry by querying the document handler.
 * GetBmfFileStatusCheck returns false for an empty ID and otherwise converts the ID with
 * Component.GetRealId before calling BmfFileStatusCheck. BmfFileStatusCheck returns true at the
 * first row whose Name is non-empty.
 */
using System;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Data;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// BMFファイル存在チェック
    /// </summary>
    public class FuncGetBmfFileStatusCheck : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetBmfFileStatusCheck(FuncData funcData)
            : base(funcData)
        { }

        /// <summary>
        /// BMFファイル存在チェック
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns></returns>
        public bool GetBmfFileStatusCheck(CommandContext ctx, string componentId)
        {
            bool BmfFileExitFlg = false;
            // Null or empty IDs return false without touching the database.
            if (string.IsNullOrEmpty(componentId))
            {
                return BmfFileExitFlg;
            }

            // BmfFileStatusCheck uses its argument as given, so direct callers must pass an
            // already converted ID.
            componentId = Component.GetRealId(componentId);

            BmfFileExitFlg = BmfFileStatusCheck(componentId);

            return BmfFileExitFlg;
        }

        /// <summary>
        /// BMFファイル存在チェック
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns></returns>
        public bool BmfFileStatusCheck(string componentId)
        {

            IDbDocument vdbdocument = FuncData.DBManager.GetServerHandlingDocument();

            try
            {
                // The using block disposes the reader on every exit, including the early return
                // inside the loop.
                using (VSDDDataReader reader = vdbdocument.BmfFileStatusCheck(componentId))
                {
                    while (reader.Read())
                    {
                        if (reader.GetString("Name").CompareTo(string.Empty) != 0)
                        {
                            return true;
                        }
                    }
                    // No rows, or only rows with an empty Name, give false.
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception during the query or the read also returns false, so a failure
                // cannot be told apart from a missing file.
                return false;
            }
        }
    }
}
