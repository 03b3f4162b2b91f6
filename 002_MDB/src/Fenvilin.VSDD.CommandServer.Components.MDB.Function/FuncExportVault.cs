/*
 * Backs up a vault element into a working folder, then backs up its child components recursively
 * and finally its related part. If the key has no path, ExportVault fills it in from the server
 * database component, then exports the element itself. It loads the element's component reference
 * to walk the child components and exports each child that CheckExisting finds into its own
 * subfolder by calling itself. It then exports the related part's vault into a folder named after
 * that part. Exceptions from any step propagate; only the log lines always run.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// <para>Klasse-ID: Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncExportVault</para>
	/// <para>Name-ID: exp001</para>
	/// <para>[説明] ファイルをバックアップする</para>
	/// <para>[標準バージョン] 1.0.0</para>
	/// </summary>
	public class FuncExportVault : BaseFunction
	{
		#region field
		private bool isDebug;
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region constructor

		/// <summary>
		/// Constractor
		/// </summary>
		/// <param name="funcData">FuncData</param>
		public FuncExportVault(DataStore.FuncData funcData)
		  : base(funcData)
		{
		}

		#endregion

		#region Method
		/// <summary>
		/// Vaultをバックアップする
		/// </summary>
		/// <param name="elementKey">Vault Key</param>
		/// <param name="destinationPath">作業フォルダのパス</param>
		public void ExportVault(IEntityKey elementKey, string destinationPath)
		{
			try
			{
				logger.Debug("Before ExportVault();");

				if (elementKey == null)
				{
					throw new ArgumentNullException("elementKey");
				}

				// Vaultのパスを取得する
				if (elementKey.Path == null)
				{
					IDbComponent dbComponent = DBManager.GetServerHandlingComponent();

					elementKey.Path = dbComponent.FindComponentPath(elementKey.Handle);
				}

				VaultOperator opr = FuncData.VaultOperator;

			   // ベースコンポネントをバックアップする
			   opr.ExportVault(elementKey.Path, destinationPath, false);

				// ベースコンポネントの情報を取得する
				FuncLoadComponentReference funcLoadComponentReference = 
					new FuncLoadComponentReference(FuncData);

				var mainComponentReference = funcLoadComponentReference.LoadComponentReference(null, 
					elementKey.Handle, null);

				ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);

				// 子コンポネントをバックアップする
				if (mainComponentReference.ChildComponents != null)
				{
					foreach (var childCompRef in mainComponentReference.ChildComponents)
					{
						// Each child gets its own folder under destinationPath, named from the
						// child's Name and Type joined by the file-type separator.
						string tmpFolder = Path.Combine(destinationPath, $"{childCompRef.Name}{vSDDPath.FileTypeSeparatorChar}{childCompRef.Type}");

						string childElementId;
						string childElementRepName;

						// ベースコンポネント格納のVaultのパスを取得する
						if (comCheckExisting.CheckExisting(
							null, "Component", 
							Component.GetRealId(childCompRef.Id), null, out childElementId, out childElementRepName)
							)
						{
							// フォルダを作成する
							if (!Directory.Exists(tmpFolder))
							{
								Directory.CreateDirectory(tmpFolder);
							}

							//　子コンポネントをバックアップする
							ExportVault(new EntityKey(childElementId, childElementRepName), tmpFolder);
						}					   
					}
				}

				//　関連部品をバックアップする
				FuncRelatedPart funcRelatedPart = new FuncRelatedPart(FuncData);
				var relId = funcRelatedPart.GetRelatedID(elementKey.Handle);
				string relatedElementId;
				string relatedElementRepName;

				// 関連部品格納のVaultのパスを取得する
				if (comCheckExisting.CheckExisting(null, "Component", relId, null, out relatedElementId, out relatedElementRepName))
				{
					var relatedFolder = Path.Combine(destinationPath, vSDDPath.GetElementName(relatedElementRepName));

					if (!Directory.Exists(relatedFolder))
					{
						Directory.CreateDirectory(relatedFolder);
					}

					// 関連部品格納のVaultをバックアップする
					opr.ExportVault(relatedElementRepName, relatedFolder);
				}
			}
			finally
			{
				logger.Debug("After ExportVault();");
			}
		}

		#endregion

		#region Function

		/// <summary>
		/// バージョンを取得する
		/// </summary>
		/// <param name="key">Key</param>
		/// <returns>バージョン</returns>
		private ComponentFormatVersion GetFormatVersion(IEntityKey key)
		{
			// Delegates to FuncGetFormatVersion, which is built from this function's FuncData.
			FuncGetFormatVersion func = new FuncGetFormatVersion(FuncData);

			return func.GetFormatVersion(key);
		}

		#endregion
	}
}
