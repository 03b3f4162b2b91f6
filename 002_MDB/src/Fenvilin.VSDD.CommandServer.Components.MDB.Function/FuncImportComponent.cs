using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Archivers;
using Fenvilin.VSDD.Shell;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Operation = Fenvilin.VSDD.Components.Importer.Operation;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// インポート ファンクションクラス
    /// </summary>
    public class FuncImportComponent : BaseFunction
    {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        bool isDebug;
        
        /// <summary>
        /// Written only through the IsForceSuffix setter and false by default. When true it turns
        /// on unique naming in the Import branch and suffixing in the Copy branch whatever the
        /// same-type setting says, lets the SEM rename step run, and skips DeleteExistingComponent.
        /// </summary>
        bool isForceSuffix;
        
        ///<summary>
        /// SharedPartsの共有構成が含まれた場合、Id参照関係が変更されるので、ReImpの対象データのツリー群に対して、
        /// ImportComponentDataを呼ぶごとに&lt;Key:インポート前のコンポーネントあるいは、部品ユニークな値(現在はcomponentId)、
        /// Value:ImportComponentData後の構成情報オブジェクト&gt;を辞書リストに保持する
        /// </summary>
        private Dictionary<string, ComponentData> oldIdAndNewComponentDicForSharedParts;
        
        public FuncImportComponent(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Imports one node and, by calling itself, its whole subtree: the node's vault files are
        /// expected at vaultFolderPath and each child's files at vaultFolderPath/childName.
        /// componentData is updated in place with the final names and the new ComponentId, which
        /// the caller and the shared-parts dictionary read afterwards.
        /// </summary>
        private void ImportComponent(CommandContext commandContext, IEntityKey folderKey, ComponentSetting componentSetting, ref ComponentData componentData, string vaultFolderPath, 
            string computerName, string userName, string applicationName, Operation operation, 
            bool withUpdSEM = false,
            bool withSuffix = false, string suffixForCopy = null, ComponentData parentComponentData = null)
        {
            // The finally block only writes the exit log line, so exceptions from any step still
            // reach the caller.
            try
            {
                logger.Debug("Before ImportComponent();");

                // Both handlers are used by later steps (duplicate lookups, last-write updates);
                // if either is missing the import stops with a bare Exception before anything is
                // written.
                IDbFolder dbFolder = base.FuncData.DBManager.GetServerHandlingFolder();
                IDbComponent dbComponent = base.FuncData.DBManager.GetServerHandlingComponent();
                if (dbFolder == null || dbComponent == null)
                {
                    throw new Exception();
                }
                #region 新しい装置構成にインポート
                // Conversion runs only when the subtree holds an SM type and the vault folder has
                // a SEM file that is not reported as converted. CanImportSM is not reached
                // otherwise, so a missing vault folder matters only in that case, where
                // Directory.GetFiles throws. Each recursive call repeats this check for its own
                // child and folder.
                if (IsContainsTypeSM(componentData) && !CanImportSM(vaultFolderPath))
                {
                    logger.Info("IsConvertedFromBMF is invalid. Convert type SM to SEM");

                    ConvertSMtoSEM(ref componentData, vaultFolderPath);
                }
                #endregion

                // Title and type come from the name after any conversion, so an SM node renamed to
                // SEM above is treated as SEM in every check below.
                string name = componentData.Name;
                string type = vSDDPath.GetElementType(name);
                string title = vSDDPath.GetElementTitle(name);

                FuncLoadUniqueSettingBetweenSameTypes funcLoadUniqueSettingBetweenSameTypes = new FuncLoadUniqueSettingBetweenSameTypes(base.FuncData);
                // True only when the loader returns 0; the Off/On wording in the comments below
                // matches this flag being true/false.
                bool diffSettingBetweenSameTypes = funcLoadUniqueSettingBetweenSameTypes.LoadUniqueSettingBetweenSameTypes(commandContext) == 0;

                // （ユニーク設定Off）SEM or MOLなら、取込後の名称のファイルが、すでに装置構成ツリーに存在しないかチェックする
                if ((string.Compare(type, "SEM", /*ignoreCase =*/true) == 0
                  || string.Compare(type, "MOL", /*ignoreCase =*/true) == 0)
                    && diffSettingBetweenSameTypes)
                {
                    // Looks for the other type with the same title in the target folder: importing
                    // title P as SEM fails with PathDuplicateException when P.MOL already exists
                    // there, and importing P as MOL fails when P.SEM exists.
                    string folderPath = folderKey.Path;

                    if (string.Compare(type, "SEM", /*ignoreCase =*/true) == 0)
                    {
                        string molName = title + ".MOL";
                        string molPath = vSDDPath.Combine(folderPath, molName);

                        if (!(string.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, molPath, false))))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                    else if (string.Compare(type, "MOL", /*ignoreCase =*/true) == 0)
                    {
                        string semName = title + ".SEM";
                        string semPath = vSDDPath.Combine(folderPath, semName);

                        if (!(string.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, semPath, false))))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                }

                // 取込以外の操作で、取り込もうとしている対象が参照型なら
                // クライアントのバージョンが古い場合は不可とする
                // version 取得
                String version = FuncData.Version;
                // A null or empty version leaves clientVersion null, which counts as too old
                // below; a string that System.Version cannot parse makes the constructor throw.
                System.Version clientVersion = null;
                if (!String.IsNullOrEmpty(version))
                {
                    clientVersion = new System.Version(version);
                }

                // Versions compare part by part as numbers, so a client reporting 1.9.99 is older
                // than 1.9.100 (99 < 100), and its move or copy of a referable type is refused
                // with ArgumentException. A plain Import is never restricted here.
                if (vSDDPath.CanReferType(type))
                {
                    if (operation != Operation.Import)
                    {
                        if (clientVersion == null || clientVersion < new System.Version("1.9.100"))
                        {
                            throw new ArgumentException("This operation is restricted. Type is 'ASSY'. Operation is 'COPY' or 'MOVE' between other two machines. The Version of Client app is less than 'V1.9.100'. ");
                        }
                    }
                }

                // dstCompPath is where the node will live: the folder path plus the name, or the
                // parent component's stored path plus the name when parentComponentData is given.
                // It is rebuilt below whenever the name changes, and the vault steps, renames and
                // references all use it.
                string folderId = folderKey.Handle;
                string parentComponentId = null;
                string parentComponentPath = null;
                string dstCompPath = vSDDPath.Combine(folderKey.Path, componentData.Name);
                string existingParentId;
                if (parentComponentData != null)
                {
                    parentComponentId = parentComponentData.ComponentId;
         
                    ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
                    // The parent must still exist as a component. Its current path is read back
                    // from the database so the destination follows the parent's stored location,
                    // and a missing parent aborts with ApplicationException.
                    if (!comCheckExisting.CheckExisting(null, "Component", parentComponentId, null, out existingParentId, out parentComponentPath))
                    {
                        throw new ApplicationException();
                    }

                    dstCompPath = vSDDPath.Combine(parentComponentPath, componentData.Name);
                }

                // まず上書きか否かがわからないとまずい、チェックして上書きなら上書きプロセスに移った方が処理が簡単になる。

                bool isAppend = false;

                #region 上書き確認
                // A non-empty id here means a component already sits at the destination. Unless a
                // branch below clears or replaces it, that component is deleted before the new one
                // is created, so the import overwrites it.
                string loadedComponentId = dbComponent.FindComponentId(dstCompPath);

                // 同名の部品が、すでに装置構成ツリーに存在しないかチェックする
                // （ユニーク設定ON or 取込後の名称のファイルが、すでに装置構成ツリーに存在）
                Dictionary<string, string> comp_sub_dic = new Dictionary<string, string>();
                // Both maps are filled only when children are renamed. comp_sub_dic maps an old
                // child title to its new title (used for the SEM renames), and comp_sub_dic_type
                // maps old title, separator and type to the new full child name (passed to
                // ImportVault).
                Dictionary<string, string> comp_sub_dic_type = new Dictionary<string, string>();

                if (operation == Operation.Import)
                {
                    // Unique naming applies when the same-type setting is On and the caller asked
                    // for a suffix, or when it is forced. The top and its direct children get
                    // names from FuncCreateImportedUniqueCompName for the target folder, and the
                    // existing-id lookup is dropped so nothing is overwritten.
                    if ((!diffSettingBetweenSameTypes && withSuffix) || isForceSuffix)
                    {
                        FuncCreateImportedUniqueCompName funcCreateImportedUniqueCompName = new FuncCreateImportedUniqueCompName(FuncData);

                        // トップ部品に重複がないかチェックして、あった場合はユニーク名称に変更
                        componentData.Name = funcCreateImportedUniqueCompName.CreateImportedUniqueCompName(commandContext, folderId, title, type);

                        // ユニーク名が加工された場合、dstPath の再作成は必須
                        dstCompPath = vSDDPath.Combine(folderKey.Path, componentData.Name);

                        if (componentData.Components != null)
                        {
                            // サブ部品に重複がないかチェックして、あった場合はユニーク名称に変更
                            foreach (var subComponentData in componentData.Components)
                            {
                                var subtitle = vSDDPath.GetElementTitle(subComponentData.Name);
                                var subtype = vSDDPath.GetElementType(subComponentData.Name);
                                subComponentData.Name = funcCreateImportedUniqueCompName.CreateImportedUniqueCompName(commandContext, folderId, subtitle, subtype);
                                // Example: a child with title B and type SEM that comes back with
                                // title B2 gives comp_sub_dic[B] = B2, plus an entry keyed B,
                                // separator, SEM that points at the new full name.
                                comp_sub_dic[subtitle] = vSDDPath.GetElementTitle(subComponentData.Name);
                                comp_sub_dic_type[subtitle + vSDDPath.FileTypeSeparatorChar + subtype] = subComponentData.Name;
                            }
                        }

                        loadedComponentId = null;
                    }
                    else
                    {
                        // Without renaming, the top path and each child path go to
                        // LoadUpdateTarget under ComponentVerify. With throwExceptionByException
                        // set, any problem it reports stops the import, and its result is not used
                        // here.
                        FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(base.FuncData);
                        IList<IDictionary<string, object>> parameters = new List<IDictionary<string, object>>();

                        string gotCompPath = vSDDPath.Combine(folderKey.Path, componentData.Name);
                        parameters.Add(new Dictionary<string, object>
                        {
                            { "ItemType", "Component" },
                            { "Path", gotCompPath }
                        });

                        // Child paths nest under the top path, except for FormatVersion1 data,
                        // where children are stored as siblings in the same folder.
                        foreach (var subComponentData in componentData.Components)
                        {
                            var subGotCompPath = vSDDPath.Combine(gotCompPath, subComponentData.Name);

                            if (componentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion1))
                            {
                                subGotCompPath = vSDDPath.Combine(folderKey.Path, subComponentData.Name);
                            }

                            IDictionary<string, object> subParameters = new Dictionary<string, object>
                            {
                                { "ItemType", "Component" },
                                { "Path", subGotCompPath }
                            };
                            parameters.Add(subParameters);
                        }

                        funcLoadUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", parameters, /*throwExceptionByException =*/ true, /*consoleLogging =*/ false);
                    }
                }
                else if (operation == Operation.Move)
                {
                    // A move verifies the same way, with children always nested under the top
                    // path, and its result decides what gets overwritten.
                    FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(base.FuncData);
                    IList<IDictionary<string, object>> parameters = new List<IDictionary<string, object>>();

                    string gotCompPath = vSDDPath.Combine(folderKey.Path, componentData.Name);
                    parameters.Add(new Dictionary<string, object>
                    {
                        { "ItemType", "Component" },
                        { "Path", gotCompPath }
                    });

                    foreach (var subComponentData in componentData.Components)
                    {
                        var subGotCompPath = vSDDPath.Combine(gotCompPath, subComponentData.Name);

                        IDictionary<string, object> subParameters = new Dictionary<string, object>
                        {
                            { "ItemType", "Component" },
                            { "Path", subGotCompPath }
                        };
                        parameters.Add(subParameters);
                    }

                    // The first returned key replaces the earlier lookup as the component to
                    // delete; a null or empty result keeps the id from FindComponentId.
                    IList<IEntityKey> result = funcLoadUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", parameters, /*throwExceptionByException =*/true, /*consoleLogging =*/ false);
                    // 返り値の可能性として、null、0件、1件だけれど、前から0件はないはず
                    if (result != null && result.Count > 0)
                    {
                        // 移動の場合、コンポーネントに１つのみだから、複数の削除の可能性ない
                        loadedComponentId = result[0].Handle;
                    }
                }
                else if (operation == Operation.Copy)
                {
                    // （ユニーク設定Off）またはサフィックス強制 => サフィックスを付与する
                    if (!diffSettingBetweenSameTypes || isForceSuffix)
                    {
                        // サフィックスのついた名称を作る
                        string parentPath = vSDDPath.GetParentFolderPath(dstCompPath);
                        // Example: title A, suffix _C and type SEM give A_C, the type separator
                        // and SEM under the same parent folder. A null suffix concatenates as an
                        // empty string and leaves the title unchanged.
                        dstCompPath = vSDDPath.Combine(parentPath, title + suffixForCopy + vSDDPath.TypeSeparatorChar + type);

                        foreach (var subComponentData in componentData.Components)
                        {
                            string Name = subComponentData.Name;
                            string parentPath_ = vSDDPath.GetParentPath(Name);
                            string title_ = vSDDPath.GetElementTitle(Name);
                            string type_ = vSDDPath.GetElementType(Name);
                            // Each child keeps its own parent part and gets the same suffix on its
                            // title, so all renamed members of one tree share one suffix. Both
                            // maps record the old-to-new names for the vault import and the SEM
                            // renames.
                            subComponentData.Name = vSDDPath.Combine(parentPath_, title_ + suffixForCopy + vSDDPath.FileTypeSeparatorChar + type_);
                            comp_sub_dic[title_] = vSDDPath.GetElementTitle(subComponentData.Name);
                            comp_sub_dic_type[title_ + vSDDPath.FileTypeSeparatorChar + type_] = subComponentData.Name;
                        }

                        // componentData.Name is set last, so ImportComponentData, the vault steps
                        // and the recursive calls all see the suffixed name.
                        componentData.Name = vSDDPath.GetName(dstCompPath);

                        // A suffixed copy lands on a new path, so nothing is overwritten; a Copy
                        // without suffixing keeps the lookup above and may overwrite the component
                        // at that path.
                        loadedComponentId = null;
                    }
                }

                #endregion

                // DateTime.MinValue stands for "no earlier component". When one is overwritten,
                // its creation time is read here and passed to ImportComponentData, which then
                // prefers it over both now and the exported time.
                DateTime creationTimeOld = DateTime.MinValue;
                if (!string.IsNullOrEmpty(loadedComponentId))
                {
                    // 旧機で作成されたコンポーネントだった場合、旧機ユニーク度でもあるCreationTimeを互換させる必要あり
                    creationTimeOld = dbComponent.selectCreationTimeByComponentId(loadedComponentId);

                    // 上書きプロセス
                    // このタイミングで削除した方がシンプルに書ける。ただし、isAppend=trueならあとで
                    ComDeleteComponentInternal funcDeleteComponentInternal = new ComDeleteComponentInternal(FuncData);
                    // The old component at the destination is deleted before the new rows are
                    // created. When the returned flag is true, the parent last-write-time update
                    // further down is skipped.
                    isAppend = funcDeleteComponentInternal.DeleteComponentInternal(folderId, new EntityKey(loadedComponentId, dstCompPath), /*isUpdating =*/false, /*deleteFolder =*/ true, computerName, userName, applicationName);
                }

                // 階層構造リストver1.0で現在情報が残っていたら、削除する（サフィックスを要する取り込みは新規パスのため不要）
                if (!withSuffix && !isForceSuffix)
                {
                    // Entries with the same names already in the folder are removed before insert;
                    // suffix and forced-suffix imports skip this because their names are new.
                    DeleteExistingComponent(folderId, folderKey.Path, componentData, computerName, userName, applicationName);
                }


                // One timestamp per node; each child gets its own when the recursion reaches it.
                DateTime now = DateTime.Now;

                // （形式の如何に関わらず）部品をインポート
                ImportComponentData(folderId, parentComponentId, folderKey.Path, ref componentData, vaultFolderPath, creationTimeOld, /*isTop =*/ true, /*byMove =*/ (operation == Operation.Move), now, parentComponentData);

                // ImportComponentData has stored the new id on componentData, so this is the id of
                // the row just created.
                string theComponentId = componentData.ComponentId;

                // フォルダ削除、階層構造を切り分け
                VaultOperator vaultOperator = base.FuncData.VaultOperator;
                // The destination vault folder is cleared before ImportVault writes into it.
                vaultOperator.DeleteElementFolder(dstCompPath);

                // （形式の如何に関わらず）格納データをインポート
                DirectoryInfo dirInfo = new DirectoryInfo(vaultFolderPath);
                // The vault import runs only when the unpacked folder exists and has at least one
                // entry. The format version is set on the shared VaultOperator before ImportVault,
                // and comp_sub_dic_type lets it map old child names to renamed ones.
                if (dirInfo.Exists && dirInfo.GetFileSystemInfos().Length != 0)
                {
                    vaultOperator.FormatVersion = componentData.FormatVersion;
                    vaultOperator.ImportVault(dstCompPath, vaultFolderPath, componentSetting.ExportFileVersion, comp_sub_dic_type);
                }

                // ファイルリストに対してフォルダが異なるので、フォルダ情報歴程を見リネーム
                if ((operation != Operation.Move && (!diffSettingBetweenSameTypes || isForceSuffix) && withUpdSEM == true))
                {
                    // The rename step runs for import and copy, never for move, when names may
                    // have changed and the caller passed withUpdSEM. It calls RenameSEM with the
                    // new title and the child-title map, renames each mapped child's SEM folder,
                    // then renames the top component's SEM document entry.
                    FuncRenameSEM funcRenameSEM = new FuncRenameSEM(FuncData);
                    funcRenameSEM.RenameSEM(commandContext, new EntityKey(theComponentId, dstCompPath), vSDDPath.GetElementTitle(componentData.Name), comp_sub_dic);

                    //SEM複写時にフォルダ内のSEMのドキュメント名を変更する
                    foreach (KeyValuePair<string, string> p in comp_sub_dic)
                    {
                        // Example: folder F, component A_C and map entry B to B2 rename the folder
                        // F/A_C/B.SEM to B2.SEM.
                        string srcPath2 = vSDDPath.Combine(vSDDPath.Combine(folderKey.Path, componentData.Name), p.Key + ".SEM");
                        string dstPath2 = p.Value + ".SEM";

                        // ファイルによらずリネーム
                        vaultOperator.RenameElementFolder(folderKey.Path, srcPath2, dstPath2);
                    }

                    RenameDocument(theComponentId, title, vSDDPath.GetElementTitle(componentData.Name));
                }

                // 複写完了後にフォルダのlastWriteTime変更
                if (!isAppend)
                {
                    // Unless the overwrite delete reported an append, this refreshes the
                    // last-write time of the parent component when nested, or of the target folder
                    // otherwise.
                    if (parentComponentData != null)
                    {
                        Hashtable parameters = new Hashtable()
                        {
                            { "@componentId", parentComponentId }
                        };
                        dbComponent.UpdateComponentLastWriteTime(parameters);
                    }
                    else
                    {
                        Hashtable parameters = new Hashtable()
                        {
                            { "@folderId", folderKey.Handle }
                        };
                        dbFolder.UpdateParentFolderLastWriteTime(parameters);
                    }
                }

                // Holds the node's own path, which is the parent path for FormatVersion0 children
                // and for the references inserted for FormatVersion1 children.
                var beforeDstParentPath_ = dstCompPath;

                // サブ部品に対しても再帰的に処理
                for (int i = 0; i < componentData.Components.Count; i++)
                {
                    ComponentData subData = componentData.Components[i];

                    // A child is imported only the first time its OLDcomponentId is seen on this
                    // instance; later occurrences reuse the stored ComponentData. A null
                    // OLDcomponentId makes the dictionary call throw ArgumentNullException.
                    if ((oldIdAndNewComponentDicForSharedParts == null) || (!oldIdAndNewComponentDicForSharedParts.ContainsKey(subData.OLDcomponentId)))
                    {
                        IEntityKey subParentKey = folderKey;
                        // FormatVersion0 children are created under the node itself, using its new
                        // id and path. Children in other formats are created in the same folder
                        // and linked through references below.
                        if (componentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion0))
                        {
                            // .mol(ver1.9.5以前）親の階層は0.0としているので、その親ノードのParentPathは設備構成ツリーのルートではなく、parentKey.Pathになる
                            subParentKey = new EntityKey(componentData.ComponentId, beforeDstParentPath_);
                        }

                        // The child's vault files are looked for in a subfolder named after the
                        // child's current name. The same operation, suffix flags and copy suffix
                        // are passed down.
                        ImportComponent(commandContext, subParentKey, componentSetting, ref subData, Path.Combine(vaultFolderPath, subData.Name), 
                                        computerName, userName, applicationName, operation, 
                                        withUpdSEM,
                                        withSuffix, suffixForCopy, parentComponentData);

                        if (oldIdAndNewComponentDicForSharedParts == null)
                        {
                            oldIdAndNewComponentDicForSharedParts = new Dictionary<string, ComponentData>();
                        }
                        // Registered after the recursive call, so the stored entry already holds
                        // the child's new ComponentId and final name.
                        oldIdAndNewComponentDicForSharedParts.Add(subData.OLDcomponentId, subData);
                    }
                    else
                    {
                        // key（componentId）がmapのなかに含まれていたら、<componentId, import後のcomponentData>のmapから取得する
                        subData = oldIdAndNewComponentDicForSharedParts[subData.OLDcomponentId];

                        // サブ部品の下に造設定されているコンポーネント参照情報を別のコンポーネントデータからコピーするImportComponentDataが必要になる
                        subData.Number = componentData.Components[i].Number;
                    }

                    // Example for FormatVersion1: two children sharing old id X at positions 1 and
                    // 2 are imported once and get two references under this node's path, numbered
                    // 1 and 2. The reused object's Number is overwritten with the later position
                    // before that reference is inserted.
                    if (componentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion1))
                    {
                        insertComponentReference(subData.ComponentId, beforeDstParentPath_, subData.Number); // beforeDstParentPathでもdstCompPath同じであるが意図をつかみにくいため親子関係の命名に変えた
                    }

                }
            }
            finally
            {
                logger.Debug("After ImportComponent();");
            }
        }

        ///<summary>
        ///部品構成にSM種類の部品が含まれているかを検査
        ///</summary>
        private Boolean IsContainsTypeSM(ComponentData componentData)
        {
            // The collected types cover the node and every descendant, and each is compared to SM
            // ignoring case in the current culture.
            var containsSubTypes = GetSubComponentTypesFromComponentData(componentData);

            foreach (var s in containsSubTypes)
            {
                if (string.Compare(s, "SM", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the distinct element types of a node and its subtree in depth-first order; for
        /// example, a SEM node with an SM child and a SEM grandchild gives SEM, SM. Every
        /// Components list on the way must be non-null.
        /// </summary>
        private List<string> GetSubComponentTypesFromComponentData(ComponentData componentData)
        {
            var result = new List<string>();

            var componentDataType = vSDDPath.GetElementType(componentData.Name);
            // 自身の種類追加
            result.Add(componentDataType);

            // サブ部品の種類一覧を取得
            foreach (var subData in componentData.Components)
            {
                // サブ部品種類一覧を取得
                foreach (var subdataItem in GetSubComponentTypesFromComponentData(subData))
                {
                    if (!result.Contains(subdataItem))
                    {
                        result.Add(subdataItem);
                    }
                }
            }

            return result;
        }

        ///<summary>
        ///対象フォルダに入っているSEMファイルがConvertedFromSMLで作成されていないかを検査
        ///</summary>
        private Boolean CanImportSM(string sourcePath)
        {
            // Returns false at the first SEM file that is not reported as converted, and true when
            // all are, which includes a folder with no SEM files. Only files directly in the
            // folder are checked.
            foreach (var file in Directory.GetFiles(sourcePath))
            {
                // The extension tested is the one before the last, so a file named P.SEM.dat gives
                // .SEM and is checked.
                string semName = Path.GetExtension(Path.GetFileNameWithoutExtension(file));
                if (string.Compare(semName, ".SEM", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    string semPath = Path.Combine(sourcePath, file);
                    if (IsConvertedFromBMF(semPath) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private Boolean IsConvertedFromBMF(string semFilePath)
        {
            bool isConvertedFromBMF = false;

            // The SEM file is tested through a copy in the temp folder under its own name, which
            // overwrites any file of that name there; the finally block removes the copy.
            string resultFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(semFilePath));
            logger.DebugFormat("Path.GetTempPath 306 START value = {0}", resultFilePath);
            try
            {
                // Any exception from the copy or the test leaves the result false, so a file that
                // cannot be read or tested counts as not converted.
                File.Copy(semFilePath, resultFilePath, true);
                isConvertedFromBMF = SEMHandlerWrapper.IsConvertedFromBMF(resultFilePath);
            }
            catch (Exception) { }
            finally
            {
                if (File.Exists(resultFilePath))
                {
                    File.Delete(resultFilePath);
                    logger.DebugFormat("Path.GetTempPath 306 END value = {0}", resultFilePath);
                }
            }

            return isConvertedFromBMF;
        }

        private void ConvertSMtoSEM(ref ComponentData componentData, string sourcePath)
        {
            // Only the node and its direct children are renamed here; deeper SM nodes are handled
            // when the recursive import reaches them with their own vault folder.
            string title = vSDDPath.GetElementTitle(componentData.Name);

            if (string.Compare(vSDDPath.GetElementType(componentData.Name), "SM", true) == 0)
            {
                // The new name is the title, the type separator and SEM, so an SM node titled K
                // becomes K with type SEM.
                string mergeName = title + vSDDPath.TypeSeparatorChar + "SEM";
                componentData.Name = mergeName;
            }

            foreach (var subComponentData in componentData.Components)
            {
                string subtitle = vSDDPath.GetElementTitle(subComponentData.Name);

                if (string.Compare(vSDDPath.GetElementType(subComponentData.Name), "SM", true) == 0)
                {
                    string mergeName = subtitle + vSDDPath.TypeSeparatorChar + "SEM";
                    // A child's vault folder is moved to the new name only if it exists, so the
                    // recursive import finds its files under the renamed child.
                    string Path = System.IO.Path.Combine(sourcePath, subComponentData.Name);
                    // vault取り込まなければフォルダは無いかもしれない
                    if (Directory.Exists(Path))
                    {
                        string afterPath = System.IO.Path.Combine(sourcePath, mergeName);
                        Directory.Move(Path, afterPath);
                    }
                    subComponentData.Name = mergeName;
                }
            }
            
        }

        /// <summary>
        /// Creates the database row for one node, then its attributes, tube data and documents, and
        /// writes the new id back to componentData.ComponentId.
        /// </summary>
        private void ImportComponentData(string parentFolderId, string parentComponentId, string elementPath, ref ComponentData componentData, 
                                         string vaultFolderPath, DateTime dstCreationTime, bool isTop, bool byMove, DateTime now, ComponentData parentComponentData)
        {
            logger.Debug("Before ImportComponentData();");

            string path = componentData.Name;
            string title = vSDDPath.GetElementTitle(path);
            string type = vSDDPath.GetElementType(path);
            string elemPath = vSDDPath.Combine(elementPath, path);

            #region ver.1.9.5以前の親子関係を保存した.molブロック階層データのvault読み込みの場合の対処した分
            // フォルダ削除のため使われる。部品参照情報インサート時に使われる (componentReference.ParentPath)

            // ver.1.9.5以前の親子関係を保存した.molブロック階層データのvault読み込みの場合を想定して
            // elementPathをコンポーネントのフルパスでなく、そのディレクトリであるというのを期待していたのを
            // いまさらながらdirectory.GetParentでつなげてコンポーネントのフルパスにする。
            // ver.1.9.5以前の.mol形式は親子だとしても他のmolとも部品参照の関係になるから
            // ver.1.9.5以前の.mol形式比較してParentPathがフォルダルートの場合はフォルダルートのフルパスを加える
            // それに合わせてvaultもフルパス変更
            string parentFolderPath = null;
            ComGetParentFolderPath funcGetParentFolderPath = new ComGetParentFolderPath(FuncData);
            // The parent folder path is resolved from elementPath; for FormatVersion1 data, the
            // document path is rebuilt from it instead of from elementPath.
            parentFolderPath = funcGetParentFolderPath.GetParentFolderPath(elementPath, true);
            #endregion

            if (componentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion1))
            {
                // 親子関係を持って保存しないとする
                elemPath = vSDDPath.Combine(parentFolderPath, path);
            }

            // existParent tells CreateComponentInternal that the row is nested under a component
            // rather than placed in a folder.
            bool existParent = !string.IsNullOrEmpty(parentComponentId);
            string componentId = null;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Title", title);
            parameters.Add("Type", type);
            parameters.Add("Uses", componentData.Uses);
            parameters.Add("Comment", componentData.Comment);
            // A null or empty DisableProcessing is stored as "0".
            if (string.IsNullOrEmpty(componentData.DisableProcessing))
            {
                parameters.Add("DisableProcessing", "0");
            }
            else
            {
                parameters.Add("DisableProcessing", componentData.DisableProcessing);
            }
            // Creation time order of preference: the overwritten component's time, then now for
            // import or copy, then the exported time for a move. Example: a moved component keeps
            // its exported creation time, while a copied one gets the current time.
            if (dstCreationTime != DateTime.MinValue)
            {
                parameters.Add("CreationTime", dstCreationTime);
            }
            else if (!byMove)
            {
                parameters.Add("CreationTime", now);
            }
            else
            {
                DateTime createTime = DateTime.ParseExact(componentData.CreationTime, Exporter.DATETIME_FORMAT, null);
                parameters.Add("CreationTime", createTime);
            }

            // LastWriteTime always comes from the export; ParseExact throws when the stored text
            // does not match Exporter.DATETIME_FORMAT.
            DateTime writeTime = DateTime.ParseExact(componentData.LastWriteTime, Exporter.DATETIME_FORMAT, null);
            parameters.Add("LastWriteTime", writeTime);

            parameters.Add("ApplicationVersion", componentData.ApplicationVersion);

            FuncCreateComponent funcCreateComponent = new FuncCreateComponent(FuncData);
            // フォーマットVer.1.9.6以降なら、親は組込み型だから親の親であるフォルダIdを指定
            // フォーマットVer.1.9.6未満（ver1.9.5以前）なら親部品指定
            string parentIdParam = existParent && parentComponentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion0) ? parentComponentId : parentFolderId;
            // Children of FormatVersion0 parents are created under the parent component's id; all
            // other nodes are created under the folder id.
            componentId = funcCreateComponent.CreateComponentInternal(parentIdParam, null, parameters, existParent);

            componentData.ComponentId = componentId;

            // 属性をインポート
            ImportAttributeData(componentId, elementPath, "Component", componentData.Attributes);

            // ドキュメントをインポート
            ImportDocumentData(parentFolderId, componentId, elemPath, componentData, vaultFolderPath);
            
            logger.Debug("After ImportComponentData();");
        }

        /// <summary>
        /// 属性をインポートする。
        /// </summary>
        void ImportAttributeData(string ownerId, string elementPath, string objectType, AttributeCollection attributes)
        {
            logger.Debug("Before ImportAttributeData();");
            // Attributes with an empty key or value are dropped. Keys listed in
            // AttributeNamesForTube are skipped here and stored through ImportTubeData instead.
            // The owner key pairs ownerId with elementPath.
            FuncCreateAttribute funcCreateAttribute = new FuncCreateAttribute(FuncData);
            foreach (Fenvilin.VSDD.Components.Setting.AttributeData attributeData in attributes)
            {
                if (!string.IsNullOrEmpty(attributeData.Key) && !string.IsNullOrEmpty(attributeData.Value) && !ComponentsConst.AttributeNamesForTube.Contains(attributeData.Key))
                {
                    funcCreateAttribute.CreateAttributeInternal(new EntityKey(ownerId, elementPath), objectType, attributeData.Key, attributeData.Value, /*isUpdating =*/false, false);
                }
            }

            // Also runs for documents, so tube-named attributes on a document are stored under the
            // document's id.
            ImportTubeData(ownerId, attributes);

            logger.Debug("After ImportAttributeData();");
        }

        /// <summary>
        /// ドキュメントデータをインポートする
        /// </summary>
        void ImportDocumentData(string parentFolderId, string parentComponentId, string elementPath, ComponentData componentData, string vaultFolderPath)
        {
            logger.Debug("Before ImportDocumentData();");

            foreach (DocumentData documentData in componentData.Documents)
            {
                string path = vSDDPath.Combine(elementPath, documentData.Name);
                string title = vSDDPath.GetElementTitle(path);
                string type = vSDDPath.GetElementType(path);
                string ownerId;
                // A document belongs to the component when it has an id, and to the folder
                // otherwise.
                if (!string.IsNullOrEmpty(parentComponentId))
                {
                    ownerId = parentComponentId;
                }
                else
                {
                    ownerId = parentFolderId;
                }

                // Every document gets a fresh id, so importing the same data twice creates
                // separate document rows.
                string documentId = ComponentsUtil.CreateDocumentId();
                Hashtable parameters = new Hashtable();
                parameters.Add("@documentId", documentId);
                parameters.Add("@ownerId", ownerId);
                parameters.Add("@name", title);
                parameters.Add("@type", type);
                parameters.Add("@comment", documentData.Comment);

                // Exported times are parsed with the export format and stored as
                // DateTime.ToString() text, which follows the current culture.
                DateTime createTime = DateTime.ParseExact(documentData.CreationTime, Exporter.DATETIME_FORMAT, null);
                parameters.Add("@creationTime", createTime.ToString());

                DateTime writeTime = DateTime.ParseExact(documentData.LastWriteTime, Exporter.DATETIME_FORMAT, null);
                parameters.Add("@lastWriteTime", writeTime.ToString());

                IDbDocument dbDocument = base.FuncData.DBManager.GetServerHandlingDocument();
                if (dbDocument == null)
                {
                    throw new Exception();
                }
                dbDocument.Insert(parameters);

                ComAddDocIconFlg funcAddDocIconFlg = new ComAddDocIconFlg(FuncData);
                // AddDocIconFlg is called with the owner and the document type after each insert.
                funcAddDocIconFlg.AddDocIconFlg(ownerId, type);

                //属性のインポート
                if (documentData.Attributes.Count > 0)
                {
                    // Attributes are attached using the document's own id and its full path.
                    ImportAttributeData(documentId, path, "Document", documentData.Attributes);
                }
            }

            logger.Debug("After ImportDocumentData();");
        }

        /// <summary>
        /// Renames one SEM document of a component from oldTitle to newTitle, keeping the fixed
        /// type code; for example, A to A_C turns A.SEM into A_C.SEM. The document id comes from a
        /// lookup by owner, old name and type code.
        /// </summary>
        void RenameDocument(string componentId, string oldTitle, string newTitle)
        {
            string oldSEM = ".SEM";
            string newSEM = ".SEM";
            string type = "11000";

            IDbDocument dbDocument = DBManager.GetServerHandlingDocument();
            string documentId = dbDocument.FindDocumentId(componentId, oldTitle + oldSEM, type);

            Hashtable parameters = new Hashtable()
					{
						{ "@fileName", newTitle + newSEM },
						{ "@fileType", type },
						{ "@documentId", documentId }
					};

            dbDocument.RenameDocument(parameters);
        }

        /// <summary>
        /// インポート実行
        ///   ファイルをDBへ格納
        /// 名前がバッティングしたら、つける。
        /// </summary>
        public void ImportComponent(CommandContext commandContext, IEntityKey elementKey, string importFileName, ComponentSetting componentSetting,
            ref ComponentData componentData, string vaultFolderPath,
            string computerName, string userName, string applicationName, bool withUpdSEM, bool withSuffix)
        {
            // No related components are passed, so only the top tree is imported, and the returned
            // copy suffix is discarded.
            IList<ComponentData> relatedComponentDataList = null;

            //操作種類を取得する
            Importer importer = new Importer(null);
            // The operation comes from the import file name through Importer.GetOperation.
            Operation operation = importer.GetOperation(importFileName);

            ImportComponentWithRelated(commandContext, elementKey, operation, componentSetting, ref componentData, ref relatedComponentDataList, 
                                       vaultFolderPath, null, 
                                       computerName, userName, applicationName, withUpdSEM, withSuffix);
        }
        /// <summary>
        /// インポート実行
        ///   ファイルをDBへ格納
        /// 名前がバッティングしたら、つける。
        /// </summary>
        public string ImportComponentWithRelated(CommandContext commandContext, IEntityKey targetFolderKey, Operation operation, ComponentSetting componentSetting,
            ref ComponentData topComponentData, ref IList<ComponentData> relatedComponentDataList, string topVaultFolderPath, IList<string> relatedVaultFolderPathList,
            string computerName, string userName, string applicationName, bool withUpdSEM = false, bool withSuffix = false)
        {
            // The target folder must exist; its handle and path are read back from the database.
            ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
            string folderId = null;
            string targetFolderPath = null;
            if (!comCheckExisting.CheckExisting(null, "FolderVerify", targetFolderKey.Handle, targetFolderKey.Path, out folderId, out targetFolderPath))
            {
                throw new ArgumentException(string.Format("folder does not exists. folderpath:[{0}]", targetFolderKey.Path));
            }

            // The caller's key is updated in place, so later steps and the caller see the stored
            // handle and path.
            targetFolderKey.Handle = folderId;
            targetFolderKey.Path = targetFolderPath;

            // A suffix is computed only for Copy, is shared by the top import and every related
            // import, and is also the return value.
            String suffixForCopy = null;
            if (operation == Operation.Copy)
            {
                suffixForCopy = GetSuffixForCopy(targetFolderKey.Handle, topComponentData, relatedComponentDataList);
            }

            ImportComponent(commandContext, targetFolderKey, componentSetting, ref topComponentData, topVaultFolderPath, computerName, userName, applicationName, operation, withUpdSEM, withSuffix, suffixForCopy);

            // 複写元フォルダに関連部品情報がある場合のみ
            if (relatedComponentDataList != null)
            {
                FuncUpdateRelatedComponent related = new FuncUpdateRelatedComponent(this.FuncData);

                // relatedVaultFolderPathList is read at the same index, so it must hold at least
                // as many entries as relatedComponentDataList.
                for (int j = 0; j < relatedComponentDataList.Count; j++)
                {
                    ComponentData relatedComponentData = relatedComponentDataList[j];
                    string relatedVaultFolderPath = relatedVaultFolderPathList[j];

                    ImportComponent(commandContext, targetFolderKey, componentSetting, ref relatedComponentData, relatedVaultFolderPath, computerName, userName, applicationName, operation, withUpdSEM, withSuffix, suffixForCopy);

                    // 部品リストver1.0で使う
                    # region この中だけでしか使わない

                    string mergeComponentId = null;
                    string mergeCompType = null;
                    // After the import, relatedComponentData carries its new id.
                    string newId = relatedComponentData.ComponentId;

                    // この部品のComponetsDataから、この部品が子部品を持っていない部品（この部品からのSEMへの対応付け情報はない）か検査
                    if (vSDDPath.GetElementTitle(topComponentData.Name).Equals(vSDDPath.GetElementTitle(relatedComponentData.Name)))
                    {
                        mergeComponentId = topComponentData.ComponentId;
                        mergeCompType = vSDDPath.GetElementType(topComponentData.Name);
                    }
                    // この部品のComponetsDataから、この部品が子部品を持っている部品（この部品からのSEMへの対応付け情報もあり）なら
                    else
                    {
                        foreach (ComponentData subComponentData in topComponentData.Components)
                        {
                            // Titles are compared with case-sensitive ordinal Equals. The top is
                            // checked first, then the top's direct children, and when several
                            // children match, the last one wins.
                            if (vSDDPath.GetElementTitle(subComponentData.Name).Equals(vSDDPath.GetElementTitle(relatedComponentData.Name)))
                            {
                                mergeComponentId = subComponentData.ComponentId;
                                mergeCompType = vSDDPath.GetElementType(subComponentData.Name);
                            }
                        }
                    }

                    // 部品リストver1.0では存在しないデータの場合
                    if (!string.IsNullOrEmpty(mergeComponentId))
                    {
                        // （部品リストver1.0専用）リレーション情報またはMergeComponentIdに、新規に部品をインサートした部品（＝新規に割り当てられた）IdをUpdateする
                        string fromId = newId; // from_id もし SEM なら mer_up_id
                        string toId = mergeComponentId; // to_id もし SEM なら mer_bot_id

                        // When the merge target is SEM, SM, BEND or BEND$n, the link runs from the
                        // existing id to the new one; for other types it runs from new to
                        // existing. Example: a related title B that matches a child B.SEM calls
                        // UpdateRelatedComponentByID(child id, new id).
                        if (string.Compare(mergeCompType, "SEM", true) == 0 || string.Compare(mergeCompType, "SM", true) == 0
                           || string.Compare(mergeCompType, "BEND", true) == 0 || mergeCompType.StartsWith("BEND$", StringComparison.InvariantCultureIgnoreCase)) // BEND,BEND$1,BEND$2,...
                        {
                            fromId = mergeComponentId;
                            toId = newId;
                        }

                        related.UpdateRelatedComponentByID(fromId, toId);
                    }
                    #endregion
                }
            }
            // Null unless the operation is Copy.
            return suffixForCopy;
        }

        /// <summary>
        /// Collects the names of the top's direct children and of every related component, then
        /// asks FuncCreateCopiedUniqueCompName for a suffix based on the top name, passing the same
        /// list for both name parameters. Grandchildren are not included. The caller appends the
        /// result to titles.
        /// </summary>
        private string GetSuffixForCopy(string folderId, ComponentData topComponentData, IList<ComponentData> relatedComponentDataList)
        {
            // componentDataList → 複製しようとしている部品群
            //- データベース設備構成(旧)
            //    - 一番上の部品[D.装置1_R1]
            //    - 装置2ブラケットLo [C.装置2ブラケットLo]
            //    - 装置2ブラケットHi [D.装置2ブラケットHi]
            //    - 装置2ブラケット [B.装置2ブラケット]      
            //    - 装置2               [A.装置2]            :SEMファイルあり

            // 複製先のフォルダに複製しようとしている部品->relatedComponentDataListとおなじ名前の部品があるかどうか。
            // ある場合、その部品のnumberをそのまま引き継がないといけない。
            // そのために、装置2ブラケットLoに対するComponentDataを見つけてcomponentDataの続きにあるNumberを設定しないといけない。

            //① topComponentDataの名前を取得
            string Name = topComponentData.Name;

            //② 取込中の部品の名前一覧を取得
            IList<string> existingNameList = new List<string>();

            if (topComponentData.Components != null)
            {
                foreach (ComponentData componentData in topComponentData.Components)
                {
                    //取込中データに対する現状のデータ群
                    existingNameList.Add(componentData.Name);
                }
            }

            if (relatedComponentDataList != null)
            {
                foreach (ComponentData componentData in relatedComponentDataList)
                {
                    //取込中データに対する現状のデータ群
                    existingNameList.Add(componentData.Name);
                }
            }

            //③ サフィックス付の名前を作る
            FuncCreateCopiedUniqueCompName funcCreateCopiedUniqueCompName = new FuncCreateCopiedUniqueCompName(FuncData);
            return funcCreateCopiedUniqueCompName.CreateCopiedUniqueCompName(null, folderId, Name, existingNameList, existingNameList);
        }

        /// <summary>
        /// パス位置情報を指定しないで、ファイルと対応するＩメージイメージを引っこ抜く。
        /// ＤＢ格納前のインポートデータをサーバのＤＢに格納させるための情報を引き抜く。
        /// </summary>
        public void GetComponentFromBytes(byte[] bytes, ref ComponentData componentData, ref ComponentSetting componentSetting, ref string workDirPath, ref string arcFilePath)
        {
            // GetTempFileName creates the empty file that receives the bytes. Its path goes back
            // to the caller through arcFilePath, and the file is not deleted here.
            arcFilePath = System.IO.Path.GetTempFileName();
            logger.DebugFormat("Path.GetTempFileName 218 START value = {0}", arcFilePath);
            using (FileStream stream = new FileStream(arcFilePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            string parentWorkDirPath = vSDDInfo.TempDirectoryPath;
            // The work folder name comes from the current time: B is copied literally, followed by
            // minutes, seconds and milliseconds, so 10:23:45.678 gives B2345678. A leftover folder
            // with that name is deleted with its contents first.
            string dirName = System.DateTime.Now.ToString("Bmmssfff");

            workDirPath = Path.Combine(parentWorkDirPath, dirName);
            if (Directory.Exists(workDirPath))
            {
                Directory.Delete(workDirPath, true);
            }
            Directory.CreateDirectory(workDirPath);
            //一時フォルダの中にあるzipを解凍
            using (IvSDDArchiver archiver = vSDDArchiverFactory.CreateArchiver("ZIP", arcFilePath))
            {
                // A null archiver stops the import with an exception before anything is extracted.
                if (archiver == null)
                {
                    throw new Exception("IvSDDArchiver is Null");
                }
                // The entry URIs are read once and walked three times: for the definition XML, for
                // vault files and for attached document folders.
                Uri[] xmlUris = archiver.GetUris();
                // ファイル名一覧情報の取得

                // 部品定義ファイル
                string xmlFilePath = null;

                // .xml部品情報ファイルの木構造から検索する
                foreach (Uri uri in xmlUris)
                {
                    string dstPath = uri.OriginalString;
                    // dstpath内容が有る&& ルートディレクトリの場合
                    if (dstPath.Length > 1)
                    {
                        // Entry names start with a slash, as in /Setting.xml. After the slash is
                        // stripped, a name with no other slash is at the archive root, and only
                        // the first root-level .xml entry is used.
                        dstPath = dstPath.Substring(1);
                        int pos = dstPath.IndexOf('/');
                        if (pos < 0 && Path.GetExtension(dstPath).Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Entry names are unescaped before use, so %20 becomes a space, and
                            // CombineInsideFolder rejects names that resolve outside the work
                            // folder.
                            xmlFilePath = CombineInsideFolder(workDirPath, Uri.UnescapeDataString(dstPath));
                            archiver.ExtractTo(uri.OriginalString, xmlFilePath);
                            break;
                        }
                    }
                }

                // .xmlが無い
                if (xmlFilePath == null)
                {
                    // Xmlファイルがない?
                    throw new ApplicationException("XML file Not Found in " + arcFilePath);
                }

                // 部品情報をロード
                componentSetting = LoadImportData(xmlFilePath);
                // .xml部品情報ファイルに対して、安全に取り込むように現在の部品情報に対する属性初期化
                componentData = componentSetting.Components[0];
                // Only attributes with a non-empty value are kept, and the filtered collection
                // replaces the one on the object held in componentSetting.Components, which must
                // have at least one entry.
                var attr = new AttributeCollection();
                for (int i = 0; i < componentData.Attributes.Count; i++)
                {
                    if (!string.IsNullOrEmpty(componentData.Attributes[i].Value))
                    {
                        attr.Add(componentData.Attributes[i]);
                    }
                }
                componentData.Attributes = attr;

                // The XML is removed after loading, so the work folder ends up holding only vault
                // and attached-document files.
                File.Delete(xmlFilePath);

                // SEMファイル、BMPファイルをインポート
                int dbVaultIndex = "/Vault/".Length;

                // .xmlのないvaultブランチを作る
                foreach (Uri uri in xmlUris)
                {
                    // Entries under /Vault/ are extracted with that seven-character prefix
                    // removed, so /Vault/A.SEM/x.bmp goes to workDir/A.SEM/x.bmp.
                    string dstPath = uri.OriginalString;
                    if (dstPath.StartsWith("/Vault/", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dstPath = dstPath.Substring(dbVaultIndex);
                        string srcPath = CombineInsideFolder(workDirPath, Uri.UnescapeDataString(dstPath));
                        archiver.ExtractTo(uri.OriginalString, srcPath);
                    }
                }

                // ARCの中には部品定義情報と格納情報というディレクトリツリー以外には随時何個でも添付ファイルのディレクトリを
                // ツリールートに作ることができる。
                // 添付ファイルディレクトリがツリールートにそのままの名で展開されている方が楽に添付ファイルを参照できるため
                foreach (Uri uri in xmlUris)
                {
                    // Attached-document entries go to the work folder root in the same way, so
                    // their folders sit next to the vault folders.
                    string dstPath = uri.OriginalString;
                    if (dstPath.StartsWith("/PROGRAM.DOCUMENT/", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dstPath = dstPath.Substring("/PROGRAM.DOCUMENT/".Length);
                        string srcPath = CombineInsideFolder(workDirPath, Uri.UnescapeDataString(dstPath));
                        archiver.ExtractTo(uri.OriginalString, srcPath);
                    }
                }
            }
        }

        /// <summary>
        /// 作業フォルダ配下のパスを作る（フォルダ外を指す場合は例外）
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string relativePath)
        {
            // Accepts a path only if, once resolved, it is the base folder itself or lies under
            // it. Example: base C:\w with ..\x resolves to C:\x and throws; C:\w2\a also throws
            // because the base is compared with a trailing separator added, while sub\a passes.
            string combined = Path.Combine(baseFolder, relativePath);
            // Trailing separators are trimmed on both sides so that C:\w and C:\w\ compare equal.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Archive entry is outside the work folder: " + relativePath);
            }
            return combined;
        }

        /// <summary>
        /// importする部品情報を取る
        /// </summary>
        ComponentSetting LoadImportData(string importFileName)
        {
            // Deserializes a whole ComponentSetting from the XML file; malformed content makes
            // XmlSerializer throw InvalidOperationException.
            ComponentSetting componentSetting = null;

            // 保存した文章情報ファイルから部品情報を復元。
            XmlSerializer serializer = new XmlSerializer(typeof(ComponentSetting));
            using (FileStream stream = new FileStream(importFileName, FileMode.Open, FileAccess.Read))
            {
                componentSetting = (ComponentSetting)serializer.Deserialize(stream);
            }

            return componentSetting;
        }

        ///<summary>
        /// ver1.9.5以前の(.mol)階層ごとの親部品にSの子各親はの子から名前が見えるように中から外にパスを増やしていく
        /// </summary>
        private void insertComponentReference(string id, string parentPartsPath, int number)
        {
            // The helper is set to FormatVersion1 before it inserts the reference for the child id
            // under parentPartsPath at the given position.
            ComSaveComponent comSaveComponent = new ComSaveComponent(FuncData);
            comSaveComponent.FormatVersion = ComponentFormatVersion.FormatVersion1;
            comSaveComponent.InsertComponentReference(id, parentPartsPath, number);
        }

        /// <summary>
        /// 清書機能の旧フォルダ階層データなら削除する
        /// </summary>
        private void DeleteExistingComponent(string folderId, string folderPath, ComponentData componentData, string computerName, string userName, string applicationName)
        {
            // For FormatVersion1, children are handled first, each looked up directly under
            // folderPath because that format stores them as siblings. Other formats check only the
            // node itself.
            if (componentData.FormatVersion.Equals(ComponentFormatVersion.FormatVersion1) && componentData.Components != null)
            {
                foreach (ComponentData component in componentData.Components)
                {
                    DeleteExistingComponent(folderId, folderPath, component, computerName, userName, applicationName);
                }
            }

            string path = vSDDPath.Combine(folderPath, componentData.Name);

            string id;
            string existingPath;
            ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
            // A component found at folder/name is deleted with the deleteFolder flag set; nothing
            // happens when none exists.
            if (comCheckExisting.CheckExisting(null, "Component", null, path, out id, out existingPath))
            {
                ComDeleteComponentInternal comDeleteComponentInternal = new ComDeleteComponentInternal(FuncData);
                // ファイルが残骸としてリポジトリに残っていた場合も削除する
                comDeleteComponentInternal.DeleteComponentInternal(folderId, new EntityKey(id, existingPath), false, true, computerName, userName, applicationName);
            }
        }

        /// <summary>
        /// Write-only; see isForceSuffix for what it changes.
        /// </summary>
        public bool IsForceSuffix
        {
            set { this.isForceSuffix = value; }
        }

        /// <summary>
        /// チューブのデータ単独で登録・更新を行う
        /// </summary>
        private void ImportTubeData(string componentId, AttributeCollection attributes)
        {
            // Gathers the tube-named attributes that have a value and passes them together to
            // InsertTubeInfoFromAttribute for the owner. A repeated tube key makes Dictionary.Add
            // throw ArgumentException, and no insert happens when there are none.
            IDictionary<string, vSDDAttribute> attributeData = new Dictionary<string, vSDDAttribute>();

            foreach (Fenvilin.VSDD.Components.Setting.AttributeData attribute in attributes)
            {
                // 属性名が存在し、属性値が存在し、且つチューブ用のキー属性に存在していれば、新旧チューブタイプにかかわらず、チューブのデータとして取り扱うように保存する
                if (!string.IsNullOrEmpty(attribute.Key) && !string.IsNullOrEmpty(attribute.Value) && ComponentsConst.AttributeNamesForTube.Contains(attribute.Key))
                {
                    vSDDAttribute a = new vSDDAttribute(attribute.Key, attribute.Value);
                    attributeData.Add(attribute.Key, a);
                }
            }

            // チューブのデータが存在したら、チューブ情報テーブルにチューブデータをインサート
            if (attributeData.Count > 0)
            {
                ComSaveComponent comSaveComponent = new ComSaveComponent(FuncData);
                comSaveComponent.InsertTubeInfoFromAttribute(FuncData.DBManager.GetServerHandlingTubeInfo(), attributeData, componentId);
            }
        }
    }
}
