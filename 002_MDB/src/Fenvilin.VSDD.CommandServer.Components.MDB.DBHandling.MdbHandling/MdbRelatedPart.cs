/*
 * Reads and updates the links between component rows in an MDB database through one MdbAccessor
 * that every method shares. Some queries use the COMPONENTS.RELATEDID column, some the ParentID
 * column, and two expand a node through COMPONENTPATHS. The Hashtable-based queries put quoted
 * placeholder tokens in SQL text and pass the text and keys to DBHandlingUtil.SqlMake. The methods
 * that take a plain id either splice the value into the text with its single quotes doubled, or
 * hand it to the accessor in a parameter dictionary. The bool and list helpers read their reader
 * to the end and dispose it, while the methods that return a VSDDDataReader leave it to the caller
 * to read and dispose.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling 
{
    public class MdbRelatedPart : IDbRelatedPart
    {
        #region MdbRelatedPart メンバ変数

        /// <summary>
        /// MdbAccessor メンバ変数
        /// </summary>
        private MdbAccessor _accessor;
        /// <summary>
        /// DBアクセスクラスの外部公開プロパティです。
        /// IDbRelatedPart IDbHandling Accessor介して DBアクセスクラスを設定・取得します。
        /// </summary>
        public IDbAccessor Accessor
        {
            set
            {
                // The cast ties this part to MdbAccessor, so assigning any other IDbAccessor
                // implementation throws InvalidCastException, while null passes the cast and is
                // stored.
                this._accessor = (MdbAccessor)value;
            }
            get
            {
                return this._accessor;
            }
        }
        #endregion

        #region MdbRelatedPart コンストラクタ

        /// <summary>
        /// MdbRelatedPart コンストラクタです。
        /// </summary>
        /// <param name="acces">MDBアクセスクラスを指定します。</param>
        public MdbRelatedPart(MdbAccessor acces)
        {
            this._accessor = acces;
        }

        #endregion

        #region IDbRelatedPart メンバ

        /// <summary>
        /// With SEM ComponentId を取得する SQLを実行し、VSDDDataReader をリターンします。 
        /// </summary>
        /// <param name="selKey">With SEM ComponentId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>実行.結果</returns>
        public VSDDDataReader SelectComponentIdFromSemComponentId(Hashtable selKey)
        {
            // Returns RELATEDID for the given component unless its TYPE is SDD or SDD-B, so asking
            // with an SDD or SDD-B id yields an empty reader.
            string sql = @"
	SELECT RELATEDID
	FROM COMPONENTS
	WHERE COMPONENTID = '@ComponentId'
		AND (NOT (TYPE = 'SDD' OR TYPE = 'SDD-B'))
";                      
            
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// With SEM ProgramId を取得する SQLを実行し、VSDDDataReader をリターンします。 
        /// </summary>
        /// <param name="selKey">With SEM ProgramId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>実行.結果</returns>
        public VSDDDataReader SelectProgramIdFromSemProgramId(Hashtable selKey)
        {
            // The inner SEM subquery finds setups that use the given ProgramId on non-SDD,
            // non-SDD-B components and carries their RELATEDID, machine and layout. The outer join
            // then keeps setups of the component that RELATEDID points to, but only those with the
            // same machine name and layout name. For example, a SEM setup on machine M1 with
            // layout L1 and RELATEDID X matches X's setups on M1 with layout L1 and returns their
            // PROGRAMID.
            string sql = @"
SELECT PP_SDD.COMPONENTID, PP_SDD.MACHINENAME, TS_SDD.LAYOUTNAME, TS_SDD.PROGRAMID
FROM
(
	PARTPROCESSING PP_SDD
	INNER JOIN TOOLSETUP AS TS_SDD
		ON		PP_SDD.COMPONENTID = TS_SDD.COMPONENTID
			AND PP_SDD.PROCESSID = TS_SDD.PROCESSID
			AND PP_SDD.SEQUENCEID = TS_SDD.SEQUENCEID
)
	INNER JOIN 
	(
		SELECT COMP_SEM.RELATEDID, PP_SEM.MACHINENAME, TSSEM.LAYOUTNAME
		FROM 
		(
			PARTPROCESSING AS PP_SEM
			INNER JOIN TOOLSETUP AS TSSEM
			ON PP_SEM.COMPONENTID = TSSEM.COMPONENTID
				AND PP_SEM.PROCESSID = TSSEM.PROCESSID
				AND PP_SEM.SEQUENCEID = TSSEM.SEQUENCEID
		) INNER JOIN COMPONENTS AS COMP_SEM
			ON COMP_SEM.COMPONENTID = PP_SEM.COMPONENTID
		WHERE 
			TSSEM.PROGRAMID = '@ProgramId'
		AND (NOT (COMP_SEM.TYPE = 'SDD' OR COMP_SEM.TYPE = 'SDD-B'))
	) AS SEM
	ON SEM.RELATEDID = TS_SDD.COMPONENTID
		AND SEM.MACHINENAME = PP_SDD.MACHINENAME
		AND SEM.LAYOUTNAME = TS_SDD.LAYOUTNAME
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// SDD ComponentID かどうかを判定する SQLを実行し、結果をリターンします。 
        /// </summary>
        /// <param name="selKey">SDD ComponentId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>SDD ComponentID の場合 true</returns>
        public bool isSddComponentID(Hashtable selKey)
        {
            string sql = @"
SELECT COMPONENTID
FROM COMPONENTS
WHERE COMPONENTID='@ComponentId'
AND
	(TYPE = 'SDD' OR TYPE = 'SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            // The quoted '@ComponentId' token sits inside a string literal, so it is filled as
            // text through SqlMake with selKey rather than bound by the driver.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                // The loop body returns on the first row, so this is a test for whether any row
                // exists, and the using block still disposes the reader on that early return.
                while (ret.Read())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// SDD ProgramID かどうかを判定する SQLを実行し、結果をリターンします。 
        /// </summary>
        /// <param name="selKey">SDD ProgramId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>SDD ProgramID の場合 true</returns>
        public bool isSddProgramID(Hashtable selKey)
        {
            // Unlike isSddComponentID, the SDDBEND% types are not matched here, and any TOOLSETUP
            // row with the ProgramId on an SDD or SDD-B component makes the result true.
            string sql = @"
SELECT C.COMPONENTID
FROM COMPONENTS AS C
	INNER JOIN TOOLSETUP AS T
	ON C.COMPONENTID = T.COMPONENTID
WHERE 
	T.PROGRAMID = '@ProgramId'
AND (C.TYPE = 'SDD' OR C.TYPE = 'SDD-B')
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// RelatedPart ID を取得する SQLを実行し、ID をリターンします。 
        /// </summary>
        /// <param name="selKey">SDD ComponentId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>RelatedPart ID</returns>
        public string SelectRelatedPartID(Hashtable selKey)
        {
            // The first lookup reads RELATEDID directly from a SEM, SM or BEND* row for the given
            // id.
            string sql = @"
SELECT
    RELATEDID 
FROM
    COMPONENTS
WHERE
    COMPONENTID='@ComponentId' AND 
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            string strRelatedId = string.Empty;
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                // When several rows match, the last row read wins.
                while (ret.Read()) {
                    strRelatedId = ret.GetString("RELATEDID");
                }
            }
            // An empty or NULL RELATEDID falls through to the reverse lookup below, as if the id
            // belonged to an SDD-type component.
            if (!string.IsNullOrEmpty(strRelatedId))
            {
                return strRelatedId;
            }

            // SDD パートの場合は、関連付けられたパートの ID を取得
            sql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
	COMPONENTID='@ComponentId' AND
    (TYPE='SDD' OR TYPE='SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            // This query only confirms that the id is an SDD, SDD-B or SDDBEND* component, and the
            // confirmed id then becomes the RELATEDID to search for.
            string strId = string.Empty;
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read()) {
                    strId = ret.GetString("COMPONENTID");
                }
            }

            string strRelatedComponentId = string.Empty;
            if (!string.IsNullOrEmpty(strId))
            {
                // This is a fresh table because SqlMake needs the "@RelatedId" key to fill the
                // '@RelatedId' token in the query below, and selKey is not changed.
                Hashtable hashTable = new Hashtable();
                hashTable.Clear();
                hashTable.Add("@RelatedId", strId);
                sql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
    RELATEDID='@RelatedId' AND
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";

                sql = DBHandlingUtil.SqlMake(sql, hashTable);

                using (VSDDDataReader ret = this._accessor.Select(sql))
                {
                    while (ret.Read()) {
                        strRelatedComponentId = ret.GetString("COMPONENTID");
                    }
                }
            }
            // Traced example: if SDD component A has no RELATEDID of its own and SEM row B has
            // RELATEDID A, the result is "B". An id that matches neither lookup returns
            // string.Empty.
            return strRelatedComponentId;
        }
        /// <summary>
        /// サブパートを含めた RelatedPart ID を取得する SQLを実行し、ID リストをリターンします。 
        /// </summary>
        /// <param name="selKey">SDD ComponentId を取得する SQL 検索条件の構造体を指定します。</param>
        /// <returns>RelatedPart ID リスト</returns>
        public List<string> SelectRelatedPartIDwithSub(Hashtable selKey)
        {
            // Joins through COMPONENTPATHS so that every leaf under the given node counts, not
            // just the node itself. Each SEM, SM or BEND* leaf adds its RELATEDID.
            string sql = @"
SELECT
    RELATEDID 
FROM
    COMPONENTS, COMPONENTPATHS
WHERE
    COMPONENTID=LEAFID AND
    NODEID='@ComponentId' AND 
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            List<string> retList = new List<string>();
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read()) {
                    string strRelatedId = ret.GetString("RELATEDID");
                    // Empty and NULL-derived ids are skipped and duplicates are dropped, so
                    // several leaves that share one RELATEDID add it once.
                    if (!string.IsNullOrEmpty(strRelatedId))
                    {
                        if (!retList.Contains(strRelatedId))
                        {
                            retList.Add(strRelatedId);
                        }
                    }
                }
            }
            // Any forward match returns at once, and the SDD reverse lookup below runs only when
            // the list is still empty.
            if (retList.Count > 0)
            {
                return retList;
            }

            // SDD パートの場合は、関連付けられたパートの ID を取得
            sql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
	COMPONENTID='@ComponentId' AND
    (TYPE='SDD' OR TYPE='SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            string strId = string.Empty;
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read()) {
                    strId = ret.GetString("COMPONENTID");
                }
            }

            // For an SDD-type id, every SEM, SM or BEND* component whose RELATEDID points to it is
            // collected, not only the last row as in SelectRelatedPartID. A non-SDD id with no
            // forward links returns an empty list.
            if (!string.IsNullOrEmpty(strId))
            {
                Hashtable hashTable = new Hashtable();
                hashTable.Clear();
                hashTable.Add("@RelatedId", strId);
                sql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
    RELATEDID='@RelatedId' AND
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";

                sql = DBHandlingUtil.SqlMake(sql, hashTable);

                string strRelatedComponentId = string.Empty;
                using (VSDDDataReader ret = this._accessor.Select(sql))
                {
                    while (ret.Read()) {
                        strRelatedComponentId = ret.GetString("COMPONENTID");
                        if (!retList.Contains(strRelatedComponentId))
                        {
                            retList.Add(strRelatedComponentId);
                        }
                    }
                }
            }
            return retList;
        }
        /// <summary>
        /// 伝播ID リストを取得する 
        /// </summary>
        /// <param name="strID">コンポーネントIDを指定します。</param>
        /// <returns>ID リスト</returns>
        public List<string> GetRelatedIDwithOwn(string strID)
        {
            List<string> relIdList = new List<string>();
            // Fetches the component's own row plus every row whose RelatedID points to it, so
            // links in both directions come back in one query.
            string sql = @"
SELECT
    Components.ComponentID,
    Components.RelatedID
FROM
    Components 
WHERE
    Components.ComponentID = '{0}' OR 
    Components.RelatedID = '{1}'
";
            sql = string.Format(sql, EscapeSqlValue(strID), EscapeSqlValue(strID));
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read())
                {
                    string componentId = ret.GetString("ComponentID");
                    string relatedId = ret.GetString("RelatedID");
                    // The own id and each partner are added once, in reader order. For example,
                    // with A linked to B and C linked to A, asking for A yields A, B and C.
                    if (!relIdList.Contains(componentId))
                    {
                        relIdList.Add(componentId);                   }
                    if (!relIdList.Contains(relatedId) && !string.IsNullOrEmpty(relatedId))
                    {
                        relIdList.Add(relatedId);
                    }
                }
            }
            return relIdList;
        }

        /// <summary>
        /// 伝播ID リストを取得する 
        /// </summary>
        /// <param name="strID">コンポーネントIDを指定します。</param>
        /// <returns>ComponentID と RelatedID の組</returns>
        public Dictionary<string, string> GetRelatedComponents(string strID)
        {
            Dictionary<string, string> relObjList = new Dictionary<string, string>();
            // Keeps two kinds of row: leaves under the given node in ComponentPaths that have a
            // non-empty RelatedID, and any component whose RelatedID equals the id.
            string sql = @"
SELECT
    Components.ComponentID,
    Components.RelatedID
FROM
    Components, ComponentPaths
WHERE
    Components.ComponentID = ComponentPaths.LeafID AND
    (    
        (
            ComponentPaths.NodeID = '{0}' AND
            NOT
            (
                (Components.RelatedID IS NULL) OR (Components.RelatedID = '')
            )
        )
        OR 
        Components.RelatedID = '{1}'
    )
        
";
            sql = string.Format(sql, EscapeSqlValue(strID), EscapeSqlValue(strID));
            using (VSDDDataReader ret = this._accessor.Select(sql))
            {
                while (ret.Read())
                {
                    string componentId = ret.GetString("ComponentID");
                    string relatedId = ret.GetString("RelatedID");
                    // A component can match both conditions or appear under several paths, and
                    // only the first row for each ComponentID is kept, because Dictionary.Add
                    // would throw on a duplicate key.
                    if (!relObjList.ContainsKey(componentId))
                    {
                        relObjList.Add(componentId, relatedId);
                    }
                }
            }
            return relObjList;
        }


        /// <summary>
        /// RelatedIDを更新する処理 
        /// </summary>
        /// <param name="strID">コンポーネントIDを指定します。</param>
        /// <param name="reletedID">設定する RelatedID を指定します。</param>
        /// <returns>1件更新された場合 true</returns>
        public bool UpdateRelatedID(string strID, string reletedID)
        {
            bool blnUpdate = false;
            string sql = "UPDATE Components SET RelatedID='{0}' WHERE ComponentID='{1}'";
            sql = string.Format(sql, EscapeSqlValue(reletedID), EscapeSqlValue(strID));
            // The result is true only when exactly one row changes, so an unknown id (0 rows) or a
            // duplicated ComponentID (2 rows) returns false.
            if (this._accessor.Update(sql) == 1)
            {
                blnUpdate = true;
            }
            return blnUpdate;
        }

        public bool ReleaseRelatedIDByTypeSDD(string strID)
        {
            bool blnUpdate = false;
            // Clears the link on every row that points to strID, but the true result needs exactly
            // one changed row, so clearing two rows returns false even though both were updated.
            string sql = "UPDATE Components SET RelatedID = NULL WHERE RelatedID = '{0}'";
            sql = string.Format(sql, EscapeSqlValue(strID));
            if (this._accessor.Update(sql) == 1)
            {
                blnUpdate = true;
            }
            return blnUpdate;
        }

        public VSDDDataReader GetParentOrSelfID(string componentId)
        {
            // The self-join finds the parent row, and IIF returns the parent's id when one exists
            // and otherwise the component's own id. The value is passed through the @params
            // dictionary instead of being spliced into the text.
            string sql = @"
SELECT
    IIF(CP.ComponentID IS NULL, C.ComponentID, CP.ComponentID) AS ComponentID
FROM
    Components AS C
    LEFT JOIN
        Components AS CP
    ON  C.ParentID = CP.ComponentID
WHERE
    C.ComponentID = @ComponentID
";

            Dictionary<string, object> @params = new Dictionary<string, object>();
            @params.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, @params);
        }

        public VSDDDataReader GetRelatedIDToChildren(string componentId)
        {
            // Returns only the non-empty RelatedID values of the direct children, where ParentID
            // equals the id, and does not descend to grandchildren.
            string sql = @"
SELECT
    RelatedID
FROM
    Components
WHERE
    ParentID = @ComponentID
AND NOT(
        (RelatedID IS NULL)
    OR  (
            RelatedID = ''
        )
    )
";

            Dictionary<string, object> @params = new Dictionary<string, object>();
            @params.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, @params);
        }

        public VSDDDataReader GetRelatedIDToSelf(string componentId)
        {
            // CR is any component linked to C in either direction, through C's RelatedID or
            // through CR's RelatedID pointing at C. The left join with CP IS NULL keeps only those
            // CR rows whose ParentID finds no component, and their ComponentID is returned under
            // the alias RelatedID.
            string sql = @"
SELECT
    CR.ComponentID AS RelatedID
FROM
    (
        Components AS C
        INNER JOIN
            Components AS CR
        ON  C.RelatedID = CR.ComponentID
        OR  C.ComponentID = CR.RelatedID
    )
    LEFT JOIN
        Components AS CP
    ON  CR.ParentID = CP.ComponentID
WHERE
    C.ComponentID = @ComponentID
AND CP.ComponentID IS NULL
";

            Dictionary<string, object> @params = new Dictionary<string, object>();
            @params.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, @params);
        }

        public VSDDDataReader GetChildAndChildRelatedComponentId(string componentId)
        {
            // The first branch returns the direct children, and the second returns the components
            // that those children's RelatedID points to. UNION removes duplicates, so a child that
            // is also another child's related part appears once.
            string sql = @"
SELECT
	CC.ComponentID
FROM
	Components AS CC
WHERE 
	CC.ParentID = @ComponentID

UNION

SELECT
	CR.ComponentID
FROM
    (
        Components AS CC
        INNER JOIN
            Components AS CR
        ON  CC.RelatedID = CR.ComponentID
    )
WHERE 
	CC.ParentID = @ComponentID
";

            Dictionary<string, object> @params = new Dictionary<string, object>();
            @params.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, @params);
        }
        #endregion

        /// <summary>
        /// SQL 文字列リテラルに埋め込む値の単一引用符をエスケープします。
        /// </summary>
        /// <param name="value">埋め込む値</param>
        /// <returns>エスケープ済みの値</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubling each single quote keeps a value such as O'Neil inside the '{0}' literal as
            // O''Neil. Null is passed through, and string.Format renders it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
