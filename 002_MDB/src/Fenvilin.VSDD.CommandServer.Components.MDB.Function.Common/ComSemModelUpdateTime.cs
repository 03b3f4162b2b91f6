/*
 * Records when the SEM models of programs were last updated. UpdateSemModelUpdateTimeProgram
 * decodes each program entry carried in a component item, resolves its program ID, and updates or
 * inserts that program's update time. UpdateSemModelUpdateTimeProgramAfterWork instead queues that
 * same call by name on FuncData.AfterWorkMethodList so it runs later. The constants name the keys
 * and the date format used with these values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    public class ComSemModelUpdateTime
    {
        /// <summary>
        /// The Log Object
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private FuncData funcData;

        public ComSemModelUpdateTime(FuncData funcData)
        {
            this.funcData = funcData;
            // This overrides the field initializer, so a constructed instance starts at the
            // current local time, not DateTime.MinValue.
            this.UpdateTime = System.DateTime.Now;
        }

        public static readonly DateTime DateTimeMinValue = DateTime.MinValue;
        public DateTime UpdateTime = DateTimeMinValue;
        public const string KeyPartLastWriteTime = "LastWriteTime";
        public const string KeyFlatLayout = "FlatLayout";
        public const string KeyMergedUnfold = "MergedUnfold";
        public const string KeyProgram = "Program";
        public const string KeyComponentId = "ComponentID";
        public const string KeyProgramId = "ProgramID";

        public const string SemDateTimeFormat = "MM/dd/yyyy HH:mm:ss";

        public static bool IsSemModelKeyName(string key)
        {
            // The comparison is case-insensitive, so "flatlayout" matches KeyFlatLayout.
            if ((0 == string.Compare(KeyFlatLayout, key, true)) ||
                (0 == string.Compare(KeyMergedUnfold, key, true)))
            {
                return true;
            }
            return false;
        }

        #region モジュール更新
        public void UpdateSemModelUpdateTimeProgram(IDictionary<string, object> item, string type, DateTime updateTime)
        {
            // Only SEM and SM types, compared ignoring case, carry program update times. Other
            // types, and items without ProgramUpdateTimes, return without touching the database.
            if ((0 != string.Compare(type, "SEM", true))
                && (0 != string.Compare(type, "SM", true)))
            {
                return;
            }
            if ((null == item) || !(item.ContainsKey("ProgramUpdateTimes")))
            {
                return;
            }

            IDbToolSetup toolSetup = this.funcData.DBManager.GetServerHandlingToolSetup();
            IDbSemModelUpdateTime updateModelTime = this.funcData.DBManager.GetServerHandlingSemModelUpdateTime();
            
            ComChangeProgramKeysToProgramId changeKeysToID = new ComChangeProgramKeysToProgramId(this.funcData);

            // The entry must be a List<string> in which each string is one encoded
            // ProgramUpdateTime; entries whose IsChange is false are skipped.
            foreach (string programString in (item["ProgramUpdateTimes"] as List<string>))
            {
                ProgramUpdateTime program = ProgramUpdateTime.WcfDecoode(programString);

                if (program.IsChange)
                {
                    string programId;
                    changeKeysToID.changeProgramKeysToProgramId(program, program.AssySetupName, out programId);
                    // When the program keys resolve to no ID, the entry's own ProgramId is used
                    // instead, but only after a tool setup row is found for it. Entries with
                    // neither are skipped.
                    if (string.IsNullOrEmpty(programId))
                    {
                        if (string.IsNullOrEmpty(program.ProgramId))
                        {
                            continue;
                        }
                        programId = Program.GetRealId(program.ProgramId);

                        Hashtable ht = new Hashtable(){
                        {"@ProgramID", programId}};

                        //Toolsetupがある場合のみ処理する。
                        bool isToolSetup = false;
                        using (VSDDDataReader reader = toolSetup.SelectToolSetupByProgramId(ht))
                        {
                            while (reader.Read())
                            {
                                isToolSetup = true;
                                break;
                            }
                        }
                        if (!(isToolSetup))
                        {
                            continue;
                        }
                    }

                    // The update runs first and the insert only when no row was updated, so a
                    // program already present is updated and a new one is inserted.
                    int updated = updateModelTime.UpdateProgram(programId, updateTime);
                    if (0 == updated) //Update件数0
                    {
                        updateModelTime.InsertProgram(programId, updateTime);
                    }
                }
            }
        }

        public void UpdateSemModelUpdateTimeProgramAfterWork(IDictionary<string, object> item, string type, DateTime updateTime)
        {
            // This changes the caller's dictionary: the same object is queued, so the deferred
            // call sees the cleared ID.
            item["ID"] = string.Empty;

            object[] param = new object[] { item, type, updateTime };
            Type[] types = new Type[] { typeof(IDictionary<string, object>), typeof(string), typeof(DateTime) };
            // The call is looked up by name, so the method name and parameter types must match
            // UpdateSemModelUpdateTimeProgram's signature exactly. Renaming that method or
            // changing its parameters needs this line changed too.
            this.funcData.AfterWorkMethodList.Add(typeof(ComSemModelUpdateTime), "UpdateSemModelUpdateTimeProgram", param, types);
        }
        #endregion
    }
}
