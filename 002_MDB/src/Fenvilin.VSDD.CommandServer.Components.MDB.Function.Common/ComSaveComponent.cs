/*
 * Saves a component and its sub-items, given as a list of item dictionaries whose first entry is
 * the top component, into the database and the file vault. NewComponent and UpdateComponent follow
 * the same path: reject a SEM/MOL sibling clash, resolve the parent ID with getParentID, seed a
 * path-to-ID Hashtable with it, hand the existing component to ComDeleteComponentInternal, then
 * reinsert component rows, attributes, tube info and documents in list order. Each insert records
 * its item's path and new ID in that table, so a later item finds its parent there.
 * UpdateComponent also checks the lock, copies stored document files to temp files before the
 * delete, and can move direct children out when a Default-format component is saved in Reference
 * format. Both finish by queuing program-document uploads, writing update times, starting the
 * estimate CSV output and creating the vault folder; both are Synchronized, so calls on one
 * instance never overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// FuncData, handed to the base constructor, is the shared handle used by every method here for
    /// the DB manager, the vault operator and the after-work list.
    /// </summary>
    internal class ComSaveComponent : BaseFunction
    {
        /// <summary>
        /// Logger named after the declaring type, used for judgement traces and errors.
        /// </summary>
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stores nothing of its own; FormatVersion and WaitToReadSEM must be set by the caller
        /// before a save if the defaults are not wanted.
        /// </summary>
        internal ComSaveComponent(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 部品情報登録、更新を行います
        /// コマンドサーバのRemoting呼び出し時に直接使用されます。
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="path">保管場所パス</param>
        /// <param name="items">部品情報</param>
        /// <param name="isUpdate">更新フラグ</param>
        /// <param name="computerName">ｺﾝﾋﾟｭｰﾀ名</param>
        /// <param name="userName">ﾕｰｻﾞ名</param>
        /// <param name="appicationName">ｱﾌﾟﾘｹｰｼｮﾝ名</param>
        /// <returns>SaveComponent結果</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal bool NewComponent(
            CommandContext commandContext,
            string path,
            IList<IDictionary<string, object>> items,
            bool isUpdate,
            string computerName,
            string userName,
            string appicationName)

        {
            //DB操作用ハンドラ
            IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
            // The component handler is needed before any write, for the SEM/MOL sibling check just
            // below.
            IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();

            // type, title and name come from the last element of the target path; type drives the
            // sibling check and the SEM update-time filter further down.
            string type = vSDDPath.GetElementType(path);
            string title = vSDDPath.GetElementTitle(path);
            string name = vSDDPath.GetElementName(path);

            // A SEM and a MOL with the same title cannot share a parent folder: saving title.SEM
            // throws PathDuplicateException when title.MOL is already registered there, and the
            // reverse. Type comparisons ignore case.
            if (string.Compare(type, "SEM", true) == 0
              || string.Compare(type, "MOL", true) == 0)
            {
                // The folder path, not the direct parent path, is used, so the clash is checked
                // against the enclosing folder even when the target sits under a component.
                string parentPath = vSDDPath.GetParentFolderPath(path);
                if (string.Compare(type, "SEM", true) == 0)
                {
                    string molName = title + ".MOL";
                    string checkPath = vSDDPath.Combine(parentPath, molName);
                    // A non-empty ID from FindComponentId means the sibling exists; nothing has
                    // been written yet, so the exception leaves the store as it was.
                    if (!string.IsNullOrEmpty(handlingComponent.FindComponentId(EntityKey.Empty, checkPath, false)))
                    {
                        throw new PathDuplicateException();
                    }
                }
                else if (string.Compare(type, "MOL", true) == 0)
                {
                    string semName = title + ".SEM";
                    string checkPath = vSDDPath.Combine(parentPath, semName);
                    if (!string.IsNullOrEmpty(handlingComponent.FindComponentId(EntityKey.Empty, checkPath, false)))
                    {
                        throw new PathDuplicateException();
                    }
                }
            }

            bool isToComponent = true;
            // For a new save, getParentID throws CanNotCommitException when no parent ID can be
            // found.
            string parentID = getParentID(handlingFolder, handlingComponent, path, isUpdate, out isToComponent);

            // Seeding the table with the target's parent path lets insertComponent and
            // insertDocument resolve the parent of the first item.
            string itemParentPath = vSDDPath.GetParentPath(path);
            Hashtable htID = new Hashtable();
            htID[itemParentPath] = parentID;

            bool isUpdateLastWriteTime = true;
            // The first item's IsUpdateLastWriteTime governs every item; when the key is absent it
            // defaults to true. A non-bool value makes the cast throw.
            if (items[0].ContainsKey("IsUpdateLastWriteTime"))
            {
                isUpdateLastWriteTime = (bool)items[0]["IsUpdateLastWriteTime"];
            }

            // items[0] is taken as the top component, so an empty list throws here before any
            // delete or insert.
            string id = items[0]["ID"] as string;
            ComDeleteComponentInternal deleteComponentInternal = new ComDeleteComponentInternal(FuncData);
            // The delete call runs before any insert below, with the shared last-write-time flag.
            deleteComponentInternal.DeleteComponentInternal(new EntityKey(id, path), isUpdateLastWriteTime, false, false);

            // One timestamp is reused for every item, so all refreshed LastWriteTime values and
            // SEM update times match exactly.
            DateTime now = DateTime.Now;
            FuncCreateComponent funcCreateComponent = new FuncCreateComponent(FuncData);
            IDbDocument handlingDocument = FuncData.DBManager.GetServerHandlingDocument();
            IDbAttribute handlingAttribute = FuncData.DBManager.GetServerHandlingAttribute();
            IDbTubeInfo handlingTubeInfo = FuncData.DBManager.GetServerHandlingTubeInfo();
            // IDs of the components inserted here, handed to the estimate CSV output at the end.
            List<string> componentIDs = new List<string>();

            // Element names of Reference-format sub-components that are not re-created; their
            // documents are skipped by the document branch below.
            List<string> parentNames = new List<string>();

            
            // Items are handled in list order, and a child can only find its parent's ID if the
            // parent's item came earlier; the incoming dictionaries are changed in place.
            foreach (IDictionary<string, object> item in items)
            {
                if (isUpdateLastWriteTime)
                {
                    item["LastWriteTime"] = now;
                }

                string itemType = item["ItemType"] as string;
                bool isHighestLevelComponent = false;

				//子階層の部品の場合はindlude要素で登録するのでtopComponentリストには登録しない
				if (!item.ContainsKey("ParentPartsPath") || string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
				{
					// An item without ParentPartsPath, or with an empty one, counts as top level.
					isHighestLevelComponent = true;
				}

				// Default format re-creates every component item whatever its depth, together with
				// its attributes and tube info, and inserts every document item.
				if (FormatVersion == ComponentFormatVersion.Default)
				{
					if ("Component".Equals(itemType))
					{
						insertComponent(funcCreateComponent, item, htID);
						insertAttribute(handlingAttribute, item, htID, typeof(Fenvilin.VSDD.Components.Component).FullName);
						insertTubeInfoFromAttribute(handlingTubeInfo, item, htID);

						// insertComponent has already replaced item["ID"] with the ID returned on
						// creation, so the list receives that ID.
						componentIDs.Add(item["ID"] as string);
					}
					else if ("Document".Equals(itemType))
					{
						insertDocument(handlingDocument, item, htID);
					}
				}
				else if ("Component".Equals(itemType))
				{
					// Reference format re-creates only top-level components; a sub-component keeps
					// its existing ID and is only mapped by path in the ID table.
					if (!item.ContainsKey("ParentPartsPath") || string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
					{
						insertComponent(funcCreateComponent, item, htID);
						insertAttribute(handlingAttribute, item, htID, typeof(Fenvilin.VSDD.Components.Component).FullName);
						insertTubeInfoFromAttribute(handlingTubeInfo, item, htID);
						componentIDs.Add(item["ID"] as string);
					}
					else
					{
						htID[item["Path"].ToString()] = item["ID"].ToString();

						// Recording the sub-component's element name lets the document branch drop
						// documents stored under it; the list stays free of duplicates.
						string parentName = vSDDPath.GetElementName(item["Path"].ToString());
						if (!parentNames.Contains(parentName))
						{
							parentNames.Add(parentName);
						}
						
					}

					if (item.ContainsKey("ParentPartsPath") && !string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
					{
						// A reference row is requested only for direct children of the first item,
						// compared ignoring case; insertComponentReference still needs Number > 0
						// and Reference format to register it.
						if (string.Compare(items[0]["Path"].ToString(), item["ParentPartsPath"].ToString(), true) == 0)
						{
							insertComponentReference(item);
						}
					}
				}
				else if ("Document".Equals(itemType))
				{
					string parentType = vSDDPath.GetElementType(vSDDPath.GetParentPath(item["Path"].ToString()));

					// A document is inserted only if it has no ParentPartsPath and its parent's
					// name is not a recorded sub-component name. A sub-component listed after its
					// documents has not been recorded yet, so those documents are not filtered.
					if (isHighestLevelComponent && item.ContainsKey("Path")
					&& !parentNames.Contains(vSDDPath.GetName(vSDDPath.GetParentPath(item["Path"].ToString()))))
					{
						insertDocument(handlingDocument, item, htID);
					}
				}

				// The type passed is the top path's type, not the item's; insertSemModelUpdateTime
				// returns at once unless it is SEM, SM or TUBESEM.
				if (itemType.Equals("component", StringComparison.OrdinalIgnoreCase))
				{
					insertSemModelUpdateTime(item, type, now);
				}
			}

			// updateProgramUpdateTime receives this reference by value and builds its own
			// ComSemModelUpdateTime when it is null, so what it builds is not kept in this local.
			ComSemModelUpdateTime comSemModelUpdateTime = null;
			// This second pass runs only after every component and document of the first pass has
			// been inserted.
			foreach (IDictionary<string, object> item in items)
			{
				if ("ProgramDocument".Equals(item["ItemType"] as string))
				{
					// Upload of a program document is queued on the after-work list, not performed
					// here.
					insertProgramDocument(item);
				}
				updateProgramUpdateTime(item, type, now, comSemModelUpdateTime);
			}

			// 見積用CSVファイルを出力する
			ComEstimateCsv comEstimateCsv = new ComEstimateCsv(FuncData, true);
			// Started after all inserts, with only the IDs collected above; the leading nulls
			// leave the other parameters unset.
			comEstimateCsv.OutputEstimateCsvAsynchronous(null, null, null, appicationName, componentIDs);

			//フォルダを作成
			CreateEmptyVaultFolder(path);

			// Every path that does not throw returns true; failures are reported as exceptions.
			return true;
        }

        /// <summary>
        /// 部品情報登録、更新を行います
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="path">保管場所パス</param>
        /// <param name="items">部品情報</param>
        /// <param name="isUpdate">更新フラグ</param>
        /// <param name="computerName">ｺﾝﾋﾟｭｰﾀ名</param>
        /// <param name="userName">ﾕｰｻﾞ名</param>
        /// <param name="appicationName">ｱﾌﾟﾘｹｰｼｮﾝ名</param>
        /// <returns>SaveComponent結果</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateComponent(
            CommandContext commandContext,
            string path,
            IList<IDictionary<string, object>> items,
            bool isUpdate,
            string computerName,
            string userName,
            string appicationName)
        {
            // The lock is checked only for updates when RequireLock is set, using the first item's
            // ID at component level; a refusal throws ComponentLockException before any read or
            // write of component data.
            if (isUpdate && RequireLock)
            {
                string cid = (string)items[0]["ID"];
                FuncLoadLockStatus funcLoadLockStatus = new FuncLoadLockStatus(FuncData);
                funcLoadLockStatus.componentLevel = ComponentLevel.Component;
                bool ret = funcLoadLockStatus.GetEnableUpdate(commandContext, cid, computerName, userName, appicationName);
                if (!ret)
                {
                    throw new ComponentLockException();
                }
            }

            //DB操作用ハンドラ
            IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
            // The handlers and the SEM/MOL sibling check below behave as in NewComponent.
            IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();

            string type = vSDDPath.GetElementType(path);
            string title = vSDDPath.GetElementTitle(path);
            string name = vSDDPath.GetElementName(path);

            if (string.Compare(type, "SEM", true) == 0
              || string.Compare(type, "MOL", true) == 0)
            {
                string parentPath = vSDDPath.GetParentFolderPath(path);
                if (string.Compare(type, "SEM", true) == 0)
                {
                    string molName = title + ".MOL";
                    string checkPath = vSDDPath.Combine(parentPath, molName);
                    if (!string.IsNullOrEmpty(handlingComponent.FindComponentId(EntityKey.Empty, checkPath, false)))
                    {
                        throw new PathDuplicateException();
                    }
                }
                else if (string.Compare(type, "MOL", true) == 0)
                {
                    string semName = title + ".SEM";
                    string checkPath = vSDDPath.Combine(parentPath, semName);
                    if (!string.IsNullOrEmpty(handlingComponent.FindComponentId(EntityKey.Empty, checkPath, false)))
                    {
                        throw new PathDuplicateException();
                    }
                }
            }

            bool isToComponent = true;
            // For updates getParentID never throws; an unresolved parent gives a null ID, which
            // leaves items that look up the parent by path without one.
            string parentID = getParentID(handlingFolder, handlingComponent, path, isUpdate, out isToComponent);
            
            string itemParentPath = vSDDPath.GetParentPath(path);
            Hashtable htID = new Hashtable();
            htID[itemParentPath] = parentID;

            // One timestamp shared by all LastWriteTime and SEM update-time values in this save.
            DateTime now = DateTime.Now;
            
            bool isUpdateLastWriteTime = true;
            if (items[0].ContainsKey("IsUpdateLastWriteTime"))
            {
                isUpdateLastWriteTime = (bool)items[0]["IsUpdateLastWriteTime"];
            }
            string id = items[0]["ID"] as string;

			// The stored format version is read before the delete, while the component's data
			// still exists.
			FuncGetFormatVersion funcGetFormatVersion = new FuncGetFormatVersion(FuncData);
			ComponentFormatVersion currentFormatVersion = (ComponentFormatVersion)funcGetFormatVersion.GetFormatVersion(null,id);

			// Conversion mode holds only when updating a component stored as Default into
			// Reference: stored Default with requested Reference gives true; stored Reference, or
			// a new save, gives false.
			bool isUpdateFromDefaultToReference = isUpdate && currentFormatVersion.Equals(ComponentFormatVersion.Default)
					&& FormatVersion.Equals(ComponentFormatVersion.Reference);
            // Element names of sub-components moved out during conversion; their documents are
            // re-pathed in the insert loop.
            List<string> captionParentNames = new List<string>();
            
			VaultOperator vaultOperator = FuncData.VaultOperator;
			// This first pass runs before the delete, so each item can still read data that the
			// delete removes.
			foreach (IDictionary<string, object> item in items)
			{
				string itemType = item["ItemType"] as string;
				string ownerId = string.Empty;
				object ownerIdValue = null;
				// ownerId stays empty when the item has no ID or a null ID.
				if (item.TryGetValue("ID", out ownerIdValue))
				{
					if (ownerIdValue != null)
					{
						ownerId = ownerIdValue.ToString();
					}
				}

				// Each document with an ID and no TempFilePath has its stored file copied out of
				// the vault, so insertDocument can add it back after the delete; an item that
				// already carries a non-empty TempFilePath keeps its own file.
				if (string.Compare("Document", itemType) == 0
					&& !string.IsNullOrEmpty(ownerId))
				{
					object filePath = null;
					if (item.TryGetValue("TempFilePath", out filePath))
					{
						if (!string.IsNullOrEmpty(filePath.ToString()))
						{
							continue;
						}
					}

					string documentTitle = item["Title"] as string;
					string documentType = item["Type"] as string;
					string documentOwnerPath = vSDDPath.GetParentPath(item["Path"].ToString());
					
                    // GetTempFileName creates an empty file and returns its path; the vault copy
                    // is written into it.
                    string tempFilePath = System.IO.Path.GetTempFileName();
                    log.DebugFormat("Path.GetTempFileName 208 START value = {0}", tempFilePath);
					// The document's owner is its parent path, and the file is found by owner,
					// title and type.
					vaultOperator.GetFile(documentOwnerPath, documentTitle, documentType, tempFilePath);

					// insertDocument prefers TempFilePath over FilePath, so this copy is what gets
					// stored again.
					item["TempFilePath"] = tempFilePath;
				}
				

				// In conversion mode this applies only to a component with an ID whose
				// ParentPartsPath equals the parent of its own path, that is a component stored
				// directly under its parent part; the comparison is case-sensitive.
				if ((string.Compare("component", itemType, true) == 0
				 && !string.IsNullOrEmpty(ownerId)
				 && item.ContainsKey("ParentPartsPath") && !string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
				 && isUpdateFromDefaultToReference && string.Compare(item["ParentPartsPath"].ToString(), vSDDPath.GetParentPath(item["Path"].ToString())) == 0)
				{
					bool isHasSEM = false;
					// Searches all items for a document whose parent title equals this component's
					// Title and whose Type is "11000", ignoring case.
					foreach (IDictionary<string, object> sameChecKItem in items)
					{
						if (string.Compare("document", sameChecKItem["ItemType"].ToString(), true) == 0)
						{
							if (sameChecKItem.ContainsKey("Path")
							&& string.Compare(vSDDPath.GetElementTitle(vSDDPath.GetParentPath(sameChecKItem["Path"].ToString())), item["Title"].ToString()) == 0)
							{
								if (sameChecKItem.ContainsKey("Type"))
								{
									if (string.Compare(sameChecKItem["Type"].ToString(), "11000", true) == 0)
									{
										isHasSEM = true;
									}
								}
							}
						}
					}

					// When vSDDPath.HasSemFile reports a SEM for the title but no such document is
					// in the list, the save stops with ArgumentException before the delete.
					if (!isHasSEM && vSDDPath.HasSemFile(item["Title"].ToString()))
					{
						throw new ArgumentException("SEM file of sub item is required, when update to reference format.");
					}

					// Recorded once per name so the insert loop can re-path the documents of this
					// child.
					string parentName = vSDDPath.GetElementName(item["Path"].ToString());
					if (!captionParentNames.Contains(parentName))
					{
						captionParentNames.Add(parentName);
					}
				}

                // The top component's ID is passed for every item; for component items, stored
                // FlatLayout and MergedUnfold times that are not DateTime.MinValue are copied into
                // the item for insertSemModelUpdateTime.
                loadSemMoldeUpdateTime(id, itemType, item);
			}
            
            // DBからDisableProcessingを見て、表示メッセージを設定する
			setComponentDisableProcessing(handlingComponent, items);
			
            // The top component's current references are loaded before the delete, to be checked
            // against its children's references afterwards.
            FuncLoadComponentReference funcLoadComponentReference = new FuncLoadComponentReference(FuncData);
            vSDDComponentReferenceInfo oldReferences = funcLoadComponentReference.LoadComponentReference(commandContext, id, null,false);
            List<vSDDComponentReferenceInfo> parentsReferences = new List<vSDDComponentReferenceInfo>();
            // Direct children are items whose ParentPartsPath equals the first item's Path by
            // object equality, so string case must match; the top component's own ID is skipped.
            foreach (IDictionary<string, object> item in items)
            {
                if (item["ItemType"].ToString().Equals("Component") 
                    && item.ContainsKey("ParentPartsPath") && item["ParentPartsPath"].Equals(items[0]["Path"]) 
                        && item.ContainsKey("ID") && item["ID"] != null)
                {
                    string itemId = item["ID"].ToString();

                    if (itemId != id)
                    {
                        parentsReferences.Add(funcLoadComponentReference.LoadComponentReference(commandContext, itemId, null, false));
                    }
                }
            }

            ComDeleteComponentInternal deleteComponentInternal = new ComDeleteComponentInternal(FuncData);
            // Delete without the parent reference; the item list is passed in as well.
            deleteComponentInternal.WithParentReference = false;
            deleteComponentInternal.DeleteComponentInternal(new EntityKey(id, path), isUpdateLastWriteTime, items,false);

            // Circular references are checked against each direct child's references loaded
            // earlier, then same-name items in other folders; either check can throw.
            if (isUpdate)
            {
                foreach (vSDDComponentReferenceInfo newReference in parentsReferences)
                {
                    oldReferences.CheckCircularReference(newReference);
                }

                CheckSameNameInOtherFolder(items);

			}
			
			FuncCreateComponent funcCreateComponent = new FuncCreateComponent(FuncData);
			IDbDocument handlingDocument = FuncData.DBManager.GetServerHandlingDocument();
			IDbAttribute handlingAttribute = FuncData.DBManager.GetServerHandlingAttribute();
            IDbTubeInfo handlingTubeInfo = FuncData.DBManager.GetServerHandlingTubeInfo();
            IDbPIOperator handlingPIOperator = FuncData.DBManager.GetServerHandlingPIOperator();

            #region PI情報の設定

            // For each component carrying UpdateInstanceName, every old-to-new pair builds an
            // update of InstanceName where the instance name equals the old key and the component
            // ID equals the item's ID.
            foreach (IDictionary<string, object> item in items)
            {
                if (string.Compare(item["ItemType"] as string, "Component", true) == 0)
                {
                    if (item.ContainsKey("UpdateInstanceName"))
                    {
                        IDictionary<string, string> htInstanceNames = (IDictionary<string, string>)item["UpdateInstanceName"];
                        foreach (var update in htInstanceNames)
                        {
                            PIInstanceNameCondition instanceNameCondition = new PIInstanceNameCondition() { Value = update.Key };
                            PIComponentIDCondition projectCondition = new PIComponentIDCondition() { Value = item["ID"].ToString() };
                            PIAndCondition andCondition = new PIAndCondition();
                            andCondition.Conditions.Add(instanceNameCondition);
                            andCondition.Conditions.Add(projectCondition);

                            Dictionary<string, object> updateItems = new Dictionary<string, object>();
                            updateItems.Add("InstanceName", update.Value);

                            StringBuilder sql = new StringBuilder();
                            // editUpdateSQL fills the StringBuilder through its ref parameter.
                            handlingPIOperator.editUpdateSQL(ref sql, "ProcessInstance", andCondition, updateItems);
                        }
                    }
                }
            }
			#endregion

			// Insert loop; like NewComponent, a parent must appear in the list before its children
			// for its ID to be found in the table.
			List<string> componentIDs = new List<string>();
			foreach (IDictionary<string, object> item in items)
			{
				string itemType = item["ItemType"] as string;
				
				bool isHighestLevelComponent = false;
                if (!item.ContainsKey("ParentPartsPath") || string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
                {
                    isHighestLevelComponent = true;
                }
                // In Reference format without conversion only top-level items are re-created;
                // sub-items keep their existing rows.
                if (!isHighestLevelComponent &&
                    !isUpdateFromDefaultToReference &&
                    FormatVersion.Equals(ComponentFormatVersion.Reference))
                {
                    continue;
                }

                // In conversion mode a sub-item whose ParentPartsPath is not the parent of its own
                // path is skipped, which leaves deeper descendants out; the compare is
                // case-sensitive.
                if (!isHighestLevelComponent && isUpdateFromDefaultToReference && item.ContainsKey("ParentPartsPath") && item["ParentPartsPath"] != null 
                    && string.Compare(item["ParentPartsPath"].ToString(), vSDDPath.GetParentPath(item["Path"].ToString())) != 0)
                {
                    continue;
                }

                if ("Component".Equals(itemType))
				{
                    // A direct child being converted is moved to its enclosing folder path,
                    // keeping its element name, and the new path must not be taken already.
                    if (isUpdateFromDefaultToReference && item.ContainsKey("ParentPartsPath") && item["ParentPartsPath"] != null &&
                        string.Compare(item["ParentPartsPath"].ToString(), vSDDPath.GetParentPath(item["Path"].ToString())) == 0)
                    {
                        string newPath = GetNewPath(isUpdateFromDefaultToReference, item);
                        // Throws PathDuplicateException listing every existing target at the new
                        // path.
                        CheckExistsSameNameParts(newPath);
                        // The new path is written into the item, so insertComponent and the ID
                        // table use it from here on.
                        item["Path"] = newPath;
                    }

                    if (isUpdateLastWriteTime)
					{
						item["LastWriteTime"] = now;
					}

					insertComponent(funcCreateComponent, item, htID);
					insertAttribute(handlingAttribute, item, htID, typeof(Fenvilin.VSDD.Components.Component).FullName);
                    insertTubeInfoFromAttribute(handlingTubeInfo, item, htID);
                    // Unlike NewComponent, the SEM update-time filter here uses the item's own
                    // Type.
                    string semModelType = item["Type"].ToString();
                    insertSemModelUpdateTime(item, semModelType, now);
                    componentIDs.Add(item["ID"] as string);
					// A component item never reaches the document branch below.
					continue;
				}

				if ("Document".Equals(itemType))
				{
					// With the shared flag on, a document's LastWriteTime is refreshed unless its
					// own flag is false, its title ends in .BMF (ignoring case) and its Type is
					// "12000"; such a file keeps its time. Without all three keys it is not
					// refreshed.
					if (item.ContainsKey("Title")
					 && item.ContainsKey("Type")
					 && item.ContainsKey("IsUpdateLastWriteTime"))
					{
						string documentTitle = item["Title"] as string;
						string documentType = item["Type"] as string;
						if ((bool)item["IsUpdateLastWriteTime"] ||
							!documentTitle.EndsWith(".BMF", StringComparison.InvariantCultureIgnoreCase) ||
							string.Compare(documentType, "12000", true) != 0)
						{
							if (isUpdateLastWriteTime)
							{
								item["LastWriteTime"] = now;
							}
						}
					}
					// Documents of a moved child follow it: the new path joins the document's
					// folder path, its parent's name and its own element name.
					if (isUpdateFromDefaultToReference && item.ContainsKey("Path")
					 && captionParentNames.Contains(vSDDPath.GetName(vSDDPath.GetParentPath(item["Path"].ToString()))))
					{
						item["Path"] = vSDDPath.Combine(vSDDPath.Combine(vSDDPath.GetParentFolderPath(item["Path"].ToString()), vSDDPath.GetName(vSDDPath.GetParentPath(item["Path"].ToString()))), vSDDPath.GetElementName(item["Path"].ToString()));
					}
					// insertDocument writes nothing when the parent path has no ID in the table.
					insertDocument(handlingDocument, item, htID);
					continue;
				}
			}

            // Vault file paths of referenced components, collected without duplicates ignoring
            // case, for the SEM GUID change at the end.
            List<string> semFilePaths = new List<string>();
			ComSemModelUpdateTime comSemModelUpdateTime = null;

			foreach (IDictionary<string, object> item in items)
			{
				string itemType = item["ItemType"] as string;
				if ("Component".Equals(itemType))
				{
					// In Reference format each component's stored Name must equal the item's
					// Title; the last row read wins, and no row leaves an empty name, which fails
					// unless Title is empty.
					if (FormatVersion.Equals(ComponentFormatVersion.Reference))
					{
						string itemId = item["ID"].ToString();
						string itemTitle = item["Title"].ToString();
						string programTitle = string.Empty;
						// The ID is wrapped in single quotes with embedded quotes doubled before
						// it is passed as a list literal.
						using (VSDDDataReader dataReader = handlingComponent.GetComponentTitles("'" + itemId.Replace("'", "''") + "'"))
						{
							while (dataReader.Read())
							{
								programTitle = dataReader.GetString("Name");
							}
						}

						if (!itemTitle.Equals(programTitle))
						{
							log.Error("Saving component is failed because reference parts name is not unique");
							throw new ApplicationException("Component Name must be unique.");
						}

						// Rows written above stay in place if this check throws; the reference
						// itself is registered only when Number > 0 and ParentPartsPath is set.
						insertComponentReference(item);

						string vaultFilePath = FuncData.VaultOperator.GetVaultFilePath((string)item["Path"]);
						if (!string.IsNullOrEmpty(vaultFilePath) && !semFilePaths.Contains(vaultFilePath, StringComparer.OrdinalIgnoreCase))
						{
							semFilePaths.Add(vaultFilePath);
						}
					}
				}
				
				if ("ProgramDocument".Equals(item["ItemType"] as string))
				{
					insertProgramDocument(item);
				}

				// DeleteNotExistsProgram runs once for each component item, after its program
				// update times are written.
				if ("component".Equals(item["ItemType"] as string, StringComparison.OrdinalIgnoreCase))
				{
					updateProgramUpdateTime(item, type, now, comSemModelUpdateTime);
					FuncData.DBManager.GetServerHandlingSemModelUpdateTime().DeleteNotExistsProgram();
				}
			}

			if (semFilePaths.Count > 0)
			{
				// A false result from ChangeSemSameGuid ends the save with an exception naming the
				// target path; rows and files written above stay in place.
				if (!SEMHandlerWrapper.ChangeSemSameGuid(semFilePaths))
				{
					throw new Exception(string.Format("Failed to [vSDDChangeSemGuid.ChangeSemSameGuid]. FullPath:{0}", path));
				}
			}

            // 見積用CSVファイルを出力する
            ComEstimateCsv comEstimateCsv = new ComEstimateCsv(FuncData, true);
            // Receives only the component IDs inserted in this save, under their new IDs.
            comEstimateCsv.OutputEstimateCsvAsynchronous(null, null, null, appicationName, componentIDs);

			//フォルダを作成
			CreateEmptyVaultFolder(path);

			return true;
        }

        /// <summary>
        /// 書き込み先パス(path)の親(フォルダまたは部品)を取得します
        /// </summary>
        /// <param name="dbFolder">IDbFolderオブジェクト</param>
        /// <param name="dbComponent">IDbComponentオブジェクト</param>
        /// <param name="path">部品情報の書き込み先パス</param>
        /// <param name="isToComponent">登録部品が部品の下に部品かどうか</param>
        /// <param name="isUpdate">true=更新、false=新規作成</param>
        /// <returns>親(フォルダ、または部品)のパス</returns>
        private string getParentID(IDbFolder dbFolder, IDbComponent dbComponent, string path, bool isUpdate, out bool isToComponent)
        {
            // isToComponent ends true whenever no parent ID is found, including after
            // ObjectNotFoundException, and false when one is found or the root is used.
            isToComponent = true;
            string parentID = null;
            string parentPath = vSDDPath.GetParentPath(path);
            string parenetFolderPath = vSDDPath.GetParentFolderPath(path);
            try
            {
                // Equal parent and folder paths, compared ignoring case, mean the target sits
                // directly in a folder; otherwise its parent is a component.
                if (string.Compare(parentPath, parenetFolderPath, true) == 0)
                {
                    //登録先がフォルダの場合
                    if (string.IsNullOrEmpty(parenetFolderPath))
                    {
                        //ルートフォルダ("\"の場合)
                        parentID = IdUtil.RootFolderId;
                        isToComponent = false;
                    }
                    else
                    {
                        //"\"以下のフォルダの場合
                        parentID = dbFolder.FindFolderId(parenetFolderPath);
                        isToComponent = string.IsNullOrEmpty(parentID) ? true : false;
                    }
                }
                else
                {
                    //登録先が部品の場合
                    parentID = dbComponent.FindComponentId(parentPath);
                    // The parent component is looked up by its path; an empty result leaves
                    // isToComponent true.
                    isToComponent = string.IsNullOrEmpty(parentID) ? true : false;
                }
            }
            catch (ObjectNotFoundException e)
            {
                //ここに来るのはAPIから、dotnetのファイル保存などを使用して「\abc\def\」で保存する場合
                //スナップショットからの新規登録でも同様にここを通る
                //新しく作られるフォルダは網羅できないので、保管場所へのバックアップ登録はできない
                log.Error(e.Message);
                // The exception is swallowed, so the caller receives a null ID and only the save
                // mode decides what follows.
                parentID = null;
            }

            // A new save fails when no parent ID was resolved; an update carries on with a null
            // parent ID.
            if (isToComponent && !isUpdate)
            {
                log.Error("Only update is available for sub components");
                throw new CanNotCommitException(this,"Only update is available for sub components", null);
            }

			return parentID;
        }

        /// <summary>
        /// 登録情報に部品追加要求を行います。
        /// </summary>
        /// <param name="funcCreateComponent">FuncCreateComponentオブジェクト</param>
        /// <param name="item">ペイロード情報</param>
        /// <param name="htID">パス、部品IDを保持するHastTable</param>
        private void insertComponent(FuncCreateComponent funcCreateComponent, IDictionary<string, object> item, Hashtable htID)
        {
            // Path and ID are read as strings; a missing Path only fails at the null check below.
            string itemPath = item["Path"] as string;
            string itemID = item["ID"] as string;

            string itemParentPath = vSDDPath.GetParentPath(itemPath);

            if (itemPath == null)
            {
                throw new ArgumentNullException("itemPath", "itemPath is null");
            }

            string elementParentFolder = vSDDPath.GetParentFolderPath(itemPath);

            string itemParentID = null;

            // Only in Default format does a nested component attach to its enclosing component; a
            // top component, or any component in Reference format, attaches to its folder.
            if (vSDDPath.IsTopComponent(itemPath) == false && FormatVersion.Equals(ComponentFormatVersion.Default))
            {
                itemParentID = htID[itemParentPath] as string;
            }
            else
            {
                itemParentID = htID[elementParentFolder] as string;
                // A folder not yet in the table is resolved once through ComCheckExisting and
                // cached, so later items in the same folder skip the lookup.
                if (string.IsNullOrEmpty(itemParentID))
                {
                    //一括登録で書き込み先が同じだが部品を区切りスナップショットを作成したケースの登録で通る
                    ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
                    string apath = null;
                    comCheckExisting.CheckExisting(null, "Folder",null,elementParentFolder, out itemParentID,out apath);
                    htID[elementParentFolder] = itemParentID;
                }
            }

            // The item's ID is offered to CreateComponentInternal, and whatever ID it returns
            // replaces item["ID"] and is mapped to the item's path for the attribute, tube and
            // document inserts that follow.
            string newComponentID = funcCreateComponent.CreateComponentInternal(itemParentID, itemID, item, true);
            item["ID"] = newComponentID;

            htID[itemPath] = newComponentID;
        }

        /// <summary>
        /// データベースへドキュメント情報を登録します。
        /// </summary>
        /// <param name="dbDocument">IDbDocumentオブジェクト</param>
        /// <param name="item">ペイロード情報</param>
        /// <param name="htID">パス/部品IDを保持するHashtable</param>
        private void insertDocument(IDbDocument dbDocument, IDictionary<string, object> item, Hashtable htID)
        {
            // A fresh document ID is generated on every insert, so a re-saved document never keeps
            // its earlier ID.
            string documentId = ComponentsUtil.CreateDocumentId();
            string itemPath = item["Path"] as string;
            string itemTitle = item["Title"] as string;
            string itemType = item["Type"] as string;
            string itemParentPath = vSDDPath.GetParentPath(itemPath);
            // The owner is whatever ID the table holds for the document's parent path; with none,
            // nothing is written to the database or the vault.
            string parentId = htID[itemParentPath] as string;
            if (string.IsNullOrEmpty(parentId))
            {
                // 親がなければドキュメント登録ない
                return;
            }

            // CreationTime and LastWriteTime are stored as their ToString text, so their format
            // follows the current culture.
            Hashtable htItem = new Hashtable()
                {
                    {"@documentId", documentId},
                    {"@ownerId", parentId},
                    {"@name", itemTitle},
                    {"@type", itemType},
                    {"@comment", item["Comment"]},
                    {"@creationTime", item["CreationTime"].ToString()},
                    {"@lastWriteTime", item["LastWriteTime"].ToString()},
                };

            dbDocument.Insert(htItem);
            // The new ID goes back into the item and the table, so a later item under this
            // document's path could resolve it.
            item["ID"] = documentId;
            htID[itemPath] = documentId;

            ComAddDocIconFlg comAddDocIconFlg = new ComAddDocIconFlg(FuncData);
            // Marks the owner's icon flag for this document type.
            comAddDocIconFlg.AddDocIconFlg(parentId, (string)item["Type"]);

            VaultOperator vo = FuncData.VaultOperator;
            string file = null;
            // A TempFilePath, such as the vault copy made in UpdateComponent, wins; FilePath is
            // used only when it is absent or empty.
            if (item.ContainsKey("TempFilePath"))
            {
            	file = item["TempFilePath"] as string;
            }
            if (string.IsNullOrEmpty(file))
            {
                file = item["FilePath"] as string;
            }
            // The SEM wait setting is passed to the vault operator before AddFile uses it.
            vo.WaitToReadSEM = waitToReadSEM;
            // The file is stored under the folder of the owner, the owner path, the title and the
            // type.
            vo.AddFile(vSDDPath.GetParentFolderPath(itemParentPath), itemParentPath, itemTitle, itemType, file);
        }

        /// <summary>
        /// データベースへ属性情報を登録します。
        /// </summary>
        /// <param name="dbAttribute">IDbAttributeオブジェクト</param>
        /// <param name="item">ペイロード情報</param>
        /// <param name="htID">パス(ドキュメント含む)/部品IDを保持するHashtable</param>
        private void insertAttribute(IDbAttribute dbAttribute, IDictionary<string, object> item, Hashtable htID, string schemaName)
        {
            // 登録用HashTable
            // アトリビュート格納先のオーナーID(部品IDまたはドキュメントID)を取得
            Hashtable htItem = new Hashtable();

            string itemPath = item["Path"] as string;
            // The owner ID comes from the table by the item's path, so this must run after
            // insertComponent has mapped that path.
            string ownerId = htID[itemPath] as string;

            // 属性取得
            IDictionary<string, vSDDAttribute> attributeInfo = item["Attributes"] as IDictionary<string, vSDDAttribute>;

            // Tube attribute names are left out here because InsertTubeInfoFromAttribute stores
            // them in their own table.
            foreach (string attributeName in attributeInfo.Keys)
            {
                if (!ComponentsConst.AttributeNamesForTube.Contains(attributeName))
                {
                    // One parameter table is cleared and refilled for each attribute row.
                    htItem.Clear();
                    htItem.Add("@ownerId", ownerId);
                    htItem.Add("@value", attributeInfo[attributeName].Value);
                    htItem.Add("@schemaName", schemaName);
                    htItem.Add("@attributeName", attributeName);
                    // Each attribute must insert exactly one row; any other count ends the save
                    // with the owner, name and value in the message.
                    if (dbAttribute.CreateAttributeInternalInsert(htItem) != 1)
                    {
                        //例外発報
                        throw new ApplicationException("CreateAttribute ERROR OwnerID:" + ownerId + " AttributeName:" + attributeName + " AttributeValue:" + attributeInfo[attributeName].Value);
                    }
                }
            }
        }

        /// <summary>
        /// データベースへチューブ情報を登録します。
        /// </summary>
        /// <param name="dbTubeInfo">IDbTubeInfoオブジェクト</param>
        /// <param name="item">ペイロード情報</param>
        /// <param name="htID">パス(ドキュメント含む)/部品IDを保持するHashtable</param>
        private void insertTubeInfoFromAttribute(IDbTubeInfo dbTubeInfo, IDictionary<string, object> item, Hashtable htID)
        {
            string itemPath = item["Path"] as string;
            // The component ID comes from the table, so this runs after insertComponent.
            string componentId = htID[itemPath] as string;

            IDictionary<string, vSDDAttribute> attributes = item["Attributes"] as IDictionary<string, vSDDAttribute>;
            InsertTubeInfoFromAttribute(dbTubeInfo, attributes, componentId);
        }

		/// <summary>
		/// Writes one tube row from component attributes; it writes nothing when PipeType is
		/// missing or is not an integer, for example a PipeType of "abc".
		/// </summary>
		public void InsertTubeInfoFromAttribute(IDbTubeInfo dbTubeInfo, IDictionary<string, vSDDAttribute> attributes, string componentId)
		{
			Dictionary<string, object> htItem = new Dictionary<string, object>();
			htItem.Add("@ComponentID", componentId);

			if (attributes.ContainsKey("PipeType"))
			{
				string tempValue = attributes["PipeType"].Value;
				Int32 intValue = 0;
				if (Int32.TryParse(tempValue, out intValue))
				{
					htItem.Add("@PipeType", intValue);
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}

			// Every optional column starts as DBNull, so an absent or unparsable attribute is
			// stored as NULL rather than a default number.
			htItem.Add("@PipeLength", DBNull.Value);
			htItem.Add("@PipeWidth", DBNull.Value);
			htItem.Add("@PipeHeight", DBNull.Value);
			htItem.Add("@PipeR1", DBNull.Value);
			htItem.Add("@PipeR2", DBNull.Value);
			htItem.Add("@CadType", DBNull.Value);
			htItem.Add("@IsInner", DBNull.Value);
			htItem.Add("@IsAttribute", DBNull.Value);
			htItem.Add("@UseAttribute", DBNull.Value);
			htItem.Add("@EnableRotate", DBNull.Value);
			htItem.Add("@EnableFlip", DBNull.Value);
			htItem.Add("@IsSeamLine", DBNull.Value);

			// Sizes are parsed with the invariant culture and NumberStyles.Number, so "1,234.5"
			// gives 1234.5 whatever the server culture.
			if (attributes.ContainsKey("PipeLength"))
			{
				string tempValue = attributes["PipeLength"].Value;
				Double dbValue = 0;
				if (Double.TryParse(tempValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dbValue))
				{
					htItem["@PipeLength"] = dbValue;
				}
			}
			if (attributes.ContainsKey("PipeWidth"))
			{
				string tempValue = attributes["PipeWidth"].Value;
				Double dbValue = 0;
				if (Double.TryParse(tempValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dbValue))
				{
					htItem["@PipeWidth"] = dbValue;
				}
			}
			if (attributes.ContainsKey("PipeHeight"))
			{
				string tempValue = attributes["PipeHeight"].Value;
				Double dbValue = 0;
				if (Double.TryParse(tempValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dbValue))
				{
					htItem["@PipeHeight"] = dbValue;
				}
			}
			if (attributes.ContainsKey("PipeR1"))
			{
				string tempValue = attributes["PipeR1"].Value;
				Double dbValue = 0;
				if (Double.TryParse(tempValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dbValue))
				{
					htItem["@PipeR1"] = dbValue;
				}
			}
			if (attributes.ContainsKey("PipeR2"))
			{
				string tempValue = attributes["PipeR2"].Value;
				Double dbValue = 0;
				if (Double.TryParse(tempValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dbValue))
				{
					htItem["@PipeR2"] = dbValue;
				}
			}

			// CadType is parsed as an integer in the current culture; failure leaves NULL.
			if (attributes.ContainsKey("CadType"))
			{
				string tempValue = attributes["CadType"].Value;
				Int32 intValue = 0;
				if (Int32.TryParse(tempValue, out intValue))
				{
					htItem["@CadType"] = intValue;
				}
			}
			// Flags accept true or false in any case and store 1 or 0; otherwise a byte text such
			// as "1" or "255" is stored as that byte, and anything else, such as "-1", leaves
			// NULL.
			if (attributes.ContainsKey("IsInner"))
			{
				string tempValue = attributes["IsInner"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@IsInner"] = 1;
					}
					else
					{
						htItem["@IsInner"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@IsInner"] = byteValue;
					}
				}
			}
			// IsAttribute follows the same flag rule as IsInner.
			if (attributes.ContainsKey("IsAttribute"))
			{
				string tempValue = attributes["IsAttribute"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@IsAttribute"] = 1;
					}
					else
					{
						htItem["@IsAttribute"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@IsAttribute"] = byteValue;
					}
				}
			}
			// UseAttribute follows the same flag rule as IsInner.
			if (attributes.ContainsKey("UseAttribute"))
			{
				string tempValue = attributes["UseAttribute"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@UseAttribute"] = 1;
					}
					else
					{
						htItem["@UseAttribute"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@UseAttribute"] = byteValue;
					}
				}
			}
			// EnableRotate follows the same flag rule as IsInner.
			if (attributes.ContainsKey("EnableRotate"))
			{
				string tempValue = attributes["EnableRotate"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@EnableRotate"] = 1;
					}
					else
					{
						htItem["@EnableRotate"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@EnableRotate"] = byteValue;
					}
				}
			}
			// EnableFlip follows the same flag rule as IsInner.
			if (attributes.ContainsKey("EnableFlip"))
			{
				string tempValue = attributes["EnableFlip"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@EnableFlip"] = 1;
					}
					else
					{
						htItem["@EnableFlip"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@EnableFlip"] = byteValue;
					}
				}
			}
			// IsSeamLine follows the same flag rule as IsInner.
			if (attributes.ContainsKey("IsSeamLine"))
			{
				string tempValue = attributes["IsSeamLine"].Value;
				Boolean boolValue = false;
				if (Boolean.TryParse(tempValue, out boolValue))
				{
					if (boolValue)
					{
						htItem["@IsSeamLine"] = 1;
					}
					else
					{
						htItem["@IsSeamLine"] = 0;
					}
				}
				else
				{
					byte byteValue = 0;
					if (Byte.TryParse(tempValue, out byteValue))
					{
						htItem["@IsSeamLine"] = byteValue;
					}
				}
			}

			// The insert must report exactly one row; any other count throws with the component
			// ID.
			if (dbTubeInfo.Insert(htItem) != 1)
			{
				throw new ApplicationException("insertTubeInfoFromAttribute ERROR componentId:" + componentId);
			}
		}

        /// <summary>
        /// DBから処理無効フラグを見て、表示メッセージを設定する
        /// </summary>
        /// <param name="dbComponent">IDbComponentオブジェクト</param>
        /// <param name="items">部品情報</param>
        private void setComponentDisableProcessing(IDbComponent dbComponent, IList<IDictionary<string, object>> items)
        {
            // Only component items lacking DisableProcessing are filled, so a value sent by the
            // client is kept.
            foreach (IDictionary<string, object> item in items)
            {
                string itemType = item["ItemType"] as string;
                if ("Component".Equals(itemType))
                {
                    // 部品の場合
                    if (!item.ContainsKey("DisableProcessing"))
                    {
                        // Stays "0" when the query returns no row; otherwise the first row's
                        // integer is stored as text.
                        string disableProcessing = "0";
                        using (VSDDDataReader reader = dbComponent.SelectDisableProcessing(Fenvilin.VSDD.Components.Component.GetRealId((string)item["ID"])))
                        {
                            while (reader.Read())
                            {
                                disableProcessing = reader.GetInt32("DisableProcessing").ToString();
                                break;
                            }
                        }
                        item["DisableProcessing"] = disableProcessing;
                    }
                }
            }
        }

		/// <summary>
		/// Chooses Default or Reference handling in both save methods, insertComponent and
		/// insertComponentReference; it must be set before a save.
		/// </summary>
		public ComponentFormatVersion FormatVersion { get; set; }

		/// <summary>
		/// Number defaults to 0 and a non-numeric value also leaves 0, which prevents registration.
		/// </summary>
		private void insertComponentReference(IDictionary<string, object> item)
		{
			int number = 0;
			if (item.ContainsKey("Number"))
			{
				Int32.TryParse(item["Number"].ToString(), out number);
			}

			string parentPath = null;
			if (item.ContainsKey("ParentPartsPath"))
			{
				parentPath = item["ParentPartsPath"].ToString();
			}

			string path = null;
			if (item.ContainsKey("Path"))
			{
				path = item["Path"].ToString();
			}

			log.InfoFormat("Judgement to Regist Reference In SaveComponent. ItemType:{0} Path:{1} FormatVersion:{2} Number:{3} ParentPartsPath:{4} ",
				item["ItemType"], path, this.FormatVersion, number, parentPath);
			// Registration needs all of: a Component item, a non-empty ParentPartsPath, Number > 0
			// and Reference format; otherwise only the Not Regist trace is logged.
			if ("Component".Equals(item["ItemType"]) 
				&& !string.IsNullOrEmpty(parentPath) 
				&& number > 0 
				&& FormatVersion == ComponentFormatVersion.Reference)
			{
				log.Info("Judgement to Regist Reference In SaveComponent. Result: [Regist] ");
				string parentID = null;
				try
				{
					ComCheckExisting checkExisting = new ComCheckExisting(FuncData);
					// A missing or empty ID throws ArgumentException, which the catches below let
					// through.
					if (!item.ContainsKey("ID")
						|| item["ID"] == null
						|| string.IsNullOrEmpty(item["ID"].ToString()))
					{
						string message = "The ID is Empty.";
						log.Error(message);
						throw new ArgumentException(message);
					}
					string id = Fenvilin.VSDD.Components.Component.GetRealId(item["ID"] as string);
					string oid, oPath;
					// The referenced component must already exist by its real ID, otherwise
					// ArgumentException.
					if (!checkExisting.CheckExisting(null, "Component", id, null, out oid, out oPath))
					{
						string message = string.Format("The ID is not registerd. ID:{0}", id);
						log.Error(message);
						throw new ArgumentException(message);
					}

					// The parent component's ID is looked up by path and becomes the owner of the
					// reference.
					checkExisting.CheckExisting(null, "Component", null, parentPath, out parentID, out oPath);

					FuncRegistComponentReference funcRegistComponentReference = new FuncRegistComponentReference(FuncData);
					funcRegistComponentReference.RegistComponentReference(null, parentID, id, number);
				}
				catch (OleDbException ex)
				{
					// A key conflict means the pair is already registered, so its number is
					// updated instead; any other OLE DB error is rethrown.
					if (ex.ErrorCode == ComponentsConst.OLE_ERROR_KEY_CONFLICT)
					{
						FuncUpdateComponentReference funcUpdateComponentReference = new FuncUpdateComponentReference(FuncData);
						funcUpdateComponentReference.UpdateComponentReference(null, parentID, Fenvilin.VSDD.Components.Component.GetRealId(item["ID"] as string), number);
					}
					else
					{
						throw;
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					// The same conflict handling for SQL Server, matched on the error number.
					if (ex.Number == ComponentsConst.SQL_ERROR_KEY_CONFLICT2)
					{
						FuncUpdateComponentReference funcUpdateComponentReference = new FuncUpdateComponentReference(FuncData);
						funcUpdateComponentReference.UpdateComponentReference(null, parentID, Fenvilin.VSDD.Components.Component.GetRealId(item["ID"] as string), number);
					}
					else
					{
						throw;
					}
				}
			}
            else
            {
                log.Info("Judgement to Regist Reference In SaveComponent. Result: [Not Regist] ");
            }
		}

		/// <summary>
		/// Builds a minimal item so external callers go through the same checks; with no Path the
		/// trace logs an empty path, and FormatVersion must be Reference for anything to be
		/// written.
		/// </summary>
		public void InsertComponentReference(
			string id, string parentPartsPath, int number)
		{
			IDictionary<string, object> item = new Dictionary<string, object>();
			item.Add("Number", number);
			item.Add("ParentPartsPath", parentPartsPath);
			item.Add("ItemType", "Component");
			item.Add("ID", id);
			insertComponentReference(item);
		}

        /// <summary>
        /// Write-only; the value is read by insertDocument and updateProgramUpdateTime.
        /// </summary>
        public bool WaitToReadSEM
        {
            set
            {
                this.waitToReadSEM = value;
            }
        }

        /// <summary>
        /// Defaults to true, which selects the immediate SEM update-time call and is passed to the
        /// vault operator on every document add.
        /// </summary>
        private bool waitToReadSEM = true; 

        private void insertProgramDocument(IDictionary<string, object> item)
        {
            // The item's ID is cleared before the item is captured by the queued call below.
            item["ID"] = string.Empty;

            // Nine arguments matching the nine types below; the context and the fifth string are
            // null, and ProgramKeys is built from the item now, at queue time.
            Object[] Parameters =
            {
                null,
                new ProgramKeys(item), 
                item["FileName"].ToString(),
                item["FileTypeNo"].ToString(),
                null, 
                item["FilePath"].ToString(),
                FuncData.CalledServerName,
                FuncData.UserName,
                FuncData.ApplicationName
            };
            Type[] types = new Type[]{
                 typeof( CommandContext ),
                 typeof( ProgramKeys ),
                 typeof( String ),
                 typeof( String ),
                 typeof( String ),
                 typeof( String ),
                 typeof(String),
                 typeof(String),
                 typeof(String)
            };

            // UploadProgramDocumentByKeys on FuncUploadProgramDocumentByKeys is queued on the
            // after-work list, so the upload runs after this save and not during it.
            FuncData.AfterWorkMethodList.Add(
                typeof(FuncUploadProgramDocumentByKeys),
                "UploadProgramDocumentByKeys",
                Parameters,
                types);
        }

        /// <summary>
        /// Throws through FuncCheckSameNameInOtherFolder, with a null context, when its rule is
        /// broken.
        /// </summary>
        private void CheckSameNameInOtherFolder(IList<IDictionary<string, object>> items)
        {
            FuncCheckSameNameInOtherFolder funcCheckSameNameInOtherFolder = new FuncCheckSameNameInOtherFolder(this.FuncData);
            funcCheckSameNameInOtherFolder.CheckSameNameInOtherFolder(null, items);
        }

        private void CheckExistsSameNameParts(string newPath)
        {
            {
                FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
                // Any update target found for the new path under "ComponentVerify" counts as a
                // clash.
                IList<IEntityKey> trgetList = funcLoadUpdateTarget.LoadUpdateTarget(null, "ComponentVerify", new EntityKey(null, newPath), (IEntityKey)null, false, false);
                if (trgetList != null && trgetList.Count > 0)
                {
                    PathDuplicateListBuilder listBuilder = new PathDuplicateListBuilder();
                    foreach (IEntityKey path in trgetList)
                    {
                        listBuilder.Add(newPath, path.Path);
                    }
                    // The exception lists the new path against each clashing path found.
                    throw new PathDuplicateException(listBuilder);
                }
            }
        }

        /// <summary>
        /// With the flag set, the item moves to its enclosing folder path with the same element
        /// name; otherwise its path is returned unchanged.
        /// </summary>
        private string GetNewPath(bool isUpdateFromDefaultToReference , IDictionary<string, object> item)
        {
            string itemPath = item["Path"].ToString();
            if (isUpdateFromDefaultToReference)
            {
                return vSDDPath.Combine(vSDDPath.GetParentFolderPath(itemPath), vSDDPath.GetElementName(itemPath));
            }
            return itemPath;
        }

        /// <summary>
        /// Called last in both saves, after all items have been inserted.
        /// </summary>
        private void CreateEmptyVaultFolder(string elementPath)
        {
        	FuncData.VaultOperator.CreateEmptyFolder(elementPath);
        }
        
    	/// <summary>
    	/// Writes SEM FlatLayout and MergedUnfold times only for SEM, SM or TUBESEM types and only
    	/// when all six Sem keys and ID are present; a wrongly typed value makes the casts throw.
    	/// </summary>
    	private void insertSemModelUpdateTime(IDictionary<string, object> item, string type, DateTime updatetime)
        {
            if (!isTypeToSaveInSemModelUpdateTime(type))
            {
                return;
            }

            if (item == null || 
                !item.ContainsKey("ID") ||
                !item.ContainsKey("IsExistSemMergedUnfold") ||
                !item.ContainsKey("IsChangedSemMergedUnfold") ||
                !item.ContainsKey("SemMergedUnfoldUpdateTime") ||
                !item.ContainsKey("IsExistSemFlatLayout") ||
                !item.ContainsKey("IsChangedSemFlatLayout") ||
                !item.ContainsKey("SemFlatLayoutUpdateTime"))
            {
                return;
            }

            string id = item["ID"] as string;
            
            bool isExistMergedUnf = (bool)item["IsExistSemMergedUnfold"];
            bool isChangedMergedUnf = (bool)item["IsChangedSemMergedUnfold"];
            DateTime updateMergedUnf = (DateTime)item["SemMergedUnfoldUpdateTime"];

            bool isExistFlatLayout = (bool)item["IsExistSemFlatLayout"];
            bool isChangedFlatLayout = (bool)item["IsChangedSemFlatLayout"];
            DateTime updateFlatLayout = (DateTime)item["SemFlatLayoutUpdateTime"];

            // For each model: absent gives DateTime.MinValue, present and changed gives this
            // save's time, present and unchanged keeps the item's time, which UpdateComponent may
            // have loaded from the database.
            if (isExistMergedUnf)
            {
                if (isChangedMergedUnf)
                {
                    updateMergedUnf = updatetime;
                }
            }
            else
            {
                updateMergedUnf = DateTime.MinValue;
            }

            if (isExistFlatLayout)
            {
                if (isChangedFlatLayout)
                {
                    updateFlatLayout = updatetime;
                }
            }
            else
            {
                updateFlatLayout = DateTime.MinValue;
            }

            // With both times at DateTime.MinValue no row is written; for example a SEM with no
            // merged unfold and no flat layout leaves no entry.
            if (updateFlatLayout.Equals(DateTime.MinValue) && updateMergedUnf.Equals(DateTime.MinValue))
            {
                return;
            }

            FuncData.DBManager.GetServerHandlingSemModelUpdateTime().Insert(id, updateFlatLayout, updateMergedUnf);
        }
        
        private void loadSemMoldeUpdateTime(string componentId, string itemType, IDictionary<string,object> items)
        {
            // Only component items are read, ignoring case; a null result from SelectAll leaves
            // the item unchanged.
            if (string.Compare(itemType, "component", true) == 0)
            {
                Dictionary<string, DateTime> updatetimes = FuncData.DBManager.GetServerHandlingSemModelUpdateTime().SelectAll(componentId);
                if (updatetimes != null)
                {
                    DateTime updatetime;
                    // A stored DateTime.MinValue is treated as no time and is not copied.
                    if (updatetimes.TryGetValue("FlatLayout", out updatetime) && !DateTime.Compare(updatetime, DateTime.MinValue).Equals(0))
                    {
                        items["SemFlatLayoutUpdateTime"] = updatetime;
                    }

                    if (updatetimes.TryGetValue("MergedUnfold", out updatetime) && !DateTime.Compare(updatetime, DateTime.MinValue).Equals(0))
                    {
                        items["SemMergedUnfoldUpdateTime"] = updatetime;
                    }
                }
            }
        }

        private void updateProgramUpdateTime(IDictionary<string, object> item, string type, DateTime updateTime, ComSemModelUpdateTime comSemModelUpdateTime)
        {
            // A null item or an empty type throws before any work, even for items that would be
            // skipped.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            
            // Only component items that carry ProgramUpdateTimes are written, compared ignoring
            // case.
            if ("component".Equals(item["ItemType"] as string, StringComparison.OrdinalIgnoreCase) && item.ContainsKey("ProgramUpdateTimes"))
            {
                if (comSemModelUpdateTime == null)
                {
                    comSemModelUpdateTime = new ComSemModelUpdateTime(FuncData);
                }

                // waitToReadSEM selects the immediate call or its after-work form.
                if (waitToReadSEM)
                {
                    //リトライ不可
                    comSemModelUpdateTime.UpdateSemModelUpdateTimeProgram(item, type, updateTime);
                }
                else
                {
                    //リトライ可
                    comSemModelUpdateTime.UpdateSemModelUpdateTimeProgramAfterWork(item, type, updateTime);
                }
            }
        }

        private bool isTypeToSaveInSemModelUpdateTime(string type)
        {
            // Compared ignoring case, so "sem", "Sm" or "TubeSem" also qualify.
            if (string.Compare(type, "SEM", true) == 0 || string.Compare(type, "SM", true) == 0 || string.Compare(type, "TUBESEM", true)==0)
            {
                return true;
            }

            return false;
        }
    }
}
