/*
 * Builds a map from component ID to destination folder for parts flagged for bulk move.
 * LoadMovePartAndFolder reads the flagged part names from the VSDD database. It then asks the Sdd
 * database which folders each part is linked to, and probes those folders in the VSDD database
 * until one holds the part. Both databases are reached through the shared FuncData: DBManager for
 * VSDD and SddDbManager for Sdd.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    public class ComBulkMove2SameFolder : BaseFunction
    {
        /// <summary>
        /// The Log Object
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ComBulkMove2SameFolder(FuncData funcData)
            : base(funcData)
        { }

        /// <summary>
        /// Sddにアクセスして同じフォルダ配下のパーツを取得します。
        /// </summary>
        /// <param name="partNames"></param>
        /// <returns></returns>
        internal Dictionary<string, List<string>> LoadPartLinkNormalFolder(List<string> partNames)
        {
            // The names are reshaped by makeIDListStrSeparate before the Sdd query. The result is
            // keyed by part name, with that part's linked folder paths as values.
            List<string> strPartNames = DBHandlingUtil.makeIDListStrSeparate(partNames);
            BulkMove2SameFolder sdd = new BulkMove2SameFolder(FuncData.SddDbManager);
            return sdd.LoadPartLinkNormalFolder(strPartNames);
        }

        /// <summary>
        /// VSDDからBulk_Moveチェックパーツのパーツ名を取得します。
        /// </summary>
        /// <param name="dbComponent"></param>
        /// <returns></returns>
        internal List<string> LoadVsddTargetPartName(IDbComponent dbComponent)
        {
            List<string> partNames = new List<string>();

            // Each row of SelectBulkMovePart adds its PartName column, so an empty result gives an
            // empty list, not null.
            using (VSDDDataReader reader = dbComponent.SelectBulkMovePart())
            {
                while (reader.Read())
                {
                    partNames.Add(reader.GetString("PartName"));
                }
            }
            return partNames;
        }

        /// <summary>
        /// 移動情報を取得します。
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, string> LoadMovePartAndFolder()
        {
            // The same dbComponent serves both the target-name read and the per-folder probes
            // below.
            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
            List<string> partNames = this.LoadVsddTargetPartName(dbComponent);
            if (partNames.Count == 0)
            {
                // Null, not an empty map, signals that no part is flagged, so callers must check
                // for it.
                return null;
            }
            Dictionary<string, List<string>> partLinkFolder = this.LoadPartLinkNormalFolder(partNames);
            if (partNames.Count == 0)
            {
                return null;
            }
            Dictionary<string, string> partsFrom_To = new Dictionary<string, string>();
            foreach (KeyValuePair<string, List<string>> p in partLinkFolder)
            {
                List<string> PartLinkFolderFull = DBHandlingUtil.makeIDListStrSeparate(p.Value);
                string fromFlder = string.Empty;
                string id = string.Empty;
                // Folders are probed in list order, and the loop stops at the first folder that
                // yields a row, so earlier folders win when a part exists in several.
                foreach (string path in PartLinkFolderFull)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        break;
                    }
                    using (VSDDDataReader reader = dbComponent.IsExistBulkMovePart(p.Key, path))
                    {
                        while(reader.Read())
                        {
                            // Only the first row of each probe is read; later rows are ignored.
                            fromFlder = reader.GetString("FolderName");
                            id = reader.GetString("ComponentID");
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(id))
                {
                    log.DebugFormat("Move P-Name:{0} P-ID:{1} F-From:{2} F-To:{3}", p.Key, id, fromFlder, p.Value[0]);
                    // The map is keyed by component ID, so Add throws if two part names resolve to
                    // the same ID. The destination is always the first folder in the part's list,
                    // p.Value[0], which needs that list to be non-empty.
                    partsFrom_To.Add(id, p.Value[0]);
                }
                else
                {
                    log.DebugFormat("NotMove P:{0} F:{1}", p.Key, p.Value[0]);
                }
            }
            return partsFrom_To;
        }
    }
}
