/*
 * Builds SQL text for the ProcessInstance table and runs it through the MdbAccessor held in
 * _accessor. Some queries also join PartProcessing, ToolSetup, Components, TubeInfo and the folder
 * and component path tables. Query text is assembled in three ways: bound parameters collected in
 * a Dictionary, quoted '@Name' tokens passed with a Hashtable through DBHandlingUtil.SqlMake, and
 * caller text or values written straight into the SQL. The accessor must be set, through the
 * constructor or the Accessor property, before any method runs, because no method checks it.
 * HasMergdUnfold and DeleteWithoutWeldingProgram dispose their own readers, while every other
 * Select result goes back to the caller still open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;


using Fenvilin.VSDD.ZipItemArchiver;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// MDBのプロセスインスタンスに関する操作を行うクラスのクラス。
    /// </summary>
    public class MdbProcessInstance : IDbProcessInstance
    {
        #region メンバ

        /// <summary>
        /// Every query and delete in this class goes through this one accessor, and it stays null
        /// until the constructor or the setter assigns it.
        /// </summary>
        private MdbAccessor _accessor = null;
        // データベースアクセサクラスのアクセッサ
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The setter casts, so an IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException here, while null passes the cast and stays null.
            set { _accessor = (MdbAccessor)value; }
        }

        #endregion

        // コンストラクタ
        /// <summary>
        /// MDBアクセス情報を格納したMdbAccessor型オブジェクトを引数には取り、
        /// このクラスをインスタンス化します。
        /// </summary>
        /// <param name="accessor">MDBアクセス情報を格納したMdbAccessor型オブジェクト</param>
        public MdbProcessInstance(MdbAccessor accessor)
        {
            // There is no null check here, so a null accessor only fails as a
            // NullReferenceException on the first query.
            this._accessor = accessor;
        }

        // Delete対応
        /// <summary>
        /// componentIdsに指定された複数のコンポーネントIDに紐づく
        /// プロセスインスタンスを削除する
        /// </summary>
        /// <param name="componentIds">プロセスインスタンス削除対象のコンポーネントIDのリスト</param>
        /// <param name="withoutRobot">ロボット曲げを除くならtrue。そうでない場合はfalse</param>
        /// <param name="notLoadWeldProgramFromSem">SEMから溶接プログラムを取得しないならtrue。そうでない場合はfalse</param>
        /// <returns>削除したレコードの数。</returns>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            // The statement is DELETE ... WHERE ComponentID IN (list), optionally followed by one
            // or two AND NOT (ProcessID IN subquery) filters, and it returns the accessor's count
            // of deleted rows.
            StringBuilder sb = new StringBuilder();
            
            sb.Append(@"
DELETE FROM ProcessInstance
WHERE ComponentID IN (");
            // DBHandlingUtil.createQueryIn turns the list into the text between the parentheses,
            // and the list is not checked for null or emptiness before this call.
            string strIn = DBHandlingUtil.createQueryIn(componentIds);
            sb.Append(strIn);
            sb.Append(")");

            // 指定があれば、ロボット曲げを除く
            if (withoutRobot)
            {
                // ロボット曲げの除外は、ロボット曲げのプロセス指定が
                // あるのかないのか調べて、対象を除外する。

                sb.Append(@" AND 
    NOT
    (
        ProcessInstance.ProcessID IN
        (
            SELECT
                PartProcessing.ProcessID
            FROM
                PartProcessing
            WHERE
                PartProcessing.ProcessType = 'RobotBending'
        )
    )
");
            }

            // 指定があれば、溶接のプロセスを除く
            if (notLoadWeldProgramFromSem)
            {
                // Both filters test only ProcessID against PartProcessing, not the ComponentID
                // pair. With both flags true, a row is deleted only if its ProcessID appears in
                // neither the RobotBending subquery nor the Welding subquery.
                sb.Append(@" 
AND NOT
(
	ProcessInstance.ProcessID IN
	(
		SELECT
		PartProcessing.ProcessID
		FROM
		PartProcessing
		WHERE
		PartProcessing.Category = 'Welding'
	)
)
                ");
            }



            string sql = sb.ToString();

            return _accessor.Delete(sql);
        }

        // Delete対応
        /// <summary>
        /// 指定されたフォルダ以下のコンポーネントのプロセスインスタンスを削除する
        /// </summary>
        /// <param name="dbKey">String型の検索キーをKeyとして､Object型の置換え対象値をValueとして持つHashtable</param>
        /// <returns>削除したレコードの数。</returns>
        public int DeleteForProcessInstanceFolder( Hashtable dbKey )
        {
            // 親フォルダー配下コンポーネント／プロセスインスタンス削除SQL
            string sql = @"
delete from ProcessInstance where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";
            
            // 指定されたフォルダ名でSQL文を完成させます。
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            // The subquery starts from components whose ParentID is a FolderPaths leaf of the
            // folder and follows ComponentPaths to their leaves at Hop > 0. Those starting
            // components are therefore not matched themselves, only the components below them. The
            // quoted '@folderId' token gets its value through SqlMake from dbKey.
            return this._accessor.Delete(sql);
        }


        // Delete対応
        /// <summary>
        /// 指定されたフォルダ直下のコンポーネントのプロセスインスタンスを削除する
        /// </summary>
        /// <param name="dbKey">String型の検索キーをKeyとして､Object型の置換え対象値をValueとして持つHashtable</param>
        /// <returns>削除したレコードの数。</returns>
        public int DeleteForProcessInstanceFolderTop(Hashtable dbKey)
        {
            // ルートフォルダー配下アイテムー／プロセスインスタンス削除SQL
            string sql = @"
delete from ProcessInstance where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";

            // 指定されたフォルダ名でSQL文を完成させます。
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            // Unlike the query above, this one matches only the components whose ParentID is a
            // FolderPaths leaf of the folder, with no ComponentPaths step below them.
            return this._accessor.Delete(sql);
        }


        #region データ取得

        /// <summary>
        /// 指定されたコンポーネントIDのツールセットプログラムIDを探す。
        /// </summary>
        /// <param name="listComponentID">ツールセットプログラムで取得するコンポーネントID</param>
        /// <returns>指定されたコンポーネントID、ツールセットプログラム情報を返します。</returns>
        public VSDDDataReader GetToolSetupProgramIDs(List<string> listComponentID)
        {
            // A null list is rejected here, but an empty list is allowed through (see the scond
            // check below).
            if (listComponentID == null)
            {
                throw new System.ArgumentNullException("listComponentID");
            }

            // The join conditions in the WHERE clause act as inner joins on ComponentID, ProcessID
            // and SequenceID. Only process instances that have both a PartProcessing row and a
            // ToolSetup row come back.
            StringBuilder sql = new StringBuilder();

            sql.Append(@"
SELECT
    ToolSetup.ComponentID,
    ToolSetup.ProcessID,
    ProcessInstance.InstanceName,
    PartProcessing.Category,
    PartProcessing.ProcessName,
    PartProcessing.MachineName,
    PartProcessing.AssySetupName,
    ToolSetup.NodeName,
    ToolSetup.LayoutName,
    ToolSetup.ProgramName,
    ToolSetup.Line,
    ToolSetup.ProgramID,
    ToolSetup.ProcessStatus,
    ToolSetup.ProgramDisabled,
    ToolSetup.ProgramStatus
FROM 
    ProcessInstance, PartProcessing, ToolSetup 
WHERE 
    ProcessInstance.ComponentID = PartProcessing.ComponentID AND
    ProcessInstance.ProcessID = PartProcessing.ProcessID AND
    PartProcessing.ComponentID = ToolSetup.ComponentID AND
    PartProcessing.ProcessID = ToolSetup.ProcessID AND
    PartProcessing.SequenceID = ToolSetup.SequenceID");

            StringBuilder scond = new StringBuilder();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int count = 0;
            // Each ID becomes its own bound parameter, and the parameters are ORed inside one
            // group. For the IDs "X" and "Y" this yields " AND ( ToolSetup.ComponentID =
            // @ComponentId0_ OR ToolSetup.ComponentID = @ComponentId1_)".
            foreach (string key in listComponentID)
            {
                if (0 == count)
                {
                    scond.Append(" AND (");
                }
                else
                {
                    scond.Append(" OR");
                }
                string paramName = String.Format("@ComponentId{0}_", count);
                scond.Append(String.Format(" ToolSetup.ComponentID = {0}", paramName));
                parameters.Add(paramName, key);
                count++;
            }
            // For an empty list scond stays empty, so no component filter is added and every
            // joined row in the database is returned.
            if (scond.Length > 0)
            {
                scond.Append(")");
            }

            sql.Append(scond.ToString());
     
            return this._accessor.Select(sql.ToString(), parameters);
        }



        /// <summary>
        /// ComponentIDを指定して,InstanceNameのリストを取得する
        /// </summary>
        /// <param name="componentID">ComponentID</param>
        /// <returns>InstanceNameリストを含んだVSDDDataReader</returns>
        public VSDDDataReader GetInstanceNames(string componentID)
        {
            string sql = @"
SELECT 
    InstanceName,
    CurrentInstanceFlg,
    ProcessID
FROM 
    ProcessInstance 
WHERE 
    ProcessInstance.ComponentID = @ComponentId
";
            // The ID is bound as a parameter rather than spliced into the text. The result holds
            // every instance of the component together with its CurrentInstanceFlg, so the caller
            // can pick out the current instance.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentID);

            return this._accessor.Select(sql, parameters);
        }

        /// <summary>
        /// FindNameで検索条件を指定して、指定したテーブル内容を複数行返します。
        /// </summary>
        /// <param name="selKey">検索用Hashtableのキー</param>
        /// <returns>指定したテーブルを複数行、格納しているアクセッサのInstance</returns>
        public VSDDDataReader Select(Hashtable selKey)
        {
            // The quoted '@ComponentID' and '@ProcessID' tokens get their values through SqlMake
            // from selKey before the query runs.
            string sql = @"
SELECT 
    ComponentID, 
    ProcessID, 
    InstanceName, 
    InstanceComment, 
    MergedUnfold, 
    SizeX, 
    SizeY, 
    LineCount, 
    FormingUp, 
    FormingDown, 
    ExtUp, 
    ExtDown, 
    AvoidBendDeformation, 
    Quality, 
    Specification, 
    Rotation, 
    ThreeZT
FROM ProcessInstance
WHERE ComponentID = '@ComponentID' AND
      ProcessID  = '@ProcessID'";

            // リストに置換①
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Select(sql);
        }

        #endregion

        /// <summary>
        /// 指定された情報を使用して、DBプロセスインスタンスデータ登録を行います。
        /// </summary>
        /// <param name="values">insert文</param>
        /// <returns>登録した行数</returns>
        public int Insert(Dictionary<string, Object> values)
        {

            // Column names and values are built in one pass over the dictionary, so each value
            // stays in the same position as its column.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            
            // リストから値を取り出して、SQLが呼ぶような値を生成します。
            StringBuilder insSql = new StringBuilder();
            insSql.Append("INSERT INTO ProcessInstance ");
            insSql.Append("(");

            // insert :  (NAME1, NAME2", ...

            StringBuilder insValueSql = new StringBuilder();
            // A comma goes before every pair except the first, in both lists at once.
            int no = 0;
            foreach (KeyValuePair<string, Object> pair in values)
            {
                if (no > 0)
                {
                    insSql.Append(",");
                    insValueSql.Append(",");
                }

                no++;

                if (pair.Value is string)
                {
                    // The key is compared after ToLower, so "ComponentID" or "componentId" both
                    // match. The value is then mapped through Component.GetRealId before it is
                    // quoted.
                    if( pair.Key.ToLower().Equals("componentid") )
                    {
                        insSql.Append(string.Format("{0}", pair.Key));

                        string comId = Component.GetRealId((String)pair.Value);
                        // シングルクォートは２重にしないととDBが壊れる！
                        comId = comId.Replace("'", "''");
                        // Double quotes are doubled in the same way as single quotes before the
                        // value is wrapped in single quotes.
                        comId = comId.Replace("\"", "\"\"");
                        insValueSql.Append(string.Format("'{0}'", comId));
                    }
                    else
                    {
                        insSql.Append(string.Format("{0}", pair.Key));

                        String str = (String)pair.Value;
                        // シングルクォートは２重にしないととDBが壊れる！
                        str = str.Replace("'", "''");
                        str = str.Replace("\"", "\"\"");
                        insValueSql.Append(string.Format("'{0}'", str));
                    }
                }
                else if (pair.Value is double)
                {
                    insSql.Append(string.Format("{0}", pair.Key));

                    // Invariant culture keeps a period as the decimal separator, so 1.5 is always
                    // written as 1.5 and never as 1,5 whatever the thread culture is.
                    insValueSql.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", pair.Value));
                }
                else if (pair.Value is long)
                {
                    insSql.Append(string.Format("{0}", pair.Key));

                    // Only a boxed long reaches this branch. An int, float, decimal, bool or
                    // DateTime value falls to the else branch and throws, so a value of 3 must be
                    // passed as 3L.
                    insValueSql.Append(string.Format("{0}", pair.Value));
                }
                else if (pair.Value == null)
                {
                    insSql.Append(string.Format("{0}", pair.Key));

                    // Null is written as the unquoted SQL keyword NULL, so the column receives a
                    // database null rather than the text "NULL".
                    insValueSql.Append(string.Format("{0}", "NULL"));
                }
                else
                {
                    // A value of an unsupported type throws before anything is executed, so no
                    // partial insert happens. Keys are always written into the SQL as given,
                    // without quoting.
                    throw new ArgumentException(
                        string.Format("insert value {0}/{1} is invalid.", pair.Key, pair.Value));
                }
            }

            insSql.Append(@"
) 
VALUES 
(");
            insSql.Append(insValueSql.ToString());
            insSql.Append(")");

            String sql = insSql.ToString();

            // The accessor's result is returned as the number of rows inserted.
            return this._accessor.Insert(sql);
        }

        /// <summary>
        /// 指定された情報を使用して、プロセスインスタンスデータ削除を行う。
        /// </summary>
        /// <param name="cond">プロセスインスタンス検索条件</param>
        /// <returns>削除された行数</returns>
        public int Delete(PISearchCondition cond)
        {
            StringBuilder delSql = new StringBuilder();
            delSql.Append("DELETE FROM ProcessInstance ");
            // " WHERE " is seven characters long, which matches the seven characters trimmed
            // below.
            delSql.Append(" WHERE ");

            Dictionary<string, string> receiveTableName
                = new Dictionary<string, string>();
            receiveTableName["ProcessInstance"] = "ProcessInstance";
            // The parser receives delSql and the table-name map by ref, and a return below 1 is
            // read as no condition having been written. The trailing " WHERE " is then cut off,
            // and the resulting DELETE without a WHERE removes every ProcessInstance row.
            if (ParsePICondition.parsePICondition(
                cond, ref receiveTableName, ref delSql) < 1)
            {
                // WHEREの部分を削除する
                delSql.Length -= 7;
            }

            // 実行
            string sql = delSql.ToString();
            return _accessor.Delete(sql);
        }
        /// <summary>
        /// ComponentIDとInstanceNameを指定して、ProcessIDのリストを取得する
        /// </summary>
        /// <param name="selKey">Hashtableのキー</param>
        /// <returns>取得したデータベースの読取ポイントを含むデータリーダ型オブジェクト</returns>
        public VSDDDataReader GetPIProcessID(Hashtable selKey)
        {



            string sql = @"
SELECT ProcessID
FROM ProcessInstance
WHERE ComponentID = '@ComponentID' 
AND InstanceName = '@InstanceName'";

            // SqlMake fills the quoted '@ComponentID' and '@InstanceName' tokens from selKey, so
            // each value ends up between single quotes in the query.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        // ユーザアイテムプロパティからコンポーネントＩＤを指定して、コンポーネントに紐付いているプロセスインスタンスデータを
        //   ProcessInstance CSVフォーマットで出力するためのデータを取得する  2010.5.24
        /// <summary>
        /// ユーザアイテムプロパティからコンポーネントＩＤを指定して、コンポーネントに紐付いているプロセスインスタンスデータを
        ///   ProcessInstance CSVフォーマットで出力するためのデータを取得する
        /// </summary>
        /// <param name="selKey">String型の検索キーをKeyとして､Object型の置換え対象値をValueとして持つHashtable</param>
        /// <returns>取得したデータベースの読取ポイントを含むデータリーダ型オブジェクト</returns>
        public VSDDDataReader fillComponentWithProcessInstancesCsv(Hashtable selKey)
        {
            // The Welding filter sits in the LEFT JOIN's ON clause rather than in WHERE, so every
            // process instance is kept. Welding is '1' when a welding PartProcessing row matches
            // and '' otherwise. The unquoted [@ComponentID] token inside IN () is filled through
            // SqlMake from selKey.
            string sql = @"
SELECT 
     PI.ComponentID as ComponentID
    ,PI.ProcessID as ProcessID
    ,PI.InstanceName as InstanceName
    ,PI.InstanceComment as InstanceComment
    ,PI.MergedUnfold as MergedUnfold
    ,PI.SizeX as SizeX
    ,PI.SizeY as SizeY
    ,PI.LineCount as LineCount
    ,PI.FormingUp as FormingUp
    ,PI.FormingDown as FormingDown
    ,PI.ExtUp as ExtUp
    ,PI.ExtDown as ExtDown
    ,PI.AvoidBendDeformation as AvoidBendDeformation
    ,PI.Quality as Quality
    ,PI.Specification as Specification
    ,PI.Rotation as Rotation
    ,PI.ThreeZT as ThreeZT
    ,PI.CurrentInstanceFlg as CurrentInstanceFlg
    ,IIF((PP.ProcessID Is Null), '', '1') as Welding
FROM  
    ProcessInstance as PI
LEFT JOIN 
    PartProcessing PP ON (PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID AND PP.Category='Welding')
WHERE  
    PI.ComponentID IN ( [@ComponentID] )
ORDER BY 
     PI.ComponentID, PI.ProcessID ;";
            // The rows come back ordered by ComponentID and then ProcessID.
            sql = DBHandlingUtil.SqlMake( sql, selKey );
            return this._accessor.Select( sql );
        }


        /// <summary>
        /// コンポーネントIDを指定して、プログラムリストを生成する
        /// </summary>
        /// <param name="componentID">コンポーネントID</param>
        /// <returns>プログラムリストに情報を含みデータベースの読取ポイントを含むデータリーダ型オブジェクト</returns>
        public VSDDDataReader GetProgramList(string componentID)
        {
            // The query starts from Components and left-joins outward, nesting the joins in
            // parentheses as Access SQL requires. The WHERE keeps the component only when it has a
            // process instance or a TubeInfo row, so a tube-only component gives one row with null
            // PI, PP and TS columns.
            string sql = @"
SELECT
	CP.ComponentID
    ,CP.ApplicationVersion
	,PI.Quality
	,PI.Specification
	,PI.Rotation
	,PI.ThreeZT
	,PI.InstanceName
	,PI.InstanceComment
	,PI.MergedUnfold
	,PI.SizeX
	,PI.SizeY
	,PI.LineCount
	,PI.FormingUp
	,PI.FormingDown
	,PI.ExtUp
	,PI.ExtDown
	,PI.AvoidBendDeformation
	,PP.Category
	,PP.ProcessName
	,PP.ProcessComment
	,PP.DataType
	,PP.MachineName
	,PP.ProcessType
	,PP.LaserMaterialName
	,TS.ProcessTimeInSeconds
	,TS.CreationTime
	,TS.UpdateTime
	,TS.NodeName
	,TS.ProgramName
	,TS.LayoutName
	,TS.IsMultiToolSetups
	,TS.Generator
	,TS.ProgramID
    ,IIF((PP.Category = 'Welding'), '1', '') as Welding
    ,CP.FastenerTotal
	,PP.AssySetupName
	,PI.CurrentInstanceFlg
    ,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName
   	,TS.AssignmentAngle
	,TS.SetupNumber
	,TS.PunchName
	,TS.DieName
	,TS.SetupFlg
    ,IIF((TS.ProgramStatus IS NULL), '1', TS.ProgramStatus) AS ProgramStatus
    ,PP.SelsavikType
    ,TS.Line
    ,TS.Obverse
    ,TS.RotationAngle
    ,IIF((TS.ProgramDisabled IS NULL), '0', TS.ProgramDisabled) AS ProgramDisabled
	,TS.ProgramComment
	,TS.ProcessStatus
    ,TI.PipeType
    ,TI.PipeLength
    ,TI.PipeWidth
    ,TI.PipeHeight
    ,TI.PipeR1
    ,TI.PipeR2
    ,TI.CadType
    ,TI.IsInner
    ,TI.IsAttribute
    ,TI.UseAttribute
    ,TI.EnableRotate
    ,TI.EnableFlip
    ,TI.IsSeamLine
	,PP.SequenceID
FROM
    (((Components CP
       LEFT JOIN ProcessInstance PI ON CP.ComponentID=PI.ComponentID)
       LEFT JOIN PartProcessing PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID)
       LEFT JOIN ToolSetup TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID) 
       LEFT JOIN TubeInfo TI ON CP.ComponentID=TI.ComponentID 
WHERE
CP.ComponentID = @ComponentId AND ((PI.ComponentID IS NOT NULL) OR (TI.ComponentID IS NOT NULL))
";


            // The derived columns work as follows: AssignmentName is TS.NodeName only for Blanking
            // when NodeName is not '000' and NULL otherwise, a null ProgramStatus becomes '1', and
            // a null ProgramDisabled becomes '0'.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentID);
            return _accessor.Select(sql, parameters);
        }

        /// <summary>
        /// PISearchConditionsを使用して、SELECT文を発行する。
        /// </summary>
        /// <param name="rootCond">プロセスインスタンス検索条件</param>
        /// <returns>プログラムリストを返す。</returns>
        public VSDDDataReader GetProgramList(PISearchConditionRoot rootCond)
        {
            StringBuilder sb = new StringBuilder();

            // The instance-to-process and instance-to-component joins are inner joins, so
            // instances without a PartProcessing or Components row are dropped. ToolSetup is
            // left-joined, and the text ends in WHERE, waiting for the clauses built below.
            sb.Append(@"
SELECT
	PI.ComponentID
	,PI.ProcessID
	,PI.InstanceName
	,PI.InstanceComment
	,PI.MergedUnfold
	,PI.SizeX
	,PI.SizeY
	,PI.LineCount
	,PI.FormingUp
	,PI.FormingDown
	,PI.ExtUp
	,PI.ExtDown
	,PI.AvoidBendDeformation
	,PI.Quality
	,PI.Specification
	,PI.Rotation
	,PI.ThreeZT
	,PI.CurrentInstanceFlg
	,PP.SequenceID
	,PP.Category
	,PP.ProcessComment
	,PP.MachineName
	,PP.ProcessType
	,PP.ProcessName
	,PP.AssySetupName
	,PP.DataType
	,PP.LaserMaterialName
    ,IIF((PP.Category = 'Welding'), '1', '') as Welding
	,TS.NodeName
	,TS.ProcessTimeInSeconds
	,TS.Generator
	,TS.IsMultiToolSetups
	,TS.LayoutName
	,TS.ProgramName
	,TS.CreationTime
	,TS.UpdateTime
	,TS.ProcessStatus
	,TS.ProgramID
	,TS.PunchName
	,TS.DieName
	,TS.SetupNumber
	,TS.MaterialSizeX
	,TS.MaterialSizeY
	,TS.ProgramComment
	,TS.MaterialName
	,TS.AssignmentAngle
	,TS.SetupFlg
    ,TS.Line
    ,TS.Obverse
    ,TS.RotationAngle
    ,IIF((TS.ProgramDisabled IS NULL), '0', TS.ProgramDisabled) AS ProgramDisabled
    ,TS.ProgramComment
    ,IIF((TS.ProgramStatus IS NULL), '1', TS.ProgramStatus) AS ProgramStatus
    ,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName
    ,CP.FastenerTotal
FROM
	((
		ProcessInstance PI INNER JOIN PartProcessing PP
			ON 
				PI.ComponentID = PP.ComponentID
				AND PI.ProcessID = PP.ProcessID
	)
    INNER JOIN Components CP ON CP.ComponentID=PI.ComponentID)
	LEFT JOIN ToolSetup TS
		ON
			PP.ComponentID = TS.ComponentID
			AND PP.ProcessID = TS.ProcessID
			AND PP.SequenceID = TS.SequenceID
WHERE
");

            string tmp = string.Empty;
            string machineTmp = string.Empty;
            string categoryTmp = string.Empty;
            List<string> tables = new List<string>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Parameter names are numbered from parameters.Count, so they stay unique across
            // condition kinds. A component, a category and a machine condition become @Cond0_,
            // @Cond1_ and @Cond2_. Conditions of any other type add nothing.
            foreach (PISearchCondition cond in rootCond.Conditions)
            {
                if (cond is PIComponentIDCondition)
                {//コンポーネントID
                    string comId
                        = Component.GetRealId( ((PIComponentIDCondition)cond).Value );
                    string paramName = String.Format("@Cond{0}_", parameters.Count);
                    tmp = " PI.ComponentID = {0}";
                    tmp = String.Format(tmp, paramName);
                    parameters.Add(paramName, comId);
                    tables.Add(tmp);
                }
                if (cond is PICategoryCondition)
                {//カテゴリ
                    PICategoryCondition temp = ((PICategoryCondition)cond);
                    string paramName = String.Format("@Cond{0}_", parameters.Count);
                    categoryTmp = " PP.Category = {0}";
                    categoryTmp = String.Format(categoryTmp
                                                , paramName);
                    parameters.Add(paramName, temp.Value);
                    tables.Add(categoryTmp);
                }
                if (cond is PIMachineNameCondition)
                {//設備名
                    PIMachineNameCondition temp = ((PIMachineNameCondition)cond);
                    string paramName = String.Format("@Cond{0}_", parameters.Count);
                    machineTmp = " PP.MachineName = {0}";
                    machineTmp = String.Format(machineTmp
                                                , paramName);
                    parameters.Add(paramName, temp.Value);
                    tables.Add(machineTmp);
                }
            }

            // The clauses are joined with AND, so a row must satisfy every recognised condition.
            // At least one recognised condition is needed to complete the WHERE.
            int count = 0;
            foreach (string value in tables)
            {
                if (0 != count)
                {
                    sb.Append(" AND");
                }
                sb.Append(value);
                count++;
            }

            string sql = sb.ToString();
            return this._accessor.Select(sql, parameters);
        }

        /// <summary>
        /// 指定されたコンポーネントＩＤ・プロセスＩＤで削除する
        /// </summary>
        /// <param name="dbKey">String型の検索キーをKeyとして､Object型の置換え対象値をValueとして持つHashtable</param>
        /// <returns>削除したレコードの数</returns>
        public int DeleteByCmpntIdPrcsId(Hashtable dbKey)
        {
            string sql = @"
DELETE
FROM ProcessInstance
WHERE 
ComponentID = '@ComponentID'
AND ProcessID = '@ProcessID'";

            // SqlMake fills the quoted '@ComponentID' and '@ProcessID' tokens from dbKey before
            // the delete runs.
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// 設備名が指定された曲げ加工のプロセスIDを取得する
        /// </summary>
        /// <param name="ids">IN句に指定するコンポーネントIDの一覧</param>
        /// <returns>プロセスID情報を含んだVSDDDataReader</returns>
        public VSDDDataReader GetProcessIdDisableOnlyPartTarget(string ids)
        {
            // ids is written verbatim into IN (...), so the caller must pass an already formatted
            // list. Because the WHERE tests PP columns, only instances with a matching
            // PartProcessing row remain, and DISTINCT collapses a ProcessID shared by several
            // components into one row.
            string sql = string.Format(@"
SELECT DISTINCT(PI.ProcessID)
FROM ProcessInstance PI
	LEFT JOIN PartProcessing PP
		ON
		(
			PI.ComponentID=PP.ComponentID
			AND PI.ProcessID=PP.ProcessID
		)
WHERE PP.Category='Bending'
	AND (PP.MachineName IS NOT NULL AND PP.MachineName<>'')
	AND PP.ComponentID IN ({0}
)
", ids);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// コンポーネントごとのインスタンス名の一覧を取得する
        /// </summary>
        /// <param name="componentIds">IN句に指定するコンポーネントIDの一覧</param>
        /// <returns>インスタンス情報を含んだVSDDDataReader</returns>
        public VSDDDataReader GetInstanceNameList(string componentIds)
        {
            // componentIds is inserted unchanged into IN (). DISTINCT gives one row per component
            // and instance name pair, even when that pair has several process IDs.
            string sql = string.Format(@"
SELECT DISTINCT 
    PI.ComponentID,
    PI.InstanceName
FROM
    ProcessInstance PI

WHERE 
	PI.ComponentID IN ({0})
", componentIds);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Setupビューで利用。
        /// インスタンス情報を参照し、展開済みかどうか返す。
        /// </summary>
        /// <param name="id">調査対象ComponentID</param>
        /// <returns>展開済みならtrue</returns>
        public bool HasMergdUnfold(string id)
        {
            // MergedUnfoldがあるかどうか調べる
            string sql = @"
SELECT
    *
FROM
	PROCESSINSTANCE AS PI 
WHERE
    PI.ComponentID=@ComponentId
	AND PI.CurrentInstanceFlg = '1' 
    AND PI.MergedUnfold = '1'
";
            // The query matches only rows where both CurrentInstanceFlg and MergedUnfold are '1'
            // as text, and the method looks only at whether a first row exists.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", id);
            // The using block disposes the reader on the early return as well.
            using (VSDDDataReader reader = _accessor.Select(sql, parameters))
            {
                if (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 指定されたコンポーネントに溶接プログラムがない分を
        /// 削除する。
        /// </summary>
        /// <param name="componentId">コンポーネントＩＤ</param>
        /// <returns>削除した行数</returns>
        public int DeleteWithoutWeldingProgram(string componentId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentId);

            // Only components of Type 'NONSM' are considered. PP.SequenceID IS NULL after the LEFT
            // JOIN picks out instances that have no PartProcessing row at all.
            string sql = @"
SELECT
    C.ComponentID,
    PI.ProcessID
FROM
    (Components AS C INNER JOIN ProcessInstance AS PI
    ON C.ComponentID=PI.ComponentID)
    LEFT JOIN PartProcessing AS PP
        ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID
WHERE
    C.ComponentID=@ComponentId
	AND C.Type='NONSM'
	AND PP.SequenceID IS NULL";

            string deleteSql
                = @"
DELETE FROM ProcessInstance
WHERE
    ComponentID=@ComponentId
	AND ProcessID=@ProcessId
";

            int deleted = 0;
            using (VSDDDataReader reader
                = _accessor.Select(sql, parameters))
            {
                // Each selected ProcessID is deleted one at a time while the reader is still open.
                while (reader.Read())
                {
                    string processId = reader.GetString("ProcessID");

                    // The same dictionary that fed the select is cleared and refilled, so each
                    // delete carries exactly these two parameters.
                    parameters.Clear();
                    parameters.Add("@ComponentId", componentId);
                    parameters.Add("@ProcessId", processId);

                    // The DELETE text runs through the accessor's Update, and the counts it
                    // returns are summed into deleted.
                    int result = _accessor.Update(deleteSql, parameters);

                    deleted += result;
                }
            }
            return deleted;
        }
    }
}
