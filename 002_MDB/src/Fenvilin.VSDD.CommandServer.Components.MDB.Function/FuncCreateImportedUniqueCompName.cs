/*
 * Produces import names that do not collide with existing components. CreateImportedUniqueCompName
 * returns a complete name made of title, suffix, separator and type.
 * CreateImportedUniqueCompNameWithRelated returns only a suffix, checked against the top name and,
 * when one is present, its relation type. Both try the suffixes "", "-IMPORT", "-IMPORT2" and so
 * on in that order. Both rely on a unique-name setting loaded once per instance and cached in
 * isLoadSetting and uniquePartsSetting. When the setting is OK, names need only be unique under
 * one parent; otherwise they are compared with target components across the server.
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
        
        public class FuncCreateImportedUniqueCompName : BaseFunction {
                private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                /// <summary>
                /// These fields are the cache used by LoadDuplicatedNameCheckSetting; isLoadSetting
                /// becomes true on the first call even when the load fails.
                /// </summary>
                private bool isLoadSetting = false;
                private int uniquePartsSetting = 0; 
                public FuncCreateImportedUniqueCompName(FuncData funcData) : base(funcData) {
                }
                
                public string CreateImportedUniqueCompName(CommandContext ctx, string folderId, string orgCompTitle, string type) {
                        // Passing a null parentPartId makes the uniqueness check use folderId as
                        // the parent.
                        return CreateImportedUniqueCompName(ctx, folderId, orgCompTitle,type, null);
                }
                
                /// <summary>
                /// Throws ArgumentException when the title or type is empty. Otherwise it returns
                /// the first free name, which carries the type after FileTypeSeparatorChar.
                /// </summary>
                public string CreateImportedUniqueCompName(CommandContext ctx, string folderId, string orgCompTitle, string type, string parentPartId) {
                        if (string.IsNullOrEmpty(orgCompTitle)) {
                                throw new System.ArgumentException("OrgCompName is empty.");
                        }
                        if (string.IsNullOrEmpty(type)) {
                                throw new System.ArgumentException("Type is empty.");
                        }
                        
                        string retField = "";
                        int num = 0;
                        
                        string prefix = "-IMPORT";
                        
                        bool nameUniqueSetting = this.LoadDuplicatedNameCheckSetting(ctx) == (int)ProgConst.DUPLICATED_NAME_CHECK.OK;
                        
                        while (true) {
                                // retField is reset to the bare title on every pass, so suffixes
                                // replace one another instead of piling up; pass 2, for instance,
                                // gives title + "-IMPORT2".
                                retField = orgCompTitle;
                                if (num == 1) {
                                        retField += prefix;
                                }
                                if (num >= 2) {
                                        retField = retField + prefix + num.ToString();
                                }
                                
                                bool checkFlg = false;
                                
                                // Exactly one of the two checks runs on each pass, chosen by the
                                // setting.
                                if (nameUniqueSetting && !checkFlg) {
                                        // A non-empty parentPartId takes precedence over folderId
                                        // as the parent to compare against.
                                        string checkId = string.IsNullOrEmpty(parentPartId) ? folderId : parentPartId;
                                        checkFlg = this.ExistsSameParentSameName(checkId, retField, type);
                                }
                                              
                                if (!nameUniqueSetting && !checkFlg) {
                                        checkFlg = this.ExistsSameNameInServer(retField, type);
                                }
                                
                                if (!checkFlg) {
                                        break;
                                }
                                num++;
                        }

                        // Example: title "Bracket" and type "SM" with both "Bracket" and
                        // "Bracket-IMPORT" taken gives "Bracket-IMPORT2", the separator and "SM".
                        return retField + vSDDPath.FileTypeSeparatorChar + type;
                }
                
                /// <summary>
                /// A load failure is caught and ignored; that call returns
                /// DUPLICATED_NAME_CHECK.OK, and later calls return the cached uniquePartsSetting.
                /// </summary>
                private int LoadDuplicatedNameCheckSetting(CommandContext ctx) {
                        if (this.isLoadSetting) {
                                return this.uniquePartsSetting;
                        }
                        this.isLoadSetting = true;
                        
                        try {
                                FuncLoadUniqueSettingBetweenSameTypes loadUniqueSetting = new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                                int retValue = loadUniqueSetting.LoadUniqueSettingBetweenSameTypes(ctx);
                                this.uniquePartsSetting = retValue;
                                return this.uniquePartsSetting;
                        } catch {
                        }
                        return (int)ProgConst.DUPLICATED_NAME_CHECK.OK;
                }

                /// <summary>
                /// Returns true on the first component with this title, among the types
                /// GetCheckTargetTypes returns, whose parent IsTargetComponent accepts.
                /// </summary>
                private bool ExistsSameNameInServer(string title, string type) {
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
                /// Runs the same name query and returns true when a row's ParentID equals parentId;
                /// parentId is the receiver of Equals, so it must not be null.
                /// </summary>
                private bool ExistsSameParentSameName(string parentId, string title, string type) {
                        IDbComponent dbComponent = (DBManager.GetServerHandling("Component") as IDbComponent);
                        FuncLoadUpdateTarget loadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
                        
                        IList<string> checkTargetTypes = loadUpdateTarget.GetCheckTargetTypes(type);
                        using (VSDDDataReader reader = dbComponent.LoadComponentsByName(title, checkTargetTypes)) {
                                while (reader.Read()) {
                                        string checkId = reader.GetString("ParentID");
                                        if (parentId.Equals(checkId)) {
                                                return true;
                                        }
                                }
                        }
                        return false;
                }

                public string CreateImportedUniqueCompNameWithRelated(CommandContext ctx, string folderId, string orgTopName) {
                        int num = 0;

                        string retField = "-IMPORT";
                        string preValue = "";
                        
                        // The returned value is ignored here; the call only fills the cache, which
                        // CheckExists reads on every pass.
                        this.LoadDuplicatedNameCheckSetting(ctx);

                        while (true) {
                                bool checkFlg = false;
                                if (num == 1) {
                                        preValue = retField;
                                }
                                if (num >= 2) {
                                        preValue = retField + num.ToString();
                                }
                                
                                // These values do not depend on num, so they are the same on every
                                // pass.
                                string title = vSDDPath.GetElementTitle(orgTopName);
                                string type = vSDDPath.GetElementType(orgTopName);
                                string relatedType = vSDDPath.GetRelationType(orgTopName);

                                string value;
                                // The top name is checked with its own type on each pass, for
                                // example title + "-IMPORT" + separator + type on pass 1.
                                if (!checkFlg && !string.IsNullOrEmpty(orgTopName)) {
                                        value = title + preValue + vSDDPath.FileTypeSeparatorChar +type;
                                        checkFlg = this.CheckExists(ctx, folderId, value);
                                }
                                
                                // When the top name has a relation type, the same title and suffix
                                // must also be free under that type before the suffix is accepted.
                                if (!checkFlg && !string.IsNullOrEmpty(relatedType)) {
                                        value = title + preValue + vSDDPath.FileTypeSeparatorChar + relatedType;
                                        checkFlg = this.CheckExists(ctx, folderId, value);
                                }

                                if (!checkFlg) {
                                        break;
                                }

                                num++;
                        }
                        // Returns only the suffix; an empty string means both names are free
                        // unchanged.
                        return preValue;
                }
                
                private bool CheckExists(CommandContext ctx, string folderId, string orgName) {
                        // If there is no unique setting, it will be folder unique.
                        bool nameUniqueSetting = this.LoadDuplicatedNameCheckSetting(ctx) == (int)ProgConst.DUPLICATED_NAME_CHECK.OK;

                        // title and type are split back out of the candidate name built by the
                        // caller.
                        string title = vSDDPath.GetElementTitle(orgName);
                        string type = vSDDPath.GetElementType(orgName);
                        bool retVal = false;
                        
                        // The per-parent check runs when the setting is OK or the type is "SCH" in
                        // any case. The server-wide check runs only when the setting is not OK and
                        // the first check found nothing, so SCH names under a non-OK setting are
                        // checked both ways.
                        if (nameUniqueSetting || string.Compare(vSDDPath.GetElementType(orgName), "SCH", true) == 0) {
                                if (!retVal) {
                                        retVal = this.ExistsSameParentSameName(folderId, title, type);
                                }
                        }
                        if (!nameUniqueSetting && !retVal) {
                                retVal = this.ExistsSameNameInServer(title, type);
                        }
                        
                        return retVal;
                }
        }
}
