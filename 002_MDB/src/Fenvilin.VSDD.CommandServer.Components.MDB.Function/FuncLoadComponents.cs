/*
 * Turns a list of component paths into loaded components. Each path is resolved to a component ID,
 * and the IDs are joined into one quoted, comma-separated list. That list drives two reads, one
 * for components with their attributes and one for the documents they own, and both reads feed a
 * single FoundEntityMap. idPathMap supplies the path for every ID a row names, so it must be
 * filled before either read starts. The result has one slot per input path, in input order,
 * holding the loaded Component or null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using vSDDDocument = Fenvilin.VSDD.Components.Document;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// コンポーネントのロードを行うファンクションです。
    /// </summary>
    public class FuncLoadComponents : BaseFunction
    {
        /// <summary>
        /// ログを記録するためのメソッドを持つログクラス。
        /// </summary>
        private static readonly log4net.ILog logger
            = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadComponents(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// コンポーネントのロードを行います。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elementPaths"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<Component> LoadComponents(CommandContext ctx,
                                               IList<string> elementPaths)
        {
            // A null list gives a null result. An empty list still runs both reads with the text
            // null as the ID list and returns an empty list.
            if (elementPaths == null) { return null; }
            var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            var dbDocument = FuncData.DBManager.GetServerHandlingDocument();
            var foundEntityMap = new FoundEntityMap(true, true, true);
            // idPathMap lets rows that carry only an ID recover the caller's path, and pathIdMap
            // lets the final loop go from each input path back to its ID. When a path or ID
            // repeats, each map keeps the first pairing it sees.
            IDictionary<string, string> idPathMap = new Dictionary<string, string>();
            IDictionary<string, string> pathIdMap = new Dictionary<string, string>();
            IList<Component> components;
            var componentIdsInClause = new StringBuilder();
            string componentIdInSql;

            foreach (var path in elementPaths)
            {
                if (string.IsNullOrEmpty(path)) { continue; }
                var comId = dbComponent.FindComponentId(path);
                if (string.IsNullOrEmpty(comId)) { continue; }
                if (!idPathMap.ContainsKey(comId))
                {
                    idPathMap.Add(comId, path);
                }
                if (!pathIdMap.ContainsKey(path))
                {
                    pathIdMap.Add(path, comId);
                }
                // Single quotes are doubled so each ID fits inside its quoted literal; an ID of
                // a'b is written as 'a''b'. A repeated path still appends its ID again.
                var replaced = comId.Replace("'", "''");
                componentIdsInClause
                    .Append(",'")
                    .Append(replaced)
                    .Append("'");
            }

            if (componentIdsInClause.Length > 0)
            {
                // Each ID was appended with a leading comma, so dropping the first character
                // removes the extra separator: IDs A and B give ",'A','B'" and then "'A','B'".
                componentIdInSql = componentIdsInClause.ToString().Substring(1);
            }
            else
            {
                // When no path resolved to an ID, the literal text null is passed instead of an
                // empty list.
                componentIdInSql = "null";
            }

            using (var dataReader = dbComponent.LoadComponents(componentIdInSql))
            {
                // Each row has one AttributeName/AttributeValue pair, so one ObjectID can arrive
                // on several rows. Every row goes through GetEntity, but rows with an empty name
                // or value add no attribute.
                while (dataReader.Read())
                {
                    string objectId = dataReader.GetString("ObjectID");
                    // The indexer throws KeyNotFoundException if a row names an ID that was not
                    // collected above.
                    string componentPath = idPathMap[objectId];
                    vSDDElement entity
                        = foundEntityMap.GetEntity(objectId, dataReader, componentPath);
                    string attrName = dataReader.GetString("AttributeName");
                    if (string.IsNullOrEmpty(attrName)) { continue; }
                    string attrValue = dataReader.GetString("AttributeValue");
                    if (string.IsNullOrEmpty(attrValue)) { continue; }
                    entity.SetInitialData("Attribute", new vSDDAttribute(attrName, attrValue));
                }
            }

            using (var dataReader = dbDocument.LoadComponents(componentIdInSql))
            {
                while (dataReader.Read())
                {
                    string ownerId = dataReader.GetString("OwnerID");
                    string parentPath = idPathMap[ownerId];
                    string name = dataReader.GetString("Name");
                    string type = dataReader.GetString("Type");
                    // A document's path is its owner's path combined with Name, the type separator
                    // and Type, so Name spec and Type txt give spec, the separator, then txt under
                    // the owner's path.
                    string fileName = name + vSDDPath.TypeSeparatorChar + type;
                    string path = vSDDPath.Combine(parentPath, fileName);
                    string objectId = dataReader.GetString("ObjectID");
                    foundEntityMap.GetDocumentEntityOf(ownerId, objectId, dataReader, path);
                }
            }

            // Exactly one entry, possibly null, is added per input path, so positions stay aligned
            // with elementPaths.
            components = new List<Component>(elementPaths.Count);
            foreach (var path in elementPaths)
            {
                if (!string.IsNullOrEmpty(path) && 
                    pathIdMap.ContainsKey(path))
                {
                    string id = pathIdMap[path];
                    if (foundEntityMap.ContainsKey(id))
                    {
                        // The ID is already known to be in the map, so no row or path is supplied.
                        // The as cast yields null when the stored entity is not a Component.
                        Component component
                            = foundEntityMap.GetEntity(id, null, null) as Component;
                        components.Add(component);
                    }
                    else
                    {
                        // A path that resolved to an ID but produced no entity still keeps its
                        // slot, as null.
                        components.Add(null);
                    }
                }
                else
                {
                    components.Add(null);
                }
            }

            return components;
        }
    }
}
