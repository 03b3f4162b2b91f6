/*
 * Builds the text of a SQL WHERE-clause fragment from a PISearchCondition tree. It appends that
 * text to a StringBuilder the caller supplies and returns how many characters it added, with 0
 * meaning the condition placed no restriction. The caller passes a map from logical table keys
 * such as "Components", "ToolSetup" or "Attributes_forBEND" to the aliases used in its query, and
 * a leaf condition whose table key is not in the map is skipped. And/Or nodes recurse into their
 * children and use the returned lengths to decide where separators go, while each leaf is routed
 * by its concrete type to a column on one aliased table. When a "_forBEND" alias is mapped, some
 * leaves expand into an OR of two arms: rows whose Type is like 'BEND%' or 'SDDBEND%' are tested
 * on that table, and other rows go through a recursive call with the BEND key removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MdbPersistences;
using Fenvilin.VSDD.Shell.PISearchConditions;
using log4net;
using System.Data.SqlClient;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common {
    static class ParsePIConditionVsddBridge {
    /// <summary>
    /// Server type of the latest call to the full parsePICondition overload, which stores it before
    /// any branch runs. Because it is static, it is shared by all callers. editDecimalWhere,
    /// editDecimalWhereTsMaterialSize and delimiterDateTime read it instead of taking a parameter,
    /// so they produce SQL Server or Mdb syntax according to whichever call set it last.
    /// </summary>
    internal static ComponentsConst.ServerType _serverType;

    /// <summary>
    /// 条件式 cond にマッチする少なくとも一つ以上の ToolSetup が
    /// 関連付いている Process で、かつその Process にぶら下がる
    /// Component インスタンスを１つ以上列挙する select 文を生成する
    /// 
    /// cond: PI検索条件
    /// TableAlias: 列挙対象のテーブルとエイリアス名のペアで構成される
    /// sb: SELECT文中の WHERE句に条件を追加する
    /// 戻り値: SELECT文中に追加した文字列の長さ
    /// </summary>
    internal static int parsePICondition(
        PISearchCondition       cond, 
        ref Dictionary <String, 
        String>                 TableAlias, 
        ref StringBuilder       sb) {
        // Shortest form: innerVersion 0 and Mdb syntax. In the BEND-aware branches, non-BEND rows
        // are therefore limited to Type 'SM', 'SDD', 'SDD-B' or 'SEM', dates use # delimiters, and
        // numeric ranges use IIF/Val.
        return parsePICondition(cond, ref TableAlias, ref sb, 0, ComponentsConst.ServerType.Mdb);
    }
    internal static int parsePICondition(
        PISearchCondition       cond, 
        ref Dictionary <String, 
        String>                 TableAlias, 
        ref StringBuilder       sb, 
        ComponentsConst.ServerType servertype) {
        // Keeps innerVersion 0, so the explicit Type list is used, but lets the caller choose the
        // server type, for example SqlServer for quote-delimited dates and CAST-based numeric
        // ranges.
        return parsePICondition(cond, ref TableAlias, ref sb, 0, servertype);
    }
    internal static int parsePICondition(
        PISearchCondition       cond, 
        ref Dictionary <String, 
        String>                 TableAlias, 
        ref StringBuilder       sb, 
        int                     innerVersion) {
        // Keeps Mdb syntax but passes innerVersion through. Any nonzero value changes the non-BEND
        // arm from the explicit Type list to a test that excludes Types starting with 'BEND' or
        // 'SDDBEND'.
        return parsePICondition(cond, ref TableAlias, ref sb, innerVersion, ComponentsConst.ServerType.Mdb);
    }
    /// <summary>
    /// Every return yields sb.Length minus the length on entry, so the result counts only what this
    /// call added, including text written by nested calls. The BEND-aware blocks are tried first.
    /// Only when their BEND alias is not mapped does control fall through to the generic type tests
    /// further down. TableAlias and sb are passed by ref, but neither is reassigned: the map is
    /// only read (recursion works on copies), and the builder is only appended to, or trimmed for
    /// empty And/Or groups.
    /// </summary>
    internal static int parsePICondition(
        PISearchCondition       cond, 
        ref Dictionary <String, 
        String>                 TableAlias, 
        ref StringBuilder       sb, 
        int                     innerVersion, 
        ComponentsConst.ServerType servertype) {

        // Stored before anything is appended so that nested calls and the private helpers all use
        // the same server type during this build.
        _serverType = servertype;
        // Length on entry. The difference from it is the return value, and And/Or groups treat a
        // zero difference as "this child wrote nothing".
        var    sb_length = sb.Length;
        String Component = String.Empty;
        // Stays empty unless a BEND block looks up its alias; a failed TryGetValue sets it to
        // null. Every BEND block that finds its alias returns before the generic branches, so
        // those branches always see it null or empty. Their "alias missing and BENDtbl empty"
        // tests therefore come down to "alias missing".
        String BENDtbl   = String.Empty;
        String keyName   = String.Empty;

        // Machine, layout, punch, die, material name and direct-mode-type conditions are handled
        // here only while "Attributes_forBEND" is mapped. Without that key, control drops past the
        // other BEND blocks to the generic PIStringCondition branch.
        if (cond is PIMachineNameCondition 
        ||  cond is PILayoutNameCondition 
        ||  cond is PIPunchNameCondition 
        ||  cond is PIDieNameCondition 
        ||  cond is PIMaterialNameCondition
        ||  cond is PIDirectModeTypeCondition) {
            var StringCondition = (PIStringCondition)cond;

            // Used both for the lookup and as the key removed from the copied map before
            // recursing.
            keyName = "Attributes_forBEND";
            if (TableAlias.TryGetValue(keyName, out BENDtbl)) {

                // A lone "*" means match anything, so nothing is written and 0 is returned. An
                // enclosing And/Or then leaves this operand out entirely.
                if (StringCondition.Value.Equals("*")) {
                    return sb.Length - sb_length;
                }
                
                // Column on the BEND attribute table. Each of the six types admitted by the
                // enclosing test sets one here, so Col is not null when it is used below.
                String Col = null; 
                if      (cond is PIMachineNameCondition) Col = "MachineName";
                else if (cond is PILayoutNameCondition)  Col = "LayoutName";
                else if (cond is PIPunchNameCondition)   Col = "PunchName"; 
                else if (cond is PIDieNameCondition)     Col = "DieName";  
                else if (cond is PIDirectModeTypeCondition) Col = "DirectModeType";
                else if (cond is PIMaterialNameCondition)   Col = "MaterialName";

                String prefix = null;
                // Qualifies Type with the "Components" alias and a dot, or leaves it unqualified
                // when that key is not mapped; for alias c this gives c.Type. The same prefix is
                // used in both arms of the OR.
                if (!TableAlias.TryGetValue("Components",out prefix)) { prefix = String.Empty ; } else { prefix = prefix + ".";  };
                // Opens the outer group. The full shape is ( (non-BEND Type test [AND recursive
                // column test]) OR ((Type LIKE 'BEND%' OR Type LIKE 'SDDBEND%') AND (BEND column
                // test)) ). The parentheses balance, so the result can sit as one operand inside
                // an And/Or group.
                sb.Append("( ");

                sb.Append("(");

                // innerVersion 0 admits only the four listed Types on the non-BEND arm. Any other
                // value admits every Type that does not start with 'BEND' or 'SDDBEND', so the two
                // arms then use opposite Type patterns.
                if (innerVersion == 0) {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type='SM' OR ");
                    sb.Append(  prefix); sb.Append("Type='SDD' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SDD-B' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SEM') "); 
                } else {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type NOT LIKE 'BEND%' AND ");
                    sb.Append(  prefix); sb.Append("Type NOT LIKE 'SDDBEND%') ");
                }

                // Only machine name (when "PartProcessing" is mapped) and layout, punch and die
                // names (when "ToolSetup" is mapped) add a test on their normal column to the
                // non-BEND arm. Material name and direct mode type get only the Type test there.
                if ((  cond is PIMachineNameCondition
                    && TableAlias.ContainsKey("PartProcessing"))
                || ((    cond is PILayoutNameCondition
                    || cond is PIPunchNameCondition
                    || cond is PIDieNameCondition)
                    && TableAlias.ContainsKey("ToolSetup"))
                ) {
                    sb.Append(" AND ");
                    // Works on a copy of the map without "Attributes_forBEND". This makes the
                    // recursive call with the same condition skip this block and reach the generic
                    // PIStringCondition branch. Removing the key from the caller's map would
                    // change it for later siblings in an And/Or.
                    var TableAlias_mg = new Dictionary<String, String>(TableAlias);
                    TableAlias_mg.Remove(keyName);
                    // The return value is not needed because this call measures its own length
                    // from sb when it returns.
                    parsePICondition(cond, ref TableAlias_mg, ref sb, innerVersion, _serverType);
                }

                sb.Append(") OR (");
                sb.Append("(");
                sb.Append(prefix); sb.Append("Type LIKE 'BEND%' OR ");
                sb.Append(  prefix); sb.Append("Type LIKE 'SDDBEND%') AND (");
                // The BEND arm uses the text PIOperatorUtil.ConvWildCard builds from the search
                // value and the qualified column. For example, BEND alias b and column MachineName
                // give b.MachineName as the column argument.
                sb.Append( PIOperatorUtil.ConvWildCard( StringCondition.Value, BENDtbl+"."+Col ) );
                sb.Append(") )");
                sb.Append(")");
                return sb.Length - sb_length;
            }
        }
        else if (cond is PIProcessTimeInSecondsCondition 
             ||  cond is PISetupNumberCondition) {
            // Setup-number and process-time conditions get the same two-arm expansion. Unlike the
            // string block there is no match-all shortcut, so once the BEND alias is mapped this
            // block always writes text.
            var LongCondition = (PILongCondition)cond;
            keyName = "Attributes_forBEND";
            if (TableAlias.TryGetValue(keyName, out BENDtbl)) {
                
                String Col = null; 
                if      (cond is PIProcessTimeInSecondsCondition)  Col = "ProcessTimeInSeconds";
                else if (cond is PISetupNumberCondition) Col = "SetupNumber";

                String prefix = null;
                if (!TableAlias.TryGetValue("Components",out prefix)) { prefix = String.Empty ; } else { prefix = prefix + ".";  };
                sb.Append("(");

                sb.Append("( ");
                if (innerVersion == 0) {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type='SM' OR ");
                    sb.Append(  prefix); sb.Append("Type='SDD' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SDD-B' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SEM') "); 
                } else {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type NOT LIKE 'BEND%') AND (");
                    sb.Append(  prefix); sb.Append("Type NOT LIKE 'SDDBEND%')");
                }

                // This test always holds inside the enclosing branch, so the recursive ToolSetup
                // comparison is added whenever "ToolSetup" is mapped.
                if (cond is PIProcessTimeInSecondsCondition
                ||  cond is PISetupNumberCondition
                ) {
                    if (TableAlias.ContainsKey("ToolSetup")) {
                        sb.Append(" AND ");
                        var TableAlias_mg = new Dictionary<String, String>(TableAlias);
                        TableAlias_mg.Remove(keyName);
                        // The recursion reaches the generic PILongCondition branch, which writes
                        // the ToolSetup alias, the condition's Name, the operator and the value
                        // unquoted.
                        parsePICondition(cond, ref TableAlias_mg, ref sb, innerVersion, _serverType);
                    }
                }

                sb.Append(" ) OR ( ");
                sb.Append("(");
                sb.Append(prefix); sb.Append("Type LIKE 'BEND%' OR ");
                sb.Append(  prefix); sb.Append("Type LIKE 'SDDBEND%') AND (");
                // On the BEND table the value goes between single quotes, as in '30', after the
                // text that PINumberCondition.getOperator returns. The ToolSetup arm writes the
                // same value without quotes.
                sb.Append(  BENDtbl ); sb.Append("."); sb.Append(Col);
                sb.Append(  PINumberCondition.getOperator(LongCondition.Operator));sb.Append("'");
                sb.Append(  LongCondition.Value); sb.Append("'"); sb.Append(")");
                sb.Append(")");
                sb.Append(")");
                
                return sb.Length - sb_length;
            }
        } 
        else if (cond is PIProcessStatusCondition) {
            // Process status is a bool condition; both arms compare a column against the text
            // 'True' or 'False'.
            var BoolCondition = (PIBoolCondition)cond;
            keyName = "Attributes_forBEND";
            if (TableAlias.TryGetValue(keyName,out BENDtbl)) {

                var Prop = "ProcessStatus";

                var prefix = null as String;
                if (!TableAlias.TryGetValue("Components",out prefix)) { prefix = String.Empty ; } else { prefix = prefix + ".";  };
                sb.Append("("); sb.Append("( ");
                if (innerVersion == 0) {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type='SM' OR ");
                    sb.Append(  prefix); sb.Append("Type='SDD' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SDD-B' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SEM') ");
                } else {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type NOT LIKE 'BEND%' AND ");
                    sb.Append(  prefix); sb.Append("Type NOT LIKE 'SDDBEND%') ");
                }

                // The type test always holds here, so the recursive ToolSetup comparison depends
                // only on whether "ToolSetup" is mapped.
                if (cond is PIProcessStatusCondition
                && TableAlias.ContainsKey("ToolSetup")) {
                    sb.Append(" AND ");
                    var TableAlias_mg = new Dictionary<String, String>(TableAlias);
                    TableAlias_mg.Remove(keyName);
                    // The recursion reaches the generic PIBoolCondition branch, which maps process
                    // status to the ToolSetup alias and its Name column.
                    parsePICondition(cond, ref TableAlias_mg, ref sb, innerVersion, _serverType);
                }

                sb.Append(" ) OR (");
                sb.Append("(");
                sb.Append(prefix); sb.Append("Type LIKE 'BEND%' OR ");
                sb.Append(  prefix); sb.Append("Type LIKE 'SDDBEND%') AND (");
                // Written as BEND alias.ProcessStatus = 'True' or = 'False', quoted as text rather
                // than as a boolean literal.
                sb.Append(  BENDtbl); sb.Append("."); sb.Append(Prop); sb.Append(" = ");if(BoolCondition.Value){sb.Append("'True'");}else{sb.Append("'False'");}
                sb.Append(")"); sb.Append(")"); sb.Append(")");
                
                return sb.Length - sb_length;
            }    
        }
        else if (cond is PICreationTimeCondition
        ||         cond is PIUpdateTimeCondition) {
            
            // Year/month/day conditions on creation or update time. Their BEND form reads the
            // "Components_forBEND" alias rather than the attribute alias used above.
            var DateTimeCondition = (PIDateTimeCondition)cond;

            // A different key from the other BEND blocks, so only a map that contains it expands
            // date conditions.
            keyName = "Components_forBEND";
            if (TableAlias.TryGetValue(keyName, out BENDtbl)) {

                // When Year, Month and Date are each empty or "*", the condition restricts
                // nothing, and 0 is returned before any text is written.
                if ((String.IsNullOrEmpty(DateTimeCondition.Year)||DateTimeCondition.Year.Equals("*"))
                &&  (String.IsNullOrEmpty(DateTimeCondition.Month)||DateTimeCondition.Month.Equals("*")) 
                &&  (String.IsNullOrEmpty(DateTimeCondition.Date)||DateTimeCondition.Date.Equals("*"))) {
                    return sb.Length - sb_length;
                }
                
                String Prop = null; 
                if (cond is PICreationTimeCondition)      Prop = "CreationTime";
                else if (cond is PIUpdateTimeCondition)   Prop = "UpdateTime"; 

                String PropertyYear = String.Empty ;
                String PropertyMonth = String.Empty ;
                String PropertyDay = String.Empty;

                var FullName = BENDtbl + "." + Prop;

                // Each non-empty part becomes its own test on BEND alias.CreationTime or
                // .UpdateTime, built by PIOperatorUtil.ConvDateWildCard with the format yyyy, MM
                // or dd. A part that is not supplied stays an empty string.
                if (!String.IsNullOrEmpty(DateTimeCondition.Year)) {
                    PropertyYear = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Year, "yyyy", FullName);
                }
                if (!String.IsNullOrEmpty(DateTimeCondition.Month)) {
                    PropertyMonth = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Month, "MM", FullName);
                }
                if (!String.IsNullOrEmpty(DateTimeCondition.Date)) {
                    PropertyDay = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Date, "dd", FullName);
                }

                // If ConvDateWildCard returned empty text for every supplied part, there is
                // nothing to test, and 0 is returned before the group is opened.
                if (PropertyYear.Length < 1 
                && PropertyMonth.Length < 1 
                && PropertyDay.Length < 1) {
                    return sb.Length - sb_length;
                }

                String prefix = null; 
                if (!TableAlias.TryGetValue("Components",out prefix)) { prefix     = String.Empty ; } else { prefix = prefix + ".";  };
                sb.Append("( ");

                sb.Append("(");
                if (innerVersion == 0) {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type='SM' OR ");
                    sb.Append(  prefix); sb.Append("Type='SDD' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SDD-B' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SEM') "); 
                } else {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type NOT LIKE 'BEND%' AND ");
                    sb.Append(  prefix); sb.Append("Type NOT LIKE 'SDDBEND%') ");
                }

                // Always true here. The recursion with "Components_forBEND" removed reaches the
                // generic PIDateTimeCondition branch, which maps these conditions to the ToolSetup
                // alias.
                if (cond is PICreationTimeCondition 
                ||  cond is PIUpdateTimeCondition
                ) {
                    if (TableAlias.ContainsKey("ToolSetup")) {
                        sb.Append(" AND ");
                        var TableAlias_mg = new Dictionary<String, String>(TableAlias);
                        TableAlias_mg.Remove(keyName);
                        parsePICondition(cond, ref TableAlias_mg, ref sb, innerVersion, _serverType);
                    }
                }


                sb.Append(") OR (");
                sb.Append("(");
                sb.Append(prefix); sb.Append("Type LIKE 'BEND%' OR ");
                sb.Append(  prefix); sb.Append("Type LIKE 'SDDBEND%') AND ");
                // Joins the non-empty parts with AND. For Year and Day only, this writes the Year
                // text, then " AND " (because Day is non-empty), nothing for Month, then the Day
                // text. At least one part is non-empty here, so the text after AND is never blank.
                sb.Append(  PropertyYear);
                if (PropertyYear.Length > 0) {
                    if (PropertyMonth.Length > 0 || PropertyDay.Length > 0) {
                        sb.Append(" AND ");
                    }
                }
                sb.Append(  PropertyMonth);
                if (PropertyMonth.Length > 0 && PropertyDay.Length > 0) {
                    sb.Append(" AND ");
                }
                sb.Append(PropertyDay); 
                sb.Append( ")");
                sb.Append( ")");
                
                return sb.Length - sb_length;
            }
        }
        else if (cond is PICreationTimeFromToCondition
        ||         cond is PIUpdateTimeFromToCondition) {
            // From/To ranges on creation or update time, with the BEND side again read from
            // "Components_forBEND".
            var DateTimeFromToCondition = (PIFromToCondition)cond;

            keyName = "Components_forBEND";
            if (TableAlias.TryGetValue(keyName, out BENDtbl)) {
                
                // A range from DateTime.MinValue to DateTime.MaxValue is treated as open, so
                // nothing is written and 0 is returned.
                if (DateTimeFromToCondition.From == DateTime.MinValue 
                &&  DateTimeFromToCondition.To   == DateTime.MaxValue) {
                    return sb.Length - sb_length;
                }

                var From = DateTimeFromToCondition.From;
                var To   = DateTimeFromToCondition.To;
                // The SQL Server datetime type cannot hold values earlier than
                // SqlDateTime.MinValue, so an earlier From or To is raised to that minimum. The
                // new value is written back into the condition object, so the caller's condition
                // keeps it after this call.
                if (ComponentsConst.ServerType.SqlServer == _serverType) {
                    if (From < System.Data.SqlTypes.SqlDateTime.MinValue.Value) {
                        DateTimeFromToCondition.From = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    }
                    if (To < System.Data.SqlTypes.SqlDateTime.MinValue.Value) {
                        DateTimeFromToCondition.To = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    }
                }



                String Prop = null; 
    
                if (cond is PICreationTimeFromToCondition)      Prop = "CreationTime";
                else if (cond is PIUpdateTimeFromToCondition)   Prop = "UpdateTime"; 

                String prefix = null; 
                if (!TableAlias.TryGetValue("Components",out prefix)) { prefix = String.Empty ; } else { prefix = prefix + ".";  };
                sb.Append("( ");


                sb.Append("(");
                if (innerVersion == 0) {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type='SM' OR ");
                    sb.Append(  prefix); sb.Append("Type='SDD' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SDD-B' OR "); 
                    sb.Append(  prefix); sb.Append("Type='SEM') "); 
                } else {
                    sb.Append("("); sb.Append(prefix); sb.Append("Type NOT LIKE 'BEND%') AND (");
                    sb.Append(  prefix); sb.Append("Type NOT LIKE 'SDDBEND%') ");
                }

                if (cond is PICreationTimeFromToCondition 
                ||  cond is PIUpdateTimeFromToCondition
                ) {
                    if (TableAlias.ContainsKey("ToolSetup")) {
                        sb.Append(" AND ");
                        var TableAlias_mg = new Dictionary<String, String>(TableAlias);
                        TableAlias_mg.Remove(keyName);
                        // The recursion reaches the generic PIFromToCondition branch. That branch
                        // maps these conditions to the ToolSetup alias and, because "ToolSetup" is
                        // mapped, also adds a ProgramID<>'' test when "Components" is mapped.
                        parsePICondition(cond, ref TableAlias_mg, ref sb, innerVersion, _serverType);
                    }
                }


                sb.Append(") OR (");
                sb.Append("(");
                sb.Append(prefix); sb.Append("Type LIKE 'BEND%' OR ");
                sb.Append(  prefix); sb.Append("Type LIKE 'SDDBEND%') AND ");
                // A single quote for SQL Server and # for other server types, placed around both
                // ends of the range.
                var delimiter = delimiterDateTime();

                // Date and time fields are written year/month/day hour:minute:second without zero
                // padding, so month 3 and minute 7 appear as 3 and 7. Seconds are the smallest
                // unit written, so any fraction of a second in From or To is not included.
                var between =new StringBuilder();
                between.Append(" BETWEEN " + delimiter);
                between.Append(DateTimeFromToCondition.From.Year); between.Append("/"); between.Append(DateTimeFromToCondition.From.Month); between.Append("/"); between.Append(DateTimeFromToCondition.From.Day); between.Append(" ");
                between.Append(DateTimeFromToCondition.From.Hour); between.Append(":"); between.Append(DateTimeFromToCondition.From.Minute); between.Append(":"); between.Append(DateTimeFromToCondition.From.Second);
                between.Append(delimiter+" AND "+ delimiter);
                between.Append(DateTimeFromToCondition.To.  Year); between.Append("/"); between.Append(DateTimeFromToCondition.To.  Month); between.Append("/"); between.Append(DateTimeFromToCondition.To.  Day); between.Append(" ");
                between.Append(DateTimeFromToCondition.To.  Hour); between.Append(":"); between.Append(DateTimeFromToCondition.To.  Minute); between.Append(":"); between.Append(DateTimeFromToCondition.To.  Second); 
                between.Append(delimiter);
                // Gives BEND alias.CreationTime or .UpdateTime followed by the BETWEEN text.
                // BETWEEN includes both ends of the range.
                sb.Append(BENDtbl); sb.Append("."); sb.Append(Prop); sb.Append(between.ToString()); 
                sb.Append( " )"); sb.Append(")");
                
                return sb.Length - sb_length;
            }
        }

        // Opens the group with "(", a line break and an indent, then writes each child in turn. "
        // \r\nAND " goes in before a child only when some earlier child wrote text and the
        // immediately preceding child did too. A child that writes nothing is left out of the
        // group rather than treated as true or false.
        if (cond is PIAndCondition) {
            var l     = 0;
            var andOk = 0;
            sb.Append( "(\r\n    " );
            var andOkOld = -1;
            // Trace with children A (writes), B (writes nothing) and C (writes). Before B, andOk
            // is 1 and the previous length is nonzero, so the separator is appended. B adds
            // nothing. Before C the previous length is 0, so no second separator is added and C
            // follows the one already there.
            foreach (var c in ((PIAndCondition)cond).Conditions) {
                andOkOld = l;
                if (!(andOk == 0)
                &&  (andOkOld != 0)) {
                    sb.Append(" \r\nAND ");
                }
                l = parsePICondition(c, ref TableAlias, ref sb, innerVersion, _serverType);
                if (l > 0) { andOk++; }
            }
            // The closing depends on the last child. If it wrote nothing but an earlier child did,
            // exactly one trailing separator remains, and it is cut by its own length of 7
            // characters before the closing paren. If no child wrote anything, including an empty
            // Conditions list, the opening text is cut instead, so the group returns 0. Otherwise
            // the group is just closed.
            if ((l == 0) && (andOk > 0)) { int ll = " \r\nAND ".Length; sb.Remove(sb.Length - ll, ll); sb.Append("\r\n)"); }
            else if ((l == 0) && (andOk < 1)) { int ll = "(\r\n    ".Length; sb.Remove(sb.Length - ll, ll);}
            else { sb.Append("\r\n)"); }
            return sb.Length - sb_length;
        }

        // Same construction as the And group, with " \r\nOR  " as the separator. A child that
        // writes nothing is dropped here too, so an Or of a name test and a "*" condition leaves
        // just the name test.
        if (cond is PIOrCondition) {
            var l    = 0;
            var orOk = 0;
            sb.Append( "(\r\n    " );
            var orOkOld = -1;
            foreach (var c in ((PIOrCondition)cond).Conditions) {
                orOkOld = l;
                if (!(orOk == 0)
                &&  (orOkOld != 0)) {
                    sb.Append(" \r\nOR  ");
                }
                l = parsePICondition(c, ref TableAlias, ref sb, innerVersion, _serverType);
                if (l > 0) { orOk++; }
            }
            // The trimming again measures the separator string itself, which is padded with
            // trailing spaces to 7 characters, the same length as the opening text cut in the next
            // case.
            if ((l == 0) && (orOk > 0)) { var ll = " \r\nOR  ".Length; sb.Remove(sb.Length - ll, ll); sb.Append("\r\n)"); }
            else if ((l == 0) && (orOk < 1)) { var ll = "(\r\n    ".Length; sb.Remove(sb.Length - ll, ll); }
            else { sb.Append("\r\n)"); }
            return sb.Length - sb_length;
        }

        // Generic string conditions: "*" matches anything and writes nothing. Otherwise keyName
        // picks the aliased table by condition type. A type in none of the lists keeps the keyName
        // left by earlier code, so whether it writes anything depends on that key being mapped.
        if (cond is PIStringCondition) {
            var StringCondition = (PIStringCondition)cond;

            if (StringCondition.Value.Equals("*")) {
                return sb.Length - sb_length;
            }

            if (cond is PIComponentIDCondition
            ||  cond is PIComponentNameCondition
            ||  cond is PIComponentTypeCondition
            ||  cond is PIComponentParentIDCondition 
            ||  cond is PIComponentUsesCondition 
            ||  cond is PIComponentCommentCondition
            ||  cond is PIComponentApplicationVersionCondition) {
                keyName = "Components";
            }
            else if (cond is PIProcessIDCondition
                ||   cond is PIInstanceNameCondition
                ||   cond is PIInstanceCommentCondition) {
                keyName = "ProcessInstance";
            }
            else if (cond is PISequenceIDCondition
                ||   cond is PICategoryCondition
                ||   cond is PIProcessCommentCondition
                ||   cond is PIMachineNameCondition
                ||   cond is PIProcessNameCondition
                ||   cond is PIProcessTypeCondition) {
                keyName = "PartProcessing";
            }
            else if (cond is PINodeNameCondition
                ||   cond is PIGeneratorCondition
                ||   cond is PILayoutNameCondition
                ||   cond is PIPunchNameCondition
                ||   cond is PIDieNameCondition
                ||   cond is PIProgramNameCondition
                ||   cond is PIMaterialNameCondition
                ||   cond is PIMaterialSizeXCondition
                ||   cond is PIMaterialSizeYCondition
                ||   cond is PIProgramCommentCondition
                ||   cond is PILineCondition
                ||   cond is PIObverseCondition
                ||   cond is PIRotationAngleCondition
                ||   cond is PIProgramIDCondition) {
                keyName = "ToolSetup";
            }
            else if (cond is PIComponentDocumentIDCondition   ) { keyName = "Documents_forComp"; StringCondition.Name = "CompDocID";}
            else if (cond is PIComponentDocumentNameCondition ) { keyName = "Documents_forComp"; StringCondition.Name = "CompDocName";}
            else if (cond is PIComponentDocumentTypeCondition ) { keyName = "Documents_forComp"; StringCondition.Name = "CompDocType";}
            else if (cond is PIComponentDocumentCommentCondition) { keyName = "Documents_forComp"; StringCondition.Name = "CompDocComment";}
            else if (cond is PIProgramDocumentIDCondition   ) { keyName = "Documents_forProg";}
            else if (cond is PIProgramDocumentNameCondition ) { keyName = "Documents_forProg";}
            else if (cond is PIProgramDocumentTypeCondition ) { keyName = "Documents_forProg";}
            else if (cond is PIProgramDocumentCommentCondition) { keyName = "Documents_forProg";}

            // Skips the condition when its table key is not mapped. BENDtbl is always null or
            // empty at this point, so only the alias lookup decides.
            if (!TableAlias.TryGetValue(keyName,out Component) 
                && String.IsNullOrEmpty(BENDtbl)) {
                return sb.Length - sb_length;
            }

            // A 32-character component, program or document ID for which includeWildCards is false
            // is replaced by what the matching GetRealId/GetRealProgramId returns before it is
            // compared. Values of other lengths, or with wildcards, are matched as typed. The
            // replacement is stored on the condition object.
            if (cond is PIComponentIDCondition
            && StringCondition.Value.Length == 32
            && !PIOperatorUtil.includeWildCards(StringCondition.Value)) {
                StringCondition.Value = Fenvilin.VSDD.Components.Component.GetRealId(StringCondition.Value);
            }
            if (cond is PIProgramIDCondition
            && StringCondition.Value.Length == 32
            && !PIOperatorUtil.includeWildCards(StringCondition.Value)) {
                StringCondition.Value = Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.GetRealProgramId(StringCondition.Value);
            }
            if (cond is PIComponentDocumentIDCondition
            ||  cond is PIProgramDocumentIDCondition) {
                if (StringCondition.Value.Length == 32
                && !PIOperatorUtil.includeWildCards(StringCondition.Value)) {
                    StringCondition.Value = Fenvilin.VSDD.Components.Document.GetRealId(StringCondition.Value);
                }
            }

            // A ParentID of 32 characters without wildcards matches either of two IDs, from
            // Component.GetRealId and Folder.GetRealId, each passed through EscStringVal into an
            // IN list. Every other string condition writes ConvWildCard's text for alias.Name in
            // parentheses.
            if (!String.IsNullOrEmpty(Component)) {
                if ( cond is PIComponentParentIDCondition && StringCondition.Value.Length == 32
                && !PIOperatorUtil.includeWildCards(StringCondition.Value)) {
                    sb.Append("(");
                    sb.Append(Component + "." + StringCondition.Name);
                    sb.Append( " IN ('" );
                    sb.Append( PIOperatorUtil.EscStringVal( Fenvilin.VSDD.Components.Component.GetRealId( StringCondition.Value ) ) );
                    sb.Append( "','" );
                    sb.Append( PIOperatorUtil.EscStringVal( Fenvilin.VSDD.Components.Folder.GetRealId( StringCondition.Value ) ) );
                    sb.Append( "') )" );
                } else {
                    sb.Append("(");
                    sb.Append(PIOperatorUtil.ConvWildCard(StringCondition.Value, Component + "." + StringCondition.Name));
                    sb.Append(")");
                }
            }

            return sb.Length - sb_length;
        }

        // Year/month/day conditions on ToolSetup, component or document times. The
        // component-document variants rename Name to a CompDoc column, as in the string branch.
        if (cond is PIDateTimeCondition) {
            var DateTimeCondition = (PIDateTimeCondition)cond;
            if (cond is PICreationTimeCondition
             || cond is PIUpdateTimeCondition) {
                keyName = "ToolSetup";
            }
            else if (cond is PIComponentCreationTimeCondition
                || cond is PIComponentLastWriteTimeCondition) {
                keyName = "Components";
            }
            else if (cond is PIComponentDcoumentCreationTimeCondition) { 
                keyName = "Documents_forComp";
                DateTimeCondition.Name = "CompDocCreationTime";                
            }
            else if (cond is PIComponentDocumentLastWriteTimeCondition) { 
                keyName = "Documents_forComp";
                DateTimeCondition.Name = "CompDocLastWriteTime";
            }
            else if (cond is PIProgramDocumentCreationTimeCondition) { 
                keyName = "Documents_forProg";
            }
            else if (cond is PIProgramDocumentLastWriteTimeCondition) { 
                keyName = "Documents_forProg";
            }

            // Nothing is written when the table key is not mapped; BENDtbl is empty here as in the
            // string branch.
            if (!TableAlias.TryGetValue(keyName,out Component) 
                && String.IsNullOrEmpty(BENDtbl)) {
                return sb.Length - sb_length;
            }

            String PropertyYear = String.Empty;
            String PropertyMonth = String.Empty;
            String PropertyDay = String.Empty;

            // Every part is built against alias.Name. For example, alias c and Name CreationTime
            // give c.CreationTime, which is passed to ConvDateWildCard with yyyy, MM or dd.
            var FullName = Component + "." + DateTimeCondition.Name;
            if (!String.IsNullOrEmpty(DateTimeCondition.Year)) {
                PropertyYear = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Year, "yyyy", FullName);
            }
            if (!String.IsNullOrEmpty(DateTimeCondition.Month)) {
                PropertyMonth = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Month, "MM", FullName);
            }
            if (!String.IsNullOrEmpty(DateTimeCondition.Date)) {
                PropertyDay = PIOperatorUtil.ConvDateWildCard(DateTimeCondition.Date, "dd", FullName);
            }

            // No usable part means no restriction, so 0 is returned and an enclosing And/Or drops
            // the operand.
            if (PropertyYear.Length < 1 && PropertyMonth.Length < 1 && PropertyDay.Length < 1) {
                return sb.Length - sb_length;
            }

            // The parts are joined by AND, as in the BEND date block, but here the joined text
            // gets its own parentheses.
            if (!String.IsNullOrEmpty(Component)) {

                sb.Append("(");
                sb.Append(PropertyYear);
                if (PropertyYear.Length > 0) {
                    if (PropertyMonth.Length > 0 || PropertyDay.Length > 0) {
                        sb.Append(" AND ");
                    }
                }
                sb.Append(PropertyMonth);
                if (PropertyMonth.Length > 0 && PropertyDay.Length > 0) {
                    sb.Append(" AND ");
                }
                sb.Append(PropertyDay);
                sb.Append( ")");
            }

            return sb.Length - sb_length;
        }

        // From/To ranges for ToolSetup, component and document times. The component-document
        // variants rename Name to the CompDoc column before it is written.
        if (cond is PIFromToCondition) {
            var DateTimeFromToCondition = (PIFromToCondition)cond;
            if (cond is PICreationTimeFromToCondition 
             || cond is PIUpdateTimeFromToCondition) {
                keyName = "ToolSetup";
            }
            else if (cond is PIComponentCreationTimeFromToCondition 
                ||   cond is PIComponentLastWriteTimeFromToCondition) {
                keyName = "Components";
            }
            else if (cond is PIComponentDcoumentCreationTimeFromToCondition) { 
                keyName = "Documents_forComp";
                DateTimeFromToCondition.Name = "CompDocCreationTime";
            }
            else if (cond is PIComponentDocumentLastWriteTimeFromToCondition) {
                keyName = "Documents_forComp";
                DateTimeFromToCondition.Name = "CompDocLastWriteTime";
            }
            else if (cond is PIProgramDocumentCreationTimeFromToCondition) {
                keyName = "Documents_forProg";
            }
            else if (cond is PIProgramDocumentLastWriteTimeFromToCondition) { 
                keyName = "Documents_forProg";
            }

            if (!TableAlias.TryGetValue(keyName,out Component) 
                && String.IsNullOrEmpty(BENDtbl)) {
                return sb.Length - sb_length;
            }

            // As in the BEND block, on SQL Server a From or To earlier than SqlDateTime.MinValue
            // is raised to it and stored back on the condition.
            if (ComponentsConst.ServerType.SqlServer == _serverType) {
                if (DateTimeFromToCondition.From < System.Data.SqlTypes.SqlDateTime.MinValue.Value) {
                    DateTimeFromToCondition.From = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                }
                if (DateTimeFromToCondition.To < System.Data.SqlTypes.SqlDateTime.MinValue.Value) {
                    DateTimeFromToCondition.To = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                }
            }

            // The BETWEEN text below is built the same way as in the BEND range block: no zero
            // padding, seconds as the smallest unit, and this delimiter at both ends.
            var delimiter = delimiterDateTime();

            var between = new StringBuilder();
            between.Append(" BETWEEN " + delimiter);
            between.Append(DateTimeFromToCondition.From.Year);   between.Append("/");
            between.Append(DateTimeFromToCondition.From.Month);  between.Append("/");
            between.Append(DateTimeFromToCondition.From.Day);    between.Append(" ");
            between.Append(DateTimeFromToCondition.From.Hour);   between.Append(":");
            between.Append(DateTimeFromToCondition.From.Minute); between.Append(":");
            between.Append(DateTimeFromToCondition.From.Second);
            between.Append(delimiter+" AND "+ delimiter);
            between.Append(DateTimeFromToCondition.To.Year);   between.Append("/");
            between.Append(DateTimeFromToCondition.To.Month);  between.Append("/");
            between.Append(DateTimeFromToCondition.To.Day);    between.Append(" ");
            between.Append(DateTimeFromToCondition.To.Hour);   between.Append(":");
            between.Append(DateTimeFromToCondition.To.Minute); between.Append(":");
            between.Append(DateTimeFromToCondition.To.Second); 
            between.Append(delimiter);

            var betweenStr = between.ToString();
            // When both "Components" and "ToolSetup" are mapped, ToolSetup time ranges also
            // require a non-empty ProgramID, and component time ranges require ProgramID to be
            // empty or NULL. Each row is thus tested against only one of the two kinds of time.
            // For ToolSetup alias t and a component range, the text starts "(t.ProgramID='' OR
            // t.ProgramID IS NULL) AND". Document time ranges get no prefix.
            if (!String.IsNullOrEmpty(Component)) {
                var excluding_x_y = String.Empty;
                if (TableAlias.ContainsKey("Components")
                && TableAlias.ContainsKey("ToolSetup")) {
                    if (cond is PICreationTimeFromToCondition 
                    || cond is PIUpdateTimeFromToCondition) {

                        var buff = new StringBuilder();
                        buff.Append(TableAlias["ToolSetup"]);
                        buff.Append(".ProgramID<>'' AND ");
                        excluding_x_y = buff.ToString();
                    }

                    if (cond is PIComponentCreationTimeFromToCondition 
                    || cond is PIComponentLastWriteTimeFromToCondition) {

                        var buff = new StringBuilder();
                        var alias = TableAlias["ToolSetup"];;
                        buff.Append("("); buff.Append(alias); buff.Append(".ProgramID='' OR ");
                        buff.Append(alias);buff.Append(".ProgramID IS NULL) AND ");
                        excluding_x_y = buff.ToString();
                    }
                }

                sb.Append("(");
                sb.Append(excluding_x_y);
                sb.Append( Component );
                sb.Append( "." );
                sb.Append( DateTimeFromToCondition.Name );
                sb.Append ( betweenStr );
                sb.Append( " )" );
            }

            return sb.Length - sb_length;
        }

        // Free attribute conditions need the "Attributes" alias. The attribute name with its
        // spaces removed is used as the column, so "Material Size X" becomes alias.MaterialSizeX,
        // and ConvWildCard builds the test from the value. This branch, like the Between and Bool
        // branches, returns through the method's final statement.
        if (cond is PIAttributeCondition) {
            var AttributeCondition = (PIAttributeCondition)cond;

            keyName = "Attributes";
            if (!TableAlias.TryGetValue(keyName, out Component)) {
                return sb.Length - sb_length;
            }

            sb.Append("(");
            sb.Append( PIOperatorUtil.ConvWildCard(AttributeCondition.AttributeValue
                , Component + "." + AttributeCondition.AttributeName.Replace(" ",String.Empty)));
            sb.Append(")");
            
        }
        else if (cond is PIBetweenCondition ) {
            // A between condition uses either a pair of typed string conditions
            // (FromStringCond/ToStringCond) or a pair of attribute conditions (From/To). The
            // string form is taken as soon as either string side is set.
            var Between = cond as PIBetweenCondition;
            if (Between.FromStringCond != null || Between.ToStringCond != null) {

                var FromString = null as PIStringCondition;
                var ToString   = null as PIStringCondition;
                var Condition  = null as PIStringCondition;

                // A wildcard in either bound makes the range unusable, so nothing is written. When
                // both sides exist, Condition ends up as the To side, and its type alone picks the
                // table key.
                if ( Between.FromStringCond != null) {
                     FromString = Between.FromStringCond;
                     Condition  = FromString;

                    if (PIOperatorUtil.includeWildCards(Between.FromStringCond.Value)) {
                        return sb.Length - sb_length;
                    }
                }

                if ( Between.ToStringCond != null) {
                         ToString  = Between.ToStringCond;
                         Condition = ToString;

                    if (PIOperatorUtil.includeWildCards(Between.ToStringCond.Value)) {
                        return sb.Length - sb_length;
                    }
                }

                // The same type-to-table lists as the generic string branch. A type outside them
                // keeps the keyName from earlier code and is written only if that key is mapped.
                if ( Condition is PIComponentIDCondition
                ||  Condition is PIComponentNameCondition
                ||  Condition is PIComponentTypeCondition
                ||  Condition is PIComponentParentIDCondition 
                ||  Condition is PIComponentUsesCondition 
                ||  Condition is PIComponentCommentCondition
                ||  Condition is PIComponentApplicationVersionCondition) {
                    keyName = "Components";
                }
                else if ( Condition is PIProcessIDCondition
                    ||   Condition is PIInstanceNameCondition
                    ||   Condition is PIInstanceCommentCondition) {
                    keyName = "ProcessInstance";
                }
                else if ( Condition is PISequenceIDCondition
                    ||   Condition is PICategoryCondition
                    ||   Condition is PIProcessCommentCondition
                    ||   Condition is PIMachineNameCondition
                    ||   Condition is PIProcessNameCondition
                    ||   Condition is PIProcessTypeCondition) {
                    keyName = "PartProcessing";
                }
                else if ( Condition is PINodeNameCondition
                    ||   Condition is PIGeneratorCondition
                    ||   Condition is PILayoutNameCondition
                    ||   Condition is PIPunchNameCondition
                    ||   Condition is PIDieNameCondition
                    ||   Condition is PIProgramNameCondition
                    ||   Condition is PIMaterialNameCondition
                    ||   Condition is PIMaterialSizeXCondition
                    ||   Condition is PIMaterialSizeYCondition
                    ||   Condition is PIProgramCommentCondition
                    ||   Condition is PILineCondition
                    ||   Condition is PIObverseCondition
                    ||   Condition is PIRotationAngleCondition
                    ||   Condition is PIProgramIDCondition) {
                    keyName = "ToolSetup";
                }

                if (!TableAlias.TryGetValue(keyName,out Component) 
                    && String.IsNullOrEmpty(BENDtbl)) {
                    return sb.Length - sb_length;
                }

                sb.Append("(");
                // Material size X or Y on ToolSetup requires a non-empty ProgramID. This is the
                // opposite of the empty-or-NULL ProgramID test used below for material sizes
                // stored as attributes.
                if (String.Compare(keyName, "ToolSetup", true) ==0) {
                    if ( Condition is PIMaterialSizeXCondition
                    ||  Condition is PIMaterialSizeYCondition) {
                        sb.Append(Component);
                        sb.Append(".ProgramID<>'' AND ");
                    }
                }
                
                // Lower bound. Material sizes compare as numbers through
                // editDecimalWhereTsMaterialSize, where int.MinValue is the value the Mdb form
                // uses for a NULL column. Other columns compare as quoted text after commas become
                // dots and EscStringVal is applied, so 1,5 is written as >='1.5'.
                if (FromString != null 
                && !String.IsNullOrEmpty(FromString.Value)) {
                    if ( Condition is PIMaterialSizeXCondition
                    ||  Condition is PIMaterialSizeYCondition) {
                        editDecimalWhereTsMaterialSize(Component
                            ,FromString.Name
                            ,int.MinValue.ToString()
                            ,FromString.Value
                            ," >= "
                            ,ref sb);
                    } 
                    else {
                        sb.Append(Component);
                        sb.Append(".");
                        sb.Append(FromString.Name.Replace(" ",String.Empty));
                        sb.Append(">='"); 
                        sb.Append(PIOperatorUtil.EscStringVal(FromString.Value.Replace(',', '.')));
                        sb.Append("'");
                    }
                }

                if (ToString != null && !String.IsNullOrEmpty(ToString.Value)) {

                    // AND joins the bounds only when the lower one was written, so a To-only range
                    // gives just the <= test inside the parentheses.
                    if (FromString != null 
                    && !String.IsNullOrEmpty(FromString.Value)) {
                        sb.Append(" AND ");
                    } 

                    if ( Condition is PIMaterialSizeXCondition
                    ||  Condition is PIMaterialSizeYCondition) {
                        editDecimalWhereTsMaterialSize(Component
                            ,ToString.Name
                            ,int.MaxValue.ToString()
                            ,ToString.Value
                            ," <= "
                            ,ref sb);
                    } 
                    else {
                        sb.Append(Component);
                        sb.Append(".");
                        sb.Append(ToString.Name.Replace(" ",String.Empty));
                        sb.Append("<='"); 
                        sb.Append(PIOperatorUtil.EscStringVal(ToString.Value.Replace(',', '.')));
                        sb.Append("'");
                    }
                }

                sb.Append(")");

            } else {

                // Attribute form: both bounds are numeric comparisons on the "Attributes" alias,
                // and nothing is written unless that key is mapped.
                keyName = "Attributes";
                if (!TableAlias.TryGetValue(keyName, out Component)) {
                    return sb.Length - sb_length;
                }

                var From = Between.From;
                var To   = Between.To;

                // A wildcard in either attribute value makes the range unusable, so 0 is returned
                // before the group is opened.
                if (Between.From != null 
                && Between.From.AttributeValue != null
                && PIOperatorUtil.includeWildCards(Between.From.AttributeValue)) {
                    return sb.Length - sb_length;
                }
                
                if (Between.To != null 
                && Between.To.AttributeValue != null
                && PIOperatorUtil.includeWildCards(Between.To.AttributeValue)) {
                    return sb.Length - sb_length;
                }
                sb.Append("(");
                // The attribute name comes from From, or from To when From is null, and is
                // compared ignoring case. Material sizes stored as attributes also require the
                // ToolSetup ProgramID to be empty or NULL, which reads the "ToolSetup" alias from
                // the map.
                if (String.Compare((From ?? To).AttributeName,"Material Size X", true ) ==0 
                ||  String.Compare((From ?? To).AttributeName,"Material Size Y", true ) ==0) {
                    var alias = TableAlias["ToolSetup"];
                    sb.Append("(");
                    sb.Append(alias); 
                    sb.Append(".ProgramID='' OR ");
                    sb.Append(alias);
                    sb.Append(".ProgramID IS NULL) AND ");
                }
                // The lower bound passes int.MinValue as the Mdb value for NULL, so a NULL
                // attribute fails any lower bound that is above that value.
                if (From != null 
                && !String.IsNullOrEmpty(From.AttributeValue)) {
                    editDecimalWhere(Component
                        ,From.AttributeName
                        ,int.MinValue.ToString()
                        ,From.AttributeValue
                        ," >= "
                        ,ref sb);
                }

                // The upper bound passes int.MaxValue, so a NULL attribute fails any upper bound
                // that is below it. AND is written only when a lower bound precedes it.
                if (To != null 
                && !String.IsNullOrEmpty(To.AttributeValue)) {
                    
                    if (From != null 
                    && !String.IsNullOrEmpty(From.AttributeValue)) {
                        sb.Append(" AND ");
                    } 

                    editDecimalWhere(Component
                        ,To.AttributeName
                        ,int.MaxValue.ToString()
                        ,To.AttributeValue
                        ," <= "
                        ,ref sb);
                }

                sb.Append(")");
            }
        }
        else if (cond is PIBoolCondition) {
            // Generic bool conditions: multi-tool-setup and process-status conditions map to the
            // ToolSetup alias. Any other bool type keeps the keyName left by earlier code.
            var BoolCondition = (PIBoolCondition)cond;

            if (cond is PIIsMultiToolSetupsCondition 
             || cond is PIProcessStatusCondition) {
                keyName = "ToolSetup";
            }

            // Unlike the string and number branches, this lookup ignores BENDtbl entirely.
            if (!TableAlias.TryGetValue(keyName,out Component)) {
                return sb.Length - sb_length;
            }

            sb.Append("(");
            sb.Append(Component);
            sb.Append(".");
            sb.Append(BoolCondition.Name);
            sb.Append(" = ");

            // Written as alias.Name = 'True' or = 'False', compared as text.
            if (BoolCondition.Value) {
                sb.Append("'True'");
            } else {
                sb.Append("'False'");
            }
            sb.Append(")");
            
        }
        else if (cond is PINumberCondition
            && !(cond is PIDoubleCondition)
            && cond is PILongCondition) {
            // Only PILongCondition values that are not PIDoubleCondition reach here. Setup number
            // and process time map to ToolSetup, and the value is written without quotes, unlike
            // in the BEND arm.
            var LongCondition = (PILongCondition)cond;
            if (cond is PISetupNumberCondition
             || cond is PIProcessTimeInSecondsCondition) {
                keyName = "ToolSetup";
            }

            if (!TableAlias.TryGetValue(keyName,out Component) 
                && String.IsNullOrEmpty(BENDtbl)) {
                return sb.Length - sb_length;
            }

            // Component is non-null after a successful lookup. The test only matters for a map
            // entry whose alias is empty, in which case nothing is written.
            if (!String.IsNullOrEmpty(Component)) {
                sb.Append("(");
                sb.Append(Component);
                sb.Append(".");
                sb.Append(LongCondition.Name);
                sb.Append(PINumberCondition.getOperator(LongCondition.Operator));
                sb.Append(LongCondition.Value);
                sb.Append(")");
            }

            return sb.Length - sb_length;
        }

        // Reached after the attribute, Between and Bool branches write their text, and by any
        // condition type no branch recognises, which writes nothing and returns 0.
        return sb.Length - sb_length;
    }

    /// <summary>
    /// Numeric comparison of an attribute column against a value. SQL Server: CAST(alias.col as
    /// decimal(32,16)), the sign, then the normalized value. Mdb: IIF(IsNull(alias.col),
    /// MinMaxValue, Val(alias.col)), so a NULL column takes MinMaxValue. For a lower bound of 10,
    /// NULL becomes -2147483648, and -2147483648 &gt;= 10 is false. MinMaxValue is not used in the
    /// SQL Server form.
    /// </summary>
    private static void editDecimalWhere(string aliasName, string columnName, string MinMaxValue, string whereValue, string sign, ref StringBuilder sb) {
        if (ComponentsConst.ServerType.SqlServer == _serverType) {
            sb.Append("CAST(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append(" as decimal(32,16))");
            sb.Append(sign);
            sb.Append(numericWhereValue(whereValue));
        } else {
            sb.Append("IIF(IsNull(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append("), ");
            sb.Append(MinMaxValue);
            sb.Append(", Val(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append("))");
            sb.Append(sign);
            sb.Append(numericWhereValue(whereValue));
        }
    }
    /// <summary>
    /// Material-size form of editDecimalWhere for ToolSetup columns. On SQL Server, CASE
    /// ISNUMERIC(...) WHEN 1 THEN CAST(...) ELSE NULL END turns non-numeric text into NULL, so the
    /// comparison is not true for that row instead of CAST raising a conversion error. The Mdb form
    /// is the same as in editDecimalWhere.
    /// </summary>
    private static void editDecimalWhereTsMaterialSize(string aliasName, string columnName, string MinMaxValue, string whereValue, string sign, ref StringBuilder sb) {
        if (ComponentsConst.ServerType.SqlServer == _serverType) {
            sb.Append("CASE ISNUMERIC(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append(") WHEN 1 THEN CAST(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append(" as decimal(32,16))");
            sb.Append(" ELSE NULL END ");
            sb.Append(sign);
            sb.Append(numericWhereValue(whereValue));
        } else {
            sb.Append("IIF(IsNull(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append("), ");
            sb.Append(MinMaxValue);
            sb.Append(", Val(");
            sb.Append(aliasName);
            sb.Append(".");
            sb.Append(columnName.Replace(" ", String.Empty));
            sb.Append("))");
            sb.Append(sign);
            sb.Append(numericWhereValue(whereValue));
        }
    }
    /// <summary>
    /// Replaces commas with dots, then parses with the invariant culture and NumberStyles.Float,
    /// which allows a sign, a decimal point, an exponent and surrounding whitespace. The invariant
    /// string form is returned, so "2,50" becomes 2.50 and is written as 2.50. A value that does
    /// not parse makes decimal.Parse throw FormatException, which reaches parsePICondition's caller
    /// after the column and sign have already been appended.
    /// </summary>
    private static string numericWhereValue(string whereValue) {
        var value = decimal.Parse(whereValue.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Chooses the date delimiter from the static server type: a single quote for SqlServer and #
    /// for every other value.
    /// </summary>
    private static string delimiterDateTime() {
        return ComponentsConst.ServerType.SqlServer == _serverType ? "'" : "#";
    }
    }
}
