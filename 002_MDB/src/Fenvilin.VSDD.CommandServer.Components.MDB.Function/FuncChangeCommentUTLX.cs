/*
 * Rewrites the comment stored in an element's UTLX file. ChangeCommentUTLX resolves the element
 * path to a component ID and picks where the file lives from the element type: in the component
 * itself for SHEET, or in each program linked to the component for SEM and MOL. ChangeUTLXComment
 * then downloads the UTLX and VCAM files to a temporary folder and lets CamInfoUtil update them.
 * It uploads both back to the vault when that update reports success, and then deletes the
 * temporary folder.
 */
using System;
using System.Collections.Generic;

using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Commons;
using log4net;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// This function changes the comment in the UTLX file of an element.
	/// </summary>
	public class FuncChangeCommentUTLX : BaseFunction
	{
		#region Constructors & Destructors

		/// <summary>
		/// This constructor initializes the object that contains MDB Function Common Settings.
		/// </summary>
        /// <param name="funcData"></param>
        public FuncChangeCommentUTLX(FuncData funcData)
            : base(funcData)
        {
		}

		#endregion

        #region Public Methods
        
		/// <summary>
		/// This method changes the comment in the UTLX file of a designated element.
		/// </summary>
		/// <param name="commandContext"></param>
		/// <param name="elementPath"></param>
			/// <param name="newComment"></param>
			/// <returns></returns>
[MethodImpl(MethodImplOptions.Synchronized)]
		public bool ChangeCommentUTLX(CommandContext commandContext, string elementPath, string newComment)
		{
			//elementPath指定なし
			if (string.IsNullOrEmpty(elementPath))
			{
				return false;
			}

			string id = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(elementPath);

			//非存在チェック
			if (string.IsNullOrEmpty(id))
			{
				return false;
			}

			// The element type is taken from the path itself; the type checks below ignore case.
			string kind = vSDDPath.GetElementType(elementPath);

			if (HasUTLXFileInComponent(kind))
			{
				//Sheet: UTLX file is in the component
				ChangeUTLXCommentInComponent(id, newComment);
			}
			else if (HasUTLXFileInProgram(kind))
			{
				//SEM/MOL: UTLX file is in the programs of the component
				ChangeUTLXCommentInProgram(id, newComment);
			}

			// true means only that the component was found. Other element types do nothing, and
			// update failures are logged rather than returned.
			return true;
		}

		/// <summary>
		/// コンポーネント内にUTLXファイルがあるかどうかの判別を行います。
		/// </summary>
		/// <param name="kind"></param>
		/// <returns>
		/// true: コンポーネント内にUTLXファイルがある
		/// false: コンポーネント内にUTLXファイルがない
		/// </returns>
		private bool HasUTLXFileInComponent(string kind)
		{
			if (string.Compare("SHEET", kind, true) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// プログラム内にUTLXファイルがあるかどうかの判別を行います。
		/// </summary>
		/// <param name="kind"></param>
		/// <returns>
		/// true: プログラム内にUTLXファイルがある
		/// false: プログラム内にUTLXファイルがない
		/// </returns>
		private bool HasUTLXFileInProgram(string kind)
		{
			if (string.Compare("SEM", kind, true) == 0 || string.Compare("MOL", kind, true) == 0)
			{
				return true;
			}

			return false;
		}

		private void ChangeUTLXCommentInComponent(string componentId, string newComment)
		{

			ChangeUTLXComment(componentId, newComment, false);
		}

		private bool ChangeUTLXCommentInProgram(string componentId, string newComment)
		{
			bool ret = true;

			// A null list is treated like a component with no programs.
			List<string> programIds = this.FuncData.DBManager.GetServerHandlingToolSetup().SelectProgramIdsFromComponentID(componentId);

			if (programIds != null)
			{
				foreach (string programId in programIds)
				{
					// Each program's files are updated independently; a failure in one is logged
					// and the loop goes on to the next.
					ChangeUTLXComment(programId, newComment, true);
				}
			}

			return ret;
		}

		private void ChangeUTLXComment(string componentId, string newComment, bool isProgramId)
		{
			string realId = string.Empty;
			string folderParentPath = string.Empty;
			// Only component files need the element path and its parent folder for the vault
			// calls; program files are addressed by program ID alone.
			if (!isProgramId)
			{
				//現在のPathの取得
				realId = this.FuncData.DBManager.GetServerHandlingComponent().FindComponentPath(componentId);
				//現在のPathの親パスの取得
				folderParentPath = vSDDPath.GetParentFolderPath(realId);
			}

			//Documentの情報取得
			List<Dictionary<string, object>> dlist = this.FuncData.DBManager.GetServerHandlingDocument().GetDocuments(componentId);

			string utlxFileName = string.Empty;
			string utlxFileTypeNo = string.Empty;
			string camFileName = string.Empty;
			string camFileTypeNo = string.Empty;


			foreach (Dictionary<string, object> data in dlist)
			{
				// If several documents share an extension, the last one listed is used.
				string fileName = (string)data["Name"];
				string extension = System.IO.Path.GetExtension(fileName);
				// Drops the leading dot, so ".UTLX" becomes "UTLX"; a name without an extension
				// gives an empty string.
				extension = extension.Length > 0 ? extension.Substring(1, extension.Length - 1) : extension;
				if (string.Compare(extension, "UTLX", true) == 0)
				{
					utlxFileName = fileName;
					utlxFileTypeNo = (string)data["Type"];
				}
				else if (string.Compare(extension, "VCAM", true) == 0)
				{
					camFileName = fileName;
					camFileTypeNo = (string)data["Type"];
				}
			}

			// Both files are needed because the update call below takes both paths; if either is
			// missing, nothing is changed.
			if (string.IsNullOrEmpty(utlxFileName) || string.IsNullOrEmpty(camFileName))
			{
				//UTLXファイル、CAMファイルどちらかがない
				return;
			}

			string tempPath = System.IO.Path.GetTempPath();
			// A random subfolder name keeps separate runs from sharing the same files.
			tempPath = System.IO.Path.Combine(tempPath, System.IO.Path.GetRandomFileName());

			try
			{
				string utlxTempFullPath = string.Empty;
				string camTempFullPath = string.Empty;

				//TempPath + RandomフォルダPathに対してフォルダーが存在する場合、フォルダー削除する
				if (System.IO.Directory.Exists(tempPath))
				{
					// Clears any leftover folder with the same name so the downloads start from
					// empty.
					System.IO.Directory.Delete(tempPath, true);
				}
				//Tempパスを作成
				System.IO.Directory.CreateDirectory(tempPath);

				VaultOperator vaultOperator = this.FuncData.VaultOperator;
				//Tempパスに対してUTLXファイルを取得
				utlxTempFullPath = System.IO.Path.Combine(tempPath, utlxFileName);
				camTempFullPath = System.IO.Path.Combine(tempPath, camFileName);

				if (!isProgramId)
				{
					vaultOperator.GetFile(realId, utlxFileName, utlxFileTypeNo, utlxTempFullPath);
					vaultOperator.GetFile(realId, camFileName, camFileTypeNo, camTempFullPath);
				}
				else
				{
					vaultOperator.GetProgramFile(componentId, utlxFileName, utlxFileTypeNo, utlxTempFullPath);
					vaultOperator.GetProgramFile(componentId, camFileName, camFileTypeNo, camTempFullPath);
				}

				//UTLXファイルを更新
				if (Fenvilin.VSDD.CommandServer.Persistences.CamInfoUtil.DoSheetCommentUpdate(newComment, camTempFullPath, utlxTempFullPath))
				{
					//更新したファイルを保管庫に保存
					if (!isProgramId)
					{
						vaultOperator.AddFile(folderParentPath, realId, utlxFileName, utlxFileTypeNo, utlxTempFullPath);
						vaultOperator.AddFile(folderParentPath, realId, camFileName, camFileTypeNo, camTempFullPath);
					}
					else
					{
						vaultOperator.AddProgramFile(componentId, utlxFileName, utlxFileTypeNo, utlxTempFullPath);
						vaultOperator.AddProgramFile(componentId, camFileName, camFileTypeNo, camTempFullPath);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from download, update or upload stop the work for this ID and are
				// logged, not rethrown.
				logger.Error("Failed to change the UTLX comment.", ex);
				return;
			}
			finally
			{
				// Cleanup errors are ignored so they cannot replace the outcome above.
				try
				{
					//作成したTempPath + Randomフォルダを削除
					if (System.IO.Directory.Exists(tempPath))
					{
						System.IO.Directory.Delete(tempPath, true);
					}
				}
				catch
				{
				}
			}
		}

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
	}
}
