/*
 * Works out which path to aggregate when the BMF of an edited part is opened. The public method
 * converts a public ID to the internal one, loads the part's start-up info through the component
 * handler, and passes the reader to the private overload. The overload picks a path from each
 * row's type, parent, related ID and IGA flag, and disposes the reader. When several rows come
 * back the last row's path wins, and no rows give null.
 */
using System;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetTargePathForProductionDesigner : BaseFunction
    {
        public FuncGetTargePathForProductionDesigner(FuncData funcData) : base(funcData)
        {
        }

        #region 概要
        /// <summary>
        /// 編集部品のBMFを開くためにどのフォルダを集計処理するかのPathを取得する
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="componentId"></param>
        /// <returns></returns>
        #endregion
        public string GetTargePathForProductionDesigner(CommandContext ctx, string componentId)
        {

            string result = string.Empty;

            // もし公開IDであったら内部IDに変換
            string realId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);


            // 開きたい部品情報を取ってくる
            var info = GetPartInfo(realId);

            // A null reader yields the empty string, while a non-null reader with no rows yields
            // null from the overload.
            if (info != null)
            {
                // その部品情報から開く対象のPathを取ってくる
                result = GetTargePathForProductionDesigner(info);
            }

            return result;
        }

        private VSDDDataReader GetPartInfo(string componentId)
        {
            return ((IDbComponent)DBManager.GetServerHandling("Component"))
                .GetThePartInfoForStartingProductionDesigner(componentId);
        }

        private string GetTargePathForProductionDesigner(VSDDDataReader reader)
        {
            var hF = (IDbComponent)DBManager.GetServerHandling("Component");

            string path = null;

            // The overload takes ownership of the reader passed in and disposes it here.
            using (reader) {
                while( reader.Read()) 
                {
                    var compId = reader.GetString("ComponentID");
                    var componentType = reader.GetString("Type");
                    var withIGA = reader.GetString("WithIGA");
                    var relatedId = reader.GetString("RelatedID");//Amncファイル　参照部品のパス配下を集計したいため部品情報を取得
                    var parentId = reader.GetString("ParentComponentID");

                    // Sub-types are opened through their parent component when one is recorded,
                    // and otherwise through themselves.
                    if (vSDDPath.IsSubType(componentType)) 
                    {
                        // 部品の場合
                        string targetId = null;
                        if (!string.IsNullOrEmpty(parentId)) 
                        {
                            // 親部品がある場合は親部品を開きたい
                            targetId = parentId;
                        } 
                        else 
                        {
                            // 無い場合は対象の部品を開ければok
                            targetId = compId;
                        }

                        path = hF.FindComponentPath(targetId);
                    } 
                    else if ("ASSY".Equals(componentType) || 
                        "SM".Equals(componentType))
                    {
                        // ASSYとSM
                        path = hF.FindComponentPath(compId);
                    }
                    else if ("SDD".Equals(componentType))
                    {
                        // その部品がSDD
                        if (!string.IsNullOrEmpty(relatedId))
                        {
                            // Amnc部品データの場合
                            // 参照先の情報は、関連ID（RelatedID）を元に参照先の部品をパスを取り出して取得している
                            string refPath = hF.FindComponentPath(relatedId);
                            // For an SDD row with a RelatedID, the referenced component's path is
                            // used. A top-level reference is taken as is, and a nested one is
                            // replaced by its parent path.
                            if (vSDDPath.IsTopComponent(refPath)) {
                                // 直下ならそれでok
                                path = refPath;
                            } else {
                                // そうでないなら親を入れる
                                path = Fenvilin.VSDD.Commons.vSDDPath.GetParentPath(refPath);
                            }
                        } 
                        else if ("1".Equals(withIGA))
                        {
                            // IGA
                            path = hF.FindComponentPath(compId);
                        }
                        else
                        {
                            // An SDD with neither a related ID nor WithIGA equal to "1" has no
                            // target and yields an empty string; with WithIGA "1", the row's own
                            // component path is used.
                            path = string.Empty;
                        }

                    }
                    else 
                    {
                        // Any type other than the sub-types, ASSY, SM and SDD yields an empty
                        // string.
                        path = string.Empty;
                    }

                }
            }
            return path;
        }

    }
}
