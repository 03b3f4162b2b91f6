/*
 * Lists the recycle bin contents. It finds the folder named by @recyclerName, treats each of its
 * child folders as one deletion entry, and returns the folders and components inside those
 * entries, with the entry's attribute value as DeletionPath.
 */
using System;
using System.Linq;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using System.Collections;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    public class SqlServerLoadRecycler : IDbLoadRecycler, IDbHandling
    {
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return this._accessor; }
            set { this._accessor = (SqlServerAccessor)value; }
        }

        public SqlServerLoadRecycler(SqlServerAccessor acces)
        {
            this._accessor = acces;
        }


        public VSDDDataReader LoadRecycler(Hashtable selKey)
        {
            // DeletionTime and DeletionKey come from the entry folder RI, not from the deleted
            // object itself. The left outer join keeps entries that have no attribute matching
            // @schemaName and @attributeName, and leaves their DeletionPath null. @ORDERBYKEY
            // marks where the ordering goes and is passed with the other tokens to SqlMake.
            String sqlStr = @"
select X.*, Y.AttributeValue as DeletionPath
from
(
  select
    'Folder' as EntryType, F.FolderID as ObjectID, F.Name, F.Type,
    F.Comment, F.CreationTime, F.LastWriteTime,
    RI.CreationTime as DeletionTime, RI.Name as DeletionKey, RI.FolderID as RecyclerID
  from Folders as RB, Folders as RI, Folders as F
  where RB.Name = N'@recyclerName'
    and RB.FolderID = RI.ParentID
    and RI.FolderID = F.ParentID
  union
  select
    'Component' as EntryType, C.ComponentID as ObjectID, C.Name, C.Type,
    C.Comment, C.CreationTime, C.LastWriteTime,
    RI.CreationTime as DeletionTime, RI.Name as DeletionKey, RI.FolderID as RecyclerID
  from Folders as RB, Folders as RI, Components as C
  where RB.Name = N'@recyclerName'
    and RB.FolderID = RI.ParentID
    and RI.FolderID = C.ParentID
) as X
left outer join
(
  select A.OwnerID, A.AttributeValue
  from Schemas as S, Attributes as A
  where S.SchemaName = '@schemaName'
    and S.AttributeName = '@attributeName'
    and S.SchemaAttributeNo = A.SchemaAttributeNo
) as Y on X.RecyclerID = Y.OwnerID 
 @ORDERBYKEY
";
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selKey);
            return _accessor.Select(sqlStr);
        }

    }
}
