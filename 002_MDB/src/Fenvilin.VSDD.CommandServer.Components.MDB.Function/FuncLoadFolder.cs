/*
 * Loads one folder's row into a dictionary keyed by ComponentsConst.LoadFolderDataNames and adds
 * the folder path under Path. The handle is resolved from the path when it is null. The root
 * folder is answered with fixed values and no query.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using System.Collections.Generic;
using System.Collections;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncLoadFolder : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		public FuncLoadFolder(FuncData funcData)
			: base(funcData)
		{
			// JavaDoc does not exist.
		}
		
		/// <summary>
        /// 
        /// Load folder data.
        /// 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IDictionary<string, object> LoadFolder( CommandContext commandContext, IEntityKey folderKey)
        {
            if (folderKey == null)
            {
                throw new System.ArgumentNullException("folderKey");
            }

            try
            {
                log.DebugFormat("Before LoadFolder({0});", folderKey);

                IDbFolder dbFolder = this.DBManager.GetServerHandlingFolder();
                // Only a null handle triggers the path lookup; an empty string is used as it is.
                if (folderKey.Handle == null)
                {
                    folderKey.Handle = dbFolder.FindFolderId(folderKey.Path);

                    if (folderKey.Handle == null)
                    {
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder is not found.");
                    }
                }

                IDictionary<string, object> folderMap = new Dictionary<string, object>(ComponentsConst.LoadFolderDataNames.Length);

                // For the root folder, six fixed entries are returned, with an empty FolderID and
                // Name and no Path key; the caller's key gets no refreshed path in this case.
                if (IdUtil.IsRootFolderId(folderKey.Handle))
                {
                    folderMap.Add("FolderID", string.Empty);
                    folderMap.Add("ParentID", null);
                    folderMap.Add("Name", string.Empty);
                    folderMap.Add("Comment", null);
                    folderMap.Add("CreationTime", null);
                    folderMap.Add("LastWriteTime", null);
                    return folderMap;
                }

                Hashtable queryParams = new Hashtable { { "@folderId", folderKey.Handle } };

				using (VSDDDataReader dataReader = dbFolder.LoadFolder(queryParams))
                {
                    if (dataReader.Read())
                    {
                        // Values are copied by column position into the listed names.
                        for (int i = 0; i < ComponentsConst.LoadFolderDataNames.Length; i++)
                        {
                            folderMap.Add(ComponentsConst.LoadFolderDataNames[i], dataReader.GetValue(i));
                        }
                        // Comment is overwritten with a flag: 0 when the cnt column is null or
                        // DBNull, otherwise 1.
                        folderMap["Comment"] = dataReader.GetValue("cnt") is System.DBNull||dataReader.GetValue("cnt")==null ? "0" : "1";
                    }
                }
                // The path is looked up and added even when no row was read; in that case the map
                // holds only Path.
                folderKey.Path = dbFolder.FindFolderPath(folderKey.Handle);

                folderMap.Add("Path", folderKey.Path);

                return folderMap;
            }
            finally
            {
                log.Debug("After LoadFolder();");
            }
		}
		
	}
}
