/*
 * Returns the folder list that the folder accessor's GetAutoDeleteFolderList yields for a given
 * number of days, reached through the inherited DBManager.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    public class ComGetAutoDeleteFolderList : BaseFunction {
        
        /// <summary>
        /// ComGetAutoDeleteFolderList(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcdata">ファンクションデータ</param>
        public ComGetAutoDeleteFolderList(FuncData funcdata)
            : base(funcdata) {
        }

        /// <summary>
        /// 自動削除対象フォルダリスト作成
        /// </summary>
        /// <returns></returns>
        public List<string> GetDeleteList(Int32 settingDeleteDays) {
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();
            DBManager.GetServerHandlingComponent();
            // settingDeleteDays is passed on unchanged, and the accessor's list is returned
            // without copying or filtering.
            List<string> deletedFolders = dbFolder.GetAutoDeleteFolderList(settingDeleteDays);
            return deletedFolders;
        }
        
        private static log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
