/*
 * Builds SQL Server queries over the Components, Attributes, PartProcessing, ToolSetup and
 * Documents tables and runs each one through the SqlServerAccessor given to the constructor or set
 * through Accessor. Methods that take a Hashtable get their program ID from
 * CreateProgramIdParameter, which binds it as @ProgramId. The list methods generate one numbered
 * placeholder per list item. The Select methods return the open VSDDDataReader and leave disposing
 * it to the caller. The Get methods read what they need inside a using block and return plain
 * values. Per-component attribute values are turned into columns by correlated subqueries keyed on
 * SchemaAttributeNo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using MDBAcc = Fenvilin.VSDD.CommandServer.MDB.Accessor;
using MDBCmnc = Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQL自動生成用クラスです。(SqlServerHandling)
    /// </summary>
    public class SqlServerComponentEstimate:IDbComponentEstimate
    {
        /// <summary>
        /// 接続されたDB情報を保持しているDBアクセサの参照を取得します。<br />
        /// アクセサは外部でインスタンス化されている必要があります。
        /// </summary>
        private MDBAcc.SqlServerAccessor _accessor = null;
        /// <summary>
        /// Exposed as the interface type, but the field stores the concrete SQL Server accessor, so
        /// every query in this class goes through SqlServerAccessor.Select.
        /// </summary>
        public MDBAcc.IDbAccessor Accessor
        {
            get { return _accessor; }
            // The cast throws InvalidCastException if another IDbAccessor implementation is
            // assigned; null passes the cast and is stored as is.
            set { _accessor = (MDBAcc.SqlServerAccessor)value; }
        }

        //  --------------------------------------------------------------
        /// <summary>
        /// コンストラクタ<br />
        /// DBアクセサを渡してください。
        /// </summary>
        public SqlServerComponentEstimate(MDBAcc.SqlServerAccessor acces)
        {
            // There is no null check here, so a null accessor only fails later, when a method
            // calls _accessor.Select.
            _accessor = acces;
        }

//  --------------------------------------------------------------
        /// <summary>
        /// 検索キー文字列による単一テーブルSELECT出力
        /// </summary>
        /// <param name="selKey">検索キー文字列＋SQL文挿入キーワードが格納されているハッシュテーブル</param>
        /// <returns>SELECTクエリ　DataReader</returns>
        public MDBAcc.VSDDDataReader SelectByProgramId(Hashtable selKey)
        {
            // The inner query CC pivots attributes into columns, one scalar subquery per
            // SchemaAttributeNo. Each subquery yields NULL when the attribute row is missing, and
            // SQL Server raises an error if one owner has two rows with the same number. The outer
            // query takes ProcessTimeInSeconds from ToolSetup and MachineName and ProcessType from
            // PartProcessing, not from the pivoted columns. It returns one row per matching
            // ToolSetup row, so a component with several process and sequence steps under the
            // program appears several times.
            const string WHERE =
                "\r\n" +
                "SELECT\r\n" +
                "    CC.ComponentID\r\n" +
                "    ,CC.Name\r\n" +
                "    ,CC.Type\r\n" +
                "    ,CC.ParentID\r\n" +
                "    ,CC.Comment\r\n" +
                "    ,CC.CreationTime\r\n" +
                "    ,CC.UpdateTime\r\n" +
                "    ,CC.Material\r\n" +
                "    ,CC.Thickness\r\n" +
                "    ,CC.MaterialName\r\n" +
                "    ,CC.OpenX\r\n" +
                "    ,CC.OpenY\r\n" +
                "    ,CC.MaterialSizeX\r\n" +
                "    ,CC.MaterialSizeY\r\n" +
                "    ,TS.ProcessTimeInSeconds\r\n" +
                "    ,CC.ProcessStatus\r\n" +
                "    ,CC.LayoutName\r\n" +
                "    ,CC.PunchName\r\n" +
                "    ,CC.DieName\r\n" +
                "    ,CC.SetupNumber\r\n" +
                "    ,CC.DirectModeType\r\n" +
                "    ,CC.Quantity\r\n" +
                "    ,CC.SelsavikType\r\n" +
                "    ,CC.MaterialCode\r\n" +
                "    ,CC.SetupFlg\r\n" +
                "    ,CC.Rotation\r\n" +
                "    ,PP.MachineName\r\n" +
                "    ,PP.ProcessType\r\n" +
                "FROM \r\n" +
                "(\r\n" +
                "	SELECT\r\n" +
                "		AC.ComponentID AS ComponentID\r\n" +
                "		,AC.Name AS Name\r\n" +
                "		,AC.Type AS Type\r\n" +
                "		,AC.ParentID AS ParentID\r\n" +
                "		,AC.Comment AS Comment\r\n" +
                "		,AC.CreationTime AS CreationTime\r\n" +
                "		,AC.LastWriteTime AS UpdateTime\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 7 ) AS MaterialSizeX\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 8 ) AS MaterialSizeY\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 9 ) AS MachineName\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 14 ) AS ProcessTimeInSeconds\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 15 ) AS ProcessStatus\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 16 ) AS LayoutName\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 19 ) AS SetupNumber\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 20 ) AS DirectModeType\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 21 ) AS Quantity\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 22 ) AS SelsavikType\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 23 ) AS ProcessType\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 24 ) AS MaterialCode\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 25 ) AS SetupFlg\r\n" +
                "		,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 26 ) AS Rotation\r\n" +
                "	FROM\r\n" +
                "		Components as AC\r\n" +
                ")\r\n" +
                "AS CC\r\n" +
                "INNER JOIN PartProcessing PP\r\n" +
                "ON CC.ComponentID=PP.ComponentID\r\n" +
                "INNER JOIN ToolSetup TS\r\n" +
                "ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID\r\n" +
                "WHERE TS.ProgramID=@ProgramId\r\n"
            ;

            // With no usable key in selKey the parameter is DBNull, and TS.ProgramID=NULL matches
            // no rows, so an empty reader comes back instead of an exception.
            Dictionary<string, object> paramList = CreateProgramIdParameter(selKey);

            // SELECT実行
            return this._accessor.Select(WHERE, paramList);
        }

        /// <summary>
        /// 検索条件を元に部品情報を取得する
        /// </summary>
        /// <param name="selKey">検索キー文字列</param>
        /// <returns>コンポーネントID</returns>
        public string GetSemComponentIdByProgramId(Hashtable selKey)
        {
             // Stays empty when the query returns no rows, so callers receive string.Empty rather
             // than null for "not found".
             string result = string.Empty;

             // Only the three listed component types qualify. The join is on ComponentID alone, so
             // a component with several ToolSetup rows for the program yields duplicate rows.
             const string query =
                "\r\n" +
                "SELECT\r\n" +
                "	C.ComponentID\r\n" +
                "FROM\r\n" +
                "	Components C\r\n" +
                "	INNER JOIN ToolSetup TS\r\n" +
                "	ON C.ComponentID=TS.ComponentID\r\n" +
                "WHERE\r\n" +
                "	C.Type IN ('SEM','SM', 'MOL')\r\n" +
                "	AND TS.ProgramID=@ProgramId\r\n"
                ;

            Dictionary<string, object> paramList = CreateProgramIdParameter(selKey);

            // SELECT実行
            using (MDBAcc.VSDDDataReader reader = this._accessor.Select(query, paramList))
            {
                // The break makes this read at most one row. The query has no ORDER BY, so when
                // several components match, which one is returned is not fixed.
                while (reader.Read())
                {
                    result = reader.GetString("ComponentID");
                    break;
                }
            }

            return result;
        }

         /// <summary>
        /// 検索条件を元に部品情報を取得する
        /// </summary>
        /// <param name="selKey">検索キー文字列</param>
        /// <returns>コンポーネントID</returns>
        public string GetSddComponentIdByProgramId(Hashtable selKey)
        {
             // Empty string is the "not found" result, as in GetSemComponentIdByProgramId.
             string result = string.Empty;

             // Picks SDD or SDD-B components used by the program that have no counterpart with the
             // same Name on the same MachineName. For an SDD component the counterpart is an SEM
             // component, and for SDD-B it is an SM one. For example, an SDD row "P1" on machine
             // "M1" is dropped if an SEM component "P1" is processed on "M1", and kept if that SEM
             // component exists only on "M2".
             const string query =
                "\r\n" +
                "SELECT\r\n" +
                "	ComS.ComponentID\r\n" +
                "	,ComS.Name\r\n" +
                "	,ComS.Type\r\n" +
                "	,PPS.MachineName\r\n" +
                "FROM\r\n" +
                "	Components ComS\r\n" +
                "	INNER JOIN PartProcessing PPS\r\n" +
                "	ON\r\n" +
                "		ComS.ComponentID=PPS.ComponentID\r\n" +
                "	INNER JOIN ToolSetup TSS\r\n" +
                "	ON\r\n" +
                "		PPS.ComponentID=TSS.ComponentID\r\n" +
                "		AND PPS.ProcessID=TSS.ProcessID\r\n" +
                "		AND PPS.SequenceID=TSS.SequenceID\r\n" +
                "WHERE\r\n" +
                "	TSS.ProgramID=@ProgramId\r\n" +
                "	AND ComS.Type IN ('SDD','SDD-B')\r\n" +
                "	AND NOT EXISTS\r\n" +
                "	(\r\n" +
                "		SELECT 1\r\n" +
                "		FROM Components ComV\r\n" +
                "			INNER JOIN PartProcessing PPV\r\n" +
                "			ON Comv.ComponentID=PPV.ComponentID\r\n" +
                "		WHERE ComV.Name=ComS.Name\r\n" +
                "			AND PPV.MachineName=PPS.MachineName\r\n" +
                "			AND \r\n" +
                "			((ComV.Type='SEM' AND ComS.Type='SDD') OR (ComV.Type='SM' AND ComS.Type='SDD-B'))\r\n" +
                "	)\r\n"
                ;

            Dictionary<string, object> paramList = CreateProgramIdParameter(selKey);

            // SELECT実行
            using (MDBAcc.VSDDDataReader reader = this._accessor.Select(query, paramList))
            {
                // Only the first row is read, without an ORDER BY, so one of several qualifying
                // components is picked arbitrarily.
                while (reader.Read())
                {
                    result = reader.GetString("ComponentID");
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ID, name, type and machine of one component processed under the program, or
        /// null when nothing matches. Unlike the two methods above it applies no Type filter, so
        /// any joined component can be returned.
        /// </summary>
        public IDictionary GetSddComponentInfoByProgramId(Hashtable selKey)
        {
            // Left null when the reader has no rows; callers must check for null before indexing
            // the dictionary.
            Dictionary<string, string> result = null;

            const string query =
                "\r\n" +
                "SELECT\r\n" +
                "	C.ComponentID\r\n" +
                "	,C.Name\r\n" +
                "	,C.Type\r\n" +
                "	,PP.MachineName\r\n" +
                "FROM\r\n" +
                "	Components C\r\n" +
                "	INNER JOIN PartProcessing PP\r\n" +
                "	ON C.ComponentID=PP.ComponentID\r\n" +
                "	INNER JOIN ToolSetup TS\r\n" +
                "	ON PP.ComponentID=TS.ComponentID\r\n" +
                "		AND PP.SequenceID=TS.SequenceID\r\n" +
                "		AND PP.ProcessID=TS.ProcessID\r\n" +
                "WHERE TS.ProgramID=@ProgramId\r\n";

            Dictionary<string, object> paramList = CreateProgramIdParameter(selKey);

            // SELECT実行
            using (MDBAcc.VSDDDataReader reader = this._accessor.Select(query, paramList))
            {
                while (reader.Read())
                {
                    // The dictionary is created only once a row exists, which is what makes the
                    // no-row result null instead of an empty dictionary.
                    result = new Dictionary<string, string>();
                    result["ComponentID"] = reader.GetString("ComponentID");
                    result["Name"] = reader.GetString("Name");
                    result["Type"] = reader.GetString("Type");
                    // GetString is called on every column. How a NULL MachineName is handled
                    // depends on VSDDDataReader, which this class does not check.
                    result["MachineName"] = reader.GetString("MachineName");

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 検索キー文字列によるComponentのレイアウトSELECT出力
        /// </summary>
        /// <param name="componentId">検索用ComponentID</param>
        /// <returns>SELECTクエリ　DataReader</returns>
        public MDBAcc.VSDDDataReader SelectByComponentId(string componentId)
        {
            // Same attribute pivot as the inner query of SelectByProgramId, but for a single
            // component with no PartProcessing or ToolSetup join. MachineName and ProcessType
            // therefore come from the attribute rows here.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT");
            sql.AppendLine("    AC.ComponentID AS ComponentID");
            sql.AppendLine("    ,AC.Name AS Name");
            sql.AppendLine("    ,AC.Type AS Type");
            sql.AppendLine("    ,AC.ParentID AS ParentID");
            sql.AppendLine("    ,AC.Comment AS Comment");
            sql.AppendLine("    ,AC.CreationTime AS CreationTime");
            sql.AppendLine("    ,AC.LastWriteTime AS UpdateTime");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 7 ) AS MaterialSizeX");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 8 ) AS MaterialSizeY");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 9 ) AS MachineName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 14 ) AS ProcessTimeInSeconds");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 15 ) AS ProcessStatus");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 16 ) AS LayoutName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 19 ) AS SetupNumber");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 20 ) AS DirectModeType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 21 ) AS Quantity");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 22 ) AS SelsavikType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 23 ) AS ProcessType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 24 ) AS MaterialCode");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 25 ) AS SetupFlg");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 26 ) AS Rotation");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components as AC");
            // Filtering on ComponentID yields at most one row.
            sql.AppendLine("WHERE AC.ComponentID=@ComponentID");

            // パラメータの定義
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            // The ID is bound as a parameter rather than concatenated into the SQL text.
            paramList.Add("@ComponentID", componentId);

            return this._accessor.Select(sql.ToString(), paramList);
        }

        /// <summary>
        /// 検索キー文字列によるComponentのレイアウトSELECT出力
        /// </summary>
        /// <param name="componentIDList">検索用ComponentIDのリスト</param>
        /// <returns>SELECTクエリ　DataReader</returns>
        public MDBAcc.VSDDDataReader SelectByComponentIDList(List<string> componentIDList)
        {
            // Parameters are added in step with the placeholders written into the IN list below,
            // so names and values always match one to one.
            Dictionary<string, object> paramList = new Dictionary<string, object>();

            // This query reads the attribute-named columns directly from Components, with no
            // Attributes subqueries. LastWriteTime is aliased to UpdateTime to match the column
            // name used by the other component queries.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT");
            sql.AppendLine("    ComponentID");
            sql.AppendLine("    ,Name");
            sql.AppendLine("    ,Type");
            sql.AppendLine("    ,ParentID");
            sql.AppendLine("    ,Comment");
            sql.AppendLine("    ,CreationTime");
            sql.AppendLine("    ,LastWriteTime AS UpdateTime");
            sql.AppendLine("    ,Material");
            sql.AppendLine("    ,Thickness");
            sql.AppendLine("    ,MaterialName");
            sql.AppendLine("    ,OpenX");
            sql.AppendLine("    ,OpenY");
            sql.AppendLine("    ,MaterialSizeX");
            sql.AppendLine("    ,MaterialSizeY");
            sql.AppendLine("    ,MachineName");
            sql.AppendLine("    ,ProcessTimeInSeconds");
            sql.AppendLine("    ,ProcessStatus");
            sql.AppendLine("    ,LayoutName");
            sql.AppendLine("    ,PunchName");
            sql.AppendLine("    ,DieName");
            sql.AppendLine("    ,SetupNumber");
            sql.AppendLine("    ,DirectModeType");
            sql.AppendLine("    ,Quantity");
            sql.AppendLine("    ,SelsavikType");
            sql.AppendLine("    ,ProcessType");
            sql.AppendLine("    ,MaterialCode");
            sql.AppendLine("    ,SetupFlg");
            sql.AppendLine("    ,Rotation");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components");
            sql.Append("WHERE ComponentID IN (");
            // The counter numbers the placeholders and decides where separators go, so no comma is
            // put before the first item.
            int count = 0;
            foreach (string componentId in componentIDList)
            {
                if (count != 0)
                {
                    sql.Append(", ");
                }
                // For the list {"A", "B"} the clause becomes "WHERE ComponentID IN (@componentID0,
                // @componentID1)", with @componentID0 = "A" and @componentID1 = "B".
                sql.Append("@componentID");
                sql.Append(count);
                // If the list holds the same ID twice, it gets two placeholders with different
                // names, so Add does not throw. The duplicate only repeats a value inside the IN
                // list.
                paramList.Add(string.Format("@componentID{0}", count), componentId);
                count++;
            }
            sql.Append(")");

            return this._accessor.Select(sql.ToString(), paramList);
        }

        /// <summary>
        /// 検索キー文字列によるComponentのレイアウトSELECT出力
        /// </summary>
        /// <param name="programIDList">検索用ProgramIDのリスト</param>
        /// <returns>SELECTクエリ　DataReader</returns>
        public MDBAcc.VSDDDataReader SelectByProgramIdList(List<string> programIDList)
        {
            // Filled in the loop below with one entry per program ID.
            Dictionary<string, object> paramList = new Dictionary<string, object>();

            // The query text ends with an open "IN(" that the loop below completes. Unlike
            // SelectByProgramId, the columns come straight from Components, LastWriteTime keeps
            // its own name instead of UpdateTime, and ProgramID is returned so rows can be grouped
            // per program.
            string query =
              @"
               SELECT
                   TS.ProgramID
                   ,CC.ComponentID
                   ,CC.Name
                   ,CC.Type
                   ,CC.ParentID
                   ,CC.Comment
                   ,CC.CreationTime
                   ,CC.LastWriteTime
                   ,CC.Material
                   ,CC.Thickness
                   ,CC.MaterialName
                   ,CC.OpenX
                   ,CC.OpenY
                   ,CC.MaterialSizeX
                   ,CC.MaterialSizeY
                   ,TS.ProcessTimeInSeconds
                   ,CC.ProcessStatus
                   ,CC.LayoutName
                   ,CC.PunchName
                   ,CC.DieName
                   ,CC.SetupNumber
                   ,CC.DirectModeType
                   ,CC.Quantity
                   ,CC.SelsavikType
                   ,CC.MaterialCode
                   ,CC.SetupFlg
                   ,CC.Rotation
                   ,PP.MachineName
                   ,PP.ProcessType
               FROM 
               (
                   Components AS CC
                   INNER JOIN PartProcessing AS PP
                   ON CC.ComponentID=PP.ComponentID
               )
               INNER JOIN ToolSetup TS
               ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID
               WHERE TS.ProgramID IN(";

            StringBuilder sql = new StringBuilder();
            sql.Append(query);
            // Numbering works as in SelectByComponentIDList: index 0 gets no leading comma.
            int count = 0;
            foreach (string processId in programIDList)
            {
                if (count != 0)
                {
                    sql.Append(", ");
                }
                // The placeholders reuse the @componentID prefix even though they carry program
                // IDs. The prefix only has to match the keys added to paramList two lines below.
                sql.Append("@componentID");
                sql.Append(count);
                paramList.Add(string.Format("@componentID{0}", count), processId);
                count++;
            }
            // Closes the IN list begun at the end of the query text.
            sql.Append(")");

            return this._accessor.Select(sql.ToString(), paramList);
        }

        /// <summary>
        /// 指定SQL文から、プログラムIDを抽出する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="suffix">拡張子</param>
        /// <returns>プログラムIDのリスト</returns>
        public List<string> GetProgramIDByCompIdAndFileType(string componentId, string suffix)
        {
            // Lists the programs of one component that own a document whose Name ends with the
            // given suffix, newest document first.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT");
            sql.AppendLine("    ProgramID");
            sql.AppendLine("FROM");
            sql.AppendLine("    ToolSetup AS TS");
            // Documents are tied to programs through OwnerID. A program with several matching
            // documents appears once per document, so the list can contain duplicates.
            sql.AppendLine("    INNER JOIN Documents AS DC ON TS.ProgramID = DC.OwnerID");
            sql.AppendLine("WHERE");
            sql.AppendLine("    TS.ComponentID = @ComponentID");
            sql.AppendLine("AND");
            sql.AppendLine("    DC.Name LIKE @Name");
            // Sorting by the document's LastWriteTime in descending order puts the program with
            // the most recently written matching document first.
            sql.AppendLine("ORDER BY");
            sql.AppendLine("    DC.LastWriteTime DESC");

            Dictionary<string, object> paramList = new Dictionary<string, object>();
            paramList.Add("@ComponentID", componentId);
            // The leading % turns the match into "ends with". For example, a suffix of ".xml"
            // gives the pattern "%.xml". A % or _ inside the suffix also acts as a LIKE wildcard.
            paramList.Add("@Name", string.Format("%{0}", suffix));

            string query = sql.ToString();
            // The list is created lazily on the first row, so callers get null, not an empty list,
            // when nothing matches.
            List<string> result = null;
            using (MDBAcc.VSDDDataReader dReader = this._accessor.Select(query, paramList))
            {
                while (dReader.Read())
                {
                    if (result == null)
                    {
                        result = new List<string>();
                    }

                    result.Add(dReader.GetString("ProgramID"));
                }
            }
            // Either null or a list with at least one program ID.
            return result;
        }

        /// <summary>
        /// 検索キーからProgramIdのパラメータを作成する
        /// </summary>
        /// <param name="selKey">検索キー文字列</param>
        /// <returns>パラメータ</returns>
        private static Dictionary<string, object> CreateProgramIdParameter(Hashtable selKey)
        {
            // A null selKey, or one without either key, leaves value null; this becomes DBNull
            // below.
            object value = null;
            if (selKey != null)
            {
                // The key "@ProgramId" is checked first and "ProgramId" only as a fallback. A
                // stored null under the first key also falls through to the second.
                value = selKey["@ProgramId"] ?? selKey["ProgramId"];
            }

            Dictionary<string, object> paramList = new Dictionary<string, object>();
            // DBNull.Value stands in for a missing ID, because a parameter needs a value. The
            // ProgramID comparisons in the queries then match no rows.
            paramList.Add("@ProgramId", value ?? DBNull.Value);
            return paramList;
        }
    }
}
