/*
 * Lists every program recorded for a component together with its SEM model update time, as one
 * encoded string per program. The public method is synchronized on the instance and forwards to
 * the internal overload. That overload strips the component ID to its real form and reads the
 * update-time handler's program rows. For each row it converts the program ID to its program keys
 * and encodes a ProgramUpdateTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using log4net;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// SEMモデルの更新時間を取得
    /// </summary>
    public class FuncLoadSemModelUpdateTimeAllPrograms : BaseFunction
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
        public FuncLoadSemModelUpdateTimeAllPrograms(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public List<string> LoadSemModelUpdateTimeAllPrograms(CommandContext commandContext, string componentId)
        /// <summary>
        /// SEMモデルの更新時間を全プログラムから取得
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>SEMモデルの更新時間</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> LoadSemModelUpdateTimeAllPrograms(CommandContext commandContext, string componentId)
        {
            // Synchronization applies only to this entry point; calls made directly to the
            // internal overload are not serialized by it.
            return this.LoadSemModelUpdateTimeAllPrograms(componentId);
        }
        #endregion

        #region internal List<string> LoadSemModelUpdateTimeAllPrograms(string componentId)
        /// <summary>
        /// SEMモデルの更新時間を全プログラムから取得
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>SEMモデルの更新時間</returns>
        internal List<string> LoadSemModelUpdateTimeAllPrograms(string componentId)
        {
            // DBに渡す IDからPrefixを除去したものを componentIdに設定する。
            string realId = Component.GetRealId(componentId);

            // リストを作る
            List<string> list = new List<string>();
            // The handler and the ID converter are created once per call and reused for every row.
            IDbSemModelUpdateTime dbServerSemModelUpdateTime = this.FuncData.DBManager.GetServerHandlingSemModelUpdateTime();
            ComChangeProgramIdToProgramKeys comChangeProgramIdToProgramKeys = new ComChangeProgramIdToProgramKeys(FuncData);

            // 全Programの取得
            using (VSDDDataReader reader = dbServerSemModelUpdateTime.SelectAlllPrograms(realId))
            {
                // Rows are processed in the reader's order, and each adds exactly one string. A
                // component with no programs gives an empty list.
                while (reader.Read())
                {
                    // ProgramID is cast directly to string, so a DBNull or non-string value throws
                    // InvalidCastException.
                    string programId = (String)reader.GetValue("ProgramID");
                    // The raw Program column value is handed to loadUpdateTime to produce the
                    // DateTime.
                    DateTime updateTime = dbServerSemModelUpdateTime.loadUpdateTime(reader.GetValue("Program"));
                    // ProgramUpdateTime carries the converted program keys, the raw ID and the
                    // time. WcfEncode turns it into the string that is returned.
                    ProgramUpdateTime programUpdateTime = new ProgramUpdateTime(
                                                                comChangeProgramIdToProgramKeys.ChangeProgramIdToProgramKeys(programId), 
                                                                programId, 
                                                                updateTime);
                    list.Add(programUpdateTime.WcfEncode());
                }
            }

            return list;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
