/*
 * Loads components for a list of paths without keeping the caller's order or null placeholders.
 * Paths are resolved to IDs, the IDs are joined into one quoted, comma-separated list, and reader
 * results fill a single FoundEntityMap. The first overload does one component read and one
 * document read, then returns every non-null entity in the map. The second also takes a sort key
 * and order: it parses the key into a column or path sort, picks matching reader methods, and for
 * path and file-type sorts builds an explicit ID order that the final loop follows. Both log on
 * entry and, through finally, on exit or failure.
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
    public class FuncLoadComponentsPlain : BaseFunction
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
        public FuncLoadComponentsPlain(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// コンポーネントのロードを行います。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elementPaths"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<Component> LoadComponentsPlain(CommandContext  ctx,
                                                    IList<string>   elementPaths)
        {
            // This is logged before validation, so a rejected call is still recorded.
            logger.Debug("Before LoadComponentsPlain()");

            // A null list is an error here, not a null result.
            if (elementPaths == null) { throw new ArgumentNullException("elementPaths"); }

            try
            {
                var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                var dbDocument = FuncData.DBManager.GetServerHandlingDocument();
                // Both handlers are needed, one for each read below; a missing one stops the call
                // with a plain Exception.
                if (dbComponent == null || dbDocument == null)
                {
                    throw new Exception();
                }

                var foundEntityMap = new FoundEntityMap(true, true, true);

                // The map is sized to the input count, since at most one entry per path is added.
                IDictionary<string, string> idPathMap
                    = new Dictionary<string, string>(elementPaths.Count);

                IList<Component> components;
                var componentIdsInClause = new StringBuilder();
                string componentIdInSql;

                foreach (var componentPath in elementPaths)
                {
                    // Paths are not checked for null or empty here; whatever FindComponentId
                    // returns for them decides whether they are kept.
                    string componentId = dbComponent.FindComponentId(componentPath);
                    if (string.IsNullOrEmpty(componentId)) { continue; }
                    // Add throws ArgumentException if two paths resolve to the same ID, for
                    // example when a path appears twice in elementPaths.
                    idPathMap.Add(componentId, componentPath);
                    var replacedId = componentId.Replace("'", "''");
                    componentIdsInClause
                        .Append(",'")
                        .Append(replacedId)
                        .Append("'");
                }

                if (componentIdsInClause.Length > 0)
                {
                    // Dropping the leading comma turns ",'A','B'" into "'A','B'".
                    componentIdInSql = componentIdsInClause.ToString().Substring(1);
                }
                else
                {
                    // When no path resolved to an ID, the literal text null is passed instead of
                    // an empty list.
                    componentIdInSql = "null";
                }

                using (var dataReader = dbComponent.LoadComponentsPlain(componentIdInSql))
                {
                    while (dataReader.Read())
                    {
                        string componentId = dataReader.GetString("ObjectID");
                        // A row with no ObjectID is logged and thrown as an error rather than
                        // skipped.
                        if (string.IsNullOrEmpty(componentId))
                        {
                            logger.Error("componentId is NotFound");
                            throw new Exception("componentId is NotFound");
                        }
                        // The indexer throws KeyNotFoundException if a row names an ID that was
                        // not collected above.
                        string componentPath = idPathMap[componentId];
                        vSDDElement entity
                            = foundEntityMap.GetEntity(componentId, dataReader, componentPath);
                        string attrName = dataReader.GetString("AttributeName");
                        // Rows with an empty attribute name or value still create the entity, but
                        // they add no attribute.
                        if (string.IsNullOrEmpty(attrName)) { continue; }
                        string attrValue = dataReader.GetString("AttributeValue");
                        if (string.IsNullOrEmpty(attrValue)) { continue; }
                        entity.SetInitialData("Attribute", new vSDDAttribute(attrName, attrValue));
                    }
                }

                using (var dataReader = dbDocument.LoadComponentsPlain(componentIdInSql))
                {
                    while (dataReader.Read())
                    {
                        string ownerId = dataReader.GetString("OwnerID");
                        // A document row without an owner cannot be given a path, so it stops the
                        // load.
                        if (string.IsNullOrEmpty(ownerId))
                        {
                            logger.Error("ownerID is NotFound");
                            throw new Exception("ownerID is NotFound");
                        }
                        string parentPath = idPathMap[ownerId];
                        string name = dataReader.GetString("Name");
                        string type = dataReader.GetString("Type");
                        // The document path is the owner's path combined with Name, the type
                        // separator, then Type.
                        string fileName = name + vSDDPath.TypeSeparatorChar + type;
                        string path = vSDDPath.Combine(parentPath, fileName);
                        string objectId = dataReader.GetString("ObjectID");
                        foundEntityMap.GetDocumentEntityOf(ownerId, objectId, dataReader, path);
                    }
                }

                // The result is built from the map itself, so unresolved paths leave no slot. Its
                // order follows the enumeration of Values, and it can be shorter than
                // elementPaths.
                components = new List<Component>(foundEntityMap.Count);
                foreach (Component e in foundEntityMap.Values)
                {
                    if(e != null)
                    {
                        components.Add(e);
                    }
                }
                return components;

            }
            finally
            {
                // This runs whether the method returns or throws, so each Before log has a
                // matching After log.
                logger.Debug("After LoadComponentsPlain()");
            }
        }

        /// <summary>
        /// コンポーネントのロードを行います。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elementPaths"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<Component> LoadComponentsPlain(CommandContext ctx,
                                                    IList<string> elementPaths,
                                                    string sortKey,
                                                    int sortOrder)
        {
            logger.Debug("Before LoadComponentsPlain()_Sort");

            if (elementPaths == null) { throw new ArgumentNullException("elementPaths"); }

            try
            {
                var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                // Only the component handler is checked, because every read in this overload,
                // documents included, goes through dbComponent.
                if (dbComponent == null)
                {
                    throw new Exception();
                }

                var foundEntityMap = new FoundEntityMap(true, true, true);

                IDictionary<string, string> idPathMap
                    = new Dictionary<string, string>(elementPaths.Count);

                IList<Component> components;
                var componentIdsInClause = new StringBuilder();
                string componentIdInSql;

                // These flags record which kind of sort the key asked for. They choose the readers
                // and the final ordering below, and at most one of them becomes true.
                bool isAttribute = false;
                bool isFileType = false;
                bool isPlainComponent = false;

                // ColName holds the column to sort by, AttrName the attribute whose values are
                // sorted, and fileName the type part of a FileType key. asc becomes DESC for
                // descending order or stays empty.
                string ColName = "";
                string AttrName = "";
                string fileName = "";
                string asc = "";

                // A null key is turned into an empty one so Split can run. Split then yields a
                // single empty part, which falls to the default case and means no sort column.
                if (string.IsNullOrEmpty(sortKey))
                {
                    sortKey = "";
                }
                
                var SortKey = sortKey.Split('.');
                // Two parts select an attribute or file-type sort. Attribute.Owner sorts on
                // AttributeValue for attribute Owner, and FileType.txt sorts on the Type column
                // with txt passed on as fileName. Any other two-part key sets nothing and leaves
                // ColName empty.
                if (SortKey.Length == 2) //Attribute/FileType
                {
                    if (SortKey[0].CompareTo("Attribute") == 0)
                    {
                        isAttribute = true;
                        ColName = "AttributeValue";
                        // The second part has its single quotes doubled the same way as the IDs
                        // before it is passed to the reader methods.
                        AttrName = SortKey[1].Replace("'", "''");
                    }
                    else if (SortKey[0].CompareTo("FileType") == 0)
                    {
                        isFileType = true;
                        ColName = "Type";
                        fileName = SortKey[1].Replace("'", "''");
                    }
                }
                else
                {
                    // A key with one part, or with three or more, is matched whole against
                    // SortKey[0], so Attribute.a.b falls to the default. ComponentName maps to
                    // Name, CreatedDate to CreationTime and ModifiedDate to LastWriteTime.
                    // ComponentPath sorts by path in memory, and anything else gives no column.
                    switch (SortKey[0])
                    {
                        case "ComponentName":
                            ColName = "Name";
                            break;
                        case "Type":
                            ColName = "Type";
                            break;
                        case "Uses":
                            ColName = "Uses";
                            break;
                        case "CreatedDate":
                            ColName = "CreationTime";
                            break;
                        case "ModifiedDate":
                            ColName = "LastWriteTime";
                            break;
                        case "Comment":
                            ColName = "Comment";
                            break;
                        case "ComponentPath":
                            ColName = "";
                            isPlainComponent = true;
                            break;
                        default:
                            ColName = "";
                            break;
                    }
                }

                if (ColName.CompareTo("") != 0)
                {
                    // Only 2 selects DESC; 0, 1 and any other value leave asc empty. With no
                    // column, asc stays empty even when sortOrder is 2, but the path sort below
                    // reads sortOrder itself.
                    switch (sortOrder)
                    {
                        case 0: //Ascending Order
                            break;
                        case 1:
                            break;
                        case 2: //DESC
                            asc = "DESC";
                            break;
                        default:
                            break;
                    }
                }

                // OrderByList holds component IDs in output order for path and file-type sorts.
                // ObjectID is reused as the current row's ID in the reader loops.
                IList<string> OrderByList = new List<string>();
                string ObjectID = "";

                // Paths are resolved the same way as in the first overload, including the
                // ArgumentException from Add when two paths share an ID.
                foreach (var componentPath in elementPaths)
                {
                    string componentId = dbComponent.FindComponentId(componentPath);
                    if (string.IsNullOrEmpty(componentId)) { continue; }
                    idPathMap.Add(componentId, componentPath);
                    var replacedId = componentId.Replace("'", "''");
                    componentIdsInClause
                        .Append(",'")
                        .Append(replacedId)
                        .Append("'");
                }

                if (componentIdsInClause.Length > 0)
                {
                    componentIdInSql = componentIdsInClause.ToString().Substring(1);
                }
                else
                {
                    componentIdInSql = "null";
                }

                if(isPlainComponent)
                {
                    // The path sort happens here in memory. idPathMap entries are sorted by path
                    // with String.Compare, reversed when sortOrder is 2. Paths b/x and a/y sort as
                    // a/y then b/x, so OrderByList gets the ID of a/y first.
                    var OrderByMap = new List<KeyValuePair<string, string>>(idPathMap);
                    if(sortOrder.CompareTo(2) == 0)
                    {
                        OrderByMap.Sort((keyValuePair1, keyValuePair2) => String.Compare(keyValuePair2.Value, keyValuePair1.Value));
                    }
                    else
                    {
                        OrderByMap.Sort((keyValuePair1, keyValuePair2) => String.Compare(keyValuePair1.Value, keyValuePair2.Value));
                    }

                    foreach(var KeyValue in OrderByMap)
                    {
                        if (!OrderByList.Contains(KeyValue.Key))
                        {
                            OrderByList.Add(KeyValue.Key);
                        }
                    }
                }

                if (isAttribute)
                {
                    // An attribute sort first reads LoadComponentsPlain_Sort_1 with the attribute
                    // name, the ID list, the direction and the AttributeValue column. Entities and
                    // their attributes are created in the order the reader returns rows.
                    using (var attributeReader = dbComponent.LoadComponentsPlain_Sort_1(AttrName, componentIdInSql, asc, ColName))
                    {
                        while (attributeReader.Read())
                        {
                            ObjectID = attributeReader.GetString("ObjectID");
                            if (string.IsNullOrEmpty(ObjectID))
                            {
                                logger.Error("componentId is NotFound");
                                throw new Exception("componentId is NotFound");
                            }

                            string componentPath = idPathMap[ObjectID];
                            vSDDElement entity
                                = foundEntityMap.GetEntity(ObjectID, attributeReader, componentPath);
                            string attrName = attributeReader.GetString("AttributeName");
                            if (string.IsNullOrEmpty(attrName)) { continue; }
                            string attrValue = attributeReader.GetString("AttributeValue");
                            if (string.IsNullOrEmpty(attrValue)) { continue; }
                            entity.SetInitialData("Attribute", new vSDDAttribute(attrName, attrValue));
                        }
                    }
                }

                // The ternary picks one reader. An attribute sort uses
                // LoadComponentsPlain_Sort_2_1 with the attribute name. File-type, path and
                // no-column sorts use LoadComponentsPlain_Sort_2_2 with the IDs only. A named
                // column such as Name or CreationTime uses LoadComponentsPlain_Sort_2_3 with that
                // column and direction.
                using (var plaincomponentReader = (isAttribute) ? 
                    dbComponent.LoadComponentsPlain_Sort_2_1(componentIdInSql, AttrName) : 
                    (isFileType || isPlainComponent || ColName.CompareTo("") == 0) ? dbComponent.LoadComponentsPlain_Sort_2_2(componentIdInSql) :
                    dbComponent.LoadComponentsPlain_Sort_2_3(componentIdInSql, ColName, asc))
                {
                    while (plaincomponentReader.Read())
                    {
                        ObjectID = plaincomponentReader.GetString("ObjectID");
                        if (string.IsNullOrEmpty(ObjectID))
                        {
                            logger.Error("componentId is NotFound");
                            throw new Exception("componentId is NotFound");
                        }

                        // The indexer throws KeyNotFoundException if the reader returns an ID not
                        // collected from elementPaths.
                        string componentPath = idPathMap[ObjectID];
                        vSDDElement entity
                            = foundEntityMap.GetEntity(ObjectID, plaincomponentReader, componentPath);
                        string attrName = plaincomponentReader.GetString("AttributeName");
                        // As above, rows with an empty attribute name or value still create the
                        // entity but add no attribute.
                        if (string.IsNullOrEmpty(attrName)) { continue; }
                        string attrValue = plaincomponentReader.GetString("AttributeValue");
                        if (string.IsNullOrEmpty(attrValue)) { continue; }
                        entity.SetInitialData("Attribute", new vSDDAttribute(attrName, attrValue));
                    }
                }

                // A file-type sort takes its output order from LoadComponentsPlain_Sort_3. Each
                // ComponentID value is appended to OrderByList the first time it appears, in
                // reader order. Components that never appear there are left out of the result at
                // the end.
                if (isFileType)
                {
                    using (var plaincomponentReader = dbComponent.LoadComponentsPlain_Sort_3(componentIdInSql, fileName, ColName, asc))
                    {
                        while (plaincomponentReader.Read())
                        {
                            string ComponentId = plaincomponentReader.GetString("ComponentID");
                            if (!OrderByList.Contains(ComponentId))
                            {
                                OrderByList.Add(ComponentId);
                            }
                        }
                    }

                    // LoadComponentsPlain_Sort_4 then returns document rows for the same type,
                    // column and direction. They are handled like the document rows in the first
                    // overload.
                    using (var plaincomponentReader = dbComponent.LoadComponentsPlain_Sort_4(componentIdInSql, fileName, ColName, asc))
                    {
                        while (plaincomponentReader.Read())
                        {
                            string ownerId = plaincomponentReader.GetString("OwnerID");
                            if (string.IsNullOrEmpty(ownerId))
                            {
                                logger.Error("ownerId is NotFound");
                                throw new Exception("ownerId is NotFound");
                            }

                            string parentPath = idPathMap[ownerId];
                            string name = plaincomponentReader.GetString("Name");
                            string type = plaincomponentReader.GetString("Type");
                            string FileName = name + vSDDPath.TypeSeparatorChar + type;
                            string path = vSDDPath.Combine(parentPath, FileName);
                            string objectId = plaincomponentReader.GetString("ObjectID");
                            foundEntityMap.GetDocumentEntityOf(ownerId, objectId, plaincomponentReader, path);
                        }
                    }
                }

                // Every sort reads documents here: LoadComponentsPlain_Sort_5_1 with the file type
                // for a file-type sort, and LoadComponentsPlain_Sort_5_2 with the IDs only
                // otherwise. A file-type sort therefore passes document rows to
                // GetDocumentEntityOf from both Sort_4 and this reader.
                using (var plaincomponentReader = (isFileType) ? dbComponent.LoadComponentsPlain_Sort_5_1(componentIdInSql, fileName) : dbComponent.LoadComponentsPlain_Sort_5_2(componentIdInSql))
                {
                    while (plaincomponentReader.Read())
                    {
                        string ownerId = plaincomponentReader.GetString("OwnerID");
                        if (string.IsNullOrEmpty(ownerId))
                        {
                            logger.Error("ownerId is NotFound");
                            throw new Exception("ownerId is NotFound");
                        }

                        // The owner must be one of the resolved IDs, or the indexer throws
                        // KeyNotFoundException.
                        string parentPath = idPathMap[ownerId];
                        string name = plaincomponentReader.GetString("Name");
                        string type = plaincomponentReader.GetString("Type");
                        string FileName = name + vSDDPath.TypeSeparatorChar + type;
                        // The document path is the owner's path combined with Name, the type
                        // separator, then Type.
                        string path = vSDDPath.Combine(parentPath, FileName);
                        string objectId = plaincomponentReader.GetString("ObjectID");
                        foundEntityMap.GetDocumentEntityOf(ownerId, objectId, plaincomponentReader, path);
                    }
                }

                components = new List<Component>(foundEntityMap.Count);

                // Path and file-type sorts follow OrderByList and keep only IDs present in the map
                // whose entity is a Component. Other sorts take the order in which
                // foundEntityMap.Values enumerates, with null entries dropped.
                if (isFileType || isPlainComponent)
                {
                    foreach (var KeyValue in OrderByList)
                    {
                        if (foundEntityMap.ContainsKey(KeyValue))
                        {
                            var elem = foundEntityMap[KeyValue] as Component;
                            if (elem != null)
                            {
                                components.Add(elem);
                            }
                        }
                    }
                
                }
                else
                {
                    foreach (Component elem in foundEntityMap.Values)
                    {
                        if (elem != null)
                        {
                            components.Add(elem);
                        }
                    }
                }

                return components;
            }
            finally
            {
                // This runs on return and on any exception, pairing with the entry log above.
                logger.Debug("After LoadComponentsPlain()_Sort");
            }
        }
    }


}
