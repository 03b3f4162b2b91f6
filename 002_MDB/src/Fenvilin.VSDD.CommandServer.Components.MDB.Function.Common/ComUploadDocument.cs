/*
 * Registers an uploaded document and edits blank schedule files. UploadDocument resolves the
 * document's id, strips its revision, finds its owner, and stamps the upload date and user. For
 * file type numbers 21100, 22100 and 23100 it also reads the uploaded ScheduleTable XML and writes
 * four owner attributes: an end-status summary, the earliest due date, the earliest process start
 * and the latest process end. It then adds the file to the vault and updates the last write time
 * of the parent component or folder. The other two public methods each copy a vault schedule file
 * to a temporary directory, edit its XML, and copy it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// ドキュメント追加コマンド処理クラス
    /// </summary>
    class ComUploadDocument : BaseFunction
    {
        // ログ出力インスタンス
        private static readonly ILog logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共有データ</param>
        internal ComUploadDocument(DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// ドキュメントを登録する
        /// </summary>
        /// <param name="documentKey">登録先ドキュメントのキー情報</param>
        public void UploadDocument(IEntityKey documentKey, string documentFilePath)
        {
            // The finally block only writes the exit log, so any exception from the lookups, the
            // XML parsing or the vault calls reaches the caller unchanged.
            try
            {
                logger.Debug("Before UploadDocument();");

                // データベースハンドラ取得
                IDbDocument document = this.FuncData.DBManager.GetServerHandlingDocument();
                // The attribute handler is used only in the schedule branch below, where the four
                // owner attributes are written.
                IDbAttribute attribute = this.FuncData.DBManager.GetServerHandlingAttribute();

                // documentKey is changed in place: the caller's key gets the resolved Handle here
                // and may get a resolved Path later. A handle the caller supplied is used without
                // looking it up.
                if (string.IsNullOrEmpty(documentKey.Handle))
                {
                    // 文書キーからIDを取得
                    documentKey.Handle = document.FindDocumentId(documentKey.Path);
                    // A path that matches no document stops the upload before anything is written.
                    if (string.IsNullOrEmpty(documentKey.Handle))
                    {
                        // IDが存在しない場合、例外スロー
                        throw new NotFoundIdFromPathException(documentKey.ToString(), "document is not found.");
                    }
                }

                // リビジョンなしIDを求める
                documentKey.Handle = Fenvilin.VSDD.Components.Document.GetRealId(documentKey.Handle);

                // 親フォルダを取得
                string ownerId = null;
                // The first column of the first row is read as the owner id. It stays null when no
                // row comes back or when that value is not a string, because the as-cast yields
                // null for DBNull.
                Hashtable htParam = new Hashtable();
                htParam.Add("@documentId", documentKey.Handle);
                using (VSDDDataReader reader = document.UploadDocumentSelect(htParam))
                {
                    if (reader.Read())
                    {
                        ownerId = reader.GetValue(0) as string;
                    }
                }

                // 投入日時・投入者を更新
                Hashtable htParamUpDocument = new Hashtable();
                htParamUpDocument.Add("@documentId", documentKey.Handle);
                // Every later step, including the vault write, runs only when exactly one row was
                // updated. With 0 or more than one row the method returns without an error.
                int count = document.UploadDocumentUpdate(htParamUpDocument);

                if (count == 1)
                {
                    // The parent path, file name and type number below are all taken from the
                    // path, so a key that came with only a handle needs its path looked up first.
                    if (documentKey.Path == null)
                    {
                        // パス情報を書き換える
                        documentKey.Path = document.FindDocumentPath(documentKey.Handle);
                        if (documentKey.Path == null)
                        {
                            logger.Error("documentKey.Path is NotFound");
                            throw new Exception("documentKey.Path is NotFound");
                        }
                    }

                    // 文書の書き込み(UPしたもの)
                    string parentPath = vSDDPath.GetParentPath(documentKey.Path);
                    string documentFileName = vSDDPath.GetDocumentFileName(documentKey.Path);
                    string documentFileTypeNo = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);

                    // The type number is compared as an exact string. Any other value skips the
                    // XML parsing and leaves the owner's four attributes untouched.
                    if ((documentFileTypeNo == "21100") ||
                        (documentFileTypeNo == "22100") ||
                        (documentFileTypeNo == "23100"))
                    {
                        // 登録するファイルからDueDateResult（集計結果）、Due Date(期限)を取得
                        FileStream fs =
                            new FileStream(documentFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        // The whole file is parsed into memory, and the stream is closed right
                        // after loading because only the DOM is used from here on.
                        XmlDocument novaMasterXml = new XmlDocument();
                        novaMasterXml.Load(fs);
                        fs.Close();

                        // SheetNode数
                        int sheetCount = 0;
                        // Counts the Sheet elements directly under the ScheduleTable root. This
                        // count is later compared with the per-status tallies, so a sheet without
                        // an EndStatus still counts here.
                        foreach (XmlNode sheetNode in novaMasterXml.SelectNodes("/ScheduleTable/Sheet"))
                        {
                            sheetCount++;
                        }

                        // Collects the EndStatus texts of all sheets in document order. The tally
                        // loop below relies on this order when it stops early.
                        IList<string> endStatuses = new List<string>();
                        foreach (XmlNode endStatusNode in novaMasterXml.SelectNodes("/ScheduleTable/Sheet/Result/EndStatus"))
                        {
                            endStatuses.Add(endStatusNode.InnerText);
                        }

                        // MaxValue works as the "no start found" marker, and any parsed value
                        // replaces it because the earliest start is kept.
                        DateTime processStart = DateTime.MaxValue;
                        string processStartDate = string.Empty;
                        string processStartTime = string.Empty;
                        foreach (XmlNode processStart_ in novaMasterXml.SelectNodes("/ScheduleTable/Sheet/Result/Dates/Process/Start"))
                        {
                            // The date and time are reset for each Start node so values from the
                            // previous node do not carry over.
                            processStartDate = string.Empty;
                            processStartTime = string.Empty;

                            // An empty InnerText means the Date and Time children are both empty
                            // or missing, so the node is skipped.
                            if (string.IsNullOrEmpty(processStart_.InnerText)) continue;

                            // Children are matched by local name and other children are ignored.
                            // If a Date or Time element appears twice, the last one wins.
                            foreach (XmlNode chd in processStart_.ChildNodes)
                            {
                                if (chd.LocalName.CompareTo("Date") == 0)
                                {
                                    processStartDate = chd.InnerText;
                                }
                                else if (chd.LocalName.CompareTo("Time") == 0)
                                {
                                    processStartTime = chd.InnerText;
                                }
                            }

                            // A start is used only when both its date and its time are present. A
                            // half-filled node is skipped.
                            if (string.IsNullOrEmpty(processStartDate) ||
                                string.IsNullOrEmpty(processStartTime)) continue;

                            // Date and time are joined with a space and parsed with the current
                            // culture. A value that does not parse throws, and the upload-date
                            // update above has already been applied by then.
                            DateTime dt = DateTime.Parse(processStartDate + " " + processStartTime);
                            if (dt < processStart)
                            { // 一番早いものを取る
                                processStart = dt;
                            }
                        }

                        // MinValue marks "no end found". Because the latest end is kept, any
                        // parsed value replaces it.
                        DateTime processEnd = DateTime.MinValue;
                        string processEndDate = string.Empty;
                        string processEndTime = string.Empty;
                        foreach (XmlNode processEnd_ in novaMasterXml.SelectNodes("/ScheduleTable/Sheet/Result/Dates/Process/End"))
                        {
                            processEndDate = string.Empty;
                            processEndTime = string.Empty;

                            if (string.IsNullOrEmpty(processEnd_.InnerText)) continue;

                            foreach (XmlNode chd in processEnd_.ChildNodes)
                            {
                                if (chd.LocalName.CompareTo("Date") == 0)
                                {
                                    processEndDate = chd.InnerText;
                                }
                                else if (chd.LocalName.CompareTo("Time") == 0)
                                {
                                    processEndTime = chd.InnerText;
                                }
                            }

                            if (string.IsNullOrEmpty(processEndDate) ||
                                string.IsNullOrEmpty(processEndTime)) continue;

                            DateTime dt = DateTime.Parse(processEndDate + " " + processEndTime);
                            if (dt > processEnd)
                            { // 一番遅いものを取る
                                processEnd = dt;
                            }
                        }

                        // Due dates sit under Sheet/Dates, not under Result. The earliest across
                        // all sheets is kept, with MaxValue meaning none was found.
                        DateTime DueDate = DateTime.MaxValue;
                        string dueDate = string.Empty;
                        string dueTime = string.Empty;
                        foreach (XmlNode due in novaMasterXml.SelectNodes("/ScheduleTable/Sheet/Dates/Due"))
                        {
                            dueDate = string.Empty;
                            dueTime = string.Empty;

                            if (string.IsNullOrEmpty(due.InnerText)) continue;

                            foreach (XmlNode chd in due.ChildNodes)
                            {
                                if (chd.LocalName.CompareTo("Date") == 0)
                                {
                                    dueDate = chd.InnerText;
                                }
                                else if (chd.LocalName.CompareTo("Time") == 0)
                                {
                                    dueTime = chd.InnerText;
                                }
                            }

                            if (string.IsNullOrEmpty(dueDate) ||
                                string.IsNullOrEmpty(dueTime)) continue;

                            DateTime dt = DateTime.Parse(dueDate + " " + dueTime);
                            if (dt < DueDate)
                            { // 一番早いものを取る
                                DueDate = dt;
                            }
                        }

                        string result;

                        // With no EndStatus elements at all, the summary is "0".
                        if (endStatuses.Count == 0)
                        {
                            result = "0";
                        }
                        else
                        {
                            // Tallies the statuses, and any text other than "1", "2" or "3" counts
                            // as "0". For example, with 3 sheets and statuses "3","3","3" the
                            // result is "3". With "1","3","3", ss["3"] is 2, not 3, so the result
                            // is "1".
                            IDictionary<string, int> ss = new Dictionary<string, int>();
                            ss.Add("0", 0);
                            ss.Add("1", 0);
                            ss.Add("2", 0);
                            ss.Add("3", 0);
                            foreach (string endStatus in endStatuses)
                            {
                                if (endStatus.CompareTo("1") == 0)
                                {
                                    ss["1"]++;
                                }
                                else if (endStatus.CompareTo("2") == 0)
                                {
                                    ss["2"]++;
                                    // After the first "2", later statuses are not counted. The
                                    // result is "2" in any case, because that check comes first.
                                    break; // 異常があったので、それ以上調べることはない
                                }
                                else if (endStatus.CompareTo("3") == 0)
                                {
                                    ss["3"]++;
                                }
                                else
                                {
                                    ss["0"]++;
                                }
                            }
                            // Priority: any "2" wins; otherwise "0" only if every sheet counted as
                            // "0"; then "3" only if every sheet is "3"; otherwise "1". For
                            // example, with 2 sheets and a single EndStatus "0", ss["0"] is 1, so
                            // the result is "1".
                            if (ss["2"] > 0)
                            {
                                result = "2";
                            }
                            else if (ss["0"] == sheetCount)
                            {
                                result = "0";
                            }
                            else if (ss["3"] == sheetCount)
                            {
                                result = "3";
                            }
                            else
                            {
                                result = "1";
                            }
                        }

                        // When the summary is "0", the start is reset to the marker so that the
                        // start attribute is deleted further down.
                        if (result.CompareTo("0") == 0)
                        {
                            processStart = DateTime.MaxValue;
                        }
                        // The end is kept only when every sheet is "3". Otherwise it is reset so
                        // that the end attribute is deleted.
                        if (result.CompareTo("3") != 0)
                        {
                            processEnd = DateTime.MinValue;
                        }

                        // DueDate集計結果を更新
                        if (!string.IsNullOrEmpty(result))
                        {
                            Hashtable prmForUpdate = new Hashtable();
                            prmForUpdate.Add("@value", result);
                            prmForUpdate.Add("@ownerId", ownerId);
                            // Update first and insert only when no row was changed. This keeps at
                            // most one row for the owner's _10 attribute without reading it
                            // beforehand.
                            if (attribute.UploadDocumentUpdate_10(prmForUpdate) == 0)
                            {
                                Hashtable prmForInsert = new Hashtable();
                                prmForInsert.Add("@ownerId", ownerId);
                                prmForInsert.Add("@value", result);
                                attribute.UploadDocumentInsert_10(prmForInsert);
                            }
                        }
                        else
                        {
                            Hashtable prmForDelete = new Hashtable();
                            prmForDelete.Add("@ownerId", ownerId);
                            attribute.UploadDocumentDelete_10(prmForDelete);
                        }

                        // Due Dateを更新
                        if (DueDate != DateTime.MaxValue)
                        {
                            Hashtable prmForUpdate = new Hashtable();
                            // The value is written at minute precision, so seconds are dropped. In
                            // a .NET custom format the '/' is replaced by the current culture's
                            // date separator.
                            prmForUpdate.Add("@value", DueDate.ToString("yyyy/MM/dd HH:mm"));
                            prmForUpdate.Add("@ownerId", ownerId);
                            if (attribute.UploadDocumentUpdate_11(prmForUpdate) == 0)
                            {
                                Hashtable prmForInsert = new Hashtable();
                                prmForInsert.Add("@ownerId", ownerId);
                                prmForInsert.Add("@value", DueDate.ToString("yyyy/MM/dd HH:mm"));
                                attribute.UploadDocumentInsert_11(prmForInsert);
                            }
                        }
                        else
                        {
                            // When no sheet has a complete due date, the owner's _11 attribute is
                            // deleted so that no value from an earlier upload remains.
                            Hashtable prmForDelete = new Hashtable();
                            prmForDelete.Add("@ownerId", ownerId);
                            attribute.UploadDocumentDelete_11(prmForDelete);
                        }

                        // 追加処理
                        if (processStart != DateTime.MaxValue)
                        {
                            // The earliest process start is stored in the _12 attribute with the
                            // same update-then-insert pattern.
                            Hashtable prmForUpdate = new Hashtable();
                            prmForUpdate.Add("@value", processStart.ToString("yyyy/MM/dd HH:mm"));
                            prmForUpdate.Add("@ownerId", ownerId);
                            if (attribute.UploadDocumentUpdate_12(prmForUpdate) == 0)
                            {
                                Hashtable prmForInsert = new Hashtable();
                                prmForInsert.Add("@ownerId", ownerId);
                                prmForInsert.Add("@value", processStart.ToString("yyyy/MM/dd HH:mm"));
                                attribute.UploadDocumentInsert_12(prmForInsert);
                            }
                        }
                        else
                        {
                            // The _12 attribute is removed when no complete start was found or the
                            // summary is "0".
                            Hashtable prmForDelete = new Hashtable();
                            prmForDelete.Add("@ownerId", ownerId);
                            attribute.UploadDocumentDelete_12(prmForDelete);
                        }

                        // 追加処理
                        if (processEnd != DateTime.MinValue)
                        {
                            // The latest process end is stored in the _13 attribute. It reaches
                            // this point only when the summary is "3".
                            Hashtable prmForUpdate = new Hashtable();
                            prmForUpdate.Add("@value", processEnd.ToString("yyyy/MM/dd HH:mm"));
                            prmForUpdate.Add("@ownerId", ownerId);
                            if (attribute.UploadDocumentUpdate_13(prmForUpdate) == 0)
                            {
                                Hashtable prmForInsert = new Hashtable();
                                prmForInsert.Add("@ownerId", ownerId);
                                prmForInsert.Add("@value", processEnd.ToString("yyyy/MM/dd HH:mm"));
                                attribute.UploadDocumentInsert_13(prmForInsert);
                            }
                        }
                        else
                        {
                            // The _13 attribute is removed when no complete end was found or the
                            // summary is not "3".
                            Hashtable prmForDelete = new Hashtable();
                            prmForDelete.Add("@ownerId", ownerId);
                            attribute.UploadDocumentDelete_13(prmForDelete);
                        }
                    }

                    // キー情報を編集する
                    string parentFolderPath = parentPath;

                    // VaultBase
                    VaultOperator vaultOperator = this.FuncData.VaultOperator;
                    // 親フォルダまたは包含ドキュメントを取得し、
                    // /に配置するかどうか判断する
                    if (ownerId == null)
                    {
                        // This is reached when the select above returned no row or a non-string
                        // first column. The upload-date update, and for schedule files the
                        // attribute writes, have already run.
                        logger.Error("ownerId is NotFound");
                        throw new Exception("ownerId is NotFound");
                    }
                    // An owner id ending in 'c' makes the vault folder differ from the parent
                    // path. An empty owner id makes this index -1 and throws
                    // IndexOutOfRangeException.
                    if (ownerId[ownerId.Length - 1] == 'c')
                    { // 親が包含ドキュメントのみ(親がフォルダの場合は除く)
                        ComGetParentFolderPath com = new ComGetParentFolderPath(this.FuncData);
                        // Replaces the folder that receives the file with the folder resolved from
                        // parentPath. AddFile still gets parentPath as its second argument.
                        parentFolderPath = com.GetParentFolderPath(parentPath);
                    }

                    // ファイル追加
                    vaultOperator.AddFile(
                        parentFolderPath,
                        parentPath,
                        documentFileName,
                        documentFileTypeNo,
                        documentFilePath);

                    // 更新日の上書き
                    if (ownerId[ownerId.Length - 1] == 'c')
                    { // 親が包含ドキュメントのみ(親がフォルダの場合は除く)
                        // Runs after AddFile, so the parent's timestamp is updated only once the
                        // file is in the vault. The owner id is passed for both of the first two
                        // parameters.
                        ComUpdateParentComponentLastWriteTime com =
                            new ComUpdateParentComponentLastWriteTime(this.FuncData);
                        com.UpdateParentComponentLastWriteTime(
                            ownerId,
                            ownerId,
                            parentPath);
                    }
                    else
                    {
                        // When the owner id does not end in 'c', the owner's folder timestamp is
                        // updated instead.
                        ComUpdateParentFolderLastWriteTime com =
                            new ComUpdateParentFolderLastWriteTime(this.FuncData);
                        com.UpdateParentFolderLastWriteTime(
                            ownerId,
                            parentPath);
                    }
                }
            }
            finally
            {
                // This log is written on success and on exceptions alike, pairing with the entry
                // log.
                logger.Debug("After UploadDocument();");
            }
        }

        /// <summary>
        /// 管理エレメントから空白スケジュール存在確認および空白スケジュールを最新にする（完了状態と日時をクリア）
        /// </summary>
        public void UpdateBlankScheduleResult(string ownerElementPath, string vaultFilePath)
        {
            // データベースハンドラ
            IEntityKey componentKey = new EntityKey(string.Empty, ownerElementPath);
            // The key starts with an empty handle and is filled from the element path. The
            // looked-up id is not checked before it is used below.
            IDbComponent owner = this.FuncData.DBManager.GetServerHandlingComponent();

            componentKey.Handle = owner.FindComponentId(componentKey.Path);
            // Clears the blank schedule result both in the component data and in the attribute
            // data for the same component id, before the file itself is edited.
            owner.ClearBlankScheduleResult(componentKey.Handle);
            IDbAttribute attribute = this.FuncData.DBManager.GetServerHandlingAttribute();
            attribute.ClearBlankScheduleResult(componentKey.Handle);

            // The element title and the public form of the component id become the new Name and ID
            // in the file header.
            string name = vSDDPath.GetElementTitle(componentKey.Path);
            string id = Fenvilin.VSDD.Components.Component.GetPublicId(componentKey.Handle);
            this.clearBlankScheduleResult(vaultFilePath, name, id);
        }

        /// <summary>
        /// 空白スケジュールを最新にする（完了状態と日時をクリア）
        /// </summary>
        private void clearBlankScheduleResult(string vaultFilePath, string name, string id)
        {
            // The working directory is named from the unpadded time parts. For example,
            // 9:05:07.042 gives "9"+"5"+"7"+"42" = "95742".
            string tempRandomeName =
            DateTime.Now.Hour.ToString() +
            DateTime.Now.Minute.ToString() +
            DateTime.Now.Second.ToString() +
            DateTime.Now.Millisecond.ToString();
            string tempTargetDir = string.Empty;
            string tempFile = string.Empty;

            try
            {
                // 作業ディレクトリの作成
                tempTargetDir = System.IO.Path.Combine(vSDDInfo.TempDirectoryPath, tempRandomeName);
                // An existing directory with the same name is reused rather than treated as an
                // error.
                if (Directory.Exists(tempTargetDir) == false)
                {
                    Directory.CreateDirectory(tempTargetDir);
                }

                // 元スケジュールをコピー
                tempFile = vSDDPath.Combine(tempTargetDir, vSDDPath.GetElementName(vaultFilePath));

                // A leftover temp file is removed first, and the copy overwrites in any case. All
                // edits happen on the copy so that a failed edit leaves the vault file unchanged.
                if (System.IO.File.Exists(tempFile) != false)
                {
                    System.IO.File.Delete(tempFile);
                }
                System.IO.File.Copy(vaultFilePath, tempFile, true);

                // 修正対象ドキュメントロード
                System.Xml.Linq.XDocument scheduleDoc = System.Xml.Linq.XDocument.Load(tempFile);

                // The query yields one item per combination of a sheet's Dates and Result
                // children. A sheet without a Dates element therefore keeps its Result, and each
                // match is written to the console before its Result is emptied.
                foreach (var v in from sheet in scheduleDoc.Element("ScheduleTable").Elements("Sheet")
                                  from dates in sheet.Elements("Dates")
                                  from result in sheet.Elements("Result")
                                  select new { sheet, dates, result })
                {
                    System.Console.WriteLine(v.ToString());
                    v.result.RemoveAll();
                }

                // This is a lazy sequence of the Header elements under the root. Element returns
                // null when the root is not ScheduleTable, and this line then throws a
                // NullReferenceException.
                var headers = from header in scheduleDoc.Element("ScheduleTable").Elements("Header")
                              select header;
                // ヘッダー設定反映
                if (string.IsNullOrEmpty(name) == false)
                {
                    // Single() throws unless exactly one Name element exists across all headers.
                    // The same applies to ID, Status and the date elements below.
                    headers.Elements("Name").Single().Value = name;
                }
                if (string.IsNullOrEmpty(id) == false)
                {
                    headers.Elements("ID").Single().Value = id;
                }
                // Status is set to "0" on every call, whatever the name and id arguments are.
                headers.Elements("Status").Single().Value = "0";

                // RemoveAll empties the Start and End Date and Time elements, both content and
                // attributes, but keeps the elements in the file.
                var execDates = headers.Elements("Dates");
                var startDates = execDates.Elements("Start");
                startDates.Elements("Date").Single().RemoveAll();
                startDates.Elements("Time").Single().RemoveAll();
                var endDates = execDates.Elements("End");
                endDates.Elements("Date").Single().RemoveAll();
                endDates.Elements("Time").Single().RemoveAll();

                // 設定ファイル更新
                scheduleDoc.Save(tempFile);

                // アップロードドキュメントに上書き
                System.IO.File.Copy(tempFile, vaultFilePath, true);
            }
            catch (System.Exception e)
            {
                // The full exception text is logged before it is rethrown. The finally block still
                // removes the temporary files.
                logger.Error(e.ToString());
                throw e;
            }
            finally
            {
                // tempFile stays empty when the failure happened before its path was built, so
                // only a file this call named is deleted.
                if (string.IsNullOrEmpty(tempFile) == false)
                {
                    if (System.IO.File.Exists(tempFile) == true)
                    {
                        // コピーファイルを削除
                        System.IO.File.Delete(tempFile);
                    }
                }
                // The working directory is deleted recursively, together with anything else left
                // in it.
                if (string.IsNullOrEmpty(tempTargetDir) == false)
                {
                    if (System.IO.Directory.Exists(tempTargetDir) == true)
                    {
                        // 作業ディレクトリ削除
                        System.IO.Directory.Delete(tempTargetDir, true);
                    }
                }
            }
        }

        /// <summary>
        /// 空白スケジュール名変更
        /// </summary>
        public void RenameBlankingSchedule(string elementPath, string rename)
        {
            // An empty or null path means the element has no blank schedule file, and nothing is
            // changed.
            string vaultScheduleFile = this.FuncData.VaultOperator.GetVaultBlankingFilePath(elementPath);
            if (string.IsNullOrEmpty(vaultScheduleFile) == false)
            {
                // Only the header name is rewritten. Results and dates are left as they are.
                this.renameBlankSchedule(vaultScheduleFile, rename);
            }
        }

        /// <summary>
        /// 空白スケジュールの名前を変更する
        /// </summary>
        private void renameBlankSchedule(string vaultFilePath, string name)
        {
            // Uses the same time-based working directory naming and copy-edit-copy-back steps as
            // clearBlankScheduleResult.
            string tempRandomeName =
            DateTime.Now.Hour.ToString() +
            DateTime.Now.Minute.ToString() +
            DateTime.Now.Second.ToString() +
            DateTime.Now.Millisecond.ToString();
            string tempTargetDir = string.Empty;
            string tempFile = string.Empty;

            try
            {
                // 作業ディレクトリの作成
                tempTargetDir = System.IO.Path.Combine(vSDDInfo.TempDirectoryPath, tempRandomeName);
                if (Directory.Exists(tempTargetDir) == false)
                {
                    Directory.CreateDirectory(tempTargetDir);
                }

                // 元スケジュールをコピー
                tempFile = vSDDPath.Combine(tempTargetDir, vSDDPath.GetElementName(vaultFilePath));

                if (System.IO.File.Exists(tempFile) != false)
                {
                    System.IO.File.Delete(tempFile);
                }
                System.IO.File.Copy(vaultFilePath, tempFile, true);

                // 修正対象ドキュメントロード
                System.Xml.Linq.XDocument scheduleDoc = System.Xml.Linq.XDocument.Load(tempFile);

                // The same lazy Header query, so a root element other than ScheduleTable throws
                // here too.
                var headers = from header in scheduleDoc.Element("ScheduleTable").Elements("Header")
                              select header;
                // ヘッダー設定反映
                if (string.IsNullOrEmpty(name) == false)
                {
                    // With an empty name the header is left alone, but the document is still saved
                    // and copied back over the vault file.
                    headers.Elements("Name").Single().Value = name;
                }

                // 設定ファイル更新
                scheduleDoc.Save(tempFile);

                // アップロードドキュメントに上書き
                System.IO.File.Copy(tempFile, vaultFilePath, true);
            }
            catch (System.Exception e)
            {
                // Logs the exception before rethrowing it, and the finally block still cleans up.
                logger.Error(e.ToString());
                throw e;
            }
            finally
            {
                // Deletes the temp copy only when its path was built before a failure.
                if (string.IsNullOrEmpty(tempFile) == false)
                {
                    if (System.IO.File.Exists(tempFile) == true)
                    {
                        // コピーファイルを削除
                        System.IO.File.Delete(tempFile);
                    }
                }
                // Removes the working directory and all of its contents.
                if (string.IsNullOrEmpty(tempTargetDir) == false)
                {
                    if (System.IO.Directory.Exists(tempTargetDir) == true)
                    {
                        // 作業ディレクトリ削除
                        System.IO.Directory.Delete(tempTargetDir, true);
                    }
                }
            }
        }
    }
}
