/*
 * Moves the parts of an integrated SDD to the recycle bin. DeletePartsIntegratedSDD first asks
 * GetElementPathsIntegratedSDDWithoutRelated for full element paths. That helper reads the parts
 * rows from the server-handling component and resolves each row's parent folder to a folder path,
 * caching it per parent ID. It then appends the row's name, the type separator and the type. Each
 * resulting path is handed in read order to one FuncMoveToRecycleBin instance built on the same
 * FuncData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using System.Reflection;
using System.Data;

using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Remoting;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>統合SDDのパーツ削除</summary>
    public class FuncDeletePartsIntegratedSDD : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeletePartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
            ;
        }

        /// <summary>統合SDDのパーツ削除</summary>
        public bool DeletePartsIntegratedSDD(CommandContext commandContext, string sddPartsName, string computerName, string userName, string applicationName)
        {
            // The whole path list is built, and its reader disposed, before the first move starts.
            List<string> elementPaths = GetElementPathsIntegratedSDDWithoutRelated(sddPartsName);

            var funcMovetoRecycleBin = new FuncMoveToRecycleBin(this.FuncData);
            foreach (var elementPath in elementPaths)
            {
                // The context is passed as null and the result of each move is not checked. The
                // method returns true whatever happens, including for an empty path list.
                funcMovetoRecycleBin.MoveToRecycleBin((CommandContext)null, elementPath, computerName, userName, applicationName);
            }
            return true;
        }

        /// <summary>統合SDDに含まれるパス情報の取得（関連ファイルは除く）</summary>
        private List<string> GetElementPathsIntegratedSDDWithoutRelated(string sddPartsName)
        {
            List<string> result = new List<string>();
            // Maps a ParentID to its resolved folder path, so rows sharing a parent need only one
            // FindFolderPath call.
            Dictionary<string, string> cashes = new Dictionary<string, string>();

            IDbComponent targetComponent = this.DBManager.GetServerHandlingComponent();
            IDbFolder dbFolder = this.DBManager.GetServerHandlingFolder();

            using (VSDDDataReader reader = targetComponent.SelectTargetPartsIntegratedSDD(sddPartsName, false))
            {
                while (reader.Read())
                {
                    reader.GetString("ComponentID");
                    string parentid = reader.GetString("ParentID");
                    string name = reader.GetString("Name");
                    string type = reader.GetString("Type");

                    // Rows whose ParentID ends in 'c' are left out of the result. An empty
                    // ParentID makes the index -1 and throws IndexOutOfRangeException.
                    if (parentid[parentid.Length - 1] != 'c')
                    {
                        string path;
                        if (!cashes.ContainsKey(parentid))
                        {
                            path = dbFolder.FindFolderPath(parentid);
                            cashes.Add(parentid, path);
                        }
                        path = cashes[parentid];
                        // Example: folder path P, Name "A" and Type "B" give vSDDPath.Combine(P,
                        // "A" + separator + "B").
                        path = Fenvilin.VSDD.Commons.vSDDPath.Combine(path, name + Fenvilin.VSDD.Commons.vSDDPath.TypeSeparatorChar.ToString() + type);
                        result.Add(path);
                    }
                }
            }
            return result;
        }
    }
}
