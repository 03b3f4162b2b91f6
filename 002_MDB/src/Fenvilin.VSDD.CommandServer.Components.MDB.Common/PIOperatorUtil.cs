/*
 * Turns search-condition trees into SQL WHERE text and supplies the value-level helpers that text
 * needs. GetWhereFromPIConditions walks the top-level conditions, lets ParsePICondition render
 * each one into its own buffer, and joins the non-empty pieces with AND. The wildcard and date
 * converters turn a user value into an = or LIKE comparison, mapping '*' and '?' to SQL wildcards
 * and doubling quotes. Other helpers spot single-ID queries, create new IDs, search condition
 * trees for OR or component-type nodes, and check ToolSetup value types. ConvWildCard reads the
 * shared vSDDStaticInfos.ServerType to choose its literal prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// Every member is static and the class holds no fields, so the helpers can be called in any
    /// order without setup.
    /// </summary>
    public class PIOperatorUtil
    {
        /// <summary>
        /// Returns true only when the root holds exactly one condition, that condition is a
        /// program-ID condition, and its value contains none of the five characters
        /// includeWildCards looks for. Any other shape returns false. For example, a single
        /// condition with value "A12" gives true, while "A1*" gives false.
        /// </summary>
        internal static bool IsProgramIDOnly(PISearchConditionRoot root)
        {
            bool retVal = false;
            if (root.Conditions.Count == 1 && root.Conditions[0] is PIProgramIDCondition)
            {
                if (includeWildCards(((PIProgramIDCondition)root.Conditions[0]).Value))
                {
                    retVal = false;
                    return retVal;
                }
                else
                {
                    retVal = true;
                    return retVal;
                }
            }
            return retVal;
        }


        /// <summary>
        /// The user-facing wildcards '*' and '?' and the SQL characters '#', '%' and '_' are
        /// treated alike. A value with a literal underscore therefore also counts as a wildcard
        /// value, and IsProgramIDOnly and IsComponentIDOnly return false for it.
        /// </summary>
        internal static bool includeWildCards(string s)
        {
            char[] chars = new char[] { '*', '?', '#', '%', '_' };

            foreach (char c in chars)
            {
                if (s.Contains(c)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Applies the same test as IsProgramIDOnly to a component-ID condition. The ref value is
        /// cleared to null on entry and filled from Component.GetRealId only on the true path, so
        /// it is meaningful only after a true return.
        /// </summary>
        internal static bool IsComponentIDOnly(PISearchConditionRoot root, ref string realComponentID)
        {
            realComponentID = null;
            bool retVal = false;
            if (root.Conditions.Count == 1 && root.Conditions[0] is PIComponentIDCondition)
            {
                string val = ((PIComponentIDCondition)root.Conditions[0]).Value;
                if (includeWildCards(val))
                {
                    retVal = false;
                    return retVal;
                }
                else
                {
                    retVal = true;
                    realComponentID = Component.GetRealId(val);
                    return retVal;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Through the chain of overloads, this one defaults innerVersion to 0 and the server type
        /// to Mdb.
        /// </summary>
        internal static string GetWhereFromPIConditions(Fenvilin.VSDD.Shell.PISearchConditions.PISearchConditionRoot rootCond, 
            ref Dictionary<string, string> TableAlias)
        {
            return GetWhereFromPIConditions(rootCond, ref TableAlias, 0);
        }

        /// <summary>
        /// Keeps the caller's server type and sets innerVersion to 0.
        /// </summary>
        internal static string GetWhereFromPIConditions(Fenvilin.VSDD.Shell.PISearchConditions.PISearchConditionRoot rootCond,
            ref Dictionary<string, string> TableAlias, ComponentsConst.ServerType servertype)
        {
            return GetWhereFromPIConditions(rootCond, ref TableAlias, 0, servertype);
        }


        //UpdateからFindIdsWithQueryを呼び出すとき、常にinnerVersion=2か3の場合しか呼び出されないのでMDBはinnerVersionを無視してOK
        internal static string GetWhereFromPIConditions(Fenvilin.VSDD.Shell.PISearchConditions.PISearchConditionRoot rootCond,
            ref Dictionary<string, string> TableAlias, int innerVersion)
        {
            // Supplies Mdb as the server type for callers that give only innerVersion.
            return GetWhereFromPIConditions(rootCond, ref TableAlias, innerVersion, ComponentsConst.ServerType.Mdb);
        }

        internal static string GetWhereFromPIConditions(
            Fenvilin.VSDD.Shell.PISearchConditions.PISearchConditionRoot rootCond,
            ref Dictionary<string, string> TableAlias,
            int innerVersion, ComponentsConst.ServerType servertype)
        {
            // Each top-level condition is rendered into its own buffer so that an empty rendering
            // can be dropped before any joiner is written. cnt counts only kept pieces, so the
            // first kept piece gets no leading AND even when earlier pieces were empty.
            StringBuilder innerSB = new StringBuilder();
            if (rootCond.Conditions != null)
            {
                int cnt = 0;
                foreach (PISearchCondition cond in rootCond.Conditions)
                {
                    StringBuilder sbWork = new StringBuilder();
                    // TableAlias is passed on by ref, so any change the parser makes to it reaches
                    // this method's caller, including replacing the dictionary.
                    ParsePICondition.parsePICondition(cond, ref TableAlias, ref sbWork, innerVersion, servertype);
                    if (sbWork.Length > 0)
                    {
                        // For example, pieces "a=1", "" and "b=2" give "a=1\r\n AND b=2\r\n".
                        // Every kept piece ends in CRLF.
                        if (cnt > 0)
                        {
                            innerSB.Append(" AND ");
                            innerSB.Append(sbWork.ToString());
                            innerSB.Append("\r\n");
                        }
                        else
                        {
                            innerSB.Append(sbWork.ToString());
                            innerSB.Append("\r\n");
                        }
                        cnt++;
                    }
                }
            }
            else
            {
                // A null list yields an empty string. An empty list also yields an empty string,
                // through the empty builder.
                return string.Empty;
            }
            return innerSB.ToString();
        }

        #region 文字検索用変換関数
 
        /// <summary>
        /// Builds a comparison of the column named by TableAliasAndName against a user value. It
        /// uses = when the value holds no '*' or '?', and otherwise LIKE, with '*' and '?' turned
        /// into '%' and '_'. The scan below only decides which of the two branches runs.
        /// </summary>
        internal static string ConvWildCard(string inStr, string TableAliasAndName)
        {
            char[] inWildCard = new char[3] { '#', '%', '_' };//ここに含まれていたら[]をつけてエスケープ
            char[] ouWildCard = new char[2] { '*', '?' };
            char escStart = '[';
            char escEnd = ']';

            int curIndex;
            int findIndex = 0;
            char[] workChks = new char[inStr.Length];
            int[] wildchkIndexs = new int[inStr.Length];
            int wildChkCnt = 0;
            //ワイルドカードでのエスケープもOKとするための処理
            //「[」＋ワイルドカード＋「]」はワイルドカードの文字としての検索とする
            while (findIndex < inStr.Length)
            {
                // wildChkCnt ends as -1 when the very first search finds no '*' or '?', and
                // otherwise as the number found. An empty input skips the loop and leaves 0, which
                // sends it down the LIKE branch.
                curIndex = inStr.IndexOfAny(ouWildCard, findIndex);
                if (curIndex < 0)
                {//wildchar未検出
                    if (findIndex == 0)
                    {
                        wildChkCnt = -1;
                    }
                    break;
                }
                if (curIndex > 0 && curIndex < inStr.Length && workChks[curIndex - 1] == escStart && workChks[curIndex + 1] == escEnd)
                {//エスケープしているので何もしない
                }
                else
                {//wildchar検出
                    if (curIndex != -1)
                    {
                        wildchkIndexs[wildChkCnt] = curIndex;
                        wildChkCnt++;
                    }
                }
                // Searching resumes one past the hit, so adjacent wildcards such as "**" are each
                // counted.
                findIndex = curIndex + 1;
            }
            #region 初期化部分
            StringBuilder sb = new StringBuilder();
            // With no column name, only the converted value is returned, without operator or
            // quotes, so the caller can place it into SQL of its own.
            if (!string.IsNullOrEmpty(TableAliasAndName))
            {
                sb.Append(TableAliasAndName);
            }
            #endregion
            if (wildChkCnt == -1)
            {//= 演算子
                // Doubling single quotes keeps the value inside one SQL string literal; for
                // example, O'Neil becomes O''Neil.
                inStr = inStr.Replace("'", "''");
                if (!string.IsNullOrEmpty(TableAliasAndName))
                {
                    // The prefix comes from the shared vSDDStaticInfos.ServerType, not from a
                    // parameter. Mdb gets a plain literal; any other server type gets an N'...'
                    // literal, which T-SQL reads as Unicode.
                    if (vSDDStaticInfos.ServerType.Equals(ComponentsConst.ServerType.Mdb))
                    {
                        sb.Append(" = '");
                    }
                    else
                    {
                        sb.Append(" = N'");
                    }
                }
                sb.Append(inStr);
                if (!string.IsNullOrEmpty(TableAliasAndName))
                {
                    sb.Append("' ");
                }
            }
            else
            {//like 演算子
                // The native wildcard characters '#', '%' and '_' are bracketed before '*' and '?'
                // are converted. That way only the user's own copies become literal matches, and
                // the '%' and '_' produced below stay live wildcards.
                foreach (char work in inWildCard)
                {
                    string strWork = work.ToString();
                    string cmpWork = escStart + strWork + escEnd;
                    inStr = inStr.Replace(strWork, cmpWork);
                }
                inStr = inStr.Replace("'", "''");
                if (!string.IsNullOrEmpty(TableAliasAndName))
                {
                    if (vSDDStaticInfos.ServerType.Equals(ComponentsConst.ServerType.Mdb))
                    {
                        sb.Append(" LIKE '");
                    }
                    else
                    {
                        sb.Append(" LIKE N'");
                    }
                }
                // Worked example with column t.Name on Mdb: "ab*c_d" becomes "ab*c[_]d" after
                // bracketing, then "ab%c[_]d", giving "t.Name LIKE 'ab%c[_]d' ".
                inStr = inStr.Replace('*', '%');
                inStr = inStr.Replace('?', '_');//取扱説明書属性値しかNVARCHARでないためCHAR→VARCHARへの暗黙変換は問題ない
                sb.Append(inStr);
                if (!string.IsNullOrEmpty(TableAliasAndName))
                {
                    sb.Append("' ");
                }
            }
            return sb.ToString();
        }



        /// <summary>
        /// Compares a date column rendered through FORMAT with typeStr against the value. The
        /// wildcard count decides between = and LIKE in convDateWildCardEscape.
        /// </summary>
        internal static string ConvDateWildCard(string inStr, string typeStr, string TableAliasAndName)
        {
            int wc = convDateWildCardWildCardCnt(inStr);
            string esc = convDateWildCardFormat(typeStr, TableAliasAndName);
            return convDateWildCardEscape(inStr, wc, esc);
        }

        /// <summary>
        /// Year variant: compares the column's year as text, so "2020" uses = and "20*" uses LIKE
        /// '20%'.
        /// </summary>
        internal static string ConvDateWildCardSqlYear(string inStr, string TableAliasAndName)
        {
            int wc = convDateWildCardWildCardCnt(inStr);
            string esc = convDateWildCardConvertYear(TableAliasAndName);
            return convDateWildCardEscape(inStr, wc, esc);
        }
        /// <summary>
        /// Month variant: the SQL side renders the month as two digits, so the value matches only
        /// in two-digit form, which PadZeroForMonDay can produce.
        /// </summary>
        internal static string ConvDateWildCardSqlMonth(string inStr, string TableAliasAndName)
        {
            int wc = convDateWildCardWildCardCnt(inStr);
            string esc = convDateWildCardConvertMonth(TableAliasAndName);
            return convDateWildCardEscape(inStr, wc, esc);
        }
        /// <summary>
        /// Day variant, built the same way as the month variant.
        /// </summary>
        internal static string ConvDateWildCardSqlDay(string inStr, string TableAliasAndName)
        {
            int wc = convDateWildCardWildCardCnt(inStr);
            string esc = convDateWildCardConvertDay(TableAliasAndName);
            return convDateWildCardEscape(inStr, wc, esc);
        }

        /// <summary>
        /// Performs the same scan as ConvWildCard. It returns -1 when the value holds no '*' or
        /// '?', 0 for an empty value, and otherwise the number of those characters.
        /// </summary>
        private static int convDateWildCardWildCardCnt(string inStr)
        {
            char[] inWildCard = new char[3] { '#', '%', '_' };//ここに含まれていたら[]をつけてエスケープ
            char[] ouWildCard = new char[2] { '*', '?' };
            char escStart = '[';
            char escEnd = ']';

            int curIndex;
            int findIndex = 0;
            char[] workChks = new char[inStr.Length];
            int[] wildchkIndexs = new int[inStr.Length];
            int wildChkCnt = 0;
            //ワイルドカードでのエスケープもOKとするための処理
            //「[」＋ワイルドカード＋「]」はワイルドカードの文字としての検索とする
            while (findIndex < inStr.Length)
            {
                curIndex = inStr.IndexOfAny(ouWildCard, findIndex);
                if (curIndex < 0)
                {//wildchar未検出
                    if (findIndex == 0)
                    {
                        wildChkCnt = -1;
                    }
                    break;
                }
                if (curIndex > 0 && curIndex < inStr.Length && workChks[curIndex - 1] == escStart && workChks[curIndex + 1] == escEnd)
                {//エスケープしているので何もしない
                }
                else
                {//wildchar検出
                    if (curIndex != -1)
                    {
                        wildchkIndexs[wildChkCnt] = curIndex;
                        wildChkCnt++;
                    }
                }
                findIndex = curIndex + 1;
            }
            return wildChkCnt;
        }

        /// <summary>
        /// Prepends escapeString with no null check, so a column expression is always expected
        /// here. Both branches double single and double quotes; the LIKE branch also brackets '#',
        /// '%' and '_' before mapping '*' and '?'. For example, escapeString "X" with value "2*"
        /// gives "X LIKE '2%' ".
        /// </summary>
        private static string convDateWildCardEscape(string inStr, int wildCount, string escapeString)
        {
            char[] inWildCard = new char[3] { '#', '%', '_' };//ここに含まれていたら[]をつけてエスケープ
            char escStart = '[';
            char escEnd = ']';

            StringBuilder sb = new StringBuilder();
            sb.Append(escapeString);
            if (wildCount == -1)
            {//= 演算子
                inStr = inStr.Replace("'", "''");
                inStr = inStr.Replace("\"", "\"\"");
                sb.Append(" = '");
                sb.Append(inStr);
                sb.Append("' ");
            }
            else
            {//like 演算子
                foreach (char work in inWildCard)
                {
                    string strWork = work.ToString();
                    string cmpWork = escStart + strWork + escEnd;
                    inStr = inStr.Replace(strWork, cmpWork);
                }
                inStr = inStr.Replace("'", "''");
                inStr = inStr.Replace("\"", "\"\"");
                sb.Append(" LIKE '");
                inStr = inStr.Replace('*', '%');
                inStr = inStr.Replace('?', '_');
                sb.Append(inStr);
                sb.Append("' ");
            }

            return sb.ToString();
        }
        /// <summary>
        /// Emits FORMAT(column,"typeStr"), doubling any double quotes inside typeStr so the format
        /// string stays one quoted token.
        /// </summary>
        private static string convDateWildCardFormat(string typeStr, string TableAliasAndName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("FORMAT(");
            sb.Append(TableAliasAndName);
            sb.Append(",\"");
            sb.Append(typeStr.Replace("\"", "\"\""));
            sb.Append("\")");
            return sb.ToString();
        }
        /// <summary>
        /// Renders the year as varchar, so 2020 becomes '2020'.
        /// </summary>
        private static string convDateWildCardConvertYear(string TableAliasAndName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CONVERT(varchar, YEAR(");
            sb.Append(TableAliasAndName);
            sb.Append("))");
            return sb.ToString();
        }
        /// <summary>
        /// Renders the month as two-digit text. Month 3 gives '00' + '3' = '003', and RIGHT(..., 2)
        /// keeps '03'; month 12 gives '0012' and then '12'.
        /// </summary>
        private static string convDateWildCardConvertMonth(string TableAliasAndName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RIGHT('00' + CONVERT(varchar, MONTH(");
            sb.Append(TableAliasAndName);
            sb.Append(")), 2)");
            return sb.ToString();
        }
        /// <summary>
        /// Uses the same RIGHT('00' + ...) approach for the day, so day 7 gives '07'.
        /// </summary>
        private static string convDateWildCardConvertDay(string TableAliasAndName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RIGHT('00' + CONVERT(varchar, DAY(");
            sb.Append(TableAliasAndName);
            sb.Append(")), 2)");
            return sb.ToString();
        }

        /// <summary>
        /// Left-pads a value that parses as an Int32 to two characters, so it matches the two-digit
        /// SQL month and day text. "3" becomes "03", "12" and "123" stay as they are, and a
        /// non-number such as "0*" is returned unchanged.
        /// </summary>
        internal static string PadZeroForMonDay(string convert)
        {
            int intMonDay = 0;
            if (Int32.TryParse(convert, out intMonDay))
            {
                return convert.PadLeft(2, '0');
            }
            return convert;
        }

        #endregion

        #region EscStringVal
        /// <summary>
        /// 文字列内の特殊記号のエスケープ
        /// </summary>
        /// <param name="inStr">対象文字列</param>
        /// <returns>エスケープ後文字列</returns>
        internal static string EscStringVal(string inStr)
        {
            // All five wildcard characters are bracketed, including '*' and '?', so the result
            // always matches literally. The inserted brackets contain none of the five characters,
            // so nothing is escaped twice. For example, "a*b'c" becomes "a[*]b''c".
            char[] inWildCard = new char[5] { '#', '%', '_', '*', '?' };//ここに含まれていたら[]をつけてエスケープ
            char escStart = '[';
            char escEnd = ']';

            foreach (char work in inWildCard)
            {
                string strWork = work.ToString();
                string cmpWork = escStart + strWork + escEnd;
                inStr = inStr.Replace(strWork, cmpWork);
            }
            inStr = inStr.Replace("'", "''");
            inStr = inStr.Replace("\"", "\"\"");
            return inStr;
        }
        #endregion
        #region CreateProgramIDOrder
        /// <summary>
        /// プログラムIDの生成
        /// </summary>
        internal static string CreateProgramID()
        {
            // Format "N" gives 32 hex digits without hyphens, and the suffix makes 33 characters
            // ending in 'p'.
            return Guid.NewGuid().ToString("N") + "p";
        }

        public static string CreateInstanceID()
        {
            // Has the same shape as CreateProgramID but ends in 'i', so the two ID kinds differ in
            // their last character.
            return Guid.NewGuid().ToString("N") + "i";
        }
        #endregion

        #region hasOrCondition
        /// <summary>
        /// Or演算子を含むかを再帰に探す
        /// </summary>
        /// <param name="conds">対象条件</param>
        /// <returns>Or条件を含む場合true</returns>
        internal static bool hasOrCondition(IList<PISearchCondition> conds)
        {
            // Only AND nodes are descended into; an OR found at the top level or under nested ANDs
            // returns true at once.
            foreach (PISearchCondition c in conds)
            {
                if (c is PIOrCondition)
                {
                    return true;
                }
                else if (c is PIAndCondition && hasOrCondition(((PIAndCondition)c).Conditions))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region ToolSetup, ProcessInstance, PartProcessing
        internal static bool isValidTableForProcessInformation(string tableName)
        {
            // The comparison ignores case, so "toolsetup" is accepted.
            if (string.Compare(tableName, "ProcessInstance", true) == 0
                || string.Compare(tableName, "PartProcessing", true) == 0
                || string.Compare(tableName, "ToolSetup", true) == 0)
            {
                return true;
            }
            return false;
        }
        internal static bool isValidTypeForDoUpdateInsert(string tableName, Dictionary<string, object> Values, out string typeInvalidMessage)
        {
            typeInvalidMessage = "";
            // Only ToolSetup is checked, and every other table passes. Missing keys and null
            // values also pass. The first wrong type found sets the message and returns false.
            if (string.Compare(tableName, "ToolSetup", true) == 0)
            {
                if (Values.ContainsKey("CreationTime") && !(Values["CreationTime"] is DateTime) && Values["CreationTime"] != null)
                {
                    typeInvalidMessage = "Datetime type is required to ToolSetup.CreationTime.";
                    return false;
                }
                if (Values.ContainsKey("UpdateTime") && !(Values["UpdateTime"] is DateTime) && Values["UpdateTime"] != null)
                {
                    typeInvalidMessage = "Datetime type is required to ToolSetup.UpdateTime.";
                    return false;
                }
                // The 'is long' test needs an exactly boxed long, so a boxed int holding the same
                // number fails this check.
                if (Values.ContainsKey("ProcessTimeInSeconds") && !(Values["ProcessTimeInSeconds"] is long) && Values["ProcessTimeInSeconds"] != null)
                {
                    typeInvalidMessage = "long type is required to ToolSetup.ProcessTimeInSeconds.";
                    return false;
                }
                if (Values.ContainsKey("SetupNumber") && !(Values["SetupNumber"] is long) && Values["SetupNumber"] != null)
                {
                    typeInvalidMessage = "long type is required to ToolSetup.SetupNumber.";
                    return false;
                }
            }
            else
            {
                return true;
            }
            return true;
        }
        #endregion

        #region ComponentType
        private static bool hasComponentTypeCondition(IList<PISearchCondition> conds, ref string typeVal)
        {
            // typeVal is reset on every call, including each recursive one, so a branch that finds
            // nothing leaves it null. The search is depth-first through OR and AND nodes and stops
            // at the first component-type condition.
            typeVal = null;
            foreach (PISearchCondition c in conds)
            {
                if (c is PIOrCondition)
                {
                    if (hasComponentTypeCondition(((PIOrCondition)c).Conditions, ref typeVal))
                        return true;
                    else
                        continue;
                }
                else if (c is PIAndCondition)
                {
                    if (hasComponentTypeCondition(((PIAndCondition)c).Conditions, ref typeVal))
                        return true;
                    else
                        continue;
                }
                else if (c is PIComponentTypeCondition)
                {
                    typeVal = ((PIComponentTypeCondition)c).Value;
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
