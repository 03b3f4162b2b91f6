/*
 * Collects, for each requested component id, the components to export with it. Each non-empty id
 * is turned into its real id. FuncRelatedPart expands it into related ids, including
 * sub-components and the id itself. Those ids are loaded through FuncLoadComponentsById.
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
using System.Globalization;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsGetExportTargetList : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

        public FuncDuplicateComponentsGetExportTargetList(FuncData funcData) : base(funcData) { }

        public IDictionary<string, IList<Component>> DuplicateComponentsGetExportTargetList(CommandContext ctx, List<string> componentIds)
        {
            // A null list throws, while an empty list gives an empty dictionary.
            if (componentIds == null)
            {
                throw new ArgumentNullException("componentIds");
            }

            IDbFolder folder = FuncData.DBManager.GetServerHandlingFolder();

            IDbComponent component = DBManager.GetServerHandling("Component") as IDbComponent;
            DBManager.GetServerHandling("Folder");

            IDictionary<string, IList<Component>> ret = new Dictionary<string, IList<Component>>();

            FuncRelatedPart action = new FuncRelatedPart(FuncData);
            FuncLoadComponentsById action1 = new FuncLoadComponentsById(FuncData);

            if (componentIds.Count > 0)
            {
                foreach (string pId in componentIds)
                {
                    IList<Component> components = null;
                    // Null or empty ids get no entry at all. A repeated id overwrites its earlier
                    // entry under the same key.
                    if (!string.IsNullOrEmpty(pId))
                    {
                        List<string> relatedIds = action.GetRelatedIdWithSubAndMySelfId(Component.GetRealId(pId));
                        if (relatedIds != null)
                        {
                            components = action1.LoadComponentsById(null, relatedIds);
                        }

                        // When no related ids or no components come back, the id still maps to an
                        // empty list. This keeps it apart from an id that was skipped and has no
                        // key.
                        if (components == null)
                        {
                            components = new List<Component>();
                        }

                        // Keys are the ids exactly as passed in, not the real ids used for the
                        // lookup.
                        ret[pId] = components;
                    }
                }
            }

            return ret;
        }
    }
}
