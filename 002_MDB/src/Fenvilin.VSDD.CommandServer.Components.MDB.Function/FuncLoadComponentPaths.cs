/*
 * Returns a map from handle to path for the components under an element, which may be a folder or
 * a component. The element key is completed in place. A root handle skips resolution, an empty
 * handle is resolved by path as a folder first and then as a component, and a given handle ending
 * in c counts as a component. The base folder is the parent folder for a component or the element
 * itself for a folder. A recursive folder map is built from it, then the component map, whose
 * order is copied into the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function Load Component Paths.
    /// </summary>
    public class FuncLoadComponentPaths : BaseFunction
    {
        #region コンストラクタ

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncLoadComponentPaths"/> class.
        /// </summary>
        public FuncLoadComponentPaths(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #endregion コンストラクタ

        #region ILoadComponentPaths メンバ

        /// <summary>
        /// <para>指定された要素直下のモデルパスを取り出す。Keyがハンドラ。値がパス。</para>
        /// <para>指定したオブジェクトはIEntityKey。</para>
        /// <para>格納形式はrecursiveによって変わる。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDictionary<string, object> LoadComponentPaths(
                  CommandContext commandContext
                , IEntityKey elementKey
                , bool recursive
            )
        {
            if (elementKey == null)
            {
                throw new ArgumentNullException("elementKey");
            }
            try
            {
                logger.Debug("Before LoadComponentPaths();");

                IDbFolder folderModel = this.FuncData.DBManager.GetServerHandlingFolder();
                IDbComponent componentModel = this.FuncData.DBManager.GetServerHandlingComponent();

                bool isComponent = false;
                // A root-folder handle bypasses resolution, leaving isComponent false and the
                // key's path as supplied.
                if (elementKey != null && !IdUtil.IsRootFolderId(elementKey.Handle))
                {
                    if (string.IsNullOrEmpty(elementKey.Handle))
                    {
                        string path = elementKey.Path;
                        string id;
                        // An empty path selects the root folder, which is then stored as the key's
                        // handle.
                        if (string.IsNullOrEmpty(path))
                        {
                            // パスが空文字。何に関する操作かわからないのでルートフォルダを登録する。
                            id = IdUtil.RootFolderId;
                            isComponent = false;
                        }
                        else
                        {
                            // パスからフォルダIDを抽出
                            id = folderModel.FindFolderId(path);
                            // A path that matches no folder is retried as a component path; if
                            // that also fails, NotFoundIdFromPathException is thrown.
                            isComponent = string.IsNullOrEmpty(id);
                        }

                        // パスがフォルダなのに見つからない場合、パスはモデルか
                        if (isComponent)
                        {
                            elementKey.Handle = componentModel.FindComponentId(path);
                            if (string.IsNullOrEmpty(elementKey.Handle))
                            {
                                throw new NotFoundIdFromPathException(elementKey.ToString(), "component is not found.");
                            }

                        }
                        else
                        {
                            elementKey.Handle = id;
                            if (elementKey.Handle == null)
                            {
                                throw new NotFoundIdFromPathException(elementKey.ToString(), "folder is not found.");
                            }
                        }
                    }
                    else
                    {
                        // The kind is read from the last character of the handle: c means
                        // component, anything else folder.
                        string id = elementKey.Handle;
                        // IDの末尾がcはモデル
                        isComponent = ("c" == id[id.Length - 1].ToString());
                        // The path is looked up only when it is null; an empty string supplied by
                        // the caller is kept.
                        if (elementKey.Path == null)
                        {
                            if (isComponent)
                            {
                                elementKey.Path = componentModel.FindComponentPath(id);
                            }
                            else
                            {
                                elementKey.Path = folderModel.FindFolderPath(id);
                            }
                        }
                    }
                }

                string path2;
                // For a component, the folder map starts at the folder containing it; for a
                // folder, it starts at the folder itself.
                if (isComponent)
                {
                    ComGetParentFolderPath comGetParentFolderPath = new ComGetParentFolderPath(this.FuncData);
                    path2 = comGetParentFolderPath.GetParentFolderPath(elementKey.Path);
                }
                else
                {
                    path2 = elementKey.Path;
                }

                // The base folder key pairs path2 with its folder ID as found by path.
                IEntityKey elementKeyEntity = new EntityKey(folderModel.FindFolderId(path2), path2);
                // The folder map is always built recursively and without components; the same two
                // constants are passed again to the component map.
                const bool RecursiveFolder = true;
                const bool IsWithComponent = false;

                // パス解決等。
                ComBuildFolderPathMap comBuildFolderPathMap = new ComBuildFolderPathMap(this.FuncData);
                var oref = comBuildFolderPathMap.BuildFolderPathMap(RecursiveFolder, elementKeyEntity, IsWithComponent);

                IEntityKey queryElementKey;

                // A component query targets the element key itself; a folder query passes
                // EntityKey.Empty, with isWithFolder set to true.
                if (isComponent)
                {
                    queryElementKey = elementKey;
                }
                else
                {
                    queryElementKey = EntityKey.Empty;
                }
                // recursive is forwarded as includeTop; isWithFolder is the inverse of
                // isComponent.
                bool includeTop = recursive;
                bool isWithFolder = !isComponent;

                ComBuildComponentPathMap comBuildComponentPathMap = new ComBuildComponentPathMap(this.FuncData);
                IOrderedDictionary bufferOPathMap = comBuildComponentPathMap.BuildComponentPathMap(queryElementKey, isWithFolder, includeTop, elementKeyEntity, RecursiveFolder, IsWithComponent, oref);
                // Copying walks the ordered keys as strings, so the result's entries are added in
                // the builder's order. A non-string key would throw InvalidCastException in the
                // foreach.
                var map = new Dictionary<string, object>(bufferOPathMap.Count);
                foreach (string k in bufferOPathMap.Keys)
                {
                    map.Add(k, bufferOPathMap[k]);
                }

                return map;
            }
            finally
            {
                // Logged in finally, so it is written even when resolution throws.
                logger.Debug("After LoadComponentPaths();");
            }
		}

		#endregion ILoadComponentPaths メンバ

		#region クラス変数

		/// <summary>
		/// Logger static instance.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#endregion クラス変数
	}
}
