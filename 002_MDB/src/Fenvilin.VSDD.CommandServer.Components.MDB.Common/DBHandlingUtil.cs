/*
 * Builds pieces of SQL text from values. ID lists become quoted, comma-joined strings, either in
 * chunks of 5000 or in one piece. SqlMake replaces placeholder names in a SQL string with escaped
 * values, and date placeholders are parsed and re-formatted through chgDataFormat. That method
 * reads the database type from the registry and, for SQL Server, takes the format from isEnFormat,
 * based on the OS UI language read once when the type loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Windows.Forms;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    class DBHandlingUtil
    {
        #region log
        static readonly ILog log = LogManager.GetLogger(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region member

        /// <summary>
        /// Decimal LCID of the installed UI culture, for example "1041" for Japanese; it is
        /// computed once and fixed for the life of the process.
        /// </summary>
        static readonly string osLang = getOSLanguage();

        #endregion

        #region extension method: 絞込み条件ID　5000件ごと

        /// <summary>
        /// 絞込み条件IDをID文字列に変換する
        /// </summary>
        /// <param name="IDs"></param>
        /// <returns></returns>
        internal static List<string> makeIDListStrSeparate(IList<string> IDs)
        {
            return DBHandlingUtil.makeIDListStrSeparate(IDs, 5000);
        }

        /// <summary>
        ///  絞込み条件IDを指定個数ごとのID文字列のリストに変換する
        /// </summary>
        /// <param name="IDs">id list</param>
        /// <param name="MaxCnt">最大数</param>
        /// <returns>文字列リスト</returns>
        private static List<string> makeIDListStrSeparate(IList<string> IDs, int MaxCnt)
        {
            string value = null;
            Dictionary<int,string> temp = new Dictionary<int, string>();
            int cnt = 1;
            StringBuilder strbld = new StringBuilder();
            int idx = 0;

            // Each ID is quoted, with its single quotes doubled, and appended after a comma; once
            // MaxCnt IDs are collected, the chunk is stored without its leading comma. Example
            // with MaxCnt 2 and IDs a, b, c: "'a','b'" is stored when c arrives, and "'c'" is
            // stored at the end. An empty list still adds one entry, whose value is null.
            foreach (string id in IDs)
            {
                if (cnt > MaxCnt)
                {
                    value = strbld.ToString().Substring(1);
                    temp.Add(idx++, value);
                    cnt = 1;
                    strbld = new StringBuilder();
                }
                //'含まれる'という文字列だった場合は、SELECT文でエラーになるため、
                //シングルクォートでくくる前に、シングルクォートの置換を実施
                //置換する前の文字列がシングルクォート記号なら、''に置換する。
                string strbefore = id.Replace("'", "''");
                strbld.Append(",'").Append(strbefore).Append("'");
                cnt++;
            }
            if (strbld.ToString().Length > 0)
            {
                value = strbld.ToString().Substring(1);
            }
            temp.Add(idx++, value);

            return new List<string>(temp.Values);
        }
        #endregion

        #region extension method: 新規 メソッド createQueryIn
        /// <summary>
        /// 絞込み条件IDを('id1','id2')の文字列として返す。
        /// idが存在しない場合は、''を返す。
        /// </summary>
        /// <param name="ids">絞込み条件ID</param>
        /// <returns>('id1','id2')の文字列</returns>
        internal static string createQueryIn(List<string> ids)
        {
            int cnt = 0;

            // カンマでID文字列を区切ることを考え、
            // StringBuilderで生成する
            StringBuilder builder = new StringBuilder();

            // Null or empty IDs are skipped; the rest are quoted with doubled single quotes and
            // comma-joined without parentheses, so a and O'Neil give 'a','O''Neil'. An empty list
            // gives an empty string.
            foreach(string id in ids)
            {
                if (!String.IsNullOrEmpty(id))
                {
                    // 引数で指定されたIDをシングルクォートで挟んで追加
                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append("'" + id.Replace("'", "''") + "'");
                }
                cnt++;
            }
            return builder.ToString();
        }
        #endregion

        #region extension method：新規 メソッド SqlMake
        internal static string SqlMake(string sql, Hashtable value)
        {
            string re = "";
            re = sql;
            // Each key is plain text replaced everywhere in the SQL: a null value deletes the key,
            // and any other value is converted by escapeVal. Keys must be strings. Hashtable order
            // is unspecified, so a key that contains another key, such as @ID inside @IDX, may be
            // replaced in either order.
            foreach (DictionaryEntry dic in value)
            {
                if (dic.Value == null)
                {
                    re = re.Replace((string)dic.Key, string.Empty);
                }
                else
                {
                    string val = escapeVal((string)dic.Key, dic.Value.ToString(), osLang);
                    re = re.Replace((string)dic.Key, val);
                }
            }
            return re;
        }
        #endregion

        #region 汎用メソッド escapeVal
        /// <summary>
        /// '含み文字の変換を実施
        /// <remarks>
        /// パラメータの数だけ実行される。
        /// パラメータの数によっては、パフォーマンスが低下する可能性あり。
        /// 記述変更するなら、注意。
        /// </remarks>
        /// </summary>
        /// <param name="valKey">key of Hashtable</param>
        /// <param name="valValue">value of Hashtable</param>
        /// <param name="osLang">OSの言語コード（10進数表記）</param>
        /// <returns></returns>
        private static string escapeVal(string valKey, string valValue, string osLang)
        {
            string re = "";
            string init = "";
            // Keys starting with "[@" are inserted as given, with no quote doubling.
            if (valKey.StartsWith("[@"))
            {
                return valValue;
            }
            #region 日付型なら変換処理
            // The listed date placeholders, matched ignoring case through ToUpper, are parsed and
            // re-formatted instead of escaped.
            if (valKey.ToUpper().Equals("@CREATIONTIME") || valKey.ToUpper().Equals("@LASTWRITETIME")
                || valKey.ToUpper().Equals("@UPDATETIME") || valKey.ToUpper().Equals("@TOPDELIVERYDATE")
                || valKey.ToUpper().Equals("@DELIVERYDATE")
                || valKey.ToUpper().Equals("@STARTTIME") || valKey.ToUpper().Equals("@ENDTIME")
                || valKey.ToUpper().Equals("@SCHEDULEDSTARTTIME") || valKey.ToUpper().Equals("@SCHEDULEDENDTIME")
                )
            {
                re = valValue;
                DateTime dt1;
                DateTime dt2 = DateTime.MinValue;
                // init is the date part of DateTime.MinValue in the current culture, for example
                // "1/1/0001" under en-US; a value starting with it counts as empty and is replaced
                // by 1753-01-01, the earliest SQL Server datetime.
                init = dt2.ToString();
                // 空白より前のみ取得
                init = init.Substring(0, init.IndexOf(' '));
                // 日付型に変換し、ない場合（空の場合）は初期値「1753/01/01 0:00:00」
                if (re.StartsWith(init))
                {
                    dt1 = new DateTime(1753, 1, 1, 0, 0, 0);
                }
                else
                {
                    // Other values are parsed with the current culture; text that does not parse
                    // throws FormatException.
                    dt1 = DateTime.Parse(re);
                }

                // DBの日付型に応じて、日付型を変更
                return chgDataFormat(dt1, osLang);
            }
            #endregion

            // All other values only get single quotes doubled, so O'Neil becomes O''Neil.
            re = valValue.Replace("'", "''");
            return re;
        }

        /// <summary>
        /// SQL Serverの場合のみ、OSの言語に応じた書式の文字列に日付を変換する。
        /// それ以外の場合は、既定の書式で文字列に変換する。
        /// ※GetRegistryValueでレジストリをチェックしている
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="osLang">
        /// OSの言語コード（10進数表記）
        /// </param>
        /// <returns></returns>
        private static string chgDataFormat(DateTime dt, string osLang)
        {
            string re = "";
            string dateFormatEn = string.Empty;
            // The database type is read from the registry on every call and compared with the
            // SqlServer name, ignoring case.
            bool isSqlSvr = false;
            // SQL Serverならば、言語に応じた日付形式に変換
            if (string.Compare(ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@DbTypeName"),
                                ComponentsConst.ServerType.SqlServer.ToString(), true) == 0)
            {
                isSqlSvr = true;
            }

            if (!isSqlSvr)
            {
                // Other databases get the current culture's default date and time text.
                re = dt.ToString();
            }
            else
            {
                // For SQL Server the format comes from isEnFormat; for example, 1041 gives
                // 2021/03/04 5:06:07 and 1033 gives 03/04/2021 5:06:07.
                if (isEnFormat(ref dateFormatEn))
                {
                    re = dt.ToString(dateFormatEn);
                }
                else
                {
                    re = dt.ToString(dateFormatEn);
                }
            }
            return re;
        }

        /// <summary>
        /// OSの言語取得
        /// </summary>
        /// <returns></returns>
        private static string getOSLanguage()
        {
            return System.Globalization.CultureInfo.InstalledUICulture.LCID.ToString();
        }
        #endregion

        #region 汎用メソッド　日付の書式が英語表記に則しているかを判定
        /// <summary>
        /// osLangのコードを確認し、英語表記かを判定する
        /// 日本語、中国語、韓国語以外は英語表記とする
        /// </summary>
        /// <param name="dateFormatEn">出力先</param>
        /// <returns></returns>
        internal static bool isEnFormat(ref string dateFormatEn)
        {
            // Only 1041, 1028 and 2052 get the year-first slash format, and 1042 gets the dashed
            // 24-hour format, both returning false; every other LCID returns true with month-first
            // order.
            if (string.Compare(osLang, "1041") == 0    // 日本語
             || string.Compare(osLang, "1028") == 0    // 中国語
             || string.Compare(osLang, "2052") == 0)   // 中国語（簡体）
            {
                dateFormatEn = "yyyy/MM/dd H:mm:ss";
                return false;
            }
            else if (string.Compare(osLang, "1042")==0)// 韓国語
            {
                dateFormatEn = "yyyy-MM-dd HH:mm:ss";
                return false;
            }
            else  // その他の国
            {
                dateFormatEn = "MM/dd/yyyy H:mm:ss";
                return true;
            }
        }
        #endregion

        #region StringSuggestion用 メソッド createBendScheduleFolderName
        /// <summary>
        /// 曲げスケジュールのフォルダ名を作成
        /// </summary>
        /// <param name="wcNo">機番</param>
        /// <param name="wcName">機名</param>
        /// <returns name="machineName">機名(機番)を返却</returns>
        internal static string createBendScheduleFolderName(string wcNo , string wcName)
        {
            // Example: wcNo "12" and wcName "Press" give "Press(12)"; a null argument adds nothing
            // between the fixed parentheses.
            StringBuilder strBld = new StringBuilder();
            strBld.Append(wcName);
            strBld.Append("(");
            strBld.Append(wcNo);
            strBld.Append(")");

            return strBld.ToString();
        }
        #endregion
    }
}
