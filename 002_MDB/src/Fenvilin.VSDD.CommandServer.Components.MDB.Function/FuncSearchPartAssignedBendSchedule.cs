/*
 * Given element paths, collects each component's ID plus its related components, then returns the
 * distinct paths of those components that have part assignments in schedule data. Paths whose
 * element type is "ASSY" are expanded to their children and the children's related components
 * through FuncRelatedPart. Other paths add at most one related component. dicComponents records
 * the path of each collected ID so that schedule rows can be mapped back to paths. The search
 * method is synchronized, so concurrent calls on one instance run one at a time.
 */
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// クラス名(Class name)     ：FuncSearchPartAssignedBendSchedule クラス
    ///                                                                               <br />
    /// 機能概要(Functional overview) ：FuncSearchPartAssignedBendScheduleクラスの定義<br />
    /// </summary>
    public class FuncSearchPartAssignedBendSchedule : BaseFunction
    {
        #region 定数
        /// <summary>
        /// logger
        /// </summary>
        private static readonly log4net.ILog log
          = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        #region 変数

        #endregion
        #region プロパティ

        #endregion
        #region 初期化・終了処理

        /// <summary>
        /// FuncSearchPartAssignedBendScheduleコンストラクター
        /// </summary>
        /// <param name="funcData">データストア</param>
        public FuncSearchPartAssignedBendSchedule(Function.DataStore.FuncData funcData)

            : base(funcData)
        {
        }

        #endregion
        #region パブリックメソッド

        /// <summary>
        /// For an instance method, Synchronized locks the instance, so calls sharing this object
        /// are serialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public System.Collections.Generic.IList<string> SearchPartAssignedBendSchedule(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, System.Collections.Generic.List<string> elementPathList)
        {
            log.Info("START");

            // componentIdList may hold the same ID more than once when components are reached
            // along several paths.
            System.Collections.Generic.IList<string> componentIdList = new System.Collections.Generic.List<string>();
            System.Collections.Generic.IList<string> primarySchedulChildren = new System.Collections.Generic.List<string>();
            // Maps component ID to element path; the first path recorded for an ID is kept.
            System.Collections.Generic.IDictionary<string, string> dicComponents = new System.Collections.Generic.Dictionary<string, string>();

            // A null or empty list returns an empty result without touching the database.
            if (elementPathList == null) {
                return primarySchedulChildren;
            }

            if (elementPathList.Count == 0) {
                return primarySchedulChildren;
            }

            DBHandling.IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();

            foreach (string elementPath in elementPathList) {
                // Looks the component up by path with an empty entity key.
                string componentId = dbComponent.FindComponentId(Fenvilin.VSDD.Components.Persistences.EntityKey.Empty, elementPath, false);

                componentIdList.Add(componentId);

                DicComponentAdd(componentId, elementPath, ref dicComponents);

                FuncRelatedPart funcRelatedPart = new FuncRelatedPart(FuncData);

                // The element type is compared case-insensitively, so "assy" also counts as an
                // assembly.
                if (string.Compare(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath), "ASSY", true) == 0) {
                    System.Collections.Generic.IList<string> childAndChildRelateds = funcRelatedPart.GetChildAndChildRelatedComponentId(componentId);

                    foreach (string childAndChildRelated in childAndChildRelateds) {
                        string childAndChildRelatedPath = dbComponent.FindComponentPath(childAndChildRelated);

                        componentIdList.Add(childAndChildRelated);

                        DicComponentAdd(childAndChildRelated, childAndChildRelatedPath, ref dicComponents);
                    }//Fend

                    // Assembly paths skip the single related-component lookup below.
                    continue;
                }//Fend

                string relatedId = funcRelatedPart.GetRelatedID(componentId);

                // A non-assembly path without a related component contributes only its own ID.
                if (string.IsNullOrEmpty(relatedId)) {
                    continue;
                }//Fend

                string relatedPath = dbComponent.FindComponentPath(relatedId);

                componentIdList.Add(relatedId);

                DicComponentAdd(relatedId, relatedPath, ref dicComponents);
            }//Fend

            // Turns the ID list into one or more ID-list strings, each used for a separate query
            // below.
            System.Collections.Generic.List<string> componentIdListStr = MDB.Common.DBHandlingUtil.makeIDListStrSeparate(componentIdList);

            DBHandling.IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();

            foreach (string componentIds in componentIdListStr) {
                using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader vsddDataReader = dbScheduleData.SearchPartAssigned(componentIds)) {
                    while (vsddDataReader.Read()) {
                        string componentId = vsddDataReader.GetString("ComponentID");
                        // Each returned ComponentID is mapped back to its path through the
                        // dictionary built above.
                        string elementPath = dicComponents[componentId];

                        // The result holds each path once, in the order it was first returned.
                        if (primarySchedulChildren.Contains(elementPath)) {
                            continue;
                        }//Fend

                        primarySchedulChildren.Add(elementPath);
                    }//Wend
                }
            }//Fend

            return primarySchedulChildren;
        }
        #endregion
        #region プライベートメソッド
        private void DicComponentAdd(string componentId, string elementPath, ref System.Collections.Generic.IDictionary<string, string> dicComponents)
        {
            // An ID that is already present keeps its first path; Add would otherwise throw on the
            // duplicate key.
            if (dicComponents.ContainsKey(componentId)) {
                return;
            }//Fend

            dicComponents.Add(componentId, elementPath);
        }

        #endregion
    }
}
