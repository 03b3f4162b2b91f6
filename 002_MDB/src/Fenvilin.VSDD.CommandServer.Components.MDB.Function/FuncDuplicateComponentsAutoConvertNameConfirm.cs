/*
 * Proposes a free name for a duplicated component by appending a counter to the given name. The
 * types to check against come from FuncLoadUpdateTarget, plus the related part type of componentId
 * when one exists. Candidates are tried in order until a query by name over those types returns no
 * row.
 */
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

using log4net;
using System.Reflection;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsAutoConvertNameConfirm : BaseFunction
    {
        public FuncDuplicateComponentsAutoConvertNameConfirm(FuncData funcData) : base(funcData) { }

        public string DuplicateComponentsAutoConvertNameConfirm(CommandContext ctx, string componentId, string name, string type, bool isUnique2)
        {
            Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent component = FuncData.DBManager.GetServerHandlingComponent();
            FuncLoadUpdateTarget action1 = new FuncLoadUpdateTarget(FuncData);

            IList<string> types = action1.GetCheckTargetTypes(type, isUnique2);

            FuncRelatedPart action2 = new FuncRelatedPart(FuncData);

            var ComponentType = action2.GetRelatedTypeFromID(componentId);
            if (!string.IsNullOrEmpty(ComponentType))
            {
                types.Add(ComponentType);
            }

            // Counting starts at 1. If BRACKET-1 and BRACKET-2 already exist among the checked
            // types, both queries read a row and the method returns BRACKET-3.
            int num = 1;

            // newName stays empty until a free candidate is found, and there is no upper bound on
            // tries. Each try opens a new reader that the using block closes.
            string newName = string.Empty;

            //loop search
            while (newName == string.Empty)
            {
                //test name
                string testName = name + "-" + num.ToString();
                //load component by target type and name
                using (VSDDDataReader reader = component.LoadComponentsByName(testName, types))
                {
                    //read component by type and name
                    if (reader.Read())
                    {

                        //if existing component, retry
                        newName = string.Empty;
                        num++;
                    }
                    else
                    {

                        //if nothing existing component, result testName
                        newName = testName;
                    }
                }
            }

            return newName;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
