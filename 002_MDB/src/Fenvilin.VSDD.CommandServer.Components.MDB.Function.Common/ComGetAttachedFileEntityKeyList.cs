/*
 * Lists the documents attached to one component as entity keys, each pairing a DocumentID with a
 * path built under the supplied component element path.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Reflection;

	using log4net;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// 添付ファイル一覧(IEntityKey)の取得処理
	/// </summary>
	/// <remarks>
	/// コンポーネントElementに所属する添付ファイル一覧の取得処理です
	/// </remarks>
	internal class ComGetAttachedFileEntityKeyList : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private bool isDebug = false;
		public ComGetAttachedFileEntityKeyList(FuncData funcData) : base(funcData) { }


		internal IList<IEntityKey> GetAttachedFileEntityKeyList(string componentId, string componentElementPath)
		{

			// A missing document handler raises a bare Exception before any query runs.
			IDbDocument dbd = this.FuncData.DBManager.GetServerHandlingDocument();
			if (dbd == null)
				throw new Exception();

			IList<IEntityKey> entityList = new List<IEntityKey>();

			// The query takes the component id only; componentElementPath is never checked against
			// it and serves only to build the returned paths.
			System.Collections.Hashtable dics = new System.Collections.Hashtable(){
				{"@ownerID", componentId}
			};

			using (VSDDDataReader sdr = dbd.GetAttachedFileEntityKeyList(dics))
			{
				while (sdr.Read())
				{
					string docId = sdr.GetString("DocumentID");
					string docName = sdr.GetString("Name");
					string docType = sdr.GetString("Type");
					// Example: element path "A\B" with Name "x" and Type "y" gives "A\B\x.y"; this
					// path uses a literal backslash and dot rather than vSDDPath helpers.
					string docPath = componentElementPath + @"\" + docName + "." + docType;
					EntityKey entityKey = new EntityKey(docId, docPath);
					entityList.Add(entityKey);
				}
			}
			return entityList;
		}
	}
}
