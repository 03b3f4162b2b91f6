/*
 * Reads and updates the links between component rows through a SQL Server accessor: a component's
 * RelatedID column points at its counterpart, and types such as SDD, SDD-B and SDDBEND* are paired
 * with SEM, SM or BEND* rows. Most queries take their parameters from a Hashtable that
 * ToParameters copies into the accessor's dictionary form. Methods that return a VSDDDataReader
 * hand the open reader to the caller. Methods that return bool, string or collections read their
 * rows to the end inside using blocks. The two update methods build literal SQL text with doubled
 * single quotes instead of parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    public class SqlServerRelatedPart : IDbRelatedPart, IDbHandling
    {
        /// <summary>
        /// Typed as SqlServerAccessor so Select and Update use the concrete class. The Accessor
        /// property exposes it only as IDbAccessor.
        /// </summary>
        private SqlServerAccessor _accessor;

        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            // The cast throws InvalidCastException for any other IDbAccessor implementation. A
            // null value passes through the cast.
            set
            {
                _accessor = (SqlServerAccessor)value;
            }
        }

        public SqlServerRelatedPart(SqlServerAccessor acces)
        {
            _accessor = acces;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal, for example O'Brien
        /// becomes O''Brien. Null stays null, which string.Format then renders as empty text.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static Dictionary<string, object> ToParameters(Hashtable keys)
        {
            var parameter = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in keys)
            {
                parameter[entry.Key.ToString()] = entry.Value;
            }
            return parameter;
        }

        /// <summary>
        /// 顧客IDからSDDIDを取得
        /// </summary>
        /// <param name="selKey">顧客ID</param>
        /// <returns>SDDID</returns>
        public VSDDDataReader SelectComponentIdFromSemComponentId(Hashtable selKey)
        {
            string strSql = @"
	SELECT RELATEDID
	FROM COMPONENTS
	WHERE COMPONENTID = @ComponentId
		AND (NOT (TYPE = 'SDD' OR TYPE = 'SDD-B'))
";
            // The caller owns the returned reader and must dispose it.
            return _accessor.Select(strSql, ToParameters(selKey));
        }

        public VSDDDataReader SelectProgramIdFromSemProgramId(Hashtable selKey)
        {
            // Joins the SDD-side processing and tool setup to the non-SDD rows that use
            // @ProgramId. It matches on the related component, machine name and layout name, so
            // one program ID can yield several SDD rows.
            string strSql = @"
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
			TSSEM.PROGRAMID = @ProgramId
		AND (NOT (COMP_SEM.TYPE = 'SDD' OR COMP_SEM.TYPE = 'SDD-B'))
	) AS SEM
	ON SEM.RELATEDID = TS_SDD.COMPONENTID
		AND SEM.MACHINENAME = PP_SDD.MACHINENAME
		AND SEM.LAYOUTNAME = TS_SDD.LAYOUTNAME
";
            return _accessor.Select(strSql, ToParameters(selKey));
        }

        public bool isSddComponentID(Hashtable selKey)
        {
            string strSql = @"
SELECT COMPONENTID
FROM COMPONENTS
WHERE COMPONENTID=@ComponentId
AND
	(TYPE = 'SDD' OR TYPE = 'SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            // Returns true as soon as the first row exists; the using block still disposes the
            // reader on that early return.
            using (VSDDDataReader rd = _accessor.Select(strSql, ToParameters(selKey)))
            {
                while (rd.Read())
                {
                    return true;
                }
            }
            return false;
        }

        public bool isSddProgramID(Hashtable selKey)
        {
            // Unlike isSddComponentID, this check accepts only SDD and SDD-B, not SDDBEND%.
            string strSql = @"
SELECT C.COMPONENTID
FROM COMPONENTS AS C
	INNER JOIN TOOLSETUP AS T
	ON C.COMPONENTID = T.COMPONENTID
WHERE 
	T.PROGRAMID = @ProgramId
AND (C.TYPE = 'SDD' OR C.TYPE = 'SDD-B')
";

            using (VSDDDataReader rd = _accessor.Select(strSql, ToParameters(selKey)))
            {
                while (rd.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 顧客IDから、上位階層SSを取得する（通常、SMまたはSEM、BEND○○まで取得）
        /// </summary>
        /// <param name="selKey">Components</param>
        /// <returns>SS</returns>
        public string SelectRelatedPartID(Hashtable selKey)
        {
            string strSql = @"
SELECT
    RELATEDID 
FROM
    COMPONENTS
WHERE
    COMPONENTID=@ComponentId AND 
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";

            //パラメータの設定
            Dictionary<string, object> parameter = ToParameters(selKey);
            string ssComponentId = string.Empty;

            using (VSDDDataReader rd = _accessor.Select(strSql, parameter))
            {
                // If several rows match, the last row read wins.
                while (rd.Read())
                {
                    ssComponentId = rd.GetString("RELATEDID");
                }
            }

            // An empty RELATEDID counts as not found and falls through to the SDD lookup.
            if (!string.IsNullOrEmpty(ssComponentId))
            {
                return ssComponentId;
            }

            strSql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
	COMPONENTID=@ComponentId AND
    (TYPE='SDD' OR TYPE='SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            //パラメータの設定
            string sddId = string.Empty;

            // Reuses the same parameter dictionary, since this query also needs only @ComponentId.
            using (VSDDDataReader rd = _accessor.Select(strSql, parameter))
            {
                while (rd.Read())
                {
                    sddId = rd.GetString("COMPONENTID");
                }
            }

            if (string.IsNullOrEmpty(sddId))
            {
                return string.Empty;
            }
            Hashtable related = new Hashtable();
            related.Clear();
            related.Add("@RelatedId", sddId);
            strSql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
    RELATEDID=@RelatedId AND
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";
            //パラメータの設定
            Dictionary<string, object> relatedParameter = ToParameters(related);

            string retVal = string.Empty;

            // When several SEM, SM or BEND* components point at the same SDD, only the last row
            // read is returned.
            using (VSDDDataReader rd = _accessor.Select(strSql, relatedParameter))
            {
                while (rd.Read())
                {
                    retVal = rd.GetString("COMPONENTID");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same two-step lookup as SelectRelatedPartID, but widened through COMPONENTPATHS. Every
        /// leaf under the given node contributes its distinct, non-empty RELATEDID, in the order
        /// first read. The SDD fallback collects every matching component instead of the last one.
        /// </summary>
        public List<string> SelectRelatedPartIDwithSub(Hashtable selKey)
        {
            string strSql = @"
SELECT
    RELATEDID 
FROM
    COMPONENTS, COMPONENTPATHS
WHERE
    COMPONENTID=LEAFID AND
    NODEID=@ComponentId AND 
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";
            Dictionary<string, object> parameter = ToParameters(selKey);
            List<string> componentIdList = new List<string>();

            using (VSDDDataReader rd = _accessor.Select(strSql, parameter))
            {
                while (rd.Read())
                {
                    string relatedID = rd.GetString("RELATEDID");

                    if (!string.IsNullOrEmpty(relatedID) && !componentIdList.Contains(relatedID))
                    {
                        componentIdList.Add(relatedID);
                    }
                }
            }

            // Any related ID found under the node ends the search, so the SDD fallback runs only
            // when the first query yields no usable ID.
            if (componentIdList.Count > 0)
            {
                return componentIdList;
            }

            strSql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
	COMPONENTID=@ComponentId AND
    (TYPE='SDD' OR TYPE='SDD-B' OR TYPE LIKE 'SDDBEND%')
";

            string sddId = string.Empty;

            using (VSDDDataReader rd = _accessor.Select(strSql, parameter))
            {
                while (rd.Read())
                {
                    sddId = rd.GetString("COMPONENTID");
                }
            }
            if (!string.IsNullOrEmpty(sddId))
            {
                Hashtable related = new Hashtable();
                related.Clear();
                related.Add("@RelatedId", sddId);
                strSql = @"
SELECT
    COMPONENTID
FROM
    COMPONENTS
WHERE
    RELATEDID=@RelatedId AND
	(TYPE='SEM' OR TYPE='SM' OR TYPE LIKE 'BEND%')
";
                Dictionary<string, object> relatedParameter = ToParameters(related);
                string tempString = string.Empty;

                using (VSDDDataReader rd = _accessor.Select(strSql, relatedParameter))
                {
                    while (rd.Read())
                    {
                        tempString = rd.GetString("COMPONENTID");

                        // Values here are only de-duplicated, not checked for emptiness as in the
                        // first loop.
                        if (!componentIdList.Contains(tempString))
                        {
                            componentIdList.Add(tempString);
                        }
                    }
                }
            }

            return componentIdList;
        }
		
        /// <summary>
        /// Collects the component itself plus both directions of its link. Take A related to B and
        /// C related to A: GetRelatedIDwithOwn("A") gives [A, B, C], each ID once, in the order
        /// first read.
        /// </summary>
        public List<string> GetRelatedIDwithOwn(string strID)
        {
            List<string> returnVal = new List<string>();

            string strSQL = @"
SELECT
    Components.ComponentID,
    Components.RelatedID
FROM
    Components 
WHERE
    Components.ComponentID = @ComponentID OR 
    Components.RelatedID = @ComponentID
";
            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", strID);

            using (VSDDDataReader rd = _accessor.Select(strSQL, parameter))
            {
                while (rd.Read())
                {
                    string componentID = rd.GetString("ComponentID");
                    string relatedID = rd.GetString("RelatedID");

                    if (!returnVal.Contains(componentID))
                    {
                        returnVal.Add(componentID);
                    }

                    if (!returnVal.Contains(relatedID) && !String.IsNullOrEmpty(relatedID))
                    {
                        returnVal.Add(relatedID);
                    }
                }
            }

            return returnVal;
        }
		
        /// <summary>
        /// Maps every linked component found to its RelatedID. This covers leaves under the node
        /// that carry a non-empty RelatedID and components whose RelatedID is the given ID. The
        /// join with ComponentPaths can repeat a component, so the first row read for each
        /// ComponentID is kept.
        /// </summary>
        public Dictionary<string, string> GetRelatedComponents(string strID)
        {

            Dictionary<string, string> returnValues = new Dictionary<string, string>();

            string strSQL = @"
SELECT
    Components.ComponentID,
    Components.RelatedID
FROM
    Components, ComponentPaths
WHERE
    Components.ComponentID = ComponentPaths.LeafID AND
    (    
        (
            ComponentPaths.NodeID = @ComponentID AND
            NOT
            (
                (Components.RelatedID IS NULL) OR (Components.RelatedID = '')
            )
        )
        OR 
        Components.RelatedID = @ComponentID
    )
        
";

            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", strID);

            using (VSDDDataReader rd = _accessor.Select(strSQL, parameter))
            {
                while (rd.Read())
                {
                    string componentID = rd.GetString("ComponentID");
                    string relatedID = rd.GetString("RelatedID");

                    if (!returnValues.ContainsKey(componentID))
                    {
                        returnValues.Add(componentID, relatedID);
                    }
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Returns true only when exactly one row changed. A missing ComponentID gives 0 and yields
        /// false.
        /// </summary>
        public bool UpdateRelatedID(string strID, string reletedID)
        {
            bool returnValue = false;

            string strSql = "UPDATE Components SET RelatedID='{0}' WHERE ComponentID='{1}'";
            strSql = string.Format(strSql, EscapeSqlValue(reletedID), EscapeSqlValue(strID));

            if (_accessor.Update(strSql) == 1)
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Clears every RelatedID pointing at strID, but reports true only when exactly one row was
        /// cleared. Two cleared rows still leave both at NULL and return false.
        /// </summary>
        public bool ReleaseRelatedIDByTypeSDD(string strID)
        {
            bool returnValue = false;

            string strSql = "UPDATE Components SET RelatedID = NULL WHERE RelatedID = '{0}'";
            strSql = string.Format(strSql, EscapeSqlValue(strID));

            if (_accessor.Update(strSql) == 1)
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// The LEFT JOIN keeps the row when ParentID is null or names no existing component. In
        /// that case the component's own ID is returned, otherwise its parent's ID.
        /// </summary>
        public VSDDDataReader GetParentOrSelfID(string componentId)
        {
            string strSql = @"
SELECT
    CASE WHEN CP.ComponentID IS NULL THEN C.ComponentID ELSE CP.ComponentID END ComponentID
FROM
    Components AS C
    LEFT JOIN
        Components AS CP
    ON  C.ParentID = CP.ComponentID
WHERE
    C.ComponentID = @ComponentID
";

            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", componentId);

            return _accessor.Select(strSql, parameter);
        }

        /// <summary>
        /// Returns one row per child whose RelatedID is neither null nor empty; duplicates are not
        /// removed.
        /// </summary>
        public VSDDDataReader GetRelatedIDToChildren(string componentId)
        {
            string strSql = @"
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

            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", componentId);

            return _accessor.Select(strSql, parameter);
        }

        /// <summary>
        /// Finds components linked in either direction (C points at CR, or CR points at C). It then
        /// keeps only those whose ParentID does not resolve to an existing component, so linked
        /// children are dropped in favour of top-level rows.
        /// </summary>
        public VSDDDataReader GetRelatedIDToSelf(string componentId)
        {
            string strSql = @"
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

            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", componentId);

            return _accessor.Select(strSql, parameter);
        }

        /// <summary>
        /// UNION removes duplicates, so a child that is also another child's related component
        /// appears once. The result holds the direct children plus the components the children
        /// relate to.
        /// </summary>
        public VSDDDataReader GetChildAndChildRelatedComponentId(string componentId)
        {
            string strSql = @"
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

            var parameter = new Dictionary<string, object>();
            parameter.Add("@ComponentID", componentId);

            return _accessor.Select(strSql, parameter);
        }		
    }
}
