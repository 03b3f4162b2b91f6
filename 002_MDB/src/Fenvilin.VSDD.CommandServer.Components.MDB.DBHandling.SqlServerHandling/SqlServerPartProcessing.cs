/*
 * Builds SQL Server statements for the PartProcessing table and runs them through one
 * SqlServerAccessor, returning a VSDDDataReader for queries and the accessor's int result for
 * deletes, inserts and updates. Most methods fill a fixed template's quoted placeholders from a
 * Hashtable via DBHandlingUtil.SqlMake. The rest assemble text with StringBuilder or
 * String.Format, or hand a parameter dictionary to the accessor's two-argument Select/Update
 * overloads. The only shared state is the accessor, which must be set through the constructor or
 * the Accessor property before any method is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Remoting;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// [件-工程] テーブルハンドリングクラス(SQLServer用) 
    /// </summary>
    public class SqlServerPartProcessing : IDbPartProcessing
    {
        /// <summary>
        /// Accessor every method runs its SQL through; the constructor and the Accessor setter can
        /// both replace it.
        /// </summary>
        private Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor _accessor;

        #region プロパティ
        /// <summary>
        /// Exposed as the IDbAccessor interface, but the backing field keeps the concrete SQL
        /// Server type.
        /// </summary>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                // The cast throws InvalidCastException when given any other IDbAccessor
                // implementation; a null value passes the cast and is stored.
                this._accessor = (Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor)value;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ 
        /// </summary>
        /// <param name="accessor">SqlServerAccessor</param>
        public SqlServerPartProcessing(Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor accessor)
        {
            // No null check here, so a null accessor only fails on the first query or statement.
            this._accessor = accessor;
        }
        #endregion

        #region public   MachineやProcessの情報を取得するSQL 

        /// <summary>
        /// 指定された条件によって ProcessType 列を取得する
        /// </summary>
        /// <param name="selKey">select条件</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader fillComponentWithMachineNamesCsv(Hashtable selKey)
        {
            // DISTINCTをかけないと、同じ製品に同じ加工が二つ以上登録されている場合おかしくなる。
            string sql = @"SELECT DISTINCT PartProcessing.ComponentID, PartProcessing.Category, PartProcessing.MachineName, PartProcessing.ProcessType 
                                       FROM PartProcessing 
                                       WHERE PartProcessing.MachineName IS NOT NULL
                                       AND NOT PartProcessing.MachineName = SPACE(0)
                                       AND PartProcessing.Category Is NOT NULL
                                       AND PartProcessing.ComponentID IN ([@strIds])";

            // SqlMake substitutes the [@strIds] placeholder from selKey, so the caller supplies
            // the already-formatted IN-list text; rows with a NULL Category, or a NULL or blank
            // MachineName, are never returned.
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        #endregion


        /// <summary>
        /// 削除 
        /// </summary>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            // Statement is DELETE ... WHERE ComponentID IN (list), optionally narrowed by the two
            // flags below.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
DELETE FROM PartProcessing
WHERE ComponentID IN (");

            // WHERE IN用に文字列を編集する 
            String cmpntIdList = DBHandlingUtil.createQueryIn(componentIds);
            // The IN-list text comes from createQueryIn; this method adds no quoting of its own.
            sb.Append(cmpntIdList);

            sb.Append(")");

            // The IS NULL branch is required because NOT (NULL = 'RobotBending') is unknown in
            // SQL, so without it rows with no ProcessType would be kept instead of deleted.
            if (withoutRobot)
            {
                sb.Append(" AND \r\n((NOT ProcessType = 'RobotBending') OR (ProcessType IS NULL))");
            }

            // Unlike the ProcessType filter, no IS NULL branch is added here, so with this flag
            // rows whose Category is NULL are also left in place. With both flags the text ends
            // "AND ((NOT ProcessType = 'RobotBending') OR (ProcessType IS NULL)) AND NOT Category
            // = 'Welding'".
            if (notLoadWeldProgramFromSem)
            {
                sb.Append(" \r\nAND NOT Category = 'Welding'\r\n                ");
            }


            string sql = sb.ToString();

            // Returns the int the accessor's Delete reports for the built statement.
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// 【件-工程】Deleteメソッド：部品加工情報フォルダの配下の部品
        /// </summary>
        /// <param name="dbKey">DBアクセス用条件</param>
        /// <returns>削除件数</returns>
        public int DeleteForPartProcessingFolder(Hashtable dbKey)
        {
            // Folder leaves of '@folderId' give the components parented to them; their
            // ComponentPaths rows with Hop above 0 give the LeafIDs to delete, so the Hop 0
            // entries are excluded. DeleteForPartProcessingFolderTop deletes by C.ComponentID from
            // the same folder join.
            string sql = @"
delete from PartProcessing where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";

            // The quoted '@folderId' placeholder is filled from dbKey before execution.
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return _accessor.Delete(sql);
        }
        /// <summary>
        /// 【件-工程】Deleteメソッド：部品加工情報フォルダの配下の部品(フォルダ配下製品のみ)
        /// </summary>
        /// <param name="dbKey">DBアクセス用条件</param>
        /// <returns>削除件数</returns>
        public int DeleteForPartProcessingFolderTop(Hashtable dbKey)
        {
            // Deletes rows only for components whose ParentID is a folder leaf under '@folderId',
            // without descending through ComponentPaths.
            string sql = @"
delete from PartProcessing where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// [件-工程],[ツール] の履歴削除用、処理番号と工程番号を取得する 
        /// </summary>
        /// <param name="selKey">select条件</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader Select(Hashtable selKey)
        {
            // Matches on ComponentID, ProcessID and SequenceID together, each substituted from
            // selKey inside single quotes.
            string sql = @"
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
            // Placeholders missing from selKey are left to SqlMake's handling.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 加工工程テーブルに挿入する 
        /// </summary>
        /// <param name="values">テーブルに入る値</param>
        /// <returns>影響を受けた行数</returns>
        public int Insert(Dictionary<string, object> values)
        {

            // 引数チェック
            if (values == null)
            {
                // A null dictionary is rejected before any SQL is built.
                throw new System.ArgumentNullException("values");
            }

            // SQLと、値リストをつくる
            StringBuilder sql = new StringBuilder();
            sql.Append("INSERT INTO PartProcessing ");
            sql.Append("(");
            StringBuilder valuesList = new StringBuilder();

            int count = 0;
            foreach (KeyValuePair<string, object> kvp in values)
            {
                // Comma goes before every entry except the first, keeping the two lists aligned.
                if (count > 0)
                {
                    sql.Append(",");
                    valuesList.Append(",");
                }
                count++;

                // Only string, long and null values are accepted. A boxed int, DateTime or any
                // other type reaches the ArgumentException below.
                if (kvp.Value is string)
                {
                    // Key match is case-insensitive; the ComponentID value goes through GetRealId
                    // and is written as a plain '...' literal, not N'...'.
                    if (kvp.Key.ToLower().Equals("componentid"))
                    {
                        sql.Append(string.Format("{0}", kvp.Key));
                        string compId = Fenvilin.VSDD.Components.Component.GetRealId((string)kvp.Value);
                        compId = compId.Replace("'", "''");
                        compId = compId.Replace("\"", "\"\"");
                        valuesList.Append(string.Format("'{0}'", compId));
                    }
                    else
                    {
                        sql.Append(string.Format("{0}", kvp.Key));
                        string strvalue = (string)kvp.Value;
                        // Single quotes are doubled so the value stays inside its literal; e.g.
                        // ProcessName "Cut'1" becomes N'Cut''1'.
                        strvalue = strvalue.Replace("'", "''");
                        strvalue = strvalue.Replace("\"", "\"\"");

                        // Other strings use the N prefix so Unicode text is written as nvarchar.
                        valuesList.Append(string.Format("N'{0}'", strvalue));
                    }
                }
                else if (kvp.Value is long)
                {
                    sql.Append(string.Format("{0}", kvp.Key));
                    // A long is written as its digits unquoted, e.g. {ProcessName:"A",
                    // SequenceID:3L} gives (ProcessName,SequenceID) VALUES (N'A',3).
                    valuesList.Append(string.Format("{0}", kvp.Value));
                }
                else if (kvp.Value == null)
                {
                    sql.Append(string.Format("{0}", kvp.Key));
                    valuesList.Append("NULL");
                }
                else
                {
                    throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", kvp.Key, kvp.Value));
                }

            }


            // Closes the column list and appends the collected values in the same order.
            sql.Append("\r\n) \r\nVALUES \r\n(");
            sql.Append(valuesList.ToString());
            sql.Append(")");

            string sqlString = sql.ToString();

            return _accessor.Insert(sqlString);

        }


        /// <summary>
        /// テーブルから 削除を行う 
        /// </summary>
        /// <param name="cond">検索条件</param>
        /// <returns>影響を受けた行数</returns>
        public int Delete(PISearchCondition cond)
        {
            // A PISearchCondition is turned into the WHERE clause of a DELETE on PartProcessing.
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM PartProcessing ");
            sql.Append(" WHERE ");

            Dictionary<string, string> tables = new Dictionary<string, string>();
            tables["PartProcessing"] = "PartProcessing";
            // parsePICondition appends conditions to sql and returns how many it added. When it
            // returns below 1, the seven characters of " WHERE " are cut off, leaving "DELETE FROM
            // PartProcessing ", which removes every row. The cut assumes nothing else was appended
            // in that case.
            if (ParsePICondition.parsePICondition(cond, ref tables, ref sql, ComponentsConst.ServerType.SqlServer) < 1)
            {
                // 検索条件が無い場合は、WHEREを削除する。
                sql.Length = sql.Length - 7;
            }


            string sqlString = sql.ToString();
            return _accessor.Delete(sqlString);
        }

        /// <summary>
        /// [件ー工程]:工程番号取得用SQL 
        /// </summary>
        /// <param name="selKey">select条件</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetPISequenceID(Hashtable selKey)
        {
            // Matches five columns; only ProcessName is compared as an N'...' Unicode literal.
            string sql = @"
SELECT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID' 
AND ProcessName = N'@ProcessName' 
AND MachineName = '@MachineName'
AND AssySetupName = '@AssySetupName'";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// [件ー工程]:工程番号取得用SQL 
        /// </summary>
        /// <param name="selKey">select条件</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetPISequenceIDs(Hashtable selKey)
        {
            // DISTINCT collapses repeated sequence numbers for one component and process into one
            // row each.
            string sql = @"
SELECT DISTINCT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// テーブルから SequenceIDを取得する
        /// </summary>
        /// <param name="selKey">select条件</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetPISequenceIdByComponentIdAndProcessId(Hashtable selKey)
        {
            // Descending order puts the largest SequenceID, under the column's own ordering, in
            // the first row read.
            string sql = @"
SELECT SequenceID
FROM PartProcessing
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'
ORDER BY SequenceID DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }


        /// <summary>
        /// [件-工程]の削除
        /// </summary>
        /// <param name="selKey">[件ー工程]:工程番号取得に使用するキー</param>
        /// <returns>int</returns>
        public int DeleteByCmpntPrcsSqnc(Hashtable selKey)
        {
            // Removes the row identified by the full ComponentID/ProcessID/SequenceID key taken
            // from selKey.
            string sql = @"
DELETE FROM PartProcessing
WHERE 
ComponentID = '@ComponentID' AND 
ProcessID = '@ProcessID' AND 
SequenceID = '@SequenceID'
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// テーブルの値を 更新する 
        /// </summary>
        /// <param name="componentID">componentID</param>
        /// <param name="processID">processID</param>
        /// <param name="sequenceID">sequenceID</param>
        /// <param name="values">テーブルに入る値</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateByTableKeys(string componentID, string processID, string sequenceID, Dictionary<string, string> values)
        {

            // 引数チェック
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }

            // SQLと、値リストをつくる
            Hashtable pairForConvert = new Hashtable();
            pairForConvert.Clear();
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE PartProcessing SET ");

            // count: UPDATE文構成カウンター
            int count = 0;
            // Each recognized key adds one SET clause with a placeholder and records its value in
            // pairForConvert; unrecognized keys are ignored.
            foreach (KeyValuePair<string, string> kvp in values)
            {
                // Keys are trimmed and upper-cased, so " category " matches. Two dictionary keys
                // that differ only in case map to the same placeholder, and the second
                // Hashtable.Add throws ArgumentException.
                switch (kvp.Key.ToUpper().Trim())
                {
                    case "ASSYSETUPNAME":
                        // Null or empty values are skipped so existing column values are left
                        // unchanged.
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" AssySetupName='@AssySetupName'");
                        pairForConvert.Add("@AssySetupName", kvp.Value);
                        count++;
                        break;
                    case "CATEGORY":
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" Category='@Category'");
                        pairForConvert.Add("@Category", kvp.Value);
                        count++;
                        break;
                    case "PROCESSTYPE":
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" ProcessType='@ProcessType'");
                        pairForConvert.Add("@ProcessType", kvp.Value);
                        count++;
                        break;
                    // The AMNCTYPE key writes the SelsavikType column.
                    case "AMNCTYPE":
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" SelsavikType='@SelsavikType'");
                        pairForConvert.Add("@SelsavikType", kvp.Value);
                        count++;
                        break;
                    case "SEQUENCEID":
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        // SequenceID can itself be changed. Its placeholder differs from @SeqID in
                        // the WHERE clause, so the old and new values coexist in pairForConvert.
                        sql.Append(" SequenceID='@SequenceID'");
                        pairForConvert.Add("@SequenceID", kvp.Value);
                        count++;
                        break;
                    // ProcessComment has no emptiness check, so an empty comment is still written
                    // over the stored one. It uses an N'...' literal for Unicode.
                    case "PROCESSCOMMENT":
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" ProcessComment=N'@ProcessComment'");
                        pairForConvert.Add("@ProcessComment", kvp.Value);
                        count++;
                        break;
                    case "DATATYPE":
                        if (string.IsNullOrEmpty(kvp.Value)) { break; }
                        if (count > 0) { sql.Append(", "); }
                        sql.Append(" DataType='@DataType'");
                        pairForConvert.Add("@DataType", kvp.Value);
                        count++;
                        break;
                    case "LASERMATERIALNAME":
                        if (!string.IsNullOrEmpty(kvp.Value))
                        {
                            if (count > 0) { sql.Append(", "); }
                            sql.Append(" LaserMaterialName='@LaserMaterialName'");
                            pairForConvert.Add("@LaserMaterialName", kvp.Value);
                            count++;
                        }
                        break;
                }
            }
            // -1 means nothing was recognized or every value was empty; no statement reaches the
            // database, and callers can tell this apart from 0 rows updated.
            if (count < 1) { return -1; }

            // Row key placeholders @CompID, @ProcID and @SeqID are added after the loop, so they
            // never clash with the SET placeholders.
            sql.Append(" WHERE ComponentID='@CompID' AND ProcessID='@ProcID' AND SequenceID='@SeqID'");
            // ComponentIDだけはグローバルIDをはずして登録する
            pairForConvert.Add("@CompID", Fenvilin.VSDD.Components.Component.GetRealId(componentID));
            pairForConvert.Add("@ProcID", processID);
            pairForConvert.Add("@SeqID", sequenceID);

            string sqlString = sql.ToString();
            // All placeholders, SET and WHERE, are substituted in one SqlMake call before
            // execution.
            sqlString = DBHandlingUtil.SqlMake(sqlString, pairForConvert);
            return _accessor.Update(sqlString);
        }


        /// <summary>
        /// アセンブリパス情報を取得する
        /// </summary>        
        /// <param name="componentId">製品ID</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetInstanceNameOfPart(string componentId)
        {
            // Returns instance names paired with PartProcessing process names, restricted to the
            // given component and Category 'Bending'. Both ProcessID and ComponentID must match in
            // the join.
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

            // @ComponentID is unquoted in the SQL because it is passed as a parameter through the
            // accessor's two-argument Select, not text-substituted.
            Dictionary<string, object> sqlKey = new Dictionary<string, object>();

            sqlKey.Add("@ComponentID", componentId);

            return _accessor.Select(sql, sqlKey);
        }

        /// <summary>
        /// Categoryごとの件数を取得
        /// </summary>
        /// <param name="componentId">製品ID</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader getProcessNameCount(string componentId)
        {
            // Counts rows per Category for one component; each result row holds cnt and Category.
            Dictionary<string, object> sqlKey = new Dictionary<string, object>();

            sqlKey.Add("@ComponentID", componentId);

            string sql = @"
SELECT 
    COUNT(*) as cnt
    ,Category
FROM PartProcessing
WHERE
    ComponentID = @ComponentID
GROUP BY Category;";
            return _accessor.Select(sql, sqlKey);
        }

        /// <summary>
        /// アセンブリパス情報を取得する
        /// </summary>        
        /// <param name="stringIdList">製品ID文字列</param>
        /// <returns>VSDDDataReader</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetInstanceNameListOfPart(string stringIdList)
        {
            // Same join and 'Bending' filter as GetInstanceNameOfPart, but for several components
            // in one query.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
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
            //フォーマット処理
            string formatstatement = String.Format(sb.ToString(), stringIdList);
            // String.Format places stringIdList into {0} unchanged, so the caller supplies quoted,
            // comma-separated IDs; e.g. "'A','B'" gives IN ('A','B').
            return _accessor.Select(formatstatement);

        }

        /// <summary>
        /// 溶接プログラム未登録溶接データ削除
        /// </summary>
        /// <param name="componentId">製品ID文字列</param>
        /// <returns>int</returns>
        public int DeleteWithoutWeldingProgram(string componentId)
        {
            // Deletes one component's 'Welding' rows that have no ToolSetup ProgramID, binding
            // @ComponentID as a parameter.
            Dictionary<string, object> sqlKey = new Dictionary<string, object>();

            sqlKey.Add("@ComponentID", componentId);

            // LEFT JOIN on the full key makes TS.ProgramID NULL both when no ToolSetup row matches
            // and when the matching row's ProgramID is NULL; both cases are deleted.
            string updateSql = @"
DELETE PP FROM PartProcessing AS PP
LEFT JOIN ToolSetup AS TS
ON
	 PP.ComponentID=TS.ComponentID
	 AND PP.ProcessID=TS.ProcessID
	 AND PP.SequenceID=TS.SequenceID
WHERE
	PP.ComponentID=@ComponentID
	AND PP.Category='Welding'
	AND TS.ProgramID IS NULL
";
            // The DELETE is executed through the accessor's Update overload that takes a parameter
            // dictionary, and its int result is returned.
            return _accessor.Update(updateSql, sqlKey);
        }
    }
}
