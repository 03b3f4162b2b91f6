/*
 * Maintains the ComponentPaths table, which holds one row per ancestor for every component: LeafID
 * is the component, NodeID is the ancestor, Hop is the distance between them, and a Hop 0 row
 * points the component at itself. Rows are added when a component is registered under a parent and
 * are removed by leaf. The same rows are read back to expand a subtree along with each member's
 * ancestor chain, or to list every descendant of given nodes. Three of the queries are filled in
 * by DBHandlingUtil.SqlMake from a Hashtable of keys, and the descendant lookup binds its ids as
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	// ----------------------------------------------------
	// クラス名	： MdbComponentPaths
	// 説明		： MDB用コンポーネントパス情報テーブルI/F実装クラス
	// ----------------------------------------------------
	// 入　力	： 
	// 出　力	： 
	// 補　足	： 
	// 作成日	： 2007/03/26
	//----------------------------------------------------
	// 変更日	： 
	//----------------------------------------------------
	class MdbComponentPaths : IDbComponentPaths
	{
		#region private メンバフィールド
		/// <summary>
		/// Shared by every query in the class; set by the constructor or through Accessor.
		/// </summary>
		private MdbAccessor _accessor;

		#endregion

		#region メソッド

		#region export Accessor
		public IDbAccessor Accessor
		{
			get
			{
				return _accessor;
			}
			set
			{
				// The cast throws InvalidCastException when the assigned accessor is not an
				// MdbAccessor.
				_accessor = (MdbAccessor)value;
			}
		}

		#endregion

		// ------------------------------------------------
		// メソッド名	： MdbComponentPaths
		// 説明　　　	： MdbComponentPathsクリラスのインスタンスを初期化する。
		// ------------------------------------------------
		// 入　力	： 
		// 出　力	： MdbComponentPathsインスタンス
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public MdbComponentPaths( MdbAccessor access )
		{
			_accessor = access;
		}

		// ------------------------------------------------
		// メソッド名	： DeleteComponentInternal
		// 説明　　　	： コンポーネントをパス情報テーブルから削除するクエリを発行する。
		// ------------------------------------------------
		// 入　力	： keys	削除対象コンポーネントの一覧
		// 出　力	： 更新件数
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public int DeleteComponentInternal( System.Collections.Hashtable keys )
		{
			// Removes every path row of the listed leaves, including each one's Hop 0 row; rows
			// where these components appear only as NodeID of other leaves stay. SqlMake replaces
			// the bracketed token with text from keys.
			string sql = @"
delete from ComponentPaths where
LeafID in ([@compIdQuueryIn])";

			// SQL文にキーを埋め込む
			sql = DBHandlingUtil.SqlMake( sql, keys );

			return _accessor.Delete( sql );
		}

		// ------------------------------------------------
		// メソッド名	： CreateComponentInternal
		// 説明　　　	： コンポーネントをパス情報テーブルに登録するクエリを発行する。
		// ------------------------------------------------
		// 入　力	： keys	登録コンポーネント
		// 出　力	： 更新件数
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public int CreateComponentInternal( System.Collections.Hashtable keys )
		{
			// Adds a Hop 0 self row, but only if the id already exists in Components, plus a copy
			// of every parent path row with Hop raised by one. Example: parent P with rows (P,0,P)
			// and (P,1,R) gives (N,0,N), (N,1,P) and (N,2,R). A parent without path rows yields
			// only the self row.
			string sql = @"
insert into ComponentPaths(LeafID, Hop, NodeID)
select * from
(
  select '@newComponentId' as LeafID, 0 as Hop, '@newComponentId' as NodeID from Components as C
  where C.ComponentID = '@newComponentId'
  union
  select '@newComponentId' as LeafID, P.Hop + 1 as Hop, P.NodeID from ComponentPaths as P
  where P.LeafID = '@parentId'
)";

			// SQL文にキーを埋め込む
			sql = DBHandlingUtil.SqlMake( sql, keys );

			return _accessor.Insert( sql );
		}

		// ------------------------------------------------
		// メソッド名	： BuildComponentPathMap
		// 説明　　　	： 選択したコンポーネントから展開する全コンポーネントのマップを作成する。
		// ------------------------------------------------
		// 入　力	： 	isFromComponent			true:コンポーネントフォルダツリー / false:製品フォルダツリー
		// 入　力	： 	selKey					展開先指定キー
		// 出　力	： 展開結果のデータリーダ
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public VSDDDataReader BuildComponentPathMap( bool isFromComponent, System.Collections.Hashtable selKey )
		{
			StringBuilder sql = new StringBuilder( 1024 );

			if( isFromComponent )
			{
				// Component tree: CP1 picks every leaf under @rootId, the root itself at Hop 0,
				// and the self-join on LeafID through CP2 returns each leaf's whole ancestor chain
				// with node names and types.
				sql.Append( @"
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
				// Product folder tree: starting components are those whose ParentID is @rootId
				// when folder recursion is off or the root is empty, or any folder in the
				// FolderPaths subtree of @rootId when recursion is on. With an empty root the
				// subtree starts from the top-level folders, except those that are both Type 'SP'
				// and named RECYCLER.
				sql.Append( @"
        select
          C1.ParentID as topComponentFolderId, CP1.Hop as componentDepth, CP1.LeafID as componentLeafId,
          CP2.Hop as componentHop, C1.Name as componentNodeName, C1.Type as componentNodeType
        from
          ComponentPaths as CP1, ComponentPaths as CP2, Components as C1, Components as C2
        where CP1.LeafID = CP2.LeafID
          and CP2.NodeID = C1.ComponentID
          and CP1.NodeID = C2.ComponentID
          and (   C2.ParentID = '@rootId' and ('@isFolderRecursive' = false or '@rootId' = '')
               or C2.ParentID in (
                    select FP.LeafID from Folders as F1, FolderPaths as FP
                    where (F1.FolderID = '@rootId' and '@rootId' <> ''
                             or F1.ParentID = '' and '@rootId' = '' and (F1.Type <> 'SP' or F1.Name <> 'RECYCLER') )
                      and F1.FolderID = FP.NodeID
                      and '@isFolderRecursive' = true
              )
        )
        " );
			}

			// With component recursion, CP1.Hop must be at least @targetComponentHop; otherwise it
			// must equal it. These two tokens are unquoted, so their values go in as bare numbers
			// and booleans. The order lists each leaf's chain from its farthest ancestor down to
			// the leaf.
			sql.Append( @"
          and (CP1.Hop >= @targetComponentHop and @isComponentRecursive = true
                 or CP1.Hop = @targetComponentHop and @isComponentRecursive = false)
        order by CP1.Hop, CP1.LeafID, CP2.Hop desc" );

			// SQL文にキーを埋め込む
			string selSql = DBHandlingUtil.SqlMake( sql.ToString(), selKey );

			return _accessor.Select( selSql );
		}

		/// <summary>
		/// ComponentID リストから子コンポーネントリストを取得
		/// </summary>
		/// <param name="strIds">カンマ区切りのComponentID String</param>
		/// <returns>ComponentPathsと、Componentsの内容のリスト</returns>
		public VSDDDataReader GetChildrenByIDs(string strIds)
		{
			// Returns descendants at any depth of the listed nodes, skipping their Hop 0 self
			// rows; the {0} slot receives only the generated parameter names.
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

			// IDリストをパラメータ化
			Dictionary<string, object> param = new Dictionary<string, object>();
			StringBuilder inList = new StringBuilder();
			// Null is treated as empty, which still gives one parameter with an empty id. Example:
			// "'A', 'B'" becomes "@id0, @id1" bound to A and B once spaces and single quotes are
			// trimmed.
			string[] ids = ( strIds ?? string.Empty ).Split( ',' );
			for( int n = 0; n < ids.Length; n++ )
			{
				if( n != 0 )
				{
					inList.Append( ", " );
				}
				string name = string.Format( "@id{0}", n );
				inList.Append( name );
				param.Add( name, ids[n].Trim().Trim( '\'' ) );
			}

			// SQL文にIDリスト文字列埋め込み
			sql = string.Format(sql, inList.ToString());

			return _accessor.Select(sql, param);
		}

		#endregion
	}
}
