/*
 * Finds which of the given element paths have robot bend data by mapping each path to a component
 * ID and querying those IDs in chunks. SDD paths are first replaced by their related sem path from
 * FuncRelatedPart, and the code remembers which SDD paths led to each sem path. IDs the query
 * returns are turned back into sem paths. The result contains those sem paths that were in the
 * input, followed by every SDD path that mapped to them.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// ﾛﾎﾞｯﾄ情報ﾃﾞｰﾀ取得Function
    /// </summary>
    public class FuncSearchRobotBendSem : BaseFunction
    {
        /// <summary>
        /// ﾛｸﾞ
        /// </summary>
        private static readonly log4net.ILog log
            = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ﾛﾎﾞｯﾄ情報ﾃﾞｰﾀ取得FUNCTIONのｺﾝｽﾄﾗｸﾀ
        /// </summary>
        /// <param name="funcData">ﾌｧﾝｸｼｮﾝ内で使用する管理情報</param>
        public FuncSearchRobotBendSem(DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// ﾛﾎﾞｯﾄ曲げ図情報取得処理
        /// </summary>
        /// <param name="commandContext">ｺﾏﾝﾄﾞｺﾝﾃｷｽﾄ</param>
        /// <param name="elementPathList">検索対象の要素ﾊﾟｽﾘｽﾄ</param>
        /// <returns>曲げ図の要素ﾊﾟｽﾘｽﾄ</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public System.Collections.Generic.IList<string> SearchRobotBendSem(
            Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext,
            System.Collections.Generic.List<string> elementPathList)
        {
            // Synchronized serializes calls on this instance, and the two logs bracket the whole
            // search.
            log.Info("START");

            if(null == elementPathList)
            {
                // Only null is rejected; an empty list ends at the zero-ID check below and returns
                // an empty list.
                throw new System.ArgumentNullException("elementPathList");
            }

            // ﾃﾞｰﾀﾍﾞｰｽを操作するｵﾌﾞｼﾞｪｸﾄを取得
            Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent
                    component = this.DBManager.GetServerHandlingComponent();

            // Holds component ID to sem path. The first path seen for an ID wins, so later paths
            // with the same ID are dropped from the reverse mapping.
            System.Collections.Generic.Dictionary<string, string> idForCor
                                            = new System.Collections.Generic.Dictionary<string, string>();
            // Holds sem path to the SDD paths that resolved to it, keeping input order and
            // duplicates, so one sem hit can report several drawings.
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> bendSemToSDD
                                            = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            // Holds the distinct IDs in first-seen order, which is what gets sent to the query.
            System.Collections.Generic.IList<string> compIdGroupList
                                            = new System.Collections.Generic.List<string>();
            foreach (string elementPath in elementPathList)
            {
                string semPath = string.Empty;
                string elementType
                    = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath);
                // SDD paths are recognized regardless of case.
                if (string.Compare("SDD", elementType, true) == 0)
                {
                    FuncRelatedPart bend = new FuncRelatedPart(this.FuncData);
                    semPath = bend.getRelatedSemElementPath(elementPath);
                    // An SDD path whose related sem path is empty is not recorded, so it cannot be
                    // returned.
                    if (false == string.IsNullOrEmpty(semPath))
                    {
                        if (false == bendSemToSDD.ContainsKey(semPath))
                        {
                            bendSemToSDD.Add(semPath, new System.Collections.Generic.List<string>());
                        }
                        bendSemToSDD[semPath].Add(elementPath);
                    }
                }
                else
                {
                    semPath = elementPath;
                }

                // Paths that resolve to no component ID are ignored for the rest of the search.
                string compID = component.FindComponentId(semPath);
                if (false == string.IsNullOrEmpty(compID))
                {
                    if (false == idForCor.ContainsKey(compID))
                    {
                        idForCor.Add(compID, semPath);
                    }
                    if (false == compIdGroupList.Contains(compID))
                    {
                        compIdGroupList.Add(compID);
                    }
                }
            }

            // Returning here skips the database query when nothing resolved to an ID.
            if (compIdGroupList.Count == 0)
            {
                return new System.Collections.Generic.List<string>();
            }

            // ﾛﾎﾞｯﾄ曲げ図IDﾘｽﾄを作る
            // ｺﾝﾎﾟｰﾈﾝﾄIDを分割して処理を行う
            System.Collections.Generic.IList<string> queryResult
                                            = new System.Collections.Generic.List<string>();
            // The IDs are queried in chunk strings, and queryResult is shared by reference across
            // every chunk call and read only after all of them finish.
            foreach (string idItemStr in Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.makeIDListStrSeparate(compIdGroupList))
            {
                // 曲げ部品ID,部品IDのﾘｽﾄを取得する
                component.GetRobotBendSemId(idItemStr,
                                            ref queryResult);
            }

            System.Collections.Generic.IList<string> semPathList
                                    = new System.Collections.Generic.List<string>();
            // IDから要素ﾊﾟｽへの絞込みを行う
            foreach (string id in queryResult)
            {
                // The dictionary indexer throws KeyNotFoundException if the query returns an ID
                // that was not one of those sent.
                string semPath = idForCor[id];
                // A sem path is returned only if the caller listed it. For example, input SDD path
                // A mapped to sem B: if B's ID comes back, only A is returned, unless B was also
                // in the input.
                if (elementPathList.Contains(semPath) == true)
                {
                    semPathList.Add(semPath);
                }
                if (bendSemToSDD.ContainsKey(semPath))
                {
                    // If the query returns the same ID more than once, these SDD paths and the sem
                    // path above are added again each time.
                    foreach (string sddPath in bendSemToSDD[semPath])
                    {
                        semPathList.Add(sddPath);
                    }
                }
            }

            log.Info("END");

            // The result is in query-result order, not input order.
            return semPathList;
        }
    }
}
