/*
 * Reads and writes the ComponentReference table, where each row says that ComponentID contains
 * ReferenceComponentID in a given Quantity, forming a parts-list hierarchy. The single-link
 * methods bind their values as named parameters and hand them to the shared MdbAccessor. The
 * structure loaders flatten up to five or six levels into one row per path through chained left
 * joins. selectFirstParentComponent walks the links upward, recursing when a chain is deeper than
 * its query reaches. Several reads leave out components whose RecycleBinFlg is set, and they count
 * both NULL and 0 as outside the bin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	// ----------------------------------------------------
	// クラス名	： MdbComponentReference
	// 説明		： MDB用コンポーネント参照情報テーブルI/F実装クラス
	// ----------------------------------------------------
	// 入　力	： 
	// 出　力	： 
	// 補　足	： 
	// 作成日	： 2007/03/26 
	//----------------------------------------------------
	// 変更日	： 
	//----------------------------------------------------

	class MdbComponentReference : IDbComponentReference
	{
		/// <summary>
		/// Used only to record circular configurations just before the exception is thrown.
		/// </summary>
		private static readonly log4net.ILog logger =
	log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		#region private メンバフィールド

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
		// メソッド名	： MdbComponentReference
		// 説明　　　	： MdbComponentReferenceクリラスのインスタンスを初期化する。
		// ------------------------------------------------
		// 入　力	： 
		// 出　力	： MdbComponentReferenceインスタンス
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public MdbComponentReference( MdbAccessor access )
		{
			_accessor = access;
		}

		#region Delete

		// ------------------------------------------------
		// メソッド名	： Delete
		// 説明　　　	： コンポーネント参照情報を削除する。
		// ------------------------------------------------
		// 入　力	： 	componentId				コンポーネントID
		// 入　力	： 	referenceComponentID	参照部品へのコンポーネントID
		// 出　力	： 
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public int Delete( string componentId, string referenceComponentID )
		{
			// Removes the single link between one containing component and one referenced
			// component; the call goes through Update, and its return value is handed straight
			// back.
			StringBuilder sql = new StringBuilder();

			sql.AppendLine("DELETE FROM ComponentReference ");
			sql.AppendLine("WHERE ComponentID = @ComponentID ");
			sql.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");
		
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ComponentID", componentId );
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Update( sql.ToString(), param );
		}

		/// <summary>
		/// コンポーネント参照情報を削除する。（ComponentID）
		/// </summary>
		/// <param name="componentId">コンポーネントID</param>
		/// <returns></returns>
		public int Delete( string componentId )
		{
			// Removes every link owned by componentId and leaves untouched the links that point at
			// it.
			StringBuilder sql = new StringBuilder();

			sql.AppendLine( "DELETE FROM ComponentReference " );
			sql.AppendLine( "WHERE ComponentID = @ComponentID " );
			
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ComponentID", componentId );

			return _accessor.Update( sql.ToString(), param );
		}

		/// <summary>
		/// コンポーネント参照情報を削除する。（ReferenceComponentID）
		/// </summary>
		/// <param name="referenceId">所属先部品ID</param>
		/// <returns></returns>
		public int DeleteByReferenceID( string referenceId )
		{
			// Counterpart of Delete(componentId): removes every link that points at referenceId,
			// whatever component contains it.
			StringBuilder sql = new StringBuilder();

			sql.AppendLine( "DELETE FROM ComponentReference " );
			sql.AppendLine( "WHERE ReferenceComponentID = @ReferenceComponentID " );

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ReferenceComponentID", referenceId );

			return _accessor.Update( sql.ToString(), param );
		}
		#endregion

		#region update

		// ------------------------------------------------
		// メソッド名	： Update
		// 説明　　　	： コンポーネント参照情報の数量を更新する。
		// ------------------------------------------------
		// 入　力	： 	componentId				コンポーネントID
		// 入　力	： 	referenceComponentID	参照部品へのコンポーネントID
		// 入　力	： 	quantity				数量
		// 出　力	： 
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public int Update( string componentId, string referenceComponentID, int quantity)
		{
			// Changes only the quantity of an existing link; when the pair has no row, nothing is
			// added.
			StringBuilder sql = new StringBuilder();
		
			sql.AppendLine("UPDATE ComponentReference ");
			sql.AppendLine("SET Quantity = @Quantity");
			sql.AppendLine("WHERE ComponentID = @ComponentID ");
			sql.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@Quantity", quantity );
			param.Add( "@ComponentID", componentId );
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Update( sql.ToString(), param );
		}

		/// <summary>
		/// コンポーネントID更新メソッド
		/// </summary>
		/// <param name="orgComponentId">旧コンポーネントID</param>
		/// <param name="referenceComponentID">参照部品へのコンポーネントID</param>
		/// <param name="newComponentId">新コンポーネントID</param>
		/// <returns></returns>
		public int Update( string orgComponentId, string referenceComponentID, string newComponentId )
		{
			// Moves an existing link to a new containing component by rewriting ComponentID;
			// ReferenceComponentID and Quantity keep their values.
			StringBuilder sql = new StringBuilder();

			sql.AppendLine("UPDATE ComponentReference ");
			sql.AppendLine("SET ComponentID = @NewComponentID");
			sql.AppendLine("WHERE ComponentID = @ComponentID ");
			sql.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");
		
			Dictionary<string, object> param = new Dictionary<string,object>();
			param.Add( "@NewComponentID", newComponentId );
			param.Add( "@ComponentID", orgComponentId );
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Update( sql.ToString(), param );		
		}

		#endregion

		#region SELECT
		// ------------------------------------------------
		// メソッド名	： Select
		// 説明　　　	： コンポーネント参照情報を取得する。
		// ------------------------------------------------
		// 入　力	： 	componentId				コンポーネントID
		// 入　力	： 	referenceComponentID	参照部品へのコンポーネントID
		// 出　力	： 
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public VSDDDataReader Select( string componentId, string referenceComponentID )
		{
			StringBuilder sql = new StringBuilder();
			// The aliases ChildComponentID and NumberOfChild are the column names that readers of
			// this result must use.
			sql.AppendLine("SELECT ComponentID, ReferenceComponentID AS ChildComponentID, Quantity AS NumberOfChild ");
			sql.AppendLine("FROM ComponentReference ");
			sql.AppendLine("WHERE ComponentID = @ComponentID ");
			sql.AppendLine("AND ReferenceComponentID = @ReferenceComponentID; ");

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ComponentID", componentId );
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Select( sql.ToString(), param );
		}

		/// <summary>
		/// 参照情報取得
		/// </summary>
		/// <param name="componentId">呼出部品ID</param>
		/// <returns>参照情報データ</returns>
		public VSDDDataReader Select( string componentId )
		{
			StringBuilder sql = new StringBuilder();

			// The inner join drops links whose referenced component has no Components row and adds
			// that component's name and type.
			sql.AppendLine( "SELECT R.ComponentID, R.ReferenceComponentID, R.Quantity, CR.Name AS ReferenceComponentName, CR.Type AS ReferenceComponentType " );
			sql.AppendLine( "FROM ComponentReference AS R " );
			sql.AppendLine( "INNER JOIN Components AS CR ON R.ReferenceComponentID = CR.ComponentID " );
			sql.AppendLine( "WHERE R.ComponentID = @ComponentID " );

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ComponentID", componentId );

			return _accessor.Select( sql.ToString(), param );
		}

		/// <summary>
		/// 参照情報取得（参照先部品ID）
		/// </summary>
		/// <param name="referenceComponentID">被参照先部品ID</param>
		/// <returns>参照情報データ</returns>
		public VSDDDataReader SelectByReferenceComponentID( string referenceComponentID )
		{
			StringBuilder sql = new StringBuilder();

			// No join here, so links are returned whether or not the containing component is in
			// the recycle bin.
			sql.AppendLine( "SELECT ComponentID, ReferenceComponentID, Quantity " );
			sql.AppendLine( "FROM ComponentReference " );
			sql.AppendLine( "WHERE ReferenceComponentID = @ReferenceComponentID " );

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Select( sql.ToString(), param );
		}

		/// <summary>
		/// 参照情報取得
		/// </summary>
		/// <param name="referenceComponentID">被参照先部品ID</param>
		/// <returns>参照情報データ</returns>
		public VSDDDataReader SelectByReferenceComponentIDWithOutRecycleBin( string referenceComponentID )
		{
			StringBuilder sql = new StringBuilder();

			sql.AppendLine( "SELECT R.ComponentID, R.ReferenceComponentID, R.Quantity " );
			sql.AppendLine( "FROM ComponentReference R " );
			sql.AppendLine( "INNER JOIN Components AS CR " );
			sql.AppendLine( "ON R.ComponentID = CR.ComponentID " );
			sql.AppendLine( "WHERE R.ReferenceComponentID = @ReferenceComponentID " );
			// The bin filter applies to the containing component R.ComponentID, not to the
			// referenced one.
			sql.AppendLine( "AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL) " );

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ReferenceComponentID", referenceComponentID );

			return _accessor.Select( sql.ToString(), param );
		}

		/// <summary>
		/// 参照数取得
		/// </summary>
		/// <param name="componentId">コンポーネントID</param>
		/// <returns></returns>
		public int GetReferencedCount( string componentId )
		{
			StringBuilder sql = new StringBuilder();

			sql.AppendLine( "SELECT COUNT(*) AS CNT " );
			sql.AppendLine( "FROM ComponentReference AS CR " );
			sql.AppendLine( "INNER JOIN Components AS C ON CR.ComponentID = C.ComponentID " );
			sql.AppendLine( "WHERE CR.ReferenceComponentID = @ReferenceComponentID " );
			sql.AppendLine( "AND ( C.RecycleBinFlg = 0 OR C.RecycleBinFlg IS NULL ) " );

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ReferenceComponentID", componentId );

			int retValue = 0;
			// Counts the components outside the bin that contain componentId; only the first row
			// is read, and 0 comes back when the reader yields none.
			using( VSDDDataReader sdr = _accessor.Select( sql.ToString(), param ) )
			{
				while( sdr.Read() )
				{
					retValue = sdr.GetInt16( "CNT" );
					break;
				}
			}

			return retValue;
		}

		// ------------------------------------------------
		// メソッド名	： LoadReferenceStructure
		// 説明　　　	： ComponentIDの組付け構造(部品表階層)を一括読み込み
		// ------------------------------------------------
		// 入　力	： 	componentIdList			コンポーネントIDリスト
		// 入　力	：	excludeTypeList			読み込み対象外Typeリスト
		// 出　力	： 
		// 補　足	： 
		// 作成日　	： 2009/08/25
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public VSDDDataReader LoadReferenceStructure( List<string> componentIdList,IList<string> excludeTypeList )
		{
			StringBuilder sb = new StringBuilder();

			// Each row is one containment path from a listed component: C1 is level 1, Tn links
			// level n to level n+1, and CNTn+1 is the quantity on that link. Levels 2 to 5 come
			// from Components filtered to rows outside the bin. ID6 is read straight from T5, with
			// no name, type or bin check.
			sb.AppendLine( "SELECT " );
			sb.AppendLine( "    C1.ComponentID AS ID1 " );
			sb.AppendLine( "    ,C2.ComponentID AS ID2 " );
			sb.AppendLine( "    ,C3.ComponentID AS ID3 " );
			sb.AppendLine( "    ,C4.ComponentID AS ID4 " );
			sb.AppendLine( "    ,C5.ComponentID AS ID5 " );
			sb.AppendLine( "    ,T5.ReferenceComponentID AS ID6 " );
			sb.AppendLine( "    ,T1.Quantity AS CNT2 " );
			sb.AppendLine( "    ,T2.Quantity AS CNT3 " );
			sb.AppendLine( "    ,T3.Quantity AS CNT4 " );
			sb.AppendLine( "    ,T4.Quantity AS CNT5 " );
			sb.AppendLine( "    ,T5.Quantity AS CNT6 " );
			sb.AppendLine( "    ,C1.Name AS NAME1 " );
			sb.AppendLine( "    ,C2.Name AS NAME2 " );
			sb.AppendLine( "    ,C3.Name AS NAME3 " );
			sb.AppendLine( "    ,C4.Name AS NAME4 " );
			sb.AppendLine( "    ,C5.Name AS NAME5 " );
			sb.AppendLine( "    ,C1.Type AS TYPE1 " );
			sb.AppendLine( "    ,C2.Type AS TYPE2 " );
			sb.AppendLine( "    ,C3.Type AS TYPE3 " );
			sb.AppendLine( "    ,C4.Type AS TYPE4 " );
			sb.AppendLine( "    ,C5.Type AS TYPE5 " );
			sb.AppendLine( "    ,C1.ParentID AS PARENTID1 " );
			sb.AppendLine( "    ,C2.ParentID AS PARENTID2 " );
			sb.AppendLine( "    ,C3.ParentID AS PARENTID3 " );
			sb.AppendLine( "    ,C4.ParentID AS PARENTID4 " );
			sb.AppendLine( "    ,C5.ParentID AS PARENTID5 " );
			sb.AppendLine( "    ,C2.RelatedID AS RelatedID2 " );
			sb.AppendLine( "    ,C3.RelatedID AS RelatedID3 " );
			sb.AppendLine( "    ,C4.RelatedID AS RelatedID4 " );
			sb.AppendLine( "    ,C5.RelatedID AS RelatedID5 " );
			sb.AppendLine( "FROM " );
			// Jet SQL needs every additional join wrapped in parentheses, which gives one opening
			// bracket per LEFT JOIN, nine in all.
			sb.AppendLine( "    ((((((((( Components C1 " );
			sb.AppendLine( "    LEFT JOIN ComponentReference T1 ON C1.ComponentID = T1.ComponentID)  " );
			// With left joins against filtered sets, a binned child turns ID2 and every deeper
			// level into NULL while CNT2 still holds T1's quantity. A component with no links
			// still gives one row with only level 1 filled.
			sb.AppendLine( "    LEFT JOIN ( SELECT * FROM Components WHERE RecycleBinFlg IS NULL OR RecycleBinFlg <> 1 ) C2 ON T1.ReferenceComponentID = C2.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ComponentReference T2 ON C2.ComponentID = T2.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ( SELECT * FROM Components WHERE RecycleBinFlg IS NULL OR RecycleBinFlg <> 1 ) C3 ON T2.ReferenceComponentID = C3.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ComponentReference T3 ON C3.ComponentID = T3.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ( SELECT * FROM Components WHERE RecycleBinFlg IS NULL OR RecycleBinFlg <> 1 ) C4 ON T3.ReferenceComponentID = C4.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ComponentReference T4 ON C4.ComponentID = T4.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ( SELECT * FROM Components WHERE RecycleBinFlg IS NULL OR RecycleBinFlg <> 1 ) C5 ON T4.ReferenceComponentID = C5.ComponentID)  " );
			sb.AppendLine( "    LEFT JOIN ComponentReference T5 ON C5.ComponentID = T5.ComponentID)  " );
			sb.AppendLine( "WHERE " );

			Dictionary<string, Object> param = new Dictionary<string, Object>();


			// The limit is checked after the SELECT text is built: 2001 ids throw, 2000 pass.
			if( componentIdList.Count > 2000 )
			{
				throw new ApplicationException( "Error. Count of ComponentID over 2000." );
			}
			else
			{
				int num = 0;
				sb.AppendLine( "    C1.ComponentID IN ( " );
				foreach( string id in componentIdList )
				{
					if( num != 0 )
					{
						sb.Append( ", " );
					}
					sb.Append( "@componentID" );
					sb.Append( num );
					// Ids are bound as @componentID0, @componentID1 and so on, each after passing
					// through Component.GetRealId.
					param.Add( string.Format( "@componentID{0}", num ), Fenvilin.VSDD.Components.Component.GetRealId( id ) );
					num++;
				}
				sb.Append( ")" );
			}
			// Ascending names, level by level, keep paths that share a prefix next to each other.
			sb.AppendLine( " ORDER BY C1.Name, C2.Name, C3.Name, C4.Name, C5.Name" );//注意：ソート順はdesc禁止
			return _accessor.Select( sb.ToString(), param );
		}

		/// <summary>
		/// 旧部品表階層取得
		/// </summary>
		/// <param name="componentIdList">取得対象とする部品ID</param>
		/// <param name="excludeTypeList">取得対象から除外する部品Typeリスト</param>
		/// <returns>部品表階層取得</returns>
		public VSDDDataReader LoadOldReferenceStructure( List<string> componentIdList, IList<string> excludeTypeList )
		{
			// Reads one level only, taking children from Components rows whose ParentID is the
			// listed component instead of from ComponentReference. A component with no children
			// still gives one row with NULL child columns.
			StringBuilder sb = new StringBuilder();

			sb.AppendLine( "SELECT " );
			sb.AppendLine( "    C1.ComponentID AS ID " );
			sb.AppendLine( "    ,C1.Name AS NAME " );
			sb.AppendLine( "    ,C1.Type AS TYPE " );
			sb.AppendLine( "    ,C2.ComponentID AS CHILDID " );
			sb.AppendLine( "    ,C2.Name AS CHILDNAME " );
			sb.AppendLine( "    ,C2.Type AS CHILDTYPE " );
			sb.AppendLine( "    ,C2.Quantity AS CNT " );
			sb.AppendLine( "FROM " );
			sb.AppendLine( "    Components C1 " );
			sb.AppendLine( "    LEFT JOIN Components C2 ON C1.ComponentID = C2.ParentID  " );
			sb.AppendLine( "WHERE " );

			Dictionary<string, Object> param = new Dictionary<string, Object>();


			if( componentIdList.Count > 2000 )
			{
				throw new ApplicationException( "Error. Count of ComponentID over 2000." );
			}
			else
			{
				int num = 0;
				sb.AppendLine( "    C1.ComponentID IN ( " );
				foreach( string id in componentIdList )
				{
					if( num != 0 )
					{
						sb.Append( ", " );
					}
					sb.Append( "@componentID" );
					sb.Append( num );
					param.Add( string.Format( "@componentID{0}", num ), Fenvilin.VSDD.Components.Component.GetRealId( id ) );
					num++;
				}
				sb.Append( ")" );
			}

			//除外Type
			if (excludeTypeList != null && excludeTypeList.Count > 0)
			{
				for (int i = 0; i < excludeTypeList.Count; i++)
				{
					// Example: two excluded types add @Type0 and @Type1, each filtering the parent
					// type and any non-NULL child type. The parent test has no NULL guard, so rows
					// where C1.Type is NULL drop out as well.
					sb.AppendFormat(" AND C1.Type <> @Type{0} AND (C2.Type IS NULL OR C2.Type <> @Type{0})", i);
					param.Add(String.Format("@Type{0}", i), excludeTypeList[i]);
				}
			}

			sb.AppendLine( " ORDER BY C2.Name" );
			return _accessor.Select( sb.ToString(), param );
		}

		#endregion

		#region INSERT
		// ------------------------------------------------
		// メソッド名	： Insert
		// 説明　　　	： 新しいコンポーネント参照情報を登録する。
		// ------------------------------------------------
		// 入　力	： 	componentId				親コンポーネントID
		// 入　力	： 	childComponentId		子コンポーネントID	
		// 入　力	： 	numberOfChild			子コンポーネントIDが指し示すコンポーネントの数
		// 出　力	： 
		// 補　足	： 
		// 作成日　	： 
		// ------------------------------------------------
		// 変更日	： 
		// ------------------------------------------------
		public int Insert( string componentId, string childComponentId, int numberOfChild )
		{
			StringBuilder sql = new StringBuilder();
			sql.AppendLine("INSERT INTO ComponentReference ");
			// No column list is given, so these three values fill the table's columns by position.
			sql.AppendLine("VALUES ( @ComponentID, @ReferenceComponentID, @Quantity ); ");

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add( "@ComponentID", componentId );
			param.Add( "@ReferenceComponentID", childComponentId );
			param.Add( "@Quantity", numberOfChild );

			return _accessor.Insert( sql.ToString(), param );
		}

		#endregion

		/// <summary>
		///最上位親部品を取得する。
		/// </summary>
		/// <param name="componentId"></param>
		/// <returns>最上位親部品IDリスト</returns>
		public List<string> selectFirstParentComponent( string componentId )
		{
			// Fallback result value; each row replaces it with that row's last non-empty id.
			string rootId = componentId;
			// Walks containment upward. CR1 holds the links owned by componentId, so ID1 is
			// componentId itself; each CRn+1 is a link that references the previous level, which
			// makes ID2 its container and so on up to ID6. A path drops out entirely when any
			// component on it is in the bin, and nothing is returned when componentId owns no
			// links.
			string sql = new StringBuilder()
				.AppendLine( "" ) 
				.AppendLine( "SELECT " )
				.AppendLine( "    CR1.ComponentID AS ID1 " )
				.AppendLine( "    ,CR2.ComponentID AS ID2 " )
				.AppendLine( "    ,CR3.ComponentID AS ID3 " )
				.AppendLine( "    ,CR4.ComponentID AS ID4 " )
				.AppendLine( "    ,CR5.ComponentID AS ID5 " )
				.AppendLine( "    ,CR6.ComponentID AS ID6 " )
				.AppendLine( "FROM " )
				.AppendLine( "    (((((((((((ComponentReference CR1 " )
				.AppendLine( "    LEFT JOIN Components C1 ON CR1.ComponentID = C1.ComponentID ) " )
				.AppendLine( "    LEFT JOIN ComponentReference CR2 ON CR1.ComponentID = CR2.ReferenceComponentID)  " )
				.AppendLine( "    LEFT JOIN Components C2 ON CR2.ComponentID = C2.ComponentID ) " )
				.AppendLine( "    LEFT JOIN ComponentReference CR3 ON CR2.ComponentID = CR3.ReferenceComponentID)  " )
				.AppendLine( "    LEFT JOIN Components C3 ON CR3.ComponentID = C3.ComponentID ) " )
				.AppendLine( "    LEFT JOIN ComponentReference CR4 ON CR3.ComponentID = CR4.ReferenceComponentID)  " )
				.AppendLine( "    LEFT JOIN Components C4 ON CR4.ComponentID = C4.ComponentID ) " )
				.AppendLine( "    LEFT JOIN ComponentReference CR5 ON CR4.ComponentID = CR5.ReferenceComponentID)  " )
				.AppendLine( "    LEFT JOIN Components C5 ON CR5.ComponentID = C5.ComponentID ) " )
				.AppendLine( "    LEFT JOIN ComponentReference CR6 ON CR5.ComponentID = CR6.ReferenceComponentID)  " )
				.AppendLine( "    LEFT JOIN Components C6 ON CR6.ComponentID = C6.ComponentID ) " )
				.AppendLine( "WHERE ( C1.RecycleBinFlg IS NULL OR C1.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND ( C2.RecycleBinFlg IS NULL OR C2.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND ( C3.RecycleBinFlg IS NULL OR C3.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND ( C4.RecycleBinFlg IS NULL OR C4.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND ( C5.RecycleBinFlg IS NULL OR C5.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND ( C6.RecycleBinFlg IS NULL OR C6.RecycleBinFlg = 0 ) " )
				.AppendLine( "AND CR1.ComponentID = @ComponentID  " )
				.ToString();

			List<string> list = new List<string>();
			Dictionary<string, object> param = new Dictionary<string, object>() { { "@ComponentID", componentId } };
			using (VSDDDataReader reader = _accessor.Select(sql, param))
			{
				while (reader.Read())
				{
					List<string> temp = new List<string>();
					// Example: X owns two links, Y contains X, and nothing contains Y. The query
					// gives two rows X, Y, NULL…; each row sets rootId to Y, so the list becomes
					// Y, Y, one entry per row.
					for( int i = 1; i <= 5; i++ )
					{
						string str = reader.GetString( String.Format( "ID{0}", i ) );
						if( String.IsNullOrEmpty( str ) )
						{
							break;
						}
						else
						{
							// A repeated id within the first five levels means the containment
							// loops, so the walk ends with an exception instead of cycling.
							if( temp.Contains( str ) )
							{
								string mes = "Product/Parts configulation is circulating. ";
								logger.Error( mes );
								throw new ApplicationException( mes );
							}
							rootId = str;
							temp.Add( str );
						}
					}

					// A non-empty ID6 means the chain runs deeper than the query reaches. ID6 is
					// checked against the five ids above, and then the walk restarts from ID6,
					// whose roots stand in for this row's rootId.
					string comId6 = reader.GetString( "ID6" );
					if( !String.IsNullOrEmpty( comId6 ) && temp.Contains( comId6 ) )
					{
						string mes = "Product/Parts configulation is circulating. ";
						logger.Error( mes );
						throw new ApplicationException( mes );
					}
					if( !String.IsNullOrEmpty( comId6 ) )
					{
						List<string> tempList = selectFirstParentComponent( comId6 );
						list.AddRange(tempList);
					}
					else
					{
						list.Add( rootId );
					}
				}
			}

			return list;
		}
		/// <summary>
		/// コンポーネント参照情報を削除する
		/// </summary>
		/// <param name="selKey">削除対象の部品IDリストを含むキー</param>
		/// <returns></returns>
		public int Delete( System.Collections.Hashtable selKey )
		{
			// SqlMake replaces the bracketed token with the id list from selKey. No parameters are
			// bound, so null is passed to Update.
			string sql = "DELETE FROM ComponentReference WHERE ComponentID IN ( [@strIdList] )";
			// SQL文にキーを埋め込む
			sql = Common.DBHandlingUtil.SqlMake( sql, selKey );

			Dictionary<string, object> param = null;

			return _accessor.Update( sql, param );
		}

		#endregion
	}
}
