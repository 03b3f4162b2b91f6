/*
 * Looks up a single PI by program ID and returns it as a two-element CSV list: a header line and
 * one data line. The program ID comes from the first condition and is mapped to its component ID,
 * and both are bound as parameters for one PI-table query. That query's rows are read as one PI,
 * with attribute values spread across rows. The first row fills every base column of a
 * CsvToolSetup and resolves the full path, and every row, the first included, may add one
 * attribute value chosen by SchemaAttributeNo. The overloads differ only in how the
 * disable-processing status is obtained: loaded by application name, fixed to
 * AvailabilitySettingOff, or passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// プログラムIDによるPI検索処理
    /// </summary>
    public class FuncPISearch_ProgramID: BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug = false;

        // 検索対象フォルダ指定配下のPI検索の戻り値が巨大なとき、Large Objects Heap（85,0000 Byte以上のオブジェクトが該当）で問題が発生する（非常に大きな StringBuilder オブジェクトの発生により、大きなオブジェクトヒープの断片化が発生することなどにより。参考「大きなオブジェクトのガベージ コレクション(ホスティングなし)」http://msdn.microsoft.com/ja-jp/library/ms730590.aspx）。
        // Large Objects Heapを考慮し、ストリーム経由でクライアントに戻り値を受け渡すように対応 2014/10/31
        public Stream LargeData = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncPISearch_ProgramID(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// プログラムIDによるPI検索（ブランク検索なし）
        /// </summary>
        /// <param name="dummy">処理本体呼出・CS経由の場合ダミー、直接呼出の場合有効なパラメータ</param>
        /// <param name="rootCond">PI検索前提情報</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/></returns>
        public List<string> PISearch_ProgramID(CommandContext dummy, PISearchConditionRoot rootCond)
        {
            // 無効化状態検索の設定情報を取得
            ComDisableProcessing disableProcessing = new ComDisableProcessing(FuncData.ApplicationName);    // CS経由のため、クライアントを渡すと、MDBからすると知らないクライアント名が届いたと認識されてしまい、
                                                    // Availabilityのテーブル調査の際にNullの結果扱いとし、そのテーブルはスルーしてしまう
            ComDisableProcessing.DisableProcessingStatus disableProcessingStatus =
                disableProcessing.LoadDisableProcessingStatus();
            // The status is loaded through ComDisableProcessing for the application name; the
            // dummy context is not used.
            return PISearch_ProgramID(rootCond, disableProcessingStatus);
        }

        /// <summary>
        /// プログラムIDによるPI検索
        /// </summary>
        /// <param name="rootCond">PI検索前提情報</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/></returns>
        public List<string> PISearch_ProgramID(PISearchConditionRoot rootCond)
        {

            // Callers of this overload always search with the status fixed to
            // AvailabilitySettingOff.
            return PISearch_ProgramID(rootCond, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);

        }

        /// <summary>
        /// プログラムIDによるPI検索
        /// </summary>
        /// <param name="rootCond">PI検索前提情報</param>
        /// <param name="disableProcessingStatus">PI検索引数無効化機能状態設定</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/></returns>
        public List<string> PISearch_ProgramID(PISearchConditionRoot rootCond, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // サーバ側処理系アクセス用アクセサの準備
            IDbPIOperator handlingPIOperator = DBManager.GetServerHandlingPIOperator();
            IDbFolder handlingFolder = DBManager.GetServerHandlingFolder();
            IDbComponent handlingComponent = DBManager.GetServerHandlingComponent();
            // All three accessors are needed, because a parent may be a folder or a component; a
            // null one ends the call with a plain Exception before any query.
            if (handlingPIOperator == null || handlingFolder == null || handlingComponent == null)
            {
                throw new Exception();
            }

            // Stays null until the first row is read. It both marks the first row and is the
            // object disposed in finally.
            CsvToolSetup retCsv = null; //戻り値用のリスト

            // The finally block disposes retCsv if it was created, including when a step below
            // throws. Conditions[0] is cast to PIProgramIDCondition, so rootCond must start with a
            // program-ID condition or the cast throws.
            try
            {

                //日付の形式を取得
                DateTimeFormatInfo dtFormat = new CultureInfo("", true).DateTimeFormat;

                //プログラムIDを取得する
                string tempProgramId = IdUtil.GetRealProgramId(((PIProgramIDCondition)rootCond.Conditions[0]).Value);

                //プログラムIDを元にコンポーネントIDを取得する
                string tempComponentId = handlingPIOperator.GetComponentIDByProgramID(tempProgramId);

                // IDから該当が見つからなかったので例外
                if (string.IsNullOrEmpty(tempComponentId) || string.IsNullOrEmpty(tempProgramId))
                {
                    // A program ID that maps to a null or empty component ID, or an empty
                    // normalised program ID, ends the search with ObjectNotFoundException instead
                    // of returning an empty result.
                    throw new ObjectNotFoundException("ProgramID is Invalid/NotFound.");
                }

                //PIテーブルからプログラムIDが一致したPIを検索する
                Hashtable tempSqlParam = new Hashtable {
                    {"@ProgramID", tempProgramId},
                    {"@ComponentID", tempComponentId}
                };

                //PIテーブルの検索結果を取得
                using (VSDDDataReader vdr = handlingPIOperator.PISearch_ProgramID(tempSqlParam, disableProcessingStatus))
                {
                    //PIテーブルのデータを取得
                    while (vdr.Read())
                    {
                        //CSVをMDB側でカスタマイズ
                        if (retCsv == null)
                        {

                            #region 一つ目のPIのデータを格納する

                            //ノード名を取得
                            string nodeName = vdr.GetString("NodeName");

                            //ファイル名を取得
                            string fileName = vdr.GetString("Name");

                            //拡張子を取得
                            string extension = vdr.GetString("Type");

                            //親IDを取得する
                            string parentId = vdr.GetString("ParentID");

                            //CSV格納用クラスを作成し、CSVを保存するリストを作成
                            retCsv = new CsvToolSetup(true);

                            //IDを格納
                            retCsv["ID"] = vdr.GetString("ProgramID");

                            //コンポーネントIDを格納
                            retCsv["ComponentID"] = vdr.GetString("ComponentID");

                            //名前を格納
                            retCsv["Name"] = fileName;

                            //Typeを格納
                            retCsv["Type"] = extension;

                            //ProcessIDを格納
                            retCsv["ProcessID"] = vdr.GetString("ProcessID");

                            //InstanceNameを格納
                            retCsv["InstanceName"] = vdr.GetString("InstanceName");

                            //InstanceCommentを格納
                            retCsv["InstanceComment"] = vdr.GetString("InstanceComment");

                            //SequenceIDを格納
                            retCsv["SequenceID"] = vdr.GetString("SequenceID");

                            //Categoryを格納
                            retCsv["Category"] = vdr.GetString("Category");

                            //ProcessCommentを格納
                            retCsv["ProcessComment"] = vdr.GetString("ProcessComment");

                            //MachineNameを格納
                            retCsv["MachineName"] = vdr.GetString("MachineName");

                            //ProcessTypeを格納
                            retCsv["ProcessType"] = vdr.GetString("ProcessType");

                            //ProcessNameを格納
                            retCsv["ProcessName"] = vdr.GetString("ProcessName");

                            //NodeNameを格納
                            retCsv["NodeName"] = nodeName;

                            //ProcessTimeInSecondsを格納
                            retCsv["ProcessTimeInSeconds"] = vdr.GetValue("ProcessTimeInSeconds").ToString();

                            //Generatorを格納
                            retCsv["Generator"] = vdr.GetString("Generator");

                            //IsMultiToolSetupsを格納
                            retCsv["IsMultiToolSetups"] = vdr.GetString("IsMultiToolSetups");

                            //LayoutNameを格納
                            retCsv["LayoutName"] = vdr.GetString("LayoutName");

                            //ProgramNameを格納
                            retCsv["ProgramName"] = vdr.GetString("ProgramName");

                            //CreationTimeを格納
                            object dbValueCreationTime = vdr.GetValue("CreationTime");
                            // CreationTime is written only when the column holds a DateTime;
                            // DBNull or any other type leaves the field as the new CsvToolSetup
                            // had it.
                            if (dbValueCreationTime is DateTime) 
                            {

                                // Dates in December 1899 and DateTime.MinValue count as no value
                                // and become an empty string. Any other date is formatted with the
                                // invariant culture's universal sortable pattern: year-month-day
                                // hour:minute:second followed by Z.
                                DateTime dbCreationTime = (DateTime)dbValueCreationTime;

                                // 無値扱いかをチェック
                                if ((dbCreationTime.Year == 1899 && dbCreationTime.Month == 12) || dbCreationTime == DateTime.MinValue)
                                {
                                    // 無値扱い
                                    retCsv.setVal("CreationTime", string.Empty);
                                }
                                else
                                {
                                    // 有値扱い
                                    retCsv.setVal("CreationTime", dbCreationTime.ToString(dtFormat.UniversalSortableDateTimePattern));
                                }
                            }

                            //UpdateTimeを格納
                            object dbValueUpdateTime = vdr.GetValue("UpdateTime");
                            // UpdateTime follows the same rules as CreationTime.
                            if (dbValueUpdateTime is DateTime)
                            {

                                DateTime dbUpdateTime = (DateTime)dbValueUpdateTime;

                                // 無値扱いかをチェック
                                if ((dbUpdateTime.Year == 1899 && dbUpdateTime.Month == 12) || dbUpdateTime == DateTime.MinValue)
                                {
                                    // 無値扱い
                                    retCsv.setVal("UpdateTime", string.Empty);
                                }
                                else
                                {
                                    // 有値扱い
                                    retCsv.setVal("UpdateTime", dbUpdateTime.ToString(dtFormat.UniversalSortableDateTimePattern));
                                }

                            }

                            //ProcessStatusを格納
                            retCsv["ProcessStatus"] = vdr.GetString("ProcessStatus");

                            //ProgramIDを格納
                            retCsv["ProgramID"] = vdr.GetString("ProgramID");

                            //PunchNameを格納
                            retCsv["PunchName"] = vdr.GetString("PunchName");

                            //DieNameを格納
                            retCsv["DieName"] = vdr.GetString("DieName");

                            //SetupNumberを格納
                            retCsv["SetupNumber"] = vdr.GetValue("SetupNumber").ToString();

                            //MaterialNameを格納
                            retCsv["MaterialName"] = vdr.GetString("MaterialName");

                            //MaterialSizeXを格納
                            retCsv["Material Size X"] = vdr.GetString("Material Size X");

                            //MaterialSizeYを格納
                            retCsv["Material Size Y"] = vdr.GetString("Material Size Y");

                            //ProgramCommentを格納
                            retCsv["ProgramComment"] = vdr.GetString("ProgramComment");

                            //Commentを格納
                            retCsv["Comment"] = vdr.GetString("Comment");

                            //ApplicationVersionを格納
                            retCsv["ApplicationVersion"] = vdr.GetString("ApplicationVersion");

                            //ParentIDを格納
                            retCsv["ParentID"] = vdr.GetString("ParentID");

                            //フルパスを格納
                            string folderPath = null;

                            // Unlike the other searches, this suffix test is case-sensitive, so
                            // only a lowercase f selects the folder lookup.
                            if (parentId.EndsWith("f"))
                            {
                                // 親がフォルダなのでフォルダパスを得る
                                folderPath = handlingFolder.FindFolderPath(parentId);
                            }
                            else
                            {
                                // 親がコンポーネントなので親のパスを得る
                                folderPath = handlingComponent.FindComponentPath(parentId);
                            }

                            // Same shape as elsewhere: \\server\Components\folder path\Name.Type.
                            retCsv["fullPath"] = @"\\" + FuncData.CalledServerName + @"\Components\" + folderPath + @"\" + fileName + @"." + extension;

                            #endregion
                        }

                        // SchemaAttributeNoに紐付く属性値を格納
                        if (vdr.GetValue("SchemaAttributeNo") is DBNull == false)
                        {

                            // SchemaAttributeNo
                            int schemaAttributeNo = vdr.GetInt32("SchemaAttributeNo");
                            // Reached only for rows whose SchemaAttributeNo is not DBNull, and
                            // numbers other than 2 to 8 are ignored. retCsv is never null here,
                            // because the first-row block runs earlier in the same iteration.
                            switch (schemaAttributeNo)
                            {

                                // SchemaAttributeNo=2 Material
                                case 2:

                                    // Materialを格納
                                    retCsv["Material"] = vdr.GetString("AttributeValue");
                                    // Cases 2, 3, 5 and 6 overwrite unconditionally, so if several
                                    // rows carry the same number, the last row read wins.
                                    break;

                                // SchemaAttributeNo=3 Thickness
                                case 3:

                                    // Thicknessを格納
                                    retCsv["Thickness"] = vdr.GetString("AttributeValue");
                                    break;

                                // SchemaAttributeNo=4 Material Type
                                case 4:

                                    // Material Typeが空の場合のみMaterialNameを格納
                                    if (vdr.GetString("AttributeValue") != null)
                                    {

                                        // MaterialNameを格納
                                        string workCsvMaterialName = null;
                                        // MaterialName is filled from the attribute only when the
                                        // key exists and its stored value is null or empty; a
                                        // non-empty MaterialName from the PI table is kept.
                                        if (retCsv.TryGetValue("MaterialName", out workCsvMaterialName))
                                        {
                                            if (string.IsNullOrEmpty(workCsvMaterialName))
                                            {

                                                retCsv["MaterialName"] = vdr.GetString("AttributeValue");
                                            }
                                        }
                                    }

                                    break;

                                // SchemaAttributeNo=5 Open X
                                case 5:

                                    // Open Xを格納
                                    retCsv["Open X"] = vdr.GetString("AttributeValue");
                                    break;

                                // SchemaAttributeNo=6 Open Y
                                case 6:

                                    // Open Yを格納
                                    retCsv["Open Y"] = vdr.GetString("AttributeValue");
                                    break;

                                // SchemaAttributeNo=7 Material Size X
                                case 7:

                                    // ProgramID内既存データ(PIテーブル)に格納済のMaterialSizeXがないならMaterialSizeXを格納
                                    if (vdr.GetString("AttributeValue") != null)
                                    {

                                        // Material Size Xを格納
                                        string workCsvMaterialSizeX = null;
                                        // Material Size X is replaced only when the key exists and
                                        // its stored value is exactly null; an empty string
                                        // already read from the PI table counts as present and is
                                        // kept.
                                        if (retCsv.TryGetValue("Material Size X", out workCsvMaterialSizeX))
                                        {
                                            if (workCsvMaterialSizeX == null)
                                            {
                                                retCsv["Material Size X"] = vdr.GetString("AttributeValue");
                                            }
                                        }
                                    }
                                    break;

                                // SchemaAttributeNo=8 Material Size Y
                                case 8:

                                    // ProgramID内既存データ(PIテーブル)に格納済のMaterialSizeYがないならMaterialSizeYを格納
                                    if (vdr.GetString("AttributeValue") != null)
                                    {

                                        // Material Size Yを格納
                                        string workCsvMaterialSizeY = null;
                                        // Same rule for Material Size Y: only a null stored value
                                        // under an existing key is replaced.
                                        if (retCsv.TryGetValue("Material Size Y", out workCsvMaterialSizeY))
                                        {
                                            if (workCsvMaterialSizeY == null)
                                            {
                                                retCsv["Material Size Y"] = vdr.GetString("AttributeValue");
                                            }

                                        }
                                    }
                                    break;

                            }
                        }
                    } //vdr.Read() End
                } //using End

                //データが１件もない場合は、ヘッダと空行をセットしてCsvを作成する
                List<string> retCsvs = new List<string>();
                // One StringBuilder is reused for both lines; setting Length to 0 clears it
                // between them.
                StringBuilder retCsvStr = new StringBuilder();
                // With no rows, an unfilled CsvToolSetup is created, so the result still has a
                // header line and a data line.
                if (retCsv == null)
                {
                    //クラスを作成して処理を続行
                    retCsv = new CsvToolSetup(true);
                }

                //ヘッダー行
                retCsvStr.Append(retCsv.getHDR());
                retCsvStr.Append(CSVEntityBase.LINESEPARATOR);
                retCsvs.Add(retCsvStr.ToString());
                retCsvStr.Length = 0;

                //CSV
                retCsvStr.Append(retCsv.getCSV());
                retCsvStr.Append(CSVEntityBase.LINESEPARATOR);
                // When this point is reached, the result is two strings: the header plus
                // LINESEPARATOR, then the data line plus LINESEPARATOR.
                retCsvs.Add(retCsvStr.ToString());

                // Both strings are built before finally runs, so disposing retCsv afterwards does
                // not affect the returned list.
                return retCsvs;

            }
            finally
            {
                if (retCsv != null)
                {
                    // Also runs on the no-row path, since retCsv was created just above the header
                    // step.
                    retCsv.Dispose();
                }
            }

        }
    }
}
