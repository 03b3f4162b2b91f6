/*
 * Loads one document's column values into a dictionary keyed by the names in
 * ComponentsConst.LoadDocumentDataNames, and adds the document's path under the key Path. The key
 * may arrive with only a path; the handle is then resolved and written back into the caller's key.
 * Once a row is found, the key's path is refreshed from the handle. Returns null when no row
 * matches the handle.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using System.Collections.Generic;
using System.Collections;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	internal class FuncLoadDocument : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// 
        /// Return a FuncLoadDocument.
        /// 
        /// </summary>
		public FuncLoadDocument(FuncData funcData)
			: base(funcData)
		{
            // JavaDoc does not exist.
		}
		
		/// <summary>
        /// 
        /// Load Document data.
        /// 
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public IDictionary<string, object> LoadDocument(CommandContext commandContext, IEntityKey documentKey)
		{
			
            // The finally block logs the exit on every path, including thrown exceptions and the
            // null return.
            try
            {
                
				logger.DebugFormat("Before LoadDocument({0});", documentKey);

                // Database connection.
                IDbDocument dbHandling = this.FuncData.DBManager.GetServerHandlingDocument();

                if (dbHandling == null)
                {
                    throw new System.Exception();
                }

                // An empty handle is resolved from the path; if the lookup fails,
                // NotFoundIdFromPathException is raised with the key's text.
                if (string.IsNullOrEmpty(documentKey.Handle))
                {
                    documentKey.Handle = dbHandling.FindDocumentId(documentKey.Path);
                    if (string.IsNullOrEmpty(documentKey.Handle))
                    {
                        throw new NotFoundIdFromPathException(documentKey.ToString(), "document is not found.");
                    }
                }

                bool isResult = false;
                IDictionary<string, object> documentMap = new Dictionary<string, object>(ComponentsConst.LoadDocumentDataNames.Length);
                System.Collections.Hashtable queryParams = new System.Collections.Hashtable { { "@documentId", documentKey.Handle } };

				// Only the first row is read, and each listed column is fetched by name as a
				// string.
				using (VSDDDataReader dataReader = dbHandling.LoadDocument(queryParams))
                {
                    if (dataReader.Read())
                    {
                        isResult = true;
                        for (int i = 0; i < ComponentsConst.LoadDocumentDataNames.Length; i++)
                        {
                            documentMap.Add(ComponentsConst.LoadDocumentDataNames[i], dataReader.GetString(ComponentsConst.LoadDocumentDataNames[i]));
                        }
                    }

                }
                if (isResult)
                {
                    // The caller's key has its Path overwritten with the path looked up from the
                    // handle, and the same value is stored under Path.
                    documentKey.Path = dbHandling.FindDocumentPath(documentKey.Handle);

                    documentMap.Add("Path", documentKey.Path);
                    return documentMap;
                }
				
			}
			finally
			{
				logger.Debug("After LoadDocument();");
			}
			
			// Reached only when the query returned no row.
			return null;
			
		}
	}
}
