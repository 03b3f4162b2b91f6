/*
 * Returns the sorted folder paths that ComBuildFolderPathMap produces for a folder, optionally
 * including subfolders, and leaves out one fixed top-level name together with everything beneath
 * it.
 */
using log4net;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncLoadFolderPaths : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		public FuncLoadFolderPaths(FuncData funcData)
			: base(funcData)
		{
            // JavaDoc does not exist.
		}
		
		/// <summary>
        /// 指定したフォルダ配下のフォルダパスをソートして返す
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="folderKey">対象フォルダ</param>
        /// <param name="recursive">サブフォルダも含めるか</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public IList<string> LoadFolderPaths(
            CommandContext commandContext,
			IEntityKey folderKey,
			bool recursive)
		{
			List<string> folderPaths = new List<string>();
			
			try
			{

				logger.Debug("Before LoadFolderPaths();");

                ComBuildFolderPathMap comFunc = new ComBuildFolderPathMap(FuncData);
                
                // The map's values are the folder paths; its keys are not used here.
                IDictionary folderPathMap = comFunc.BuildFolderPathMap(false, folderKey, recursive);
                
				foreach (DictionaryEntry dicEntry in folderPathMap)
				{
					string folderpath = dicEntry.Value as string;
					// A path equal to the fixed name, or starting with that name followed by a
					// backslash, is skipped; a sibling whose name merely begins with the same text
					// is kept.
					if (folderpath.CompareTo("scheduleBendllllllllllllllllllll") != 0)
					{
						if (!folderpath.StartsWith("scheduleBendllllllllllllllllllll" + "\\"))
						{
							folderPaths.Add(folderpath);
						}
					}
				}
				
				// Sorted with the default string comparer, which is culture-sensitive.
				folderPaths.Sort();
				
			}
			finally
			{
				logger.Debug("After LoadFolderPaths();");
			}
			return folderPaths;
		}
	}
}
