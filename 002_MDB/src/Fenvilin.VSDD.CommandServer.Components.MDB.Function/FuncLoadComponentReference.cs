/*
 * Builds trees of component references for starting components. It uses either an older flat
 * parent-child query or a query whose rows each carry up to five levels of a reference chain. The
 * context overload stores the exclusion list in a field, tries the older query first, and falls
 * back to the chained one when no children are found. The chained loader splits start ids into
 * batches of 2000, and its inner reader recurses through that batch method for chains running past
 * the fifth level. The exclusion list and an id-to-path cache are instance fields, so both persist
 * between calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.Persistences;

using System.Reflection;
using System.Collections;
using System.Data;
using log4net;
using Fenvilin.VSDD.Commons;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 構成参照を読み取る
    /// </summary>
    /// <remarks></remarks>
    public class FuncLoadComponentReference : BaseFunction
    {

        // ===========================================================================
        // = Private Fields
        // ===========================================================================

        #region Private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        // ===========================================================================
        // = Properties & Indexers
        // ===========================================================================

        #region Properties & Indexers

        /// <summary>除外対象のコンポーネント種別</summary>
        /// <remarks>構成参照から除外するコンポーネント種別</remarks>
        private IList<string> excludeTypeList;

        /// <summary>構成ID-パス</summary>
        /// <remarks>構成IDとパスのリスト</remarks>
        private System.Collections.Generic.Dictionary<string, string> idAndPath;

        #endregion


        // ===========================================================================
        // = Constructors
        // ===========================================================================

        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能に渡されるデータ</param>
        /// <remarks></remarks>
        public FuncLoadComponentReference(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        #endregion


        // ===========================================================================
        // = Public Methods
        // ===========================================================================

        #region Public Methods

        /// <summary>
        /// 構成参照を読み取ります
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">構成参照を取得するコンポーネントのID</param>
        /// <param name="excludeTypeList">除外対象のコンポーネント種別</param>
        /// <returns>構成参照</returns>
        /// <remarks></remarks>
        public vSDDComponentReferenceInfo LoadComponentReference(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext,
            string componentId, IList<string> excludeTypeList)
        {
            // Passing true makes the older query be tried first.
            return LoadComponentReference(commandContext, componentId, excludeTypeList, true);
        }

        /// <summary>
        /// 構成参照を読み取ります
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">構成参照を取得するコンポーネントのID</param>
        /// <param name="excludeTypeList">除外対象のコンポーネント種別</param>
        /// <returns>構成参照</returns>
        /// <remarks></remarks>
        public vSDDComponentReferenceInfo LoadComponentReference(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext,
            string componentId, IList<string> excludeTypeList, bool ModeFlg)
        {
            // The loaders read the exclusion list from this field. The public dictionary-based
            // loaders, when called directly, therefore use whatever the last call here stored, or
            // null; the inner chained reader treats null as excluding nothing.
            this.excludeTypeList = excludeTypeList;
            if (ModeFlg)
            {
                var strID = Fenvilin.VSDD.Components.Component.GetRealId(componentId);
                var dic = LoadOldComponentReference(new List<string>() { strID });
                // The older result is used only when it holds at least one child for the start id.
                // An empty or childless result falls through to the chained query.
                if (dic != null && dic.Count > 0 && dic[strID].ChildComponents != null && dic[strID].ChildComponents.Count > 0)
                {
                    return dic[strID];
                }
            }
            // The start id is given the number 0, which becomes the Number of its root node in the
            // inner reader.
            var tmp = LoadComponentReference(new Dictionary<string, int>() { { Fenvilin.VSDD.Components.Component.GetRealId(componentId), 0 } });
            if (tmp != null && tmp.Count > 0)
            {
                // The batch loader always returns a dictionary, so an empty one leads to the null
                // return below.
                return tmp.Values.ToList()[0];
            }
            return null;
        }

        /// <summary>
        /// Reads one row per parent-child link, creating each parent once with Number 0 and adding
        /// each child with its count. It then fills in the paths of parents and children with path
        /// lookups in chunks of 1000 ids. An empty start list gives an empty dictionary.
        /// </summary>
        public Dictionary<string, vSDDComponentReferenceInfo> LoadOldComponentReference(List<string> startIdList)
        {
            vSDDComponentReferenceInfo parentModel = null;

            var result = new Dictionary<string, vSDDComponentReferenceInfo>();
            var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            Dictionary<string, string> totalPath = null;
            Dictionary<string, string> totalPath2 = null;
            Dictionary<string, string> tmpPath = null;
            List<string> childIdList = new List<string>();

            IDbComponentReference handler = FuncData.DBManager.GetServerHandlingComponentReference();

            // Grouping by index / 1000 splits the ids into consecutive chunks of at most 1000; for
            // example, 2500 ids give chunks of 1000, 1000 and 500.
            foreach (List<string> partialList in startIdList.Select((value, index) => new { value, index })
                .GroupBy(x => x.index / 1000)
                .Select(g => g.Select(x => x.value).ToList()).ToList())
            {
                tmpPath = dbComponent.FindComponentPathList(partialList);
                if (totalPath == null)
                {
                    totalPath = tmpPath;
                }
                else
                {
                    // Path maps of later chunks are merged into one dictionary, so parents from
                    // any chunk can be found below.
                    totalPath = totalPath.Concat(tmpPath).ToDictionary(k => k.Key, v => v.Value);
                }
                using (var reader = handler.LoadOldReferenceStructure(partialList, this.excludeTypeList))
                {
                    while (reader.Read())
                    {
                        // 子供情報作成
                        vSDDComponentReferenceInfo child = null;
                        if (!string.IsNullOrEmpty(reader.GetString("CHILDID")))
                        {
                            child = new vSDDComponentReferenceInfo();
                            child.Id = reader.GetString("CHILDID");
                            child.Name = reader.GetString("CHILDNAME");
                            child.Type = reader.GetString("CHILDTYPE");
                            var childNumber = 1;
                            // TryParse leaves 0 on failure, and 0 is then raised to 1. An empty or
                            // non-numeric CNT, or a stored 0, therefore ends as 1, while "3" stays
                            // 3.
                            int.TryParse(reader.GetString("CNT"), out childNumber);
                            if (childNumber == 0) childNumber = 1;
                            childIdList.Add(child.Id);
                            child.Number = childNumber;
                        }
                        // 親情報追加
                        if (!result.Keys.ToList().Contains(reader.GetString("ID")))
                        {
                            parentModel = new vSDDComponentReferenceInfo();
                            parentModel.Id = reader.GetString("ID");
                            parentModel.Name = reader.GetString("NAME");
                            parentModel.Type = reader.GetString("TYPE");
                            parentModel.Path = totalPath[parentModel.Id];
                            parentModel.Number = 0;
                            // 子供のセット
                            if (child != null) parentModel.AddChild(child);
                            result.Add(parentModel.Id, parentModel);
                        }
                        else
                        {
                            // 子供のセット
                            if (child != null) result[reader.GetString("ID")].AddChild(child);
                        }
                    }
                }
            }
            // Child paths are fetched in the same 1000-id chunks, but only after reading, because
            // the child ids are known only once all rows are seen.
            foreach (List<string> partialList in childIdList.Select((value, index) => new { value, index })
                .GroupBy(x => x.index / 1000)
                .Select(g => g.Select(x => x.value).ToList()).ToList())
            {
                tmpPath = dbComponent.FindComponentPathList(partialList);
                if (totalPath2 == null)
                {
                    totalPath2 = tmpPath;
                }
                else
                {
                    totalPath2 = totalPath2.Concat(tmpPath).ToDictionary(k => k.Key, v => v.Value);
                }
            }

            // Each child id is checked against every parent. Every parent whose GetChild returns a
            // node for that id gets the node's path set.
            foreach (var Id in childIdList)
            {
                foreach (var value in result.Values)
                {
                    var tt = value.GetChild(Id);
                    if (tt != null)
                    {
                        tt.Path = totalPath2[Id];
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 構成参照を読み取ります
        /// </summary>
        /// <param name="startIdAndNumber">構成参照を取得する起点とするドキュメントIDのリスト</param>
        /// <returns>構成参照</returns>
        /// <remarks></remarks>
        public Dictionary<string, vSDDComponentReferenceInfo> LoadComponentReference(Dictionary<string, int> startIdAndNumber)
        {
            // 2000件ずつ取りに行く
            var result = new Dictionary<string, vSDDComponentReferenceInfo>();
            Dictionary<string, int> tmpIdAndNumber = null;

            // Ids are gathered into batches that are loaded as soon as they reach 2000 entries,
            // and the remainder is loaded after the loop; 4500 ids are loaded as 2000, 2000 and
            // 500. Each id's number is passed through to become the Number of its start node.
            foreach (var kvp in startIdAndNumber)
            {
                if (tmpIdAndNumber == null)
                {
                    tmpIdAndNumber = new Dictionary<string, int>();
                }
                tmpIdAndNumber.Add(kvp.Key, kvp.Value);
                if (tmpIdAndNumber.Count >= 2000)
                {
                    var tmpComponentReference = LoadComponentReferenceInner(tmpIdAndNumber);
                    if (tmpComponentReference != null)
                    {
                        foreach (var componentReference in tmpComponentReference)
                        {
                            // Results of all batches are merged into one dictionary keyed by ID1.
                            result.Add(componentReference.Key, componentReference.Value);
                        }
                        tmpIdAndNumber = null;
                    }
                }
            }
            if (tmpIdAndNumber != null && tmpIdAndNumber.Count > 0)
            {
                var tmpComponentReference = LoadComponentReferenceInner(tmpIdAndNumber);
                if (tmpComponentReference != null)
                {
                    foreach (var componentReference in tmpComponentReference)
                    {
                        result.Add(componentReference.Key, componentReference.Value);
                    }
                }
            }

            // The result is always a dictionary, which is empty when no batch produced rows.
            return result;

        }


        #endregion


        // ===========================================================================
        // = Private Methods
        // ===========================================================================

        #region Private Methods

        private Dictionary<string, vSDDComponentReferenceInfo> LoadComponentReferenceInner(Dictionary<string, int> startIdAndNumber)
        {
            // Each row describes one reference chain of up to five levels. It has columns ID1 to
            // ID5 with matching NAME, CNT, TYPE, PARENTID and RelatedID columns, plus ID6 and CNT6
            // when the chain goes on. Nodes are built level by level and hung under the tree of
            // the row's ID1. The result is null when no row passes the exclusion filter.
            IDbComponentReference handler = FuncData.DBManager.GetServerHandlingComponentReference();
            Dictionary<string, vSDDComponentReferenceInfo> componentReference = null;
            using (VSDDDataReader reader = handler.LoadReferenceStructure(startIdAndNumber.Keys.ToList(), this.excludeTypeList))
            {
                Dictionary<string, int> link = null;
                Dictionary<string, string> linkID = null, linkChild = null;

                while (reader.Read())
                {
                    // A row whose first-level type is excluded is skipped entirely, including all
                    // of its deeper levels.
                    if (this.excludeTypeList == null || !this.excludeTypeList.Contains(reader.GetString("TYPE1")))
                    {
                        if (componentReference == null)
                        {
                            componentReference = new Dictionary<string, vSDDComponentReferenceInfo>();
                        }
                        string id1 = reader.GetString("ID1");
                        string childId = null;
                        if (!componentReference.ContainsKey(id1))
                        {
                            // A null placeholder reserves the key. The first node built for this
                            // ID1 replaces it and becomes the root.
                            componentReference.Add(id1, (vSDDComponentReferenceInfo)null);
                        }
                        for (int index = 1; index <= 5; index++)
                        {
                            string idX = reader.GetString(string.Format("ID{0}", index));
                            // Levels stop at the first empty ID, so a three-level chain reads only
                            // ID1 to ID3.
                            if (string.IsNullOrEmpty(idX))
                            {
                                break;
                            }
                            string nameX = reader.GetString(string.Format("NAME{0}", index));
                            // Level 1 takes its number from the caller's dictionary instead of a
                            // CNT column, so the start node carries the caller's count, for
                            // example 0 from the single-id entry point.
                            int cntX = (index == 1) ? startIdAndNumber[idX] : reader.GetInt32(string.Format("CNT{0}", index));
                            string typeX = reader.GetString(string.Format("TYPE{0}", index));
                            if (this.excludeTypeList == null || !this.excludeTypeList.Contains(typeX))
                            {
                                vSDDComponentReferenceInfo node = new vSDDComponentReferenceInfo(Fenvilin.VSDD.Components.Component.GetPublicId(idX), nameX, cntX, typeX, null);
                                if (index > 1)
                                {
                                    node.RelatedId = Fenvilin.VSDD.Components.Component.GetPublicId(reader.GetString(string.Format("RelatedID{0}", index)));
                                }
                                var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                                var parentId = reader.GetString(string.Format("PARENTID{0}", index));
                                string ParentPath = null;
                                // Parent paths are cached in idAndPath. On a miss, an id ending in
                                // "c" is looked up as a component and any other id as a folder.
                                if (idAndPath == null || !idAndPath.ContainsKey(parentId))
                                {
                                    if (parentId.EndsWith("c"))
                                    {
                                        ParentPath = dbComponent.FindComponentPath(parentId);
                                    }
                                    else
                                    { 
                                        ParentPath = FuncData.DBManager.GetServerHandlingFolder().FindFolderPath(parentId);
                                    }
                                    if (idAndPath == null) idAndPath = new Dictionary<string, string>();
                                    idAndPath[parentId] = ParentPath;
                                }
                                else
                                {
                                    ParentPath = idAndPath[parentId];
                                }

                                // The node path is the parent path joined with name, separator and
                                // type. It is cached under the node's own id, so later rows can
                                // reuse it as a parent path.
                                var path = Fenvilin.VSDD.Commons.vSDDPath.Combine(ParentPath, nameX + Fenvilin.VSDD.Commons.vSDDPath.FileTypeSeparatorChar + typeX);
                                if (!idAndPath.ContainsKey(idX))
                                {
                                    idAndPath[idX] = path;
                                }
                                node.Path = path;
                                // Once the root exists, each later node is added under childId,
                                // the previous included level in public form. If a level is
                                // excluded, childId is not advanced, so the next level is passed
                                // the last included one.
                                if (componentReference.ContainsKey(id1) && (componentReference[id1] != null))
                                {
                                    componentReference[id1].AddChild(Fenvilin.VSDD.Components.Component.GetPublicId(childId), node);
                                }
                                else
                                {
                                    componentReference[id1] = node;
                                }
                                childId = idX;
                            }
                        }
                        // A non-empty ID6 means the chain continues past level 5. The continuation
                        // id is recorded with its CNT6 count, the root's public id and the last
                        // included level's public id, so it can be loaded and attached after the
                        // reader loop.
                        string cycleId = reader.GetString("ID6");
                        if (!string.IsNullOrEmpty(cycleId))
                        {
                            if (link == null)
                            {
                                link = new Dictionary<string, int>();
                            }
                            link[cycleId] = reader.GetInt32("CNT6");
                            if (linkID == null)
                            {
                                linkID = new Dictionary<string, string>();
                            }
                            linkID[cycleId] = Fenvilin.VSDD.Components.Component.GetPublicId(id1);
                            if (linkChild == null)
                            {
                                linkChild = new Dictionary<string, string>();
                            }
                            linkChild[cycleId] = Fenvilin.VSDD.Components.Component.GetPublicId(childId);

                        }
                    }
                }
                if (link != null)
                {
                    // The continuations are loaded through the batch method, which may recurse
                    // again for still longer chains, and each returned subtree is attached to its
                    // root under the recorded level. The root id is converted back with GetRealId
                    // because the dictionary is keyed by raw ID1 values.
                    var breakReference = LoadComponentReference(link);
                    foreach (var item in breakReference)
                    {
                        componentReference[Fenvilin.VSDD.Components.Component.GetRealId(linkID[item.Key])].AddChild(linkChild[item.Key], item.Value);
                    }
                }
            }
            return componentReference;
        }

        #endregion
    }
}
