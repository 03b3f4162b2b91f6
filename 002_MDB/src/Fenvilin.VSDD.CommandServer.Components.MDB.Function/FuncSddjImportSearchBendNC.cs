/*
 * Finds bend NC records that match a newline-separated list of search conditions and returns the
 * matches in the same text format. Each condition holds four form-feed-separated fields: folder
 * path, component name, machine name, and creation and last write time. Each becomes a
 * parenthesised predicate built from QueryCond, and predicates are joined with OR and sent in
 * batches of MaxConditionCnt to SearchBendNC. getBendNC appends each result row to one shared
 * StringBuilder. Folder paths go through RenameFolderSddjToVsdd before querying and
 * RenameFolderVsddToSddj on the results.
 */
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// クラス名(Class name)     ：SddjImportSearchBendNC クラス<br />
    ///                                                                               <br />
    /// 機能概要(Functional overview) ：NCデータの取得<br />
    /// </summary>
    public class FuncSddjImportSearchBendNC : BaseFunction
    {
        #region 定数
        /// <summary>
        /// Log
        /// </summary>
        private static readonly log4net.ILog log
          = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// NCデータ検索条件SQL
        /// </summary>
        private const string QueryCond
            = "(F.Name='{0}' AND C.Name='{1}' AND C.Type LIKE 'BEND${2}$%' AND A.AttributeValue='{3}')";

        /// <summary>
        /// 検索条件が一回のSQL発行で処理する件数
        /// </summary>
        private const int MaxConditionCnt = 20;

        /// <summary>
        /// 一つのNCを構成する各文字列。Folder、Component、マシン名、最終更新日時。を
        /// 連結する文字。連結に使っている文字の文言は「書式コード」だけである
        /// </summary>
        private const char SINGLED_SEPARATOR = '\f';

        /// <summary>
        /// 各NCを連結する文字。連結に使っている文字の文言は「改行文字」だけである
        /// </summary>
        private const char LINESEPARATOR = '\n';
        #endregion
        #region 変数

        #endregion
        #region プロパティ

        #endregion
        #region 初期化・終了処理

        /// <summary>
        /// SddjImportSearchBendNCコンストラクター
        /// </summary>
        /// <param name="funcData">データストア</param>
        public FuncSddjImportSearchBendNC(Function.DataStore.FuncData funcData)

            : base(funcData)
        {
        }

        #endregion
        #region パブリックメソッド

        /// <summary>
        /// NCデータの検索
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="searchCondition">検索条件</param>
        public string SddjImportSearchBendNC(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, string searchCondition)
        {
            // Gets the search handler registered under "SddjImportNonTargetSearch".
            DBHandling.IDbSddjImportNonTargetSearch dbSddjImport = (DBHandling.IDbSddjImportNonTargetSearch)DBManager.GetServerHandling("SddjImportNonTargetSearch");

            // 検索条件を分割
            string[] splitCond = searchCondition.Split(LINESEPARATOR);

            // sbCondPart holds the predicates of the current batch; sbRet collects the output of
            // every batch.
            StringBuilder sbCondPart = new StringBuilder();
            StringBuilder sbRet = new StringBuilder();

            // 検索条件毎にSQL発行
            int condCnt = 0;
            foreach (string oneCondText in splitCond)
            {
                // Empty segments, such as the one after a trailing newline, are skipped and do not
                // count toward a batch.
                if (string.IsNullOrEmpty(oneCondText))
                {
                    continue;
                }

                // 条件が複数ある場合は、間に「OR」を挟む
                if (sbCondPart.Length > 0)
                {
                    // AppendLine puts a line break after " OR ", so the next predicate starts on a
                    // new line.
                    sbCondPart.AppendLine(" OR ");
                }

                // 検索条件（フォルダパス、コンポーネント名、マシン名、作成日時・最終更新日時）を取得
                string[] oneCond = oneCondText.Split(SINGLED_SEPARATOR);
                // A condition with fewer than four fields throws IndexOutOfRangeException here or
                // below; extra fields are ignored.
                string folderPath = oneCond[0];    // フォルダパス
                folderPath = Fenvilin.VSDD.CommandServer.Components.MDB.Common.SddjImportUtil.RenameFolderSddjToVsdd(folderPath);
                string componentName = oneCond[1];    // BEND
                string machineName = oneCond[2];    // マシン名
                string creationTimeAndLastWriteTime = oneCond[3];    // 作成日時,最終更新日時

                // 検索条件を組み立てて、検索
                string cond = string.Format(QueryCond, EscapeSqlLiteral(folderPath), EscapeSqlLiteral(componentName), EscapeSqlLiteral(machineName), EscapeSqlLiteral(creationTimeAndLastWriteTime));
                // The machine name sits inside a LIKE pattern between '$' signs, so component
                // types beginning "BEND$<machine>$" match.
                sbCondPart.Append(cond);
                condCnt++;

                // A batch is sent after every 20th condition. With 45 conditions, queries run at
                // 20 and 40, and the last 5 are sent after the loop.
                if (condCnt % MaxConditionCnt == 0)
                {
                    getBendNC(dbSddjImport, sbCondPart.ToString(), ref sbRet);

                    // The new builder starts empty, so the next batch does not begin with " OR ".
                    sbCondPart = new StringBuilder();
                }
            }

            // Sends the leftover partial batch. Empty input sends no query at all and returns an
            // empty string.
            if (sbCondPart.Length > 0)
            {
                getBendNC(dbSddjImport, sbCondPart.ToString(), ref sbRet);
            }

            // Rows from all batches appear in batch order, and within a batch in the order the
            // reader returns them.
            return sbRet.ToString();
        }
        #endregion
        #region プライベートメソッド
        /// <summary>
        /// NCのファイル名を取得
        /// </summary>
        private void getBendNC(
            Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbSddjImportNonTargetSearch dbSddjImport,
            string condition,
            ref StringBuilder sbRet)
        {
            // Columns are read by position (0 folder, 1 component, 2 machine, 3 times), so the
            // order depends on the columns returned by SearchBendNC.
            using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader drSearchResult = dbSddjImport.SearchBendNC(condition)) {
                while (drSearchResult.Read()) {
                    // フォルダパス
                    string folPath = (string)drSearchResult.GetValue(0);
                    // Converts the stored folder name back to the naming used in the input
                    // conditions.
                    folPath = Fenvilin.VSDD.CommandServer.Components.MDB.Common.SddjImportUtil.RenameFolderVsddToSddj(folPath);
                    sbRet.Append(folPath);
                    sbRet.Append(SINGLED_SEPARATOR);

                    // コンポーネント名
                    string compName = (string)drSearchResult.GetValue(1);
                    sbRet.Append(compName);
                    sbRet.Append(SINGLED_SEPARATOR);

                    // マシン名
                    string machineName = (string)drSearchResult.GetValue(2);
                    sbRet.Append(machineName);

                    sbRet.Append(SINGLED_SEPARATOR);
                    // 作成日時,最終更新日時
                    string creationTimeAndLastWriteTime = (string)drSearchResult.GetValue(3);
                    sbRet.Append(creationTimeAndLastWriteTime);

                    // Each row ends with '\n', so a non-empty result ends with a newline and can
                    // be split the same way as the input.
                    sbRet.Append(LINESEPARATOR);
                }//Wend
            }
        }

        /// <summary>
        /// SQL文字列リテラル用にシングルクォートをエスケープ
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote, so "O'Neil" becomes "O''Neil". A null value is returned
            // as null, which string.Format then writes as an empty string.
            return value == null ? value : value.Replace("'", "''");
        }

        #endregion

    }
}
