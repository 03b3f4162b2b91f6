/*
 * Builds SQL text for the PartProcessing table and passes it to the stored MdbAccessor, which
 * returns a reader for queries or an affected-row count for INSERT, UPDATE and DELETE. Most
 * methods fill a fixed statement from a Hashtable through DBHandlingUtil.SqlMake. Some instead
 * pass a named-parameter dictionary to the accessor's two-argument overloads, or splice text in
 * with StringBuilder or string.Format. Insert and UpdateByTableKeys build their column lists from
 * the caller's dictionary and keep each column and its value in step. The accessor field is the
 * only state the class holds, and every method needs it set through the constructor or the
 * Accessor property before it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;


using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.Interfaces;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.PartViewHandling;
using Fenvilin.VSDD.CommandServer.Components.BusinessLogic;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// 部品加工用データベース操作
    /// </summary>
    public class MdbPartProcessing : IDbPartProcessing, IDbHandling
    {
        /// <summary>
        /// データベースアクセサ
        /// </summary>
        Fenvilin.VSDD.CommandServer.MDB.Accessor.MdbAccessor _accessor;
        /// <summary>
        /// The setter casts to MdbAccessor, so assigning any other IDbAccessor implementation
        /// throws InvalidCastException, while null passes the cast and is stored as is.
        /// </summary>
        public IDbAccessor Accessor { get { return _accessor; } set { _accessor = (MdbAccessor)value; } }

        /// <summary>
        /// データベース情報を扱うクラスのコンストラクタ
        /// </summary>
        public MdbPartProcessing(Fenvilin.VSDD.CommandServer.MDB.Accessor.MdbAccessor acces)
        {
            // Every query and update in this class runs through this accessor; nothing else is
            // kept between calls.
            _accessor = acces;
        }


        #region IDbPartProcessing メンバ

        /// <summary>
        /// 部品加工情報テーブルから、マシン名を取得する
        /// </summary>
        /// <param name="selKey">SELECT文のWhere句に含まれる部品番号のリスト</param>
        /// <returns>指定した条件に適合する部品加工情報を返す。</returns>
        public VSDDDataReader fillComponentWithMachineNamesCsv(System.Collections.Hashtable selKey)
        {
            // DISTINCT returns each ComponentID/Category/MachineName/ProcessType combination once,
            // and rows lacking a machine name or category are left out. The [@strIds] token in the
            // IN list is what SqlMake has to fill from selKey.
            string cmd = @"SELECT DISTINCT PartProcessing.ComponentID, PartProcessing.Category, PartProcessing.MachineName, PartProcessing.ProcessType 
                       FROM PartProcessing 
                       WHERE PartProcessing.MachineName IS NOT NULL 
                       AND PartProcessing.Category Is NOT NULL
                       AND PartProcessing.ComponentID IN ([@strIds])";

            // SqlMake receives the template together with selKey, so selKey must carry the entry
            // that fills [@strIds].
            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Select(cmd);
        }


        /// <summary>
        /// 部品加工情報テーブルから、部品番号が指定値のレコードを削除する
        /// </summary>
        /// <param name="componentIds">削除対象部品番号のリスト</param>
        /// <param name="withoutRobot">ロボット曲げを除くか</param>
        /// <param name="notLoadWeldProgramFromSem">溶接工程を除くか</param>
        /// <returns>削除した行数を返す</returns>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            // The statement is built in pieces because the two flags each add an optional
            // condition after the ID list.
            StringBuilder cmd = new StringBuilder();
            cmd.Append(@"
DELETE FROM PartProcessing
WHERE ComponentID IN (");
            // createQueryIn turns the ID list into the text placed between the IN parentheses.
            string idWhereIn = DBHandlingUtil.createQueryIn(componentIds);
            cmd.Append(idWhereIn);
            cmd.Append(@")");

            if (withoutRobot)
            {
                // The parentheses are needed because AND binds tighter than OR: without them, rows
                // with a NULL ProcessType would match even outside the ID list. The IS NULL test
                // is also needed because NOT ProcessType = 'RobotBending' is unknown for NULL,
                // which would keep those rows. With the flag set, RobotBending rows survive the
                // delete.
                cmd.Append(" AND \r\n((NOT ProcessType = 'RobotBending') OR (ProcessType IS NULL))");
            }

            if (notLoadWeldProgramFromSem)
            {
                // Under SQL three-valued logic, rows whose Category is NULL fail this NOT test as
                // well, so this flag keeps both Welding rows and rows with no category.
                cmd.Append(" \r\nAND NOT Category = 'Welding'\r\n                ");
            }

            string sqlCommand = cmd.ToString();

            return this._accessor.Delete(sqlCommand);
        }

        /// <summary>
        /// 部品加工情報テーブルから、部品展開フォルダ保持している部品の加工情報レコードを削除する
        /// </summary>
        /// <param name="dbKey">where句の条件</param>
        /// <returns>削除した行数を返す</returns>
        public int DeleteForPartProcessingFolder(Hashtable dbKey)
        {
            // Removes processing rows for components reached from a component whose parent is any
            // folder listed under @folderId in FolderPaths. Hop > 0 drops the zero-hop path rows,
            // so only leaves at least one step below such a component are targeted.
            string cmd = @"
delete from PartProcessing where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";

            cmd = DBHandlingUtil.SqlMake(cmd, dbKey);

            return this._accessor.Delete(cmd);
        }

        /// <summary>
        /// 部品加工情報テーブルから、部品展開フォルダ内（1階層のみ）の部品加工情報レコードを削除する
        /// </summary>
        /// <param name="dbKey">where句の条件</param>
        /// <returns>削除した行数を返す</returns>
        public int DeleteForPartProcessingFolderTop(Hashtable dbKey)
        {
            // Targets only components whose ParentID is a folder listed under @folderId in
            // FolderPaths, without following ComponentPaths. This makes it the shallow counterpart
            // of DeleteForPartProcessingFolder.
            string cmd = @"
delete from PartProcessing where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";

            cmd = DBHandlingUtil.SqlMake(cmd, dbKey);

            return this._accessor.Delete(cmd);
        }

        /// <summary>
        /// 部品加工情報テーブルから、指定値の部品加工データを返す
        /// </summary>
        /// <param name="selKey">SELECT文のWhere句に含まれる値</param>
        /// <returns>指定した条件に適合する部品加工情報を返す。</returns>
        public VSDDDataReader Select(System.Collections.Hashtable selKey)
        {
            // Reads one processing step by its three-part key: ComponentID, ProcessID and
            // SequenceID must all match.
            string cmd = @"
SELECT 
    ComponentID, 
    ProcessID, 
    SequenceID, 
    Category, 
    ProcessComment, 
    MachineName, 
    ProcessType, 
    ProcessName, 
    AssySetupName, 
    DataType, 
    LaserMaterialName
FROM PartProcessing
WHERE ComponentID = '@ComponentID' AND
      ProcessID  = '@ProcessID' AND 
      SequenceID = '@SequenceID'
";
            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Select(cmd);
        }



        /// <summary>
        /// 部品加工情報テーブルに、部品番号が指定値のレコードを追加する
        /// </summary>
        /// <param name="values">カラム名と追加する値のペア</param>
        /// <returns>追加した行数を返す。</returns>
        public int Insert(Dictionary<string, object> values)
        {
            // The check runs before any text is built, so a null dictionary never reaches the
            // accessor.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            StringBuilder cmd = new StringBuilder();

            cmd.Append("INSERT INTO PartProcessing ");
            cmd.Append("(");

            StringBuilder vals = new StringBuilder();

            int i = 0;
            // i counts the pairs already written, so a comma goes before every column and value
            // except the first. This keeps the column list and the VALUES list in the same order.
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (i > 0)
                {
                    cmd.Append(",");
                    vals.Append(",");
                }
                i++;

                if (pair.Value is string)
                {
                    // The key is matched case-insensitively, and only the component ID value is
                    // passed through Component.GetRealId before quoting.
                    if (pair.Key.ToLower().Equals("componentid"))
                    {
                        cmd.Append(string.Format("{0}", pair.Key));

                        string replaceTo = Fenvilin.VSDD.Components.Component.GetRealId((string)pair.Value);
                        // Single quotes are doubled so that the value stays inside its SQL string
                        // literal, for example O'Brien becomes 'O''Brien'. Double quotes are
                        // doubled the same way.
                        replaceTo = replaceTo.Replace("'", "''");
                        replaceTo = replaceTo.Replace("\"", "\"\"");
                        vals.Append(string.Format("'{0}'", replaceTo));
                    }

                    else
                    {
                        cmd.Append(string.Format("{0}", pair.Key));

                        string replaceTo = (string)pair.Value;
                        replaceTo = replaceTo.Replace("'", "''");
                        replaceTo = replaceTo.Replace("\"", "\"\"");
                        vals.Append(string.Format("'{0}'", replaceTo));
                    }
                }
                else if (pair.Value is Int64)
                {
                    // Only Int64 is written unquoted, so an Int32, double or DateTime value falls
                    // through to the exception below. For example, {ComponentID:"A",
                    // SequenceID:3L, ProcessComment:null} gives
                    // (ComponentID,SequenceID,ProcessComment) VALUES ('A',3,NULL).
                    cmd.Append(string.Format("{0}", pair.Key));
                    vals.Append(string.Format("{0}", pair.Value));
                }
                else if (pair.Value == null)
                {
                    // This branch comes after the type tests because a null value is neither
                    // string nor Int64. It writes the literal NULL.
                    cmd.Append(string.Format("{0}", pair.Key));
                    vals.Append("NULL");
                }
                else
                {
                    throw new ArgumentException(string.Format("insert value {0}/{1} is invalid."
                        , pair.Key, pair.Value));
                }
            }

            // The VALUES list is appended only after the loop, since its text is collected in vals
            // alongside the column names.
            cmd.Append(@"
) 
VALUES 
(");
            cmd.Append(vals.ToString());
            cmd.Append(")");

            string sqlCommand = cmd.ToString();

            return this._accessor.Insert(sqlCommand);
        }

        /// <summary>
        ///  部品加工情報テーブルから条件に一致するレコードを削除する
        /// </summary>
        /// <param name="cond">部品加工情報の削除条件</param>
        /// <returns>削除した行数を返す</returns>
        public int Delete(PISearchCondition cond)
        {
            StringBuilder cmd = new StringBuilder();

            cmd.Append("DELETE FROM PartProcessing ");

            cmd.Append(" WHERE ");

            Dictionary<string, string> tableAlias = new Dictionary<string, string>();
            // The alias map tells parsePICondition which name to use for the PartProcessing table
            // when it writes column references.
            tableAlias["PartProcessing"] = "PartProcessing";

            if (ParsePICondition.parsePICondition(cond, ref tableAlias,ref cmd) < 1)
            {
                // When the parser reports fewer than 1 condition, cutting the last 7 characters
                // removes the " WHERE " appended above, provided the parser appended nothing. The
                // DELETE then has no filter and applies to every row of PartProcessing.
                cmd.Length = cmd.Length - 7;
            }

            string sqlCommand = cmd.ToString();

            return this._accessor.Delete(sqlCommand);
        }





        /// <summary>
        /// 部品加工情報テーブルから、コンポーネントID・工程ID・工程名・マシン名・段取り名が一致するシーケンスIDを取得する。
        /// </summary>
        /// <param name="selKey">1つのコンポーネントに紐づける加工情報の範囲を特定するキーとコンポーネントIDを含むパラメータ</param>
        public VSDDDataReader GetPISequenceID(System.Collections.Hashtable selKey)
        {
            // All five keys must be present in selKey, and a row matches only when every one of
            // them is equal. Several rows can come back if the combination repeats under different
            // SequenceIDs.
            string cmd = @"
SELECT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID' 
AND ProcessName = '@ProcessName' 
AND MachineName = '@MachineName'
AND AssySetupName = '@AssySetupName'";

            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Select(cmd);
        }

        /// <summary>
        /// パートビューの登録でコンポーネントID・工程IDが同じになるプロセスのSEQID取得。
        /// </summary>
        /// <param name="selKey">コンポーネントIDとプロセスIDを指定</param>
        public VSDDDataReader GetPISequenceIDs(System.Collections.Hashtable selKey)
        {
            // DISTINCT keeps each SequenceID under the component and process once.
            string cmd = @"
SELECT DISTINCT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'";

            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Select(cmd);
        }

        public VSDDDataReader GetPISequenceIdByComponentIdAndProcessId(System.Collections.Hashtable selKey)
        {
            // Sorting descending makes the first row read hold the largest SequenceID by the
            // column's own ordering. Callers that only read one row get that value.
            string cmd = @"
SELECT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'
ORDER BY SequenceID DESC
";

            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Select(cmd);
        }

        /// <summary>
        /// 指定された工程情報を削除する。
        /// </summary>
        /// <param name="selKey">工程情報キー</param>
        /// <returns>削除件数</returns>
        public int DeleteByCmpntPrcsSqnc(Hashtable selKey)
        {
            // Removes exactly the rows with the given full key; the call returns the count the
            // accessor reports, which is 0 when nothing matches.
            string cmd = @"
DELETE FROM PartProcessing
WHERE 
ComponentID = '@ComponentID' AND 
ProcessID = '@ProcessID' AND 
SequenceID = '@SequenceID'
";
            cmd = DBHandlingUtil.SqlMake(cmd, selKey);

            return this._accessor.Delete(cmd);
        }


        /// <summary>
        /// 工程データ（PartProcessing）を更新する
        /// </summary>
        /// <param name="componentID">コンポーネントID</param>
        /// <param name="processID">プロセスID</param>
        /// <param name="sequenceID">シーケンスID</param>
        /// <param name="values">取得した工程情報のList</param>
        /// <returns>int</returns>
        public int UpdateByTableKeys(string componentID, string processID, string sequenceID,
            Dictionary<string, string> values)
        {
            // The keys in param match the @-named placeholders written into the SET and WHERE
            // text, and SqlMake receives both together.
            Hashtable param = new Hashtable();
            param.Clear();

            StringBuilder sbTmpAllSQL = new StringBuilder();
            sbTmpAllSQL.Append("UPDATE PartProcessing SET ");
            int num = 0;  //追加予定カラム件数カウント用

            foreach (KeyValuePair<string, string> val in values)
            {
                // Keys are upper-cased and trimmed, so "category " and "Category" select the same
                // case. Two such keys in one dictionary would call param.Add with the same name
                // twice, and Hashtable.Add throws on a duplicate key. Keys that match no case are
                // ignored.
                switch (val.Key.ToUpper().Trim())
                {
                    case "ASSYSETUPNAME":               //アセンブリ段取り
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        sbTmpAllSQL.Append(" AssySetupName='@AssySetupName'");
                        param.Add("@AssySetupName", val.Value);
                        num++;

                        break;

                    case "CATEGORY":                    //加工カテゴリ
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        sbTmpAllSQL.Append(" Category='@Category'");
                        param.Add("@Category", val.Value);
                        num++;

                        break;

                    case "PROCESSTYPE":                 //加工タイプ
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        sbTmpAllSQL.Append(" ProcessType='@ProcessType'");
                        param.Add("@ProcessType", val.Value);
                        num++;

                        break;

                    case "AMNCTYPE":                    //AMNCタイプ
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        // The AMNCTYPE key is written to the SelsavikType column, so the
                        // dictionary key and the column name differ here.
                        sbTmpAllSQL.Append(" SelsavikType='@SelsavikType'");
                        param.Add("@SelsavikType", val.Value);
                        num++;

                        break;

                    case "SEQUENCEID":                  //SEQUENCEＩＤ
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        // The SET placeholder @SequenceID is separate from @SeqID in the WHERE
                        // clause. This lets a row's SequenceID be changed from the old value to a
                        // new one.
                        sbTmpAllSQL.Append(" SequenceID='@SequenceID'");
                        param.Add("@SequenceID", val.Value);
                        num++;

                        break;

                    case "PROCESSCOMMENT":              //工程コメント
                        // Unlike the other columns, ProcessComment has no empty check, so an empty
                        // or null value is still written and can clear an existing comment.
                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        sbTmpAllSQL.Append(" ProcessComment='@ProcessComment'");
                        param.Add("@ProcessComment", val.Value);
                        num++;

                        break;

                    case "DATATYPE":	                //データタイプ
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            break;
                        }

                        if (num > 0)
                        {
                            sbTmpAllSQL.Append(", ");
                        }

                        sbTmpAllSQL.Append(" DataType='@DataType'");
                        param.Add("@DataType", val.Value);
                        num++;

                        break;
                    case "LASERMATERIALNAME"://レーザ素材名
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            if (num > 0)
                            {
                                sbTmpAllSQL.Append(", ");
                            }

                            sbTmpAllSQL.Append(" LaserMaterialName='@LaserMaterialName'");
                            param.Add("@LaserMaterialName", val.Value);
                            num++;
                        }

                        break;
                }
            }

            //追加がゼロ件の時
            if (num < 1)
            {
                // Returning -1 without touching the database tells the caller that no updatable
                // column was supplied. This differs from 0, the count of an update that matched no
                // row.
                return (-1);
            }

            //Where条件
            sbTmpAllSQL.Append(" WHERE ComponentID='@CompID' AND ProcessID='@ProcID' AND SequenceID='@SeqID'");
            // Only the component ID in the WHERE clause is passed through Component.GetRealId; the
            // process and sequence IDs are used as given.
            param.Add("@CompID", Component.GetRealId(componentID));
            param.Add("@ProcID", processID);
            param.Add("@SeqID", sequenceID);

            string cmd = sbTmpAllSQL.ToString();
            // For example, {category:"Bending", ProcessComment:""} yields SET
            // Category='@Category', ProcessComment='@ProcessComment' followed by the three-key
            // WHERE clause, before SqlMake is applied.
            cmd = DBHandlingUtil.SqlMake(cmd, param);

            //データベースの更新
            return this._accessor.Update(cmd);
        }


        /// <summary>
        /// 部品結線のインスタンス名を取得する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>該当データ</returns>
        public VSDDDataReader GetInstanceNameOfPart(string componentId)
        {
            //SQLマクロ
            string sql = @"
SELECT
    ProcessInstance.ComponentID,
    ProcessInstance.InstanceName,
    ProcessInstance.ProcessID,
    PartProcessing.ProcessName
FROM
    ProcessInstance
    INNER JOIN
        PartProcessing
    ON  (
            ProcessInstance.ProcessID = PartProcessing.ProcessID
        )
    AND (
            ProcessInstance.ComponentID = PartProcessing.ComponentID
        )
WHERE
    ProcessInstance.ComponentID = @ComponentID
AND PartProcessing.Category = 'Bending'
";

            // Here @ComponentID is left unquoted in the SQL because its value goes through the
            // accessor's dictionary overload rather than SqlMake. Only Bending-category steps
            // joined on both ProcessID and ComponentID are returned.
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, values);
        }

        /// <summary>
        /// 工程カテゴリごとに登録されている工程数を取得する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public VSDDDataReader getProcessNameCount(string componentId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("@ComponentID", componentId);

            // GROUP BY yields one row per Category with its row count, and rows with a NULL
            // Category form a single group of their own.
            string cmd = @"
SELECT 
    COUNT(*) as cnt
    ,Category
FROM PartProcessing
WHERE
    ComponentID = @ComponentID
GROUP BY Category;";

            return this._accessor.Select(cmd, values);
        }

        /// <summary>
        /// 部品結線のインスタンス名を取得する
        /// </summary>
        /// <param name="stringIdList">コンポーネントIDのリスト</param>
        /// <returns>該当データ</returns>
        public VSDDDataReader GetInstanceNameListOfPart(string stringIdList)
        {
            //SQLマクロ
            StringBuilder partInstancesMacro = new StringBuilder();
            partInstancesMacro.Append(@"
                           SELECT
                               ProcessInstance.ComponentID,
                               ProcessInstance.InstanceName,
                               ProcessInstance.ProcessID,
                               PartProcessing.ProcessName
                           FROM
                               ProcessInstance
                               INNER JOIN
                                   PartProcessing
                               ON  (
                                       ProcessInstance.ProcessID = PartProcessing.ProcessID
                                   )
                               AND (
                                       ProcessInstance.ComponentID = PartProcessing.ComponentID
                                   )
                           WHERE
                               ProcessInstance.ComponentID IN ({0})
                           AND PartProcessing.Category = 'Bending'
                           ");

            // stringIdList is inserted as is between the IN parentheses, so it must already be a
            // comma-separated list of SQL literals, for example 'A','B'.
            string sql = string.Format(partInstancesMacro.ToString(), stringIdList);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 溶接プログラムが設定されていない溶接工程情報を削除する
        /// </summary>
        /// <param name="componentId">処理対象パートコンポーネントID</param>
        /// <returns>削除したレコード数</returns>
        public int DeleteWithoutWeldingProgram(string componentId)
        {
            //SQLマクロ
            Dictionary<string, object> values = new Dictionary<string, object>();
            // The select finds Welding steps of this component with no ToolSetup row, or whose
            // ToolSetup ProgramID is NULL, because the LEFT JOIN leaves TS columns NULL when
            // nothing matches.
            values.Add("@ComponentId", componentId);

            //PartProcessingに工程プログラムを指定する工程は必ず溶接工程であることを前提とする
            string selectSql = @"
SELECT
    PP.ComponentID
    ,PP.ProcessID
    ,PP.SequenceID
FROM PartProcessing AS PP
     LEFT JOIN ToolSetup AS TS
     ON PP.ComponentID=TS.ComponentID
        AND PP.ProcessID=TS.ProcessID
        AND PP.SequenceID=TS.SequenceID
WHERE
    PP.ComponentID=@ComponentId
    AND PP.Category='Welding'
    AND TS.ProgramID IS NULL";

            // Each matching step is deleted by its full key, one statement per row read.
            string deleteSql = @"
DELETE FROM PartProcessing
WHERE
    ComponentID=@ComponentId
	AND ProcessID=@ProcessId
	AND SequenceID=@SequenceId
";
            int deleteCount = 0;

            //検索結果を工程ごとに削除
            using (VSDDDataReader vReader = this._accessor.Select(selectSql, values))
            {
                // The deletes run inside the using block while the reader is still open, and each
                // iteration refills values with the three keys for its own row.
                while (vReader.Read())
                {
                    string processId = vReader.GetString("ProcessID");
                    string sequenceId = vReader.GetString("SequenceID");

                    values.Clear();
                    values.Add("@ComponentId", componentId);
                    values.Add("@ProcessId", processId);
                    values.Add("@SequenceId", sequenceId);

                    // The DELETE runs through the accessor's Update overload, whose returned count
                    // is added to the total.
                    int deleteLine = this._accessor.Update(deleteSql, values);

                    deleteCount += deleteLine;
                }
            }

            // The result is the sum of the per-row counts, and it is 0 when the select found no
            // rows.
            return deleteCount;
        }
        #endregion
    }
}
