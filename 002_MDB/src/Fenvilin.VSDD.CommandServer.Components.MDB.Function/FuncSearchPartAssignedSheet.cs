/*
 * Finds which of the given element paths are placed on a sheet by exporting every sheet's files
 * outside the recycler and asking the external CamHandler2.exe tool which parts they contain.
 * SearchPartAssignedSheet first maps each SDD path to its related sem path through
 * FuncRelatedPart. It then has outputSheetAssignedSem fill the list of placed parts from the token
 * file the tool writes. Finally it keeps the input paths whose checked path matches a placed part.
 * The extraction runs in a work folder under the temp directory, which is deleted afterwards
 * whether or not an exception occurs.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 部品配置されているシートを検索するFunctionです
    /// </summary>
    public class FuncSearchPartAssignedSheet : BaseFunction
    {
        /// <summary>
        /// ﾛｸﾞ
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">ﾌｧﾝｸｼｮﾝ内で使用する管理情報</param>
        public FuncSearchPartAssignedSheet(DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 部品配置されているシートを検索する。
        /// </summary>
        /// <param name="commandContext">ｺﾏﾝﾄﾞｺﾝﾃｷｽﾄ</param>
        /// <param name="semElementPathList">検索対象の要素ﾊﾟｽﾘｽﾄ</param>
        /// <returns>部品配置されているシートの要素ﾊﾟｽﾘｽﾄ</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public System.Collections.Generic.IList<string> SearchPartAssignedSheet(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext,
                                                                                 System.Collections.Generic.List<string> semElementPathList)
        {
            // Synchronized locks on this instance, so two searches through the same object run one
            // at a time and cannot share a work folder.
            log.Info("START");

            // A null list is rejected, but an empty list still runs the whole export and tool run
            // before returning an empty result.
            if (null == semElementPathList)
            {
                throw new System.ArgumentNullException("semElementPathList");
            }

            // キーに図面（平板像）、値に部品モデルを保持する。
            // 図面（平板像）に対する部品モデルが存在する場合に追加する。
            System.Collections.Generic.Dictionary<string, string> curSDD = new System.Collections.Generic.Dictionary<string, string>();

            //==================================================
            // 対象図面が部品配置されているシートを取得する
            //==================================================
            System.Collections.Generic.IList<string> sheetAssignedPartList;

            // SDDが含まれている場合は部品モデルにﾊﾟｽを置き換える
            foreach (string elementPath in semElementPathList)
            {
                // The type comparison ignores case, so "sdd" and "SDD" are both treated as drawing
                // paths that need mapping.
                string elementType
                    = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath);
                if (string.Compare("SDD", elementType, true)
                        == 0)
                {
                    // Each SDD path gets its own FuncRelatedPart built on the same FuncData as
                    // this function.
                    FuncRelatedPart bend = new FuncRelatedPart(this.FuncData);
                    string sem = bend.getRelatedSemElementPath(elementPath);
                    // An SDD path with no related sem path gets no entry here, and the filter loop
                    // below skips it, so it can never appear in the result.
                    if (false == string.IsNullOrEmpty(sem))
                    {
                        // The indexer is used instead of Add, so a path listed twice overwrites
                        // its entry rather than throwing.
                        curSDD[elementPath] = sem;
                    }
                }
            }

            // 検索対象の部品ﾘｽﾄを取得する
            sheetAssignedPartList
                    = new System.Collections.Generic.List<string>();
            // The list is passed in empty and only receives lines appended from the tool's token
            // file; if the tool writes no file, it stays empty and nothing is found.
            this.outputSheetAssignedSem(ref sheetAssignedPartList);

            //==================================================
            // 名称のﾌｨﾙﾀﾘﾝｸﾞを行う
            //==================================================
            // 該当するﾃﾞｰﾀを取得する
            System.Collections.Generic.IList<string> foundList
                = new System.Collections.Generic.List<string>();

            // 対象ｻｰﾋﾞｽ名を取得する。
            string prefix = Fenvilin.VSDD.Commons.vSDDPath.FullPathPrefix;
            string clientName = this.FuncData.ClientName;
            char separator = Fenvilin.VSDD.Commons.vSDDPath.PathSeparatorChar;
            string servicePrefix = prefix + clientName + separator;

            // The result keeps input order and input duplicates, and it holds the caller's
            // original paths, not the mapped sem paths.
            foreach (string curPath in semElementPathList)
            {
                // 対象パスの取得
                string checkPath = string.Empty;
                string elementType
                    = Fenvilin.VSDD.Commons.vSDDPath.GetElementType(curPath);
                if (string.Compare("SDD", elementType, true)
                        == 0)
                {
                    // Without this check the lookup below would throw KeyNotFoundException for an
                    // SDD path whose related sem path was empty.
                    if (false == curSDD.ContainsKey(curPath))
                    {
                        continue;
                    }

                    // For an SDD path, its related sem path is what gets compared. For example,
                    // SDD path A mapped to sem B is reported as A when B is placed on a sheet.
                    checkPath = curSDD[curPath];
                }
                else
                {
                    // Paths of any other type are compared as given.
                    checkPath = curPath;
                }

                // サービス付きﾊﾟｽから、ｻｰﾋﾞｽ名を外す
                string serviceName = Fenvilin.VSDD.Commons.vSDDPath.GetPathAttachedServiceName(servicePrefix + checkPath);

                // A linear search over every token line, so the work grows with input count times
                // placed-part count.
                bool isFound = false;
                // 図面に配置されている部品リストの部品パスと、選択部品リストの部品パスが一致しているか
                foreach (string sheetPath in sheetAssignedPartList)
                {
                    // サービス付きﾊﾟｽから、ｻｰﾋﾞｽ名を外す
                    string partPath = Fenvilin.VSDD.Commons.vSDDPath.GetElementPath(sheetPath);
                    // Each token line is first reduced to its element path with GetElementPath,
                    // and the comparison then ignores case.
                    if (0 == string.Compare(checkPath, partPath, true))
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound)
                {
                    // Each matching input is added once per occurrence, because the inner loop
                    // stops at the first hit.
                    foundList.Add(curPath);
                }
            }

            log.Info("END");

            // Paths that are not placed are simply left out, and nothing reports them as not
            // found.
            return foundList;
        }

        /// <summary>
        /// シート図配置されている部品のﾊﾟｽを出力する。
        /// </summary>
        /// <param name="assignedPartList">出力対象のﾘｽﾄ</param>
        private void outputSheetAssignedSem(
                                        ref System.Collections.Generic.IList<string> assignedPartList)
        {
            // vSDD.exe 置き場の一時ﾌｫﾙﾀﾞ
            string tempDir = Fenvilin.VSDD.Commons.vSDDInfo.TempDirectoryPath;
            // 日付取得
            string now = System.DateTime.Now.ToString("Gmmssff");
            // ﾊﾟｽ作成（上書きを避けるため一時ﾌｫﾙﾀﾞに時間を付け足した。）
            string workDir = System.IO.Path.Combine(tempDir, now);

            // 部品ﾌｧｲﾙの出力先ﾌｫﾙﾀﾞ（VCAM解析で使用する引数のパス）
            string partsDir = System.IO.Path.Combine(workDir, System.IO.Path.GetRandomFileName());

            // The work folder is named from the current minute, second and hundredths of a second,
            // so the same name can recur within an hour. That is why an existing folder of that
            // name is deleted below before use.
            log.DebugFormat("Path.GetRandomFileName 109 START value = {0}", workDir);

            // Everything created below lives inside workDir, so the finally block removes the part
            // files and the token file in one step even when a query, file copy or process start
            // throws.
            try
            {
                // ﾃﾝﾎﾟﾗﾘﾃﾞｨﾚｸﾄﾘ作成
                if (System.IO.Directory.Exists(workDir))
                {
                    // Deleting recursively clears leftovers from an earlier run that got the same
                    // time-based name.
                    System.IO.Directory.Delete(workDir, true);
                }

                // Only workDir is created here. tokenFile is just a random path inside it, and the
                // external tool is expected to create that file.
                System.IO.Directory.CreateDirectory(workDir);

                // シートに配置されている要素の要素ﾊﾟｽをﾄｰｸﾝﾌｧｲﾙに書き込む
                string tokenFile
                    = System.IO.Path.Combine(workDir, System.IO.Path.GetRandomFileName());

                // 各ﾃﾞｰﾀﾍﾞｰｽを操作するｵﾌﾞｼﾞｪｸﾄを取得する
                DBHandling.IDbComponent component
                    = DBManager.GetServerHandlingComponent();
                // The component handle is used for sheet IDs and path lookups, and the document
                // handle for the file-information query.
                DBHandling.IDbDocument document
                    = DBManager.GetServerHandlingDocument();

                // Recycler内の部品以外のSheetﾃﾞｰﾀを取得する
                System.Collections.Generic.IList<string> sheetList
                    = component.GetSheetIdWithoutRecycler();

                // ﾌｧｲﾙｵﾍﾟﾚｰﾀを取得する
                Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores.VaultOperator vaultOperator
                    = FuncData.VaultOperator;

                // ﾃﾝﾎﾟﾗﾘﾃﾞｨﾚｸﾄﾘ作成
                if (System.IO.Directory.Exists(partsDir))
                {
                    // The subfolder also has a random name, so this delete only matters if a stale
                    // folder of the same name survived inside a reused workDir.
                    System.IO.Directory.Delete(partsDir, true);
                }

                // partsDir is the folder handed to the tool, so it must contain only the files
                // exported in the loop below.
                System.IO.Directory.CreateDirectory(partsDir);

                // 対象のﾃﾞｰﾀのID
                foreach (string idItemStr in Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.makeIDListStrSeparate(sheetList))
                {
                    // The sheet IDs are queried in chunk strings from makeIDListStrSeparate, and
                    // an empty chunk is skipped rather than queried.
                    if (string.IsNullOrEmpty(idItemStr))
                    {
                        continue;
                    }

                    // The reader is disposed at the end of each chunk, before the next query opens
                    // a new one.
                    using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader
                        reader
                            = document.SelectVcamInfo(idItemStr))
                    {
                        // 読み込めたﾌｧｲﾙ情報ごとにﾌｧｲﾙを出力する
                        while (reader.Read())
                        {
                            // OWNERID identifies the component that owns the file, and NAME and
                            // TYPE select which stored file to fetch for it.
                            string ownerID = reader.GetString("OWNERID");
                            string fileName = reader.GetString("NAME");
                            string fileType = reader.GetString("TYPE");

                            // ﾊﾟｽ取得
                            string elementPath = component.FindComponentPath(ownerID);

                            // 出力対象のﾌｧｲﾙﾊﾟｽを作る
                            // ﾌｧｲﾙをﾃﾝﾎﾟﾗﾘﾃﾞｨﾚｸﾄﾘに出力する
                            string outputFile = System.IO.Path.Combine(partsDir, System.IO.Path.GetRandomFileName());

                            // Each file is written under a random name in partsDir, so owners with
                            // files of the same name cannot overwrite each other.
                            vaultOperator.GetFile(
                                elementPath,
                                fileName,
                                fileType,
                                outputFile);
                        }
                    }
                }

                // P.VCAM解析
                System.Diagnostics.ProcessStartInfo processInfo
                    = new System.Diagnostics.ProcessStartInfo();

                // 実行ﾌｧｲﾙ( CamHandler2.exeが配置されている場所 )
                processInfo.FileName
                    = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(
                            System.Reflection.Assembly.GetEntryAssembly().Location),
                             "CamHandler2.exe");

                // 引数
                System.Text.StringBuilder argument = new System.Text.StringBuilder();
                // The tool is expected to sit in the entry assembly's folder and gets three
                // arguments: the SearchAssignedPart mode, the parts folder and the token file
                // path.
                argument.Append("SearchAssignedPart");
                argument.Append(" ");
                // The folder path is quoted so that spaces in the temp directory stay inside one
                // argument.
                argument.Append("\"" + partsDir + "\"");                // ｾｶﾝﾀﾞﾘﾌｫﾙﾀﾞ
                argument.Append(" ");
                // The tool writes its token file to this path, and the code below reads it back.
                argument.Append("\"" + tokenFile + "\"");               // 出力ﾌｧｲﾙ
                processInfo.Arguments = argument.ToString();

                // CamHandler2.exe起動
                log.Info("VCAM analyze tool name : " + processInfo.FileName);
                // The full command line is logged so a failed analysis can be rerun by hand.
                log.Info("VCAM analyze tool parameter : " + processInfo.Arguments);

                // Process.Start runs the tool directly without a shell or window settings, and the
                // using block disposes the handle.
                using (System.Diagnostics.Process process
                        = System.Diagnostics.Process.Start(processInfo))
                {
                    // WaitForExit has no timeout, so a hung tool blocks this call, and the
                    // instance lock with it, until the tool exits. The exit code is not read; only
                    // the token file decides the result.
                    process.WaitForExit();
                    process.Close();
                }

                // VCAMから出力したトークンファイルを読み込む
                if (System.IO.File.Exists(tokenFile))
                {
                    // A missing token file is not an error, so the method returns with no parts
                    // found.
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(tokenFile))
                    {
                        // ﾄｰｸﾝﾘｽﾄを読み込む
                        while (reader.Peek() >= 0)
                        {
                            // Each line is stored unchanged, including empty lines, one
                            // placed-part path per line.
                            string line = reader.ReadLine();
                            assignedPartList.Add(line);
                            log.Info("AssignedPart : " + line);
                        }

                        // Close inside using is redundant but harmless, because the file must be
                        // closed before the delete below.
                        reader.Close();
                    }

                    // The token file is deleted as soon as it has been read, and the folder
                    // removal in finally would remove it anyway.
                    System.IO.File.Delete(tokenFile);
                }
            }
            finally
            {
                // ﾃﾝﾎﾟﾗﾘﾃﾞｨﾚｸﾄﾘ削除
                if (System.IO.Directory.Exists(workDir))
                {
                    // Recursive delete removes the exported part files and any token file left
                    // after a failure.
                    System.IO.Directory.Delete(workDir, true);
                }

                // The START and END debug lines share the folder value, which lets a log reader
                // pair them.
                log.DebugFormat("Path.GetRandomFileName 109 END value = {0}", workDir);
            }
        }
    }
}
