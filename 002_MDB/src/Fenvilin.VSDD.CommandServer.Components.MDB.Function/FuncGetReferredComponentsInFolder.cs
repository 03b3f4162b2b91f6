/*
 * Finds the components inside a folder that other components refer to, optionally keeping only
 * those referred to from outside the folder. The four-parameter overload without a CommandContext
 * does the work. It resolves the folder key to an ID, collects the component IDs under the folder
 * through FuncGetComponentIdsFromFrolder, and asks FuncGetReferringComponentsFromReferencedIds for
 * the referrers of each one. It then keeps the IDs that have at least one qualifying referrer and
 * loads them with FuncLoadComponentsById. The other overloads only forward to it: those taking a
 * CommandContext ignore that argument, and those without withOutRecycleFlg pass false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using log4net;
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// フォルダ参照関係のコンポーネント取得（ServiceContext）
	/// </summary>
	public class FuncGetReferredComponentsInFolder : BaseFunction
	{

        /// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetReferredComponentsInFolder(FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
        /// ディレクトリ以下のコンポーネント一覧から参照されているコンポーネント一覧を取得（削除済を除く）
        /// TranMain.exeインスタンスからの呼出しが対象
		/// </summary>
		/// <param name="dmy">CommandContext</param>
		/// <param name="folderKey">Key of the folder</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <param name="includeReferredBySameFolder">同じフォルダ以下のコンポーネントから参照されているかどうか</param>
        /// <returns>List of referred component</returns>
		public IList<Component> GetReferredComponentsInFolder(CommandContext dmy, IEntityKey folderKey, bool includeSubFolder, bool includeReferredBySameFolder)
		{
            // The CommandContext argument is not used; the call forwards with withOutRecycleFlg
            // set to false.
            return GetReferredComponentsInFolder(folderKey, includeSubFolder, includeReferredBySameFolder, false);
        }

        /// <summary>
        /// ディレクトリ以下のコンポーネント一覧から参照されているコンポーネント一覧を取得
        /// TranMain.exeインスタンスからの呼出しが対象
        /// </summary>
        /// <param name="dmy">CommandContext</param>
        /// <param name="folderKey">Key of the folder</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <param name="includeReferredBySameFolder">同じフォルダ以下のコンポーネントから参照されているかどうか</param>
        /// <param name="withOutRecycleFlg">削除済みを結果から除外する場合はtrue</param>
        /// <returns>List of referred component</returns>
        public IList<Component> GetReferredComponentsInFolder(CommandContext dmy, IEntityKey folderKey, bool includeSubFolder, bool includeReferredBySameFolder, bool withOutRecycleFlg)
        {
            // The CommandContext argument is not used; every flag is passed through unchanged.
            return GetReferredComponentsInFolder(folderKey, includeSubFolder, includeReferredBySameFolder, withOutRecycleFlg);
        }

		/// <summary>
		/// ディレクトリ以下のコンポーネント一覧から参照されているコンポーネント一覧を取得（削除済みを除く）
		/// </summary>
		/// <param name="folderKey">フォルダIDもしくはパス</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <param name="includeReferredBySameFolder">同じフォルダ以下のコンポーネントから参照されているかどうか</param>
        /// <returns>List of referred component</returns>
		public IList<Component> GetReferredComponentsInFolder(IEntityKey folderKey, bool includeSubFolder, bool includeReferredBySameFolder)
		{
            // Same as the five-argument form without a context, with withOutRecycleFlg fixed to
            // false.
            return GetReferredComponentsInFolder(folderKey, includeSubFolder, includeReferredBySameFolder, false);
        }

        /// <summary>
        /// ディレクトリ以下のコンポーネント一覧から参照されているコンポーネント一覧を取得
        /// </summary>
        /// <param name="folderKey">フォルダIDもしくはパス</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <param name="includeReferredBySameFolder">同じフォルダ以下のコンポーネントから参照されているかどうか</param>
        /// <param name="withOutRecycleFlg">削除済みを結果から除外する場合はtrue</param>
        /// <returns>List of referred component</returns>
        public IList<Component> GetReferredComponentsInFolder(IEntityKey folderKey, bool includeSubFolder, bool includeReferredBySameFolder, bool withOutRecycleFlg)
        {
            // Checked first because the key's Handle and Path are read below.
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            // キーをパスからIDに解決する場合
            string folderId = folderKey.Handle;
            // A key without a handle is treated as a path-only key, and CheckExisting resolves its
            // "Folder" path into folderId through the out parameter.
            if (folderId == null)
            {
                // パスからIDに解決する
                ComCheckExisting funcComCheckExisting = new ComCheckExisting(FuncData);
                // Receives the resolved type from CheckExisting, which is then discarded.
                string dmyType = null;
                if (!funcComCheckExisting.CheckExisting(null, "Folder", folderKey.Handle, folderKey.Path, out folderId, out dmyType))
                {
                    // Thrown when the path does not resolve to a folder, so the caller sees the
                    // path that failed.
                    throw new System.ArgumentException(string.Format("folder path not exist: {0}", folderKey.Path));
                }
            }

            // ディレクトリ以下のコンポーネント一覧を取得
            IList<string> componentIds = GetComponentIdsFromFolder(Folder.GetRealId(folderId), includeSubFolder);
            // A null list from the folder lookup is returned as null rather than as an empty list.
            if (componentIds == null)
            {
                return null;
            }

            // 参照先コンポーネント一覧からコンポーネント一覧（参照元）取得
            FuncGetReferringComponentsFromReferencedIds funcGetReferringComponentsFromReferencedIds = new FuncGetReferringComponentsFromReferencedIds(FuncData);
            // Keys are the public IDs of the folder's components, and each value is the list of
            // components that refer to it, or null when nothing does.
            IDictionary<string, IList<Component>> referringComponentsFromReferencedIds = funcGetReferringComponentsFromReferencedIds.GetReferringComponentsFromReferencedIds(componentIds, withOutRecycleFlg);

            // 対象の参照元を持つコンポーネントのIDを抽出
            IList<string> componentIdList = null;
            // Entries with a null value have no referrer at all, so they are never added.
            foreach (var refedComponentsInfo in referringComponentsFromReferencedIds)
            {
                // Only entries that have referrers are checked against the folder filter below.
                if (refedComponentsInfo.Value != null)
                {
                    bool exists = false;
                    foreach (var refingComponent in refedComponentsInfo.Value)
                    {
                        // With includeReferredBySameFolder true, any referrer qualifies. Otherwise
                        // a referrer counts only if its path is not inside folderKey.Path or its
                        // subfolders. For folder /A, component /A/x referred to by /A/B/y and
                        // /C/z, the first referrer is skipped, /C/z qualifies, and x is kept.
                        if (includeReferredBySameFolder || !vSDDPath.isIncludeInTheFolderOrSubFolder(refingComponent.Path, false, folderKey.Path))
                        {
                            exists = true;
                            // One qualifying referrer is enough, so the scan of this entry stops
                            // here.
                            break;
                        }
                    }
                    if (exists)
                    {
                        // 一覧追加
                        if (componentIdList == null)
                        {
                            // The list is created lazily, so it stays null when no component
                            // qualifies.
                            componentIdList = new List<string>();
                        }
                        // Dictionary keys are public IDs, so they are turned back into real IDs
                        // before loading.
                        componentIdList.Add(Component.GetRealId(refedComponentsInfo.Key));
                    }
                }
            }

            // 抽出したIDのコンポーネントを読み込む
            FuncLoadComponentsById resultFuncLoadComponentsById = new FuncLoadComponentsById(FuncData);
            // componentIdList is still null here when no component qualified, and it is passed on
            // as it is.
            return resultFuncLoadComponentsById.LoadComponentsById(null, componentIdList);
        }

		#region ディレクトリ以下のコンポーネント取得（プライベート関数）
		/// <summary>
		/// ディレクトリ以下のコンポーネント取得（プライベート関数）
		/// </summary>
		/// <param name="folderId">フォルダID</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
		/// <returns>フォルダ配下のコンポーネントID一覧</returns>
		private IList<string> GetComponentIdsFromFolder(string folderId, bool includeSubFolder)
		{
            // ディレクトリ以下のコンポーネント一覧を取得
            FuncGetComponentIdsFromFrolder funcGetComponentIdsFromFrolder = new FuncGetComponentIdsFromFrolder(FuncData);
			// The result of the folder lookup, including null, is returned unchanged.
			return funcGetComponentIdsFromFrolder.GetComponentIdsFromFolder(folderId, includeSubFolder);
        }
		#endregion
	}
}
