using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Class for handling ComponentPath tables in SQL Server
    /// </summary>
    internal class SqlServerComponentPaths : IDbComponentPaths
    {
        /// <summary>
        /// SQL Server accessor
        /// </summary>
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // Any accessor that is not a SqlServerAccessor throws InvalidCastException here.
            set { _accessor = (SqlServerAccessor)value; }
        }

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="access">Accessor to DB</param>
        public SqlServerComponentPaths(SqlServerAccessor access)
        {
            _accessor = access;
        }

        /// <summary>
        /// Method for deleting a component
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int DeleteComponentInternal(Hashtable keys)
        {
            string sqlText = @"
delete from ComponentPaths where
LeafID in ([@compIdQuueryIn])";
            // Only rows whose LeafID is in the list are removed. Rows where these IDs appear as
            // NodeID for other leaves stay unless those leaves are listed too.
            sqlText = Common.DBHandlingUtil.SqlMake(sqlText, keys);
            return _accessor.Delete(sqlText);
        }

        /// <summary>
        /// Method for creating a component
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int CreateComponentInternal(Hashtable keys)
        {
            string sqlText = @"
insert into ComponentPaths(LeafID, Hop, NodeID)
select * from
(
  select '@newComponentId' as LeafID, 0 as Hop, '@newComponentId' as NodeID from Components as C
  where C.ComponentID = '@newComponentId'
  union
  select '@newComponentId' as LeafID, P.Hop + 1 as Hop, P.NodeID from ComponentPaths as P
  where P.LeafID = '@parentId'
) as A";
            // The new component gets one hop-0 row pointing to itself, but only if it already
            // exists in Components. It also gets one row for each ancestor row of the parent, with
            // the hop increased by one. For example, parent rows (P,0,P) and (P,1,R) give (N,0,N),
            // (N,1,P) and (N,2,R). If the parent has no rows, only the self row is inserted.
            sqlText = Common.DBHandlingUtil.SqlMake(sqlText, keys);
            return _accessor.Insert(sqlText);
        }

        /// <summary>
        /// Create path map for tree0 traverse in Component folder
        /// Path map is created from 1 hop to the target depth.
        /// The ancesotors are ordered by Hop ascendant.
        /// </summary>
        /// <param name="isFromComponent">True: find from the component,False: find from the folder</param>
        /// <param name="selKey">Search key</param>
        /// <returns>Path traverse DataSet</returns>
        public VSDDDataReader BuildComponentPathMap(bool isFromComponent, Hashtable selKey)
        {
            if (selKey == null)
            {
                throw new ArgumentNullException("selKey");
            }
            StringBuilder sqlText = new StringBuilder(1024);

            if (isFromComponent)
            {
                sqlText.Append(@"
        select
          CP1.Hop as componentDepth, CP1.LeafID as componentLeafId,
          CP2.Hop as componentHop, C.Name as componentNodeName, C.Type as componentNodeType
        from
          ComponentPaths as CP1, ComponentPaths as CP2, Components as C
        where CP1.NodeID = '@rootId'
          and CP1.LeafID = CP2.LeafID
          and CP2.NodeID = C.ComponentID");
            }
            else
            {
                // A missing key casts to null, and ToUpper then throws NullReferenceException. The
                // same applies to @isComponentRecursive.
                string strFolderRecursive = (string)selKey["@isFolderRecursive"];

                // This opens a parenthesis that each branch below must close.
                sqlText.Append(@"
        select
          C1.ParentID as topComponentFolderId, CP1.Hop as componentDepth, CP1.LeafID as componentLeafId,
          CP2.Hop as componentHop, C1.Name as componentNodeName, C1.Type as componentNodeType
        from
          ComponentPaths as CP1, ComponentPaths as CP2, Components as C1, Components as C2
        where CP1.LeafID = CP2.LeafID
          and CP2.NodeID = C1.ComponentID
          and CP1.NodeID = C2.ComponentID
          and ( ");
                if (strFolderRecursive.ToUpper().Equals("TRUE"))
                {
                    // An empty @rootId means every top-level folder except the SP folder named
                    // RECYCLER.
                    sqlText.Append(@"
                            C2.ParentID in (
                            select FP.LeafID from Folders as F1, FolderPaths as FP
                            where (F1.FolderID = '@rootId' and '@rootId' <> ''
                                     or F1.ParentID = '' and '@rootId' = '' and (F1.Type <> 'SP' or F1.Name <> 'RECYCLER') )
                              and F1.FolderID = FP.NodeID
                            )
                        )
                    ");
                }
                else
                {
                    sqlText.Append(@"
                            C2.ParentID = '@rootId' 
                        )
                    ");
                }
            }

            // @targetComponentHop is not quoted, so it must be numeric. Each leaf's rows come out
            // from its farthest ancestor down to hop 0.
            if (((string)selKey["@isComponentRecursive"]).ToUpper().Equals("TRUE"))
            {
                //////MEMO: '@targetComponentHop'=1 slow down the response 
                //////      when '@isComponentRecursive' is false.
                //////      This statement is to avoid this matter.
                sqlText.Append(@"
          and (CP1.Hop >= @targetComponentHop)
        order by CP1.Hop, CP1.LeafID, CP2.Hop desc");
            }
            else
            {
                sqlText.Append(@"
          and (CP1.Hop = @targetComponentHop)
        order by CP1.Hop, CP1.LeafID, CP2.Hop desc");
            }
            string text = Common.DBHandlingUtil.SqlMake(sqlText.ToString(), selKey);
            return _accessor.Select(text);
        }

        /// <summary>
        /// 指定ノードから子孫を含む情報を取得
        /// </summary> 
        /// <param name="strIds">コンポーネントID/フォルダID</param>
        /// <returns>対象DB検索結果</returns>
        public VSDDDataReader GetChildrenByIDs(string strIds)
        {

            // Rows where NodeID equals LeafID are excluded, so the given nodes themselves are not
            // returned.
            string sql = @"
SELECT
     cp.LeafID
    ,cp.Hop
    ,cp.NodeID
    ,c.Name
    ,c.Type
FROM
     ComponentPaths cp
    ,Components c
WHERE 
    NodeID IN ({0}) 
AND 
    cp.NodeID <> cp.LeafID 
AND
    cp.LeafID = c.ComponentID
ORDER BY
    cp.Hop, cp.NodeID, cp.LeafID";

            // strIds is inserted as-is, so it must already be a quoted, comma-separated list.
            // Adding braces to the SQL would break Format.
            sql = string.Format(sql, strIds);
            return _accessor.Select(sql);
        }

    }//end class SqlServerComponentPaths
}//end namespace
