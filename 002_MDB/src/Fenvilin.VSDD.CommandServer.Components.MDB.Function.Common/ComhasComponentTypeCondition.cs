/*
 * Searches a tree of PISearchCondition objects for particular leaf conditions, descending
 * recursively into PIOrCondition and PIAndCondition groups. hasComponentTypeCondition reports the
 * first component-type condition in depth-first order and returns its value through typeVal.
 * hasBlankingCategory reports whether any category condition equals "Blanking", ignoring case.
 * Neither method takes into account whether a match sits under an OR group or an AND group.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Engine;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.Shell.PISearchConditions;

	/// <summary>
	/// [VSDDサーバーMDB]指定した検索条件にコンポーネント(タイプ)条件が含まれているかをチェックします。
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/09/22</para>
	/// </remarks>
	///
	internal class ComhasComponentTypeCondition : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComhasComponentTypeCondition(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 指定した検索条件にコンポーネント(タイプ)条件が含まれているかをチェックします。
		/// </summary>
		/// <param name="conds">検索条件リスト</param>
		/// <param name="typeVal">コンポーネントタイプ名</param>
		/// <returns>チェック結果</returns>
		///
		internal bool hasComponentTypeCondition(IList<PISearchCondition> conds, ref string typeVal)
		{
			// typeVal is reset on every call, recursive ones included, so a search that finds
			// nothing leaves it null.
			typeVal = null;
			// conds must not be null; foreach would throw on a null list.
			foreach (PISearchCondition cond in conds)
			{
				if (cond is PIOrCondition)
				{
					PIOrCondition orCond = (PIOrCondition)cond;
					// A match inside a nested group returns at once, so for [And[Category,
					// ComponentType "X"], ComponentType "Y"] the result is true with typeVal "X".
					if (hasComponentTypeCondition(orCond.Conditions, ref typeVal))
					{
						return true;
					}
				}
				else if (cond is PIAndCondition)
				{
					PIAndCondition andCond = (PIAndCondition)cond;
					if (hasComponentTypeCondition(andCond.Conditions, ref typeVal))
					{
						return true;
					}
				}
				else if (cond is PIComponentTypeCondition)
				{
					typeVal = ((PIComponentTypeCondition)cond).Value;
					return true;
				}
			}
			// Condition types other than groups and component-type leaves are skipped.
			return false;
		}

		/// <summary>
		/// 指定した検索条件にコンポーネント(ブランキング)条件が含まれているかをチェックします。
		/// </summary>
		/// <param name="conds">検索条件リスト</param>
		/// <returns>チェック結果</returns>
		///
		internal bool hasBlankingCategory(IList<PISearchCondition> conds)
		{
			// Only a category condition whose Value equals "Blanking", ignoring case, counts;
			// other categories are passed over and the search goes on, returning true at the first
			// hit at any depth.
			foreach (PISearchCondition cond in conds)
			{
				if (cond is PIOrCondition)
				{
					PIOrCondition orCond = (PIOrCondition)cond;
					if (hasBlankingCategory(orCond.Conditions))
					{
						return true;
					}
				}
				else if (cond is PIAndCondition)
				{
					PIAndCondition andCond = (PIAndCondition)cond;
					if (hasBlankingCategory(andCond.Conditions))
					{
						return true;
					}
				}
				else if ((cond is PICategoryCondition) &&
					("Blanking".Equals(((PICategoryCondition)cond).Value, StringComparison.OrdinalIgnoreCase)))
				{
					return true;
				}
			}
			return false;
		}
	}
}
