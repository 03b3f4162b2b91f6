/*
 * Decides whether a component save that hit duplicate components on the server can still go
 * through, and rewrites the client's item list so it does. ForceConvertComponent chooses a route
 * by application name. The blank-application route takes the first duplicate's path, retargets the
 * items onto that existing component, and hands the path back through ref. The bend route checks
 * the duplicate list and the saved component's type. It then merges the client and server SEM
 * files and moves the duplicate component, or only moves it, under the new path's parent folder.
 * The merging helpers work in a per-call temporary folder that is deleted in finally, and every
 * route reports a ConvertResult.
 */
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// 強制登録処理Component
    /// </summary>
    public class ComForceConvertComponent : BaseFunction
    {
        #region Fields
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">Function編集用の内部データ</param>
        public ComForceConvertComponent(FuncData funcData) : base(funcData)
        {
        }
        #endregion

        #region Enums
        /// <summary>
        /// 強制登録の変換結果
        /// </summary>
        public enum ConvertResult : int
        {
            /// <summary>
            /// CanNotForceSave is the starting result, so it is returned when the application name
            /// matches neither branch or when any check fails.
            /// </summary>
            CanNotForceSave = -1,
            /// <summary>
            /// Returned for SEM or SM saves when no duplicate target with state 1 or 10 was listed.
            /// </summary>
            NotChanged = 0,
            /// <summary>
            /// Returned by the blank-application route once the items are retargeted to the
            /// duplicate's path.
            /// </summary>
            ChangeSavePath = 1,
            /// <summary>
            /// Returned by the bend route after a successful move, with or without an SEM merge.
            /// </summary>
            MoveDuplicateComponent = 2,
            DeleteDupicate = 3,
        }
        #endregion

        #region Methods
        /// <summary>
        /// 強制登録
        /// モード：SELSAVIK3i-Bendの場合は登録したい部品が重複部品の場合、重複部品を登録したい部品として登録する
        /// 部品と重複部品が配下にいる場合、部品を移動する
        ///    スケルトンモデル：重複連関情報の親部品と子部品は同一の部品（以外はありえない）
        ///     SEM重複 : SEM（断面図シート）ファイルをマージＳＥＭを保存する
        ///     SM重複 : SEMが変更されていていないとき（別のSEMのとき）
        ///              （＝重複部品のSEMにダミーボディを追加した場合に）
        ///              copyし保存する
        ///     それ以外→SDD配下で使われている部品を下に移動する
        ///     Bend配下で使われている部品を下に移動する
        ///    モデル：重複連関情報の親部品と子部品は同一の部品（以外はありえない）
        ///     SEM重複 : SEM（断面図シート）ファイルをマージしSEM(ベンディングプログラム)を保存する
        ///     SM重複 : SEMが変更されていていないとき（別のSEMのとき）
        ///              （＝重複部品のSEMにダミーボディを追加した場合に）
        ///              copyし保存する
        ///     それ以外→SDD配下で使われている部品を下に移動する
        ///     Bend配下で使われている部品を下に移動する
        ///     
        /// </summary>
        /// <param name="path"><登録時>部品相対パス(ルート名付き)　強制保存で保存したときの保存先</param>
        /// <param name="items"><登録時>全部品ファイル</param>
        /// <param name="duplicatePathList"><強制登録時>重複部品の検索でヒットしたパスリスト</param>
        /// <param name="computerName"><強制登録時>コンピュータ名</param>
        /// <param name="userName"><強制登録時>ユーザ名</param>
        /// <param name="applicationName"><強制登録時>申請したアプリケーションの名</param>
        /// <returns>変換結果</returns>
        public ConvertResult ForceConvertComponent(
            ref string path,
            IList<IDictionary<string, object>> items,
            IDictionary<string, IList<PathDuplicateTarget>> duplicatePathList,
            string computerName,
            string userName,
            string applicationName)
        {
            logger.Info("ForceConvertComponent Start");

            ConvertResult result = ConvertResult.CanNotForceSave;

            // Application names are compared case-insensitively with two fixed executable names;
            // any other name leaves CanNotForceSave.
            if (string.Compare(applicationName, "SelsavikBlankApplication.exe", true) == 0)
            {
                logger.Info("ForceConvertComponent For Blank");
                // Only this route rewrites path: it becomes the first duplicate target's path, or
                // null when the list is null or empty.
                path = GetSingleDuplidcatePath(duplicatePathList);
                result = ForceConvertItemsSELSAVIK3iBlank(items, path);
            }
            else if (string.Compare(applicationName, "SelsavikMain.exe", true) == 0) //SELSAVIK Bend
            {
                logger.Info("ForceConvertComponent For Bend");
                //強制保存の判定（重複連関かつ登録したい部品と重複部品が配下に存在するか？）
                result = ForceConvertItemsSELSAVIK3iBend(path, items, duplicatePathList, computerName, userName, applicationName);
            }

            logger.InfoFormat("ForceConvertComponent End result = {0}", result.ToString());
            return result;
        }

        /// <summary>
        /// Returns the TargetPath of the first target under the first entry in the dictionary's
        /// enumeration order. The loop breaks after one entry, and that entry's list must hold at
        /// least one target.
        /// </summary>
        private string GetSingleDuplidcatePath(IDictionary<string, IList<PathDuplicateTarget>> pathList)
        {
            string duplicatePath = null;
            if (pathList != null && pathList.Count > 0)
            {
                foreach (var key in pathList)
                {
                    duplicatePath = key.Value[0].TargetPath;
                    break;
                }
            }

            return duplicatePath;
        }

        /// <summary>
        /// Turns the save into an update of the existing duplicate component. Component items take
        /// its ID, path and DateTime stamps, and get its Material attribute when they have none.
        /// Document items move under duplicatePath, keeping their file name and type number.
        /// Existing documents of that component that are not among the client's documents are then
        /// appended as extra document items, so the saved set keeps them.
        /// </summary>
        private ConvertResult ForceConvertItemsSELSAVIK3iBlank(IList<IDictionary<string, object>> items, string duplicatePath)
        {
            IDbComponent dbc = DBManager.GetServerHandlingComponent();
            string transferFromComponentId = dbc.FindComponentId(duplicatePath);

            Dictionary<string, object> transferFrom = dbc.GetComponentForSELSAVIK3i(transferFromComponentId);
            // A result without ComponentID means the path did not resolve to a component; the
            // method returns CanNotForceSave and leaves items unchanged.
            if (!transferFrom.ContainsKey("ComponentID"))
            {
                return ConvertResult.CanNotForceSave;
            }
            List<string> avoidDocumentList = new List<string>();
            foreach (IDictionary<string, object> i in items)
            {
                string itemType = i["ItemType"] as string;
                if ("Component".Equals(itemType))
                {
                    i["ID"] = transferFrom["ComponentID"] as string;
                    i["Path"] = duplicatePath;
                    if (transferFrom["CreationTime"] is DateTime)
                    {
                        i["CreationTime"] = transferFrom["CreationTime"];
                    }

                    if (transferFrom["LastWriteTime"] is DateTime)
                    {
                        i["LastWriteTime"] = transferFrom["LastWriteTime"];
                    }

                    if (i.ContainsKey("Attributes"))
                    {
                        // The attributes are read with an as-cast to the concrete Dictionary type,
                        // so any other IDictionary implementation gives null and the Material step
                        // is skipped.
                        IDictionary<string, vSDDAttribute> attributes = i["Attributes"] as Dictionary<string, vSDDAttribute>;
                        if (attributes != null)
                        {
                            if (!attributes.ContainsKey("Material"))
                            {
                                string matName = transferFrom["Material"] as string;
                                vSDDAttribute mat = new vSDDAttribute("Material", matName);
                                attributes.Add("Material", mat);
                            }
                        }
                    }

                    // IsUpdateLastWriteTime is set to true on every component and document item
                    // handled here.
                    i["IsUpdateLastWriteTime"] = true;
                }

                if ("Document".Equals(itemType))
                {
                    i["IsUpdateLastWriteTime"] = true;

                    string documentPath = i["Path"] as string;
                    string fileName = (documentPath != null) ? vSDDPath.GetDocumentFileName(documentPath) : string.Empty;
                    string fileTypeNo = (documentPath != null) ? vSDDPath.GetDocumentFileTypeNo(documentPath) : string.Empty;
                    // Example: a document with file name D and type number N under duplicatePath P
                    // becomes P combined with D, the type separator and N. The new path is added
                    // to avoidDocumentList so the server's copy of the same document is not
                    // appended again.
                    string documentName = fileName + vSDDPath.TypeSeparatorChar.ToString() + fileTypeNo;
                    string newDocumentPath = vSDDPath.Combine(duplicatePath, documentName);
                    i["Path"] = newDocumentPath;
                    avoidDocumentList.Add(newDocumentPath);
                }
            }

            IDbDocument dbd = DBManager.GetServerHandlingDocument();

            // Each server document is looked up by ID for its current path. Only a document whose
            // path is not exactly (case-sensitively) in avoidDocumentList is appended, built like
            // a client item with an empty case-insensitive attribute set.
            IList<Dictionary<string, object>> transferFromDocuments = dbd.GetDocuments(transferFromComponentId);
            foreach (Dictionary<string, object> transferFromDocument in transferFromDocuments)
            {
                string docId = transferFromDocument["DocumentID"] as string;

                string docPath = dbd.FindDocumentPath(docId);
                if (!avoidDocumentList.Contains(docPath))
                {
                    IDictionary<string, object> clientRirekiItem = new Dictionary<string, object>();
                    clientRirekiItem.Add("ItemType", "Document");
                    clientRirekiItem.Add("ID", docId);
                    clientRirekiItem.Add("Title", transferFromDocument["Name"]);
                    clientRirekiItem.Add("Type", transferFromDocument["Type"]);
                    clientRirekiItem.Add("Comment", transferFromDocument["Comment"]);
                    if (transferFrom["CreationTime"] is DateTime)
                    {
                        clientRirekiItem.Add("CreationTime", transferFromDocument["CreationTime"]);
                    }
                    if (transferFrom["LastWriteTime"] is DateTime)
                    {
                        clientRirekiItem.Add("LastWriteTime", transferFromDocument["LastWriteTime"]);
                    }

                    IDictionary<string, vSDDAttribute> attributes = new Dictionary<string, vSDDAttribute>(StringComparer.CurrentCultureIgnoreCase);
                    clientRirekiItem.Add("Attributes", attributes);

                    clientRirekiItem.Add("IsUpdateLastWriteTime", true);

                    clientRirekiItem.Add("Path", docPath);
                    items.Add(clientRirekiItem);
                }
            }
            return ConvertResult.ChangeSavePath;
        }

        /// <summary>
        /// Validates the duplicate list, then acts on the type part of path. Every key and every
        /// target must be a top component. Every target state must be 1 or 10, a duplicate kept in
        /// serverDuplicatePath, or 11, kept in serverFilePath; when several targets share a state
        /// class, the last one wins. Both paths stay empty when the list is null or empty.
        /// </summary>
        private ConvertResult ForceConvertItemsSELSAVIK3iBend(string path, IList<IDictionary<string, object>> items, IDictionary<string, IList<PathDuplicateTarget>> duplicatePathList, string computerName, string userName, string applicationName)
        {
            ConvertResult result = ConvertResult.CanNotForceSave;

            // A fresh random folder under the temp directory holds the client and server SEM
            // copies for this call. It is deleted recursively in finally, and a delete failure is
            // only logged, so it does not replace the result or an exception already thrown.
            string tempFolderPath = Path.Combine(vSDDInfo.TempDirectoryPath, Path.GetRandomFileName());
            logger.DebugFormat("Path.GetRandomFileName 101 START value = {0}", tempFolderPath);

            try
            {
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }

                string serverDuplicatePath = string.Empty; //登録したい部品と重複する部品のパス
                string serverFilePath = string.Empty;//Bend配下の部品の場合、登録したい部品と同一部品判定に使う、登録したい部品と重複した親部品のパス

                string title = vSDDPath.GetElementTitle(path);
                string type = vSDDPath.GetElementType(path);

                bool existDuplicate = false;
                bool existSameComponent = false;

                if (duplicatePathList != null && duplicatePathList.Count > 0)
                {
                    foreach (string duplicatePath in duplicatePathList.Keys)
                    {
                        if (vSDDPath.IsTopComponent(duplicatePath) == false) //注意：登録したい部品はルート配下の親に限定。この段階では、部品自体がルート配下かどうかは判定できない。
                        {
                            return ConvertResult.CanNotForceSave;
                        }

                        foreach (PathDuplicateTarget target in duplicatePathList[duplicatePath])
                        {
                            int duplicateState = target.DuplicateState;

                            if (duplicateState == 1 || duplicateState == 10)
                            {
                                existDuplicate = true;
                                serverDuplicatePath = target.TargetPath;
                            }
                            else if (duplicateState == 11) //連関ツリー上のみ重複
                            {
                                existSameComponent = true;
                                string tmpType = vSDDPath.GetElementType(target.TargetPath);
                                serverFilePath = target.TargetPath;
                            }
                            else
                            {
                                // Any other state refuses the whole save at once.
                                return ConvertResult.CanNotForceSave;
                            }

                            if (vSDDPath.IsTopComponent(target.TargetPath) == false) //ルート配下のみ重複
                            {
                                return ConvertResult.CanNotForceSave;
                            }
                        }
                    }

                    // When both kinds were found, they must sit in the same parent folder,
                    // compared case-insensitively, or the save is refused.
                    if (existDuplicate == true && existSameComponent == true)
                    {
                        string duplicateParentPath = vSDDPath.GetParentFolderPath(serverDuplicatePath);
                        string serverParentPath = vSDDPath.GetParentFolderPath(serverFilePath);
                        if (string.Compare(duplicateParentPath, serverParentPath, true) != 0)
                        {
                            return ConvertResult.CanNotForceSave;
                        }
                    }
                }

                // Dispatch on the type, case-insensitively. SEM merges when a duplicate exists and
                // otherwise returns NotChanged, and SM does the same but only when both SEM files
                // share a GUID. SDD and SDD-B move the same-component target only when there is no
                // duplicate. BEND and names starting with BEND$ move the duplicate, while SDDBEND
                // and names starting with SDDBEND$ move the same-component target. Example: BEND$2
                // goes to the BEND branch, and SDDBEND does not, since it does not start with
                // BEND$.
                if (String.Compare("SEM", type, true) == 0) //登録したい部品がSEM
                {
                    if (existDuplicate)
                    {
                        // Both SEM copies are made before merging; either returned path is empty
                        // when no matching file exists.
                        string clientSEMFilePath = GetClientSEMFile(items, tempFolderPath);
                        string serverSEMFilePath = GetServerSEMFile(serverDuplicatePath, tempFolderPath);

                        //OK
                        if (MoveAndMergeSEM(path, items, serverDuplicatePath, serverSEMFilePath, clientSEMFilePath, computerName, userName, applicationName))
                        {
                            //OK
                            result = ConvertResult.MoveDuplicateComponent;
                        }
                        else
                        {
                            result = ConvertResult.CanNotForceSave;
                        }
                    }
                    else
                    {
                        result = ConvertResult.NotChanged;
                    }
                }
                else if (String.Compare("SM", type, true) == 0) //登録したい部品がSM
                {
                    if (existDuplicate) // SM（断面係数図(Section Modulus)）の強制保存は、SEM二つが同じファイルの場合のみ可能
                    {
                        string clientSEMFilePath = GetClientSEMFile(items, tempFolderPath);
                        string serverSEMFilePath = GetServerSEMFile(serverDuplicatePath, tempFolderPath);

                        // A GUID mismatch refuses the save even though a duplicate exists.
                        if (IsSameGUID(clientSEMFilePath, serverSEMFilePath))
                        {
                            //OK
                            if (MoveAndMergeSEM(path, items, serverDuplicatePath, serverSEMFilePath, clientSEMFilePath, computerName, userName, applicationName))
                            {
                                result = ConvertResult.MoveDuplicateComponent;
                            }
                            else
                            {
                                result = ConvertResult.CanNotForceSave;
                            }
                        }
                        else
                        {
                            result = ConvertResult.CanNotForceSave;
                        }
                    }
                    else
                    {
                        result = ConvertResult.NotChanged;
                    }
                }
                else if (String.Compare("SDD", type, true) == 0 || String.Compare("SDD-B", type, true) == 0)
                {
                    if (existSameComponent && !existDuplicate)
                    {
                        // serverFilePath is the target found with state 11.
                        result = Move(path, items, serverFilePath, computerName, userName, applicationName) ? ConvertResult.MoveDuplicateComponent : ConvertResult.CanNotForceSave;
                    }
                    else
                    {
                        result = ConvertResult.CanNotForceSave;
                    }
                }
                else if (String.Compare("BEND", type, true) == 0 || type.StartsWith("BEND$", StringComparison.InvariantCultureIgnoreCase))
                {
                    // serverDuplicatePath is empty here when no target with state 1 or 10 was
                    // listed.
                    result = Move(path, items, serverDuplicatePath, computerName, userName, applicationName) ? ConvertResult.MoveDuplicateComponent : ConvertResult.CanNotForceSave;
                }
                else if (String.Compare("SDDBEND", type, true) == 0
                  || type.StartsWith("SDDBEND$", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = Move(path, items, serverFilePath, computerName, userName, applicationName) ? ConvertResult.MoveDuplicateComponent : ConvertResult.CanNotForceSave;
                }
                else
                {
                    result = ConvertResult.CanNotForceSave;
                }
            }
            finally
            {
                try
                {
                    if (Directory.Exists(tempFolderPath))
                    {
                        Directory.Delete(tempFolderPath, true);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                }
                logger.DebugFormat("Path.GetRandomFileName 101 END value = {0}", tempFolderPath);
            }

            return result;
        }

        /// <summary>
        /// Copies the first client document item with type number 11000 (marked SEM in the code)
        /// that has a TempFilePath into ClientFile under the temp folder. The copy is named by the
        /// document's file name and overwrites any earlier copy. Returns an empty string when no
        /// such item exists.
        /// </summary>
        private string GetClientSEMFile(IList<IDictionary<string, object>> items, string tempFolderPath)
        {
            string clientSEMFilePath = string.Empty;
            foreach (IDictionary<string, object> i in items)
            {
                string itemType = i["ItemType"] as string;
                if ("Document".Equals(itemType))
                {
                    string path = i["Path"] as string;
                    string title = (path != null) ? vSDDPath.GetDocumentFileName(path) : string.Empty;
                    string docFileType = ((path != null) ?
                        vSDDPath.GetDocumentFileTypeNo(path) : string.Empty);
                    if (docFileType.Equals("11000"))//SEM
                    {
                        if (i.ContainsKey("TempFilePath"))
                        {
                            string itemFilePath = i["TempFilePath"] as string;
                            string clientSEMFileFolerPath = Path.Combine(tempFolderPath, "ClientFile");
                            if (!Directory.Exists(clientSEMFileFolerPath))
                            {
                                Directory.CreateDirectory(clientSEMFileFolerPath);
                            }
                            clientSEMFilePath = Path.Combine(clientSEMFileFolerPath, title);
                            File.Copy(itemFilePath, clientSEMFilePath, true);
                            break;
                        }
                    }
                }
            }
            return clientSEMFilePath;
        }

        /// <summary>
        /// Copies the vault file for duplicatePath into ServerFile under the temp folder, but only
        /// when it exists and its name ends in .11000. The copy drops the extension, so abc.11000
        /// becomes abc in ServerFile. Returns an empty string otherwise.
        /// </summary>
        private string GetServerSEMFile(string duplicatePath, string tempFolderPath)
        {
            string serverSEMFilePath = string.Empty;
            string duplicateSemFilePath = FuncData.VaultOperator.GetVaultFilePath(duplicatePath);
            if (File.Exists(duplicateSemFilePath)
                && duplicateSemFilePath.EndsWith(".11000")) //.11000
            {
                //copy server file
                string serverSEMFileFolerPath = Path.Combine(tempFolderPath, "ServerFile");
                if (!Directory.Exists(serverSEMFileFolerPath))
                {
                    Directory.CreateDirectory(serverSEMFileFolerPath);
                }
                string name = Path.GetFileNameWithoutExtension(duplicateSemFilePath);
                serverSEMFilePath = Path.Combine(serverSEMFileFolerPath, name);
                File.Copy(duplicateSemFilePath, serverSEMFilePath, true);
            }
            return serverSEMFilePath;
        }

        private bool IsSameGUID(string semPath1, string semPath2)
        {
            return SEMHandlerWrapper.IsSameGUID(semPath1, semPath2);
        }

        /// <summary>
        /// Order matters: the component lookup and the merge come before the move, so a missing
        /// component or a nonzero merge result returns false with nothing moved. After that, the
        /// duplicate component is moved under the parent folder of path and the items are rewritten
        /// to update it.
        /// </summary>
        private bool MoveAndMergeSEM(string path, IList<IDictionary<string, object>> items, string duplicatePath, String serverSEMFilePath, string clientSEMFilePath, string computerName, string userName, string applicationName)
        {
            IDbComponent dbc = DBManager.GetServerHandlingComponent();
            string transferFromComponentId = dbc.FindComponentId(duplicatePath);

            Dictionary<string, object> transferFrom = dbc.GetComponentForSELSAVIK3i(transferFromComponentId);
            if (!transferFrom.ContainsKey("ComponentID"))
            {
                return false;
            }

            // ForceMergeBendingProgram gets the server copy first and the client copy second; any
            // nonzero return code counts as failure.
            int ret = SEMHandlerWrapper.ForceMergeBendingProgram(serverSEMFilePath, clientSEMFilePath);
            if (ret != 0)
            {
                return false;
            }

            FuncMoveTo move = new FuncMoveTo(FuncData);

            string parentFolderPath = vSDDPath.GetParentFolderPath(path);

            IEntityKey sourceKey = new EntityKey(null, duplicatePath);
            IEntityKey targetKey = new EntityKey(null, parentFolderPath);

            CommandContext context = new CommandContext();
            // The move runs with a new CommandContext. Its outcome is not inspected here, and an
            // exception from it propagates to the caller.
            move.MoveTo(context, sourceKey, targetKey, true, computerName, userName, applicationName);

            List<string> avoidDocumentList = new List<string>();
            foreach (IDictionary<string, object> i in items)
            {
                string itemType = i["ItemType"] as string;
                if ("Component".Equals(itemType))
                {
                    i["ID"] = transferFrom["ComponentID"] as string;
                    if (transferFrom["CreationTime"] is DateTime)
                    {
                        i["CreationTime"] = transferFrom["CreationTime"];
                    }

                    if (transferFrom["LastWriteTime"] is DateTime)
                    {
                        i["LastWriteTime"] = transferFrom["LastWriteTime"];
                    }

                    i["IsUpdateLastWriteTime"] = true;
                }

                if ("Document".Equals(itemType))
                {
                    string documentPath = i["Path"] as string;
                    string fileName = vSDDPath.GetDocumentFileName(documentPath);
                    // For each SEM document item, the uploaded temp file is overwritten with the
                    // temp server copy as it stands after the merge call. Unlike in the blank
                    // route, document paths are kept as sent.
                    if (vSDDPath.GetDocumentFileTypeNo(documentPath).Equals("11000"))//SEM
                    {
                        string destFilePath = i["TempFilePath"] as string;
                        File.Copy(serverSEMFilePath, destFilePath, true);
                    }

                    avoidDocumentList.Add(documentPath);
                }
            }

            IDbDocument dbd = DBManager.GetServerHandlingDocument();

            // The duplicate's documents are listed and their paths looked up after the move, so
            // the comparison uses where they now sit. Documents with no match among the client's
            // paths are appended as extra items.
            IList<Dictionary<string, object>> transferFromDocuments = dbd.GetDocuments(transferFromComponentId);
            foreach (Dictionary<string, object> transferFromDocument in transferFromDocuments)
            {
                string docId = transferFromDocument["DocumentID"] as string;

                string docPath = dbd.FindDocumentPath(docId);
                if (!avoidDocumentList.Contains(docPath))
                {
                    IDictionary<string, object> clientRirekiItem = new Dictionary<string, object>();
                    clientRirekiItem.Add("ItemType", "Document");
                    clientRirekiItem.Add("ID", docId);
                    clientRirekiItem.Add("Title", transferFromDocument["Name"]);
                    clientRirekiItem.Add("Type", transferFromDocument["Type"]);
                    clientRirekiItem.Add("Comment", transferFromDocument["Comment"]);
                    if (transferFromDocument["CreationTime"] is DateTime)
                    {
                        clientRirekiItem.Add("CreationTime", transferFromDocument["CreationTime"]);
                    }

                    if (transferFromDocument["LastWriteTime"] is DateTime)
                    {
                        clientRirekiItem.Add("LastWriteTime", transferFromDocument["LastWriteTime"]);
                    }

                    IDictionary<string, vSDDAttribute> attributes = new Dictionary<string, vSDDAttribute>(StringComparer.CurrentCultureIgnoreCase);
                    clientRirekiItem.Add("Attributes", attributes);

                    clientRirekiItem.Add("IsUpdateLastWriteTime", true);

                    clientRirekiItem.Add("Path", docPath);
                    items.Add(clientRirekiItem);
                }
            }
            return true;
        }

        /// <summary>
        /// Works like MoveAndMergeSEM without the SEM steps. It looks up the component at
        /// duplicatePath, moves it under the parent folder of path, and retargets component items
        /// to its ID and stamps. It then appends that component's documents whose paths the client
        /// items do not already have. Returns false only when the lookup finds no ComponentID.
        /// </summary>
        private bool Move(string path, IList<IDictionary<string, object>> items, string duplicatePath, string computerName, string userName, string applicationName)
        {
            IDbComponent dbc = DBManager.GetServerHandlingComponent();
            string transferFromComponentId = dbc.FindComponentId(duplicatePath);

            Dictionary<string, object> transferFrom = dbc.GetComponentForSELSAVIK3i(transferFromComponentId);
            if (!transferFrom.ContainsKey("ComponentID"))
            {
                return false;
            }

            FuncMoveTo move = new FuncMoveTo(FuncData);

            string parentFolderPath = vSDDPath.GetParentFolderPath(path);

            IEntityKey sourceKey = new EntityKey(null, duplicatePath);
            IEntityKey targetKey = new EntityKey(null, parentFolderPath);

            CommandContext context = new CommandContext();
            move.MoveTo(context, sourceKey, targetKey, true, computerName, userName, applicationName);

            List<string> avoidDocumentList = new List<string>();
            foreach (IDictionary<string, object> i in items)
            {
                string itemType = i["ItemType"] as string;
                if ("Component".Equals(itemType))
                {
                    i["ID"] = transferFrom["ComponentID"] as string;
                    if (transferFrom["CreationTime"] is DateTime)
                    {
                        i["CreationTime"] = transferFrom["CreationTime"];
                    }

                    if (transferFrom["LastWriteTime"] is DateTime)
                    {
                        i["LastWriteTime"] = transferFrom["LastWriteTime"];
                    }

                    i["IsUpdateLastWriteTime"] = true;
                }

                if ("Document".Equals(itemType))
                {
                    string documentPath = i["Path"] as string;
                    avoidDocumentList.Add(documentPath);
                }
            }

            IDbDocument dbd = DBManager.GetServerHandlingDocument();

            IList<Dictionary<string, object>> transferFromDocuments = dbd.GetDocuments(transferFromComponentId);
            foreach (Dictionary<string, object> transferFromDocument in transferFromDocuments)
            {
                string docId = transferFromDocument["DocumentID"] as string;

                string docPath = dbd.FindDocumentPath(docId);
                if (!avoidDocumentList.Contains(docPath))
                {
                    IDictionary<string, object> clientRirekiItem = new Dictionary<string, object>();
                    clientRirekiItem.Add("ItemType", "Document");
                    clientRirekiItem.Add("ID", docId);
                    clientRirekiItem.Add("Title", transferFromDocument["Name"]);
                    clientRirekiItem.Add("Type", transferFromDocument["Type"]);
                    clientRirekiItem.Add("Comment", transferFromDocument["Comment"]);
                    if (transferFromDocument["CreationTime"] is DateTime)
                    {
                        clientRirekiItem.Add("CreationTime", transferFromDocument["CreationTime"]);
                    }

                    if (transferFromDocument["LastWriteTime"] is DateTime)
                    {
                        clientRirekiItem.Add("LastWriteTime", transferFromDocument["LastWriteTime"]);
                    }

                    IDictionary<string, vSDDAttribute> attributes = new Dictionary<string, vSDDAttribute>(StringComparer.CurrentCultureIgnoreCase);
                    clientRirekiItem.Add("Attributes", attributes);

                    clientRirekiItem.Add("IsUpdateLastWriteTime", true);

                    clientRirekiItem.Add("Path", docPath);
                    items.Add(clientRirekiItem);
                }
            }
            return true;
        }
        #endregion
    }
}
