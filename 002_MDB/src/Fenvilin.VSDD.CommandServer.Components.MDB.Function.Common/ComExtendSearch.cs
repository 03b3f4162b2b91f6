/*
 * Turns a tree of search-condition objects into the text of a SQL WHERE predicate over a component
 * table alias, a document table alias, an Attributes subquery and the fixed aliases PP, TI and TS.
 * GetWhereFromConditions joins the root's top-level groups with OR. For each group, parseCondition
 * recurses through AND/OR nodes and writes a predicate for each leaf type, returning how many
 * characters it added so the caller knows whether a connector is needed. Attribute conditions are
 * resolved to schema attribute numbers through a name-to-number map that is read once from the
 * database and kept in a static field shared by every instance. Literal syntax depends on
 * DBManager.ServerType: SQL Server gets CAST and quote-delimited dates, other servers get IIF/Val
 * and #-delimited dates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Reflection;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Cache;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.ConditionItem;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.DBDetail;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.HistoryItem;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.SearchResult;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.ServerHandlingItem;
using Fenvilin.VSDD.CommandServer.MDB.Tunnel.TreeItem;
using Fenvilin.VSDD.CommandServer.MDB.Data;
using Fenvilin.VSDD.Shell.SearchCondition;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// 汎用検索機能を提供します。
    /// </summary>
    internal class ComExtendSearch : BaseFunction
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type and shared by all
        /// instances.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //スキーマリスト管理
        private static Dictionary<string, int> SchemasDic = null;

        private bool isDebug = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">インスタンス</param>
        public ComExtendSearch(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 検索条件Where文を返却。
        /// </summary>
        /// <param name="rootCond">検索条件</param>
        /// <param name="ComponentTableAlias">Component.TableのAlias</param>
        /// <param name="AttributeTableAlias">Attribute.TableのAlias</param>
        /// <returns>Where文</returns>
        internal string GetWhereFromConditions(WcfSearchConditionRoot rootCond, string ComponentTableAlias, string DocumentTableAlias, string AttributeTableAlias, out bool hasDocuments, out bool hasPIMachineName)
        {
            // Collects the OR-joined groups; each group that produced text is followed by a CRLF.
            StringBuilder sb = new StringBuilder();
            // Both out flags start false and only parseCondition raises them. They report whether
            // the returned text refers to the document alias (hasDocuments) or the PP alias
            // (hasPIMachineName), so any query that embeds the text must make those available.
            hasDocuments = false;
            hasPIMachineName = false;

            // A null condition list returns before the document-type conversion runs, with both
            // flags left false.
            if (rootCond.Conditions == null)
            {
                return string.Empty;
            }

            //以前の条件に対応するためDocumentTypeを変更する。
            rootCond.CheckAndConvertDocTypeCond();

            //GOR間OR、GOR内AND（各条件となっているConditionがすべて括弧に入る）
            int orCount = 0;
            // Each top-level condition becomes one OR operand; how its children are joined is
            // decided inside parseCondition by the node's type, not by the "OR" argument.
            foreach (WcfSearchCondition orCondition in rootCond.Conditions)
            {
                // A fresh builder per group lets an empty group be detected by its length and
                // skipped without leaving a dangling " OR ".
                StringBuilder sbor = new StringBuilder();

                //スキーマ一覧取得
                Dictionary<string, int> dic = createSchemaDic();

                //何かしら追加処理が行われたら、ORキーを追加する
                //括弧内部でAND区切り化はFilterConditionが制御する
                parseCondition(orCondition, "OR", ComponentTableAlias, DocumentTableAlias, AttributeTableAlias, ref sbor, ref dic, ref hasDocuments, ref hasPIMachineName);

                if (sbor.Length > 0)
                {
                    // orCount counts only groups that produced text, so the first non-empty group
                    // gets no leading connector even if empty groups came before it.
                    if (orCount > 0)
                    {
                        sb.Append(" OR ");
                        sb.Append(sbor.ToString());
                        sb.Append("\r\n");
                    }
                    else
                    {
                        sb.Append(sbor.ToString());
                        sb.Append("\r\n");
                    }
                    orCount++;
                }
            }

            // Example: groups yielding "(A)" and "(B)" give "((A)\r\n OR (B)\r\n)". A single group
            // returns "(A)\r\n" unwrapped, and if no group produced text the result is the empty
            // string.
            return orCount > 1 ? "(" + sb.ToString() + ")" : sb.ToString();
        }

        //スキーマ一覧Dictionaryを作成する
        public Dictionary<string, int> createSchemaDic()
        {
            // This new dictionary is only filled and kept when the static cache is still empty.
            Dictionary<string, int> dic = new Dictionary<string, int>();

            //スキーマ情報は再検索対応し、初回に一度取得したものを使う
            if (SchemasDic != null)
            {
                // Returns the cached instance itself, so every caller and every instance shares
                // one map.
                return SchemasDic;
            }

            // The using block disposes the reader even if an Add below throws.
            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingSchemas().CreateSchemaDic())
            {
                while (reader.Read())
                {
                    string name = reader.GetString("AttributeName");
                    int schemaAttributeNo = reader.GetInt32("SchemaAttributeNo");
                    // Dictionary.Add throws ArgumentException when the same AttributeName appears
                    // twice. A duplicate in the schema rows therefore aborts the build and leaves
                    // the cache null, so the next call reads the rows again.
                    dic.Add(name, schemaAttributeNo);
                }
            }
            //再検索対応
            SchemasDic = dic;
            return dic;
        }

        /// <summary>
        /// SearchCondition単位で解析する。
        /// </summary>
        /// <param name="cond">WcfSearchCondition</param>
        /// <param name="AndOrCondition">And or Or条件</param>
        /// <param name="sb">StringBuilder</param>
        /// <param name="SchemaDic">スキーマDictionary</param>
        /// <returns>追加されたカウント</returns>
        internal int parseCondition(WcfSearchCondition cond, string AndOrCondition,
            string ComponentTableAlias, string DocumentTableAlias, string AttributeTableAlias, ref StringBuilder sb, ref Dictionary<string, int> SchemaDic, ref bool hasDocuments, ref bool hasPIMachineName)
        {
            // start marks where this node's text begins. Every return reports sb.Length - start,
            // the characters this call added, which the AND and OR branches use to decide whether
            // a connector is needed.
            int start = sb.Length;

            if (cond is WcfAndCondition)
            {
                // realCount holds only the most recent child's contribution, not a running total;
                // that is enough to decide the connector before the next child.
                int realCount = 0;

                sb.Append("( ");
                foreach (WcfSearchCondition subCond in ((WcfAndCondition)cond).Conditions)
                {
                    //2回目以降はANDで繋ぐが、空白の機会は内部で処理する
                    if (realCount > 0)
                    {
                        // The connector is written before the next child is parsed, on the
                        // strength of the previous child having added text.
                        sb.Append(" AND ");
                    }
                    realCount = parseCondition(subCond, "AND", ComponentTableAlias, DocumentTableAlias, AttributeTableAlias, ref sb, ref SchemaDic, ref hasDocuments, ref hasPIMachineName);
                }
                // Example: an AND of two "*" name conditions writes "( " and then nothing, so the
                // length equals start+2. The builder is cut back to start and 0 is returned, and
                // the parent then writes no connector for this node.
                if (sb.Length == start + "( ".Length)
                {
                    sb.Length = start;
                    return 0;
                }
                if (realCount == 0)
                {
                    // If the last child added nothing, the " AND " written before it is trailing
                    // and is removed. An empty child in the middle is harmless because its zero
                    // count suppresses the next connector; for example children A, "*", C give "(
                    // A AND C)".
                    sb.Remove(sb.Length - " AND ".Length, " AND ".Length);
                }

                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfOrCondition)
            {
                int realCount = 0;

                // The OR group opens with "(" without a space, which is why the emptiness check
                // below compares against "(".Length.
                sb.Append("(");
                foreach (WcfSearchCondition subCond in ((WcfOrCondition)cond).Conditions)
                {
                    //2回目以降はORで繋ぐが、何も追加が無い場合はORで繋がないように対応する
                    if (realCount > 0)
                    {
                        sb.Append(" OR ");
                    }
                    // Children of an OR node are also given "AND"; the connector is chosen here by
                    // the node type, so the argument does not change the output.
                    realCount = parseCondition(subCond, "AND", ComponentTableAlias, DocumentTableAlias, AttributeTableAlias, ref sb, ref SchemaDic, ref hasDocuments, ref hasPIMachineName);
                }
                if (sb.Length == start + "(".Length)
                {
                    sb.Length = start;
                    return 0;
                }
                if (realCount == 0)
                {
                    // Same trailing-connector rule as the AND branch, using the " OR " length.
                    sb.Remove(sb.Length - " OR ".Length, " OR ".Length);
                }

                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfBetweenCondition)
            {
                //Between条件はFromをベースとするため、ToのValueは使用しない。
                WcfBetweenCondition objCond = (WcfBetweenCondition)cond;
                // The attribute name and schema number are taken only from From. From's value
                // becomes the lower bound and To's value the upper bound.
                WcfAttributeCondition fromcond = (WcfAttributeCondition)objCond.From;
                WcfAttributeCondition tocond = (WcfAttributeCondition)objCond.To;

                //attributevalueにはstringしか持てないので、範囲検索はSqlの機能を使い、数値の大小を比較する。
                if (!string.IsNullOrEmpty(fromcond.AttributeName))
                {
                    StringBuilder workSb = new StringBuilder();
                    // Builds a subquery that selects owners of attribute rows for one schema
                    // number whose numeric value lies within both bounds.
                    workSb.Append("( SELECT OwnerID FROM Attributes WHERE SchemaAttributeNo =");

                    //スキーマ書く
                    int schemaAttributeNo = 0;
                    // An attribute name missing from the schema map throws instead of producing a
                    // predicate.
                    if (SchemaDic.TryGetValue(fromcond.AttributeName, out schemaAttributeNo))
                    {
                        workSb.Append(schemaAttributeNo);
                    }
                    else
                    {
                        throw new System.ArgumentException("AttributeName is not Exist.");
                    }

                    workSb.Append(" AND ");

                    //Fromの数値
                    editAttributesBetween(int.MinValue.ToString(), fromcond.AttributeValue, " >= ", ref workSb);
                    // Joins the lower-bound and upper-bound comparisons on the same attribute row.
                    workSb.Append(" AND ");

                    //Toの数値
                    editAttributesBetween(int.MaxValue.ToString(), tocond.AttributeValue, " <= ", ref workSb);

                    //WHERE終端
                    workSb.Append(" ) ");

                    //組み合わせ
                    sb.Append("(");
                    // Resulting shape: "(C.ComponentID IN ( SELECT OwnerID FROM Attributes WHERE
                    // SchemaAttributeNo =N AND <from test> AND <to test> ) ) ", where C is the
                    // component alias.
                    sb.Append(ComponentTableAlias);
                    sb.Append(".ComponentID IN ");
                    sb.Append(workSb.ToString());
                    sb.Append(" ) ");
                }
                else
                {
                    // A range condition whose From has no attribute name is rejected outright.
                    throw new System.ArgumentException("AttributeName is Invalid.");
                }
                return sb.Length - start;
            }
            else if (cond is WcfDataNameCondition)
            {
                WcfDataNameCondition tempCond = (WcfDataNameCondition)cond;
                // A bare "*" means any name, so nothing is written and 0 is returned, which keeps
                // the parent from adding a connector.
                if (tempCond.DataName.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                // The predicate text comes from PIOperatorUtil.ConvWildCard, applied to the Name
                // column of the component alias.
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.DataName, ComponentTableAlias + ".Name"));
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfCommentCondition)
            {
                WcfCommentCondition tempCond = (WcfCommentCondition)cond;
                if (tempCond.Comment.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                // Same pattern as the name condition, applied to the Comment column.
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.Comment, ComponentTableAlias + ".Comment"));
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfUsageCondition)
            {
                WcfUsageCondition tempCond = (WcfUsageCondition)cond;
                if (tempCond.Usage.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                // Same pattern, applied to the Uses column.
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.Usage, ComponentTableAlias + ".Uses"));
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfTypeCondition)
            {
                //ストレートカット等
                WcfTypeCondition tempCond = (WcfTypeCondition)cond;
                if (tempCond.TypeName.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                // Same pattern, applied to the Type column.
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.TypeName, ComponentTableAlias + ".Type"));
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfCreateDateCondition)
            {
                // Year, month and day are each optional, and each one that is present becomes its
                // own predicate on CreationTime.
                WcfCreateDateCondition tempCond = (WcfCreateDateCondition)cond;
                string subsbYear = string.Empty;
                string subsbMonth = string.Empty;
                string subsbDay = string.Empty;

                if (!string.IsNullOrEmpty(tempCond.Year))
                {
                    // SQL Server uses a dedicated year helper; other servers use the generic
                    // helper with a format code ("yyyy", "mm" or "dd").
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        subsbYear = PIOperatorUtil.ConvDateWildCardSqlYear
                            (tempCond.Year, ComponentTableAlias + ".CreationTime");
                    }
                    else
                    {
                        subsbYear = PIOperatorUtil.ConvDateWildCard
                            (tempCond.Year, "yyyy", ComponentTableAlias + ".CreationTime");
                    }
                }
                if (!string.IsNullOrEmpty(tempCond.Month))
                {
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        // Month and day values go through PadZeroForMonDay before either helper
                        // sees them.
                        subsbMonth = PIOperatorUtil.ConvDateWildCardSqlMonth
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Month), ComponentTableAlias + ".CreationTime");
                    }
                    else
                    {
                        subsbMonth = PIOperatorUtil.ConvDateWildCard
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Month), "mm", ComponentTableAlias + ".CreationTime");
                    }
                }
                if (!string.IsNullOrEmpty(tempCond.Date))
                {
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        subsbDay = PIOperatorUtil.ConvDateWildCardSqlDay
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Date), ComponentTableAlias + ".CreationTime");
                    }
                    else
                    {
                        subsbDay = PIOperatorUtil.ConvDateWildCard
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Date), "dd", ComponentTableAlias + ".CreationTime");
                    }
                }
                // When no part is given, the node adds nothing and returns 0.
                if (subsbYear.Length < 1 && subsbMonth.Length < 1 && subsbDay.Length < 1)
                {
                    return sb.Length - start;
                }

                // Joining example: with only month and day set the result is "(m AND d)", and with
                // only year and day it is "(y AND d)". The first AND is written when either later
                // part exists, and the second only when both month and day exist.
                sb.Append("(");
                sb.Append(subsbYear);
                if (subsbYear.Length > 0)
                {
                    if (subsbMonth.Length > 0 || subsbDay.Length > 0)
                    {
                        sb.Append(" AND ");
                    }
                }
                sb.Append(subsbMonth);
                if (subsbMonth.Length > 0 && subsbDay.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append(subsbDay);

                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfLastWriteDateCondition)
            {
                // Same logic as the creation-date branch, but every part tests LastWriteTime.
                WcfLastWriteDateCondition tempCond = (WcfLastWriteDateCondition)cond;
                string subsbYear = string.Empty;
                string subsbMonth = string.Empty;
                string subsbDay = string.Empty;

                if (!string.IsNullOrEmpty(tempCond.Year))
                {
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        subsbYear = PIOperatorUtil.ConvDateWildCardSqlYear
                            (tempCond.Year, ComponentTableAlias + ".LastWriteTime");
                    }
                    else
                    {
                        subsbYear = PIOperatorUtil.ConvDateWildCard
                            (tempCond.Year, "yyyy", ComponentTableAlias + ".LastWriteTime");
                    }
                }
                if (!string.IsNullOrEmpty(tempCond.Month))
                {
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        subsbMonth = PIOperatorUtil.ConvDateWildCardSqlMonth
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Month), ComponentTableAlias + ".LastWriteTime");
                    }
                    else
                    {
                        subsbMonth = PIOperatorUtil.ConvDateWildCard
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Month), "mm", ComponentTableAlias + ".LastWriteTime");
                    }
                }
                if (!string.IsNullOrEmpty(tempCond.Date))
                {
                    if (ComponentsConst.ServerType.SqlServer == FuncData.DBManager.ServerType)
                    {
                        subsbDay = PIOperatorUtil.ConvDateWildCardSqlDay
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Date), ComponentTableAlias + ".LastWriteTime");
                    }
                    else
                    {
                        subsbDay = PIOperatorUtil.ConvDateWildCard
                            (PIOperatorUtil.PadZeroForMonDay(tempCond.Date), "dd", ComponentTableAlias + ".LastWriteTime");
                    }
                }
                // All three parts empty means no predicate and a return of 0.
                if (subsbYear.Length < 1 && subsbMonth.Length < 1 && subsbDay.Length < 1)
                {
                    return sb.Length - start;
                }

                sb.Append("(");
                sb.Append(subsbYear);
                if (subsbYear.Length > 0)
                {
                    if (subsbMonth.Length > 0 || subsbDay.Length > 0)
                    {
                        sb.Append(" AND ");
                    }
                }
                sb.Append(subsbMonth);
                if (subsbMonth.Length > 0 && subsbDay.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append(subsbDay);

                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfApplicationVersionCondition)
            {
                WcfApplicationVersionCondition tempCond = (WcfApplicationVersionCondition)cond;
                // The "*" test and ConvWildCard call follow the name pattern, applied to the
                // ApplicationVersion column.
                if (tempCond.ApplicatioVersion.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.ApplicatioVersion, ComponentTableAlias + ".ApplicationVersion"));
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfAttributeCondition)
            {
                WcfAttributeCondition tempCond = (WcfAttributeCondition)cond;
                // Unlike the other branches, this one does not return here; it falls through to
                // the final return, which measures what genAttributeCondition appended.
                genAttributeCondition(tempCond, ref sb, ComponentTableAlias, SchemaDic);
            }
            else if (cond is WcfDocumentCondition)
            {
                WcfDocumentCondition tempCond = (WcfDocumentCondition)cond;
                // The document predicate is built separately so that it reaches sb only if some
                // part was written.
                StringBuilder subsb = new StringBuilder();
                // isDocWrite records whether any written part refers to the document alias.
                bool isDocWrite = false;

                //DocumentNameに条件が入っている場合
                if (!string.IsNullOrEmpty(tempCond.DocumentName) && !tempCond.DocumentName.Equals("*"))
                {
                    subsb.Append("(");
                    // Opens the parenthesis that is closed further down, after the optional
                    // DocumentType part.
                    subsb.Append(PIOperatorUtil.ConvWildCard(tempCond.DocumentName, DocumentTableAlias + ".DocumentName"));

                    isDocWrite = true;
                }

                //DocumentTypeに条件が入っている場合
                if (!string.IsNullOrEmpty(tempCond.DocumentType) && !tempCond.DocumentType.Equals("*"))
                {
                    //DocumentTypeが入っている場合は、ComponentSelect側を判断して対応する
                    if (tempCond.DocumentType.StartsWith("with", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A "with..." value is spliced in as a column name, so it must consist
                        // only of ASCII letters, digits and underscores; anything else throws.
                        if (!isColumnName(tempCond.DocumentType))
                        {
                            throw new System.ArgumentException("DocumentType is Invalid.");
                        }
                        //withキーで始まっている場合は
                        if (subsb.Length > 0)
                        {
                            subsb.Append(" AND ");
                        }
                        else
                        {
                            subsb.Append("(");
                        }
                        // Tests that component column against "1". For example, "withX" becomes
                        // ConvWildCard("1", "C.withX"); because this refers to the component
                        // alias, isDocWrite is not raised.
                        subsb.Append(PIOperatorUtil.ConvWildCard("1", ComponentTableAlias + "." + tempCond.DocumentType));
                    }
                    else
                    {
                        if (subsb.Length > 0)
                        {
                            subsb.Append(" AND ");
                        }
                        else
                        {
                            subsb.Append("(");
                        }
                        // Any other DocumentType value is matched against the DocumentType column
                        // of the document alias.
                        subsb.Append(PIOperatorUtil.ConvWildCard(tempCond.DocumentType, DocumentTableAlias + ".DocumentType"));

                        isDocWrite = true;
                    }
                }
                if (subsb.Length > 0)
                {
                    subsb.Append(")");
                    if (isDocWrite)
                    {
                        // hasDocuments is raised only when a document-alias predicate was written;
                        // a condition that contains only a "with" type leaves it false.
                        hasDocuments = true;
                    }
                }

                // When neither part applied, subsb is empty, nothing is appended and the branch
                // returns 0.
                sb.Append(subsb.ToString());

                return sb.Length - start;
            }
            else if (cond is WcfCreateDateFromToCondition)
            {
                WcfCreateDateFromToCondition cdfc = (WcfCreateDateFromToCondition)cond;

                ////SQLServerの場合はDatetimeの最低値は、3.333秒になるため、それ以下の場合は、最低値を使用する
                if (DBManager.ServerType == ComponentsConst.ServerType.SqlServer)
                {
                    // On SQL Server, a From or To earlier than the smallest value the datetime
                    // type accepts is raised to that minimum. The clamped value is written back
                    // into the condition object itself.
                    if (cdfc.From < SqlDateTime.MinValue.Value)
                    {
                        cdfc.From = SqlDateTime.MinValue.Value;
                    }
                    if (cdfc.To < SqlDateTime.MinValue.Value)
                    {
                        cdfc.To = SqlDateTime.MinValue.Value;
                    }
                }

                // The same delimiter opens and closes each date literal.
                string dateDelimiter = delimiterDateTime();

                sb.Append("(");
                sb.Append(ComponentTableAlias);
                sb.Append(".CreationTime BETWEEN " + dateDelimiter);

                // Each date component is written without zero padding, so a time of 9:05:07
                // appears as "9:5:7". Only seconds precision is kept, and BETWEEN includes both
                // ends.
                sb.Append(cdfc.From.Year);
                sb.Append("/");
                sb.Append(cdfc.From.Month);
                sb.Append("/");
                sb.Append(cdfc.From.Day);
                sb.Append(" ");
                sb.Append(cdfc.From.Hour);
                sb.Append(":");
                sb.Append(cdfc.From.Minute);
                sb.Append(":");
                sb.Append(cdfc.From.Second);
                // Closes the From literal, adds AND, and opens the To literal.
                sb.Append(dateDelimiter + " AND " + dateDelimiter);
                sb.Append(cdfc.To.Year);
                sb.Append("/");
                sb.Append(cdfc.To.Month);
                sb.Append("/");
                sb.Append(cdfc.To.Day);
                sb.Append(" ");
                sb.Append(cdfc.To.Hour);
                sb.Append(":");
                sb.Append(cdfc.To.Minute);
                sb.Append(":");
                sb.Append(cdfc.To.Second);
                sb.Append(dateDelimiter + " )");

                return sb.Length - start;
            }
            else if (cond is WcfLastWriteDateFromToCondition)
            {
                // Same as the creation-date range, but on LastWriteTime.
                WcfLastWriteDateFromToCondition lwdfc = (WcfLastWriteDateFromToCondition)cond;

                ////SQLServerの場合はDatetimeの最低値は、3.333秒になるため、それ以下の場合は、最低値を使用する
                if (DBManager.ServerType == ComponentsConst.ServerType.SqlServer)
                {
                    // Same SQL Server minimum clamp, also written back into the condition.
                    if (lwdfc.From < SqlDateTime.MinValue.Value)
                    {
                        lwdfc.From = SqlDateTime.MinValue.Value;
                    }
                    if (lwdfc.To < SqlDateTime.MinValue.Value)
                    {
                        lwdfc.To = SqlDateTime.MinValue.Value;
                    }
                }

                string dateDelimiter = delimiterDateTime();

                sb.Append("(");
                sb.Append(ComponentTableAlias);
                sb.Append(".LastWriteTime BETWEEN " + dateDelimiter);

                sb.Append(lwdfc.From.Year);
                sb.Append("/");
                sb.Append(lwdfc.From.Month);
                sb.Append("/");
                sb.Append(lwdfc.From.Day);
                sb.Append(" ");
                sb.Append(lwdfc.From.Hour);
                sb.Append(":");
                sb.Append(lwdfc.From.Minute);
                sb.Append(":");
                sb.Append(lwdfc.From.Second);
                sb.Append(dateDelimiter + " AND " + dateDelimiter);
                sb.Append(lwdfc.To.Year);
                sb.Append("/");
                sb.Append(lwdfc.To.Month);
                sb.Append("/");
                sb.Append(lwdfc.To.Day);
                sb.Append(" ");
                sb.Append(lwdfc.To.Hour);
                sb.Append(":");
                sb.Append(lwdfc.To.Minute);
                sb.Append(":");
                sb.Append(lwdfc.To.Second);
                sb.Append(dateDelimiter + " )");

                return sb.Length - start;
            }
            else if (cond is WcfIDCondition)
            {
                WcfIDCondition idc = (WcfIDCondition)cond;
                // The ID passes through Component.GetRealId before it is matched against
                // ComponentID.
                if (idc.ID.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                sb.Append(PIOperatorUtil.ConvWildCard(Component.GetRealId(idc.ID), ComponentTableAlias + ".ComponentID"));
                sb.Append(")");

                return sb.Length - start;
            }
            else if (cond is WcfMachineNameCondition)
            {
                WcfMachineNameCondition tempCond = (WcfMachineNameCondition)cond;
                if (tempCond.MachineName.Equals("*"))
                {
                    return sb.Length - start;
                }
                sb.Append("(");
                // Uses the fixed alias PP rather than a parameter, and raises hasPIMachineName so
                // the caller knows PP is referenced.
                sb.Append(PIOperatorUtil.ConvWildCard(tempCond.MachineName, "PP.MachineName"));
                sb.Append(")");
                hasPIMachineName = true;
                return sb.Length - start;
            }
            else if (cond is WcfLayoutNameCondition)
            {
                WcfLayoutNameCondition tempCond = (WcfLayoutNameCondition)cond;
                // Matches against the fixed alias TS; neither out flag is raised for it.
                if (!tempCond.LayoutName.Equals("*"))
                {
                    sb.Append("(");
                    sb.AppendFormat(PIOperatorUtil.ConvWildCard(tempCond.LayoutName, "TS.LayoutName"));
                    sb.Append(")");
                }
                return sb.Length - start;
            }
            else if (cond is WcfPipeShapeCondition)
            {
                WcfPipeShapeCondition wpsCond = (WcfPipeShapeCondition)cond;
                // A null or empty list adds nothing and returns 0.
                if (wpsCond.PipeShapeList != null && wpsCond.PipeShapeList.Count > 0)
                {
                    StringBuilder subcond = new StringBuilder();
                    foreach (int pst in wpsCond.PipeShapeList)
                    {
                        if (subcond.Length > 0)
                        {
                            subcond.Append(",");
                        }
                        subcond.Append(pst);
                    }
                    // Example: a list of 2 and 5 gives "TI.PipeType IN ( 2,5 ) ". Unlike most
                    // branches, this one is not wrapped in its own parentheses.
                    sb.Append("TI.PipeType IN ( ");
                    sb.Append(subcond.ToString());
                    sb.Append(" ) ");
                }

                return sb.Length - start;
            }
            else if (cond is WcfNumericBetweenCondition)
            {
                WcfNumericBetweenCondition tempCond = (WcfNumericBetweenCondition)cond;
                // The name is spliced in as a TI column after passing isColumnName. For example,
                // Name "Length" with values 10 and 20 gives "TI.Length >= 10 AND TI.Length <= 20",
                // with no surrounding parentheses.
                if (!string.IsNullOrEmpty(tempCond.Name) && isColumnName(tempCond.Name))
                {
                    sb.AppendFormat("TI.{0} >= {1} AND TI.{0} <= {2}",
                        tempCond.Name, tempCond.ValueFrom, tempCond.ValueTo);
                }
                else
                {
                    // A missing name, or one with characters other than ASCII letters, digits and
                    // underscore, throws.
                    throw new System.ArgumentException("Argument is Invalid.");
                }
                return sb.Length - start;
            }
            else if (cond is WcfExcludeTypeCondition)
            {
                WcfExcludeTypeCondition tempCond = (WcfExcludeTypeCondition)cond;

                //除外なので不一致で括る
                sb.Append("(");
                // Single quotes are doubled and a null name becomes "" through the string
                // concatenation, so "a'b" gives "C.Type <> 'a''b'".
                sb.AppendFormat("{0}.Type <> '{1}'", ComponentTableAlias, ("" + tempCond.ExcludeTypeName).Replace("'", "''"));
                sb.Append(")");

                return sb.Length - start;
            }
            else if (cond is WcfTubeInfoBoolCondition)
            {
                WcfTubeInfoBoolCondition tempCond = (WcfTubeInfoBoolCondition)cond;
                int typeInt = 0;

                // The boolean is written as 1 or 0 against TI.IsInner.
                if (tempCond.Value)
                {
                    typeInt = 1;
                }

                sb.Append("(");
                sb.AppendFormat("TI.IsInner = {0}", typeInt);
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfLastWriteDateFromToOrCondition)
            {
                WcfLastWriteDateFromToOrCondition lastwrite = (WcfLastWriteDateFromToOrCondition)cond;

                // No SQL Server minimum clamp is applied in this branch.
                string dateDelimiter = delimiterDateTime();

                sb.Append("(");
                // From becomes a ">=" test and To a "<=" test. When both are present they are
                // joined by OR, so a component matches if it was written on or after From, or on
                // or before To.
                if (lastwrite.From.HasValue)
                {
                    sb.Append("(");
                    sb.Append(ComponentTableAlias);
                    sb.Append(".LastWriteTime >= ");
                    sb.Append(dateDelimiter);
                    sb.Append(lastwrite.From.Value.Year);
                    sb.Append("/");
                    sb.Append(lastwrite.From.Value.Month);
                    sb.Append("/");
                    sb.Append(lastwrite.From.Value.Day);
                    sb.Append(" ");
                    sb.Append(lastwrite.From.Value.Hour);
                    sb.Append(":");
                    sb.Append(lastwrite.From.Value.Minute);
                    sb.Append(":");
                    sb.Append(lastwrite.From.Value.Second);
                    sb.Append(dateDelimiter);
                    sb.Append(")");
                }
                // The OR is written only when both ends are present; a single end stands alone
                // inside the outer parentheses.
                if (lastwrite.From.HasValue)
                {
                    if (lastwrite.To.HasValue)
                    {
                        sb.Append(" OR ");
                    }
                }
                if (lastwrite.To.HasValue)
                {
                    sb.Append("(");
                    sb.Append(ComponentTableAlias);
                    sb.Append(".LastWriteTime <= ");
                    sb.Append(dateDelimiter);
                    sb.Append(lastwrite.To.Value.Year);
                    sb.Append("/");
                    sb.Append(lastwrite.To.Value.Month);
                    sb.Append("/");
                    sb.Append(lastwrite.To.Value.Day);
                    sb.Append(" ");
                    sb.Append(lastwrite.To.Value.Hour);
                    sb.Append(":");
                    sb.Append(lastwrite.To.Value.Minute);
                    sb.Append(":");
                    sb.Append(lastwrite.To.Value.Second);
                    sb.Append(dateDelimiter);
                    sb.Append(")");
                }
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfExistBendingMachineNamesCondition)
            {
                // The flag is raised whichever way Value is set, because both outcomes refer to
                // PP.
                hasPIMachineName = true;
                WcfExistBendingMachineNamesCondition existBendingCond = (WcfExistBendingMachineNamesCondition)cond;
                sb.Append("(");
                if (existBendingCond.Value)
                {
                    sb.Append("PP.Category = 'Bending'");
                }
                else
                {
                    sb.Append("PP.Category != 'Bending'");
                }
                sb.Append(")");
                return sb.Length - start;
            }
            else if (cond is WcfProcessTypeCondition)
            {
                hasPIMachineName = true;
                WcfProcessTypeCondition processTypeCond = (WcfProcessTypeCondition)cond;
                sb.Append("(");
                // Quotes are doubled and null becomes "", as in the exclude-type branch.
                sb.Append("PP.ProcessType = '" + ("" + processTypeCond.ProcessType).Replace("'", "''") + "'");
                sb.Append(")");
                return sb.Length - start;
            }

            // Reached after the attribute branch and for any unrecognized condition type; an
            // unknown type adds nothing and returns 0.
            return sb.Length - start;
        }

        /// <summary>
        /// 属性の検索条件作成
        /// </summary>
        private void genAttributeCondition(WcfAttributeCondition wac, ref StringBuilder sb, string ComponentTableAlias, Dictionary<string, int> SchemaDic)
        {
            //属性一致条件が*の場合は属性条件は読み捨てる。
            if (wac.AttributeValue.Length == 1 && wac.AttributeValue.Equals("*"))
            {
                // An attribute value of exactly "*" drops the whole condition, even when an
                // attribute name is given, and sb is left untouched.
                return;
            }

            // Builds a subquery that returns the owners of the matching attribute rows.
            StringBuilder schemaorsb = new StringBuilder();
            schemaorsb.Append("( SELECT OwnerID FROM Attributes WHERE ");
            // With an empty name there is no schema filter, so the value may match in any
            // attribute.
            if (!string.IsNullOrEmpty(wac.AttributeName))
            {
                schemaorsb.Append("SchemaAttributeNo =");

                //スキーマ書く
                int schemaAttributeNo = 0;
                // A name missing from the schema map throws, as in the range branch.
                if (SchemaDic.TryGetValue(wac.AttributeName, out schemaAttributeNo))
                {
                    schemaorsb.Append(schemaAttributeNo);
                    schemaorsb.Append(" AND ");
                }
                else
                {
                    throw new System.ArgumentException("AttributeName is not Exist.");
                }
            }
            // The value test is the predicate that ConvWildCard builds for the AttributeValue
            // column.
            schemaorsb.Append(PIOperatorUtil.ConvWildCard(wac.AttributeValue, "AttributeValue"));
            schemaorsb.Append(" ");

            //組み合わせ
            sb.Append(ComponentTableAlias);
            // Resulting shape: "C.ComponentID IN ( SELECT OwnerID FROM Attributes WHERE
            // SchemaAttributeNo =N AND <value test> )". The final ")" only closes the subquery,
            // with no extra outer parentheses.
            sb.Append(".ComponentID IN ");
            sb.Append(schemaorsb.ToString());
            sb.Append(")");
        }

        /// <summary>
        /// 属性の条件別文字列を編集する
        /// </summary>
        /// <param name="MinMaxValue">最小値の定数or最大値の定数</param>
        /// <param name="whereValue">検索値（Attributeと比較する値）</param>
        /// <param name="sign">検索値の大小の比較演算子</param>
        /// <param name="sb">StringBuilder</param>
        private void editAttributesBetween(string MinMaxValue, string whereValue, string sign, ref StringBuilder sb)
        {
            //------------------------------
            //数値比較の対応
            //SQLServer：CASTでDecimalに変換して比較する
            //それ以外：NULLの場合は最小値or最大値を使用し、Valで変換して比較する
            //------------------------------
            //SQLServerなのか？
            decimal numericValue;
            // Commas are turned into dots and the text is parsed with the invariant culture and
            // NumberStyles.Float. For example, "1,5" becomes 1.5, while "abc" or a value with a
            // thousands separator throws.
            if (!decimal.TryParse(whereValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out numericValue))
            {
                throw new System.ArgumentException("AttributeValue is Invalid.");
            }
            // The number is re-rendered in invariant form, so only the parsed value reaches the
            // SQL text, never the raw input.
            string numericText = numericValue.ToString(CultureInfo.InvariantCulture);

            // On SQL Server, MinMaxValue is not used; rows whose cast fails or yields NULL do not
            // satisfy the comparison.
            if (ComponentsConst.ServerType.SqlServer == DBManager.ServerType)
            {
                // decimal(15,8) holds up to 7 integer digits and 8 decimal places.
                sb.Append("CAST(AttributeValue as decimal(15,8)) ");
                sb.Append(sign);
                sb.Append(numericText);
            }
            else
            {
                // On other servers, a NULL AttributeValue is replaced by MinMaxValue before the
                // Val conversion. The caller passes int.MinValue for the lower test and
                // int.MaxValue for the upper test, so NULL rows fail ordinary bounds; for example,
                // a lower bound of 1.5 gives "IIF(IsNull(AttributeValue), -2147483648,
                // Val(AttributeValue)) >= 1.5".
                sb.Append("IIF(IsNull(AttributeValue), ");
                sb.Append(MinMaxValue);
                sb.Append(", ");
                sb.Append("Val");
                sb.Append("(AttributeValue))");
                sb.Append(sign);
                sb.Append(numericText);
            }
        }

        /// <summary>
        /// 列名として使用可能な文字列かを判定する
        /// </summary>
        private static bool isColumnName(string name)
        {
            // Null or empty text is never accepted as a column name.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (char c in name)
            {
                // The c >= 128 test rejects non-ASCII letters and digits that char.IsLetterOrDigit
                // would accept, so only A-Z, a-z, 0-9 and underscore pass. For example,
                // "with_Doc1" passes, while "a b" and "x;y" fail.
                if (c >= 128 || !(char.IsLetterOrDigit(c) || c == '_'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 時刻参照用の記号を返却
        /// </summary>
        /// <returns></returns>
        private string delimiterDateTime()
        {
            //SQLServer：シングルクオート
            if (ComponentsConst.ServerType.SqlServer == DBManager.ServerType)
            {
                // SQL Server date literals are wrapped in single quotes; every other server type
                // gets "#" on both sides.
                return "'";
            }
            else
            {
                //Access,SQLite：#
                return "#";
            }
        }

    }
}
