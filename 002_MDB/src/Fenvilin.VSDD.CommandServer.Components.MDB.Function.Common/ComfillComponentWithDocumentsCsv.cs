/*
 * Adds the documents owned by the given components to a CsvFoundEntity, with paths taken from
 * mapIDtoPath. The map must already hold every owner id, because no missing entries are filled in
 * here. For two specific application names, document names get a suffix by type number, so
 * same-named documents of those two types get distinct paths.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;
	using System.IO;
	using System.Collections;

	/// <summary>
	/// [VSDDサーバーMDB]CSV用コンポーネント配下 ドキュメント検索クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>子コンポーネントのドキュメントを検索します。</para>
	/// <para>指定したコンポーネント配下のドキュメントを該当コンポーネントの情報(マップ型)に格納します。</para>
	/// <para>作成日:  2013/01/08</para>
	/// </remarks>
	///
	internal class ComfillComponentWithDocumentsCsv : BaseFunction
	{

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComfillComponentWithDocumentsCsv(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// ドキュメント情報を取得します。
		/// </summary>
		/// <param name="foundEntities">Entity収集オブジェクト</param>
		/// <param name="IDs">ID集</param>
		/// <param name="mapIDtoPath">パスマップ</param>
		internal void fillComponentWithDocumentsCsv(
			CsvFoundEntity foundEntities,
			IList<string> IDs, ref IDictionary<string, string> mapIDtoPath)
		{
			// Null or empty ids raise ArgumentException before any handler is fetched.
			if (IDs == null || IDs.Count == 0)
				throw new ArgumentException("Id List is NULLorZERO.");

			List<string> strIdList = DBHandlingUtil.makeIDListStrSeparate(IDs);
			IDbDocument dbDoc = this.DBManager.GetServerHandlingDocument();
			// A missing document handler raises a bare Exception.
			if (dbDoc == null)
				throw new Exception();

			System.Collections.Hashtable dics = new System.Collections.Hashtable();
			foreach (string strIds in strIdList) {
				dics.Clear();
				dics.Add("[@strIds]", strIds);
				using (VSDDDataReader sdr = dbDoc.fillComponentWithDocumentsCsv(dics))
				{
					while (sdr.Read())
					{
						string componentID = sdr.GetString("OwnerID");
						string pathParent = mapIDtoPath[componentID];
						string docName = sdr.GetString("Name");
						string docTypeNo = sdr.GetString("Type");

						// Support three-dimensional and two-dimensional models and documents using the same name.
						if (string.Compare(this.FuncData.ApplicationName, "BendingAnalyse.exe", true) == 0
							 || string.Compare(this.FuncData.ApplicationName, "CuttingAnalyse.exe", true) == 0) {
							// Get extension
							string fileName = Path.GetFileNameWithoutExtension(docName);
							string fileNameExtension = Path.GetExtension(docName);
							// A name without extension ending in "_3D" or "_2D" is left alone;
							// otherwise type "10000" gets "_3D" and type "10001" gets "_2D" before
							// the extension, so "part.dxf" with type "10001" becomes
							// "part_2D.dxf".
							if(string.Compare(docTypeNo, "10000", true) == 0 && !fileName.EndsWith("_3D")) {
								docName = fileName + "_3D" + fileNameExtension;
							} else if(string.Compare(docTypeNo, "10001", true) == 0 && !fileName.EndsWith("_2D")) {
								docName = fileName + "_2D" + fileNameExtension;
							}
						}

						// The path is built from the possibly renamed name, so the suffix shows up
						// only in the path built here.
						string pathDoc = docName + vSDDPath.TypeSeparatorChar + docTypeNo;
						string path = vSDDPath.Combine(pathParent, pathDoc);
						string strObjID = sdr.GetString("ObjectID");
						foundEntities.AddDocumentEntityOf(componentID, strObjID, sdr, path);
					}
				}
			}
		}
	}
}
