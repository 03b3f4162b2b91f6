/*
 * Loads the document rows owned by a program and returns each row as a dictionary keyed by the
 * names in ComponentsConst.DocumentsColumNames. The program id is first mapped with
 * Program.GetRealId, and the result is sent as "@ownerId" to the document handler's
 * LoadDocumentsByComponentID. The creation-time and last-write-time columns are read by position
 * and turned into text with ToString. Every other column is read by name as a string.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComSelectProgramDocumentByProgramId : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal ComSelectProgramDocumentByProgramId(FuncData funcData) : base(funcData)
        {
        }

        internal List<IDictionary<string, string>> selectProgramDocumentByProgramId(string programId)
        {
            log.DebugFormat("Before selectProgramDocumentByProgramId();");

            try
            {
                // The mapped id, not the caller's value, is the one sent to the query.
                programId = Program.GetRealId(programId);

                // パラメータ取得
                Hashtable parameters = new Hashtable();

                parameters.Clear();
                parameters.Add("@ownerId", programId);

                var retItems = new List<IDictionary<string, string>>();

                // 取得
                using (VSDDDataReader reader = DBManager
                    .GetServerHandlingDocument()
                    .LoadDocumentsByComponentID(parameters))
                {
                    string value = "";

                    // Each row yields one dictionary with an entry for every configured column
                    // name, in list order.
                    while (reader.Read())
                    {
                        // カラム数分の列を取得
                        var item = new Dictionary<string, string>();
                        // 返値設定

                        for (int i = 0; i < ComponentsConst.DocumentsColumNames.Count(); i++)
                        {
                            string name = ComponentsConst.DocumentsColumNames[i];

                            // This matches the column whose name equals the one at
                            // ColumIndexDocumentsCreationTime; the comparison is
                            // culture-sensitive, and the value is then read by index.
                            if (name.CompareTo(ComponentsConst.DocumentsColumNames[ComponentsConst.ColumIndexDocumentsCreationTime]) == 0)
                            {
                                // Reading by index means the reader's column at
                                // ColumIndexDocumentsCreationTime must be the creation time. The
                                // text form follows the returned value's own ToString.
                                value = reader.GetValue(ComponentsConst.ColumIndexDocumentsCreationTime).ToString();
                            }
                            else if (name.CompareTo(ComponentsConst.DocumentsColumNames[ComponentsConst.ColumIndexDocumentsLastWriteTime]) == 0)
                            {
                                value = reader.GetValue(ComponentsConst.ColumIndexDocumentsLastWriteTime).ToString();
                            }
                            else
                            {
                                // The name must exist as a column in the reader's result.
                                value = reader.GetString(name);
                            }

                            // Add throws if DocumentsColumNames holds the same name twice.
                            item.Add(name, value);
                        }

                        retItems.Add(item);
                    }
                }

                return retItems;

            }
            finally
            {
                // This debug line is written whether the load succeeds or throws.
                log.Debug("After selectProgramDocumentByProgramId();");
            }
        }

    }
}
