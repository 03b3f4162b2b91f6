/*
 * Lists components found as duplicates under the chosen uniqueness rules, one dictionary per
 * component, sorted. The pairs in PathDuplicateTarget.UniqueTypePairList are checked in turn. For
 * each pair whose Unique1 or Unique2 flag matches a requested rule, DuplicateCheck returns rows.
 * Each row becomes a dictionary through SetDictionary unless its component id is already listed,
 * and CompareComponent orders the result.
 */
using System;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Exceptions;
using Fenvilin.VSDD.CommandServer.Sdd.Sddkey;
using Fenvilin.VSDD.CommandServer.Sdd.Element;
using Fenvilin.VSDD.CommandServer.Sdd.Element.Attribute;
using Fenvilin.VSDD.CommandServer.Sdd.Exceptions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.Exceptions;

using log4net;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using System.Collections.Generic;
using System.Globalization;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsSearch : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

        public FuncDuplicateComponentsSearch(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// Orders by DataName uppercased, then by Type, then by FolderPath, each with the
        /// culture-sensitive string CompareTo. Any result is mapped to -1, 0 or 1. For example,
        /// names bolt and BOLT tie on the first key and are ordered by Type.
        /// </summary>
        private static int CompareComponent(IDictionary<string, string> x, IDictionary<string, string> y)
        {
            int result1;

            result1 = x["DataName"].ToUpper().CompareTo(y["DataName"].ToUpper());
            if (result1 > 0)
            {
                return 1;
            }
            else if (result1 == 0)
            {

                int result2 = x["Type"].CompareTo(y["Type"]);
                if (result2 > 0)
                {
                    return 1;
                }
                else if (result2 == 0)
                {

                    int result3 = x["FolderPath"].CompareTo(y["FolderPath"]);
                    if (result3 > 0)
                    {
                        return 1;
                    }
                    else if (result3 == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        public List<IDictionary<string, string>> DuplicateComponentsSearch(CommandContext ctx, bool unique1, bool unique2)
        {

            List<IDictionary<string, string>> list = new List<IDictionary<string, string>>();

            IDbComponent component = FuncData.DBManager.GetServerHandlingComponent();

            foreach (UniqueTypePair utp in PathDuplicateTarget.UniqueTypePairList)
            {
                if ((unique1 && utp.Unique1Target)
                    || (unique2 && utp.Unique2Target))
                {
                    // When both types of the pair are the same, the single-type DuplicateCheck is
                    // used. Otherwise the two-type overload receives both.
                    using (VSDDDataReader reader = (utp.Type1.Equals(utp.Type2)) ? component.DuplicateCheck(utp.Type1) : component.DuplicateCheck(utp.Type1, utp.Type2))
                    {
                        while (reader.Read())
                        {
                            // Each row's component id is compared, ignoring case, against every
                            // entry already collected. A component returned by several pairs is
                            // therefore listed once, at the cost of a linear scan per row.
                            bool duplicate = false;
                            foreach (IDictionary<string, string> pdt in list)
                            {
                                if (string.Compare(pdt["ComponentID"], reader.GetString("CbComponentID"), true) == 0)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }

                            if (!duplicate)
                            {
                                list.Add(this.SetDictionary(reader));
                            }
                        }
                    }
                }
            }

            // Sorting after all pairs are read gives one order for the whole list, whichever pair
            // found each row.
            list.Sort(CompareComponent);
            return list;
        }

        /// <summary>
        /// Builds the row's dictionary, including the DataName, Type and FolderPath keys that
        /// CompareComponent reads. Besides the reader columns, each row makes three further
        /// lookups: the folder path, the related id through FuncRelatedPart, and the component's
        /// element path.
        /// </summary>
        private Dictionary<string, string> SetDictionary(VSDDDataReader reader)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary["ComponentID"] = reader.GetString("CbComponentID");
            dictionary["ParentID"] = reader.GetString("CbParentID");
            dictionary["FolderID"] = reader.GetString("FolderID");
            dictionary["DataName"] = reader.GetString("CbName");
            dictionary["Type"] = reader.GetString("CbType");

            object dt = reader.GetValue("CbLastWriteTime");
            // A null last write time becomes an empty string. Otherwise
            // UniversalSortableDateTimePattern gives year-month-day, then hours:minutes:seconds,
            // with a trailing Z. The value is printed as read, with no conversion to UTC.
            if (dt is DBNull)
            {
                dictionary["LastWriteTime"] = string.Empty;
            }
            else
            {
                dictionary["LastWriteTime"] = ((DateTime)dt).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            dictionary["DataPath"] = reader.GetString("CaName");

            IDbFolder folder = FuncData.DBManager.GetServerHandlingFolder();
            dictionary["FolderPath"] = folder.FindFolderPath(reader.GetString("FolderID"));

            FuncRelatedPart action = new FuncRelatedPart(FuncData);
            dictionary["RelatedID"] = action.GetRelatedID(reader.GetString("CbComponentID"));

            IDbComponent component = FuncData.DBManager.GetServerHandlingComponent();
            dictionary["ElementPath"] = component.FindComponentPath(dictionary["ComponentID"]);

            return dictionary;
        }

    }
}
