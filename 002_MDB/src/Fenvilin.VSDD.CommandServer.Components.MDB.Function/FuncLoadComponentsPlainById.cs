/*
 * Loads components by id together with their attributes and their documents, building Component
 * objects through a shared FoundEntityMap. Both overloads turn the requested ids into a quoted,
 * comma-separated id list and a map from id to component path. They then read component rows,
 * attaching attributes to entities, and read document rows whose paths are built from the owning
 * component's path. The sorting overload parses a sort key and uses it to pick which data-access
 * queries to run; for file-type and component-path sorts it fixes the output order from a
 * separately built id list. Each call builds its own map, so no state carries over between calls.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using System.Collections.Generic;
using System.Text;
using System;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Each public method is marked Synchronized, so calls on the same instance run one at a time.
	/// </summary>
	public class FuncLoadComponentsPlainById : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		public FuncLoadComponentsPlainById(FuncData funcData)
            : base(funcData)
        {
            // JavaDoc does not exist.
        }
		
		/// <summary>
        /// 
        /// Load Components and component's property.
        /// 
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public IList<Component> LoadComponentsPlainById(CommandContext ctx, IList<string> elementIds)
		{

			// A null list is rejected up front; an empty list is allowed and leads to the id text
			// null below.
			if (null == elementIds)
			{
				throw new ArgumentNullException("elementIds");
			}

			// Both the component and the document handlers are needed; if either is unavailable
			// the method throws a plain Exception before any query runs.
			IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
			IDbDocument dbDocument = this.FuncData.DBManager.GetServerHandlingDocument();

			if (dbComponent == null || dbDocument == null)
			{
				throw new System.Exception();
			}

            // Collects every entity created by the readers below; its values become the returned
            // list.
            FoundEntityMap foundEntityMap = new FoundEntityMap(true, true, true);

            // Maps each requested id to its component path; the row loops below index into it, so
            // a row whose id was not requested throws KeyNotFoundException.
            IDictionary<string, string> pathMap = new Dictionary<string,string>(elementIds.Count);

			StringBuilder queryIds = new StringBuilder();
			// Empty ids are skipped, while a repeated id makes Dictionary.Add throw
			// ArgumentException.
			foreach (string elementId in elementIds)
			{
                string componentPath = dbComponent.FindComponentPath(elementId);
                if (!string.IsNullOrEmpty(elementId))
                {
                    pathMap.Add(elementId, componentPath);
                    // Single quotes inside an id are doubled and each id is wrapped in quotes, so
                    // ids a and b'c append ,'a','b''c' before the leading comma is cut.
                    string elementIdv = elementId.Replace("'", "''");
                    queryIds.Append(",'").Append(elementIdv).Append("'");
                }
            }
			string ids;
			// Substring(1) drops the comma written before the first id; when nothing was appended,
			// the literal text null is passed instead of an empty string.
			if (0 < queryIds.Length)
			{
				ids = queryIds.ToString().Substring(1);
			}
			else
			{
				ids = "null";
			}

			// Component rows: each one carries the component's columns and at most one attribute
			// name and value.
			using (VSDDDataReader dataReader = dbComponent.LoadComponentsPlainById(ids))
			{

				while (dataReader.Read())
				{

                    string componentID = dataReader.GetString("ObjectID");
                    string componentPath = pathMap[componentID];
                    // The entity for the row's ObjectID is obtained from the map using the row and
                    // the path resolved above; it then receives the row's attribute only if both
                    // the name and the value are non-empty.
                    Fenvilin.VSDD.Shell.vSDDElement element = foundEntityMap.GetEntity(componentID, dataReader, componentPath);

                    string attrName = dataReader.GetString("AttributeName");
                    if (!string.IsNullOrEmpty(attrName))
                    {
                        string attrVal = dataReader.GetString("AttributeValue");
                        if (!string.IsNullOrEmpty(attrVal))
                        {
                            element.SetInitialData("Attribute", new Fenvilin.VSDD.Shell.vSDDAttribute(attrName, attrVal));
                        }
                    }
                }
			}
			// Document rows are read after the component rows, using the same id list, and are
			// attached to their owner through OwnerID.
			using (VSDDDataReader dataReader = dbDocument.LoadComponentsPlainById(ids))
			{
				while (dataReader.Read())
				{
                    string ownerId = dataReader.GetString("OwnerID");
                    string ownerPath = pathMap[ownerId];
                    
                    string name = dataReader.GetString("Name");
                    string type = dataReader.GetString("Type");
                    // A document path is its name and type joined with TypeSeparatorChar, placed
                    // under the owner's component path.
                    string path = name + vSDDPath.TypeSeparatorChar + type;
                    string computedPath = vSDDPath.Combine(ownerPath, path);

                    string documentID = dataReader.GetString("ObjectID");

					foundEntityMap.GetDocumentEntityOf(ownerId,documentID, dataReader, computedPath);
				}
			}
            //成果物の登録日、編集日とともにcomponentをlist格納
            IList<Component> components = new List<Component>(foundEntityMap.Count);
            // Null values in the map are skipped, so the result can be shorter than
            // foundEntityMap.Count.
            foreach (Component component in foundEntityMap.Values)
            {
                if (component != null)
                {
                    components.Add(component);
                }
            }
			return components;
		}

        /// <summary>
        /// Loads the same data as the overload above, but the sort key and sort order choose which
        /// queries run and how the result is ordered. Only the component handler is used, including
        /// for document rows. Returns null when the document reader comes back null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<Component> LoadComponentsPlainById(CommandContext ctx, IList<string> elementIds, System.String sortKey, int sortOrder)
        {

            if (null == elementIds)
            {
                throw new ArgumentNullException("elementIds");
            }

            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            if (dbComponent == null)
            {
                throw new System.Exception();
            }

            FoundEntityMap foundEntityMap = new FoundEntityMap(true, true, true);

            IDictionary<string, string> pathMap = new Dictionary<string, string>(elementIds.Count);

            bool isAttr = false;
            bool isType = false;
            bool isCompPath = false;
            string keyStr = "";
            string attrKey = "";
            string typeKey = "";
            string sortOrderDesc = "";
            // A null or empty key becomes an empty string, so Split still yields one element and
            // no sort column is chosen.
            if(System.String.IsNullOrEmpty(sortKey)){
                sortKey = "";
            }
            String[] sortKeys = sortKey.Split('.');
            // Two-part keys name a prefix and a value. Attribute.Color sets keyStr to
            // AttributeValue with attrKey Color, and FileType.pdf sets keyStr to Type with typeKey
            // pdf; any other prefix leaves keyStr empty.
            if(sortKeys.Length == 2){
                System.String sortField = sortKeys[0];
                if(sortField.CompareTo("Attribute") == 0){
                    isAttr = true;
                    keyStr = "AttributeValue";
                    attrKey = sortKeys[1];
                }else if(sortField.CompareTo("FileType") == 0){
                    isType = true;
                    keyStr = "Type";
                    typeKey = sortKeys[1];
                }

            }else{
                // Single-part keys, and keys with three or more parts (which use only their first
                // part), map a field name to a column. ComponentName becomes Name, CreatedDate
                // becomes CreationTime and ModifiedDate becomes LastWriteTime; unknown names leave
                // keyStr empty.
                System.String sortField = sortKeys[0];
                if(sortField.CompareTo("ComponentName") == 0){
                    keyStr = "Name";
                }else if(sortField.CompareTo("Type") == 0){
                    keyStr = "Type";
                }else if(sortField.CompareTo("Uses") == 0){
                    keyStr = "Uses";
                }else if(sortField.CompareTo("CreatedDate") == 0){
                    keyStr = "CreationTime";
                }else if(sortField.CompareTo("ModifiedDate") == 0){
                    keyStr = "LastWriteTime";
                }else if(sortField.CompareTo("Comment") == 0){
                    keyStr = "Comment";
                }else if(sortField.CompareTo("ComponentPath") == 0){
                    // ComponentPath is sorted in memory below rather than through a column, so
                    // keyStr stays empty.
                    keyStr = "";
                    isCompPath = true;
                }else{
                    keyStr = "";
                }
            }

            // Only a sortOrder of 2 produces DESC, and only when a sort column was chosen; 0, 1
            // and any other value leave the order ascending.
            if(keyStr.CompareTo("") != 0){
                switch (sortOrder)
                {
                    case 0:
                    case 1:
                        break;
                    case 2:
                        sortOrderDesc = "DESC";
                        break;
                    default:
                        break;
                }
            }

            // Holds component ids in their final order for the FileType and ComponentPath modes;
            // the last loop returns components in this order and omits any id missing from it.
            IList<String> componentsIDList = new List<String>();

            StringBuilder queryIds = new StringBuilder();
            foreach (string elementId in elementIds)
            {
                string componentPath = dbComponent.FindComponentPath(elementId);
                if (!string.IsNullOrEmpty(elementId))
                {
                    pathMap.Add(elementId, componentPath);
                    string elementIdv = elementId.Replace("'", "''");
                    queryIds.Append(",'").Append(elementIdv).Append("'");
                }
            }
            string ids;
            if (0 < queryIds.Length)
            {
                ids = queryIds.ToString().Substring(1);
            }
            else
            {
                ids = "null";
            }

            // For ComponentPath the order is computed here from pathMap by comparing paths with
            // String.Compare, reversed when sortOrder is 2; for example, ids whose paths are B and
            // A come out as the A id, then the B id, when ascending.
            if (isCompPath)
            {
                List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>(pathMap);
                if (sortOrder.CompareTo(2) == 0)
                {
                    l.Sort(delegate(KeyValuePair<string, string> keyValuePair1, KeyValuePair<string, string> keyValuePair2){
                        return System.String.Compare(keyValuePair2.Value, keyValuePair1.Value);
                    });
                }
                else
                {
                    l.Sort(delegate(KeyValuePair<string, string> keyValuePair1, KeyValuePair<string, string> keyValuePair2){
                        return System.String.Compare(keyValuePair1.Value, keyValuePair2.Value);
                    });
                }
                foreach (KeyValuePair<string, string> keyValuePair in l)
                {
                    if (!componentsIDList.Contains(keyValuePair.Key))
                    {
                        componentsIDList.Add(keyValuePair.Key);
                    }
                }
            }

            // Component rows: in Attribute mode two queries feed the map, Sort_1 first and then
            // Sort_2_1; otherwise exactly one of Sort_2_2 or Sort_2_3 runs.
            VSDDDataReader dataReader = null;

            if (isAttr)
            {
                using (VSDDDataReader attrDataReader = dbComponent.LoadComponentsPlainById_Sort_1(ids, attrKey, sortOrderDesc, keyStr))
                {
                    while (attrDataReader.Read())
                    {
                        string componentID = attrDataReader.GetString("ObjectID");
                        string componentPath = pathMap[componentID];
                        Fenvilin.VSDD.Shell.vSDDElement element = foundEntityMap.GetEntity(componentID, attrDataReader, componentPath);

                        string attrName = attrDataReader.GetString("AttributeName");
                        if (!string.IsNullOrEmpty(attrName))
                        {
                            string attrVal = attrDataReader.GetString("AttributeValue");
                            if (!string.IsNullOrEmpty(attrVal))
                            {
                                element.SetInitialData("Attribute", new Fenvilin.VSDD.Shell.vSDDAttribute(attrName, attrVal));
                            }
                        }
                    }
                }
                // This second Attribute-mode reader is opened outside a using block and is read
                // and disposed after the branch, together with the other choices.
                dataReader = dbComponent.LoadComponentsPlainById_Sort_2_1(ids, attrKey);
            }
            else
                if (isType || isCompPath || keyStr.CompareTo("") == 0)
                {
                    dataReader = dbComponent.LoadComponentsPlainById_Sort_2_2(ids);
                }
                else
                {
                    dataReader = dbComponent.LoadComponentsPlainById_Sort_2_3(ids, keyStr, sortOrderDesc);
                }

            // Uses the same per-row handling as the first overload: look up the entity by ObjectID
            // and attach an attribute whose name and value are both non-empty.
            while (dataReader.Read())
            {
                string componentID = dataReader.GetString("ObjectID");
                string componentPath = pathMap[componentID];
                Fenvilin.VSDD.Shell.vSDDElement element = foundEntityMap.GetEntity(componentID, dataReader, componentPath);

                string attrName = dataReader.GetString("AttributeName");
                if (!string.IsNullOrEmpty(attrName))
                {
                    string attrVal = dataReader.GetString("AttributeValue");
                    if (!string.IsNullOrEmpty(attrVal))
                    {
                        element.SetInitialData("Attribute", new Fenvilin.VSDD.Shell.vSDDAttribute(attrName, attrVal));
                    }
                }
            }
            dataReader.Dispose();


            // Document rows: FileType mode runs Sort_3 for the ordering, then Sort_4 and Sort_5_1
            // for documents; every other mode runs only Sort_5_2.
            VSDDDataReader dataReader3 = null;

            if (isType)
            {
                using (VSDDDataReader typeDataReader = dbComponent.LoadComponentsPlainById_Sort_3(ids, typeKey, keyStr, sortOrderDesc))
                {
                    while (typeDataReader.Read())
                    {
                        // Sort_3 yields ComponentID values in query order; each id is kept at its
                        // first occurrence, and this fixes the FileType output order.
                        string componentID = typeDataReader.GetString("ComponentID");
                        if (!componentsIDList.Contains(componentID))
                        {
                            componentsIDList.Add(componentID);
                        }
                    }
                }

                // Sort_4 rows are documents whose paths are built under the owner's path and
                // attached by OwnerID, as in the loop further down.
                using (VSDDDataReader typeDataReader = dbComponent.LoadComponentsPlainById_Sort_4(ids, typeKey, keyStr, sortOrderDesc))
                {
                    while (typeDataReader.Read())
                    {
                        string ownerId = typeDataReader.GetString("OwnerID");
                        string ownerPath = pathMap[ownerId];

                        string name = typeDataReader.GetString("Name");
                        string type = typeDataReader.GetString("Type");
                        string path = name + vSDDPath.TypeSeparatorChar + type;
                        string computedPath = vSDDPath.Combine(ownerPath, path);

                        string documentID = typeDataReader.GetString("ObjectID");

                        foundEntityMap.GetDocumentEntityOf(ownerId, documentID, typeDataReader, computedPath);
                    }
                }
                
                // Sort_5_1 receives typeKey, while Sort_5_2 receives only the ids; the rows of
                // both are handled by the same loop below.
                dataReader3 = dbComponent.LoadComponentsPlainById_Sort_5_1(ids, typeKey);
            }
            else
            {
                dataReader3 = dbComponent.LoadComponentsPlainById_Sort_5_2(ids);
            }

            

            // A null document reader ends the call with null, discarding the components already
            // loaded.
            if (dataReader3 == null)
            {
                return null;
            }

            while (dataReader3.Read())
            {
                string ownerId = dataReader3.GetString("OwnerID");
                string ownerPath = pathMap[ownerId];

                string name = dataReader3.GetString("Name");
                string type = dataReader3.GetString("Type");
                string path = name + vSDDPath.TypeSeparatorChar + type;
                string computedPath = vSDDPath.Combine(ownerPath, path);

                string documentID = dataReader3.GetString("ObjectID");

                foundEntityMap.GetDocumentEntityOf(ownerId, documentID, dataReader3, computedPath);
            }
            if(dataReader3 != null){
                dataReader3.Dispose();
            }

            IList<Component> components = new List<Component>(foundEntityMap.Count);

            // The ordered modes walk componentsIDList and keep only ids found in the map whose
            // value is a Component; the other modes return the map's values in its enumeration
            // order.
            if (isType || isCompPath)
            {
                foreach (string compId in componentsIDList)
                {
                    if (foundEntityMap.ContainsKey(compId))
                    {
                        Fenvilin.VSDD.Components.Component component = foundEntityMap[compId] as Fenvilin.VSDD.Components.Component;
                        if (component != null)
                        {
                            components.Add(component);
                        }
                    }
                }
            }
            else
            {
                foreach (Fenvilin.VSDD.Components.Component component in foundEntityMap.Values)
                {
                    if (component != null)
                    {
                        components.Add(component);
                    }
                }
            }

            return components;
            
        }

    }
}
