/*
 * Reads the recycle bin contents through the MdbAccessor: the folders and components stored under
 * each entry folder of the folder named by '@recyclerName', returned together as one
 * VSDDDataReader.
 */
using System;
using System.Data.OleDb;

using log4net;
using System.Collections;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	public class MdbLoadRecycler : IDbLoadRecycler
	{
        private MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            set
            {
                _accessor = (MdbAccessor)value;
            }
        }

        public MdbLoadRecycler(MdbAccessor acces)
        {
            _accessor = acces;
        }

        #region IDbLoadRecycler メンバ
        public VSDDDataReader LoadRecycler(Hashtable selKey)
        {
            string sql =
@"
select X.*, Y.AttributeValue as DeletionPath
from
(
  select
    'Folder' as EntryType, F.FolderID as ObjectID, F.Name, F.Type,
    F.Comment, F.CreationTime, F.LastWriteTime,
    RI.CreationTime as DeletionTime, RI.Name as DeletionKey, RI.FolderID as RecyclerID
  from Folders as RB, Folders as RI, Folders as F
  where RB.Name = '@recyclerName'
    and RB.FolderID = RI.ParentID
    and RI.FolderID = F.ParentID
  union
  select
    'Component' as EntryType, C.ComponentID as ObjectID, C.Name, C.Type,
    C.Comment, C.CreationTime, C.LastWriteTime,
    RI.CreationTime as DeletionTime, RI.Name as DeletionKey, RI.FolderID as RecyclerID
  from Folders as RB, Folders as RI, Components as C
  where RB.Name = '@recyclerName'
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
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }
        #endregion
    }
}
