/*
 * Returns one dictionary per document owned by a component, each holding the document columns and
 * a computed Path. The key must carry a handle or a path. A missing handle is looked up from the
 * path; a missing path is looked up from the handle after the handle is normalized by
 * Component.GetRealId. Both results are written back to the caller's key before the document query
 * runs.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncLoadDocumentsOfComponent : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		public FuncLoadDocumentsOfComponent(FuncData funcData)
			: base(funcData)
		{
            // JavaDoc does not exist.
		}
		
		/// <summary>
		/// Not marked Synchronized. Returns an empty list when the component owns no documents.
		/// </summary>
		public List<System.Collections.Generic.IDictionary<string, object>> LoadDocumentsOfComponent(
			CommandContext commandContext,
			IEntityKey elementKey
			)
		{
            System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> documentsOfComponentMaps = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>();
			try
			{
				logger.Debug("Before LoadDocumentsOfComponent();");
				
				// A null key, or a key with neither handle nor path, is rejected with
				// ArgumentException before any database access.
				if (elementKey == null || (string.IsNullOrEmpty(elementKey.Handle) && string.IsNullOrEmpty(elementKey.Path)))
				{
					throw new ArgumentException("elementKey Is Invalid.");
				}
				
				if (string.IsNullOrEmpty(elementKey.Handle))
				{
					// If there is no componentId,search componentId from DB with path.
					IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
                    elementKey.Handle = dbComponent.FindComponentId(EntityKey.Empty, elementKey.Path, false);
					if (string.IsNullOrEmpty(elementKey.Handle))
					{
						throw new NotFoundIdFromPathException(elementKey.ToString(), "component Path is not found.");
					}
				}

                // When the path is missing, the handle is replaced by its GetRealId form before
                // the path lookup; when a path was given, the handle is queried exactly as
                // supplied.
                if (string.IsNullOrEmpty(elementKey.Path))
                {
                    // If there is no path,search path from DB.
                    elementKey.Handle = Fenvilin.VSDD.Components.Component.GetRealId(elementKey.Handle);
                    IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
                    elementKey.Path = dbComponent.FindComponentPath(elementKey.Handle);
                    if (string.IsNullOrEmpty(elementKey.Path))
                    {
                        // can't get path from component id.
                        throw new NotFoundIdFromPathException(elementKey.ToString(), "component ID is not found.");
                    }
                }
                // All leading backslashes are removed, so a path beginning with two backslashes
                // and then A becomes a path beginning with A before it is combined with file
                // names.
                while (elementKey.Path.StartsWith("\\"))
                {
                    elementKey.Path = elementKey.Path.Substring(1);
                }
				
                IDbDocument dbHandling = this.FuncData.DBManager.GetServerHandlingDocument();

                Hashtable queryParams = new Hashtable { { "@ownerId", elementKey.Handle } };

                using (VSDDDataReader dataReader = dbHandling.LoadDocumentsByComponentID(queryParams))
				{
					while (dataReader.Read())
					{
                        IDictionary<string, object> documentMap = new Dictionary<string, object>(ComponentsConst.LoadDocumentDataNames.Length);
                        for (int i = 0; i < ComponentsConst.LoadDocumentDataNames.Length; i++)
                        {
                            // Columns are read by position, so the query's column order must match
                            // LoadDocumentDataNames; the values are stored as returned, which can
                            // include DBNull.
                            documentMap.Add(ComponentsConst.LoadDocumentDataNames[i], dataReader.GetValue(i));
                        }

                        // Set Path
                        string fileName = (string)documentMap["Name"] + vSDDPath.FileTypeSeparatorChar + (string)documentMap["Type"];
                        string filePath = vSDDPath.Combine(elementKey.Path, fileName);
                        documentMap.Add("Path", filePath);

						documentsOfComponentMaps.Add(documentMap);
					}
				}
			}
			finally
			{
				logger.Debug("After LoadDocumentsOfComponent();");
			}
			return documentsOfComponentMaps;
		}
		
	}
}
