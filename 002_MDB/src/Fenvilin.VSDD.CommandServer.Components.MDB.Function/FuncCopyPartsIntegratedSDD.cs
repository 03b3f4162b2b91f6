/*
 * Copies every part of an integrated parts list in one go. It finds the components selected by the
 * SDD part name, builds each element path, and copies each element into its own parent folder
 * under a new title through FuncCopyTo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Commons.Exceptions;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Persistences;
using System.Runtime.CompilerServices;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// 統合部品表一括コピーを行います.
	/// </summary>
	public class FuncCopyPartsIntegratedSDD : BaseFunction
	{
		#region Constructors & Destructors
		/// <summary>
		/// This constructor initializes the object that contains MDB Function Common Settings.
		/// </summary>
        /// <param name="funcData"></param>
        public FuncCopyPartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// 統合部品表一括コピー
		/// </summary>
		/// <param name="commandContext"></param>
		/// <returns>true: 成功, false: 失敗</returns>
		public bool CopyPartsIntegratedSDD(CommandContext commandContext, string sddPartsName, string newTitle, string computerName, string userName, string applicationName)
        {
			List<string> elementPathsIntegratedSDD = GetElementPathsIntegratedSDDWithoutRelated(sddPartsName);

			FuncCopyTo funcCopy = new FuncCopyTo(this.FuncData);
			foreach (string elementPath in elementPathsIntegratedSDD)
			{
				IEntityKey sourceEntityKey = new EntityKey(null, elementPath);

				string parentPath = vSDDPath.GetParentFolderPath(elementPath);
				IEntityKey destinationEntityKey = new EntityKey(null, parentPath);
				// The destination is the source's own parent folder, so each copy sits beside its
				// original under newTitle. An exception from CopyTo stops the loop, and copies
				// already made are not undone here.
				funcCopy.CopyTo(null, sourceEntityKey, destinationEntityKey, false, computerName, userName, applicationName, true, 0, newTitle);
			}
			// Always returns true; failures come out only as exceptions.
			return true;
        }

        #endregion


		#region Priavte Methods

		/// <summary>
		/// // “SDD部品名、出図不要が除く”Patternに一致する部品表一括パスリストの取得
		/// </summary>
		/// <param name="sddPartsName"></param>
		/// <returns></returns>
		private List<string> GetElementPathsIntegratedSDDWithoutRelated(string sddPartsName)
		{
			List<string> elementPathWithPattern = new List<string>();
			Dictionary<string, string> folderPathCache = new Dictionary<string, string>();
			IDbComponent fsComponent = base.DBManager.GetServerHandlingComponent();
			IDbFolder fsFolder = base.DBManager.GetServerHandlingFolder();

			// The second argument is passed as false. Each row gives the component ID, parent ID,
			// name and type.
			using (VSDDDataReader reader = fsComponent.SelectTargetPartsIntegratedSDD(sddPartsName, false))
			{
				while (reader.Read())
				{
					string componentId = reader.GetString("ComponentID");
					string parentId = reader.GetString("ParentID");
					string name = reader.GetString("Name");
					string type = reader.GetString("Type");
					// Rows whose parent ID ends in 'c' are left out.
					if (parentId[parentId.Length - 1] == 'c')
					{
						continue;
					}
					// Caches each parent folder path so that a folder shared by many parts is
					// looked up only once.
					if (!folderPathCache.ContainsKey(parentId))
					{
						string folderPath = fsFolder.FindFolderPath(parentId);
						folderPathCache.Add(parentId, folderPath);
					}
					string parentFolderPath = folderPathCache[parentId];
					// The element path is the parent folder path combined with the name, the type
					// separator and the type, in that order.
					string elementPath = vSDDPath.Combine(parentFolderPath, name + vSDDPath.TypeSeparatorChar + type);
					elementPathWithPattern.Add(elementPath);
				}
			}
			return elementPathWithPattern;
		}

		#endregion

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
