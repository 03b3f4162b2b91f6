/*
 * Renames a set of components to one shared title in two passes. The first pass looks up each
 * path's component id, asks FuncRelatedPart for that id's related id, and collects the related
 * component's path. RemoveAll then drops every collected path from the caller's list, changing
 * that list in place. The second pass renames each remaining path through one FuncRenameComponent.
 * The new name is the title followed by the type separator and the element's type.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Web;

    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Commons;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;

    using log4net;

    /// <summary>部品一括名前変更機能クラスです。</summary>
    public class FuncBulkRenameComponents : BaseFunction
    {
        /// <summary>
        ///     機能のロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     <see cref="FuncBulkRenameComponents" />クラスの初期化を行います
        /// </summary>
        /// <param name="funcData">The function dataStore.</param>
        public FuncBulkRenameComponents(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>部品の名前変更(指定要素全てで名称揃っていない場合はエラー)</summary>
        /// <param name="dummy">コンテキストはまだ基底クラスが未対応のため、お飾り</param>
        /// <param name="elementPaths">名前変更対象の部品要素フルパスリスト</param>
        /// <param name="newTitle">新しい名前</param>
        public void BulkRenameComponents(CommandContext dummy, List<string> elementPaths, string newTitle)
        {
            // A null list is rejected. An empty list passes both checks, and then neither loop
            // does any work.
            if (elementPaths == null)
            {
                throw new ArgumentNullException("elementPaths");
            }

            // Null and empty titles both raise ArgumentNullException, so a blank title never
            // reaches the rename step.
            if (string.IsNullOrEmpty(newTitle))
            {
                throw new ArgumentNullException("newTitle");
            }
            
            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            // 一時的にMDB編集時(新規登録時の同期も)に注意が必要。

            // 関連部品のあるものをあぶりだして、関連部品側は除いて登録する
            List<string> relatedElementPaths = new List<string>();
            // Example: if A and B are related to each other and both are passed in, A is processed
            // first and B is added to the related list. When B's turn comes it is already listed,
            // so its own partner is never looked up. Only B is then removed, and A is the one
            // renamed.
            foreach (string elementPath in elementPaths)
            {
                if (!relatedElementPaths.Contains(elementPath))
                {
                    // id取得
                    string id = dbComponent.FindComponentId(elementPath);
                    // A path with no id found is skipped here, but it stays in the list and is
                    // still passed to the rename loop.
                    if (!string.IsNullOrEmpty(id))
                    {
                        // 関連部品取得(同期なしで)
                        FuncRelatedPart funcGetRelatedPart = new FuncRelatedPart(this.FuncData);
                        // An empty related id means the component has no partner, and nothing is
                        // collected for it.
                        string relatedId = funcGetRelatedPart.GetRelatedID(id);
                        if (!string.IsNullOrEmpty(relatedId))
                        {
                            // 関連部品からパスを取ってくる
                            string strOrgRelatedElementPath = dbComponent.FindComponentPath(relatedId);

                            // 関連部品リストに登録
                            if (!string.IsNullOrEmpty(strOrgRelatedElementPath))
                            {
                                // The list is kept free of duplicates, so a partner named by
                                // several paths is recorded once.
                                if (!relatedElementPaths.Contains(strOrgRelatedElementPath))
                                {
                                    relatedElementPaths.Add(strOrgRelatedElementPath);
                                }
                            }
                        }
                    }
                }
            }

            // 排除！
            elementPaths.RemoveAll(x => relatedElementPaths.Contains(x));

            // By this point elementPaths holds only the paths that were not collected as partners,
            // because RemoveAll above changed the caller's list itself.
            FuncRenameComponent funcRenameComponent = new FuncRenameComponent(this.FuncData);
            
            // 一切の非同期要求がここに無い前提で連続実行。
            foreach (string elementPath in elementPaths)
            {
                // The key carries an empty id and the path, so the element is identified by its
                // path alone.
                IEntityKey elementKey = new EntityKey("", elementPath);
                // If GetElementType returns T, the new name is newTitle, then the separator
                // character, then T.
                string newTitleWithType = newTitle + Fenvilin.VSDD.Commons.vSDDPath.TypeSeparatorChar + vSDDPath.GetElementType(elementPath);

                // The context is passed as null, and the client, user and application names come
                // from FuncData. There is no try block, so an exception stops the loop and leaves
                // the earlier renames in place.
                funcRenameComponent.RenameComponent(null, elementKey, newTitleWithType, this.FuncData.ClientName, this.FuncData.UserName, this.FuncData.ApplicationName, true);
            }
        }
    }
}
