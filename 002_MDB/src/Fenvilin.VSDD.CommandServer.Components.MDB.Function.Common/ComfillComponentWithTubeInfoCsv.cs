/*
 * Adds TubeInfo rows to CSV entries. The ID list is turned into query strings, and each query's
 * rows are passed one by one to AddTubeInfo. Each row goes with the path found for its component
 * ID in mapIDtoPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// IDを元にDBにアクセスしてTubeInfo(処理)情報を取得し、CSV情報に補足します。
    /// </summary>
    class ComfillComponentWithTubeInfoCsv : BaseFunction
    {
        internal ComfillComponentWithTubeInfoCsv(FuncData funcData)
            : base(funcData)
        { }

        internal void fillComponentWithTubeInfoCsv(CsvFoundEntity csvFoundEntity, IList<string> IDs, ref IDictionary<string, string> mapIDtoPath)
        {
            // A null or empty ID list is rejected with ArgumentException before any database work.
            if ((null == IDs) || (0 == IDs.Count))
            {
                throw new System.ArgumentException("Id List is NULLorZERO.");
            }

            List<string> strIds = DBHandlingUtil.makeIDListStrSeparate(IDs);

            IDbTubeInfo dbTubeInfo = this.DBManager.GetServerHandlingTubeInfo();
            if (null == dbTubeInfo)
            {
                throw new Exception();
            }
            Hashtable ht = new Hashtable();
            foreach (string ids in strIds)
            {
                // One Hashtable is reused, so it is cleared before each batch string is set as the
                // query parameter.
                ht.Clear();
                ht.Add("[@strIds]", ids);
                using (VSDDDataReader reader = dbTubeInfo.GetTubeInfo(ht))
                {
                    //  複数行のレコードセットが返ってきた場合、直前の行のコンポーネントIDと比較して
                    //  値が同じだったら、パスをセットしない。
                    //  （GetString()する処理負荷が高いため）
                    string prevComponentID = null;
                    string path = null;
                    while (reader.Read())
                    {
                        string currentComponentID = reader.GetString("ComponentID");
                        // The path lookup runs only when the component ID differs from the
                        // previous row's, so rows grouped by ID need one lookup per component.
                        // Every returned ID must be a key in mapIDtoPath.
                        if (prevComponentID != currentComponentID)
                        {
                            path = mapIDtoPath[currentComponentID];
                            prevComponentID = currentComponentID;
                        }
                        // The reader itself is passed, positioned on the current row, together
                        // with the cached path.
                        csvFoundEntity.AddTubeInfo(currentComponentID, reader, path);
                    }
                }
            }
        }
    }
}
