/*
 * Computes one suffix that can be added to a component being copied, together with its child and
 * related components, so that none of the resulting names already exists. Suffixes are tried in
 * the order "", "-COPY", "-COPY2", "-COPY3" and so on until no candidate is reported by
 * CheckExists. A unique-name setting decides whether collisions are looked for within the target
 * folder or among target components across the server. That setting is loaded once per instance
 * and cached in two fields. Only the suffix is returned, and the caller builds the full names.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System;
        using System.Reflection;
        using System.Collections.Generic;
        using Fenvilin.VSDD.Commons;
        using Fenvilin.VSDD.CommandServer.MDB.Accessor;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.Components;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

        public class FuncCreateCopiedUniqueCompName : BaseFunction {
                private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                /// <summary>
                /// The two fields cache the setting. isLoadSetting is set before the load is
                /// attempted, so a failed load is not retried: the first call then returns
                /// DUPLICATED_NAME_CHECK.OK, and later calls return uniquePartsSetting.
                /// </summary>
                private bool isLoadSetting = false;
                private int uniquePartsSetting = 0;

                public FuncCreateCopiedUniqueCompName(FuncData funcData)
                        : base(funcData) {
                }

                #region * Common Method
                // =======================================================================================
                //  Function Common Method
                // =======================================================================================
                private int LoadDuplicatedNameCheckSetting(CommandContext commandContext) {
                        // After the first call the cached value is returned without touching the
                        // database.
                        if (this.isLoadSetting) {
                                return this.uniquePartsSetting;
                        }
                        this.isLoadSetting = true;

                        try {
                                FuncLoadUniqueSettingBetweenSameTypes loadUniqueSetting = new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                                int retValue = loadUniqueSetting.LoadUniqueSettingBetweenSameTypes(commandContext);
                                this.uniquePartsSetting = retValue;
                                return this.uniquePartsSetting;
                        } catch {
                        }
                        // Reached only when the load threw, because the exception is caught and
                        // ignored.
                        return (int)ProgConst.DUPLICATED_NAME_CHECK.OK;
                }

                // Checks whether a component with the same name exists among the update targets on the server.
                private bool ExistsSameNameInServer(string title, string type) {
                        // Looks up components with this title among the types GetCheckTargetTypes
                        // returns for the given type, and returns true on the first row whose
                        // parent IsTargetComponent accepts.
                        IDbComponent dbComponent = (DBManager.GetServerHandling("Component") as IDbComponent);
                        FuncLoadUpdateTarget loadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
                        IList<string> checkTargetTypes = loadUpdateTarget.GetCheckTargetTypes(type);
                        using (VSDDDataReader reader = dbComponent.LoadComponentsByName(title, checkTargetTypes)) {
                                while (reader.Read()) {
                                        string parentId = reader.GetString("ParentID");
                                        if (loadUpdateTarget.IsTargetComponent(type, parentId)) {
                                                return true;
                                        }
                                }
                        }
                        return false;
                }
                
                /// <summary>
                /// Runs the same name query but returns true only when a row's ParentID equals
                /// folderId exactly, using ordinal string equality.
                /// </summary>
                private bool ExistsSameNameInFolder(string folderId, string title, string type) {
                        IDbComponent dbComponent = (DBManager.GetServerHandling("Component") as IDbComponent);
                        FuncLoadUpdateTarget loadUpdateTarget = new FuncLoadUpdateTarget(FuncData);

                        IList<string> checkTargetTypes = loadUpdateTarget.GetCheckTargetTypes(type);
                        using (VSDDDataReader reader = dbComponent.LoadComponentsByName(title, checkTargetTypes)) {
                                while (reader.Read()) {
                                        if (reader.GetString("ParentID").Equals(folderId)) {
                                                return true;
                                        }
                                }
                        }
                        return false;
                }
                #endregion

                // =======================================================================================
                /// <summary>
                ///   Creates a unique component name.
                /// </summary>
                /// <param name="ctx">Command context.</param>
                /// <param name="folderId">Folder Id where data is stored.</param>
                /// <param name="orgTopName">Name for original component.</param>
                /// <param name="orgSubNameList">Name list for original child components</param>
                /// <param name="orgRelNameList">Name list for original related components</param>
                /// <returns>A string after the unique name creation.</returns>
                /// <remarks>
                /// Please note that the call of this API takes into account that data has already been loaded.
                /// Please also use the original name at the time of import or copy.
                /// </remarks>
                // =======================================================================================
                public string CreateCopiedUniqueCompName(CommandContext ctx, string folderId, string orgTopName, IList<string> orgSubNameList, IList<string> orgRelNameList) {
                        // num counts the attempts: 0 tries the bare names, 1 adds "-COPY", and 2
                        // or more add "-COPY" followed by the number, so "-COPY1" is never
                        // produced.
                        int num = 0;

                        string retField = "-COPY";
                        string preValue = "";
                        // When the setting is OK, child names are skipped below and the
                        // folder-level check is used.
                        bool nameUniqueSetting = this.LoadDuplicatedNameCheckSetting(ctx) == (int)ProgConst.DUPLICATED_NAME_CHECK.OK;
                                                
                        while (true) {
                                bool checkFlg = false;
                                if (num == 1) {
                                        preValue = retField;
                                }
                                if (num >= 2) {
                                        preValue = retField + num.ToString();
                                }

                                string value;

                                // Checks top data
                                if (!checkFlg && !string.IsNullOrEmpty(orgTopName)) {
                                        // Candidate for the top component: title, then suffix,
                                        // then FileTypeSeparatorChar, then type. For example,
                                        // title "PartA" with type "SEM" on attempt 1 becomes
                                        // "PartA-COPY", the separator and "SEM".
                                        value = vSDDPath.GetElementTitle(orgTopName) + preValue + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(orgTopName);
                                        checkFlg = CheckExists(ctx, folderId, value);
                                }
                                // Related names are checked on every attempt, and the first
                                // collision stops the list and moves on to the next suffix.
                                if (!checkFlg && orgRelNameList != null && orgRelNameList.Count > 0) {
                                        foreach (string reltopName in orgRelNameList) {
                                                value = vSDDPath.GetElementTitle(reltopName) + preValue + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(reltopName);
                                                if (CheckExists(ctx, folderId, value)) {
                                                        checkFlg = true;
                                                        break;
                                                }
                                        }
                                }
                                
                                // Child names are checked only when the setting is not OK, that
                                // is, when the server-wide check applies.
                                if (!checkFlg && orgSubNameList != null && orgSubNameList.Count > 0 && !nameUniqueSetting) {
                                        foreach (string subName in orgSubNameList) {
                                                value = vSDDPath.GetElementTitle(subName) + preValue + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(subName);
                                                if (CheckExists(ctx, folderId, value)) {
                                                        checkFlg = true;
                                                        break;
                                                }
                                        }
                                }
                                
                                // If there are no unique data, configure the name
                                if (!checkFlg) {
                                        break;
                                }

                                num++;
                        }

                        // An empty string means the original names are free as they are.
                        return preValue;
                }
                
                // Checks the existence of components with same name
                private bool CheckExists(CommandContext ctx, string folderId, string orgName) {
                        // If no unique setting, it is folder unique.
                        bool nameUniqueSetting = this.LoadDuplicatedNameCheckSetting(ctx) == (int)ProgConst.DUPLICATED_NAME_CHECK.OK;

                        // title and type are split back out of the candidate name that
                        // CreateCopiedUniqueCompName assembled.
                        string title = vSDDPath.GetElementTitle(orgName);
                        string type = vSDDPath.GetElementType(orgName);

                        bool retVal = false;
                        // The folder check runs when the setting is OK or the type is "SCH" in any
                        // case. The server check runs only when the setting is not OK and the
                        // folder check found nothing, so an SCH name under a non-OK setting gets
                        // both checks.
                        if (nameUniqueSetting || string.Compare(vSDDPath.GetElementType(orgName), "SCH", true) == 0) {
                                if (!retVal) {
                                        retVal = this.ExistsSameNameInFolder(folderId, title, type);
                                }
                        }
                        if (!nameUniqueSetting && !retVal) {
                                retVal = this.ExistsSameNameInServer(title, type);
                        }
                        
                        return retVal;
                }
        }
}
