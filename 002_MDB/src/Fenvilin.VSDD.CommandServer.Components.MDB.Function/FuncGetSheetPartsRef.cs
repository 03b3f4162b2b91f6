/*
 * Lists the parts placed on one sheet, found by folder and sheet name. The sheet's component ID is
 * resolved from the joined path, wrapped in quotes and passed as [@strId] to the
 * sheet-part-reference query. Each row becomes a SheetComponentParts with IDs, data name, dates,
 * server, program, quantity and machine name. Fields that do not come from the row are set to
 * fixed values: recommended quantity 0, Factsheet state, planned. The items come back in row order
 * inside a List of object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetSheetPartsRef : BaseFunction
    {
        /// <summary>
        /// Column names read from the sheet-part-reference rows.
        /// </summary>
        string colSheetID = "SheetID";
        string colComponentID = "ComponentID";
        string colDataName = "DataName";
        string colProgram = "Program";
        string colProgramUpdateDate = "ProgramUpdateDate";
        string colQuantity = "Quantity";
        string colMergedUnfoldDate = "MergedUnfoldDate";
        string colMachineName = "MachineName";
        string colvSDDFlg = "vSDDFlg";
        string colServerName = "ServerName";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetSheetPartsRef(FuncData funcData)
            : base(funcData)
        {
        }

        public List<object> GetSheetPartsRef(CommandContext commandcontext, string sheetName, string sheetFolderName)
        {
            List<object> lstPartsData = new List<object>();

            // Both names are needed to build the sheet path, so an empty value for either one is
            // rejected before any query.
            if (string.IsNullOrEmpty(sheetFolderName) || string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException();
            }

            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
            IDbSheetPartReference dbSheetPartReference = DBManager.GetServerHandlingSheetPartReference();
            // For example, folder F and sheet S give the path F\S, and the resolved ID is wrapped
            // in single quotes for substitution.
            string strId = "'" + dbComponent.FindComponentId(EntityKey.Empty, sheetFolderName + @"\" + sheetName, false) + "'";
            if (string.IsNullOrEmpty(strId))
            {
                throw new Exception();
            }

            Hashtable handlingEvent = new Hashtable();
            handlingEvent.Clear();
            handlingEvent.Add("[@strId]", strId);

            using (VSDDDataReader vSDDDataReader = dbSheetPartReference.Select(handlingEvent))
            {
                while (vSDDDataReader.Read())
                {
                    SheetComponentParts sheetPart = new SheetComponentParts();
                    // A flag of "0", or a missing flag, marks a vSDD part. Only for those are the
                    // component and program IDs turned into public IDs; other rows keep the raw
                    // values.
                    sheetPart.IsVsdd = (vSDDDataReader.GetString(colvSDDFlg) == "0" || vSDDDataReader.GetString(colvSDDFlg) == null) ? true : false;
                    if (sheetPart.IsVsdd)
                    {
                        sheetPart.Component = Component.GetPublicId(vSDDDataReader.GetString(colComponentID));
                    }
                    else
                    {
                        sheetPart.Component = vSDDDataReader.GetString(colComponentID);
                    }
                    sheetPart.DataName = vSDDDataReader.GetString(colDataName);

                    // A null date, or SQL Server's minimum datetime value, leaves UnfoldDate
                    // unset. The same rule applies to ProgramDate below.
                    object objUnfold = vSDDDataReader.GetValue(colMergedUnfoldDate);
                    if (objUnfold != DBNull.Value)
                    {
                        DateTime dtUnfoldDate = (DateTime)objUnfold;
                        if (dtUnfoldDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                        {
                            sheetPart.UnfoldDate = (DateTime)objUnfold;
                        }
                    }

                    object objProgDate = vSDDDataReader.GetValue(colProgramUpdateDate);
                    if (objProgDate != DBNull.Value)
                    {
                        DateTime dtProgDate = (DateTime)objProgDate;
                        if (dtProgDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                        {
                            sheetPart.ProgramDate = (DateTime)objProgDate;
                        }
                    }

                    sheetPart.ServerName = vSDDDataReader.GetString(colServerName);

                    if (sheetPart.IsVsdd)
                    {
                        sheetPart.Program = Program.GetPublicId(vSDDDataReader.GetString(colProgram));
                    }
                    else
                    {
                        sheetPart.Program = vSDDDataReader.GetString(colProgram);
                    }
                    // int.Parse throws on a null or non-numeric quantity, and that ends the whole
                    // call.
                    sheetPart.Quantity = int.Parse(vSDDDataReader.GetString(colQuantity));
                    sheetPart.RecommendQuantity = 0;
                    sheetPart.State = SheetPartsState.Factsheet;
                    sheetPart.Planned = true;
                    sheetPart.MachineName = vSDDDataReader.GetString(colMachineName);
                    lstPartsData.Add(sheetPart);
                }
            }
            return lstPartsData;
        }
    }
}
