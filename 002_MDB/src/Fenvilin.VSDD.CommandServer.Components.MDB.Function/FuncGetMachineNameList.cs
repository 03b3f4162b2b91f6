/*
 * Collects machine names for one component, filtered by a machine type keyword. The names come
 * from two queries that share one parameter table: part-processing rows matched on Category and
 * ProcessType, then common rows matched on ComponentsType and DocumentsType. Names are appended in
 * query order and are not deduplicated, so one name can appear twice. An unknown keyword matches
 * nothing. When no name is found the result is null, not an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetMachineNameList : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetMachineNameList(FuncData funcData)
            : base(funcData)
        {
        }

        public List<string> GetMachineNameList(CommandContext ctx, string componentId, string machineType)
        {
            Hashtable handlingEvent = new Hashtable();

            string realId = Component.GetRealId(componentId);
            // Doubles any single quote and wraps the ID in quotes for substitution into [@strIds].
            // For example ab'c becomes 'ab''c', and a null real ID becomes ''.
            handlingEvent.Add("[@strIds]", "'" + (realId == null ? null : realId.Replace("'", "''")) + "'");

            List<string> machineNames = new List<string>();
            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingPartProcessing().fillComponentWithMachineNamesCsv(handlingEvent))
            {
                while (reader.Read())
                {
                    string strCategory = reader.GetString("Category");
                    string strProcessType = reader.GetString("ProcessType");
                    string strMachineName = reader.GetString("MachineName");
                    if (!string.IsNullOrEmpty(strMachineName))
                    {
                        // All comparisons ignore case. A row is kept only when its category
                        // matches and its process type equals the named type or passes the
                        // SddjMachineType check. For example, BlankingPunch keeps Category
                        // "blanking" with ProcessType "PUNCHING".
                        switch (machineType)
                        {
                            case "BlankingPunch":
                                if (string.Compare(strCategory, "Blanking", true) != 0
                                    || (string.Compare(strProcessType, "Punching", true) != 0 && !SddjMachineType.isPunch(strProcessType)))
                                    break;
                                machineNames.Add(strMachineName);
                                break;
                            case "BlankingLaser":
                                if (string.Compare(strCategory, "Blanking", true) != 0
                                    || (string.Compare(strProcessType, "Laser", true) != 0 && !SddjMachineType.isLaser(strProcessType)))
                                    break;
                                machineNames.Add(strMachineName);
                                break;
                            case "BlankingPunchLaser":
                                if (string.Compare(strCategory, "Blanking", true) != 0
                                    || (string.Compare(strProcessType, "PunchLaser", true) != 0 && !SddjMachineType.isCombi(strProcessType)))
                                    break;
                                machineNames.Add(strMachineName);
                                break;

                            case "RobotBending":
                                if (string.Compare(strCategory, "Bending", true) != 0
                                    || (string.Compare(strProcessType, "RobotBending", true) != 0 && string.Compare(strProcessType, "PressBrakeRobot", true) != 0))
                                    break;
                                machineNames.Add(strMachineName);
                                break;
                            // The complement of RobotBending: any Bending row is kept except those
                            // whose process type is RobotBending or PressBrakeRobot.
                            case "Bending":
                                if (string.Compare(strCategory, "Bending", true) != 0
                                    || (string.Compare(strProcessType, "RobotBending", true) == 0 || string.Compare(strProcessType, "PressBrakeRobot", true) == 0))
                                    break;
                                machineNames.Add(strMachineName);
                                break;

                            case "Welding":
                                if (string.Compare(strCategory, "Welding", true) != 0)
                                    break;
                                machineNames.Add(strMachineName);
                                break;

                            default:
                                break;
                        }
                    }
                }
            }

            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingCommon().fillComponentWithMachineNamesCsv(handlingEvent))
            {
                while (reader.Read())
                {
                    string strRelatedComponentID = reader.GetString("ComponentID");
                    string strComponentsType = reader.GetString("ComponentsType");
                    string strDocumentsType = reader.GetString("DocumentsType");
                    string strAttributeValue = reader.GetString("AttributeValue");
                    // This switch has no RobotBending or Welding case, so those keywords take
                    // names only from the first query.
                    switch (machineType)
                    {
                        case "BlankingPunch":
                            // A SHEET component is accepted with any DocumentsType. A TUBEPROC
                            // component is accepted only with the one DocumentsType code named for
                            // each blanking keyword.
                            if (string.Compare(strComponentsType, "SHEET", true) != 0
                                && (string.Compare(strComponentsType, "TUBEPROC", true) != 0
                                || string.Compare(strDocumentsType, "22000", true) != 0))
                                break;
                            machineNames.Add(strAttributeValue);
                            break;
                        case "BlankingLaser":
                            if (string.Compare(strComponentsType, "SHEET", true) != 0
                                && (string.Compare(strComponentsType, "TUBEPROC", true) != 0
                                || (string.Compare(strDocumentsType, "21000", true) != 0
                                && string.Compare(strDocumentsType, "21020", true) != 0)))
                                break;
                            machineNames.Add(strAttributeValue);
                            break;
                        case "BlankingPunchLaser":
                            if (string.Compare(strComponentsType, "SHEET", true) != 0
                                && (string.Compare(strComponentsType, "TUBEPROC", true) != 0
                                || string.Compare(strDocumentsType, "23000", true) != 0))
                                break;
                            machineNames.Add(strAttributeValue);
                            break;

                        case "Bending":
                            // Accepts PANEL-B, or any type beginning with BEND or SDDBEND, using a
                            // current-culture, case-insensitive comparison.
                            if (string.Compare(strComponentsType, "PANEL-B", true) == 0
                                || strComponentsType.StartsWith("BEND", StringComparison.CurrentCultureIgnoreCase)
                                || strComponentsType.StartsWith("SDDBEND", StringComparison.CurrentCultureIgnoreCase))
                                machineNames.Add(strAttributeValue);
                            break;

                        default:
                            break;
                    }
                }
            }

            if (machineNames.Count == 0)
            {
                return null;
            }

            return machineNames;
        }
    }
}
