/*
 * Returns the SEM model update times of one component as a single pipe-delimited string. The
 * update-time handler supplies a key-to-time dictionary for the component's real ID. Keys not
 * accepted by ComSemModelUpdateTime.IsSemModelKeyName are dropped, and the rest become alternating
 * key and time fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// SEMモデルの更新時間を取得
    /// </summary>
    public class FuncLoadSemModelUpdateTime : BaseFunction
    {
        #region フィールド
        /// <summary>
        /// 日付変換フォーマット定義
        /// </summary>
        private DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadSemModelUpdateTime(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public string LoadSemModelUpdateTime(CommandContext commandContext, string componentId)
        /// <summary>
        /// SEMモデルの更新時間を取得
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>SEMモデルの更新時間</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string LoadSemModelUpdateTime(CommandContext commandContext, string componentId)
        {
            // DBに渡す IDからPrefixを除去したものを componentIdに設定する。
            Dictionary<string, DateTime> revisions = this.FuncData.DBManager.GetServerHandlingSemModelUpdateTime()
                                                                                .SelectAll(Component.GetRealId(componentId));
            // A null dictionary yields an empty string, the same result as a dictionary with no
            // SEM keys.
            if (revisions == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            
            foreach (KeyValuePair<string, DateTime> revision in revisions)
            {
                if (ComSemModelUpdateTime.IsSemModelKeyName(revision.Key))
                {
                    // The separator goes in only between pairs, so the string has no leading or
                    // trailing '|'.
                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                    }
                    sb.Append(revision.Key);
                    sb.Append("|");
                    // DateTime.MinValue stands for no time and leaves an empty field. For example,
                    // K1 with MinValue followed by K2 with a time gives "K1||K2|" plus K2's
                    // formatted time.
                    if (DateTime.MinValue == revision.Value)
                    {
                        sb.Append(string.Empty);
                    }
                    else
                    {
                        // The invariant-culture pattern writes the date, the time and a trailing
                        // Z, without converting the value to UTC.
                        sb.Append(revision.Value.ToString(this.dtfi.UniversalSortableDateTimePattern));
                    }
                }
            }
            return sb.ToString();
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
