/*
 * Imports a component tree from an exported archive into the server database and the vault.
 * GetComponentFromBytes writes the archive bytes to a temporary file, extracts its root XML
 * description and its Vault and PROGRAM.DOCUMENT entries into a fresh work folder, and
 * deserializes the XML into a ComponentSetting whose first component is returned.
 * ImportComponentForReferenceParts checks the target folder, then hands off to ImportComponent.
 * ImportComponent walks the tree recursively: it picks the storage folder and final name according
 * to the Operation, deletes any component already at that path, and creates the database rows
 * through ImportComponentData. After that it imports the vault files and applies renames. An
 * instance field maps old component ids to their imported data, so a part that appears under
 * several parents is imported once and reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Archivers;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;
using Fenvilin.VSDD.Components.Importer;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Remoting;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Import function for component trees whose children may be shared parts. The shared-part map
    /// is an instance field that starts as null and is never cleared, so it carries over between
    /// recursive ImportComponent calls and between successive calls on the same instance.
    /// </summary>
    public class FuncImportComponentForReferenceParts : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        ///  Collection of object that harmored during import.
        ///  (for making the shared parts.)
        /// 
        /// </summary>
        private Dictionary<string, ComponentData> oldIdAndNewComponentDicForSharedParts = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncImportComponentForReferenceParts(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Imports one component and, through recursion, its children and its related component.
        /// componentData is passed by ref and changed in place: its Name may gain a suffix or a new
        /// title, and its ComponentId is set to the new database id. The return value is an (old
        /// title, new title) pair, set only when a child component (one with parentComponentData)
        /// ended up with a different name. Otherwise it is a default pair whose Key and Value are
        /// null.
        /// </summary>
        private KeyValuePair<string,string> ImportComponent(CommandContext commandContext, IEntityKey targetFolderKey, ComponentSetting componentSetting, ref ComponentData componentData,
            string vaultFolderPath, Operation operation , string argCommonSuffixForCopy = null, ComponentData parentComponentData = null, bool isRelated = false, ComponentData pairPartnerParentData=null,
            string newTitle = null, string commonSuffixForImport = null)
        {
            // The try/finally exists only so the "After" debug line is logged even when an
            // exception escapes.
            try
            {
                // This default pair has null Key and Value. Callers treat it as "no rename to
                // propagate".
                KeyValuePair<string, string> keyValueSemNameAfterRename = new KeyValuePair<string, string>();
                logger.Debug("Before ImportComponent();");

                // Both database handlers are needed below. If either is missing, the method throws
                // before anything has been created or deleted.
                IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
                IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
                if (dbFolder == null || dbComponent == null)
                {
                    throw new Exception();
                }
                // A local copy lets a Version0 top component store a freshly generated suffix here
                // and pass it to its children, without affecting the caller's argument.
                string commonSuffixForCopy = argCommonSuffixForCopy;


                // SM to SEM conversion happens only when the tree contains an SM type somewhere
                // and CanImportSM reports that some SEM file in the vault folder was not converted
                // from BMF. A folder with no matching SEM files counts as importable, so the SM
                // names are kept.
                if (IsContainsTypeSM(componentData) && !CanImportSM(vaultFolderPath))
                {
                    logger.Info("IsConvertedFromBMF is invalid. Convert type SM to SEM");
                    ConvertSMtoSEM(ref componentData, vaultFolderPath);
                }




                // 現在のフォルダ情報を生成
                IEntityKey currentFolderKey = new EntityKey(targetFolderKey.Handle, targetFolderKey.Path);

                // 注順に対する操作の場合に最上位注順構成部品情報に相対パスが存在する場合、
                // 相対パスの示す格納先フォルダが存在することを確認し、存在しない場合はこれを作成する
                if (!String.IsNullOrEmpty(componentData.ParentFolderRelativePath) && !operation.Equals(Operation.IMPORT_REVISIONSERIAL))
                {
                    //親情報が無い時は相対パスは、見なし変換のため無視
                    //RelatedComponentData.ParentComponentDataと同じ意味
                    if ((parentComponentData != null && parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version1))|| isRelated)
                    {
                        // inserting target's parent-path . 2017/3/2
                        string absoluteP = vSDDPath.GetPathFromRelativePath(vSDDPath.Combine(targetFolderKey.Path, componentData.ParentFolderRelativePath));


                        // 保存先のフォルダ情報を取得
                        {
                            // フォルダIDの指定ができないため、
                            // ここは、IDbComponentでなく、IDbFolderから探してみることにする。
                            // 2017/3/7
                            string folderId = dbFolder.FindFolderId(absoluteP);

                            // 保存先のフォルダがない場合は、新規に作成する
                            if (String.IsNullOrEmpty(folderId))
                            {
                                //フォルダ作成Func呼び出し用Classを作成
                                FuncCreateFolder funcCreateFolder = new FuncCreateFolder(FuncData);
                                //フォルダ作成Funcのメソッド呼び出し
                                funcCreateFolder.CreateFolder(commandContext, absoluteP, ref folderId);
                            }

                            //格納先現在のフォルダ情報を生成
                            currentFolderKey = new EntityKey(folderId, absoluteP);
                        }
                    }
                }

                // 最上位の構成部品がVault情報を持っている場合は、取込ファイル名を元に、
                // ダミー登録する対象のファイル名を生成する
                string rName = componentData.Name;
                // The type and title of the name as it arrived are kept in rElemetType and rTitle.
                // They drive the clash checks and rebuilt names, and they serve as the "before"
                // values when deciding whether a rename is needed.
                string rElemetType = vSDDPath.GetElementType(rName);
                string rTitle = vSDDPath.GetElementTitle(rName);

                // For Sem and Mol don't exist as cross.
                FuncLoadUniqueSettingBetweenSameTypes funcUniqueSetting = new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                // The flag is true only when the setting loader returns 0. It enables the SEM/MOL
                // cross-check below, and it also steers the suffix branch of
                // IMPORT_KEEPMACHINEATMIGRATE.
                bool enableDuplicateNameForSpecifiedType = funcUniqueSetting.LoadUniqueSettingBetweenSameTypes(commandContext) == 0;
                // SEM and MOL names with the same title may not coexist in one folder. The check
                // looks in the folder the component will actually be stored in, which is the
                // relative-path folder when one was resolved above.
                if ((String.Compare(rElemetType, ElementType.TYPE_SEM, true) == 0 || String.Compare(rElemetType, ElementType.TYPE_MOL, true) == 0) && enableDuplicateNameForSpecifiedType)
                {
                    // The types are compared case-insensitively, so "sem" and "SEM" both take this
                    // path.
                    string elemFolderPath = currentFolderKey.Path;
                    if (String.Compare(rElemetType, ElementType.TYPE_SEM, true) == 0)
                    {
                        // SEMがインポートされた場合は同名のMOLが存在すると重複エラーが発生するので、そのチェックを行う
                        string viceVersaName = rTitle + "." + ElementType.TYPE_MOL;
                        // For example, an incoming title "A" of SEM type makes the code look for
                        // "A", a literal ".", and the MOL type in the same folder.
                        string viceVersaPath = vSDDPath.Combine(elemFolderPath, viceVersaName);
                        // FindComponentId is called with an empty key, so the lookup is by path
                        // only. Any non-empty id means the counterpart exists.
                        if (!String.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, viceVersaPath, false)))
                        {
                            // The exception is raised before any existing component is deleted, so
                            // the database is left as it was.
                            throw new PathDuplicateException();
                        }
                    }
                    else if (String.Compare(rElemetType, ElementType.TYPE_MOL, true) == 0)
                    {
                        // MOLがインポートされた場合は同名のSEMが存在すると重複エラーが発生するので、そのチェックを行う
                        string viceVersaName = rTitle + "." + ElementType.TYPE_SEM;
                        // This mirrors the SEM case: a MOL import looks for a SEM with the same
                        // title.
                        string viceVersaPath = vSDDPath.Combine(elemFolderPath, viceVersaName);
                        if (!String.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, viceVersaPath, false)))
                        {
                            // The same duplicate exception is thrown as in the SEM case.
                            throw new PathDuplicateException();
                        }
                    }
                }

                // バージョン(v1.9.100)よりも前のClientからはインストールできないようにする
                string version = FuncData.Version;
                // A null or empty client version leaves comparableVersion null, which the check
                // below treats as too old. A non-numeric version string makes the System.Version
                // constructor throw.
                System.Version comparableVersion = null;
                if (!String.IsNullOrEmpty(version))
                {
                    comparableVersion = new System.Version(version);
                }
                // The version gate applies only to types for which CanReferType is true, and never
                // to IMPORT_REVISIONSERIAL.
                if (vSDDPath.CanReferType(rElemetType)
                    && operation != Operation.IMPORT_REVISIONSERIAL)
                {
                    // System.Version compares component by component, so "1.9.99" is below
                    // "1.9.100" and is rejected, while "1.10.0" passes.
                    if (comparableVersion == null || comparableVersion < new System.Version("1.9.100"))
                    {
                        throw new System.ArgumentException("This operation is restricted. Type is 'ASSY'. Operation is 'COPY' or 'MOVE' between other two machines. The Version of Client app is less than 'V1.9.100'. ");
                    }
                }

                // 記憶しておく
                string folderId2 = currentFolderKey.Handle;
                // This stays null for a top-level component. ImportComponentData uses its
                // emptiness to decide whether the new row is a sub item.
                string parentId = null;
                // This is the default destination path. The operation branches below may rebuild
                // it with a new name or nest it under a Version0 parent.
                string path = vSDDPath.Combine(currentFolderKey.Path, componentData.Name);

                if (parentComponentData != null)
                {
                    parentId = parentComponentData.ComponentId;
                }
                // This is set from the delete result below. When true, the closing last-write-time
                // update is skipped.
                bool updateFolder = false;

                // 【移動】で上書きの場合は、移動先に同名の部品が存在すればその部品のIDを取得する。
                // 存在しなければ空にしておく。
                string previousId = dbComponent.FindComponentId(path);

                // 【移動】で「No.2:外部CAD取込」から実施可の場合はNULL
                string stringSuffix = null;
                // Only the related-component recursion passes commonSuffixForImport. That makes a
                // related part reuse its partner's revision suffix instead of generating its own.
                if (commonSuffixForImport != null)
                {
                    stringSuffix = commonSuffixForImport;
                }
                // IMPORT_REVISIONSERIAL always imports under a new suffixed name, and it clears
                // previousId so nothing already stored is deleted.
                if (operation == Operation.IMPORT_REVISIONSERIAL)
                {
                    // 【新規】の場合は、名称空間で一意な名前を生成し、Pathを再生成
                    FuncCreateImportedUniqueCompName fiWRN = new FuncCreateImportedUniqueCompName(FuncData);
                    if(stringSuffix==null)
                    {
                        // A suffix is generated only when none was inherited, so the partner and
                        // its related component share one suffix.
                        stringSuffix = this.GetSuffixForImport(folderId2, componentData);
                    }
                    // The name is changed in place, and the path is rebuilt from the same folder
                    // with the suffixed name.
                    componentData.Name = vSDDPath.AddSuffix(componentData.Name, stringSuffix);
                    path = vSDDPath.Combine(currentFolderKey.Path, componentData.Name);

                    if (parentComponentData != null)
                    {
                        // 2.0.0.0(Format Rev5 以前)の場合の処理   配下の部品を処理する場合
                        if (parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                        {
                            // A Version0 parent stores its children inside its own element, so the
                            // child's path becomes folder/parentName/childName.
                            path = vSDDPath.Combine(currentFolderKey.Path, vSDDPath.Combine(parentComponentData.Name, componentData.Name));
                        }
                    }
                    // This discards the id found by FindComponentId, so an existing component at
                    // the old path is left untouched.
                    previousId = null;
                }
                else
                {
                    // 上書きの場合の処理
                    if (operation == Operation.OVERWRITE)
                    {
                        // OVERWRITE asks LoadUpdateTarget which stored component to replace. It
                        // sends the component's own path first, followed by the path of each
                        // direct child.
                        FuncLoadUpdateTarget funcUpdateTarget = new FuncLoadUpdateTarget(FuncData);

                        IList<IDictionary<string, object>> dataList
                            = new List<IDictionary<string, object>>();

                        // This path is the component path (folder plus name), even though the
                        // variable is called folderPath. The children's paths are built beneath
                        // it.
                        string folderPath = vSDDPath.Combine(currentFolderKey.Path, componentData.Name);
                        dataList.Add(new Dictionary<string, object>() { { "ItemType", "Component" }, { "Path", folderPath } });

                        foreach (ComponentData cmp in componentData.Components)
                        {
                            string root = vSDDPath.Combine(folderPath, cmp.Name);
                            IDictionary<string, object> map
                                = new Dictionary<string, object>() { { "ItemType", "Component" }, { "Path", root } };
                            dataList.Add(map);
                        }
                        // Only the first returned key is used. When the list is null or empty,
                        // previousId keeps the id found earlier by FindComponentId.
                        IList<IEntityKey> lst = funcUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", dataList, true, false);
                        if (lst != null)
                        {
                            if (lst.Count > 0)
                            {
                                previousId = lst[0].Handle;
                            }
                        }
                    }
                    // 【新規】で同名の部品が存在する場合、新規ファイル名を生成
                    else if (operation == Operation.IMPORT_KEEPMACHINEATMIGRATE)
                    {
                        // A caller-supplied newTitle replaces the title and keeps the type. For
                        // example, ".../Old" + separator + "SEM" with newTitle "New" becomes
                        // ".../New" + separator + "SEM" in the same parent folder.
                        if (!String.IsNullOrEmpty(newTitle))
                        {
                            path = vSDDPath.Combine(vSDDPath.GetParentFolderPath(path), newTitle + vSDDPath.TypeSeparatorChar + rElemetType);
                            componentData.Name = vSDDPath.GetName(path);
                            previousId = null;
                        }
                        else
                        {
                            // The suffix branch is taken when duplicate names are not enabled for
                            // the type, or when this component, its parent or the related
                            // partner's parent uses Version1. Otherwise the legacy branch keeps
                            // the name.
                            if ((!enableDuplicateNameForSpecifiedType) || componentData.FormatVersion.Equals(ComponentFormatVersion.Version1) || (parentComponentData != null && parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version1)) || (pairPartnerParentData != null && pairPartnerParentData.FormatVersion.Equals(ComponentFormatVersion.Version1)))
                            {

                                // commonSuffixForCopyがブランク(今までの前提部品以外)の場合は、
                                // commonSuffixForCopyに共通接尾辞(#99＋連番)を作成する
                                string suffixForCopy = GetSuffixForCopy(targetFolderKey.Handle, componentData);
                                // An inherited suffix always wins over the generated one. When
                                // none was inherited, a Version0 component stores the generated
                                // suffix so its children get the same one.
                                if (!String.IsNullOrEmpty(commonSuffixForCopy))
                                {
                                    suffixForCopy = commonSuffixForCopy;
                                }
                                else if (String.IsNullOrEmpty(commonSuffixForCopy))
                                {
                                    if (componentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                                    {
                                        commonSuffixForCopy = suffixForCopy;
                                    }
                                }
                                // The new name is title + suffix + separator + type, placed in the
                                // original parent folder.
                                path = vSDDPath.Combine(vSDDPath.GetParentFolderPath(path), rTitle + suffixForCopy + vSDDPath.TypeSeparatorChar + rElemetType);

                                if (parentComponentData != null)
                                {
                                    // 2.0.0.0(Format Rev5 以前)の場合の処理   配下の部品を処理する場合
                                    if (parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                                    {
                                        // Under a Version0 parent the suffixed name is nested
                                        // inside the parent element, as in the revision-serial
                                        // case.
                                        path = vSDDPath.Combine(currentFolderKey.Path, vSDDPath.Combine(parentComponentData.Name, vSDDPath.GetElementName(path)));
                                    }
                                }
                                // The in-memory name is updated to match, so ImportComponentData
                                // creates the row under the suffixed name.
                                componentData.Name = vSDDPath.GetName(path);
                                previousId = null;
                            }
                            else
                            {
                                // 旧config対応
                                if (parentComponentData != null)
                                {
                                    // 2.0.0.0(Format Rev5 以前)の場合の処理   配下の部品を処理する場合
                                    if (parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                                    {
                                        // The legacy configuration keeps the original name, but a
                                        // child of a Version0 parent is still moved under the
                                        // parent element.
                                        path = vSDDPath.Combine(currentFolderKey.Path, vSDDPath.Combine(parentComponentData.Name, vSDDPath.GetElementName(path)));
                                        componentData.Name = vSDDPath.GetName(path);
                                    }
                                }
                            }
                        }
                        // This looks up whatever is stored at the final path. Both the suffix
                        // branch and the legacy branch end here, so the earlier reset of
                        // previousId is replaced by this lookup result.
                        FuncLoadUpdateTarget funcUpdateTarget = new FuncLoadUpdateTarget(FuncData);
                        IEntityKey lst = funcUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", new EntityKey(null, path), null);
                        if (lst != null)
                        {
                            // A hit means the component at the final path will be deleted and
                            // replaced below. A miss clears previousId so nothing is deleted.
                            previousId = lst.Handle;
                        }
                        else
                        {
                            previousId = null;
                        }
                    }
                }

                // 過去に同じIDを保持している場合は、その古い作成日時を退避して、古いデータを削除しておく
                DateTime dstCreationTime = DateTime.MinValue;

                // Before a replaced component is deleted, its creation time is read.
                // ImportComponentData then gives the new row that original time instead of the
                // current time.
                if (!String.IsNullOrEmpty(previousId))
                {
                    dstCreationTime = dbComponent.selectCreationTimeByComponentId(previousId);
                    // 既に同じIDが存在しているため、既存構成部品を削除する
                    ComDeleteComponentInternal comDeleteComponentInternal = new ComDeleteComponentInternal(this.FuncData);
                    string computerName = this.FuncData.ClientName;
                    string userName = this.FuncData.UserName;
                    string applicationName = this.FuncData.ApplicationName;
                    // The delete result becomes updateFolder. When it is true, the final block
                    // skips updating the parent's last write time.
                    updateFolder = comDeleteComponentInternal.DeleteComponentInternal(folderId2, new EntityKey(previousId, path), false, true, computerName, userName, applicationName);
                }
                // A single timestamp is taken here and used for every new row created by this call
                // when the creation time is neither preserved nor moved.
                DateTime now = DateTime.Now;

                // 構成部品 XML データと構成部品図面ファイルのインポート。サブ部品のデータは再起的処理となる。
                ImportComponentData(folderId2, parentId, currentFolderKey.Path, ref componentData, vaultFolderPath, dstCreationTime, true, operation == Operation.OVERWRITE, now, parentComponentData);

                // ImportComponentData has just written the new database id into componentData, so
                // it is read back here for the rename and related-component steps.
                string newComponentId = componentData.ComponentId;

                VaultOperator vo = this.FuncData.VaultOperator;

                // The vault element folder at the destination path is cleared before the children
                // are processed. The vault files are imported again only after them.
                vo.DeleteElementFolder(path);

                // This collects old-to-new title pairs reported by the children. RenameSEM uses
                // them to update references to renamed children in this component's data.
                Dictionary<string, string> keyValueToBeReplaced = new Dictionary<string, string>();
                // 部品表の処理が splat 型となったため、下位部品を扱う処理も整理
                for (int i = 0; i < componentData.Components.Count; i++)
                {
                    // cd is a local copy of the list entry. The ref passed to the recursive call
                    // updates this local, not the list slot, although both refer to the same
                    // object.
                    ComponentData cd = componentData.Components[i];
                    // The first occurrence of an OLDcomponentId is imported and remembered. Later
                    // occurrences reuse the stored object instead of importing it again.
                    // OLDcomponentId must not be null, because Dictionary rejects null keys.
                    if (this.oldIdAndNewComponentDicForSharedParts == null || !this.oldIdAndNewComponentDicForSharedParts.ContainsKey(cd.OLDcomponentId))
                    {
                        // The recursion uses the child's own vault subfolder and passes this
                        // component as the parent. It also passes on the inherited copy suffix and
                        // newTitle, which the child applies to its own name in the migrate
                        // operation.
                        KeyValuePair<string, string> keyValueSemName = this.ImportComponent(
                            commandContext,
                            targetFolderKey,
                            componentSetting,
                            ref cd,
                            Path.Combine(vaultFolderPath, cd.Name),
                            operation, commonSuffixForCopy, componentData, false, null, newTitle, null);
                        if (this.oldIdAndNewComponentDicForSharedParts == null)
                        {
                            this.oldIdAndNewComponentDicForSharedParts = new Dictionary<string, ComponentData>();
                        }
                        // The entry is added after the child's import finishes, so the stored
                        // object already carries the child's new id and name.
                        this.oldIdAndNewComponentDicForSharedParts.Add(cd.OLDcomponentId, cd);
                        // A child rename is recorded only when both titles are present. A later
                        // child with the same old title overwrites the earlier pair.
                        if (!string.IsNullOrEmpty(keyValueSemName.Key) && !string.IsNullOrEmpty(keyValueSemName.Value))
                        {
                            keyValueToBeReplaced[keyValueSemName.Key] = keyValueSemName.Value;
                        }
                    }
                    else
                    {
                        // Reusing a shared part keeps the existing imported object. This
                        // position's Number is copied onto that shared instance before it is used
                        // for the reference row.
                        string oldName = cd.Name;
                        cd = this.oldIdAndNewComponentDicForSharedParts[cd.OLDcomponentId];
                        cd.Number = componentData.Components[i].Number;
                        // If the shared part was stored under a different name than this
                        // occurrence used (compared case-insensitively), a title mapping is added
                        // so this parent's data is renamed as well.
                        if (String.Compare(oldName, cd.Name, true) != 0)
                        {
                            keyValueToBeReplaced[vSDDPath.GetElementTitle(oldName)] = vSDDPath.GetElementTitle(cd.Name);
                        }
                    }

                    // Only a Version1 parent records a reference row from the child id to this
                    // parent's path and number. A reused shared part therefore gets one reference
                    // row per parent.
                    if(componentData.FormatVersion.Equals(ComponentFormatVersion.Version1))
                        this.insertComponentReference(cd.ComponentId, path, cd.Number);
                }

                // AddComponent - 見なし変換された親部品情報が渡された場合
                // 見なし変換変数を作成
                if (componentData.RelatedComponentData != null)
                {
                    // The related component is imported with isRelated set, so its relative folder
                    // path is honoured. It gets no parent, this component's parent as
                    // pairPartnerParentData, and this call's suffix as its import suffix.
                    ComponentData newRelatedComponent = componentData.RelatedComponentData;
                    ImportComponent(commandContext, targetFolderKey, componentSetting, ref newRelatedComponent, Path.Combine(vaultFolderPath, componentData.RelatedComponentData.Name), operation, commonSuffixForCopy, null, true, parentComponentData, newTitle, stringSuffix);

                    FuncUpdateRelatedComponent func = new FuncUpdateRelatedComponent(this.FuncData);
                    // By default the related component is taken as the SEM side and this component
                    // as the MOL side. The check below swaps them when this component itself has a
                    // SEM-like type.
                    string sem = componentData.RelatedComponentData.ComponentId;
                    string mol = componentData.ComponentId;
                    // SEM, SM, BEND and any type starting with "BEND$" (all compared
                    // case-insensitively) count as the SEM side of the pair.
                    if (String.Compare(ElementType.TYPE_SEM, vSDDPath.GetElementType(componentData.Name), true) == 0
                        || String.Compare(ElementType.TYPE_SM, vSDDPath.GetElementType(componentData.Name), true) == 0
                        || String.Compare(ElementType.TYPE_BEND, vSDDPath.GetElementType(componentData.Name), true) == 0
                        || vSDDPath.GetElementType(componentData.Name).StartsWith("BEND$", StringComparison.CurrentCultureIgnoreCase))

                    {
                        sem = componentData.ComponentId;
                        mol = componentData.RelatedComponentData.ComponentId;
                    }

                    // 見なしSEM-MOLの紐付けを故意にした(IDを再発行した)ので、Update文をコール
                    func.UpdateRelatedComponentByID(sem, mol);
                }
                // Vault files are imported only when the extracted folder exists and holds at
                // least one entry. An empty or missing folder leaves the vault element empty after
                // the delete above.
                DirectoryInfo cDirInfo = new DirectoryInfo(vaultFolderPath);

                if (cDirInfo.Exists && cDirInfo.GetFileSystemInfos().Length > 0)
                {
                    // The format version is set on the shared VaultOperator just before
                    // ImportVault, so it matches the component being imported.
                    vo.FormatVersion = componentData.FormatVersion;
                    vo.ImportVault(path, vaultFolderPath, componentSetting.ExportFileVersion, null);
                }
                // operationがOVERWRITEの場合 名前更新処理をスキップする。
                if (!Operation.OVERWRITE.Equals(operation))
                {
                    // リネーム処理
                    FuncRenameSEM renameSEM = new FuncRenameSEM(FuncData);
                    // リネーム操作を行う場合 かつ 名称文字列 の差分が存在しない場合はなにもしない。
                    string title = vSDDPath.GetElementTitle(componentData.Name);
                    // SEMは、インポート時に既存チェックで同一の物が存在していると、ここまでに全ての処理が
                    // スキップされる為、Titleの文字列は常に一緒の値がインポート後の
                    // Renameに渡される為、他の構成部品にデータが反映されない。


                    if ((String.Compare(rTitle, title, true) != 0) || (keyValueToBeReplaced != null && keyValueToBeReplaced.Count > 0))
                    {
                        // RenameSEM runs when the title changed during import or when any child
                        // was renamed. Passing the map lets one call update both the component's
                        // own title and the titles of its children.
                        renameSEM.RenameSEM(commandContext, new EntityKey(newComponentId, path), title, keyValueToBeReplaced);
                        // Only a child reports its rename upward, so that its parent's rename step
                        // can include it in keyValueToBeReplaced.
                        if (parentComponentData != null && string.Compare(rName, componentData.Name, true) != 0)
                        {
                            keyValueSemNameAfterRename = new KeyValuePair<string, string>(vSDDPath.GetElementTitle(rName), vSDDPath.GetElementTitle(componentData.Name));
                        }
                    }
                    // The component's SEM document is renamed from the original title to the
                    // current one even when the two are equal, in which case the new file name
                    // matches the old.
                    RenameDocument(newComponentId, rTitle, vSDDPath.GetElementTitle(componentData.Name));
                }

                // When the delete step already reported a folder update, the last-write-time
                // update below is skipped.
                if (!updateFolder)
                {
                    // 処理した構成部品の 最終更新日時 を格納
                    // 部品表配下の場合は直接下位の構成部品にUPDATE
                    if (parentComponentData != null)
                    {
                        // A child updates its parent component's last write time.
                        Hashtable hashCompParam = new Hashtable()
                    {
                        {"@componentId", parentId}
                    };
                        // This updates the last write time of the parent component whose id was
                        // read earlier.
                        dbComponent.UpdateComponentLastWriteTime(hashCompParam);
                    }
                    else
                    {
                        // 直下の部品は自分のフォルダ情報を最終更新日時に
                        Hashtable hashFolderParam = new Hashtable()
                    {
                        {"@folderId", currentFolderKey.Handle}
                    };
                        // A top-level component updates the last write time of the folder it was
                        // stored in.
                        dbFolder.UpdateParentFolderLastWriteTime(hashFolderParam);
                    }
                }

                // This is the rename pair set at 411, or the default pair when no rename applied.
                return keyValueSemNameAfterRename;
            }
            finally
            {
                // This line is logged even when an exception leaves the method.
                logger.Debug("After ImportComponent();");
            }
        }
        /// <summary>
        /// SM(タイプありソリッド)が含まれているかどうかを判定
        /// </summary>
        /// <param name="componentData">チェック対象とするComponentDataオブジェクト</param>
        /// <returns></returns>
        private bool IsContainsTypeSM(ComponentData componentData)
        {
            // This walks the whole tree, not just the direct children. The type comparison ignores
            // case.
            foreach (string elementType in GetSubComponentTypesFromComponentData(componentData))
            {
                if (String.Compare(elementType, ElementType.TYPE_SM, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ComponentDataが保持するコンポーネント名からタイプを返します
        /// </summary>
        /// <param name="componentData"></param>
        /// <returns></returns>
        private List<string> GetSubComponentTypesFromComponentData(ComponentData componentData)
        {
            // The list collects the distinct types of the component and all its descendants,
            // starting with the component's own type. Contains is case-sensitive, so types that
            // differ only in case are both kept.
            List<string> elementTypeList = new List<string>();

            string elementType = vSDDPath.GetElementType(componentData.Name);
            elementTypeList.Add(elementType);

            //サブコンポーネントを処理
            foreach (ComponentData subComponentData in componentData.Components)
            {
                // Each child's subtree is collected recursively and then merged, skipping types
                // already in the list.
                foreach (string subElementType in GetSubComponentTypesFromComponentData(subComponentData))
                {
                    //リストに格納されていない場合は加える
                    if (!elementTypeList.Contains(subElementType))
                    {
                        elementTypeList.Add(subElementType);
                    }
                }
            }

            // For example, a top component of SEM type with children of SM and SEM types returns
            // the SEM type followed by the SM type.
            return elementTypeList;
        }

        /// <summary>
        /// SM(タイプありソリッド)が直下にあるSEM(スタンドアロンモデル)にインポートできるかどうかを判定
        /// </summary>
        /// <param name="sourcePath">インポート対象のパス</param>
        /// <returns></returns>
        private bool CanImportSM(string sourcePath)
        {

            // Directory.GetFiles throws when sourcePath does not exist, so the vault folder must
            // already be extracted. The method returns false at the first SEM file that was not
            // converted from BMF, and true when every match passes or there are no matches.
            foreach (string fileName in Directory.GetFiles(sourcePath))
            {

                //拡張子が.SEMなら
                if (String.Compare(Path.GetExtension(Path.GetFileNameWithoutExtension(fileName)), ".SEM", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    // The extension test looks at the name with its last extension removed. For
                    // example, "part.SEM.tmp" becomes "part.SEM" and matches, but plain "part.SEM"
                    // becomes "part" and does not.
                    string semFilePath = Path.Combine(sourcePath, fileName);
                    //SMの判定
                    if (!IsConvertedFromBMF(semFilePath))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// SEMがSMから変換されたものか1ファイルだけ判定
        /// </summary>
        /// <param name="semFilePath"></param>
        /// <returns></returns>
        private bool IsConvertedFromBMF(string semFilePath)
        {
            // The check runs on a copy in the system temp folder that keeps the same file name. An
            // existing temp file with that name is overwritten.
            bool result = false;
            string semFilePathTemp = Path.Combine(Path.GetTempPath(), Path.GetFileName(semFilePath));
            logger.DebugFormat("Path.GetTempPath 306 START value = {0}", semFilePathTemp);

            try
            {
                //半角英数字のファイル名に変更してSEMHandlerを呼ぶ
                File.Copy(semFilePath, semFilePathTemp, true);
                // Any exception from the copy or from the handler is swallowed and leaves result
                // false, so a failed check counts as "not converted".
                result = SEMHandlerWrapper.IsConvertedFromBMF(semFilePathTemp);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The temp copy is removed whether or not the check succeeded.
                if (File.Exists(semFilePathTemp))
                {
                    File.Delete(semFilePathTemp);
                    logger.DebugFormat("Path.GetTempPath 306 END value = {0}", semFilePathTemp);
                }
            }

            return result;
        }

        /// <summary>
        /// SM(タイプありソリッド)モデルをSEM(スタンドアロンモデル)に変換
        /// </summary>
        /// <param name="sourcePath">変換対象のパス</param>
        private void ConvertSMtoSEM(ref ComponentData componentData, string sourcePath)
        {
            // Only the top component and its direct children are renamed from the SM type to the
            // SEM type, keeping their titles. Deeper descendants keep their names.
            string elementTitle = vSDDPath.GetElementTitle(componentData.Name);
            // SMモデラーで登録したコンポーネントSMをSEMモデラーで登録したコンポーネントSEMとして登録する
            if (String.Compare(vSDDPath.GetElementType(componentData.Name), ElementType.TYPE_SM, true) == 0)
            {
                string newComponentName = elementTitle + vSDDPath.TypeSeparatorChar + ElementType.TYPE_SEM;
                componentData.Name = newComponentName;
            }

            //サブコンポーネントも「.SM」から「.SEM」に変更
            foreach (var subData in componentData.Components)
            {
                string subElementTitle = vSDDPath.GetElementTitle(subData.Name);
                if (String.Compare(vSDDPath.GetElementType(subData.Name), ElementType.TYPE_SM, true) == 0)
                {
                    string newComponentName = subElementTitle + vSDDPath.TypeSeparatorChar + ElementType.TYPE_SEM;

                    // SMフォルダをSEMフォルダに変更
                    string sourceSubComponentDir = Path.Combine(sourcePath, subData.Name);
                    if (Directory.Exists(sourceSubComponentDir))
                    {
                        string destSubComponentDir = Path.Combine(sourcePath, newComponentName);
                        Directory.Move(sourceSubComponentDir, destSubComponentDir);
                    }

                    // The name is changed even when no vault folder existed for the child.
                    subData.Name = newComponentName;
                }
            }
        
        }

        /// <summary>
        /// 構成部品情報の取込みを行う。
        /// </summary>
        private void ImportComponentData(string parentFolderId, string parentComponentId, string folderPath, ref ComponentData componentData, string vaultFolderPath, DateTime dstCreationTime, bool isTop, bool byMove, DateTime now, ComponentData parentComponentData)
        {
            // Builds the database row for one component, then imports its attributes, documents
            // and SEM model update times. The new id is written back into componentData.
            logger.Debug("Before ImportComponentData();");

            // △パス情報と名称を記録する

            string name = componentData.Name;
            string title = vSDDPath.GetElementTitle(name);
            string type = vSDDPath.GetElementType(name);
            string path = vSDDPath.Combine(folderPath, name);

            string parentPath = null;
            // The parent folder path is resolved through the maintenance lookup. Version1
            // components are placed directly under it, and that path is then used when documents
            // are imported.
            ComGetParentFolderPath comGetParentFolderPath = new ComGetParentFolderPath(this.FuncData);
            //Vaultの保守用親フォルダを取得
            parentPath = comGetParentFolderPath.GetParentFolderPath(folderPath, true);

            if (componentData.FormatVersion.Equals(ComponentFormatVersion.Version1))
            {            
                path = vSDDPath.Combine(parentPath, name);
            }


            // A component counts as a sub item exactly when a parent component id was supplied.
            bool isSubItem = !String.IsNullOrEmpty(parentComponentId);

            string id = null;
            Dictionary<string, object> hashCompParam = new Dictionary<string, object>();
            hashCompParam.Add("Title", title);
            hashCompParam.Add("Type", type);
            hashCompParam.Add("Uses", componentData.Uses);
            hashCompParam.Add("Comment", componentData.Comment);
            // Import対象にDisableProcessingがない場合は0を設定
            if (String.IsNullOrEmpty(componentData.DisableProcessing))
            {
                // A missing DisableProcessing value is stored as "0".
                hashCompParam.Add("DisableProcessing", "0");
            }
            else
            {
                hashCompParam.Add("DisableProcessing", componentData.DisableProcessing);
            }

            // The creation time is chosen in order of preference. The time kept from a deleted
            // predecessor comes first, then the current time when not moving, and otherwise the
            // time recorded in the import data, which must match Exporter.DATETIME_FORMAT or
            // ParseExact throws.
            if (dstCreationTime != DateTime.MinValue)
            {
                hashCompParam.Add("CreationTime", dstCreationTime);
            }
            else if (!byMove)
            {
                hashCompParam.Add("CreationTime", now);
            }
            else
            {
                DateTime cTime = DateTime.ParseExact(componentData.CreationTime, Exporter.DATETIME_FORMAT, null);
                hashCompParam.Add("CreationTime", cTime);
            }

            // The last write time always comes from the import data. An empty or badly formatted
            // value makes ParseExact throw before any row is created.
            DateTime lTime = DateTime.ParseExact(componentData.LastWriteTime, Exporter.DATETIME_FORMAT, null);
            hashCompParam.Add("LastWriteTime", lTime);
            hashCompParam.Add("ApplicationVersion", componentData.ApplicationVersion);

            //Func起動して呼び出し処理を記載
            FuncCreateComponent funcCreateComponent = new FuncCreateComponent(FuncData);
            string tmpParentFolderId = parentFolderId;
            // A sub-type child of a Version0 parent is created under the parent component id
            // instead of the folder id.
            if (isSubItem)
            {
                if (parentComponentData.FormatVersion.Equals(ComponentFormatVersion.Version0) && vSDDPath.IsSubType(type))
                {
                    tmpParentFolderId = parentComponentId;
                }
            }
            id = funcCreateComponent.CreateComponentInternal(tmpParentFolderId, null, hashCompParam, isSubItem);
            componentData.ComponentId = id;

            // Attributes are stored under the folder path rather than the component path. The
            // parent's format decides whether "quantity" is kept, and a top-level component is
            // treated as Version0, so its quantity attribute is kept.
            ImportAttributeData(id, folderPath, "Component", componentData.Attributes, parentComponentData != null ? parentComponentData.FormatVersion : ComponentFormatVersion.Version0);

            // Documents are owned by the new component id and placed under the component path,
            // which for Version1 is based on the maintenance parent folder.
            ImportDocumentData(parentFolderId, id, path, componentData, vaultFolderPath);
            importSemMoldelUpdateTime(id, componentData.SemModelFlatLayoutUpateTime, componentData.SemModelMergedUnfoldUpateTime);

            logger.Debug("After ImportComponentData();");
        }

        internal void importSemMoldelUpdateTime(string newComponentId, string flatLayout, string mergedUnfold)
        {
            // When both times are missing nothing is written. When only one is missing, that one
            // is stored as DateTime.MinValue.
            if (string.IsNullOrEmpty(flatLayout) && string.IsNullOrEmpty(mergedUnfold))
            {
                logger.Info("Import data has no SemModelUpdateTime.Do not insert SemModelUpdateTime.");
                return;
            }

            DateTime flatLayout_DateTime = convertString2DateTime(flatLayout);
            DateTime mergedUnfold_DateTime = convertString2DateTime(mergedUnfold);

            IDbSemModelUpdateTime semModelUpdateTimeDB = FuncData.DBManager.GetServerHandlingSemModelUpdateTime();
            semModelUpdateTimeDB.Insert(newComponentId, flatLayout_DateTime, mergedUnfold_DateTime);
        }

        private DateTime convertString2DateTime(string dateTime)
        {
            // An empty string maps to DateTime.MinValue. Any other value must match
            // Exporter.DATETIME_FORMAT.
            DateTime dateTime_DateTime = DateTime.MinValue;

            if (!string.IsNullOrEmpty(dateTime))
            {
                dateTime_DateTime = DateTime.ParseExact(dateTime, Exporter.DATETIME_FORMAT, null);
            }

            return dateTime_DateTime;
        }
        /// <summary>
        /// 属性情報の取込みを行う。
        /// </summary>
        private void ImportAttributeData(string ownerId, string elementPath, string objectType, AttributeCollection attributes)
        {
            // This overload always uses Version0 as the parent format, so a "quantity" attribute
            // is never filtered here. Document attributes go through this path.
            ImportAttributeData(ownerId, elementPath, objectType, attributes, ComponentFormatVersion.Version0);
        }

        /// <summary>
        /// 属性情報の取込みを行う。
        /// </summary>
        internal void ImportAttributeData(string ownerId, string elementPath, string objectType, AttributeCollection attributes, ComponentFormatVersion parentFormat)
        {
            // Attributes with an empty key or value are skipped. "quantity" (compared
            // case-insensitively) is dropped when the parent is Version1, and tube attribute names
            // are left to ImportTubeData.
            logger.Debug("Before ImportAttributeData();");
            FuncCreateAttribute createAttribute = new FuncCreateAttribute(FuncData);
            foreach (AttributeData att in attributes)
            {
                if (!String.IsNullOrEmpty(att.Key) && !String.IsNullOrEmpty(att.Value))
                {
                    if (!(parentFormat.Equals(ComponentFormatVersion.Version1) && String.Compare(att.Key, "quantity", true) == 0) && !ComponentsConst.AttributeNamesForTube.Contains(att.Key))
                    {
                        createAttribute.CreateAttributeInternal(new EntityKey(ownerId, elementPath), objectType, att.Key, att.Value, false, false);
                    }
                }
            }
            // Tube情報は出力されてくる属性を専用テーブルに登録
            ImportTubeData(ownerId, attributes);
            logger.Debug("After ImportAttributeData();");
        }

        /// <summary>
        /// 図面情報の取込みを行う。
        /// </summary>
        internal void ImportDocumentData(string parentFolderId, string parentComponentId, string elementPath, ComponentData componentData, string vaultFolderPath)
        {
            // Each document gets a freshly generated id. Its owner is the component when a
            // component id is given, otherwise the folder.
            logger.Debug("Before ImportDocumentData();");
            foreach (DocumentData doc in componentData.Documents)
            {
                string path = vSDDPath.Combine(elementPath, doc.Name);

                string title = vSDDPath.GetElementTitle(path);
                string type = vSDDPath.GetElementType(path);

                string ownerId;

                if (!String.IsNullOrEmpty(parentComponentId))
                {
                    ownerId = parentComponentId;
                }
                else
                {
                    ownerId = parentFolderId;
                }
                string documentId = ComponentsUtil.CreateDocumentId();
                Hashtable hashDocInfo = new Hashtable();
                hashDocInfo.Add("@documentId", documentId);
                hashDocInfo.Add("@ownerId", ownerId);
                hashDocInfo.Add("@name", title);
                hashDocInfo.Add("@type", type);
                hashDocInfo.Add("@comment", doc.Comment);
                // Both times must match Exporter.DATETIME_FORMAT. They are stored as strings
                // formatted by DateTime.ToString with the current culture.
                DateTime cTime = DateTime.ParseExact(doc.CreationTime, Exporter.DATETIME_FORMAT, null);
                hashDocInfo.Add("@creationTime", cTime.ToString());
                DateTime lTime = DateTime.ParseExact(doc.LastWriteTime, Exporter.DATETIME_FORMAT, null);
                hashDocInfo.Add("@lastWriteTime", lTime.ToString());
                // The handler is fetched inside the loop, so a missing handler throws only when
                // there is at least one document.
                IDbDocument dbDocument = this.FuncData.DBManager.GetServerHandlingDocument();
                if (dbDocument == null)
                {
                    throw new Exception();
                }
                dbDocument.Insert(hashDocInfo);

                // 図面アイコンフラグの追加
                ComAddDocIconFlg comAddDocIconFlg = new ComAddDocIconFlg(FuncData);
                // The icon flag is added once for each document, keyed by the owner and the
                // document type.
                comAddDocIconFlg.AddDocIconFlg(ownerId, type);

                //属性を所持しているなら取込み
                if (doc.Attributes.Count > 0)
                {
                    // Document attributes go through the Version0 overload, so "quantity" is kept
                    // for documents.
                    ImportAttributeData(documentId, path, "Document", doc.Attributes);
                }
            }
            logger.Debug("After ImportDocumentData();");
        }

        /// <summary>
        /// The document is found by the old title with a ".SEM" extension and a fixed type id, and
        /// renamed to the new title with the same extension and type id.
        /// </summary>
        private void RenameDocument(string componentId, string oldTitle, string newTitle)
        {
            string extension = ".SEM";
            string typeId = "11000";
            IDbDocument dbDoc = this.DBManager.GetServerHandlingDocument();
            string docId = dbDoc.FindDocumentId(componentId, oldTitle + extension, typeId);

            Hashtable hash = new Hashtable
            {
                { "@fileName", newTitle + extension },
                { "@fileType", typeId },
                { "@documentId", docId }
            };
            dbDoc.RenameDocument(hash);
        }

        /// <summary>
        /// Function
        /// </summary>
        /// <returns></returns>
        public string ImportComponentForReferenceParts(
            CommandContext commandContext,
            IEntityKey targetFolderKey,
            Operation operation,
            ComponentSetting componentSetting,
            ref ComponentData componentData,
            string topVaultFolderPath,
            string newTitle
        )
        {
            //　既存フォルダの情報かチェック
            ComCheckExisting comCheckExisting = new ComCheckExisting(this.FuncData);

            // The target folder must exist. Its resolved handle and path are written back into the
            // caller's targetFolderKey, so the caller sees the normalized values.
            string folderId;
            string folderPath;

            //存在するならフォルダハンドル、パス、存在しないならNullが返ってくる
            if (!comCheckExisting.CheckExisting(null, "FolderVerify", targetFolderKey.Handle, targetFolderKey.Path, out folderId, out folderPath))
            {
                // A missing folder raises an ArgumentException before any import work begins.
                throw new ArgumentException(String.Format("folder does not exists. folderpath:[{0}]", targetFolderKey.Path));
            }
            //フォルダハンドルとパス情報を再度取得
            targetFolderKey.Handle = folderId;
            targetFolderKey.Path = folderPath;

            string commonSuffixForCopy = null;
            // This is the top-level import call: it has no parent, is not a related part and has
            // no pair partner. It passes newTitle through.
            ImportComponent(commandContext, targetFolderKey, componentSetting, ref componentData, topVaultFolderPath, operation, commonSuffixForCopy,
                parentComponentData: null, isRelated: false, pairPartnerParentData: null, newTitle: newTitle);

            return commonSuffixForCopy;

        }

        /// <summary>
        /// ComponentDataクラスからファイル名で使用できるサスペンド名を作る
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="topComponentData"></param>
        /// <returns></returns>
        private string GetSuffixForCopy(string folderId, ComponentData topComponentData)
        {
            GetNameList(topComponentData, null);
            
            FuncCreateCopiedUniqueCompName funcCreateCopiedUniqueCompName = new FuncCreateCopiedUniqueCompName(this.FuncData);
            // The unique-name generator receives the top name, the names of Version0 children and
            // the names of any related components, so the suffix it creates avoids clashes for all
            // of them.
            return funcCreateCopiedUniqueCompName.CreateCopiedUniqueCompName(null, folderId, topComponentData.Name, GetNameList(topComponentData, null), GetRelatedNameList(topComponentData, null));


        }

        /// <summary>
        /// 直下コンポとサブコンポの名称を配列で格納。
        /// </summary>
        /// <param name="componentData"></param>
        /// <param name="nameList"></param>
        /// <returns></returns>
        private IList<string> GetNameList(ComponentData componentData, IList<string> nameList)
        {
            // The result starts with a copy of the seed list. Child names are added only for
            // Version0 data, and the component's own name goes last. For example, Version0 "A"
            // with children "B" and "C" gives B, C, A, while Version1 "A" gives A only.
            List<string> names = new List<string>();
            if (nameList != null)
            {
                names.AddRange(nameList);
            }

            if (componentData.Components != null)
            {
                //Rev5以前の場合はサブコンポを含んでいる
                if (componentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                {
                    foreach (ComponentData subCompData in componentData.Components)
                    {
                        names.Add(subCompData.Name);
                    }
                }
            }
            //こっちはノンサブコンポ
            names.Add(componentData.Name);
            return names;
        }

        /// <summary>
        /// 見なしコンポの名称を配列で格納。
        /// </summary>
        /// <param name="componentData"></param>
        /// <param name="nameList"></param>
        /// <returns></returns>
        private IList<string> GetRelatedNameList(ComponentData componentData, IList<string> nameList)
        {
            // This follows the same order as GetNameList but adds related component names instead,
            // skipping children and a top component that have none.
            List<string> names = new List<string>();
            if (nameList != null)
            {
                names.AddRange(nameList);
            }

            if (componentData.Components != null)
            {
                //Rev5以前の場合はサブコンポを含んでいる
                if (componentData.FormatVersion.Equals(ComponentFormatVersion.Version0))
                {
                    foreach (ComponentData subCompData in componentData.Components)
                    {
                        //リレーテッドがnullの場合はとばす
                        if (subCompData.RelatedComponentData != null)
                        {
                            names.Add(subCompData.RelatedComponentData.Name);
                        }

                    }
                }
            }
            //こっちはノンサブコンポ
            //リレーテッドがnullの場合はとばす
            if (componentData.RelatedComponentData != null)
            {
                names.Add(componentData.RelatedComponentData.Name);
            }
            return names;
        }


        /// <summary>
        /// バイト配列からComponentDataとComponentSettingと展開したフォルダパスと元ZIPのパスを取得する
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="componentData"></param>
        /// <param name="componentSetting"></param>
        /// <param name="workDirPath"></param>
        /// <param name="arcFilePath"></param>
        public void GetComponentFromBytes(byte[] bytes, ref ComponentData componentData, ref ComponentSetting componentSetting, ref string workDirPath, ref string arcFilePath)
        {
            // The archive bytes are written to a new temporary file. Its path is returned through
            // arcFilePath.
            arcFilePath = Path.GetTempFileName();
            logger.DebugFormat("Path.GetTempFileName 218 START value = {0}", arcFilePath);
            using (FileStream fs = new FileStream(arcFilePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        
            string baseDir = vSDDInfo.TempDirectoryPath;

            // The work folder name comes from the current time's minutes, seconds and fractional
            // seconds. An existing folder with that name is deleted so the extraction starts
            // empty.
            workDirPath = Path.Combine(baseDir, DateTime.Now.ToString("Bmmssfff"));
            if (Directory.Exists(workDirPath))
            {
                Directory.Delete(workDirPath, true);
            }
            Directory.CreateDirectory(workDirPath);

            // The archive is opened as a ZIP. A null archiver throws before anything is extracted.
            using (IvSDDArchiver arc = vSDDArchiverFactory.CreateArchiver("ZIP", arcFilePath))
            {
                if (arc == null)
                {
                    throw new Exception("IvSDDArchiver is Null");
                }

                Uri[] arrUri = arc.GetUris();
                string xmlFilePath = null;
                foreach (Uri uri in arrUri)
                {
                    // Entry strings start with "/". After the first character is removed, a name
                    // with no further "/" is at the archive root. For example, "/Setting.xml"
                    // becomes "Setting.xml".
                    string p = uri.OriginalString;
                    if (p.Length > 1)
                    {
                        p = p.Substring(1);
                        int indexSlash = p.IndexOf('/');
                        if (indexSlash < 0)
                        {
                            if (Path.GetExtension(p).Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Only the first root-level ".xml" entry is extracted. Its escaped
                                // name is decoded before the target path is built.
                                xmlFilePath = GetExtractPath(workDirPath, Uri.UnescapeDataString(p));
                                arc.ExtractTo(uri.OriginalString, xmlFilePath);
                                break;
                            }
                        }
                    }
                }
                // An archive without a root-level XML file cannot be imported.
                if (xmlFilePath == null)
                {
                    throw new ApplicationException("XML file Not Found in " + arcFilePath);
                }
                componentSetting = LoadImportData(xmlFilePath);
                // Only the first component in the setting is used as the root of the import.
                componentData = componentSetting.Components[0];
                // The root component's attributes are rebuilt keeping only those with a non-empty
                // value. Child components are not filtered here.
                AttributeCollection newAttributes = new AttributeCollection();

                for (int i = 0; i < componentData.Attributes.Count; i++)
                {
                    if (!string.IsNullOrEmpty(componentData.Attributes[i].Value))
                    {
                        newAttributes.Add(componentData.Attributes[i]);
                    }
                }

                componentData.Attributes = newAttributes;

                // The XML file is deleted after loading, so the work folder holds only extracted
                // content.
                File.Delete(xmlFilePath);

                string vaultRootPath = "/Vault/";
                int rootLength = vaultRootPath.Length;


                // Entries under "/Vault/" are extracted with that prefix removed. For example,
                // "/Vault/A/x.dat" ends up at workDir/A/x.dat.
                foreach (Uri uri in arrUri)
                {
                    string p = uri.OriginalString;
                    if (p.StartsWith(vaultRootPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        p = p.Substring(rootLength);
                        string path = GetExtractPath(workDirPath, Uri.UnescapeDataString(p));
                        arc.ExtractTo(uri.OriginalString, path);
                    }
                }

                // PROGRAM.DOCUMENT entries are extracted into the same work folder root, again
                // with their prefix removed.
                string pdRootPath = "/PROGRAM.DOCUMENT/";
                foreach (Uri uri in arrUri)
                {
                    string p = uri.OriginalString;
                    if (p.StartsWith(pdRootPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        p = p.Substring(pdRootPath.Length);
                        string path = GetExtractPath(workDirPath, Uri.UnescapeDataString(p));
                        arc.ExtractTo(uri.OriginalString, path);
                    }
                }
            }
        }


        private static string GetExtractPath(string baseDir, string relativePath)
        {
            // The base path is normalized to end with a separator. Without it, an entry resolving
            // to a sibling folder such as ".../work2" would still pass the prefix test against
            // ".../work".
            string basePath = Path.GetFullPath(baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // An entry that resolves outside the work folder, for example "../x", throws instead
            // of being written. The prefix comparison ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("Archive entry is outside the extraction folder: " + relativePath);
            }
            return fullPath;
        }

        private ComponentSetting LoadImportData(string importFileName)
        {
            ComponentSetting setting = null;

            // XmlSerializer throws InvalidOperationException when the file does not match the
            // ComponentSetting shape.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ComponentSetting));
            using (FileStream fileStream = new FileStream(importFileName, FileMode.Open, FileAccess.Read))
            {
                setting = (ComponentSetting)xmlSerializer.Deserialize(fileStream);
            }

            return setting;
        }


        /// <summary>
        /// 見なし部品表（見なし変換されたアセンブリ）の紐付け情報をDBに記録する
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parentPartsPath"></param>
        /// <param name="number"></param>
        internal void insertComponentReference(String id, String parentPartsPath, int number)
        {
            // FormatVersion is set to Version1 before the insert, so the reference row is written
            // in the Version1 form.
            ComSaveComponent comSaveComponent = new ComSaveComponent(this.FuncData);
            //Rev6取込対応
            comSaveComponent.FormatVersion = ComponentFormatVersion.Version1;

            comSaveComponent.InsertComponentReference(id, parentPartsPath, number);
        }


        /// <summary>
        /// 既存のコンポーネントがあれば削除する。
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="folderPath"></param>
        /// <param name="componentData"></param>
        /// <param name="computerName"></param>
        /// <param name="userName"></param>
        /// <param name="applicationName"></param>
        private void DeleteExistingComponent(string folderId, string folderPath, ComponentData componentData, string computerName, string userName, string applicationName)
        {
            // 下位部品の削除
            if (componentData.FormatVersion.Equals(ComponentFormatVersion.Version1) && componentData.Components != null)
            {
                // For Version1 data the children are deleted first, depth-first, before the
                // component itself.
                foreach (ComponentData childComponent in componentData.Components)
                {
                    this.DeleteExistingComponent(folderId, folderPath, childComponent, computerName, userName, applicationName);
                }
            }

            // Each component is looked up by folder path plus name, so Version1 children are
            // assumed to sit directly in the same folder.
            string fullPath = vSDDPath.Combine(folderPath, componentData.Name);
            
            
            ComCheckExisting comCheckExisting = new ComCheckExisting(this.FuncData);
            string componentId;
            string outFullPath;

            // A component is deleted only when CheckExisting finds it. Components that are not
            // found are skipped without error.
            if (comCheckExisting.CheckExisting(null, "Component", null, fullPath, out componentId, out outFullPath))
            {

                ComDeleteComponentInternal comDeleteComponentInternal = new ComDeleteComponentInternal(this.FuncData);

                comDeleteComponentInternal.DeleteComponentInternal(folderId, new EntityKey(componentId, outFullPath), false, true, computerName, userName, applicationName);

            }
        }

        /// <summary>
        /// TubeInfo情報の取込みを行う。
        /// </summary>
        private void ImportTubeData(string componentId, AttributeCollection attributes)
        {
            // Only attributes with a non-empty key and value and a tube attribute name are
            // collected. A repeated key makes Dictionary.Add throw.
            IDictionary<string, vSDDAttribute> tubeDicAtr = new Dictionary<string, vSDDAttribute>();
            foreach (AttributeData att in attributes)
            {
                if (!String.IsNullOrEmpty(att.Key) && !String.IsNullOrEmpty(att.Value) && ComponentsConst.AttributeNamesForTube.Contains(att.Key))
                {
                    vSDDAttribute vSDDAtr = new vSDDAttribute(att.Key, att.Value);

                    tubeDicAtr.Add(att.Key, vSDDAtr);
                }
            }
            // Tube data is written only when at least one tube attribute was found.
            if (tubeDicAtr.Count > 0)
            {
                ComSaveComponent saveComponent = new ComSaveComponent(this.FuncData);
                saveComponent.InsertTubeInfoFromAttribute(FuncData.DBManager.GetServerHandlingTubeInfo(), tubeDicAtr, componentId);
            }
        }

        /// <summary>
        /// ComponentDataクラスからファイル名で使用できるサスペンド名を作る
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="topComponentData"></param>
        /// <returns></returns>
        private string GetSuffixForImport(string folderId, ComponentData topComponentData)
        {

            // The suffix is based on the top component's name, the folder id and its related
            // names, and is unique for an imported revision.
            FuncCreateImportedUniqueCompName funcCreateImportedUniqueCompName = new FuncCreateImportedUniqueCompName(FuncData);
            return funcCreateImportedUniqueCompName.CreateImportedUniqueCompNameWithRelated(null, folderId, topComponentData.Name);


        }
    }
}
