/*
 * Holds the SQL steps for moving a component or folder to a new parent, each run through the
 * shared MdbAccessor after DBHandlingUtil.SqlMake fills in the key table. ComponentPaths and
 * FolderPaths hold one row per leaf and ancestor with the distance in Hop, so a move changes the
 * parent column and the path rows above the moved subtree. Each path step does nothing when the
 * destination already lies under the source, because of its not-exists test on source and
 * destination.
 */
using System;
using System.Data.OleDb;
using System.Reflection;

using log4net;
using System.Collections;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	public class MdbMoveTo : IDbMoveTo
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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

        public MdbMoveTo(MdbAccessor acces)
        {
            _accessor = acces;
        }

        #region IMoveTo メンバ
        /// <summary>
        /// For each leaf under the source at distance P1.Hop, removes that leaf's rows with a
        /// larger Hop, which are its links to the source's old ancestors; links inside the subtree
        /// stay.
        /// </summary>
        public int MoveTo_DeleteComponentPaths(Hashtable keys)
        {
            string sql =
@"
delete P2.* from ComponentPaths as P1, ComponentPaths as P2
where P1.NodeID = '@sourceComponentId'
and P1.LeafID = P2.LeafID
and P1.Hop < P2.Hop
and not exists (
    select * from ComponentPaths as P3
    where P3.NodeID = '@sourceComponentId'
      and P3.LeafID = '@destinationParentId')";
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Delete(sql);
        }

        /// <summary>
        /// The ParentID &lt;&gt; test leaves the row untouched when it is already under the
        /// destination.
        /// </summary>
        public int MoveTo_UpdateComponent(Hashtable keys)
        {
            string sql = "";
            sql = @"
            update Components set ParentID = '@destinationParentId'
            where ComponentID = '@sourceComponentId'
            and ParentID <> '@destinationParentId'";
            
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Update(sql);
        }

        /// <summary>
        /// Lists components already in the destination with the same Name and Type as the source;
        /// the source itself matches when it already sits there.
        /// </summary>
        public VSDDDataReader MoveTo_SelectComponent(Hashtable selectKeys)
        {
            string sql =
@"
select C1.ComponentID, C1.CreationTime
from Components as C1, Components as C2
where C1.ParentID = '@destinationParentId'
and C1.Name = C2.Name and C1.Type = C2.Type
and C2.ComponentID = '@sourceComponentId'";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return _accessor.Select(sql);

        }

        public int MoveTo_DeleteFolderPaths(Hashtable dbKey)
        {
            string sql =
@"
delete P2.* from FolderPaths as P1, FolderPaths as P2
where P1.NodeID = '@sourceFolderId'
  and P1.LeafID = P2.LeafID
  and P1.Hop < P2.Hop
  and not exists (
        select * from FolderPaths as P3
        where P3.NodeID = '@sourceFolderId'
          and P3.LeafID = '@destinationParentId')";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        /// <summary>
        /// Links each leaf under the source, at distance h, to every row on the destination's path
        /// with Hop PD.Hop + h + 1. For example, a leaf two hops under the source and an ancestor
        /// one hop above the destination give 1 + 2 + 1 = 4. Running the delete step after this one
        /// would remove these new rows too, since their Hop exceeds P1.Hop.
        /// </summary>
        public int MoveTo_InsertFolderPaths(Hashtable dbKey)
        {
            string sql =
@"
insert into FolderPaths (LeafID, Hop, NodeID)
select P2.LeafID, PD.Hop + P2.Hop + 1, PD.NodeID
from FolderPaths as P1, FolderPaths as P2, FolderPaths as PD
where P1.NodeID = '@sourceFolderId'
  and P1.LeafID = P2.LeafID
  and P1.Hop = P2.Hop
  and PD.LeafID = '@destinationParentId'
  and not exists (
        select * from FolderPaths as P3
        where P3.NodeID = '@sourceFolderId'
          and P3.LeafID = '@destinationParentId')";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        /// <summary>
        /// Besides moving the folder, this stamps LastWriteTime with Now(), and it skips folders
        /// already under the destination.
        /// </summary>
        public int MoveTo_UpdateFolders(Hashtable dbKey)
        {
            string sql =
@"
update Folders set ParentID = '@destinationParentId', LastWriteTime = Now()
where FolderID = '@sourceFolderId'
  and ParentID <> '@destinationParentId'";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }


        #endregion
    }
}
