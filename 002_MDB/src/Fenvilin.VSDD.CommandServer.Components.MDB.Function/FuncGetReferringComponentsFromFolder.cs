/*
 * Returns, for every component under a folder (and optionally its subfolders), the list of
 * components that refer to it. The folder key is resolved to an ID the same way as in
 * FuncGetReferredComponentsInFolder: a key without a handle is looked up by path. The collected
 * component IDs are then handed to FuncGetReferringComponentsFromReferencedIds, and its
 * dictionary, keyed by public component ID, is returned as is. The overload taking a
 * CommandContext ignores it and forwards.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// フォルダ参照関係のコンポーネント取得（ServiceContext）
	/// </summary>
	public class FuncGetReferringComponentsFromFolder : BaseFunction
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetReferringComponentsFromFolder(FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
		/// ディレクトリ以下のコンポーネント一覧から参照しているコンポーネント一覧を取得（TranMain.exeインスタンスからの呼出しが対象）
		/// </summary>
		/// <param name="dmy">FormManipulate.exeの実行を判別するためのダミー引数</param>
		/// <param name="folderKey">Key of the folder</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <returns>List of referring component</returns>
        public IDictionary<string,IList<Component>> GetReferringComponentsFromFolder(CommandContext dmy, IEntityKey folderKey, bool includeSubFolder)
		{
            // The dmy argument is not used; the call forwards to the context-free overload.
            return GetReferringComponentsFromFolder(folderKey, includeSubFolder);
		}

		/// <summary>
		/// ディレクトリ以下のコンポーネント一覧から参照しているコンポーネント一覧を取得（FormManipulate.exe及びTranMain.exeインスタンスからの呼出しが対象）
		/// </summary>
		/// <param name="folderKey">フォルダIDもしくはパス</param>
        /// <param name="includeSubFolder">検索対象にサブフォルダを含む場合はtrue</param>
        /// <returns>List of referring component</returns>
        public IDictionary<string, IList<Component>> GetReferringComponentsFromFolder(IEntityKey folderKey, bool includeSubFolder)
		{
            // キーをパスからIDに解決する場合
            string folderId = folderKey.Handle;
            // A null Handle means the key carries only a path, which CheckExisting turns into a
            // folder ID through its out parameter.
            if (folderId == null)
            {
                // パスからIDに解決する
                ComCheckExisting funcComCheckExisting = new ComCheckExisting(FuncData);
                string dmyType = null;
                if (!funcComCheckExisting.CheckExisting(null, "Folder", folderKey.Handle, folderKey.Path, out folderId, out dmyType))
                {
                    // Thrown with the unresolved path when no folder exists at it.
                    throw new System.ArgumentException(string.Format("folder path not exist: {0}", folderKey.Path));
                }
            }

			// ディレクトリ以下のコンポーネント一覧取得
            IList<string> componentIds = GetComponentIdsFromFolder(Folder.GetRealId(folderId), includeSubFolder);
			// A null ID list from the folder lookup comes back as a null result rather than an
			// empty dictionary.
			if (componentIds == null)
			{
				return null;
			}

			// 参照先コンポーネント一覧からコンポーネント一覧（参照元）取得
			FuncGetReferringComponentsFromReferencedIds funcGetReferringComponentsFromReferencedIds = new FuncGetReferringComponentsFromReferencedIds(FuncData);
			// The single-argument overload is used, so withOutRecycleFlg is false for this lookup.
			return funcGetReferringComponentsFromReferencedIds.GetReferringComponentsFromReferencedIds(componentIds);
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
            // The list from FuncGetComponentIdsFromFrolder, including null, is returned unchanged.
            return funcGetComponentIdsFromFrolder.GetComponentIdsFromFolder(folderId, includeSubFolder);
		}
		#endregion
	}
}
