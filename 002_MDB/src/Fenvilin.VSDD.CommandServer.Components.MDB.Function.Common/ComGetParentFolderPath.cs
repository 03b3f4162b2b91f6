/*
 * Finds the folder that holds a component element by walking up its path until a prefix resolves
 * to a folder id. The one-argument overload starts from the parent of elementPath. The
 * two-argument overload with includeOwn true starts from elementPath itself. Each step asks the
 * folder handler for an id and stops at the first hit.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Reflection;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]親フォルダパスの取得
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/02/23</para>
	/// </remarks>
	///
	internal class ComGetParentFolderPath : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComGetParentFolderPath(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// コンポーネント要素が所属するフォルダパスを取得します。

		/// </summary>
		/// <param name="elementPath">コンポーネント要素のパス</param>
		/// <returns>親フォルダのパスを返す</returns>
		///
		internal string GetParentFolderPath(string elementPath)
		{
			return GetParentFolderPath(elementPath, false);
		}

		/// <summary>
		/// コンポーネント要素が所属するフォルダパスを取得します。

		/// </summary>
		/// <param name="elementPath">コンポーネント要素のパス</param>
		/// <param name="includeOwn">フォルダの検索対象に自身を含める</param>
		/// <returns>親フォルダのパスを返す</returns>
		///
		internal string GetParentFolderPath(string elementPath, bool includeOwn)
		{
			IDbFolder dbf = this.DBManager.GetServerHandlingFolder();

			string folderPath = string.Empty;
			if (includeOwn)
			{
				folderPath = elementPath;
			}
			else
			{
				folderPath = vSDDPath.GetParentPath(elementPath);
			}

			// An empty path gets an empty element type, so GetElementType is never called with an
			// empty string.
			string elementType = folderPath.Length == 0 ? string.Empty : vSDDPath.GetElementType(folderPath);

			// The walk runs only while the current path has a non-empty element type; a starting
			// path whose element type is empty is returned with no folder lookup.
			if (elementType.Length > 0)
			{
				do
				{
					string folderId = dbf.FindFolderId(folderPath);
					// A non-empty folder id ends the walk with the current path as the result.
					if (!String.IsNullOrEmpty(folderId))
					{
						break;
					}
					// If no folder id turns up, the loop ends when the path runs out or loses its
					// element type, and the path where it stopped, possibly empty, is returned.
					folderPath = vSDDPath.GetParentPath(folderPath);
					elementType = folderPath.Length == 0 ? string.Empty : vSDDPath.GetElementType(folderPath);
				}
				while (elementType.Length > 0);
			}
			return folderPath;
		}
	}
}
