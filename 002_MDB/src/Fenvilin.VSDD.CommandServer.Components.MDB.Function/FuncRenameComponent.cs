/*
 * Renames a component in the database and its vault folder, and renames its paired counterpart as
 * well. The public RenameComponent resolves the key's handle and asks FuncRelatedPart for a
 * related ID. It then renames the component through the private renameComponent and, when a
 * related ID exists, renames the counterpart through the same method. renameComponent runs the
 * verify load, the lock check and the SEM/MOL same-title check before RenameComponentInternal
 * updates the DB row and then the vault folder. SEM, document and blanking-schedule updates follow
 * only when that update succeeded. The duplicate-name setting is loaded at most once per instance
 * and cached in two fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using log4net;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;

using Fenvilin.VSDD.CommandServer.MDB.Core;
using Fenvilin.VSDD.CommandServer.MDB.Master;
using Fenvilin.VSDD.CommandServer.MDB.DataSet;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Diagnostics;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// コンポーネント：コンポーネント名称を変更する機能を提供する。
    /// </summary>
    public class FuncRenameComponent : BaseFunction
    {
        /// <summary>コンポーネントのロギング用オブジェクト</summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set to true on the first call to BDuplicatedNameCheckSettingAllow, before the load is
        /// attempted, so later calls never reload the setting even if the first load threw.
        /// </summary>
        private bool isLoadSetting;
        /// <summary>
        /// Cached setting: true only when the loaded value was 0. It keeps its default false when
        /// the load failed, which later calls then return.
        /// </summary>
        private bool uniquePartsSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncRenameComponent"/> class.
        /// </summary>
        /// <param name="funcData">The func data.</param>
        public FuncRenameComponent(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// コンポーネントの名称を変更する
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentKey">変更対象コンポーネントキー</param>
        /// <param name="newName">新しいコンポーネント名称</param>
        /// <returns>コンポーネントID。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string RenameComponent(CommandContext commandContext, IEntityKey componentKey, string newName)
        {
            // Passes empty computer, user and application names and withUpdSEM false, so the first
            // component gets no SEM update. A counterpart, if any, is still renamed with
            // withUpdSEM true by the overload below.
            return RenameComponent(commandContext, componentKey, newName, String.Empty, String.Empty, String.Empty, false);
        }

        /// <summary>
        /// コンポーネントの名称を変更する
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentKey">変更対象コンポーネントキー</param>
        /// <param name="newName">新しいコンポーネント名称</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>コンポーネントID。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string RenameComponent(CommandContext commandContext, IEntityKey componentKey, string newName, string computerName, string userName, string applicationName, bool withUpdSEM = false)
        {
            // A null key is rejected here because the handle is read and may be written on the key
            // before any rename work starts.
            if (componentKey == null) throw new ArgumentNullException("componentKey");

            //-> (FR2.0) V2.3(Renaming the SEM or MOL will also rename the counterpart)
            //-------------------------------------------------------------------------------------------------
            string sPartID = null;
            bool b_Pair = false;
            string ret = null;

            // The handle must be known before GetRelatedID below, which looks the counterpart up
            // by ID. When only a path is given, the ID is found from the path and written back
            // into the caller's key; a path with no match throws NotFoundIdFromPathException.
            if (string.IsNullOrEmpty(componentKey.Handle))
            {
                IDbComponent dao = FuncData.DBManager.GetServerHandlingComponent();
                componentKey.Handle = dao.FindComponentId(EntityKey.Empty, componentKey.Path, false);
                if (string.IsNullOrEmpty(componentKey.Handle))
                    throw new NotFoundIdFromPathException(componentKey.ToString(), "component is not found.");
            }

            // GetRelatedID returns the ID of the paired component, or null or empty when the
            // component has none.
            FuncRelatedPart relatedPart = new FuncRelatedPart(this.FuncData);
            sPartID = relatedPart.GetRelatedID(componentKey.Handle);

            // The pair flag is passed on as withRelation, which renameComponent forwards to the
            // ComponentVerify check so that check knows a counterpart is renamed too.
            b_Pair = (!string.IsNullOrEmpty(sPartID));  // not null, indicating paired relationship

            //Execute the SEM or MOL renaming, it's will used to call renameComponent.
            ret = renameComponent(componentKey, newName, computerName, userName, applicationName, b_Pair, withUpdSEM);

            //If there is paired relationship , also renaming, This time should be no update SEM
            if(!string.IsNullOrEmpty(sPartID)){
                // The counterpart's current path is read from the DB. If none is found, the
                // counterpart is skipped and ret keeps the first rename's result.
                string sPartPath = DBManager.GetServerHandlingComponent().FindComponentPath(sPartID);
                if (!string.IsNullOrEmpty(sPartPath))
                {
                    bool IsTop = vSDDPath.IsTopComponent(sPartPath);    //FOR FR2.2
                    // Swaps the type suffix of the new name for the counterpart's own type. For
                    // example, newName Title + separator + "SEM" with a counterpart whose path
                    // ends in separator + "MOL" becomes Title + separator + "MOL". Replace changes
                    // every occurrence of separator + type in the name, not only the last one.
                    string newPartName = newName.Replace(vSDDPath.TypeSeparatorChar + vSDDPath.GetElementType(newName), vSDDPath.TypeSeparatorChar + vSDDPath.GetElementType(sPartPath));
                    // The counterpart key carries both ID and path, so renameComponent does no
                    // lookup for it.
                    EntityKey sKey = new EntityKey(sPartID, sPartPath);
                    // The counterpart is renamed with withRelation false and withUpdSEM true, and
                    // ret is overwritten, so the caller gets the counterpart's new path whenever a
                    // counterpart was renamed.
                    ret = renameComponent(sKey, newPartName, computerName, userName, applicationName, false, true);
                }
            }
            //<- (FR2.0) V2.3(Renaming the SEM or MOL will also rename the counterpart)
            //-------------------------------------------------------------------------------------------------

            return ret;
        }

        /// <summary>
        /// コンポーネントの名称を変更する
        /// </summary>
        /// <param name="componentKey">変更対象コンポーネントキー</param>
        /// <param name="newName">新しいコンポーネント名称</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>コンポーネントID。</returns>
        ///<param name="withRelation">連動してrenameするかの識別フラグ</param>  //add FR2.0
        ///<param name="withUpdSEM">renameにて、SEMファイルを更新して処理する判定フラグ</param>  //add（SEM更新が必要な場合）
        private string renameComponent(IEntityKey componentKey, string newName, string computerName, string userName, string applicationName, bool withRelation, bool withUpdSEM)
        {
            CommandContext commandContext = null;

            // Every check and the rename below go through this component DAO. Without it the
            // method stops before doing anything.
            IDbComponent dao = FuncData.DBManager.GetServerHandlingComponent();
            if (dao == null)
            {
                throw new Exception();
            }

            string id = null;

            // Resolves the ID from the path the same way the public overload does, throwing
            // NotFoundIdFromPathException when the path matches nothing.
            if (string.IsNullOrEmpty(componentKey.Handle))
            {
                componentKey.Handle = dao.FindComponentId(EntityKey.Empty, componentKey.Path, false);
                if (string.IsNullOrEmpty(componentKey.Handle))
                    throw new NotFoundIdFromPathException(componentKey.ToString(), "component is not found.");
            }

            // dest is the path the component would have after the rename: its current parent
            // folder combined with newName. It is checked by the ComponentVerify load below before
            // anything is changed.
            string dest = vSDDPath.Combine(vSDDPath.GetParentFolderPath(componentKey.Path), newName);
            FuncLoadUpdateTarget updateTarget = new FuncLoadUpdateTarget(FuncData);

            //コンポーネントの名称変更不可のチェック
            updateTarget.LoadUpdateTarget(commandContext, "ComponentVerify",
                                          new EntityKey(String.Empty, dest), (IEntityKey)null, true, withRelation);

            // When locking is required, GetEnableUpdate checks the component for the given
            // computer, user and application. A false result throws ComponentLockException before
            // any DB or vault change.
            if (RequireLock)
            {
                FuncLoadLockStatus funcLoadLockStatus = new FuncLoadLockStatus(FuncData);
                funcLoadLockStatus.componentLevel = ComponentLevel.Component;
                bool flag = funcLoadLockStatus.GetEnableUpdate(commandContext, componentKey.Handle, computerName, userName, applicationName);

                if (!flag)
                    throw new ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
            }

            // The new type drives the duplicate check below, and the new title is used for the SEM
            // and document renames after the DB update.
            string newType = vSDDPath.GetElementType(newName);
            string newTitle = vSDDPath.GetElementTitle(newName);
            string path = string.Empty;

            // path is the component's current, pre-rename path. Later its title serves as the old
            // title for the document rename and for the old-to-new mapping.
            if (string.IsNullOrEmpty(componentKey.Path))
            {
                path = dao.FindComponentPath(componentKey.Handle);
            }
            else
            {
                path = componentKey.Path;
            }
            // Toplevelコンポーネントの同型コンポーネント間の重複重複チェック
            if (string.Compare(newType, "SEM", true) == 0
                || string.Compare(newType, "MOL", true) == 0)
            {
                // コンポーネント重複設定
                // この設定はトップレベルのコンポーネント（親フォルダがない）のみ有効
                if (vSDDPath.IsTopComponent(path) || (!BDuplicatedNameCheckSettingAllow(commandContext)))
                {
                    // The check runs only for SEM or MOL types, and only for a top-level component
                    // or when the duplicate setting returns false. A SEM may not take a title
                    // already used by a MOL in the same parent folder, and the reverse also holds.
                    // For example, renaming to X.SEM throws PathDuplicateException if X.MOL
                    // already exists there.
                    string folder = vSDDPath.GetParentFolderPath(path);
                    // SEMならば、folderにある同名のMOLのチェック
                    if (string.Compare(newType, "SEM", true) == 0)
                    {
                        // The suffix is built with a literal "." here, not with TypeSeparatorChar.
                        string requireCheckMol = newTitle + ".MOL";
                        string checkMolPath = vSDDPath.Combine(folder, requireCheckMol);

                        if (!string.IsNullOrEmpty(dao.FindComponentId(EntityKey.Empty, checkMolPath, false)))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                    // MOLならば、folderにある同名のSEMのチェック
                    else if (string.Compare(newType, "MOL", true) == 0)
                    {
                        string requireCheckSem = newTitle + ".SEM";
                        string checkSemPath = vSDDPath.Combine(folder, requireCheckSem);

                        if (!string.IsNullOrEmpty(dao.FindComponentId(EntityKey.Empty, checkSemPath, false)))
                        {
                            throw new PathDuplicateException();
                        }
                    }
                }
            }

            //コンポーネントの名称を変更し、パスを取得する
            id = RenameComponentInternal(commandContext, componentKey, newName);

            //-> (FR2.0) V2.3(Renaming the SEM or MOL will also rename the counterpart)
            //-----------------------------------------------------------------------------------------------
            if (!string.IsNullOrEmpty(id) && withUpdSEM)
            {
                // Runs only after a successful DB rename and only when SEM updating was requested.
                FuncRenameSEM renameSEM = new FuncRenameSEM(this.FuncData);

                // The top-level test is made on the new path. A top-level component has its own
                // SEM renamed to the new title, then its SEM document row, then the SEMs that
                // refer to it, each using the old title taken from path.
                if (vSDDPath.IsTopComponent(id))
                {
                    //Top-Level コンポーネントの場合は、SEMの名称を変更
                    renameSEM.RenameSEM(commandContext, new EntityKey(componentKey.Handle, id), newTitle, null);

                    //Renameした関数ブロックのDocument名を変更
                    RenameDocument(componentKey.Handle, vSDDPath.GetElementTitle(path), newTitle);

                    //参照元のPC図を変更
                    renameSEM.RenameReferringSEM(componentKey.Handle, vSDDPath.GetElementTitle(path),
                        newTitle, vSDDPath.GetElementType(path));
                }
                else
                {
                    //Top-Level コンポーネント配下の場合は、親のSDD-Bを取得し、参照先を変更
                    string parentId = GetParentId(componentKey.Handle);
                    // For a child component, the old title is mapped to the new title, and the
                    // parent's SEM is updated with that mapping instead of a new title.
                    IDictionary<string, string> idNameDict = new Dictionary<string, string>()
                    {
                        {vSDDPath.GetElementTitle(path), newTitle}
                    };

                    // The parent key pairs the parent's ID from the DB with the parent path of the
                    // new path.
                    renameSEM.RenameSEM(commandContext, new EntityKey(parentId, vSDDPath.GetParentPath(id)), null, idNameDict);
                }
            }
            //<- (FR2.0) V2.3(Renaming the SEM or MOL will also rename the counterpart)
            //-----------------------------------------------------------------------------------------------

            if (!string.IsNullOrEmpty(id))
            {
                //in order to renaming P/B Schedule .
                ComUploadDocument comUploadDocument = new ComUploadDocument(FuncData);
                // The blanking schedule is renamed whenever the DB rename succeeded, whether or
                // not SEM updating was requested.
                comUploadDocument.RenameBlankingSchedule(id, newName);
            }
            // Returns the new path, or null when the DB update did not report exactly one row.
            return id;
        }

        /// <summary>
        /// コンポーネントの名称を変更する
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentKey">変更対象コンポーネントキー</param>
        /// <param name="newName">新しいコンポーネント名称</param>
        /// <returns>コンポーネントパス。</returns>
        public string RenameComponentInternal(CommandContext commandContext, IEntityKey componentKey, string newName)
        {
            // The key is checked again here because this method is public and can be called
            // directly.
            if (componentKey == null) throw new ArgumentNullException("componentKey");

            string path = null;

            try
            {
                IDbComponent dao = FuncData.DBManager.GetServerHandlingComponent();
                if (dao == null) throw new Exception();

                // The Before and After messages bracket every call. The After message is logged in
                // the finally block, so it is written even when an exception is thrown.
                logger.Debug("Before RenameComponentInternal();");      //由于有再次循环变更Parent的处理(SEM或MOL－＞SDD－B)，所以加擦汗此处来记录Log

                if (String.IsNullOrEmpty(componentKey.Handle))
                {
                    // This lookup uses the one-argument FindComponentId overload, unlike the
                    // three-argument form used in the other methods.
                    componentKey.Handle = dao.FindComponentId(componentKey.Path);
                    if (String.IsNullOrEmpty(componentKey.Handle))
                        throw new NotFoundIdFromPathException(componentKey.ToString(), "component is not found.");
                }

                // The new title and type are split out of newName and passed with the component ID
                // as named SQL parameters.
                Hashtable htTmp = new Hashtable();
                htTmp.Add("@title", vSDDPath.GetElementTitle(newName));
                htTmp.Add("@type", vSDDPath.GetElementType(newName));
                htTmp.Add("@componentId", componentKey.Handle);

                //削除機能が実行できても、コンポーネントファイルが存在しない可能性も考え
                //Vaultの更新は後に実行し、DBの結果だけで成否を判定する

                if (dao.RenameComponent(htTmp) == 1)
                {
                    // Runs only when dao.RenameComponent reports exactly one changed row. If the
                    // key has no path, it is filled from the DB because the vault rename and the
                    // returned path are derived from it.
                    if (componentKey.Path == null)
                    {
                        componentKey.Path = dao.FindComponentPath(componentKey.Handle);
                    }

                    VaultOperator vOp = FuncData.VaultOperator;

                    ComGetParentFolderPath clsGetParentFolderPath = new ComGetParentFolderPath(FuncData);
                    
                    // The vault folder is renamed only after the DB row, using the parent folder
                    // path that ComGetParentFolderPath derives from the old path.
                    string parentPath = clsGetParentFolderPath.GetParentFolderPath(componentKey.Path);
                    vOp.RenameElementFolder(parentPath, componentKey.Path, newName);

                    // The new path is the old path's parent combined with newName.
                    path = vSDDPath.Combine(vSDDPath.GetParentPath(componentKey.Path), newName);

                    // For SDD or SDD-B types, compared case-insensitively, the program name in the
                    // tool setup table is also changed to the new title for this component ID.
                    if (string.Compare(vSDDPath.GetElementType(newName), "SDD", true) == 0
                        || string.Compare(vSDDPath.GetElementType(newName), "SDD-B", true) == 0)
                    {
                        IDbToolSetup dbToolSetup =  FuncData.DBManager.GetServerHandlingToolSetup();
                        Hashtable htConditionForUpdate = new Hashtable();
                        htConditionForUpdate.Add("@programName", vSDDPath.GetElementTitle(newName));
                        htConditionForUpdate.Add("@componentId", componentKey.Handle);
                        dbToolSetup.RenameProgram(htConditionForUpdate);
                    }
                }

            }
            finally
            {
                logger.Debug("After RenameComponentInternal();");
            }
            return path;
        }
        
        /// <summary>
        ///親ブロックのIDを取得する。
        /// </summary>
        /// <param name="id">コンポーネントID</param>
        /// <returns>親ブロックのID</returns>
        private string GetParentId(string id)
        {
            // Reads the component row by ID and returns its ParentID column. It returns null when
            // no row is found.
            IDbComponent dbComp = DBManager.GetServerHandling("Component") as IDbComponent;

            string parentID = null;

            Hashtable htTmp = new Hashtable();
            htTmp.Add("@componentId", id);

            using (VSDDDataReader reader = dbComp.LoadComponent(htTmp))
            {
                if (reader.Read())
                {
                    parentID = reader.GetString("ParentID");
                }
            }

            return parentID;
        }

        /// <summary>
        /// Return the setting of UniquePartsByPlant
        /// コンポーネント重複設定の取得
        /// </summary>
        private bool BDuplicatedNameCheckSettingAllow(CommandContext commandContext)
        {
            // Returns the cached value without any DB access once a load has been attempted.
            if (this.isLoadSetting)
            {
                return this.uniquePartsSetting;
            }
            // The flag is set before the try block, so a failed load is never retried on this
            // instance.
            this.isLoadSetting = true;
            //コンポーネント重複可SettingのCheckに失敗する時、エラーは影響エラーにならない
            try
            {
                FuncLoadUniqueSettingBetweenSameTypes funcLoadDuplicatedNameCheckSetting = new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                int result = funcLoadDuplicatedNameCheckSetting.LoadUniqueSettingBetweenSameTypes(commandContext);
                // A loaded value of 0 maps to true, and any other value maps to false.
                this.uniquePartsSetting = result == 0;
                return this.uniquePartsSetting;
            }
            catch
            {
                logger.Error("Error occors in FuncLoadDuplicatedNameCheckSetting");
            }
            // DBからコンポーネントを重複しないならtrue、可能ならfalse
            return false;
        }
 
        //-> FR2.0 SEM更新にて、処理内容変更（SEMに依存する図面名も変更）
        /// <summary>
        /// Document名称を変更
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="oldTitle">元のDocumentタイトル</param>
        /// <param name="newTitle">変更したDocumentタイトル</param>
        private void RenameDocument(string componentId, string oldTitle, string newTitle)
        {
            // The SEM document is found by component ID, the old title plus ".SEM" and this file
            // type. Its row is then renamed to the new title with the same extension and file
            // type.
            string extension = "SEM";     //図面の拡張子を定義
            string fileTypeNo = "11000";     //Documentのファイルタイプ

            IDbDocument dbDoc = DBManager.GetServerHandlingDocument();

            string documentId = dbDoc.FindDocumentId(componentId, oldTitle + "." + extension, fileTypeNo);

            //SQLに渡すフィールドをHashtableに格納
            Hashtable tableField = new Hashtable() 
            {
                {"@fileName", newTitle + "." + extension },
                {"@fileType", fileTypeNo},
                {"@documentId", documentId}
            };

            dbDoc.RenameDocument(tableField);
        }
        //<- FR2.0 SEM更新にて、処理内容変更（SEMに依存する図面名も変更）
    }
}
