/*
 * Turns a tree of search-condition objects into SQL WHERE text appended to a caller's
 * StringBuilder. Each call returns how many characters it added, so 0 means no clause was written.
 * The five-argument parsePICondition does the work; the other overloads only supply innerVersion 0
 * and/or the Mdb server type. The worker dispatches on the condition's runtime type, maps it to a
 * table key, looks that key up in the alias dictionary, and recurses through AND/OR groups and the
 * bend/non-bend split. The static _serverType, set on every worker entry, chooses Access-style or
 * SQL Server-style syntax in the private helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Commons.Debugger;
using System.Data.SqlTypes;
using System.Globalization;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// Every member is static and the only output is the caller's StringBuilder. Some branches also
    /// overwrite Name, Value, From or To on the condition objects they receive, so a condition can
    /// differ after it has been parsed once.
    /// </summary>
    internal static class ParsePICondition
    {
        /// <summary>
        /// Overwritten at the start of every worker call. It is read by editDecimalWhere,
        /// delimiterDateTime and the SQL Server date clamping, none of which take the server type
        /// as a parameter. These helpers therefore produce the right syntax only when reached
        /// inside a worker call. Nested calls pass this same value back in, so it stays constant
        /// through a whole condition tree.
        /// </summary>
        internal static ComponentsConst.ServerType _serverType;
        /// <summary>
        /// 受け取った検索条件をパースし、SQLのWHERE句を生成して格納するStringBuilderに追加する。
        /// </summary>
        /// <param name="cond">パースする検索条件を格納するPISearchConditionオブジェクト</param>
        /// <param name="TableAlias">SQLで指定されているテーブルエイリアスを格納する連想配列</param>
        /// <param name="sb">SELECT文を格納するStringBuilderオブジェクト</param>
        /// <returns>WHERE句が格納された StringBuilderオブジェクトの格納文字数。0 の場合は何も追加されていない。</returns>
        internal static int parsePICondition(PISearchCondition cond, ref Dictionary<string, string> TableAlias, ref StringBuilder sb)
        {
            // The literal 0 binds to the int innerVersion overload rather than the ServerType one,
            // because an exact int match beats the constant-zero-to-enum conversion. The result is
            // innerVersion 0 with the Mdb server type.
            return parsePICondition(cond, ref TableAlias, ref sb, 0);
        }
        internal static int parsePICondition(PISearchCondition cond, ref Dictionary<string, string> TableAlias, ref StringBuilder sb, ComponentsConst.ServerType servertype)
        {
            // Here 0 is innerVersion, so the explicit Type list is used for non-bend components
            // together with the server type given by the caller.
            return parsePICondition(cond, ref TableAlias, ref sb, 0, servertype);
        }

        /// <summary>
        /// 受け取った検索条件をパースし、SQLのWHERE句を生成して格納するStringBuilderに追加する。
        /// </summary>
        /// <param name="cond">パースする検索条件を格納するPISearchConditionオブジェクト</param>
        /// <param name="TableAlias">SQLで指定されているテーブルエイリアスを格納する連想配列</param>
        /// <param name="sb">SELECT文を格納するStringBuilderオブジェクト</param>
        /// <param name="innerVersion">0：インナーVersion0</param>
        /// <returns>WHERE句が格納された StringBuilderオブジェクトの格納文字数。0 の場合は何も追加されていない。</returns>
        internal static int parsePICondition(PISearchCondition cond, ref Dictionary<string, string> TableAlias, ref StringBuilder sb, int innerVersion)
        {
            // Defaults to Mdb. That selects #-delimited date literals, IIF/Val numeric comparisons
            // and the yyyy/MM/dd date wildcard converter.
            return parsePICondition(cond, ref TableAlias, ref sb, innerVersion, ComponentsConst.ServerType.Mdb);
        }

        /// <summary>
        /// 受け取った検索条件をパースし、SQLのWHERE句を生成して格納するStringBuilderに追加する。
        /// </summary>
        /// <param name="cond">パースする検索条件を格納するPISearchConditionオブジェクト</param>
        /// <param name="TableAlias">SQLで指定されているテーブルエイリアスを格納する連想配列</param>
        /// <param name="sb">SELECT文を格納するStringBuilderオブジェクト</param>
        /// <param name="innerVersion">0：インナーVersion0</param>
        /// <param name="servertype">サーバーの種類</param>
        /// <returns>WHERE句が格納された StringBuilderオブジェクトの格納文字数。0 の場合は何も追加されていない。</returns>
        internal static int parsePICondition(PISearchCondition cond, ref Dictionary<string, string> TableAlias, ref StringBuilder sb, int innerVersion, ComponentsConst.ServerType servertype)
        {
            // Stored before any branch runs, so the helpers and every recursive call below see
            // this call's server type.
            _serverType = servertype;

            // Baseline for every return. Each exit reports sb.Length - i_Start, the characters
            // this call appended. The AND/OR grouping relies on 0 meaning that nothing at all was
            // appended.
            int i_Start = sb.Length;

            string table = string.Empty;
            // Filled by TryGetValue in each branch. A failed lookup leaves it null, which the
            // later length checks treat as "write nothing".
            string tableAlias = string.Empty;

            // Set in the bend-aware branches to the key of the bend-specific table. The same key
            // is removed from the alias copy handed to nested calls.
            string condName = string.Empty;

            // 文字列なら Name , Value で一般化して処理
            if (cond is PIMachineNameCondition || cond is PILayoutNameCondition || cond is PIPunchNameCondition || cond is PIDieNameCondition || cond is PIMaterialNameCondition || cond is PIDirectModeTypeCondition)
            {
                // This branch acts only when an Attributes_forBEND alias exists. Otherwise control
                // leaves this whole first if/else chain and reaches the general PIStringCondition
                // branch further down, since the AND/OR test below starts a new if.
                PIStringCondition strCond = (PIStringCondition)cond;

                condName = "Attributes_forBEND";
                if (TableAlias.TryGetValue(condName, out tableAlias))
                {
                    // A lone * means match anything, so nothing is written and 0 is returned.
                    // Other wildcard patterns are left to ConvWildCard.
                    if (strCond.Value.Equals("*")) { return sb.Length - i_Start; }

                    // Column on the Attributes_forBEND table that holds the corresponding value
                    // for bend-type components.
                    string columnStr = null;
                    if (cond is PIMachineNameCondition)
                    {
                        columnStr = "MachineName";
                    }
                    else if (cond is PILayoutNameCondition)
                    {
                        columnStr = "LayoutName";
                    }
                    else if (cond is PIPunchNameCondition)
                    {
                        columnStr = "PunchName";
                    }
                    else if (cond is PIDieNameCondition)
                    {
                        columnStr = "DieName";
                    }
                    else if (cond is PIDirectModeTypeCondition)
                    {
                        columnStr = "DirectModeType";
                    }
                    else if (cond is PIMaterialNameCondition)
                    {
                        columnStr = "MaterialName";
                    }

                    // Prefix for the Type column. A Components alias C gives C.Type; without that
                    // alias, Type is written unqualified.
                    string strTypeConnectEqAndLike = null;
                    if (!TableAlias.TryGetValue("Components", out strTypeConnectEqAndLike))
                    {
                        strTypeConnectEqAndLike = string.Empty;
                    }
                    else
                    {
                        strTypeConnectEqAndLike = strTypeConnectEqAndLike + ".";
                    }

                    // The clause has two halves joined by OR: non-bend component types, optionally
                    // filtered through the ordinary table, and bend types filtered on the
                    // Attributes_forBEND column. With Components alias C, innerVersion 1 and no
                    // PartProcessing/ToolSetup alias, it becomes ( ((C.Type NOT LIKE 'BEND%') AND
                    // (C.Type NOT LIKE 'SDDBEND%') ) OR ((C.Type LIKE 'BEND%' OR C.Type LIKE
                    // 'SDDBEND%') AND (X) )), where X is the ConvWildCard text. In that case
                    // non-bend rows pass unfiltered.
                    sb.Append("( ");
                    sb.Append("(");
                    // innerVersion 0 lists the accepted non-bend types explicitly. Any other value
                    // accepts every type except those starting with BEND or SDDBEND.
                    if (innerVersion == 0)
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SM' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD-B' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='MOL' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SEM') ");
                    }
                    else
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'BEND%') AND (");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'SDDBEND%') ");
                    }
                    // The ordinary-table filter is added only when the alias the nested call will
                    // need is present: PartProcessing for machine names, ToolSetup for layout,
                    // punch, die and material names. DirectModeType is not in either list, so it
                    // always gets just the Type filter on the non-bend side.
                    if ((cond is PIMachineNameCondition && TableAlias.ContainsKey("PartProcessing"))
                        || ((cond is PILayoutNameCondition || cond is PIPunchNameCondition || cond is PIDieNameCondition || cond is PIMaterialNameCondition) && TableAlias.ContainsKey("ToolSetup")))
                    {
                        sb.Append(" AND (");
                        // The nested call gets a copy without Attributes_forBEND. It therefore
                        // fails the lookup above, falls through to the general PIStringCondition
                        // branch and writes the plain column test. Removing the key is what stops
                        // endless recursion, and copying keeps the caller's dictionary unchanged.
                        Dictionary<string, string> TableAlias2 = new Dictionary<string, string>(TableAlias);
                        TableAlias2.Remove(condName);
                        // The return value is not used. Whatever the nested call appends lands
                        // directly in sb, between the " AND (" above and the " OR " below.
                        ParsePICondition.parsePICondition(cond, ref TableAlias2, ref sb, innerVersion, _serverType);
                        // Alternatively, a non-bend row also matches when its Attributes_forBEND
                        // column matches and the ordinary column is NULL or an empty string. Rows
                        // without an ordinary value are therefore judged by the attribute value
                        // instead.
                        sb.Append(" OR ");
                        sb.Append("((");
                        sb.Append(PIOperatorUtil.ConvWildCard(
                            strCond.Value,
                            tableAlias + "." + columnStr));
                        sb.Append(") AND ((");
                        if (cond is PIMachineNameCondition)
                        {
                            sb.Append(TableAlias["PartProcessing"] + "." + strCond.Name);
                        }
                        else
                        {
                            sb.Append(TableAlias["ToolSetup"] + "." + strCond.Name);
                        }
                        sb.Append(" IS NULL)");
                        sb.Append(" OR (");
                        if (cond is PIMachineNameCondition)
                        {
                            sb.Append(TableAlias["PartProcessing"] + "." + strCond.Name);
                        }
                        else
                        {
                            sb.Append(TableAlias["ToolSetup"] + "." + strCond.Name);
                        }
                        sb.Append(" = ''))");
                        sb.Append("))");
                    }
                    // Closes the non-bend half and opens the bend half. The bend half always tests
                    // the Attributes_forBEND column, whichever ordinary aliases exist.
                    sb.Append(") OR (");
                    sb.Append("(");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'BEND%' OR ");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'SDDBEND%') AND (");
                    sb.Append(PIOperatorUtil.ConvWildCard(
                            strCond.Value,
                            tableAlias + "." + columnStr));
                    sb.Append(") )");
                    sb.Append(")");

                    // Reports the whole two-half clause, including anything appended by the nested
                    // call.
                    return sb.Length - i_Start;
                }
            }
            // 時間ならValueをLong処理
            else if (cond is PIProcessTimeInSecondsCondition || cond is PISetupNumberCondition)
            {
                // Process time and setup number use the same two-half layout. There is no *
                // shortcut here, so a clause is always written once the Attributes_forBEND alias
                // exists.
                PILongCondition longCond = (PILongCondition)cond;

                condName = "Attributes_forBEND";
                if (TableAlias.TryGetValue(condName, out tableAlias))
                {
                    string columnStr = null;
                    if (cond is PIProcessTimeInSecondsCondition)
                    {
                        columnStr = "ProcessTimeInSeconds";
                    }
                    else if (cond is PISetupNumberCondition)
                    {
                        columnStr = "SetupNumber";
                    }

                    // Same qualification rule for the Type column as in the string branch.
                    string strTypeConnectEqAndLike = string.Empty;
                    if (!TableAlias.TryGetValue("Components", out strTypeConnectEqAndLike))
                    {
                        strTypeConnectEqAndLike = string.Empty;
                    }
                    else
                    {
                        strTypeConnectEqAndLike = strTypeConnectEqAndLike + ".";
                    }

                    // Opening parentheses for the whole clause and for the non-bend half; they are
                    // closed by " ) OR ( " and the two final ")" appends.
                    sb.Append("(");
                    sb.Append("( ");
                    if (innerVersion == 0)
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SM' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD-B' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='MOL' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SEM') ");
                    }
                    else
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'BEND%') AND (");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'SDDBEND%')");
                    }
                    // On the non-bend side, the nested call (with Attributes_forBEND removed)
                    // reaches the long branch near the end and writes the ToolSetup comparison.
                    // Without a ToolSetup alias, the non-bend half is only the Type filter.
                    if (cond is PIProcessTimeInSecondsCondition || cond is PISetupNumberCondition)
                    {
                        if (TableAlias.ContainsKey("ToolSetup"))
                        {
                            sb.Append(" AND ");
                            Dictionary<string, string> TableAlias2 = new Dictionary<string, string>(TableAlias);
                            TableAlias2.Remove(condName);
                            ParsePICondition.parsePICondition(cond, ref TableAlias2, ref sb, innerVersion, _serverType);
                        }
                    }
                    sb.Append(" ) OR ( ");
                    sb.Append("(");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'BEND%' OR ");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'SDDBEND%') AND (");
                    // The bend side writes alias.column, then the operator text from getOperator,
                    // then the value in single quotes, for example '30'. The ToolSetup comparison
                    // written by the long branch leaves the value unquoted.
                    sb.Append(tableAlias + "." + columnStr);
                    sb.Append(Fenvilin.VSDD.Shell.PISearchConditions.PINumberCondition.getOperator(longCond.Operator));
                    sb.Append("'" + longCond.Value + "'");
                    sb.Append(")");

                    sb.Append(")");
                    sb.Append(")");

                    return sb.Length - i_Start;
                }
            }
            // アウター文字列ならStringだけど特別処理
            else if (cond is PIProcessStatusCondition)
            {
                // Process status is a bool condition. Without an Attributes_forBEND alias it falls
                // through to the general PIBoolCondition branch, which maps it to ToolSetup.
                PIBoolCondition boolCond = (PIBoolCondition)cond;
                condName = "Attributes_forBEND";
                if (TableAlias.TryGetValue(condName, out tableAlias))
                {
                    // Fixed column name on the Attributes_forBEND table; the condition's own Name
                    // is used only by the nested ToolSetup comparison.
                    string columnStr = "ProcessStatus";

                    string strTypeConnectEqAndLike = null;
                    if (!TableAlias.TryGetValue("Components", out strTypeConnectEqAndLike))
                    {
                        strTypeConnectEqAndLike = string.Empty;
                    }
                    else
                    {
                        strTypeConnectEqAndLike = strTypeConnectEqAndLike + ".";
                    }

                    sb.Append("(");
                    sb.Append("( ");
                    if (innerVersion == 0)
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SM' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD-B' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='MOL' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SEM') ");
                    }
                    else
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'BEND%') AND (");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'SDDBEND%') ");
                    }
                    // The nested call with Attributes_forBEND removed reaches the PIBoolCondition
                    // branch and writes (ToolSetup alias.Name = 'True'/'False').
                    if (cond is PIProcessStatusCondition)
                    {
                        if (TableAlias.ContainsKey("ToolSetup"))
                        {
                            sb.Append(" AND ");
                            Dictionary<string, string> TableAlias2 = new Dictionary<string, string>(TableAlias);
                            TableAlias2.Remove(condName);
                            ParsePICondition.parsePICondition(cond, ref TableAlias2, ref sb, innerVersion, _serverType);
                        }
                    }
                    sb.Append(" ) OR (");
                    sb.Append("(");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'BEND%' OR ");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'SDDBEND%') AND (");
                    sb.Append(tableAlias + "." + columnStr);
                    sb.Append(" = ");
                    // The bend side uses the same 'True'/'False' text as the ToolSetup comparison,
                    // so both halves test a column holding that text.
                    if (boolCond.Value) { sb.Append("'True'"); } else { sb.Append("'False'"); }
                    sb.Append(")");
                    sb.Append(")");
                    sb.Append(")");

                    return sb.Length - i_Start;
                }
            }
            // 日付ならYear,Month,Dateで一般化して処理
            else if (cond is PICreationTimeCondition || cond is PIUpdateTimeCondition)
            {
                // Year/month/day pattern conditions on creation or update time. Here the
                // bend-specific alias key is Components_forBEND rather than Attributes_forBEND.
                PIDateTimeCondition dateCond = (PIDateTimeCondition)cond;
                condName = "Components_forBEND";
                if (TableAlias.TryGetValue(condName, out tableAlias))
                {
                    // Returns 0 only when all three parts are empty or *. A single concrete part
                    // lets the condition go on to the converters below.
                    if (string.IsNullOrEmpty(dateCond.Year) || dateCond.Year.Equals("*"))
                    {
                        if (string.IsNullOrEmpty(dateCond.Month) || dateCond.Month.Equals("*"))
                        {
                            if (string.IsNullOrEmpty(dateCond.Date) || dateCond.Date.Equals("*"))
                            {
                                return sb.Length - i_Start;
                            }
                        }
                    }

                    // Column on the Components_forBEND table that is matched for bend-type
                    // components.
                    string columnStr = null;
                    if (cond is PICreationTimeCondition)
                    {
                        columnStr = "CreationTime";
                    }
                    else if (cond is PIUpdateTimeCondition)
                    {
                        columnStr = "UpdateTime";
                    }

                    string yearWhere = string.Empty;
                    string monthWhere = string.Empty;
                    string dateWhere = string.Empty;
                    string columnWholeName = tableAlias + "." + columnStr;
                    // Each part is converted separately. Mdb formats the column with yyyy, MM or
                    // dd through ConvDateWildCard, and SqlServer uses the dedicated year, month
                    // and day helpers. A server type that is neither leaves the part empty.
                    if (!string.IsNullOrEmpty(dateCond.Year))
                    {
                        if(servertype.Equals(ComponentsConst.ServerType.Mdb))
                        {
                            yearWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Year, "yyyy", columnWholeName);
                        }
                        else if(servertype.Equals(ComponentsConst.ServerType.SqlServer))
                        {
                            yearWhere = PIOperatorUtil.ConvDateWildCardSqlYear(dateCond.Year, columnWholeName);
                        }
                    }
                    if (!string.IsNullOrEmpty(dateCond.Month))
                    {
                        if (servertype.Equals(ComponentsConst.ServerType.Mdb))
                        {
                            monthWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Month, "MM", columnWholeName);
                        }
                        else if (servertype.Equals(ComponentsConst.ServerType.SqlServer))
                        {
                            monthWhere = PIOperatorUtil.ConvDateWildCardSqlMonth(dateCond.Month, columnWholeName);
                        }
                    }
                    if (!string.IsNullOrEmpty(dateCond.Date))
                    {
                        if (servertype.Equals(ComponentsConst.ServerType.Mdb))
                        {
                            dateWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Date, "dd", columnWholeName);
                        }
                        else if (servertype.Equals(ComponentsConst.ServerType.SqlServer))
                        {
                            dateWhere = PIOperatorUtil.ConvDateWildCardSqlDay(dateCond.Date, columnWholeName);
                        }
                    }
                    // If every part converted to empty text, nothing is written and 0 is returned,
                    // even though the * check above passed.
                    if (yearWhere.Length < 1 && monthWhere.Length < 1 && dateWhere.Length < 1)
                    {
                        return sb.Length - i_Start;
                    }

                    // Looked up only after the empty-result check, so no Type prefix is computed
                    // for a condition that writes nothing.
                    string strTypeConnectEqAndLike = null;
                    if (!TableAlias.TryGetValue("Components", out strTypeConnectEqAndLike))
                    {
                        strTypeConnectEqAndLike = string.Empty;
                    }
                    else
                    {
                        strTypeConnectEqAndLike = strTypeConnectEqAndLike + ".";
                    }

                    sb.Append("( ");
                    sb.Append("(");
                    if (innerVersion == 0)
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SM' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD-B' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='MOL' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SEM') ");
                    }
                    else
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'BEND%') AND (");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'SDDBEND%') ");
                    }
                    // The nested call with Components_forBEND removed lands in the
                    // PIDateTimeCondition branch below, which maps these two condition kinds to
                    // ToolSetup.
                    if (cond is PICreationTimeCondition || cond is PIUpdateTimeCondition)
                    {
                        if (TableAlias.ContainsKey("ToolSetup"))
                        {
                            sb.Append(" AND ");
                            Dictionary<string, string> TableAlias2 = new Dictionary<string, string>(TableAlias);
                            TableAlias2.Remove(condName);
                            ParsePICondition.parsePICondition(cond, ref TableAlias2, ref sb, innerVersion, _serverType);
                        }
                    }
                    // Unlike the string branch, the bend half has no extra parentheses around the
                    // date parts. They are ANDed straight after the Type test and closed by the
                    // two final ")".
                    sb.Append(") OR (");
                    sb.Append("(");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'BEND%' OR ");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'SDDBEND%') AND ");
                    // Parts are joined with AND only between non-empty ones, so no dangling AND is
                    // written. Year and day with an empty month give Y AND D, and a month alone
                    // gives just M.
                    sb.Append(yearWhere);
                    if (yearWhere.Length > 0)
                    {
                        if (monthWhere.Length > 0 || dateWhere.Length > 0)
                        {
                            sb.Append(" AND ");
                        }
                    }
                    sb.Append(monthWhere);
                    if (monthWhere.Length > 0 && dateWhere.Length > 0)
                    {
                        sb.Append(" AND ");
                    }
                    sb.Append(dateWhere);
                    sb.Append(")");
                    sb.Append(")");

                    return sb.Length - i_Start;
                }
            }
            // 日付ならValueをDatetime処理
            else if (cond is PICreationTimeFromToCondition || cond is PIUpdateTimeFromToCondition)
            {
                // Range conditions on creation or update time, keyed on Components_forBEND like
                // the pattern branch above.
                PIFromToCondition dateCond = (PIFromToCondition)cond;

                condName = "Components_forBEND";
                if (TableAlias.TryGetValue(condName, out tableAlias))
                {
                    // A range from DateTime.MinValue to DateTime.MaxValue is treated as unbounded
                    // and writes nothing.
                    if (dateCond.From == DateTime.MinValue && dateCond.To == DateTime.MaxValue)
                    {
                        return sb.Length - i_Start;
                    }

                    // SQL Server's datetime type cannot hold dates before SqlDateTime.MinValue, so
                    // earlier From or To values are raised to it. This writes into the condition
                    // object itself, so the nested call below and any later use of the same object
                    // see the clamped values.
                    if (ComponentsConst.ServerType.SqlServer == _serverType)
                    {
                        if (dateCond.From < SqlDateTime.MinValue.Value)
                        {
                            dateCond.From = SqlDateTime.MinValue.Value;
                        }
                        if (dateCond.To < SqlDateTime.MinValue.Value)
                        {
                            dateCond.To = SqlDateTime.MinValue.Value;
                        }
                    }

                    // Column on the Components_forBEND table compared with the range on the bend
                    // side.
                    string columnStr = null;
                    if (cond is PICreationTimeFromToCondition)
                    {
                        columnStr = "CreationTime";
                    }
                    else if (cond is PIUpdateTimeFromToCondition)
                    {
                        columnStr = "UpdateTime";
                    }

                    string strTypeConnectEqAndLike = null;
                    if (!TableAlias.TryGetValue("Components", out strTypeConnectEqAndLike))
                    {
                        strTypeConnectEqAndLike = string.Empty;
                    }
                    else
                    {
                        strTypeConnectEqAndLike = strTypeConnectEqAndLike + ".";
                    }

                    sb.Append("( ");
                    sb.Append("(");
                    if (innerVersion == 0)
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SM' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SDD-B' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='MOL' OR ");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type='SEM') ");
                    }
                    else
                    {
                        sb.Append("(");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'BEND%') AND (");
                        sb.Append(strTypeConnectEqAndLike);
                        sb.Append("Type NOT LIKE 'SDDBEND%') ");
                    }
                    // The nested call reaches the PIFromToCondition branch below. That branch maps
                    // these two kinds to ToolSetup and writes its own BETWEEN on the condition's
                    // Name.
                    if (cond is PICreationTimeFromToCondition || cond is PIUpdateTimeFromToCondition)
                    {
                        if (TableAlias.ContainsKey("ToolSetup"))
                        {
                            sb.Append(" AND ");
                            Dictionary<string, string> TableAlias2 = new Dictionary<string, string>(TableAlias);
                            TableAlias2.Remove(condName);
                            ParsePICondition.parsePICondition(cond, ref TableAlias2, ref sb, innerVersion, _serverType);
                        }
                    }
                    sb.Append(") OR (");
                    sb.Append("(");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'BEND%' OR ");
                    sb.Append(strTypeConnectEqAndLike);
                    sb.Append("Type LIKE 'SDDBEND%') AND ");
                    
                    // # for Mdb (Access date literals), a single quote for SQL Server; the same
                    // character opens and closes each bound.
                    string charTimeDelimiter = delimiterDateTime();

                    // Produces " BETWEEN <d>Y/M/D h:m:s<d> AND <d>Y/M/D h:m:s<d>" from the
                    // individual DateTime fields. Fields are not zero-padded and fractions of a
                    // second are dropped, so a time of 9:05:07 is written as 9:5:7.
                    StringBuilder dateTimeWhere = new StringBuilder();
                    dateTimeWhere.Append(" BETWEEN " + charTimeDelimiter);
                    dateTimeWhere.Append(dateCond.From.Year);
                    dateTimeWhere.Append("/");
                    dateTimeWhere.Append(dateCond.From.Month);
                    dateTimeWhere.Append("/");
                    dateTimeWhere.Append(dateCond.From.Day);
                    dateTimeWhere.Append(" ");
                    dateTimeWhere.Append(dateCond.From.Hour);
                    dateTimeWhere.Append(":");
                    dateTimeWhere.Append(dateCond.From.Minute);
                    dateTimeWhere.Append(":");
                    dateTimeWhere.Append(dateCond.From.Second);
                    dateTimeWhere.Append(charTimeDelimiter + " AND " + charTimeDelimiter);
                    dateTimeWhere.Append(dateCond.To.Year);
                    dateTimeWhere.Append("/");
                    dateTimeWhere.Append(dateCond.To.Month);
                    dateTimeWhere.Append("/");
                    dateTimeWhere.Append(dateCond.To.Day);
                    dateTimeWhere.Append(" ");
                    dateTimeWhere.Append(dateCond.To.Hour);
                    dateTimeWhere.Append(":");
                    dateTimeWhere.Append(dateCond.To.Minute);
                    dateTimeWhere.Append(":");
                    dateTimeWhere.Append(dateCond.To.Second);
                    dateTimeWhere.Append(charTimeDelimiter);
                    // The bend half ends as alias.CreationTime or alias.UpdateTime followed by the
                    // BETWEEN text; " )" closes the bend half and ")" the whole clause.
                    sb.Append(tableAlias + "." + columnStr);
                    sb.Append(dateTimeWhere.ToString()); ;
                    sb.Append(" )");
                    sb.Append(")");

                    return sb.Length - i_Start;
                }
            }

            // Children are joined with AND inside one pair of parentheses, and children that write
            // nothing are skipped. A connector is appended before a child only if the previous
            // child wrote output. A connector written after a productive child therefore waits for
            // the next productive child, and an empty child appends nothing to disturb it.
            if (cond is PIAndCondition)
            {
                // AND条件なら再帰呼出
                int retValue = 0;
                // i_WhereCount counts children that wrote output. retValue holds the length
                // written by the child just processed, and i_pre_retValue the length of the one
                // before.
                int i_WhereCount = 0;
                // The opening text is written first and removed again if no child produces output.
                sb.Append("(\r\n    ");
                int i_pre_retValue = -1;
                foreach (PISearchCondition tmpCond in ((PIAndCondition)cond).Conditions)
                {
                    i_pre_retValue = retValue;
                    if (i_WhereCount > 0 && i_pre_retValue != 0)
                    {
                        sb.Append(" \r\nAND ");
                    }

                    // The same alias dictionary is passed to every child, so all children of a
                    // group resolve tables identically.
                    retValue = ParsePICondition.parsePICondition(tmpCond, ref TableAlias, ref sb, innerVersion, _serverType);

                    if (retValue > 0)
                    {
                        i_WhereCount++;
                    }
                }
                // When the last child is empty but earlier ones wrote output, the only pending
                // text is the one connector written after the last productive child, so exactly
                // its length is cut. Example: children A, B, C with only A productive. A connector
                // is written before B, nothing is added before C, and the trim leaves (\r\n
                // A\r\n).
                if (retValue == 0 && i_WhereCount > 0)
                {

                    int removeCount = " \r\nAND ".Length;
                    sb.Remove(sb.Length - removeCount, removeCount);
                    sb.Append("\r\n)");
                }
                else if (retValue == 0 && i_WhereCount < 1)
                {
                    int removeCount = "(\r\n    ".Length;
                    sb.Remove(sb.Length - removeCount, removeCount);
                }
                else
                {
                    // The last child wrote output, so no connector is pending and the group is
                    // simply closed.
                    sb.Append("\r\n)");
                }
                return sb.Length - i_Start;
            }
            else if (cond is PIOrCondition)
            {
                // OR条件なら再帰呼出
                int retValue = 0;
                int i_WhereCount = 0;
                sb.Append("(\r\n    ");
                int i_pre_retValue = -1;
                foreach (PISearchCondition tmpCond in ((PIOrCondition)cond).Conditions)
                {
                    i_pre_retValue = retValue;
                    if (i_WhereCount > 0 && i_pre_retValue != 0)
                    {
                        // The OR connector is padded with a second trailing space. It then has
                        // seven characters, the same width as the AND connector, and the trim
                        // below uses its own length.
                        sb.Append(" \r\nOR  ");
                    }
                    retValue = ParsePICondition.parsePICondition(tmpCond, ref TableAlias, ref sb, innerVersion, _serverType);

                    if (retValue > 0)
                    {
                        i_WhereCount++;
                    }
                }
                if (retValue == 0 && i_WhereCount > 0)
                {
                    
                    int removeCount = " \r\nOR  ".Length;
                    sb.Remove(sb.Length - removeCount, removeCount);
                    sb.Append("\r\n)");
                }
                else if (retValue == 0 && i_WhereCount < 1)
                {
                    // Removes only the opening text, leaving sb as it was on entry so the group
                    // returns 0.
                    int removeCount = "(\r\n    ".Length;
                    sb.Remove(sb.Length - removeCount, removeCount);
                }
                else
                {
                    sb.Append("\r\n)");
                }
                return sb.Length - i_Start;
            }
            else if (cond is PIStringCondition)
            {
                PIStringCondition strCond = (PIStringCondition)cond;
                // * matches everything, so no clause is written and 0 is returned before any table
                // or alias work.
                if (strCond.Value.Equals("*")) { return sb.Length - i_Start; }

                // Maps the condition kind to an alias-dictionary key. A type matching none of
                // these lists leaves table as the empty string, and the lookup below then uses
                // that as the key.
                if (cond is PIComponentIDCondition ||
                    cond is PIComponentNameCondition ||
                    cond is PIComponentTypeCondition ||
                    cond is PIComponentParentIDCondition ||
                    cond is PIComponentUsesCondition ||
                    cond is PIComponentCommentCondition ||
                    cond is PIComponentApplicationVersionCondition)
                {
                    table = "Components";
                }
                else if (cond is PIProcessIDCondition ||
                    cond is PIInstanceNameCondition ||
                    cond is PIInstanceCommentCondition)
                {
                    table = "ProcessInstance";
                }
                else if (cond is PISequenceIDCondition ||
                    cond is PICategoryCondition ||
                    cond is PIProcessCommentCondition ||
                    cond is PIMachineNameCondition ||
                    cond is PIProcessNameCondition ||
                    cond is PIProcessTypeCondition)
                {
                    table = "PartProcessing";
                }
                else if (cond is PINodeNameCondition ||
                    cond is PIGeneratorCondition ||
                    cond is PILayoutNameCondition ||
                    cond is PIPunchNameCondition ||
                    cond is PIDieNameCondition ||
                    cond is PIProgramNameCondition ||
                    cond is PIMaterialNameCondition ||
                    cond is PIMaterialSizeXCondition ||
                    cond is PIMaterialSizeYCondition ||
                    cond is PIProgramCommentCondition ||
                    cond is PILineCondition ||
                    cond is PIObverseCondition ||
                    cond is PIRotationAngleCondition ||
                    cond is PIProgramIDCondition)
                {
                    table = "ToolSetup";
                }
                else if (cond is PIComponentDocumentIDCondition)
                {
                    // Component-side document conditions overwrite Name with the CompDoc column
                    // names on the condition object itself. The program-side document conditions
                    // keep their Name.
                    table = "Documents_forComp";
                    strCond.Name = "CompDocID";
                }
                else if (cond is PIComponentDocumentNameCondition)
                {
                    table = "Documents_forComp";
                    strCond.Name = "CompDocName";
                }
                else if (cond is PIComponentDocumentTypeCondition)
                {
                    table = "Documents_forComp";
                    strCond.Name = "CompDocType";
                }
                else if (cond is PIComponentDocumentCommentCondition)
                {
                    table = "Documents_forComp";
                    strCond.Name = "CompDocComment";
                }
                else if (cond is PIProgramDocumentIDCondition)
                {
                    table = "Documents_forProg";
                }
                else if (cond is PIProgramDocumentNameCondition)
                {
                    table = "Documents_forProg";
                }
                else if (cond is PIProgramDocumentTypeCondition)
                {
                    table = "Documents_forProg";
                }
                else if (cond is PIProgramDocumentCommentCondition)
                {
                    table = "Documents_forProg";
                }


                // A failed lookup leaves tableAlias null, so a missing key always returns 0 here.
                // A key present with an empty alias passes this check but is skipped by the length
                // check below, and also returns 0.
                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    if (string.IsNullOrEmpty(tableAlias))
                    {
                        return sb.Length - i_Start;
                    }
                }

                // A 32-character value without wildcards is replaced by the GetRealId result, and
                // the converted value is stored back into the condition's Value. Values of other
                // lengths or containing wildcards are matched as given.
                if (cond is Fenvilin.VSDD.Shell.PISearchConditions.PIComponentIDCondition && strCond.Value.Length == 32 && !PIOperatorUtil.includeWildCards(strCond.Value))
                {
                    strCond.Value = Fenvilin.VSDD.Components.Component.GetRealId(strCond.Value);
                }
                if (cond is Fenvilin.VSDD.Shell.PISearchConditions.PIProgramIDCondition && strCond.Value.Length == 32 && !PIOperatorUtil.includeWildCards(strCond.Value))
                {
                    strCond.Value = Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.GetRealProgramId(strCond.Value);
                }

                // Document IDs of either side get the same 32-character conversion, using
                // Document.GetRealId.
                if (cond is Fenvilin.VSDD.Shell.PISearchConditions.PIComponentDocumentIDCondition ||
                    cond is Fenvilin.VSDD.Shell.PISearchConditions.PIProgramDocumentIDCondition)
                {
                    if (strCond.Value.Length == 32 && !PIOperatorUtil.includeWildCards(strCond.Value))
                    {
                        strCond.Value = Fenvilin.VSDD.Components.Document.GetRealId(strCond.Value);
                    }
                }

                // With an empty or null alias nothing is written, and the method still returns the
                // zero-length result.
                if (tableAlias != null && tableAlias.Length > 0)
                {
                    // A concrete parent ID is tested against both its component and its folder
                    // conversion with IN, giving (alias.Name IN ('<component id>','<folder id>')
                    // ). The unconverted Value is fed to both GetRealId calls.
                    if (cond is Fenvilin.VSDD.Shell.PISearchConditions.PIComponentParentIDCondition && strCond.Value.Length == 32 && !PIOperatorUtil.includeWildCards(strCond.Value))
                    {
                        sb.Append("(");
                        sb.Append(tableAlias + "." + strCond.Name);
                        sb.Append(" IN ('");
                        sb.Append(Fenvilin.VSDD.Components.Component.GetRealId(strCond.Value));
                        sb.Append("','");
                        sb.Append(Fenvilin.VSDD.Components.Folder.GetRealId(strCond.Value));
                        sb.Append("') )");
                    }
                    else
                    {
                        // Any other value, including parent IDs with wildcards or of other
                        // lengths, goes through ConvWildCard, wrapped in parentheses.
                        sb.Append("(");
                        sb.Append(PIOperatorUtil.ConvWildCard(strCond.Value, tableAlias + "." + strCond.Name));
                        sb.Append(")");
                    }
                }
                return sb.Length - i_Start;
            }
            else if (cond is PIDateTimeCondition)
            {
                // 日付
                PIDateTimeCondition dateCond = (PIDateTimeCondition)cond;

                // Creation and update time reach this branch directly or from the
                // Components_forBEND branch's nested call, and both map to ToolSetup. The
                // component-side document dates rename Name to the CompDoc columns.
                if (cond is PICreationTimeCondition || cond is PIUpdateTimeCondition)
                {
                    table = "ToolSetup";
                }
                else if (cond is PIComponentCreationTimeCondition || cond is PIComponentLastWriteTimeCondition)
                {
                    table = "Components";
                }
                else if (cond is PIComponentDcoumentCreationTimeCondition)
                {
                    table = "Documents_forComp";
                    dateCond.Name = "CompDocCreationTime";
                }
                else if (cond is PIComponentDocumentLastWriteTimeCondition)
                {
                    table = "Documents_forComp";
                    dateCond.Name = "CompDocLastWriteTime";
                }
                else if (cond is PIProgramDocumentCreationTimeCondition)
                {
                    table = "Documents_forProg";
                }
                else if (cond is PIProgramDocumentLastWriteTimeCondition)
                {
                    table = "Documents_forProg";
                }

                // Same lookup rule as the string branch: a missing key means no clause and 0.
                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    if (string.IsNullOrEmpty(tableAlias))
                    {
                        return sb.Length - i_Start;
                    }
                }
                // Parts are converted exactly as in the Components_forBEND branch, but with
                // alias.Name as the column. There is no * pre-check here, so only the empty-result
                // check below decides whether anything is written.
                string yearWhere = string.Empty;
                string monthWhere = string.Empty;
                string dateWhere = string.Empty;
                string columnWholeName = tableAlias + "." + dateCond.Name;
                if (!string.IsNullOrEmpty(dateCond.Year))
                {
                    if (servertype.Equals(ComponentsConst.ServerType.Mdb))
                    {
                        yearWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Year, "yyyy", columnWholeName);
                    }
                    else if (servertype.Equals(ComponentsConst.ServerType.SqlServer))
                    {
                        yearWhere = PIOperatorUtil.ConvDateWildCardSqlYear(dateCond.Year, columnWholeName);
                    }
                }
                if (!string.IsNullOrEmpty(dateCond.Month))
                {
                    if (servertype.Equals(ComponentsConst.ServerType.Mdb))
                    {
                        monthWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Month, "MM", columnWholeName);
                    }
                    else if (servertype.Equals(ComponentsConst.ServerType.SqlServer))
                    {
                        monthWhere = PIOperatorUtil.ConvDateWildCardSqlMonth(dateCond.Month, columnWholeName);
                    }
                }
                if (!string.IsNullOrEmpty(dateCond.Date))
                {
                    if (servertype.Equals(ComponentsConst.ServerType.Mdb))
                    {
                        dateWhere = PIOperatorUtil.ConvDateWildCard(dateCond.Date, "dd", columnWholeName);
                    }
                    else if (servertype.Equals(ComponentsConst.ServerType.SqlServer))
                    {
                        dateWhere = PIOperatorUtil.ConvDateWildCardSqlDay(dateCond.Date, columnWholeName);
                    }
                }
                if (yearWhere.Length < 1 && monthWhere.Length < 1 && dateWhere.Length < 1)
                {
                    return sb.Length - i_Start;
                }
                // Output is the joined parts in one pair of parentheses, for example (Y AND M)
                // when the day is empty.
                if (tableAlias != null && tableAlias.Length > 0)
                {
                    sb.Append("(");
                    sb.Append(yearWhere);
                    if (yearWhere.Length > 0)
                    {
                        if (monthWhere.Length > 0 || dateWhere.Length > 0)
                        {
                            sb.Append(" AND ");
                        }
                    }
                    sb.Append(monthWhere);
                    if (monthWhere.Length > 0 && dateWhere.Length > 0)
                    {
                        sb.Append(" AND ");
                    }
                    sb.Append(dateWhere);
                    sb.Append(")");
                }
                return sb.Length - i_Start;
            }
            else if (cond is PIFromToCondition)
            {
                // 時間等 From To 指定。
                // とりあえず日付Timeのみだが、将来的に数値への以降はここ
                PIFromToCondition FromToCond = (PIFromToCondition)cond;

                // Creation and update time ranges map to ToolSetup. The component-side document
                // ranges rename Name to the CompDoc columns, and the program-side ones keep
                // theirs. There is no unbounded-range shortcut here, so a MinValue..MaxValue range
                // still writes a BETWEEN.
                if (cond is PICreationTimeFromToCondition || cond is PIUpdateTimeFromToCondition)
                {
                    table = "ToolSetup";
                }
                else if (cond is PIComponentCreationTimeFromToCondition || cond is PIComponentLastWriteTimeFromToCondition)
                {
                    table = "Components";
                }
                else if (cond is PIComponentDcoumentCreationTimeFromToCondition)
                {
                    table = "Documents_forComp";
                    FromToCond.Name = "CompDocCreationTime";
                }
                else if (cond is PIComponentDocumentLastWriteTimeFromToCondition)
                {
                    table = "Documents_forComp";
                    FromToCond.Name = "CompDocLastWriteTime";
                }
                else if (cond is PIProgramDocumentCreationTimeFromToCondition)
                {
                    table = "Documents_forProg";
                }
                else if (cond is PIProgramDocumentLastWriteTimeFromToCondition)
                {
                    table = "Documents_forProg";
                }

                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    if (string.IsNullOrEmpty(tableAlias))
                    {
                        return sb.Length - i_Start;
                    }
                }
                // Chosen from _serverType, which this call set on entry.
                string charTimeDelimiter = delimiterDateTime();
                StringBuilder dateTimeWhere = new StringBuilder();

                // Same SQL Server lower clamp as the bend branch, again written back into the
                // condition object.
                if (ComponentsConst.ServerType.SqlServer == _serverType)
                {
                    if (FromToCond.From < SqlDateTime.MinValue.Value)
                    {
                        FromToCond.From = SqlDateTime.MinValue.Value;
                    }
                    if (FromToCond.To < SqlDateTime.MinValue.Value)
                    {
                        FromToCond.To = SqlDateTime.MinValue.Value;
                    }
                }

                // Same unpadded Y/M/D h:m:s literal as the bend branch, wrapped in the server's
                // delimiter.
                dateTimeWhere.Append(" BETWEEN " + charTimeDelimiter);
                dateTimeWhere.Append(FromToCond.From.Year);
                dateTimeWhere.Append("/");
                dateTimeWhere.Append(FromToCond.From.Month);
                dateTimeWhere.Append("/");
                dateTimeWhere.Append(FromToCond.From.Day);
                dateTimeWhere.Append(" ");
                dateTimeWhere.Append(FromToCond.From.Hour);
                dateTimeWhere.Append(":");
                dateTimeWhere.Append(FromToCond.From.Minute);
                dateTimeWhere.Append(":");
                dateTimeWhere.Append(FromToCond.From.Second);
                dateTimeWhere.Append(charTimeDelimiter + " AND " + charTimeDelimiter);
                dateTimeWhere.Append(FromToCond.To.Year);
                dateTimeWhere.Append("/");
                dateTimeWhere.Append(FromToCond.To.Month);
                dateTimeWhere.Append("/");
                dateTimeWhere.Append(FromToCond.To.Day);
                dateTimeWhere.Append(" ");
                dateTimeWhere.Append(FromToCond.To.Hour);
                dateTimeWhere.Append(":");
                dateTimeWhere.Append(FromToCond.To.Minute);
                dateTimeWhere.Append(":");
                dateTimeWhere.Append(FromToCond.To.Second);
                dateTimeWhere.Append(charTimeDelimiter);
                string whereString = dateTimeWhere.ToString();
                if (tableAlias != null && tableAlias.Length > 0)
                {

                    // Result for Mdb: (alias.Name BETWEEN #Y/M/D h:m:s# AND #Y/M/D h:m:s# ), with
                    // single quotes instead of # on SQL Server.
                    sb.Append("(");
                    sb.Append(tableAlias);
                    sb.Append(".");
                    sb.Append(FromToCond.Name);
                    sb.Append(whereString);
                    sb.Append(" )");
                }
                return sb.Length - i_Start;
            }
            else if (cond is PIAttributeCondition)
            {
                // 属性
                PIAttributeCondition attrCond = (PIAttributeCondition)cond;

                // Free-form attribute conditions always use the Attributes alias; without it
                // nothing is written.
                table = "Attributes";

                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    return sb.Length - i_Start;
                }
                sb.Append("(");
                // The attribute name becomes the column name with every space removed, so an
                // attribute named "Sheet Width" is compared as alias.SheetWidth. ConvWildCard
                // handles the value pattern.
                sb.Append(PIOperatorUtil.ConvWildCard(
                    attrCond.AttributeValue,
                    tableAlias + "." + attrCond.AttributeName.Replace(" ", string.Empty)));
                sb.Append(")");

                return sb.Length - i_Start;
            }
            else if (cond is PIBetweenCondition)
            {
                // Between条件
                PIBetweenCondition bw_cond = (PIBetweenCondition)cond;
                // String-valued ranges are used when either end is present. Otherwise the
                // attribute range further down is used.
                if (bw_cond.FromStringCond != null || bw_cond.ToStringCond != null)
                {
                    PIStringCondition fromCond = null;
                    PIStringCondition toCond = null;
                    PIStringCondition firstCond = null;

                    // firstCond becomes the To condition whenever one is present, and the From
                    // condition otherwise. Its runtime type alone picks the table and whether the
                    // comparison is numeric.
                    if (bw_cond.FromStringCond != null)
                    {
                        fromCond = bw_cond.FromStringCond;
                        firstCond = fromCond;
                        // A wildcard in either end aborts the whole condition, so nothing is
                        // written and 0 is returned.
                        if (PIOperatorUtil.includeWildCards(bw_cond.FromStringCond.Value))
                        {
                            return sb.Length - i_Start;
                        }
                    }
                    if (bw_cond.ToStringCond != null)
                    {
                        toCond = bw_cond.ToStringCond;
                        firstCond = toCond;
                        if (PIOperatorUtil.includeWildCards(bw_cond.ToStringCond.Value))
                        {
                            return sb.Length - i_Start;
                        }
                    }
                    // Same table mapping as the general string branch, minus the document tables,
                    // which have no entries here.
                    if (firstCond is PIComponentIDCondition ||
                        firstCond is PIComponentNameCondition ||
                        firstCond is PIComponentTypeCondition ||
                        firstCond is PIComponentParentIDCondition ||
                        firstCond is PIComponentUsesCondition ||
                        firstCond is PIComponentCommentCondition ||
                        firstCond is PIComponentApplicationVersionCondition)
                    {
                        table = "Components";
                    }
                    else if (firstCond is PIProcessIDCondition ||
                        firstCond is PIInstanceNameCondition ||
                        firstCond is PIInstanceCommentCondition)
                    {
                        table = "ProcessInstance";
                    }
                    else if (firstCond is PISequenceIDCondition ||
                        firstCond is PICategoryCondition ||
                        firstCond is PIProcessCommentCondition ||
                        firstCond is PIMachineNameCondition ||
                        firstCond is PIProcessNameCondition ||
                        firstCond is PIProcessTypeCondition)
                    {
                        table = "PartProcessing";
                    }
                    else if (firstCond is PINodeNameCondition ||
                        firstCond is PIGeneratorCondition ||
                        firstCond is PILayoutNameCondition ||
                        firstCond is PIPunchNameCondition ||
                        firstCond is PIDieNameCondition ||
                        firstCond is PIProgramNameCondition ||
                        firstCond is PIMaterialNameCondition ||
                        firstCond is PIMaterialSizeXCondition ||
                        firstCond is PIMaterialSizeYCondition ||
                        firstCond is PIProgramCommentCondition ||
                        firstCond is PILineCondition ||
                        firstCond is PIObverseCondition ||
                        firstCond is PIRotationAngleCondition ||
                        firstCond is PIProgramIDCondition)
                    {
                        table = "ToolSetup";
                    }

                    // A missing alias returns before the opening parenthesis is written, so
                    // nothing is left behind in sb.
                    if (!TableAlias.TryGetValue(table, out tableAlias))
                    {
                        if (string.IsNullOrEmpty(tableAlias))
                        {
                            return sb.Length - i_Start;
                        }
                    }
                    sb.Append("(");
                    // Each end is written only when its Value is non-empty, and AND is added only
                    // when both are. An open-ended range therefore yields a single comparison.
                    if (fromCond != null && !string.IsNullOrEmpty(fromCond.Value))
                    {
                        // Material sizes are compared numerically through editDecimalWhere. On Mdb
                        // a NULL column is replaced by int.MinValue for the lower bound and
                        // int.MaxValue for the upper, so NULL sizes fail any bound inside the int
                        // range.
                        if (firstCond is PIMaterialSizeXCondition ||
                            firstCond is PIMaterialSizeYCondition)
                        {
                            editDecimalWhere(tableAlias, fromCond.Name, int.MinValue.ToString(),
                                fromCond.Value, " >= ", ref sb);
                        }
                        else
                        {
                            // Other columns are compared as quoted text. Spaces are removed from
                            // the column name, and commas in the value become dots before
                            // EscStringVal, so an input of 1,5 is written as '1.5' apart from what
                            // EscStringVal changes.
                            sb.Append(tableAlias);
                            sb.Append(".");
                            sb.Append(fromCond.Name.Replace(" ", string.Empty));
                            sb.Append(">='");
                            sb.Append(PIOperatorUtil.EscStringVal(fromCond.Value.Replace(',', '.')));
                            sb.Append("'");
                        }
                    }
                    if (toCond != null && !string.IsNullOrEmpty(toCond.Value))
                    {
                        if (fromCond != null && !string.IsNullOrEmpty(fromCond.Value))
                        {
                            sb.Append(" AND ");
                        }
                        if (firstCond is PIMaterialSizeXCondition ||
                            firstCond is PIMaterialSizeYCondition)
                        {
                            // The upper bound uses <= with int.MaxValue as the NULL replacement,
                            // mirroring the lower bound.
                            editDecimalWhere(tableAlias, toCond.Name, int.MaxValue.ToString(),
                                toCond.Value, " <= ", ref sb);
                        }
                        else
                        {
                            sb.Append(tableAlias);
                            sb.Append(".");
                            sb.Append(toCond.Name.Replace(" ", string.Empty));
                            sb.Append("<='");
                            sb.Append(PIOperatorUtil.EscStringVal(toCond.Value.Replace(',', '.')));
                            sb.Append("'");
                        }
                    }
                    sb.Append(")");
                    return sb.Length - i_Start;
                }

                // Attribute ranges use the Attributes alias, and each non-empty end becomes a
                // numeric comparison through editDecimalWhere.
                table = "Attributes";

                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    return sb.Length - i_Start;
                }
                PIAttributeCondition fromAttrCond = bw_cond.From;
                PIAttributeCondition toAttrCond = bw_cond.To;
                // A null end or a null value is allowed and simply omitted. Only a wildcard in a
                // present value aborts the clause.
                if (bw_cond.From != null && bw_cond.From.AttributeValue != null &&
                    PIOperatorUtil.includeWildCards(bw_cond.From.AttributeValue))
                {
                    return sb.Length - i_Start;
                }
                if (bw_cond.To != null && bw_cond.To.AttributeValue != null &&
                    PIOperatorUtil.includeWildCards(bw_cond.To.AttributeValue))
                {
                    return sb.Length - i_Start;
                }
                // With From 2 and To 5 on attribute Size and alias A, Mdb output is
                // (IIF(IsNull(A.Size), -2147483648, Val(A.Size)) >= 2 AND IIF(IsNull(A.Size),
                // 2147483647, Val(A.Size)) <= 5).
                sb.Append("(");
                if (fromAttrCond != null && !string.IsNullOrEmpty(fromAttrCond.AttributeValue))
                {
                    editDecimalWhere(tableAlias, fromAttrCond.AttributeName, int.MinValue.ToString(),
                                fromAttrCond.AttributeValue, " >= ", ref sb);
                }
                if (toAttrCond != null && !string.IsNullOrEmpty(toAttrCond.AttributeValue))
                {
                    if (fromAttrCond != null && !string.IsNullOrEmpty(fromAttrCond.AttributeValue))
                    {
                        sb.Append(" AND ");
                    }
                    editDecimalWhere(tableAlias, toAttrCond.AttributeName, int.MaxValue.ToString(),
                                toAttrCond.AttributeValue, " <= ", ref sb);
                }
                sb.Append(")");
                return sb.Length - i_Start;
            }
            else if (cond is PIBoolCondition)
            {
                // Bool
                PIBoolCondition boolCond = (PIBoolCondition)cond;
                // Only these two bool kinds have a table. Any other bool condition looks up the
                // empty-string key.
                if (cond is PIIsMultiToolSetupsCondition ||
                    cond is PIProcessStatusCondition)
                {
                    table = "ToolSetup";
                }
                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    return sb.Length - i_Start;
                }
                // Values are written as the text 'True' or 'False', the same form used by the
                // bend-side ProcessStatus comparison.
                sb.Append("(");
                sb.Append(tableAlias);
                sb.Append(".");
                sb.Append(boolCond.Name);
                sb.Append(" = ");
                if (boolCond.Value) { sb.Append("'True'"); } else { sb.Append("'False'"); }
                sb.Append(")");
                return sb.Length - i_Start;
            }
            else if (cond is PINumberCondition && !(cond is PIDoubleCondition) && cond is PILongCondition)
            {
                // long
                PILongCondition longCond = (PILongCondition)cond;
                if (cond is PISetupNumberCondition ||
                    cond is PIProcessTimeInSecondsCondition)
                {
                    table = "ToolSetup";
                }
                if (!TableAlias.TryGetValue(table, out tableAlias))
                {
                    if (string.IsNullOrEmpty(tableAlias))
                    {
                        return sb.Length - i_Start;
                    }
                }
                if (tableAlias != null && tableAlias.Length > 0)
                {

                    // Written as (alias.Name<operator>value) with the value unquoted. This is the
                    // counterpart of the quoted bend-side comparison for the same conditions.
                    sb.Append("(");
                    sb.Append(tableAlias);
                    sb.Append(".");
                    sb.Append(longCond.Name);
                    sb.Append(PINumberCondition.getOperator(longCond.Operator));
                    sb.Append(longCond.Value);
                    sb.Append(")");
                }
                return sb.Length - i_Start;
            }

            // A condition type matched by none of the branches writes nothing and returns 0.
            return sb.Length - i_Start;
        }

        /// <summary>
        /// 値に小数点がある場合，SQLServerとMDBの両方でラウンジングエラーがでないような式に変更する
        /// </summary>
        private static void editDecimalWhere(string aliasName, string columnName, string MinMaxValue,
            string whereValue, string sign, ref StringBuilder sb)
        {
            // SQL Server casts the column to decimal(32,16) and compares it directly; MinMaxValue
            // is not used on this path. A NULL column compares as unknown in SQL, so such rows do
            // not match.
            if (ComponentsConst.ServerType.SqlServer == _serverType)
            {
                sb.Append("CAST(");
                sb.Append(aliasName);
                sb.Append(".");
                sb.Append(columnName.Replace(" ", string.Empty));
                sb.Append(" as decimal(32,16))");
                sb.Append(sign);
                sb.Append(numericSqlValue(whereValue));
                return;
            }
            // Mdb and any other server type read the column with Val and replace NULL with
            // MinMaxValue. A lower bound of 1,5 on alias A and column W gives IIF(IsNull(A.W),
            // -2147483648, Val(A.W)) >= 1.5.
            sb.Append("IIF(IsNull(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", string.Empty));
            sb.Append("), ");
            sb.Append(MinMaxValue);
            sb.Append(", Val(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", string.Empty));
            sb.Append("))");
            sb.Append(sign);
            sb.Append(numericSqlValue(whereValue));
        }

        /// <summary>
        /// 数値として解釈できる値をSQL用の数値文字列に変換する。解釈できない場合は NULL を返す
        /// </summary>
        private static string numericSqlValue(string whereValue)
        {
            decimal value;
            // Commas become dots, then the text is parsed with the invariant culture and
            // NumberStyles.Float, which accepts a sign, decimal point, exponent and surrounding
            // spaces. So 1,5 becomes 1.5 and 1e3 becomes 1000, while 1,234.5 turns into 1.234.5,
            // fails to parse and yields NULL.
            if (decimal.TryParse(whereValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            // A comparison with NULL is unknown in SQL, so no row satisfies a bound whose value
            // could not be parsed.
            return "NULL";
        }

        /// <summary>
        /// 日時のデリミタ文字列を返す
        /// </summary>
        private static string delimiterDateTime()
        {
            // SQL Server receives dates as quoted strings; Mdb and any other server type get
            // Access-style #...# literals.
            if (ComponentsConst.ServerType.SqlServer == _serverType)
            {
                return "'";
            }
            return "#";
        }

    }

}
