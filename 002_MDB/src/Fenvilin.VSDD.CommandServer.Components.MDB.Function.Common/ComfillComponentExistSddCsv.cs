/*
 * Marks CSV entries whose element also exists in the Sdd database. fillComponentExistSddCsv picks
 * the entries whose element type is in targetType and asks IntegratedDb which of their titles
 * exist. It then passes the matching ID-to-path pairs to AddIsExistSdd.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComfillComponentExistSddCsv
    {
        /// <summary>
        /// These are compared against the element type after ToUpper, so the entries must stay
        /// uppercase.
        /// </summary>
        List<string> targetType = new List<string>()
        {
            "SEM", "SM", "SDD", "SDD-B", "MOL", "SHEET"
        };
        /// <summary>
        /// CSV情報にSDDファイルの存在を補足します。
        /// </summary>
        /// <param name="foundEntities"></param>
        /// <param name="setting"></param>
        internal void fillComponentExistSddCsv(CsvFoundEntity foundEntities, vSDDIntegratedSDDServerSetting setting)
        {
            Dictionary<string, string> existComponent = new Dictionary<string, string>();
            List<string> partName = new List<string>();
            foreach (KeyValuePair<string, CsvComponent> e in foundEntities)
            {
                string ID = e.Value["ID"];
                string Path = e.Value["Path"];
                string FileName = vSDDPath.GetElementTitle(Path).ToUpper();
                string FileType = vSDDPath.GetElementType(Path).ToUpper();

                if (this.targetType.Contains(FileType))
                {
                    // Dictionary.Add throws on a duplicate key, so each entry ID must be unique
                    // among the target types.
                    existComponent.Add(ID, Path);
                    partName.Add(FileName);
                }
            }
            // The Sdd connection is created only when at least one candidate exists.
            if (0 < partName.Count)
            {
                IntegratedDb intDb = new IntegratedDb(new SddDbManager(setting.SDDServerName, setting.SDDSQLUserName, setting.SDDSQLPassword));
                List<string> existName = intDb.LoadExistDataName(partName);
                Dictionary<string, string> exists = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> e in existComponent)
                {
                    // List.Contains is case-sensitive, so this matches only names returned in the
                    // same uppercase form that was sent.
                    if (existName.Contains(vSDDPath.GetElementTitle(e.Value).ToUpper()))
                    {
                        exists.Add(e.Key, e.Value);
                    }
                }
                // AddIsExistSdd is not called when nothing matched.
                if (exists.Count > 0)
                {
                    foundEntities.AddIsExistSdd(exists);
                }
            }
        }
    }
}
