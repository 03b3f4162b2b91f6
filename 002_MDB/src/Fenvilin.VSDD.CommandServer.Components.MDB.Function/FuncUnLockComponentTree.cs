/*
 * Releases locks on a component tree, and on the tree of its related part if there is one, for a
 * given computer, user and application, and reports the outcome as a code. The tree rows from
 * selectComponetTree are gathered first. The delete step then removes only the matching lock rows.
 * A follow-up query over the same component ids sets the code: 0 when no lock rows remain, 4 when
 * some rows were deleted but others remain, and 2 when nothing was deleted yet rows remain.
 */
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Components.Constants;
using System.Collections;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Summary description for FuncUnLockComponentTree
    /// <生産システム向け>
    /// 金型コンポーネントツリーのロックを解除する関数
    /// 【参考情報】
    /// Ver1.24；2009/03/08現在の実装について
    /// 借り込みサーバ・クォーラム型に対応していません。
    /// 将来的にはVCSを通じた呼び出しが求められます。
    /// </summary>
    public class FuncUnLockComponentTree : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUnLockComponentTree(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// UnLockComponentTree
        /// ロック解除
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="componentId">解除するComponentのフルパス</param>
        /// <param name="applicationName">呼出したApplication名</param>
        /// <returns>int</returns>
        /// 0:成功
        /// 2:解除可能なロックなし
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int UnLockComponentTree(CommandContext commandContext, string componentId, string applicationName)
        {
            // Under the instance lock taken by Synchronized, the call is delegated with FuncData's
            // client, user and application names.
            return UnLockComponentTree(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }

        /// <summary>
        /// UnLockComponentTree
        /// ロック解除
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="componentId">解除するComponentのフルパス</param>
        /// <param name="computerName">呼出したComputer名</param>
        /// <param name="userName">呼出したUser名</param>
        /// <returns>int</returns>
        /// 0:成功
        /// 2:解除可能なロックなし
        public int UnLockComponentTree(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName)
        {
            try
            {
                log.DebugFormat("Before UnLockComponentTree(componentId:{0}, computerName:{1}, userName:{2}, applicationName:{3});", componentId, computerName, userName, applicationName);

                // コンポーネントのロック解除情報
                int results = 0;
                // ComponentIDを取得する
                string id = Component.GetRealId(componentId);

                // ロックテーブルハンドラ
                IDbComponentLock cmnDbAccessor = DBManager.GetServerHandlingComponentLock();
                // Each row is a dictionary whose ComponentID entry is read when the id list is
                // built below.
                List<Dictionary<string, string>> components = cmnDbAccessor.selectComponetTree(id);

                // 関連部品があれば、そのツリーも対象に加える
                FuncRelatedPart funcPart = new FuncRelatedPart(FuncData);
                // A null or empty related id means there is no related part. Otherwise its tree
                // rows are appended to the same list, so one delete call and one check cover both
                // trees.
                string relatedId = funcPart.GetRelatedID(componentId);
                if (!string.IsNullOrEmpty(relatedId))
                {
                    string relatedRealId = Component.GetRealId(relatedId);
                    List<Dictionary<string, string>> relatedComponents = cmnDbAccessor.selectComponetTree(relatedRealId);
                    components.AddRange(relatedComponents);
                }

                // 同じ申請者のロックテーブルのレコードを削除する
                ComDeleteLockTableByComponents cmnDeleteLockTableByComponents = new ComDeleteLockTableByComponents(FuncData);
                // Per the comment above, only rows of the same requester are deleted; unlockCnt is
                // the number of rows removed.
                int unlockCnt = cmnDeleteLockTableByComponents.deleteLockTableByComponents(components, computerName, userName, applicationName);
                // 削除されないデータがあるかチェックする
                StringBuilder sbComponentIdList = new StringBuilder();
                // Builds a quoted, comma-separated id list, for example 'A','B','C' from rows A, B
                // and C, which becomes the value of the [@ComponentID] condition.
                bool first = true;
                foreach (Dictionary<string, string> rec in components)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sbComponentIdList.Append(",");
                    }
                    sbComponentIdList.Append("'");
                    sbComponentIdList.Append(rec["ComponentID"]);
                    sbComponentIdList.Append("'");
                }
                // WHERE条件
                Hashtable condition = new Hashtable();
                condition.Add("[@ComponentID]", sbComponentIdList.ToString());
                // ロックテーブル検索
                List<IDictionary<string, string>> seachResult = cmnDbAccessor.selectLockComponentsByComponents(condition);
                // 削除結果件数をチェック
                if (seachResult.Count == 0)
                {
                    //対象データが存在しないので、コンポーネントロックが存在しなかったり、他User,ｱﾌﾟﾘが当該ロックを解除済みの場合
                    results = 0;
                }
                else if (unlockCnt > 0)
                {
                    // Rows were deleted, but lock rows still remain on the trees.
                    results = 4;
                }
                else
                {
                    // Nothing was deleted while lock rows remain, which matches the "no releasable
                    // lock" code in the summary.
                    results = 2;
                }

                return results;
            }
            finally
            {
                log.Debug("After UnLockComponentTree();");
            }
        }
    }
}
