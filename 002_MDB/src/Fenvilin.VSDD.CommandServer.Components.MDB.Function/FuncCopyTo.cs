/*
 * Copies a component or a whole folder tree to another folder in the VSDD store, keeping the
 * database rows, vault files and linked records in step. Every public CopyTo overload ends in the
 * eleven-argument CopyTo, which resolves the source and destination keys and then branches. A
 * component goes through CopyComponentTo and CopyComponentInternal, which clone rows under fresh
 * ids and copy documents, attributes, programs and model update times; its related and referenced
 * parts follow. A folder goes through CopyFolderTo and CopyFolderInternal, which call CopyTo again
 * for each child. SrcIDAndDestPath maps each copied source handle to its new path and is shared
 * with nested copies. Per-call settings live in instance fields, so nested calls on the same
 * instance overwrite them.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Fenvilin.VSDD.Commons;
    using Fenvilin.VSDD.CommandServer;
    using Fenvilin.VSDD.CommandServer.Components;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
    using Fenvilin.VSDD.CommandServer.Components.Persistences;
    using Fenvilin.VSDD.CommandServer.Sdd;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;
    using Fenvilin.VSDD.Components.ProcessInformation;
    using Fenvilin.VSDD.Shell;
    using Fenvilin.VSDD.Shell.PISearchConditions;

    /// <summary>function FuncCopyTo</summary>
    /// <seealso cref="CommandServer.Components.MDB.Function.BaseFunction"/>
    public class FuncCopyTo : BaseFunction
    {
        /// <summary>Constructor</summary>
        public FuncCopyTo(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>Execute CopyTo method.</summary>
        public string CopyTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool isOverWrite)
        {
            // Shortest form: no client identity, no SEM update, reference copy method 0 and no new
            // title. It reaches the synchronized ten-argument overload below, like the other short
            // overloads.
            return CopyTo(commandContext, sourceElementKey, destinationParentKey, isOverWrite, string.Empty, string.Empty, string.Empty, false, 0, string.Empty);
        }

        /// <summary>Execute CopyTo method.</summary>
        public string CopyTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool isOverWrite, string computerName, string userName, string applicationName)
        {
            // Adds the computer, user and application names, which later reach DeleteDestComponent
            // when an overwrite removes an existing component. There is still no SEM rename, and
            // the reference copy method is 0.
            return CopyTo(commandContext, sourceElementKey, destinationParentKey, isOverWrite, computerName, userName, applicationName, false, 0, string.Empty);
        }

        /// <summary>Execute CopyTo method.</summary>
        public string CopyTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool isOverWrite, string computerName, string userName, string applicationName, bool withUpdSEM)
        {
            // withUpdSEM decides in CopyComponentTo how a suffixed or retitled copy is renamed.
            // When true, the whole SEM and its document are renamed; when false, only sub
            // component names are remapped. CopyFolderInternal uses this overload with true for
            // every child.
            return CopyTo(commandContext, sourceElementKey, destinationParentKey, isOverWrite, computerName, userName, applicationName, withUpdSEM, 0, string.Empty);
        }

        /// <summary>Perform CopyTo.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string CopyTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool isOverWrite, string computerName, string userName, string applicationName, bool withUpdSEM, int referenceCopyMethod, string newTitle)
        {
            // MethodImplOptions.Synchronized takes a lock on this instance for every call through
            // this overload, and so for the three overloads above. The lock is re-entrant, so the
            // nested CopyTo calls that CopyFolderInternal makes on the same instance do not block.
            // A call that goes straight to the eleven-argument overload, as CopyReferenceComponent
            // does on a new instance, takes no lock.
            return CopyTo(commandContext, sourceElementKey, destinationParentKey, isOverWrite, computerName, userName, applicationName, withUpdSEM, referenceCopyMethod, newTitle, null);
        }

        /// <summary>Execute CopyTo method.</summary>
        public string CopyTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool isOverWrite, string computerName, string userName, string applicationName, bool withUpdSEM, int referenceCopyMethod, string newTitle, string folderPathForFolderCopy)
        {
            // Both values are kept in fields because CopyReferenceComponent and
            // GetDestinationFolderKey read them later. A nested CopyTo on this instance resets
            // them, through the shorter overloads, to method 0 and a null folder path.
            referenceCopyMethod_ = (ReferenceCopyMethod)referenceCopyMethod;
            folderPathForFolderCopy_ = folderPathForFolderCopy;
            // Stays empty if the component copy yields no key, and that empty value is then
            // returned and cached.
            string destPath = string.Empty; /* let's return the copied path */
            // The dictionary is created here only if missing, so a caller such as
            // CopyReferenceComponent can set a shared dictionary before the call.
            if (this.SrcIDAndDestPath == null) { this.SrcIDAndDestPath = new Dictionary<string, string>(); }

            // 重複参照していてすでに複写が行われたソースの場合には複写せずにすでに複写済みのパス情報を返す。
            if (sourceElementKey != null && sourceElementKey.Handle != null && this.SrcIDAndDestPath.ContainsKey(sourceElementKey.Handle))
            {
                // The lookup uses the handle as passed in, while entries are stored under the
                // resolved id, so a hit needs the caller to pass that same form. The entry is
                // written before related and referenced parts are copied. A part met again during
                // that recursion therefore returns its earlier path here instead of being copied a
                // second time. A hit skips all validation below.
                return this.SrcIDAndDestPath[sourceElementKey.Handle];
            }

            // Only PathDuplicateException is caught, and only to add the destination path to its
            // message. Every other exception leaves the method unchanged.
            try
            {
                if (sourceElementKey == null)
                {
                    // The null test comes after the cache lookup, which already tolerates a null
                    // key, so a null key fails here with ArgumentNullException.
                    throw new ArgumentNullException("sourceElementKey", "Argument sourceElementKey is Null.");
                }

                // The component and folder handlers resolve both keys. Resolving writes Path and
                // Handle back into the caller's key objects, so callers see normalized keys after
                // the call.
                IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                IDbFolder dbFolder = DBManager.GetServerHandlingFolder();

                //ソースのパスを正しい形式に変換
                bool isCopySourceComponent = false;
                // A handle takes priority over a path. It is tried first as a component id; only
                // when no component path is found is it tried as a folder id. If neither resolves,
                // the key is rejected.
                if (!string.IsNullOrEmpty(sourceElementKey.Handle))
                {
                    // The handle is normalized with Component.GetRealId before the component
                    // lookup. The folder lookup below normalizes with Folder.GetRealId instead.
                    string realId = Fenvilin.VSDD.Components.Component.GetRealId(sourceElementKey.Handle);
                    sourceElementKey.Path = dbComponent.FindComponentPath(realId);
                    if (!string.IsNullOrEmpty(sourceElementKey.Path))
                    {
                        // The normalized id replaces the caller's handle, so later steps and the
                        // SrcIDAndDestPath entry use that form.
                        sourceElementKey.Handle = realId; /* as realId */
                        isCopySourceComponent = true;
                    }
                    else
                    {
                        // Folder fallback: if this path is also empty, the source names neither a
                        // component nor a folder.
                        string realFolderId = Folder.GetRealId(sourceElementKey.Handle);
                        sourceElementKey.Path = dbFolder.FindFolderPath(realFolderId);
                        if (string.IsNullOrEmpty(sourceElementKey.Path))
                        {
                            throw new ApplicationException("invalid argument sourceElementKey");
                        }
                        sourceElementKey.Handle = realFolderId;
                    }
                }
                else if (!string.IsNullOrEmpty(sourceElementKey.Path))
                {
                    // With only a path, the component lookup is tried first and the folder lookup
                    // second, mirroring the handle case; isCopySourceComponent records which one
                    // matched.
                    sourceElementKey.Handle = dbComponent.FindComponentId(EntityKey.Empty, sourceElementKey.Path, false);
                    if (!string.IsNullOrEmpty(sourceElementKey.Handle))
                    {
                        isCopySourceComponent = true;
                    }
                    else
                    {
                        // A path that names no component must name a folder, or the copy is
                        // rejected.
                        sourceElementKey.Handle = dbFolder.FindFolderId(sourceElementKey.Path);
                        if (string.IsNullOrEmpty(sourceElementKey.Handle))
                        {
                            throw new ApplicationException("invalid argument sourceElementKey");
                        }
                    }
                }
                else
                {
                    // Reached when the key carries neither a handle nor a path.
                    throw new ApplicationException("invalid argument sourceElementKey");
                }
                //Id->パスか、Id->パスに変換
                if (destinationParentKey.Handle != null)
                {
                    // The destination must always be a folder. A handle is normalized as a folder
                    // id and must map to a folder path; otherwise the path must map to a folder
                    // id. Unlike the source checks, these test for null rather than empty, so an
                    // empty-string handle still takes this branch.
                    string realId = Folder.GetRealId(destinationParentKey.Handle);
                    destinationParentKey.Path = dbFolder.FindFolderPath(realId);
                    if (destinationParentKey.Path == null)
                    {
                        throw new ApplicationException("invalid argument destinationParentKey");
                    }
                    destinationParentKey.Handle = realId; /* as realId */
                }
                else if (destinationParentKey.Path != null)
                {
                    // Path-only destination: the folder id found here is written back into the
                    // caller's key.
                    destinationParentKey.Handle = dbFolder.FindFolderId(destinationParentKey.Path);
                    if (destinationParentKey.Handle == null)
                    {
                        throw new ApplicationException("invalid argument destinationParentKey");
                    }
                }
                else
                {
                    throw new ApplicationException("invalid argument destinationParentKey");
                }

                bool isCopyToSameFolder = false;
                // Case-insensitive comparison of the source's parent folder with the destination.
                // When it matches, GetSubComponentList and GetSubRelatedComponentList return their
                // full lists, and the suffix and renames are built from them.
                if (string.Compare(vSDDPath.GetParentFolderPath(sourceElementKey.Path), destinationParentKey.Path, true) == 0)
                {
                    isCopyToSameFolder = true; /* copy to the same folder as source */
                }

                if (isCopySourceComponent)
                {
                    if (!string.IsNullOrEmpty(newTitle))
                    {
                        // 新しいタイトルで複写する場合は複写先の更新対象を検証する
                        string newElementName = newTitle + vSDDPath.TypeSeparatorChar + vSDDPath.GetElementType(sourceElementKey.Path);
                        // The target name is the new title, the type separator and the source's
                        // type. For example, new title B for a source A.SEM gives B, separator,
                        // SEM under the destination folder.
                        string newElementPath = vSDDPath.Combine(destinationParentKey.Path, newElementName);
                        // The check runs before any row is written for this copy.
                        VerifyUpdateTarget(newElementPath);
                    }

                    // 二重化するパスを決定するために、該当パス内に存在するコンポーネントリストを取得する
                    IList<IEntityKey> orgSubComponentList = GetSubComponentList(sourceElementKey, isCopyToSameFolder);
                    // 同じ
                    IList<IEntityKey> orgSubRelatedComponentList = GetSubRelatedComponentList(sourceElementKey, isCopyToSameFolder);
                    // 二重化をしないときは、接尾辞に何もつかないので空白を返すが、二重化するときは、二重化する前のパスと二重化された後のパスを比較し二重化されたものを作るための接尾辞を返す
                    string commonSuffix = MakeCommonSuffix(destinationParentKey, sourceElementKey, orgSubComponentList, orgSubRelatedComponentList);

                    // 指定したパスのコンポーネントを、複写先のパスに接尾辞を付け二重化する
                    IEntityKey copyKey = CopyComponentTo(sourceElementKey, destinationParentKey, isOverWrite,
                        computerName, userName, applicationName, commonSuffix, withUpdSEM, orgSubComponentList, newTitle);

                    // destPath becomes the new top component's path. The tube-info and sheet-part
                    // copies further down also read copyKey.Handle.
                    if (copyKey != null)
                    {
                        destPath = copyKey.Path;
                    }

                    // 再帰処理で各参照元を二重化するときにエラーになるケースを避けるため、先に情報をセットする。    
                    this.SrcIDAndDestPath[sourceElementKey.Handle] = destPath;

                    // 複写先から見て、sourceと同じ階層にある（直接複写を指示したSEMではなく複写されたSEMから関連されている）MOL等も複写する
                    copyRelatedComponent(sourceElementKey, destinationParentKey, isOverWrite, computerName, userName, applicationName, commonSuffix, withUpdSEM, newTitle);
                    // 対象部品コピー
                    CopyReferenceComponent(copyKey, sourceElementKey, destinationParentKey, isOverWrite,
                        computerName, userName, applicationName, folderPathForFolderCopy);

                    //チューブ情報を複写先のSEMに複写
                    FuncData.DBManager.GetServerHandlingTubeInfo().Copy(sourceElementKey.Handle, copyKey.Handle);
                    //部分画像の参照情報を複写先のSEMに複写
                    FuncData.DBManager.GetServerHandlingSheetPartReference().Copy(sourceElementKey.Handle, copyKey.Handle);
                }
                else
                {
                    // 対象がフォルダの場合はフォルダをコピーする。
                    CopyFolderTo(sourceElementKey, destinationParentKey, isOverWrite, computerName, userName,
                        applicationName, out destPath);
                }
            }
            catch (PathDuplicateException inex)
            {
                // Rethrown with the destination folder in the message, keeping the original as the
                // inner exception.
                throw new PathDuplicateException("PathDuplicateException by " + destinationParentKey.Path, inex);
            }

            // For a component this is the copied top component's path; for a folder it is the path
            // CopyFolderInternal created.
            return destPath;
        }

        /// <summary>CopyTo方式で部品コピーを行う</summary>
        /// <returns>コピー後のコンポーネントキー</returns>
        private IEntityKey CopyComponentTo(IEntityKey srcComponentKey, IEntityKey dstParentKey, bool forces, string computerName, string userName, string applicationName, string newCommonSuffix, bool bWithUpdSEM, IList<IEntityKey> subComponentList, string newTitle)
        {
            // Source resolution is repeated for keys that reach this method from
            // copyRelatedComponent, which passes a key with only a handle or only a path. Filling
            // Path here is what lets that caller read relIdKey.Path after the call.
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();

            //ソースのパスを正しい形式に変換
            if (string.IsNullOrEmpty(srcComponentKey.Handle))
            {
                // A path-only source must resolve to a component id here, or the copy is refused.
                srcComponentKey.Handle = dbComponent.FindComponentId(EntityKey.Empty, srcComponentKey.Path);
                if (string.IsNullOrEmpty(srcComponentKey.Handle))
                {
                    throw new ApplicationException("invalid source component: " + srcComponentKey);
                }
            }
            else if (srcComponentKey.Path == null)
            {
                // A handle without a path gets its path from the component table.
                srcComponentKey.Path = dbComponent.FindComponentPath(srcComponentKey.Handle);
            }

            // Set when the destination looks like a component rather than a folder; copying under
            // a component is refused.
            bool bTopCom;
            /* パス先のIDを調べる */
            if (string.IsNullOrEmpty(dstParentKey.Handle))
            {
                string strPath = dstParentKey.Path;
                if (string.IsNullOrEmpty(strPath))
                {
                    // An empty destination path is taken as the root folder.
                    dstParentKey.Handle = IdUtil.RootFolderId;
                    bTopCom = false;
                }
                else
                {
                    dstParentKey.Handle = dbFolder.FindFolderId(strPath);
                    // A path that names no folder is treated as pointing at a component.
                    bTopCom = string.IsNullOrEmpty(dstParentKey.Handle);
                }

                if (bTopCom)
                {
                    // Refused before any rows are inserted.
                    throw new ApplicationException("cannot copy a component to under another component");
                }

                if (dstParentKey.Handle == null)
                {
                    throw new ApplicationException("invalid destination parent: " + dstParentKey);
                }
            }
            else
            {
                string handle = dstParentKey.Handle;
                // With a handle already set, a trailing 'c' marks it as a component handle here.
                // Any other ending is accepted as a folder handle without a lookup.
                bTopCom = (handle[handle.Length - 1] == 'c');
                if (bTopCom)
                {
                    throw new ApplicationException("cannot copy a component to under another component");
                }
            }
            // Performs the database and vault copy. The new top component is then found by its
            // expected path, because the call returns nothing.
            CopyComponentInternal(srcComponentKey, dstParentKey, forces, computerName, userName, applicationName, 
                newCommonSuffix, newTitle);

            {
                // 複製後のパスを作成
                IEntityKey copyKey = GetCopiedDataTopComp(srcComponentKey.Path, dstParentKey.Path, newCommonSuffix, newTitle);

                // A rename is only needed when the copy's title differs from the source's, that is
                // when a suffix or a new title was applied. With neither, the names inside the
                // copy already match.
                if (!string.IsNullOrEmpty(newCommonSuffix) || !string.IsNullOrEmpty(newTitle))
                {
                    // With bWithUpdSEM the SEM, its sub components and its .SEM document are
                    // renamed. Otherwise RenameSEM runs with bSubOnly true, which passes a null
                    // top title so only sub component names are remapped.
                    if (bWithUpdSEM)
                    {
                        // SEM内の複写の場合にはファイル名を正しくするためにSEMのリネームを行う
                        RenameSEM(copyKey, subComponentList, newCommonSuffix, false);
                        // ドキュメントのリネーム
                        RenameDocument(copyKey.Handle, vSDDPath.GetElementTitle(srcComponentKey.Path), 
                            vSDDPath.GetElementTitle(copyKey.Path));
                    }
                    else
                    {
                        // NCデータのみの複写の場合にはNCDATA内のファイル名を正しくするためにNCDATAだけにリネーム処理を行う。
                        RenameSEM(copyKey, subComponentList, newCommonSuffix, true);
                    }
                }

                // GetCopiedDataTopComp throws rather than return null, so a returned key always
                // names an existing component.
                return copyKey;
            }
        }

        /// <summary>Execute function CopyTo.</summary>
        private void CopyComponentInternal(IEntityKey srcComponentKey, IEntityKey dstParentKey, bool forces, string computerName, string userName, string applicationName, string newCommonSuffix, string newTitle)
        {
            // htmTmp is one parameter table reused by most statements and cleared before each.
            // htmTmp2 is kept separate for the component id-mapping inserts.
            Hashtable htmTmp = new Hashtable();

            // Ends up holding the id generated for the source's own handle. It is used to stamp
            // the creation time and to read back the copied path.
            string dstComponentId = null;
            // Set when an existing destination component was deleted for an overwrite; in that
            // case the parent folder's last-write time is left alone at the end.
            bool isForceDelete = false;
            int sqlResult;

            Hashtable htmTmp2 = new Hashtable();

            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            // All copy-specific SQL in this class goes through the handler registered under the
            // name CopyTo.
            IDbCopyTo dbCopyTo = FuncData.DBManager.GetServerHandling("CopyTo") as IDbCopyTo;
            FuncData.DBManager.GetServerHandlingAttribute();

            string strSrcComponentParentFolderPath = vSDDPath.GetParentFolderPath(srcComponentKey.Path);
            string strSrcComponentTitle = vSDDPath.GetElementTitle(srcComponentKey.Path);
            // Cached per instance after the first call; it is true when the loaded setting value
            // is 0.
            bool bDuplicatedNameCheckSettingAllow = BDuplicatedNameCheckSettingAllow();

            // 移動先との重複チェックを行う
            if (string.Compare(strSrcComponentParentFolderPath, dstParentKey.Path, true) != 0 && bDuplicatedNameCheckSettingAllow)
            {
                // フォルダが異なった場合＆設定が有効な場合
                string strElementName = vSDDPath.GetElementName(srcComponentKey.Path);
                // The cross-type check applies only when the folder changes and the setting is on.
                // A SEM collides with a MOL of the same title in the destination, and a MOL with a
                // SEM. For example, copying A.SEM into a folder that already holds A.MOL throws
                // PathDuplicateException before any row is written.
                string elementType = vSDDPath.GetElementType(strElementName);
                string strElementTitle = vSDDPath.GetElementTitle(strElementName);

                // SEM(MOL)の場合は移動先のフォルダも含め同タイトルでチェックを行う
                if (string.Compare(elementType, "SEM", true) == 0 ||
                    string.Compare(elementType, "MOL", true) == 0)
                {
                    // チェック対象となるパスを作成
                    string dstComponentParentFolderPath = dstParentKey.Path;
                    if (string.Compare(elementType, "SEM", true) == 0)
                    {
                        // 移動元がSEMの場合はMOLと
                        string strSearchMol = strElementTitle + ".MOL";
                        // The full path is looked up from the empty root key; a non-empty id means
                        // the counterpart already exists.
                        string strSearchMolPath = vSDDPath.Combine(dstComponentParentFolderPath, strSearchMol);
                        if (!string.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, strSearchMolPath, false)))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                    else if (string.Compare(elementType, "MOL", true) == 0)
                    {
                        // 移動元がMOLの場合はSEMと
                        string strSearchSem = strElementTitle + ".SEM";
                        // Mirror of the SEM case, looking for a SEM of the same title.
                        string strSearchSemPath = vSDDPath.Combine(dstComponentParentFolderPath, strSearchSem);
                        if (!string.IsNullOrEmpty(dbComponent.FindComponentId(EntityKey.Empty, strSearchSemPath, false)))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                }
            }

            // 複製するコンポーネントのリストを作成
            IList<string> srcComponentList = new List<string>();
            // Source ids and their new ids are kept in two parallel lists in insertion order. A
            // source-to-new map is also kept, for the program, tool-setup and model-time copies.
            IList<string> dstComponentList = new List<string>();

            // ・ソースのIDに対する複製先のIDが登録されたディクショナリ
            IDictionary<string, string> srcIdToDstIdDictionary = new Dictionary<string, string>();

            // 1.
            htmTmp.Clear();
            // Step 1 lists the ids of the components to copy: the source and whatever the
            // statement returns with it for this destination parent.
            htmTmp.Add("@sourceComponentId", srcComponentKey.Handle);
            htmTmp.Add("@destinationParentId", dstParentKey.Handle);

            using (VSDDDataReader sdrTmp = dbCopyTo.CopyTo_SelectComponentPaths1(htmTmp))
            {
                while (sdrTmp.Read())
                {
                    // SourceID 取得
                    string id = sdrTmp.GetString("ComponentID");

                    // 複写するコンポーネントの情報を取得
                    srcComponentList.Add(id);
                }
            }

            if (srcComponentList.Count == 0)
            {
                // An empty list is treated as an attempt to copy a component into its own sub
                // component.
                throw new ApplicationException("cannot copy a component to its sub component");
            }

            // 複写先のIDを作成
            foreach (string srcId in srcComponentList)
            {
                // Each source id gets a generated component id written through the id-mapping
                // statement. A result of 1 means the row went in; anything else retries with a new
                // id, up to 16 attempts, and then the copy fails.
                int cnt = 1;
                while (true)
                {
                    string sourceId = srcId;
                    // A fresh id is generated on every attempt, so a failed insert is retried with
                    // a different value.
                    string dstId = ComponentsUtil.CreateComponentId();

                    dstComponentList.Add(dstId);
                    srcIdToDstIdDictionary.Add(sourceId, dstId); /* ソースID*/

                    htmTmp2.Clear();
                    htmTmp2.Add("@newId", dstId);
                    htmTmp2.Add("@oldId", sourceId);

                    // Passes the new and old id as a pair; later statements work from these pairs.
                    sqlResult = dbCopyTo.CopyTo_InsertFolderPaths2xN(htmTmp2);
                    if (sqlResult == 1)
                    {
                        // Remembers which new id belongs to the top component itself.
                        if (sourceId.Equals(srcComponentKey.Handle) == true)
                        {
                            dstComponentId = dstId;
                        }
                        break;
                    }

                    // The 16th failed attempt ends the copy.
                    if (16 <= cnt)
                    {
                        throw new ApplicationException("failed to create component id");
                    }

                    cnt++;
                }
            }

            // 新しいファイルタイトル文字列
            // WCFの管理が上手くないので、C#側で決定する
            string newTitleStr = string.Empty;
            // Title precedence: an explicit newTitle, else the source title plus the suffix, else
            // the source title unchanged. For example, title ABC with suffix _2 gives ABC_2.
            if (!string.IsNullOrEmpty(newTitle))
            {
                // Saveas名を直接指定した場合
                newTitleStr = newTitle;
            }
            else if (!string.IsNullOrEmpty(newCommonSuffix))
            {
                // 接尾辞を指定した場合
                newTitleStr = strSrcComponentTitle + newCommonSuffix;
            }
            else
            {
                // それ以外は名前変更なし
                newTitleStr = strSrcComponentTitle;
            }

            // 2.-1.
            bool bInsert2 = false;
            // Step 2 inserts the new component rows and fixes the top component's creation time
            // inside a retry loop. A collision with an existing destination component has two
            // outcomes: with overwrite, that component is deleted and the loop runs again; without
            // it, PathDuplicateException.
            string dstComponentParentId = dstParentKey.Handle;
            DateTime dstComponentCreationTime = DateTime.MinValue;
            while (true)
            {
                try
                {
                    htmTmp.Clear();
                    htmTmp.Add("@destinationParentId", dstComponentParentId);
                    htmTmp.Add("@newTitle", newTitleStr);
                    // The plain insert is used when an explicit title is given, or when the
                    // setting is on and the folder changes. Otherwise the variant that also
                    // receives @suffix is used.
                    if(!string.IsNullOrEmpty(newTitle) || (bDuplicatedNameCheckSettingAllow && string.Compare(strSrcComponentParentFolderPath, dstParentKey.Path, true) != 0))
                    {
                        sqlResult = dbCopyTo.CopyTo_InsertComponent3(htmTmp);
                    }
                    else
                    {
                        // Only this variant receives the suffix; the plain insert gets just the
                        // parent and the new title.
                        htmTmp.Add("@suffix", newCommonSuffix);
                        sqlResult = dbCopyTo.CopyTo_InsertComponent3_SubPartsSameSuffix(htmTmp);
                    }
                    // Every listed source component must yield exactly one inserted row; any other
                    // count aborts the copy.
                    if (sqlResult != srcComponentList.Count)
                    {
                        throw new ApplicationException("Failed to insert Components " + sqlResult.ToString() + ", " + srcComponentList.Count.ToString());
                    }

                    // 2.-2.
                    htmTmp.Clear();
                    htmTmp.Add("@createdComponentId", dstComponentId);
                    // Formatted as yyyy/MM/dd HH:mm:ss; the value MinValue is sent on the first
                    // pass.
                    htmTmp.Add("@componentCreationTime", dstComponentCreationTime.ToString("yyyy/MM/dd HH:mm:ss"));

                    // The first pass sends MinValue with flag true. After an overwrite delete,
                    // DeleteDestComponent has filled in the deleted component's creation time,
                    // which is then sent with flag false.
                    if (dstComponentCreationTime == DateTime.MinValue)
                    {
                        sqlResult = dbCopyTo.CopyTo_UpdateComponentCreationTime(htmTmp, true);
                    }
                    else
                    {
                        sqlResult = dbCopyTo.CopyTo_UpdateComponentCreationTime(htmTmp, false);
                    }

                    // Exactly one row, the top component's, must be updated.
                    if (sqlResult != 1)
                    {
                        throw new ApplicationException("Failed to update top component's CreationTime.");
                    }
                }
                catch (OleDbException ex)
                {
                    // Cleared so the ref argument below only carries a time DeleteDestComponent
                    // actually read.
                    dstComponentCreationTime = DateTime.MinValue;
                    // This OleDb error code, like SQL error number 2601 below, is the case treated
                    // as a name collision in the destination, and only while bInsert2 is false.
                    // Any other error is rethrown.
                    if (ex.ErrorCode == -2147467259 && bInsert2 == false)
                    {
                        if (forces == true)
                        {
                            // An overwrite only goes ahead if a matching destination component was
                            // found and deleted. If none was found, the original error is
                            // rethrown.
                            if (DeleteDestComponent(srcComponentKey, dstParentKey, computerName, userName, applicationName, ref dstComponentCreationTime) == false)
                            {
                                throw ex;
                            }
                            else
                            {
                                isForceDelete = true;
                                // Returns to the top of the loop to retry the insert now that the
                                // existing component is gone.
                                continue;
                            }
                        }
                        else
                        {
                            // Without overwrite, a collision is reported as a duplicate path
                            // naming source and destination.
                            throw new PathDuplicateException(string.Format("{0} -> {1}", srcComponentKey, dstParentKey));
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                }
                catch (SqlException ex)
                {
                    // Same handling as the OleDb case, for the SQL client. Here the creation time
                    // keeps its previous value until DeleteDestComponent overwrites it.
                    if (ex.Number == 2601 && bInsert2 == false)
                    {
                        if (forces == true)
                        {
                            if (DeleteDestComponent(srcComponentKey, dstParentKey, computerName, userName, applicationName, ref dstComponentCreationTime) == false)
                            {
                                throw;
                            }
                            else
                            {
                                isForceDelete = true;
                                continue;
                            }
                        }
                        else
                        {
                            // Same duplicate report as the OleDb branch.
                            throw new PathDuplicateException(string.Format("{0} -> {1}", srcComponentKey, dstParentKey));
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                // Leaves the loop after a pass with no exception.
                break;
            }

            // 4.
            DBManager.GetServerHandlingDocument();

            // Step 4 copies documents the way components were copied: list the source's document
            // ids, write one id-mapping row per document, then run a single insert. That insert
            // must create exactly one document per listed id.
            List<string> listDocumentId = new List<string>();

            htmTmp.Clear();
            htmTmp.Add("@sourceComponentId", srcComponentKey.Handle);

            // Only documents owned by the source component id are listed.
            using (VSDDDataReader sdrTmp = dbCopyTo.CopyTo_SelectDocuments4(htmTmp))
            {
                while (sdrTmp.Read())
                {
                    // 複写するコンポーネントの情報を取得
                    {
                        // SourceID 取得
                        string id = sdrTmp.GetString("DocumentID");

                        // 複写するコンポーネントの情報を取得
                        listDocumentId.Add(id);
                    }
                }
            }


            foreach (string srcId in listDocumentId)
            {
                int cnt = 1;
                while (true)
                {
                    string sourceId = srcId;
                    // A new document id is generated on each attempt; the 16-attempt limit matches
                    // the component loop.
                    string dstId = ComponentsUtil.CreateDocumentId();

                    htmTmp.Clear();
                    htmTmp.Add("@newId", dstId);
                    htmTmp.Add("@oldId", sourceId);

                    sqlResult = dbCopyTo.CopyTo_InsertFolderPaths5xN(htmTmp);
                    if (sqlResult == 1)
                    {
                        break;
                    }

                    if (16 <= cnt)
                    {
                        throw new ApplicationException("failed to create document id");
                    }
                    cnt++;
                }
            }


            // With no documents, the insert and the URL lookup are both skipped.
            if (0 < listDocumentId.Count)
            {
                htmTmp.Clear();

                // Called with an empty parameter table; the inserted row count must equal the
                // number of listed documents.
                sqlResult = dbCopyTo.CopyTo_InsertDocuments6(htmTmp);
                if (sqlResult != listDocumentId.Count)
                {
                    throw new ApplicationException("Failed to update Documents");
                }
            }


            // ドキュメントを取得するためにURLを知っておく必要がある
            Dictionary<string, IList<string>> dicComponentIdAndDocUrl = new Dictionary<string, IList<string>>();

            if (0 < listDocumentId.Count)
            {
                htmTmp.Clear();
                // Column 0 is read as the document id and column 1 as a URL, and URLs are grouped
                // per document id.
                using (VSDDDataReader sdrTmp = dbCopyTo.CopyTo_SelectDocuments61(htmTmp))
                {
                    while (sdrTmp.Read())
                    {
                        string docId = sdrTmp.GetValue(0).ToString();
                        string docUrl = sdrTmp.GetValue(1).ToString();

                        IList<string> listDocUrl;
                        // The first URL for an id starts a new list; later ones are appended to
                        // it.
                        if (!dicComponentIdAndDocUrl.ContainsKey(docId))
                        {
                            listDocUrl = new List<string>();
                        }
                        else
                        {
                            listDocUrl = dicComponentIdAndDocUrl[docId];
                        }
                        listDocUrl.Add(docUrl);
                        dicComponentIdAndDocUrl[docId] = listDocUrl;
                    }
                }
            }

            // DocIcon.txtの内容も更新する
            ComAddDocIconFlg comAddDocIconFlg = new ComAddDocIconFlg(FuncData);

            // Each document id and URL pair is passed to AddDocIconFlg one at a time, using a
            // single ComAddDocIconFlg instance.
            foreach (KeyValuePair<string, IList<string>> docIdAndUrls in dicComponentIdAndDocUrl)
            {
                foreach (string docUrl in docIdAndUrls.Value)
                {
                    comAddDocIconFlg.AddDocIconFlg(docIdAndUrls.Key, docUrl);
                }
            }

            // 5.
            htmTmp.Clear();
            htmTmp.Add("@sourceComponentId", srcComponentKey.Handle);
            // Step 5 copies the source's attributes, keyed by the source id.
            dbCopyTo.CopyTo_InsertAttributes7(htmTmp);

            htmTmp.Clear();
            htmTmp.Add("@sourceComponentId", srcComponentKey.Handle);
            // Copies the source's component path rows in the same way.
            dbCopyTo.CopyTo_InsertComponentPaths8(htmTmp);

            htmTmp.Clear();
            // もともと WHERE なので、的外れなパラメータ付けずに実行だけしておく
            dbCopyTo.CopyTo_DeleteFolderPaths10(htmTmp);

            // The new top component's path is read back from the database. It is the vault target
            // and is also used to get the destination type below.
            string componentPath = dbComponent.FindComponentPath(dstComponentId);

            VaultOperator vaultOpr = FuncData.VaultOperator;
            htmTmp.Clear();
            htmTmp.Add("@componentId", srcComponentKey.Handle);
            using (VSDDDataReader sdrTmp = dbComponent.LoadComponent(htmTmp)) 
            {
                while (sdrTmp.Read())
                {
                    // IsSetAssemblySize is reset to false only when all three assembly size
                    // columns of the source are NULL. This happens before CopyElementFolder copies
                    // the vault files.
                    if(DBNull.Value.Equals(sdrTmp.GetValue("AssySizeX")) && DBNull.Value.Equals(sdrTmp.GetValue("AssySizeY"))
                        && DBNull.Value.Equals(sdrTmp.GetValue("AssySizeZ")))
                    {
                        vaultOpr.IsSetAssemblySize = false; /* reset */
                    }
                }
            }
            // Copies the source's vault element folder to the new path, files included.
            vaultOpr.CopyElementFolder(srcComponentKey.Path, componentPath, true); /* is File copy */
            // When a suffix was added, each sub component's vault folder is renamed. The sub's
            // parent element name gets the suffix, the sub's path is rebuilt under the
            // destination, and the suffixed element name goes to the rename as its third argument.
            if (!string.IsNullOrEmpty(newCommonSuffix))
            {
                //Vaultにリネームの通知を行う処理
                IList<IEntityKey> subComponents = GetSubComponentList(srcComponentKey, string.Compare(strSrcComponentParentFolderPath, dstParentKey.Path, true) == 0);

                foreach (IEntityKey subComponent in subComponents)
                {
                    string saveParentFolderPath = vSDDPath.GetElementName(vSDDPath.AddSuffix(vSDDPath.GetParentPath(subComponent.Path), newCommonSuffix));
                    // The rebuilt path is destination folder, suffixed parent name, then the sub's
                    // unchanged element name.
                    string subElementPath = vSDDPath.Combine(dstParentKey.Path, vSDDPath.Combine(saveParentFolderPath, vSDDPath.GetElementName(subComponent.Path)));
                    string oldName = vSDDPath.AddSuffix(vSDDPath.GetElementName(subElementPath), newCommonSuffix);
                    vaultOpr.RenameElementFolder(dstParentKey.Path, subElementPath, oldName);
                }
            }

            // copyProgram runs first so that getProgramDocuments for the new ids below can find
            // their programs.
            copyProgram(srcIdToDstIdDictionary);

            // Source programs are read with their documents. Only if any exist are the destination
            // programs read and the documents copied across by matching program keys.
            IDictionary<string, CopyPartProgramDocument> fromParts = getProgramDocuments(true, srcComponentList);

            IDictionary<string, CopyPartProgramDocument> toParts = new Dictionary<string, CopyPartProgramDocument>();
            if (fromParts.Count > 0)
            {
                // The destination side is read without documents, since only program ids are
                // needed there.
                toParts = getProgramDocuments(false, dstComponentList);

                insertToolSetupDocuments(srcIdToDstIdDictionary, fromParts, toParts);
            }

            // Model update times are copied for the components and then for their programs.
            copySemModelUpdateTime(srcIdToDstIdDictionary);
            // Compared case-insensitively with newTitle, so with no new title (empty) this is true
            // for any non-empty source title. An SDD or SDD-B copy then has its program name set
            // to newTitleStr, on the component whose id is first in dstComponentList.
            if (string.Compare(strSrcComponentTitle, newTitle, true) != 0)
            {
                string dstComponentType = vSDDPath.GetElementType(componentPath);
                if (string.Compare(dstComponentType, "SDD", true) == 0 ||
                    string.Compare(dstComponentType, "SDD-B", true) == 0)
                {
                    // 作成したデータがSDD部品だった場合、SDDデータのプログラム名を変更先のタイトルに変更する
                    IDbToolSetup dbToolSetup = FuncData.DBManager.GetServerHandlingToolSetup();
                    Hashtable namehash = new Hashtable
                    {
                        {"@programName", newTitleStr},
                        {"@componentId", dstComponentList[0]}
                    };
                    // The rename is keyed by component id, with newTitleStr as the program name.
                    dbToolSetup.RenameProgram(namehash);

                }
            }

            // After an overwrite, the parent's last-write time is left as it is.
            if (!isForceDelete)
            {
                // 親フォルダの更新日付を更新する
                ComUpdateParentFolderLastWriteTime comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
                comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(dstParentKey);
            }
        }


        /// <summary>
        /// Looks for the component under the destination parent that corresponds to the source,
        /// using only the first row returned. If found, it returns that component's creation time
        /// through the ref argument, deletes it and returns true. With no row it returns false and
        /// leaves the time untouched.
        /// </summary>
        private bool DeleteDestComponent(IEntityKey srcComponentKey, IEntityKey dstParentKey, string computerName, string userName, string applicationName, ref DateTime dstComponentCreationTime)
        {
            Hashtable htmTmp = new Hashtable();
            IDbCopyTo dbCopyTo = FuncData.DBManager.GetServerHandling("CopyTo") as IDbCopyTo;

            string dstComponentId = string.Empty;
            htmTmp.Clear();
            htmTmp.Add("@destinationParentId", dstParentKey.Handle);
            htmTmp.Add("@sourceComponentId", srcComponentKey.Handle);

            using (VSDDDataReader sdrTmp = dbCopyTo.CopyTo_SelectComponent3(htmTmp))
            {
                if (sdrTmp.Read())
                {
                    dstComponentId = sdrTmp.GetString("ComponentID");
                    // The time comes from the component being replaced, so CopyComponentInternal
                    // can pass it to the creation-time update.
                    dstComponentCreationTime = (DateTime)sdrTmp.GetValue("CreationTime");
                }
            }

            if (!string.IsNullOrEmpty(dstComponentId))
            {
                // 上書きコピーをする場合は既存の対象を削除する
                IEntityKey dstComponentKey = new EntityKey(dstComponentId, null);
                ComDeleteComponentInternal comDeleteComponentInternal = new ComDeleteComponentInternal(FuncData);
                // The delete receives the client computer, user and application names passed down
                // from CopyTo.
                comDeleteComponentInternal.DeleteComponentInternal(null, dstComponentKey, false, true, computerName, userName, applicationName);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles each source program that has documents. It builds the program's keys with the
        /// source component id, maps that id to the new component, finds the destination program
        /// with the same keys, inserts document rows under it and copies the program's vault
        /// folder. A missing entry in either dictionary throws KeyNotFoundException.
        /// </summary>
        private void insertToolSetupDocuments(IDictionary<string, string> fromToComponentIds, IDictionary<string, CopyPartProgramDocument> fromParts, IDictionary<string, CopyPartProgramDocument> toParts)
        {
            foreach (CopyPartProgramDocument copyPartProgramDocument in fromParts.Values)
            {
                string fromComponentId = copyPartProgramDocument.ComponentId;

                foreach (CopyProgramDocument copyProgramDocument in copyPartProgramDocument.Programs.Values)
                {
                    if (copyProgramDocument.Documents.Count > 0)
                    {
                        // The first key field is left empty. The other fields are the ones
                        // getProgramDocuments fills for both sides, with null names already
                        // replaced by empty strings and an empty Line by 0.
                        ProgramKeys programKeys = new ProgramKeys(string.Empty,
                            fromComponentId,
                            copyProgramDocument.InstanceName,
                            copyProgramDocument.ProcessName,
                            copyProgramDocument.MachineName,
                            copyProgramDocument.ProgramName,
                            copyProgramDocument.LayoutName,
                            copyProgramDocument.AssignmentName,
                            copyProgramDocument.Line);

                        // The source component id is mapped to its copy through the map built
                        // while generating ids.
                        string toComponentId = fromToComponentIds[fromComponentId];

                        string toProgramId = "";
                        // The destination program is found by the same keys under the new
                        // component.
                        toProgramId = toParts[toComponentId].getProgramId(programKeys);

                        inserDocumentsByCopyDocuments(copyProgramDocument.Documents.Values, toProgramId);

                        // The vault files follow the database rows, from the old program id to the
                        // new one.
                        FuncData.VaultOperator.CopyProgramFolder(copyProgramDocument.ProgramId, toProgramId);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one document row per source document under programId, each with a newly
        /// generated id. An empty creation or last-write time falls back to DateTime.Now formatted
        /// with the current culture.
        /// </summary>
        private void inserDocumentsByCopyDocuments(ICollection<CopyDocument> fromDocuments, string programId)
        {
            Hashtable param = new Hashtable();

            IDbDocument dbDocument = this.DBManager.GetServerHandlingDocument();
            foreach (CopyDocument document in fromDocuments)
            {
                param.Clear();
                // Every copied document gets a new id; only name, type, comment and the times are
                // carried over.
                param.Add("@documentId", ComponentsUtil.CreateDocumentId());
                param.Add("@ownerId", programId);
                param.Add("@name", document.DocumentName);
                param.Add("@type", document.DocumentType);
                param.Add("@comment", document.DocumentComment);
                if (string.IsNullOrEmpty(document.DocumentCreationTime))
                {
                    param.Add("@creationTime", DateTime.Now.ToString());
                }
                else
                {
                    param.Add("@creationTime", document.DocumentCreationTime);
                }
                if (string.IsNullOrEmpty(document.DocumentLastWriteTime))
                {
                    param.Add("@lastWriteTime", DateTime.Now.ToString());
                }
                else
                {
                    param.Add("@lastWriteTime", document.DocumentLastWriteTime);
                }
                dbDocument.Insert(param);
            }
        }

        /// <summary>対象プログラムのFrom情報を返す。</summary>
        /// <param name="isIncludeDocument">ドキュメント含むフラグ</param>
        /// <param name="components">COMPONENTIDの配列</param>
        /// <returns>対象プログラムのFrom情報</returns>
        private IDictionary<string, CopyPartProgramDocument> getProgramDocuments(bool isIncludeDocument, IList<string> components)
        {
            // Rows are read as a flat join of component, program and document. A new part or
            // program object starts only when its id differs from the previous row's, so rows must
            // arrive grouped by component and program, or the dictionary Add calls throw on a
            // repeated id. Example: rows (C1,P1,D1), (C1,P1,D2), (C1,P2,D3) give one part C1,
            // where P1 holds D1 and D2 and P2 holds D3.
            VSDDDataReader sdr = null;

            Dictionary<string, CopyPartProgramDocument> result = new Dictionary<string, CopyPartProgramDocument>();

            IDbCopyTo dbCopyTo = this.DBManager.GetServerHandling("CopyTo") as IDbCopyTo;

            // The cast needs callers to pass an actual List<string>; both callers in this class
            // do.
            string inPhrase = DBHandlingUtil.createQueryIn((List<string>)components);
            Hashtable param = new Hashtable();
            param.Add("[@ComponentID]", inPhrase);

            CopyPartProgramDocument copyPartProgramDocument = null;
            CopyProgramDocument copyProgramDocument = null;
            CopyDocument copyDocument = null;
            string _lastComponentId = "";
            string _lastProgramId = "";
            string _lastDocumentId = "";

            try
            {
                // The variant with documents is used for the source side; the destination side
                // only needs programs to look up program ids.
                if (isIncludeDocument)
                {
                    sdr = dbCopyTo.createQueryForPartProgramDocument(param);
                }
                else
                {
                    sdr = dbCopyTo.createQueryForPartProgram(param);
                }

                while (sdr.Read())
                {
                    string id = sdr.GetString("ComponentID");
                    // An empty id is skipped, so a row missing a program or document only adds the
                    // levels it has.
                    if (id.Length > 0 && string.Compare(_lastComponentId, id) != 0)
                    {
                        // Part
                        copyPartProgramDocument = new CopyPartProgramDocument();
                        copyPartProgramDocument.ComponentId = id;
                        _lastComponentId = id;
                        result.Add(_lastComponentId, copyPartProgramDocument);
                    }

                    id = sdr.GetString("ProgramID");
                    if (id.Length > 0 && string.Compare(_lastProgramId, id) != 0)
                    {
                        copyProgramDocument = new CopyProgramDocument();
                        copyProgramDocument.ProgramId = sdr.GetString("ProgramID");
                        _lastProgramId = id;
                        copyProgramDocument.InstanceName = sdr.GetString("InstanceName");
                        copyProgramDocument.ProcessName = sdr.GetString("ProcessName");
                        copyProgramDocument.MachineName = sdr.GetString("MachineName");
                        copyProgramDocument.ProgramName = sdr.GetString("ProgramName");
                        copyProgramDocument.LayoutName = sdr.GetString("LayoutName");
                        copyProgramDocument.AssignmentName = sdr.GetString("AssignmentName");

                        // Null names become empty strings, so both sides carry the same form into
                        // ProgramKeys.
                        if (copyProgramDocument.ProgramName == null)
                        {
                            copyProgramDocument.ProgramName = string.Empty;
                        }
                        if (copyProgramDocument.LayoutName == null)
                        {
                            copyProgramDocument.LayoutName = string.Empty;
                        }
                        if (copyProgramDocument.AssignmentName == null)
                        {
                            copyProgramDocument.AssignmentName = string.Empty;

                        }

                        string line = sdr.GetString("Line");
                        // An empty Line becomes 0.
                        if (string.IsNullOrEmpty(line))
                        {
                            copyProgramDocument.Line = "0";
                        }
                        else
                        {
                            copyProgramDocument.Line = line;
                        }

                        // A program read before any part has been created is not attached to a
                        // part.
                        if (copyPartProgramDocument != null)
                        {
                            copyPartProgramDocument.Programs.Add(_lastProgramId, copyProgramDocument);
                        }
                    }

                    if (isIncludeDocument)
                    {
                        // Document columns exist only in the document query, so they are read only
                        // when isIncludeDocument is true.
                        id = sdr.GetString("DocumentID");
                        if (id.Length > 0 && string.Compare(_lastDocumentId, id) != 0)
                        {
                            copyDocument = new CopyDocument();
                            copyDocument.DocumentId = id;
                            _lastDocumentId = id;
                            copyDocument.DocumentName = sdr.GetString("Name");
                            copyDocument.DocumentType = sdr.GetString("Type");
                            copyDocument.DocumentComment = sdr.GetString("Comment");
                            copyDocument.DocumentCreationTime = sdr.GetString("CreationTime");
                            copyDocument.DocumentLastWriteTime = sdr.GetString("LastWriteTime");

                            // A document read before any program has been created is dropped the
                            // same way.
                            if (copyProgramDocument != null)
                            {
                                copyProgramDocument.Documents.Add(id, copyDocument);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disposed in finally, so the reader is released even when an Add throws on a
                // repeated id.
                sdr.Dispose();
            }

            return result;
        }

        /// <summary>copyProgram</summary>
        /// <param name="dicComponentIds">コンポーネントID変換Dictionary(From,To)</param>
        private void copyProgram(IDictionary<string, string> dicComponentIds)
        {
            // プログラム情報のアトリビュートキー
            string PROCESSINFORMATION_PROGRAMID = "ProgramID";
            string PROCESSINFORMATION_INSTANCENAME = "InstanceName";
            string PROCESSINFORMATION_INSTANCECOMMENT = "InstanceComment";
            string PROCESSINFORMATION_SEQUENCEID = "SequenceID";
            string PROCESSINFORMATION_CATEGORY = "Category";
            string PROCESSINFORMATION_PROCESSCOMMENT = "ProcessComment";
            string PROCESSINFORMATION_MACHINENAME = "MachineName";
            string PROCESSINFORMATION_PROCESSTYPE = "ProcessType";
            string PROCESSINFORMATION_PROCESSNAME = "ProcessName";
            string PROCESSINFORMATION_NODENAME = "NodeName";
            string PROCESSINFORMATION_PROCESSTIMEINSECONDS = "ProcessTimeInSeconds";
            string PROCESSINFORMATION_GENERATOR = "Generator";
            string PROCESSINFORMATION_ISMULTITOOLSETUPS = "IsMultiToolSetups";
            string PROCESSINFORMATION_LAYOUTNAME = "LayoutName";
            string PROCESSINFORMATION_PROGRAMNAME = "ProgramName";
            string PROCESSINFORMATION_ASSIGNMENTANGLE = "AssignmentAngle";
            string PROCESSINFORMATION_ASSIGNMENTNAME = "AssignmentName";
            string PROCESSINFORMATION_CREATIONTIME = "CreationTime";
            string PROCESSINFORMATION_UPDATETIME = "UpdateTime";
            string PROCESSINFORMATION_PROCESSSTATUS = "ProcessStatus";
            string PROCESSINFORMATION_PUNCHNAME = "PunchName";
            string PROCESSINFORMATION_DIENAME = "DieName";
            string PROCESSINFORMATION_SETUPNUMBER = "SetupNumber";
            string PROCESSINFORMATION_DIRECTMODETYPE = "DirectModeType";
            string PROCESSINFORMATION_MATERIALNAME = "MaterialName";
            string PROCESSINFORMATION_THICKNESS = "Thickness";
            string PROCESSINFORMATION_MATERIAL = "Material";
            string PROCESSINFORMATION_PROGRAMCOMMENT = "ProgramComment";
            string PROCESSINFORMATION_COUNT = "Quantity";
            string PROCESSINFORMATION_SELSAVIK = "SelsavikType";
            string PROCESSINFORMATION_MATERIALCODE = "MaterialCode";
            string PROCESSINFORMATION_SETUPFLG = "SetupFlg";
            string PROCESSINFORMATION_ROTATION = "Rotation";
            string PROCESSINFORMATION_LINE = "Line";

            // ToolSetup情報のアトリビュートキー
            string PROCESSINFORMATION_OBVERSE = "Obverse";
            string PROCESSINFORMATION_ROTATIONANGLE = "RotationAngle";
            string PROCESSINFORMATION_PROGRAMSTATUS = "ProgramStatus";
            string PROCESSINFORMATION_PROGRAMDISABLED = "ProgramDisabled";
            string PROCESSINFORMATION_DATATYPE = "DataType";
            string PROCESSINFORMATION_LASERMATERIALNAME = "LaserMaterialName";
            string PROCESSINFORMATION_ASSYSETUPNAME = "AssySetupName";

            // These locals are overwritten for each program row and passed as the key arguments of
            // doUpdateToolSetupAdditionals.
            string programId = null;
            string instanceName = null;
            string processName = null;
            string machineName = null;
            string programName = null;
            string layoutName = null;
            string assignmentName = null;
            string line = null;


            string componentType = null;
            string category = null;
            string processType = null;
            // When this setting is true, welding-category programs are included in the full
            // attribute copy. Sequence id creation is then turned off for them when a sequence id
            // exists.
            bool loadSetting = vSDDInfo.NotLoadWeldProgramFromSem;
            // One instance is reused for every row, so once IsCreateSequenceID is set false it
            // stays false for the rest of this call.
            FuncdoUpdateToolSetupAdditionals funcSetCopyProgram = new FuncdoUpdateToolSetupAdditionals(FuncData);
            // Each source-to-new pair is handled separately: the source's programs are found by a
            // PISearch on its id and recreated for the new id.
            foreach (KeyValuePair<string, string> kv in dicComponentIds)
            {
                // Component.GetRealId is applied to the source id before searching; the new id in
                // kv.Value is used as it is.
                string realId = Component.GetRealId(kv.Key);/* real part id (Source ID) */

                PISearchConditionRoot root = new PISearchConditionRoot();

                // A single component-id condition limits the search to this one source component.
                PIComponentIDCondition cond = new PIComponentIDCondition();
                cond.Value = realId;

                root.Conditions.Add(cond);

                // プログラム情報の取得
                using (VSDDDataReader sdr = FuncData.DBManager.GetServerHandlingPIOperator().PISearch(root, false, "''", true, realId, BlankSearchAngleType.Neutral))
                {
                    IDictionary<string, string> programInformations = null;

                    while (sdr.Read())
                    {
                        // Rows without a ProgramID are skipped.
                        string sourceProgramId = sdr.GetString(PROCESSINFORMATION_PROGRAMID);
                        if (!string.IsNullOrEmpty(sourceProgramId))
                        {
                            // プログラムIDが取得できたときにコピーをする
                            programInformations = new Dictionary<string, string>();

                            // The value passed as the program id argument of
                            // doUpdateToolSetupAdditionals is the new component id.
                            programId = kv.Value; /* DestinationID already mapped */
                            instanceName = sdr.GetString(PROCESSINFORMATION_INSTANCENAME);
                            processName = sdr.GetString(PROCESSINFORMATION_PROCESSNAME);
                            machineName = sdr.GetString(PROCESSINFORMATION_MACHINENAME);
                            programName = sdr.GetString(PROCESSINFORMATION_PROGRAMNAME);
                            layoutName = sdr.GetString(PROCESSINFORMATION_LAYOUTNAME);
                            assignmentName = sdr.GetString(PROCESSINFORMATION_ASSIGNMENTNAME);
                            line = sdr.GetString(PROCESSINFORMATION_LINE);
                            componentType = sdr.GetString("Type");
                            category = sdr.GetString("Category");
                            processType = sdr.GetString(PROCESSINFORMATION_PROCESSTYPE);

                            // SDD工程の場合はコピーする
                            if (string.Compare(componentType, "SDD", true) == 0 ||
                                string.Compare(componentType, "SDD-B", true) == 0 ||
                                string.Compare(componentType, "WELD-TP", true) == 0 ||
                            (string.Compare(category, "Welding", true) == 0 && loadSetting == true) ||
                            string.Compare(processType, "RobotBending", true) == 0)
                            {
                                // The full attribute set is copied only for SDD, SDD-B and WELD-TP
                                // components, welding category when the setting is on, and
                                // RobotBending processes. Other rows only send the tool-setup
                                // fields below.
                                programInformations[PROCESSINFORMATION_PROGRAMID] = sourceProgramId;
                                programInformations[PROCESSINFORMATION_INSTANCECOMMENT] = sdr.GetString(PROCESSINFORMATION_INSTANCECOMMENT);
                                programInformations[PROCESSINFORMATION_SEQUENCEID] = sdr.GetString(PROCESSINFORMATION_SEQUENCEID);
                                programInformations[PROCESSINFORMATION_CATEGORY] = category;
                                programInformations[PROCESSINFORMATION_PROCESSCOMMENT] = sdr.GetString(PROCESSINFORMATION_PROCESSCOMMENT);
                                // An empty process type is sent as null rather than as an empty
                                // string.
                                if (string.IsNullOrEmpty(sdr.GetString(PROCESSINFORMATION_PROCESSTYPE)))
                                {
                                    programInformations[PROCESSINFORMATION_PROCESSTYPE] = null;
                                }
                                else
                                {
                                    programInformations[PROCESSINFORMATION_PROCESSTYPE] = sdr.GetString(PROCESSINFORMATION_PROCESSTYPE);
                                }
                                programInformations[PROCESSINFORMATION_PROCESSNAME] = sdr.GetString(PROCESSINFORMATION_PROCESSNAME);
                                programInformations[PROCESSINFORMATION_NODENAME] = sdr.GetString(PROCESSINFORMATION_NODENAME);
                                // Integer columns go through readGetInt32, so a NULL becomes the
                                // given default, here 0.
                                programInformations[PROCESSINFORMATION_PROCESSTIMEINSECONDS] = readGetInt32(sdr, PROCESSINFORMATION_PROCESSTIMEINSECONDS, "0");
                                programInformations[PROCESSINFORMATION_GENERATOR] = sdr.GetString(PROCESSINFORMATION_GENERATOR);
                                programInformations[PROCESSINFORMATION_ISMULTITOOLSETUPS] = sdr.GetString(PROCESSINFORMATION_ISMULTITOOLSETUPS);
                                programInformations[PROCESSINFORMATION_ASSIGNMENTANGLE] = sdr.GetString(PROCESSINFORMATION_ASSIGNMENTANGLE);
                                // Creation and update times are cast directly, so for these rows
                                // the columns must not be NULL.
                                programInformations[PROCESSINFORMATION_CREATIONTIME] = ((DateTime)sdr.GetValue(PROCESSINFORMATION_CREATIONTIME)).ToString();
                                programInformations[PROCESSINFORMATION_UPDATETIME] = ((DateTime)sdr.GetValue(PROCESSINFORMATION_UPDATETIME)).ToString();
                                programInformations[PROCESSINFORMATION_PROCESSSTATUS] = sdr.GetString(PROCESSINFORMATION_PROCESSSTATUS);
                                programInformations[PROCESSINFORMATION_PUNCHNAME] = sdr.GetString(PROCESSINFORMATION_PUNCHNAME);
                                programInformations[PROCESSINFORMATION_DIENAME] = sdr.GetString(PROCESSINFORMATION_DIENAME);
                                programInformations[PROCESSINFORMATION_DIRECTMODETYPE] = sdr.GetString(PROCESSINFORMATION_DIRECTMODETYPE);
                                programInformations[PROCESSINFORMATION_MATERIALNAME] = sdr.GetString(PROCESSINFORMATION_MATERIALNAME);
                                programInformations[PROCESSINFORMATION_THICKNESS] = sdr.GetString(PROCESSINFORMATION_THICKNESS);
                                programInformations[PROCESSINFORMATION_MATERIAL] = sdr.GetString(PROCESSINFORMATION_MATERIAL);
                                // These four keys drop the spaces found in their column names.
                                programInformations["OpenX"] = sdr.GetString("Open X");
                                programInformations["OpenY"] = sdr.GetString("Open Y");
                                programInformations["MaterialSizeX"] = sdr.GetString("Material Size X");
                                programInformations["MaterialSizeY"] = sdr.GetString("Material Size Y");
                                programInformations[PROCESSINFORMATION_PROGRAMCOMMENT] = sdr.GetString(PROCESSINFORMATION_PROGRAMCOMMENT);
                                programInformations[PROCESSINFORMATION_COUNT] = sdr.GetString(PROCESSINFORMATION_COUNT);
                                programInformations[PROCESSINFORMATION_MATERIALCODE] = sdr.GetString(PROCESSINFORMATION_MATERIALCODE);
                                programInformations[PROCESSINFORMATION_ROTATION] = sdr.GetString(PROCESSINFORMATION_ROTATION);
                                programInformations[PROCESSINFORMATION_SETUPNUMBER] = readGetInt32(sdr, PROCESSINFORMATION_SETUPNUMBER, "0");
                                programInformations[PROCESSINFORMATION_SELSAVIK] = readGetInt32(sdr, PROCESSINFORMATION_SELSAVIK, "0");
                                programInformations[PROCESSINFORMATION_SETUPFLG] = readGetInt32(sdr, PROCESSINFORMATION_SETUPFLG, "0");
                                programInformations[PROCESSINFORMATION_DATATYPE] = sdr.GetString(PROCESSINFORMATION_DATATYPE);
                                programInformations[PROCESSINFORMATION_LASERMATERIALNAME] = sdr.GetString(PROCESSINFORMATION_LASERMATERIALNAME);
                                programInformations[PROCESSINFORMATION_ASSYSETUPNAME] = sdr.GetString(PROCESSINFORMATION_ASSYSETUPNAME);
                            }
                            // For any welding-category row the three integer fields are rewritten
                            // with null as the NULL default. This replaces the 0 default written
                            // above.
                            if (string.Compare(category, "WELDING", true) == 0)
                            {
                                programInformations[PROCESSINFORMATION_SETUPNUMBER] = readGetInt32(sdr, PROCESSINFORMATION_SETUPNUMBER, null);
                                programInformations[PROCESSINFORMATION_SELSAVIK] = readGetInt32(sdr, PROCESSINFORMATION_SELSAVIK, null);
                                programInformations[PROCESSINFORMATION_SETUPFLG] = readGetInt32(sdr, PROCESSINFORMATION_SETUPFLG , null);
                            }
                            // The tool-setup fields are copied for every row that has a program
                            // id, whatever its type.
                            programInformations[PROCESSINFORMATION_OBVERSE] = sdr.GetString(PROCESSINFORMATION_OBVERSE);
                            programInformations[PROCESSINFORMATION_ROTATIONANGLE] = sdr.GetString(PROCESSINFORMATION_ROTATIONANGLE);
                            programInformations[PROCESSINFORMATION_PROGRAMSTATUS] = sdr.GetString(PROCESSINFORMATION_PROGRAMSTATUS);
                            programInformations[PROCESSINFORMATION_PROGRAMDISABLED] = readGetInt32(sdr, PROCESSINFORMATION_PROGRAMDISABLED, "0");
                            string assySetupName = string.Empty;
                            // AssySetupName is present only when the full attribute set was
                            // copied; otherwise an empty name is sent.
                            if (programInformations.ContainsKey(PROCESSINFORMATION_ASSYSETUPNAME))
                            {
                                assySetupName = programInformations[PROCESSINFORMATION_ASSYSETUPNAME];
                            }
                            // WELD-SDFに関してはシーケンスIDが存在する場合はSQL文を作成しない(00001,10100)
                            // なおSDD-WELDは除く
                            if (string.Compare(category, "Welding", true) == 0 && loadSetting == true
                                && programInformations.ContainsKey(PROCESSINFORMATION_SEQUENCEID)
                                && !string.IsNullOrEmpty(programInformations[PROCESSINFORMATION_SEQUENCEID]))
                            {
                                funcSetCopyProgram.IsCreateSequenceID = false;
                            }

                            // A new dictionary built from programInformations is passed, so the
                            // callee gets its own instance.
                            funcSetCopyProgram.doUpdateToolSetupAdditionals(null, string.Empty, programId, instanceName, assySetupName, processName, machineName,
                                programName, layoutName, assignmentName, line, new Dictionary<string, string>(programInformations));
                        }
                    }
                }
            }
        }

        /// <summary>VSDDDataReader からの情報取得</summary>
        /// <param name="reader">読み込み元</param>
        /// <param name="key">出力先のキー</param>
        /// <param name="nullValue">NULLの場合に出力する値</param>
        /// <returns>取得した値</returns>
        private string readGetInt32(VSDDDataReader reader, string key, string nullValue)
        {
            string ret = string.Empty;
            object obj = reader.GetValue(key);
            // Example: a stored 12 returns "12"; a NULL returns nullValue, which may itself be
            // null.
            if (DBNull.Value.Equals(obj))
            {
                ret = nullValue;
            }
            else
            {
                // GetInt32 is read only after the DBNull test, so a NULL never reaches it.
                ret = reader.GetInt32(key).ToString();
            }
            return ret;
        }

        /// <summary>関連部品を複写し関連付けを更新する</summary>
        private void copyRelatedComponent(IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool forces, string computerName, string userName, string applicationName, string newCommonSuffix, bool bWithUpdSEM, string newTitle)
		{
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();

            // A non-ASSY source has at most one related top component, which is copied under the
            // same title as the source's copy and then linked. An ASSY source has a map of related
            // component paths, each copied with the common suffix and linked.
            string elementType = vSDDPath.GetElementType(sourceElementKey.Path);
            FuncRelatedPart relatedPart = new FuncRelatedPart(FuncData);

            // ASSY以外の場合
            if (string.Compare(elementType, "ASSY", true) != 0)
            {
                // コピー対象のIDを取得する
                string assyCommonPath = string.Empty;

                // 現在のコンポーネントに関連付くIDを取得する
                string relatedId = relatedPart.GetRelatedID(sourceElementKey.Handle);
                // A missing related component, or one that is not a top component, means there is
                // nothing to copy.
                if (string.IsNullOrEmpty(relatedId))
                {
                    // 関連付くIDを取得できない場合は行わない
                    return;
                }

                // The related id is checked through its path, since only top components are copied
                // and linked.
                if (!vSDDPath.IsTopComponent(dbComponent.FindComponentPath(relatedId)))
                {
                    // 関連付くIDが部品以外の場合は行わない
                    return;
                }

                //接尾辞から新しいファイル名を作成
                string newFileName = string.Empty;
                if (string.IsNullOrEmpty(newTitle))
                {
                    // The related copy gets the same title as the source copy: source title plus
                    // suffix, or the new title. For example, source A.MOL with suffix _2 gives the
                    // related copy the title A_2 as well.
                    newFileName = vSDDPath.GetElementTitle(sourceElementKey.Path) + newCommonSuffix;
                }
                else
                {
                    newFileName = newTitle;
                }
                //Saveasで生成されたファイル名を変更
                string relatedComponentTitle = newFileName;

                IEntityKey relIdKey = new EntityKey(relatedId, null);
                // CopyComponentTo fills relIdKey.Path from the handle, and the name building below
                // relies on it. subComponentList is null here, so any SEM rename in that call maps
                // no sub components.
                CopyComponentTo(relIdKey,
                    destinationParentKey, forces, computerName, userName, applicationName, newCommonSuffix, bWithUpdSEM, null, newTitle);// 複写先のパスに関連を作成します

                string srcElementPathExceptFileTitle = sourceElementKey.Path.Replace(vSDDPath.GetElementTitle(sourceElementKey.Path), newFileName);
                dbComponent.FindComponentId(srcElementPathExceptFileTitle);
                string dstElementPathExceptFileTitle = relIdKey.Path.Replace(vSDDPath.GetElementTitle(relIdKey.Path), relatedComponentTitle);
                dbComponent.FindComponentId(dstElementPathExceptFileTitle);

                string newSrcRelatedCompName = string.Empty;
                string newDstRelatedCompName = string.Empty;
                // assyCommonPath is still empty here, so both names are built from
                // relatedComponentTitle, each with its own side's type.
                if (string.IsNullOrEmpty(assyCommonPath))
                {
                    newSrcRelatedCompName = getElementName(sourceElementKey.Path, relatedComponentTitle);
                    newDstRelatedCompName = getElementName(relIdKey.Path, relatedComponentTitle);
                }
                else
                {
                    newSrcRelatedCompName = getElementName(sourceElementKey.Path, assyCommonPath);
                    newDstRelatedCompName = getElementName(relIdKey.Path, assyCommonPath);
                }



                string srcRelatedPath = string.Empty;
                string dstRelatedPath = string.Empty;

                // When the source is SEM, SM, BEND or a BEND$ type, its new name goes first. For
                // any other type, the related component's new name goes first. E.g. A.MOL with
                // suffix _2 related to A.SEM yields A_2.SEM then A_2.MOL under the destination.
                string elementType2 = vSDDPath.GetElementType(sourceElementKey.Path);
                if (string.Compare(elementType2, "SEM", true) == 0 ||
                    string.Compare(elementType2, "SM", true) == 0 ||
                    string.Compare(elementType2, "BEND", true) == 0 ||
                    elementType2.StartsWith("BEND$", StringComparison.InvariantCultureIgnoreCase))
                {
                    srcRelatedPath = vSDDPath.Combine(destinationParentKey.Path, newSrcRelatedCompName);
                    dstRelatedPath = vSDDPath.Combine(destinationParentKey.Path, newDstRelatedCompName);
                }
                else
                {
                    dstRelatedPath = vSDDPath.Combine(destinationParentKey.Path, newSrcRelatedCompName);
                    srcRelatedPath = vSDDPath.Combine(destinationParentKey.Path, newDstRelatedCompName);
                }

                FuncUpdateRelatedComponent updateRelatedComponent = new FuncUpdateRelatedComponent(FuncData);
                // 関連付けを更新する
                updateRelatedComponent.UpdateRelatedComponent(srcRelatedPath, dstRelatedPath);

                return;
            }

            /* SaveAs Reference Copy */
            IDictionary<string, string> assyRelComponent = relatedPart.GetRelatedComponentPaths(sourceElementKey.Path);
            // ASSY case: each entry maps a source component path to its related component path.
            // The related component is copied with the common suffix and no new title.
            foreach (KeyValuePair<string, string> kv in assyRelComponent)
            {
                /* for Source Related ComponentPaths */
                #region       

                string sourceComponentPath = kv.Key;
                string relComponentPath = kv.Value;

                IEntityKey relComponentKey = new EntityKey(null, relComponentPath);
                CopyComponentTo(relComponentKey, destinationParentKey, forces,
                    computerName, userName, applicationName, newCommonSuffix, bWithUpdSEM, null, string.Empty);


                // Both paths are rebuilt under the destination. src1 gets the suffix on its parent
                // element and on its own element name; src2 gets it on its whole path.
                string src1 = vSDDPath.GetElementPath(vSDDPath.Combine(destinationParentKey.Path, vSDDPath.GetComponentPath(sourceComponentPath)));
                string src2 = vSDDPath.GetElementPath(vSDDPath.Combine(destinationParentKey.Path, vSDDPath.GetComponentPath(relComponentPath)));
                string srcParentPath = vSDDPath.AddSuffix(vSDDPath.GetParentPath(src1), newCommonSuffix);
                string srcFileName = vSDDPath.GetElementName(src1);
                srcFileName = vSDDPath.AddSuffix(srcFileName, newCommonSuffix);
                src1 = vSDDPath.Combine(srcParentPath, srcFileName);
                src2 = vSDDPath.AddSuffix(src2, newCommonSuffix);


                FuncUpdateRelatedComponent updateRelatedComponent = new FuncUpdateRelatedComponent(FuncData);
                // 関連付けを更新する
                updateRelatedComponent.UpdateRelatedComponent(src1, src2);
                #endregion
            }
		}
        
        /// <summary>CopyTo必要ファイル名の取得</summary>
        /// <param name="path">対象パス</param>
        /// <param name="name">対象名</param>
        /// <returns>要素名</returns>
        private string getElementName(string path, string name)
        {
            // Example: a path ending in A.SEM with name B gives B, the type separator, then SEM.
            // With no name, the path's own element name is returned.
            if (string.IsNullOrEmpty(name))
            {
                return vSDDPath.GetElementName(path);
            }
            StringBuilder str = new StringBuilder();
            str.Append(name);
            str.Append(vSDDPath.TypeSeparatorChar);
            str.Append(vSDDPath.GetElementType(path));
            return str.ToString();
        }

        /// <summary>同種部品間の名前重複チェック設定を取得する</summary>
        /// <returns>重複チェックを行う設定の場合true</returns>
        private bool BDuplicatedNameCheckSettingAllow()
        {
            // The flag is set before loading, so after a failed load every later call returns the
            // cached false without retrying.
            if (isLoadSetting)
            {
                return uniquePartsSetting;
            }

            isLoadSetting = true;
            try
            {
                FuncLoadUniqueSettingBetweenSameTypes funcLoadUniqueSetting = new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                int setting = funcLoadUniqueSetting.LoadUniqueSettingBetweenSameTypes(null);
                // A stored value of 0 is what turns the check on.
                uniquePartsSetting = (setting == 0);
                return uniquePartsSetting;
            }
            catch
            {
                // Any failure is only logged, and the method then falls through to false.
                log.Error("Error occors in FuncLoadDuplicatedNameCheckSetting");
            }
            return false;
        }

        /// <summary>ComponentTypeの取得</summary>
        /// <param name="id">ComponentのID</param>
        /// <returns>部品タイプ</returns>
        private string GetComponentTypeFromId(string id)
        {
            // Returns the Type of the last row read for the normalized id, or null when no row is
            // found. It throws if no component handler is available.
            string ret = null;

            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            if (dbComponent == null)
            {
                throw new Exception();
            }

            Hashtable param = new Hashtable();
            param.Add("@componentId", Component.GetRealId(id));

            using (VSDDDataReader sdr = dbComponent.LoadComponent(param))
            {
                while (sdr.Read())
                {
                    ret = sdr.GetString("Type");
                }
            }

            return ret;
        }


        private string MakeCommonSuffix(IEntityKey dstParentKey, IEntityKey srcComponentKey, IList<IEntityKey> orgSubComponentList, IList<IEntityKey> orgRelComponentList)
        {
            // null means the copy keeps its original names.
            string commonSuffix = null;

            bool bDuplicatedNameCheckSettingAllow = BDuplicatedNameCheckSettingAllow();
            string parentPath = vSDDPath.GetParentFolderPath(srcComponentKey.Path);
            FuncGetFormatVersion funcGetFormatVersion = new FuncGetFormatVersion(FuncData);

            // There is no suffix when all of these hold: the setting is on, the destination
            // differs from the source's parent (a case-sensitive compare here), ForceSuffix is
            // off, and the source's format version is not VOLT1. Copies beside the original,
            // forced copies of referenced parts and VOLT1 data go on to
            // FuncCreateCopiedUniqueCompName.
            if (bDuplicatedNameCheckSettingAllow && !parentPath.Equals(dstParentKey.Path) && !ForceSuffix && ComponentFormatVersion.VOLT1.Equals(funcGetFormatVersion.GetFormatVersion(srcComponentKey)) == false)
            {
                //名前重複チェックを行う設定になっておりかつ移動先が変わっている場合は接尾辞を付けない
                return commonSuffix;
            }

            // Only element names are passed on, together with the destination folder handle and
            // the source's own element name.
            IList<string> orgSubComponentNameList = new List<string>();
            foreach (IEntityKey entityKey in orgSubComponentList)
            {
                orgSubComponentNameList.Add(vSDDPath.GetElementName(entityKey.Path));
            }

            IList<string> orgRelComponentNameList = new List<string>();
            foreach (IEntityKey entityKey in orgRelComponentList)
            {
                orgRelComponentNameList.Add(vSDDPath.GetElementName(entityKey.Path));
            }

            FuncCreateCopiedUniqueCompName funcCreateCopiedUniqueCompName = new FuncCreateCopiedUniqueCompName(FuncData);
            commonSuffix = funcCreateCopiedUniqueCompName.CreateCopiedUniqueCompName(null, dstParentKey.Handle, vSDDPath.GetElementName(srcComponentKey.Path),
                orgSubComponentNameList, orgRelComponentNameList);

            return commonSuffix;
        }

        /// <summary>
        /// Single-argument form: it treats the copy as going to a different folder.
        /// </summary>
        private IList<IEntityKey> GetSubComponentList(IEntityKey srcComponentKey) 
        {
            return GetSubComponentList(srcComponentKey, false);
        }

		private IList<IEntityKey> GetSubComponentList(IEntityKey srcComponentKey, bool isCopyToSameFolder)
		{
			bool bDuplicatedNameCheckSettingAllow = BDuplicatedNameCheckSettingAllow();
            IList<IEntityKey> ret = new List<IEntityKey>();
			// With the setting on and a different folder the list stays empty, so no sub component
			// names reach MakeCommonSuffix or RenameSEM.
			if( !bDuplicatedNameCheckSettingAllow || isCopyToSameFolder )
			{
				//名前重複チェックを行わない設定になっているか変化がないとき
                FuncFindSubComponents funcFindSubComponents = new FuncFindSubComponents(FuncData);
                IDictionary<string, string> subComponentsIdPaths = funcFindSubComponents.FindSubComponents(null, srcComponentKey.Path, srcComponentKey.Handle);
				if(subComponentsIdPaths != null)
				{
					// Skips the entry whose path equals the source path joined with its own
					// element name, compared case-insensitively. For a source ending in A.SEM,
					// that is the child A.SEM directly under it.
					foreach(KeyValuePair<string, string> kv in subComponentsIdPaths)
					{
                        // 対象となるパスに対して、見つかったサブコンポーネントのパスを比較して同じパスがないことを確認する
						if( string.Compare(vSDDPath.Combine(srcComponentKey.Path, vSDDPath.GetElementName(srcComponentKey.Path)), kv.Value, true) != 0)
						{
							// このパスのものが存在したらスルー
							ret.Add(new EntityKey(kv.Key, kv.Value));
						}
					}
				}
			}
            return ret;
		}

        /// <summary>
        /// Single-argument form: it treats the copy as going to a different folder.
        /// </summary>
        private IList<IEntityKey> GetSubRelatedComponentList(IEntityKey srcComponentKey) 
        {
            return GetSubRelatedComponentList(srcComponentKey, false);
        }

        /// <summary>GetSubRelatedComponentList</summary>
        private IList<IEntityKey> GetSubRelatedComponentList(IEntityKey srcComponentKey, bool isCopyToSameFolder)
		{
			bool bDuplicatedNameCheckSettingAllow = BDuplicatedNameCheckSettingAllow();
			IList<IEntityKey> ret = new List<IEntityKey>();
            IDbComponent dbComponent = DBManager.GetServerHandling("Component") as IDbComponent;
            FuncRelatedPart relatedPart = new FuncRelatedPart(FuncData);

			// With the setting off or the same folder: every related id, including those of sub
			// components, kept only when its path is a top component. Otherwise only the single
			// directly related id, with the same top-component test.
			if( !bDuplicatedNameCheckSettingAllow || isCopyToSameFolder )
			{
				//名前重複チェックを行わない設定になっている
				IList<string> ids = relatedPart.GetRelatedIDwithSub(srcComponentKey.Handle);
				if(ids != null)
				{
					foreach(string id in ids)
					{
						string path = dbComponent.FindComponentPath(id);
						if(vSDDPath.IsTopComponent(path))
						{
							ret.Add(new EntityKey(id, path));
						}
					}
				}
			}
			else //重複チェックを行う設定
			{
				// 関連付けられているIDを取得
				string relatedId = relatedPart.GetRelatedID(srcComponentKey.Handle);
				if( !string.IsNullOrEmpty(relatedId))
				{
					string path = dbComponent.FindComponentPath(relatedId);
					if(vSDDPath.IsTopComponent(path))
					{
						ret.Add(new EntityKey(relatedId, path));
					}
				}
			}

			return ret;
		}


		/// <summary>
		/// Builds an old-to-new title map by appending the suffix to each sub component title from
		/// before the copy. It hands the map to FuncRenameSEM with the copy's title, or with null
		/// when bSubOnly. Example: sub title P with suffix _2 maps P to P_2; two subs with the same
		/// title would make Add throw.
		/// </summary>
		private void RenameSEM(IEntityKey topComponentKey, IList<IEntityKey> subComponentListBeforeCopy, string newCommonSuffix, bool bSubOnly)
		{
			string topComponentNewTitle = vSDDPath.GetElementTitle(topComponentKey.Path);
			if(bSubOnly)
			{
				topComponentNewTitle = null;
			}
			IDictionary<string, string> subComponentInfo = new Dictionary<string, string>();
			if(subComponentListBeforeCopy != null)
			{
				foreach(IEntityKey key in subComponentListBeforeCopy)
				{
					string oldTitle = vSDDPath.GetElementTitle(key.Path);
					string newTitle = oldTitle + newCommonSuffix;
					subComponentInfo.Add(oldTitle, newTitle);
				}
			}

			FuncRenameSEM renameSem = new FuncRenameSEM(FuncData);
			renameSem.RenameSEM(null, topComponentKey, topComponentNewTitle, subComponentInfo);
		}

        /// <summary>
        /// Rebuilds the copy's expected name from the new title, or the source title plus suffix,
        /// followed by the file-type separator and the source type. It looks that name up under
        /// destinationPath and throws if nothing exists there. The name rule must therefore match
        /// the one CopyComponentInternal used.
        /// </summary>
        private IEntityKey GetCopiedDataTopComp(string sourcePath, string destinationPath, string suffix, string newTitle) 
        {
            string objName = string.Empty;
			if(!string.IsNullOrEmpty(newTitle))
			{
				//Saveasで生成されたファイル名を変更
			    objName = newTitle + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(sourcePath);
            }
			else
			{
                objName = vSDDPath.GetElementTitle(sourcePath) + suffix
                    + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(sourcePath);
            }

            // The lookup is by path only; no handle is passed.
            string path = vSDDPath.Combine(destinationPath, objName);

            FuncCheckExisting4WCF funcCheckExisting4WCF = new FuncCheckExisting4WCF(FuncData);
            IEntityKey entityKey = funcCheckExisting4WCF.CheckExisting4WCF(null, "Component", new EntityKey(null, path));
            if (entityKey == null)
            {
                throw new ApplicationException("Copied Data is not exists.");
            }

            return entityKey;
		}

        /// <summary>
        /// Finds the component's document whose file name is the old title plus .SEM, with the
        /// fixed type code, and renames it to the new title plus .SEM.
        /// </summary>
        private void RenameDocument(string componentId, string oldTitle, string newTitle)
		{
			const string SEM_FILETYPE = ".SEM";
            const string DOCINFO_TYPE_SDP_FILE = "11000";

            IDbDocument dbDocument = DBManager.GetServerHandlingDocument();

            // 名称変更に必要な document の Hanlde を取得
            string documentIdKey = dbDocument.FindDocumentId(componentId,
                oldTitle + SEM_FILETYPE, DOCINFO_TYPE_SDP_FILE);
			Hashtable htmTmp = new Hashtable
			{
				{"@fileName", newTitle + SEM_FILETYPE},
				{"@fileType", DOCINFO_TYPE_SDP_FILE},
				{"@documentId", documentIdKey}
			};

			// The rename is keyed by the document id found above, with the new file name and the
			// same type code.
			dbDocument.RenameDocument(htmTmp);
		}

		// 更新対象の検証を行う
		private void VerifyUpdateTarget( string elementPath )
		{
			// Checks the would-be path with LoadUpdateTarget in ComponentVerify mode, telling it
			// whether related components exist for that path.
			FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
			FuncRelatedPart relatedPart = new FuncRelatedPart(FuncData);

			Dictionary<string,string> relInfo = relatedPart.GetRelatedComponentPaths(elementPath);
			bool bWithRelated = false;
			if(relInfo != null && relInfo.Count>0)
			{
				bWithRelated = true;
			}
			IEntityKey key = new EntityKey(null, elementPath);
			funcLoadUpdateTarget.LoadUpdateTarget(null, "ComponentVerify", key, (IEntityKey)null, true, bWithRelated);

		}

		private void CopyFolderTo(IEntityKey srcFolderKey, IEntityKey dstParentKey, bool forces, 
            string computerName, string userName, string applicationName, out string copyPath)
		{
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();

            string srcFolderName = vSDDPath.GetElementTitle(srcFolderKey.Path);

            //コピー先に同じ名前のコンポーネント、フォルダがないかを確認
            string dstChildFolderPath = vSDDPath.Combine(dstParentKey.Path, srcFolderName);
            // Rejects copying a folder onto itself or into its own subtree. The appended backslash
            // keeps a sibling such as F10 from matching source F1.
            if (string.Compare(dstParentKey.Path, srcFolderKey.Path, true) == 0 || dstParentKey.Path.StartsWith(srcFolderKey.Path + @"\", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ApplicationException("Source folder and copy destination folder are the same");
            }
            string dstChildFolderId = dbFolder.FindFolderId(dstChildFolderPath);
            // A folder of the same name already in the destination blocks the copy unless it is
            // the source folder itself.
            if (!string.IsNullOrEmpty(dstChildFolderId) && !dstChildFolderId.Equals(srcFolderKey.Handle, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new PathDuplicateException(string.Format("{0} -> {1}", srcFolderKey.Path, dstParentKey.Path));
            }

            // 実処理部
            CopyFolderInternal(srcFolderKey, dstParentKey, out copyPath);
		}

        private void CopyFolderInternal(IEntityKey srcFolderKey, IEntityKey dstParentKey, out string copyPath)
        {
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();

            // コピー先フォルダの名前を設定
            string dstFolderName = GetDstFolderName(srcFolderKey, dstParentKey);
            // destPath is the new folder's path; the child components and subfolders are copied
            // into it by path.
            string destPath = vSDDPath.Combine(dstParentKey.Path, dstFolderName);

            // 空のフォルダを作成する
            FuncCreateFolder funcCreateFolder = new FuncCreateFolder(FuncData);
            // The empty folder is created first, so the children can be resolved under destPath.
            funcCreateFolder.CreateFolder(null, dstParentKey, dstFolderName, "");

            // コピー対象の部品リストを作成する
            List<string> srcComponentList = new List<string>();

            List<string> tmpList = new List<string>();
            tmpList.Add(srcFolderKey.Handle);
            // Collects the component ids held directly in the source folder through
            // SelectComponentsWithoutRelated. The query is fed the IN-list strings built from the
            // single folder handle.
            foreach (string inQuery in DBHandlingUtil.makeIDListStrSeparate(tmpList))
            {
                using (VSDDDataReader sdr = dbFolder.SelectComponentsWithoutRelated(inQuery))
                {
                    // ドラッグ対象のフォルダ配下にある部品情報を取得
                    while (sdr.Read())
                    {
                        string strId = sdr.GetString("ComponentID");

                        srcComponentList.Add(strId);
                    }
                }
            }

            // 部品を複写する
            foreach (string id in srcComponentList)
            {
                IEntityKey srcChildComponentKey = new EntityKey(id, null);
                IEntityKey dstChildFolderKey = new EntityKey(null, destPath);

                // Each child goes through the synchronized overload with overwrite off and
                // withUpdSEM on. This also resets referenceCopyMethod_ to 0 and
                // folderPathForFolderCopy_ to null on this instance.
                CopyTo(null, srcChildComponentKey, dstChildFolderKey, false, string.Empty, string.Empty, string.Empty, true);

                // 当該フォルダ配下のサブコンポーネントがちゃんと複写されるようにDBコミットを追加
                this.DBManager.Commit();
                // Commits after each component and reopens the connection, so each child's rows
                // are committed before the next child is copied.
                this.DBManager.Connection();
            }

            Hashtable param = new Hashtable { { "@folderId", srcFolderKey.Handle } };

            // サブフォルダリストを作成
            List<string> srcFolderList = new List<string>();
            using (VSDDDataReader sdr = dbFolder.LoadSubFolders(param))
            {
                while (sdr.Read())
                {
                    string strId = sdr.GetString("FolderID");
                    srcFolderList.Add(strId);
                }
            }

            // Subfolders recurse through CopyTo, which resolves each id as a folder and comes back
            // to CopyFolderTo for it.
            foreach (string id in srcFolderList)
            {
                IEntityKey srcChildComponentKey = new EntityKey(id, null);
                IEntityKey dstChildFolderKey = new EntityKey(null, destPath);

                dstChildFolderKey.Path = vSDDPath.Combine(dstParentKey.Path, dstFolderName);

                CopyTo(null, srcChildComponentKey, dstChildFolderKey, false, string.Empty, string.Empty, string.Empty, true);
            }

            copyPath = destPath;
        }

        private string GetDstFolderName(IEntityKey srcFolderKey, IEntityKey dstParentKey)
        {
            string dstFolderName = string.Empty;
            string srcFolderName = vSDDPath.GetName(srcFolderKey.Path);

            // Copied into another folder, the name is unchanged. Copied into the source's own
            // parent, it becomes name-COPY, then name-COPY2, name-COPY3 and so on, taking the
            // first that is not a subfolder name there (case-sensitive). E.g. Parts with
            // Parts-COPY already taken gives Parts-COPY2. After 1000 taken names the result is
            // empty.
            if (string.Compare(vSDDPath.GetParentFolderPath(srcFolderKey.Path), dstParentKey.Path, true) != 0)
            {
                dstFolderName = srcFolderName;
            }
            else
            {
                IDbFolder dbFolder = DBManager.GetServerHandlingFolder();
                // コピー先フォルダの名前を確定するため、コピー先フォルダ配下のファイル名リストを取得する
                Hashtable param = new Hashtable { { "@folderId", dstParentKey.Handle } };
                List<string> dstFolderList = new List<string>();
                using (VSDDDataReader sdr = dbFolder.LoadSubFolders(param))
                {
                    while (sdr.Read())
                    {
                        string folderName = sdr.GetString("Name");
                        dstFolderList.Add(folderName);
                    }
                }


                // The limit on how many -COPY names are tried.
                int maxTry = 1000;
                for (int i = 1; i <= maxTry; ++i)
                {
                    // 重複しないフォルダ名を取得後フォルダ追加
                    if (i == 1)
                    {
                        dstFolderName = srcFolderName + "-COPY";
                    }
                    else if (i >= 2)
                    {
                        dstFolderName = srcFolderName + "-COPY" + i;
                    }
                    if (!dstFolderList.Contains(dstFolderName))
                    {
                        break;
                    }

                    if (i == maxTry)
                    {
                        //リトライ回数の上限まで重複フォルダがある
                        dstFolderName = string.Empty;
                    }
                }
            }
            return dstFolderName;
        }

        /// <summary>
        /// フォルダデータのDBデータを削除
        /// </summary>
        private bool duplicationFolderDataDelete(IEntityKey srcFolderKey, IEntityKey dstParentKey, string createdFolderId, ref string dstParentId, ref StringBuilder folderName)
        {
            // Looks for a folder under the destination parent that matches the source folder. If
            // the found id equals the source's, it sets dstParentId to createdFolderId, appends
            // the folder name and returns true. A different id throws PathDuplicateException; no
            // row returns false.
            Hashtable htmTmp = new Hashtable();
            IDbCopyTo dbCopyTo = DBManager.GetServerHandling("CopyTo") as IDbCopyTo;

            htmTmp.Clear();
            htmTmp.Add("@destinationParentId", dstParentKey.Handle);
            htmTmp.Add("@sourceFolderId", srcFolderKey.Handle);

            using (VSDDDataReader sdrTmp = dbCopyTo.CopyTo_SelectFolders15(htmTmp))
            {
                if (sdrTmp.Read())
                {
                    string id = sdrTmp.GetString("FolderID");
                    if (srcFolderKey.Handle.Equals(id) == true)
                    {
                        dstParentId = createdFolderId;
                        folderName.Append(sdrTmp.GetString("Name"));

                        return true;
                    }
                    else
                    {
                        throw new PathDuplicateException();
                    }
                }
            }

            return false;
        }

        /// <summary>CopyReferenceComponent 対象部品コピー</summary>
        /// <param name="copiedComponentKey">コピーした部品へのキー</param>
        /// <param name="sourceElementKey">コピー元部品へのキー</param>
        /// <param name="destinationParentKey">コピー先フォルダへのキー</param>
        /// <param name="forces">上書きコピーフラグ</param>
        /// <param name="computerName">操作PC名</param>
        /// <param name="userName">操作者</param>
        /// <param name="applicationName">操作アプリケーション</param>
        private void CopyReferenceComponent(IEntityKey copiedComponentKey, IEntityKey sourceElementKey, IEntityKey destinationParentKey,
            bool forces, string computerName, string userName, string applicationName, string folderPathForFolderCopy)
        {
            // Each reference row of the source (referenced id, quantity, name) is recreated for
            // the copy. Depending on referenceCopyMethod_, the referenced part is copied, reused
            // from the target folder, or left as it is. The copy is then pointed at the resulting
            // id with the same quantity.
            IDbComponentReference dbComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();
            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();

            // 部品の取得
            List<Dictionary<string, object>> lstComponentData = new List<Dictionary<string, object>>();
            // Rows are read into memory first, so the reader is closed before the nested CopyTo
            // calls below run.
            using (VSDDDataReader sdr = dbComponentReference.Select(sourceElementKey.Handle))
            {
                while (sdr.Read())
                {
                    lstComponentData.Add(new Dictionary<string, object>
                    {
                        {"ReferenceComponentID" , sdr.GetString("ReferenceComponentID")},
                        {"Quantity", sdr.GetInt16("Quantity")},
                        {"ReferenceComponentName", sdr.GetString("ReferenceComponentName")}
                    });
                }
            }

            Dictionary<string, string> renamedComponentNames = new Dictionary<string, string>();

            foreach (Dictionary<string, object> componentData in lstComponentData)
            {
                string orgComponentId = componentData["ReferenceComponentID"].ToString();

                // The quantity is carried over unchanged as a 16-bit value.
                short qty = Convert.ToInt16(componentData["Quantity"]);

                string orgReferenceComponentName = componentData["ReferenceComponentName"].ToString();

                // 参照部品のチェックを行う
                ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
                string dstFolderId;
                string orgComponentPath;

                // A referenced component that cannot be found stops the whole copy; the second out
                // value is its current path.
                if (!comCheckExisting.CheckExisting(null, "ComponentVerify", orgComponentId, null, out dstFolderId, out orgComponentPath))
                {
                    // コンポーネントが見つからなかった
                    throw new ApplicationException("can not find target folder");
                }

                // 参照部品の複製先を求める
                IEntityKey dstFolderKey = null;
                bool bCopyReference = false;
                // AllToOneFolder copies every referenced part into the assembly's destination
                // folder. CopyFolderStructure copies only parts inside the folder-copy root and
                // mirrors their folder layout. Any other method leaves bCopyReference false, so
                // the copy refers to the original part.
                if (this.referenceCopyMethod_.Equals(ReferenceCopyMethod.AllToOneFolder))
                {
                    bCopyReference = true;

                    dstFolderKey = GetDestinationFolderKey(
                        sourceElementKey.Path, orgComponentPath, destinationParentKey.Path);
                }
                else if (this.referenceCopyMethod_.Equals(ReferenceCopyMethod.CopyFolderStructure))
                {
                    // フォルダコピーによる参照部品のコピーは起動側のフォルダより配下にある場合のみ行う
                    string duplicatedfolderPathForFolderCopy = folderPathForFolderCopy;
                    // Without a folder-copy root, the referenced part's own parent folder is used
                    // as the root.
                    if (string.IsNullOrEmpty(folderPathForFolderCopy))
                    {
                        duplicatedfolderPathForFolderCopy = vSDDPath.GetParentFolderPath(orgComponentPath);
                    }
                    if (vSDDPath.isIncludeInTheFolderOrSubFolder(vSDDPath.GetParentFolderPath(orgComponentPath), true, duplicatedfolderPathForFolderCopy))
                    {
                        dstFolderKey = GetDestinationFolderKey(
                            sourceElementKey.Path, orgComponentPath, destinationParentKey.Path);

                        // 参照先部品が既に複製先フォルダに存在する場合はそれを利用して部品複製は行わない
                        string existingComponenttId;
                        string existingComponenttPath;

                        // If a component with the same element name already sits in the mirrored
                        // folder, the copy refers to it instead of making another copy.
                        if(comCheckExisting.CheckExisting(null, "ComponentVerify", null, vSDDPath.Combine(dstFolderKey.Path, vSDDPath.GetElementName(orgComponentPath)), out existingComponenttId, out existingComponenttPath))
                        {
                            // もともと複製関係にあった参照部品を再帰的に再複製した場合、suffix を付加したまま参照部品がそのまま残る。
                            orgComponentId = existingComponenttId; /* as existing part */
                        }
                        else
                        {
                            bCopyReference = true;
                        }
                    }
                }

                // 参照部品の複製
                if (bCopyReference)
                {
                    // A fresh instance with ForceSuffix on, so MakeCommonSuffix always goes on to
                    // generate a suffix. It shares this SrcIDAndDestPath, so parts already copied
                    // in this operation are reused.
                    FuncCopyTo funcCopyTo = new FuncCopyTo(FuncData);
                    funcCopyTo.ForceSuffix = true; /* original parts are the same folder. */
                    funcCopyTo.SrcIDAndDestPath = this.SrcIDAndDestPath;
                    string newReferenceCompPath = funcCopyTo.CopyTo(null, new EntityKey(orgComponentId, null), dstFolderKey, forces,
                        computerName, userName, applicationName, true, (int)this.referenceCopyMethod_, string.Empty, folderPathForFolderCopy);
                    // The new id is looked up from the path the nested copy returned.
                    orgComponentId = dbComponent.FindComponentId(newReferenceCompPath);

                    // 複写済みの情報を引き継ぐ
                    this.SrcIDAndDestPath = funcCopyTo.SrcIDAndDestPath;

                    // When the copy got another title, the old-to-new name pair is recorded for
                    // the SEM rename after the loop. The same referenced name appearing twice with
                    // a rename would make Add throw.
                    if(string.Compare(orgReferenceComponentName, vSDDPath.GetElementTitle(newReferenceCompPath), true) != 0)
                    {
                        // 名称を変えて複製した場合はその情報を記憶する
                        renamedComponentNames.Add(orgReferenceComponentName, vSDDPath.GetElementTitle(newReferenceCompPath));
                    }
                }

                // 参照付け
                FuncRegistComponentReference funcCopyReferenceComponent = new FuncRegistComponentReference(FuncData);
                // Runs for every row, whether the referenced part was copied or not.
                funcCopyReferenceComponent.RegistComponentReference(null, copiedComponentKey.Handle, orgComponentId, qty);

            }

            // リネームが必要なら実施
            if(renamedComponentNames != null && renamedComponentNames.Count > 0)
            {
                // The copied component keeps its title; only the names of its referenced parts are
                // remapped.
                FuncRenameSEM funcRenameSEM = new FuncRenameSEM(FuncData);

                funcRenameSEM.RenameSEM(null, copiedComponentKey, vSDDPath.GetElementTitle(copiedComponentKey.Path), renamedComponentNames);
            }
        }
		/// <summary>ReferenceCopyMethod copiedComponent.</summary>
        private ReferenceCopyMethod referenceCopyMethod_;

		/// <summary>FolderPath to folderCopy</summary>
		private string folderPathForFolderCopy_;

        /// <summary>isLoadSetting.</summary>
        bool isLoadSetting = false;

        /// <summary>uniqueParts setting.</summary>
        private bool uniquePartsSetting = false;

        /// <summary>we always add suffix,if we copy topComponent.</summary>
        private bool forceSuffix = false;

        /// <summary>
        /// When true, MakeCommonSuffix always goes on to generate a suffix. CopyReferenceComponent
        /// sets it on the instance it uses to copy referenced parts.
        /// </summary>
        public bool ForceSuffix
        {
            get { return forceSuffix; }
            set { forceSuffix = value; }
        }

        /// <summary>参照部品の複写先フォルダのキーを取得する</summary>
        /// <param name="assySrcPath">assySrcPath</param>
        /// <param name="subSrcPath">subSrcPath</param>
        /// <param name="assyDestPath">assyDestPath</param>
        /// <returns>copiedComponent destination Path</returns>
        private IEntityKey GetDestinationFolderKey(string assySrcPath, string subSrcPath, string assyDestPath)
        {
            string dstPath = null;

            if (referenceCopyMethod_.Equals(ReferenceCopyMethod.AllToOneFolder))
            {
                // AllToOneFolder puts every referenced part beside the assembly copy.
                dstPath = assyDestPath;
            }
            else if (referenceCopyMethod_.Equals(ReferenceCopyMethod.CopyFolderStructure))
            {
                string assySrcFolderPath = vSDDPath.GetParentFolderPath(assySrcPath);
                string subSrcFolderPath = vSDDPath.GetParentFolderPath(subSrcPath);

                // The sub folder lies inside the assembly folder, as
                // isIncludeInTheFolderOrSubFolder judges it. Example: assembly folder \R\A, sub
                // folder \R\A\B, destination \D: the tail \B after the assembly folder's length is
                // combined onto \D.
                if (vSDDPath.isIncludeInTheFolderOrSubFolder(subSrcFolderPath, true, assySrcFolderPath))
                {
                    dstPath = vSDDPath.Combine(assyDestPath, subSrcFolderPath.Substring(assySrcFolderPath.Length));
                }
                else if (assySrcFolderPath.StartsWith(subSrcFolderPath))
                {
                    // The sub folder is a prefix of the assembly folder. Example: assembly \R\A\X,
                    // sub \R\A, destination \D\E: the tail \X has 2 characters, so 2 are cut from
                    // \D\E, giving \D.
                    dstPath = assyDestPath.Substring(0, assyDestPath.Length - assySrcFolderPath.Substring(subSrcFolderPath.Length).Length);
                }
                else if (this.folderPathForFolderCopy_ != null && assySrcFolderPath.StartsWith(this.folderPathForFolderCopy_) && subSrcFolderPath.StartsWith(this.folderPathForFolderCopy_))
                {
                    // Both folders share the folder-copy root (case-sensitive prefix tests).
                    // Example: root \R, assembly \R\A, sub \R\B, destination \D\A: cutting \A
                    // gives \D, and appending \B gives \D\B.
                    dstPath = assyDestPath.Substring(0, assyDestPath.Length - assySrcFolderPath.Substring(this.folderPathForFolderCopy_.Length).Length) + subSrcFolderPath.Substring(this.folderPathForFolderCopy_.Length);
                }
                else
                {
                    // Any other layout falls back to the assembly's destination.
                    dstPath = assyDestPath;
                }
            }

            ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
            string dstFolderId = null;
            string dstFolderPath;
            // A missing target folder is created, and its id comes back through dstFolderId.
            if (!comCheckExisting.CheckExisting(null, "FolderVerify", null, dstPath, out dstFolderId, out dstFolderPath))
            {
                //ここに来る可能性あるパターン
                // フォルダではなくユーザーズフォルダやライブラリフォルダを指定された
                // 複製先が参照先の部品ファイルの配下になってしまう

                //フォルダ作成
                FuncCreateFolder funcCreateFolder = new FuncCreateFolder(FuncData);
                funcCreateFolder.CreateFolder(null, dstPath, ref dstFolderId);
            }

            // The key carries both the folder id and the path, so CopyTo can resolve it either
            // way.
            return new EntityKey(dstFolderId, dstPath);
        }

        /// <summary>
        /// Source handle to destination path for every part copied in the current operation. The
        /// same dictionary object is handed to nested FuncCopyTo instances and read back after each
        /// one.
        /// </summary>
        public Dictionary<string,string> SrcIDAndDestPath {get;set;}

        #region "モデル更新日時"
        /// <summary>モデル更新日時複製関数</summary>
        /// <param name="dicComponentIds">Fromから見たToの情報</param>
        private void copySemModelUpdateTime(IDictionary<string, string> dicComponentIds)
        {
            // Copies the model update time from each source id to its new id, then does the same
            // for their programs.
            IDbSemModelUpdateTime dbSemModelUpdateTime = DBManager.GetServerHandlingSemModelUpdateTime();
            
            foreach (KeyValuePair<string,string> kvp in dicComponentIds)
            {
                dbSemModelUpdateTime.Copy(kvp.Key, kvp.Value);
            }

			copySemModelUpdateTimeProgram(dicComponentIds);
        }

		/// <summary>モデル更新日時ProgramID複製関数</summary>
		/// <param name="dicComponentIds">Fromから見たToの情報</param>
		private void copySemModelUpdateTimeProgram(IDictionary<string, string> dicComponentIds)
		{
            IDbSemModelUpdateTime dbSemModelUpdateTime = DBManager.GetServerHandlingSemModelUpdateTime();
            IDbToolSetup dbToolSetup = FuncData.DBManager.GetServerHandlingToolSetup();

			List<string> ProgramIdList = new List<string>();
			// Source ids are split into IN-list strings by makeIDListStrSeparate; program ids are
			// gathered across all batches without duplicates.
			IList<string> componenttIdStrList = DBHandlingUtil.makeIDListStrSeparate( new List<string>(dicComponentIds.Keys) );

			foreach ( string componentIds in componenttIdStrList )
			{
				if ( !string.IsNullOrEmpty( componentIds ) )
				{
                    using (VSDDDataReader sdr = dbToolSetup.SelectProgramIdsByComponentIds(componentIds))
					{
						string _lastProgramId = "";
						while ( sdr.Read() )
						{
							_lastProgramId = sdr.GetValue( "ProgramID" ).ToString();
							if ( !ProgramIdList.Contains( _lastProgramId ) )
							{
								ProgramIdList.Add( _lastProgramId );
							}
						}
					}
				}
			}

			// With no programs there is nothing more to copy.
			if ( ProgramIdList.Count == 0 )
			{
				return;
			}

			ComChangeProgramIdToProgramKeys comChangeProgramIdToProgramKeys = new ComChangeProgramIdToProgramKeys( FuncData );
			ComChangeProgramKeysToProgramId comChangeProgramKeysToProgramId = new ComChangeProgramKeysToProgramId( FuncData );

			foreach ( string programId in ProgramIdList )
			{
				// Each source program is turned into its keys, the component id is swapped for the
				// new one, and the keys are resolved back to a program id under the new component.
				// CopyComponentInternal calls this after copyProgram, so the new programs have
				// already been written when they are looked up.
				ProgramKeys programKeys = comChangeProgramIdToProgramKeys.ChangeProgramIdToProgramKeys( programId );
				string oldComponentId = programKeys.ComponentId;
				// The indexer throws KeyNotFoundException if the program's component id is not one
				// of the source keys.
				string componentId = dicComponentIds[programKeys.ComponentId];
				programKeys.ComponentId = componentId;

				//ここでプログラムのコピー
				string newProgramId = string.Empty;
				int resultCode = comChangeProgramKeysToProgramId.changeProgramKeysToProgramId( programKeys, programKeys.AssySetupName, out newProgramId );
				// A non-zero result is logged and turned into an ArgumentException naming the old
				// component and program.
				if ( 0 != resultCode )
				{
					string message = "Program copy failed.ComponentID:" + oldComponentId + " ProgramID:" + programId;
					log.Error( message );
					throw new ArgumentException( message );
				}


                // Copies the update time from the old program id to the new one.
                dbSemModelUpdateTime.Copy(programId, newProgramId);
			}
		}
		#endregion

        /// <summary>
        /// log4net logger named after this class and shared by all instances.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
