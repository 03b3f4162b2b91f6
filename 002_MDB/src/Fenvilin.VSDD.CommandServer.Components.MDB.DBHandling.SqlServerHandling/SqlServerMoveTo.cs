/*
 * Runs the SQL steps for moving a component or a folder under a new parent. ComponentPaths and
 * FolderPaths hold ancestor (NodeID), descendant (LeafID) pairs with their distance Hop, next to
 * the ParentID column in Components and Folders. For folders, MoveTo_DeleteFolderPaths must run
 * before MoveTo_InsertFolderPaths: the delete removes each row that places a subtree leaf farther
 * up than the moved folder, and that would include the rows the insert adds. Each method fills its
 * tokens from the given Hashtable through DBHandlingUtil.SqlMake.
 */
using System;
using System.Linq;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using System.Collections;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    public class SqlServerMoveTo : IDbMoveTo, IDbHandling
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            set { _accessor = (SqlServerAccessor)value; }
        }

        public SqlServerMoveTo(SqlServerAccessor acces)
        {
            _accessor = acces;
        }


        /// <summary>
        /// コンポーネントの移動時に使用するテーブルComponentPaths
        /// 移動した後に古い参照パスの削除を行う
        /// </summary>
        public int MoveTo_DeleteComponentPaths(Hashtable keys)
        {
            // For each leaf the source reaches at Hop h, this deletes that leaf's rows with a
            // larger Hop, which are its links to the source's old ancestors. For example, a leaf 1
            // hop below the source loses its rows at Hop 2 and 3, while paths inside the subtree
            // stay. Nothing is deleted if the destination already lies under the source.
            string sqlStr = @"
delete P2 from ComponentPaths as P1, ComponentPaths as P2
where P1.NodeID = '@sourceComponentId'
and P1.LeafID = P2.LeafID
and P1.Hop < P2.Hop
and not exists (
    select * from ComponentPaths as P3
    where P3.NodeID = '@sourceComponentId'
      and P3.LeafID = '@destinationParentId')";

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, keys);

            return _accessor.Delete(sqlStr);
        }

        /// <summary>
        /// コンポーネントの移動時に使用するテーブルComponents
        /// コモンズ管理情報の変更
        /// </summary>
        public int MoveTo_UpdateComponent(Hashtable keys)
        {
            string sqlStr = "";
            // The ParentID <> destination test makes the update affect 0 rows when the component
            // is already under the destination.
            sqlStr = @"
            update Components set ParentID = '@destinationParentId'
            where ComponentID = '@sourceComponentId'
            and ParentID <> '@destinationParentId'";

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, keys);

            return _accessor.Update(sqlStr);
        }

        /// <summary>
        /// 立面図移動時に関連している次数1・2部品を抽出する
        /// 元コンポーネントに対して一致する名称で移動先の同一タイプのコンポーネントを抽出するため
        /// 複数、存在する可能性があるため、データリーダーで返却する。
        /// </summary>
        public VSDDDataReader MoveTo_SelectComponent(Hashtable selectKeys)
        {
            // Finds components under the destination with the same Name and Type as the source;
            // there can be several matches.
            string sqlStr = @"
select C1.ComponentID, C1.CreationTime
from Components as C1, Components as C2
where C1.ParentID = '@destinationParentId'
and C1.Name = C2.Name and C1.Type = C2.Type
and C2.ComponentID = '@sourceComponentId'";

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selectKeys);

            return _accessor.Select(sqlStr);
        }
        /// <summary>
        /// フォルダの移動時に使用するテーブルFolderPaths
        /// 古い参照パスの削除
        /// </summary>
        public int MoveTo_DeleteFolderPaths(Hashtable dbKey)
        {
            // Works the same way as the component path delete, but on FolderPaths, and it is
            // skipped when the destination is under the source folder.
            string sqlStr = @"
delete P2 from FolderPaths as P1, FolderPaths as P2
where P1.NodeID = '@sourceFolderId'
  and P1.LeafID = P2.LeafID
  and P1.Hop < P2.Hop
  and not exists (
        select * from FolderPaths as P3
        where P3.NodeID = '@sourceFolderId'
          and P3.LeafID = '@destinationParentId')";

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, dbKey);

            return _accessor.Delete(sqlStr);
        }

        /// <summary>
        /// フォルダの移動時に使用するテーブルFolderPaths
        /// パスの挿入
        /// </summary>
        public int MoveTo_InsertFolderPaths(Hashtable dbKey)
        {
            // Links each leaf of the moved subtree to each destination path row PD. For example, a
            // leaf 2 hops below the source and PD.Hop 1 give a new row with Hop 2 + 1 + 1 = 4,
            // where the extra 1 is the new source-to-destination link.
            String sqlStr = @"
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

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, dbKey);
            return _accessor.Delete(sqlStr);
        }

        /// <summary>
        /// フォルダの移動時に使用するテーブルFolders
        /// 親フォルダの変更
        /// </summary>
        public int MoveTo_UpdateFolders(Hashtable dbKey)
        {
            // Sets the new parent and stamps LastWriteTime with GETDATE(). A folder already under
            // the destination is left unchanged.
            String sqlStr = @"
update Folders set ParentID = '@destinationParentId', LastWriteTime = GETDATE()
where FolderID = '@sourceFolderId'
  and ParentID <> '@destinationParentId'";

            sqlStr = DBHandlingUtil.SqlMake(sqlStr, dbKey);
            return _accessor.Delete(sqlStr);
        }
    }
}
