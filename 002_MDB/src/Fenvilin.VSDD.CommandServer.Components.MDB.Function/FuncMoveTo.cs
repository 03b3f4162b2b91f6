/*
 * Moves a component or a folder to a new parent folder, including into and out of the RECYCLER
 * tree. The public MoveTo resolves the source key's missing handle or path, checks related parts,
 * verifies the target through FuncLoadUpdateTarget, and then sends components to MoveComponentTo
 * and folders to MoveFolderTo. Both paths end in MoveComponentInternal or MoveFolderInternal,
 * which update the database through IDbMoveTo, move the vault element with VaultOperator and
 * refresh the parents' last-write times. Moving a folder onto an existing folder of the same name
 * merges the two trees in MoveFolderTop. The only instance state is the cached setting read by
 * BDuplicatedNameCheckSettingAllow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/// <summary>
	/// Each instance wraps one DataStore.FuncData. The sub-operations it calls (FuncRelatedPart,
	/// FuncCreateFolder, ComDeleteComponentInternal and others) are built on demand from that same
	/// FuncData.
	/// </summary>
	public class FuncMoveTo : BaseFunction {
		/// <summary>
		/// Set once BDuplicatedNameCheckSettingAllow has tried to load the setting. After that, the
		/// method returns uniquePartsSetting without reloading it, for the life of this instance.
		/// </summary>
		private bool	isLoadSetting	= false;
		private bool	uniquePartsSetting	= false;
		/// <summary>
		/// Writes debug traces of the folder-move decisions and the error raised when the
		/// name-uniqueness setting cannot be loaded.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="funcData">data for function</param>
		public FuncMoveTo(DataStore.FuncData funcData) : base(funcData) {
		}

		#region Interface method
		/// <summary>
		/// Move component and folder
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="sourceElementKey">Source Element Infomation</param>
		/// <param name="destinationParentKey">Destination Parent Folder Information</param>
		/// <param name="forces">Force</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void MoveTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool forces) {
			// Empty computer, user and application names are passed on to the lock checks and
			// deletes. This overload is marked Synchronized, so it holds the instance lock for the
			// whole move; the longer overload does not.
			MoveTo(commandContext, sourceElementKey, destinationParentKey, forces, string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// Move component and folder
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="sourceElementKey">Source Element Infomation</param>
		/// <param name="destinationParentKey">Destination Parent Folder Information</param>
		/// <param name="forces">Force</param>
		public void MoveTo(CommandContext commandContext, IEntityKey sourceElementKey, IEntityKey destinationParentKey, bool forces,
				string computerName, string userName, string applicationName) {
			if (sourceElementKey == null) {
				throw new ArgumentNullException("sourceElementKey");
			}
			if (destinationParentKey == null) {
				throw new ArgumentNullException("destinationParentKey");
			}

			// Only PathDuplicateException and ExistsSameNameInOtherFolderException are caught, and
			// both are rethrown, so every failure reaches the caller. The finally block only logs.
			try {
				IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
				IDbFolder dbFolder = DBManager.GetServerHandlingFolder();
				bool isComponent = false;

				// With no handle, the path is looked up as a folder first and then as a component,
				// so a folder wins when both match. If neither lookup finds an id, or the path is
				// also empty, the move fails with ApplicationException.
				if (string.IsNullOrEmpty(sourceElementKey.Handle)) {
					if (!string.IsNullOrEmpty(sourceElementKey.Path)) {
						sourceElementKey.Handle = dbFolder.FindFolderId(sourceElementKey.Path);
						if (string.IsNullOrEmpty(sourceElementKey.Handle)) {
							sourceElementKey.Handle = dbComponent.FindComponentId(EntityKey.Empty, sourceElementKey.Path);
							if (!string.IsNullOrEmpty(sourceElementKey.Handle)) {
								isComponent = true;
							} else {
								throw new ApplicationException("invalid argument sourceElementKey");
							}
						}
					} else {
						throw new ApplicationException("invalid argument sourceElementKey");
					}
				} else {
					// A caller-supplied handle is classified only by its last character: a handle
					// ending in 'c' is treated as a component, and anything else as a folder.
					isComponent = sourceElementKey.Handle[sourceElementKey.Handle.Length - 1] == 'c';
				}

				// The path is filled in here because the related-part check, the target path and
				// the RECYCLER tests below all read sourceElementKey.Path.
				if (string.IsNullOrEmpty(sourceElementKey.Path)) {
					if (!isComponent) {
						sourceElementKey.Path = dbFolder.FindFolderPath(sourceElementKey.Handle);
					} else {
						sourceElementKey.Path = dbComponent.FindComponentPath(sourceElementKey.Handle);
					}
				}
				//2013/03/08 check of move parts related to sub assy start ->
				FuncRelatedPart funcRelatedPart = new FuncRelatedPart(this.FuncData);
				// Collects the ids of parts related to the source, including those reached through
				// sub-assemblies. A null result skips the check. A non-empty result is also passed
				// to the verify call below as its last argument.
				List<string> relatedIDList = funcRelatedPart.GetRelatedIDwithSub(sourceElementKey.Handle);
				IList<IEntityKey> relatedPartKeys = new List<IEntityKey>();
				if (relatedIDList != null){
					foreach (string id in relatedIDList) {
						string path = this.DBManager.GetServerHandlingComponent().FindComponentPath(id);
						relatedPartKeys.Add(new EntityKey(id, path));
						// A related part that is not a top component blocks the move when
						// BDuplicatedNameCheckSettingAllow returns false, that is, when the loaded
						// setting is non-zero. The exception is thrown before anything has been
						// moved.
						if (!Fenvilin.VSDD.Commons.vSDDPath.IsTopComponent(path) &&
							!BDuplicatedNameCheckSettingAllow(commandContext)) {
							throw new System.ArgumentException("Parts related to sub component can not move.");
						}
					}
				}
				//2013/03/08 check of move parts related to sub assy end <-
				string targetPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(destinationParentKey.Path, Fenvilin.VSDD.Commons.vSDDPath.GetName(sourceElementKey.Path));
				
				// Verification is skipped when the destination lies in RECYCLER. The StartsWith
				// call ignores case and uses the current culture, so "recycler\X" also matches.
				// The target path is the destination path joined with the source's own name, for
				// example destination "A" and source "B\P" give "A\P".
				if(!destinationParentKey.Path.StartsWith("RECYCLER\\",true,null)){
					FuncLoadUpdateTarget funcLut = new FuncLoadUpdateTarget(this.FuncData);
					funcLut.LoadUpdateTarget(commandContext, 
						"ComponentVerify", new EntityKey(string.Empty, targetPath),
						sourceElementKey, /*forces*/true, relatedIDList != null && relatedIDList.Count > 0);
				
					// For an ASSY source, each non-ASSY sub-component is also verified, at the
					// source path's name placed under the new target path. Its related flag comes
					// from FuncRelatedPart.GetRelatedID for that sub-component alone.
					string type = vSDDPath.GetElementType(sourceElementKey.Path);
					if(!String.IsNullOrEmpty(type) &&
						String.Compare("ASSY",type,true) ==0){				
						foreach (IEntityKey key in this.FindSubComponents(sourceElementKey.Handle)) {
							string subTargetPath = vSDDPath.Combine(targetPath,
							                                        vSDDPath.GetElementName(key.Path));
							bool isRelatedPart =
								!String.IsNullOrEmpty(funcRelatedPart.GetRelatedID(key.Handle));
							funcLut.LoadUpdateTarget(commandContext, 
								"ComponentVerify", new EntityKey(string.Empty, subTargetPath),
								key, /*forces*/true, isRelatedPart);
						}
					}
				}
				// When restoring from RECYCLER, a source with no element type gets
				// GetErrorListInFolder, which loads update targets at the original locations.
				// Every source restored from RECYCLER, whatever its type, then has its referenced
				// component names checked against other folders.
				if(sourceElementKey.Path.StartsWith("RECYCLER\\",true,null)){
					if(String.IsNullOrEmpty(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(sourceElementKey.Path))){
						GetErrorListInFolder(commandContext,
						                     this.FuncData.CalledServerName,
						                     targetPath,
						                     sourceElementKey.Path);
					}
					//↓2016/10/14 Trushフォルダからコピー時他フォルダに同名部品チェック追加 start
					CheckSameNameInOtherFolder(sourceElementKey.Handle);
					//↑2016/10/14 Trushフォルダからコピー時他フォルダに同名部品チェック追加 end
				}
				// Related parts are handled only after the main component has moved, so any
				// failure in the main move leaves them untouched.
				if (isComponent) {
					this.MoveComponentTo(commandContext, sourceElementKey, destinationParentKey, forces, computerName, userName, applicationName);
					// M.E.Dの通常バージョンの挙動に合わせる・・・
					foreach (EntityKey relatedPartKey in relatedPartKeys) {
						// A top-level related part follows the main component. Into RECYCLER it
						// gets its own folder; out of RECYCLER it goes to the same destination and
						// its holder folder is deleted; otherwise it moves to the same
						// destination.
						string id = relatedPartKey.Handle;
						if (vSDDPath.IsTopComponent(relatedPartKey.Path)) {
							if (destinationParentKey.Path.StartsWith("RECYCLER\\", true, null)) {
								//move to recycler
								string	uuid = Guid.NewGuid().ToString();
								// Each related part sent to RECYCLER gets a new folder under
								// RECYCLER, named by a fresh GUID, and FuncCreateFolder returns
								// the folder's id through folderId.
								FuncCreateFolder	funcC = new FuncCreateFolder(this.FuncData);
								IEntityKey		rootkey = new EntityKey(null, "RECYCLER");
								string			folderId = string.Empty;
								funcC.CreateFolder(commandContext, rootkey, uuid, string.Empty, ref folderId);

								string destPath = dbComponent.FindComponentPath(id);
								// The part's current path is stored as the folder's "deletePath"
								// attribute, prefixed with a double separator, the computer name
								// and "\Components\", before the part is moved into the folder.
								destPath = @"\\" + computerName + @"\Components\" + destPath;
								string parent = DBManager.GetServerHandlingFolder().FindFolderPath(folderId);
								IEntityKey folderKey = new EntityKey(folderId, parent);

								// The attribute is written on the new folder's key, whose path was
								// read back from the id that FuncCreateFolder returned.
								FuncCreateAttribute funcCA = new FuncCreateAttribute(this.FuncData);
								funcCA.CreateAttribute(commandContext, folderKey, "Folder", "deletePath", destPath);

								// The related part moves into its GUID folder through
								// MoveComponentTo, which also sets its recycle-bin flag to 1.
								this.MoveComponentTo(commandContext, relatedPartKey, folderKey, forces, computerName, userName, applicationName);
							} else if (sourceElementKey.Path.StartsWith("RECYCLER\\", true, null)) {
								//move from recycler
								string tmpDstPath = vSDDPath.GetParentFolderPath(dbComponent.FindComponentPath(id));
								// The holder folder's id and path are read before the part moves
								// out, because the part's path is the only way to find that
								// folder.
								string tmpFolderId = dbFolder.FindFolderId(tmpDstPath);
								IEntityKey tmpFolder = destinationParentKey;
								// The related part goes to the same destination as the main
								// component. The holder folder it left is then deleted by id and
								// path.
								this.MoveComponentTo(commandContext, relatedPartKey, tmpFolder, forces, computerName, userName, applicationName);

								IEntityKey folderKey = new EntityKey(tmpFolderId, tmpDstPath);
								FuncDeleteFolder funcDeleteFolder = new FuncDeleteFolder(this.FuncData);
								funcDeleteFolder.DeleteFolder(commandContext, folderKey);
							} else {
								//move in same folder
								this.MoveComponentTo(commandContext, relatedPartKey, destinationParentKey, forces, computerName, userName, applicationName);
							}
						} else {
							//comment: subAssy
							string cId = sourceElementKey.Handle;
							// A related part that is not a top component does not move. Instead,
							// the related components of the main component are released by its id,
							// which is looked up from the path only if the handle is empty.
							if (string.IsNullOrEmpty(cId)) {
								cId = dbComponent.FindComponentId(EntityKey.Empty, sourceElementKey.Path, false);
							}
							if (!string.IsNullOrEmpty(cId)) {
								FuncReleaseRelatedComponentByTypeSDD funcRRP = new FuncReleaseRelatedComponentByTypeSDD(this.FuncData);
								funcRRP.ReleaseRelatedComponentByTypeSDDID(cId);
							}
						}
					}
				} else {
					// Everything not classified as a component above is moved as a folder.
					this.MoveFolderTo(commandContext, sourceElementKey, destinationParentKey, forces, computerName, userName, applicationName);
				}
			//handle the exceptions
			} catch (PathDuplicateException ex) {
				// Rethrowing the caught instance with "throw ex" restarts its stack trace at this
				// line. The next catch uses a bare throw, which keeps the original trace.
				throw ex;
			//2012/02/20 add「同名が存在」example-リネームメッセージ[保存先に和名が存在]　再試行
			} catch (ExistsSameNameInOtherFolderException) {
				throw ;
			//2012/02/20 add「同名が存在」example-リネームメッセージ　ここまで
			} finally {
				// Logged on success and on failure alike.
				log.Debug("After MoveTo();");
			}
		}
		#endregion
		#region component
		/// <summary>
		/// Resolves any missing handle or path on both keys, works out whether the component
		/// currently sits under a component, refuses a component destination, and then moves the
		/// component. Afterwards it sets or clears the recycle-bin flag when RECYCLER is entered or
		/// left.
		/// </summary>
		private void MoveComponentTo(CommandContext ctx, IEntityKey srcComponentKey, IEntityKey dstParentKey, bool forces,
			string computerName, string userName, string applicationName) {
			IDbComponent dbComponent = this.DBManager.GetServerHandlingComponent();
			IDbFolder dbFolder = this.DBManager.GetServerHandlingFolder();

			// A missing source handle is fatal. When the handle is present and only the path is
			// null, the path is filled in from the handle.
			if (string.IsNullOrEmpty(srcComponentKey.Handle)) {
				srcComponentKey.Handle = dbComponent.FindComponentId(srcComponentKey.Path);
				if (string.IsNullOrEmpty(srcComponentKey.Handle)) {
					throw new ApplicationException("invalid source component: " + srcComponentKey);
				}
			} else if (srcComponentKey.Path == null) {
				srcComponentKey.Path = dbComponent.FindComponentPath(srcComponentKey.Handle);
			}

			// The source counts as coming from a component when its parent path has no folder id.
			// A path without a parent always counts as a folder move.
			bool isFromComponent = false;
			{
				string parentPath = vSDDPath.GetParentPath(srcComponentKey.Path);
				if (string.IsNullOrEmpty(parentPath)) {
					object rootFolderId = IdUtil.RootFolderId; //not use
					isFromComponent = false;
				} else {
					isFromComponent = string.IsNullOrEmpty(dbFolder.FindFolderId(parentPath));
				}
			}

			bool isToComponent = false;
			// An empty destination path means the root folder. Otherwise a path with no folder id
			// is taken as a component, and the move is refused here before any database change.
			if (string.IsNullOrEmpty(dstParentKey.Handle)) {
				string dstParentPath = dstParentKey.Path;
				if (string.IsNullOrEmpty(dstParentPath)) {
					dstParentKey.Handle = IdUtil.RootFolderId;
					isToComponent = false;
				} else {
					dstParentKey.Handle = dbFolder.FindFolderId(dstParentPath);
					isToComponent = string.IsNullOrEmpty(dstParentKey.Handle);
				}
				if (isToComponent) {
					throw new ApplicationException("cannot move a component to under another component");
				}
				if (dstParentKey.Handle == null) {
					throw new NotFoundIdFromPathException(dstParentKey.ToString(), "folder is not found.");
				}
			} else {
				string dstParentId = dstParentKey.Handle;
				// A given destination handle is classified by its trailing 'c', as in MoveTo. A
				// component destination then makes MoveComponentInternal throw.
				isToComponent = dstParentId[dstParentId.Length - 1] == 'c';
			}

			// srcComponentKey.Path still holds the pre-move path after this call, and the RECYCLER
			// tests below depend on that.
			this.MoveComponentInternal(ctx, srcComponentKey, dstParentKey, isFromComponent, isToComponent, forces,
										computerName, userName, applicationName);

			// Entering RECYCLER sets the flag to 1 and deletes the component-reference rows whose
			// reference id is this component. Leaving RECYCLER sets the flag to 0. A move within
			// RECYCLER also matches the first branch.
			if (dstParentKey.Path.StartsWith("RECYCLER\\",true,null)) {
				dbComponent.UpdateRecycleBinFlgFromComponent(srcComponentKey.Handle, 1);
				//2012/04/13
				FuncData.DBManager.GetServerHandlingComponentReference().DeleteByReferenceID(srcComponentKey.Handle);
			} else if (srcComponentKey.Path.StartsWith("RECYCLER\\",true,null)) {
				dbComponent.UpdateRecycleBinFlgFromComponent(srcComponentKey.Handle, 0);
			}
			
		}

		/// <summary>
		/// Performs one component move in the database and the vault. It checks the lock, forbids a
		/// SEM/MOL name clash, updates the parent with one overwrite retry, syncs the vault and
		/// updates last-write times. MoveComponentTo calls it directly, and MoveFolderTop calls it
		/// for each component merged into an existing folder.
		/// </summary>
		private void MoveComponentInternal(CommandContext ctx, IEntityKey srcComponentKey, IEntityKey dstParentKey, bool isFromComponent, bool isToComponent, bool forces,
			string computerName, string userName, string applicationName) {
			if (isToComponent) {
				throw new ApplicationException("cannot move a component to under another component");
			}
			Hashtable param = new Hashtable();

			// With locking on, the move fails with ComponentLockException when FuncLoadLockStatus,
			// at folder level, reports that the given computer, user and application may not
			// update the component.
			if (RequireLock) {
				FuncLoadLockStatus funcLLs = new FuncLoadLockStatus(FuncData);
				funcLLs.componentLevel = ComponentLevel.Folder;
				if (!funcLLs.GetEnableUpdate(ctx, srcComponentKey.Handle, computerName, userName, applicationName)) {
					throw new ComponentLockException();
				}
			}

			//2012/08/06 
			string elementName = vSDDPath.GetElementName(srcComponentKey.Path);
			// Type and title are read from the element name. For "X.SEM" the type is SEM and the
			// title X, so the paired name checked below is "X.MOL".
			string type = vSDDPath.GetElementType(elementName);
			string title = vSDDPath.GetElementTitle(elementName);

			// A SEM cannot move into a folder that already has a MOL with the same title, and a
			// MOL cannot move beside a SEM of the same title. Either case throws
			// PathDuplicateException before any write.
			if ((String.Compare(type,"SEM",true) == 0) ||
				(String.Compare(type,"MOL",true) == 0)) {
				string parentPath = dstParentKey.Path;
				if (String.Compare(type,"SEM",true) == 0) {
					string tmpname = title + ".MOL";
					string tmpPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(parentPath, tmpname);
					if (!string.IsNullOrEmpty(FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, tmpPath, false))) {
						throw new PathDuplicateException();
					}
				} else if (String.Compare(type,"MOL",true) == 0) {
					string tmpname = title + ".SEM";
					string tmpPath = Fenvilin.VSDD.Commons.vSDDPath.Combine(parentPath, tmpname);
					if (!string.IsNullOrEmpty(FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, tmpPath, false))) {
						throw new PathDuplicateException();
					}
				}
			}

			// GetServerHandling is cast with "as", so a provider that is not an IDbMoveTo leaves
			// dbMoveTo null.
			IDbMoveTo dbMoveTo = this.DBManager.GetServerHandling("MoveTo") as IDbMoveTo;

			// Only a component leaving a parent component needs its path rows removed first. A
			// zero row count is read as an attempt to move the component into its own
			// sub-component.
			if (isFromComponent) {
				param.Clear();
				param.Add("@sourceComponentId", srcComponentKey.Handle);
				param.Add("@destinationParentId", dstParentKey.Handle);
				if (dbMoveTo.MoveTo_DeleteComponentPaths(param) == 0) {
					throw new ApplicationException("cannot move a component to its sub component");
				}
			}
			// componentIdToDelete becomes non-null only when a conflicting component was deleted.
			// isRetry allows at most one retry, and componentCreationTime carries the deleted
			// component's creation time into that retry.
			string componentIdToDelete = null;
			bool isRetry = false;
			DateTime componentCreationTime = DateTime.MinValue;
			// The first pass sends DateTime.MinValue, formatted as "0001/01/01 00:00:00". A second
			// pass happens only after duplicationDataDelete has removed the conflicting component,
			// and it then sends that component's creation time.
			while (true){
				try{
					param.Clear();
					param.Add("@destinationParentId", dstParentKey.Handle);
					param.Add("@sourceComponentId", srcComponentKey.Handle);
					param.Add("@CreationTime", componentCreationTime.ToString("yyyy/MM/dd HH:mm:ss"));
					if (dbMoveTo.MoveTo_UpdateComponent(param) == 0) {
						throw new ApplicationException("cannot move a component to current location");
					}
					break;
				}catch(System.Data.OleDb.OleDbException oleEx){
					// A key conflict on the first attempt, meaning another component with that
					// name is already in the destination, goes to duplicationDataDelete. Any other
					// error, a second conflict, or a false result rethrows the database exception.
					if (oleEx.ErrorCode == MDB.Common.ComponentsConst.OLE_ERROR_KEY_CONFLICT && !isRetry) {// Column 'destinationParentId, fileName' is duplicated.
						if(this.duplicationDataDelete(srcComponentKey,dstParentKey, forces, computerName, userName, applicationName, ref componentCreationTime,ref componentIdToDelete,ref isRetry)){
							continue;
						}
					}
					throw oleEx;
				}catch(System.Data.SqlClient.SqlException sqlEx){
					if (sqlEx.Number == MDB.Common.ComponentsConst.SQL_ERROR_KEY_CONFLICT && !isRetry) {// Column 'destinationParentId, fileName' is duplicated.
						if(duplicationDataDelete(srcComponentKey,dstParentKey, forces, computerName, userName, applicationName, ref componentCreationTime, ref componentIdToDelete,ref isRetry)){
							continue;
						}
					}
					throw;
				}
			}
			IDbComponent dbComponent = this.DBManager.GetServerHandlingComponent();
				// Read after the update, so this is the new path, while srcComponentKey.Path is
				// still the old one. MoveElementFolder receives them in that order.
				string srcFolderPath = dbComponent.FindComponentPath(srcComponentKey.Handle);
				VaultOperator	vaultOperator	= FuncData.VaultOperator;
				param.Clear();
				param.Add("@componentId", srcComponentKey.Handle);
				// IsSetAssemblySize is cleared if any row read for the component has null X, Y and
				// Z assembly sizes. It is never set back to true here.
				using (VSDDDataReader dbDataReader = dbComponent.LoadComponent(param)) {
					while (dbDataReader.Read()) {
						if (DBNull.Value.Equals(dbDataReader.GetValue("AssySizeX"))
							&& DBNull.Value.Equals(dbDataReader.GetValue("AssySizeY"))
							&& DBNull.Value.Equals(dbDataReader.GetValue("AssySizeZ"))) {
								vaultOperator.IsSetAssemblySize = false;
						}
					}
				}
				vaultOperator.MoveElementFolder(srcComponentKey.Path,srcFolderPath);
			
			// The old parent's last-write time is updated as a component or as a folder, depending
			// on where the component came from.
			string parentPath1 = vSDDPath.GetParentPath(srcComponentKey.Path);
			if (isFromComponent) {
				ComUpdateParentComponentLastWriteTime funcUPC = new ComUpdateParentComponentLastWriteTime(this.FuncData);
				funcUPC.UpdateParentComponentLastWriteTime(null, null, parentPath1);
			} else {
				ComUpdateParentFolderLastWriteTime funcUPF = new ComUpdateParentFolderLastWriteTime(this.FuncData);
				funcUPF.UpdateParentFolderLastWriteTime(null, parentPath1);
			}
			//2012/01/27 軽大ブースト 親XMLチェック移動
			if (componentIdToDelete == null) {
				// The destination folder's time is refreshed only when no conflicting component
				// was deleted during the retry.
				ComUpdateParentFolderLastWriteTime funcUPF = new ComUpdateParentFolderLastWriteTime(this.FuncData);
				funcUPF.UpdateParentFolderLastWriteTime(dstParentKey);
			}
			// Components moved into RECYCLER lose their bend schedule data.
			if (dstParentKey.Path.StartsWith("RECYCLER\\",true,null)) {
				FuncDeleteBendScheduleData fDelBSData = new FuncDeleteBendScheduleData(this.FuncData);
				fDelBSData.DeleteBendScheduleDataByComponent(ctx, srcComponentKey);
			}
		}
		/// <summary>
		/// Called after a key conflict. It reads the component already occupying the destination
		/// name and, when forces is set, deletes it so the update can be retried. Returns true only
		/// after a deletion; returns false when no row is found.
		/// </summary>
		private bool duplicationDataDelete(IEntityKey srcComponentKey, IEntityKey dstParentKey, bool forces,
			string computerName, string userName, string applicationName, ref DateTime componentCreationTime,ref string componentIdToDelete, ref bool isRetry) {
			Hashtable param = new Hashtable();
			IDbMoveTo dbMoveTo = this.DBManager.GetServerHandling("MoveTo") as IDbMoveTo;
			param.Clear();
			param.Add("@destinationParentId", dstParentKey.Handle);
			param.Add("@sourceComponentId", srcComponentKey.Handle);
			// Only the first row is read. A conflict with the source component itself means it
			// would end up inside its own parent, which is reported as PathDuplicateException.
			using (VSDDDataReader dbDataReader = dbMoveTo.MoveTo_SelectComponent(param)) {
				if (dbDataReader.Read()) {
					string componentId = dbDataReader.GetString("ComponentID");
					if (srcComponentKey.Handle.Equals(componentId)) {
						throw new PathDuplicateException("cannot move a component into the parent component");
					}
					// Without forces, an occupied name always throws PathDuplicateException with
					// the text "source -> destination". Overwriting needs forces to be true.
					if (forces) {
						componentCreationTime = (DateTime)dbDataReader.GetValue("CreationTime");
						componentIdToDelete = componentId;
					} else {
						throw new PathDuplicateException(string.Format("{0} -> {1}", srcComponentKey, dstParentKey));
					}
				}
			}

			// The conflicting component is deleted by id alone, with a null path and a null
			// command context, and isRetry is set so a further conflict is not retried.
			if (componentIdToDelete != null) {
				IEntityKey componentKey = new EntityKey(componentIdToDelete, null);
				Common.ComDeleteComponentInternal funcDel = new Common.ComDeleteComponentInternal(FuncData);
				funcDel.DeleteComponentInternal(null, componentKey, false, true,computerName, userName, applicationName);
				isRetry = true;
				return true;
			}
			return false;
		}
		#endregion
		
		#region folder
		/// <summary>
		/// Resolves both folder keys, drops references that would cross out of the folder when it
		/// is sent to RECYCLER, moves or merges the folder, and then updates the recycle-bin flags
		/// of the folder's contents.
		/// </summary>
		private void MoveFolderTo(CommandContext ctx, IEntityKey srcFolderKey, IEntityKey dstParentKey, bool forces,
			string computerName, string userName, string applicationName) {
			IDbFolder dbFolder = this.DBManager.GetServerHandlingFolder();

			if (string.IsNullOrEmpty(srcFolderKey.Handle)) {
				srcFolderKey.Handle = dbFolder.FindFolderId(srcFolderKey.Path);
				if (string.IsNullOrEmpty(srcFolderKey.Handle)) {
					throw new NotFoundIdFromPathException(srcFolderKey.ToString(), "folder is not found.");
				}
			} else if (srcFolderKey.Path == null) {
				srcFolderKey.Path = dbFolder.FindFolderPath(srcFolderKey.Handle);
			}
			// A destination that cannot be resolved throws NotFoundIdFromPathException. The later
			// null-path checks fill in the paths for keys that came with a handle only.
			if (string.IsNullOrEmpty(dstParentKey.Handle)) {
				dstParentKey.Handle = dbFolder.FindFolderId(dstParentKey.Path);
				if (dstParentKey.Handle == null) {
					throw new NotFoundIdFromPathException(dstParentKey.ToString(), "folder is not found.");
				}
			}
			if (srcFolderKey.Path == null) {
				srcFolderKey.Path = dbFolder.FindFolderPath(srcFolderKey.Handle);
			}
			if (dstParentKey.Path == null) {
				dstParentKey.Path = dbFolder.FindFolderPath(dstParentKey.Handle);
			}
			// References are removed before the move, while the folder tree still has its old
			// path. Only references to components outside that tree are deleted, because the tree
			// test uses folderKey.Path.
			if (dstParentKey.Path.StartsWith("RECYCLER\\",true,null)) {
				//2012/02/13 add「同名が存在」example-移動　(対象部品属部品表は削除して移動する)
				this.DeleteReferenceInFolder(srcFolderKey);
			}
			this.MoveFolderTop(ctx, srcFolderKey, dstParentKey, forces, computerName, userName, applicationName);
			
			IDbComponent dbComponent = this.DBManager.GetServerHandlingComponent();
			// The flag is set from the folder id, so it covers whatever
			// UpdateRecycleBinFlgFromFolder includes under that folder after the move.
			if (dstParentKey.Path.StartsWith("RECYCLER\\",true,null)) {
				dbComponent.UpdateRecycleBinFlgFromFolder(srcFolderKey.Handle, 1);
			} else if (srcFolderKey.Path.StartsWith("RECYCLER\\",true,null)) {
				dbComponent.UpdateRecycleBinFlgFromFolder(srcFolderKey.Handle, 0);
			}
			
		}
		/// <summary>
		/// Moves the source folder under the destination parent. When a folder of the same name
		/// already exists there and forces is set, the two trees are merged. Source folders with no
		/// counterpart move whole, matching components are moved one at a time, and the emptied
		/// source folders are deleted at the end.
		/// </summary>
		private void MoveFolderTop(CommandContext ctx, IEntityKey srcFolderKey, IEntityKey dstParentKey, bool forces,
										string computerName, string userName, string applicationName) {
			log.DebugFormat("[src]{0} [dst]{1} [forces]{2}", srcFolderKey.Path, dstParentKey.Path, forces);
			Common.ComBuildFolderPathMap		funcBFt	= new Common.ComBuildFolderPathMap(FuncData);
			Common.ComBuildComponentPathMap		funcBCt	= new Common.ComBuildComponentPathMap(FuncData);
			Common.ComGetParentFolderPath		funcGPF	= new Common.ComGetParentFolderPath(FuncData);
			IDbFolder	dbFolder	= DBManager.GetServerHandlingFolder();

			// The inverted dictionary built here is used later with a folder path as key and the
			// folder id as value, for example srcFolderMapR[path] as an EntityKey handle.
			IOrderedDictionary srcFolderMap
				= funcBFt.BuildFolderPathMap(true, srcFolderKey, true);
			IDictionary<string, string> srcFolderMapR
				= new Dictionary<string, string>(srcFolderMap.Count);
			foreach (string path in srcFolderMap.Keys) {
				string id = srcFolderMap[path] as string;
				srcFolderMapR.Add(id, path);
			}

			string srcFolder = srcFolderKey.Path;
			if (srcFolder == null) {
				srcFolder = dbFolder.FindFolderPath(srcFolderKey.Handle);
			}
			string srcParent = funcGPF.GetParentFolderPath(srcFolder);
			log.DebugFormat("srcParent: {0}", srcParent);
			string srcFolderName = null;
			// The folder's own name is the path with its parent and one separator removed. For
			// example "A\B" with parent "A" gives "B", and a folder with no parent keeps its whole
			// path.
			if (string.IsNullOrEmpty(srcParent)) {
				srcFolderName = srcFolder;
			} else {
				srcFolderName = srcFolder.Remove(0, srcParent.Length + 1);
			}
			log.DebugFormat("srcFolderName: {0}", srcFolderName);

			string dstParent = dstParentKey.Path;
			log.DebugFormat("dstParent: {0}", dstParent);
			// When the parent does not change, MoveFolderInternal is called directly and no merge
			// is attempted. The comparison ignores case.
			if (dstParent.Equals(srcParent, StringComparison.CurrentCultureIgnoreCase)) {
				log.Debug("src parent = dst parent");
				this.MoveFolderInternal(ctx, srcFolderKey, dstParentKey, computerName, userName, applicationName);
				return;
			}

			string dstFolder = vSDDPath.Combine(dstParent, srcFolderName);
			log.DebugFormat("dstFolder: {0}", dstFolder);
			// A folder cannot move onto itself or into its own subtree. The separator is appended
			// so that "A\B" blocks "A\B\C" but not "A\BC".
			bool cancel = dstFolder.Equals(srcFolder, StringComparison.CurrentCultureIgnoreCase);
			if (!cancel) {
				string srcPrefix = string.Format("{0}{1}"
					, srcFolder, vSDDPath.PathSeparatorChar);
				cancel = dstFolder.StartsWith(srcPrefix, StringComparison.CurrentCultureIgnoreCase);
			}
			if (cancel) {
				throw new ApplicationException(string.Format("cannot move {0} as {1}", srcFolder, dstFolder));
			}

			// With no same-named folder at the destination, the folder moves whole. An existing
			// one without forces throws PathDuplicateException.
			string dstFolderId = dbFolder.FindFolderId(dstFolder);
			if (string.IsNullOrEmpty(dstFolderId)) {
				log.Debug("dstFolder not exists");
				this.MoveFolderInternal(ctx, srcFolderKey, dstParentKey, computerName, userName, applicationName);
				return;
			} else if (!forces) {
				log.Debug("dstFolder already exists");
				throw new PathDuplicateException(string.Format("{0} -> {1}", srcFolder, dstParent));
			}
			IEntityKey dstFolderKey = new EntityKey(dstFolderId, dstFolder);
			// Before merging, the whole existing destination tree must not be checked out by
			// someone else.
			if(RequireLock){
				var lockChecker = DBManager.GetServerHandlingCommon();
				if (lockChecker.LoadLockStatusInFolderTree(dstFolderKey, computerName, userName, applicationName) == (int)CheckOutStatus.AnotherCheckOut) {
					throw new Fenvilin.VSDD.Components.ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
				}
			}
			IOrderedDictionary dstFolderMap
				= funcBFt.BuildFolderPathMap(true, dstFolderKey, true);
			IDictionary<string, string> dstFolderMapR
				= new Dictionary<string, string>(dstFolderMap.Count);
			foreach (string path in dstFolderMap.Keys) {
				string id = dstFolderMap[path] as string;
				dstFolderMapR.Add(id, path);
			}

			// Sorting puts a parent path ahead of its children, because a parent path is a prefix
			// of each child path. The pairing loop relies on that order.
			List<string> srcFolderList = new List<string>(srcFolderMapR.Count);
			foreach (string path in srcFolderMapR.Keys) {
				srcFolderList.Add(path);
			}
			srcFolderList.Sort();

			IDictionary<string, string> subPairs = new Dictionary<string, string>();
			// Each source folder is mapped to its place under the destination. If that place
			// exists, the pair is recorded. Otherwise, if its parent target is a paired folder,
			// the source folder moves under it with its whole subtree. Deeper folders inside that
			// subtree match neither branch, because their parent target was not in the destination
			// tree when it was listed.
			foreach (string path in srcFolderList) {
				string relative = null;
				if (string.IsNullOrEmpty(srcParent)) {
					relative = path;
				} else {
					relative = path.Remove(0, srcParent.Length + 1);
				}
				string target = vSDDPath.Combine(dstParent, relative);
				if (dstFolderMapR.ContainsKey(target)) {
					subPairs.Add(path, target);
				} else {
					string dstParentPath = funcGPF.GetParentFolderPath(target);
					if (subPairs.Values.Contains(dstParentPath)) {
						IEntityKey subSrcKey = new EntityKey(srcFolderMapR[path], path);
						IEntityKey subDstKey = new EntityKey(dstFolderMapR[dstParentPath], dstParentPath);
						this.MoveFolderInternal(ctx, subSrcKey, subDstKey, computerName, userName, applicationName);
						continue;
					}
				}
			}

			// Both component maps are built from the folder maps taken before the moves above, so
			// components are filed under their original folder paths.
			IOrderedDictionary srcComponentMap
				= funcBCt.BuildComponentPathMap(null, true, false, srcFolderKey, true, true, srcFolderMap);
			IDictionary<string, string> srcComponentMapR
				= new Dictionary<string, string>(srcComponentMap.Count);
			foreach (string path in srcComponentMap.Keys) {
				string id = srcComponentMap[path] as string;
				srcComponentMapR.Add(id, path);
				log.DebugFormat("-> {0}", id);
			}

			IOrderedDictionary dstComponentMap
				= funcBCt.BuildComponentPathMap(null, true, false, dstFolderKey, true, true, dstFolderMap);
			IDictionary<string, string> dstComponentMapR
				= new Dictionary<string, string>(dstComponentMap.Count);
			foreach (string path in dstComponentMap.Keys) {
				string id = dstComponentMap[path] as string;
				dstComponentMapR.Add(id, path);
				log.DebugFormat(">- {0}", id);
			}

			// A component whose target already exists moves only with forces, and
			// MoveComponentInternal then overwrites the existing one. A new component moves only
			// when its target folder is a paired existing folder; the rest already moved with
			// their folder.
			foreach (string path in srcComponentMapR.Keys) { // obj/フォルダ_0/asmobj/asmif2
				string str1 = null;
				if (string.IsNullOrEmpty(srcParent)) {
					str1 = path;
				} else {
					str1 = path.Remove(0, srcParent.Length + 1);
				}
				string dstPath = vSDDPath.Combine(dstParent, str1);		// か/フォルダ_0/asmobj/asmif2
				string str2 = funcGPF.GetParentFolderPath(dstPath);		// か/フォルダ_0/asmobj
				if (dstComponentMapR.ContainsKey(dstPath)) {
					if (!forces) {
						continue;
					}
				} else if (!subPairs.Values.Contains(str2)) {
					continue;
				}

				// isFromComponent and isToComponent are both passed as false, so the path-row
				// deletion for sub-components is skipped.
				IEntityKey comSrcKey = new EntityKey(srcComponentMapR[path], path);
				IEntityKey comDstKey = new EntityKey(dstFolderMapR[str2], str2);
				this.MoveComponentInternal(ctx, comSrcKey, comDstKey, false, false, forces,
					computerName, userName, applicationName);
			}

			// Deletes the paired source folders, which should now be empty. Once a folder is
			// deleted, later keys starting with its path plus a separator are skipped. The delete
			// is called with true. This depends on subPairs being enumerated in the sorted order
			// in which it was filled.
			string pathPrefix = null;
			Common.ComDeleteFolderInternal funcDel = new Common.ComDeleteFolderInternal(FuncData);
			foreach (string path in subPairs.Keys) {
				if ((pathPrefix == null) || !path.StartsWith(pathPrefix)) {
					IEntityKey subTrgKey = new EntityKey(srcFolderMapR[path], path);
					funcDel.DeleteFolderInternal(ctx, subTrgKey, true,computerName, userName, applicationName);
					pathPrefix = path + vSDDPath.PathSeparatorChar;
				}
			}
		}
		/// <summary>
		/// Moves one folder and its subtree in a single database update: it checks locks, rewrites
		/// the path rows, reparents the folder, moves the vault element and refreshes both parents.
		/// </summary>
		private void MoveFolderInternal(CommandContext ctx, IEntityKey srcFolderKey, IEntityKey dstParentKey,
			string computerName, string userName, string applicationName) {
			log.DebugFormat("[src]{0} [dst]{1}", srcFolderKey.Path, dstParentKey.Path);
			Common.ComGetParentFolderPath		funcGPF	= new Common.ComGetParentFolderPath(FuncData);
			IDbMoveTo	dbMoveTo	= DBManager.GetServerHandling("MoveTo") as IDbMoveTo;
			IDbFolder	dbFolder	= DBManager.GetServerHandlingFolder();
			Hashtable	param	= new Hashtable();
			// Path rows are inserted only when the destination is not the root folder.
			bool	isRootDst	= IdUtil.IsRootFolderId(dstParentKey.Handle);
			if (RequireLock) {
				var lockChecker = DBManager.GetServerHandlingCommon();
				if (lockChecker.LoadLockStatusInFolderTree(srcFolderKey, computerName, userName, applicationName) == (int)CheckOutStatus.AnotherCheckOut) {
					throw new Fenvilin.VSDD.Components.ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
				}
			}
			param.Clear();
			param.Add("@sourceFolderId", srcFolderKey.Handle);
			param.Add("@destinationParentId", dstParentKey.Handle);
			// A zero result from the path-row deletion means the move goes into the folder's own
			// subtree. It is ignored only when the source's current parent is the root.
			if (dbMoveTo.MoveTo_DeleteFolderPaths(param) == 0) {
				string srcParentPath = dbFolder.FindFolderPath(srcFolderKey.Handle);
				srcParentPath = funcGPF.GetParentFolderPath(srcParentPath);
				if (!IdUtil.IsRootFolderPath(srcParentPath)) {
					throw new NotSupportedException("cannot move folder to its sub folder");
				}
			}
			if (!isRootDst) {
				param.Clear();
				param.Add("@sourceFolderId", srcFolderKey.Handle);
				param.Add("@destinationParentId", dstParentKey.Handle);
				if (dbMoveTo.MoveTo_InsertFolderPaths(param) == 0) {
					throw new ApplicationException("cannot move folder to its sub folder");
				}
			}
			bool isRetry = false;
			// isRetry is always false here, so any key conflict becomes PathDuplicateException
			// with no retry.
			try {
				param.Clear();
				param.Add("@destinationParentId", dstParentKey.Handle);
				param.Add("@sourceFolderId", srcFolderKey.Handle);
				if (dbMoveTo.MoveTo_UpdateFolders(param) == 0) {
					throw new ApplicationException("cannot move a folder to current location");
				}
			}catch(System.Data.OleDb.OleDbException oleEx){
				if (oleEx.ErrorCode == MDB.Common.ComponentsConst.OLE_ERROR_KEY_CONFLICT && !isRetry) {// Column 'destinationParentId, fileName' is duplicated.
					throw new PathDuplicateException();
				}
				throw oleEx;
			}catch(System.Data.SqlClient.SqlException sqlEx){
				if (sqlEx.Number == MDB.Common.ComponentsConst.SQL_ERROR_KEY_CONFLICT && !isRetry) {// Column 'destinationParentId, fileName' is duplicated.
					throw new PathDuplicateException();
				}
				throw;
			}
			// srcFolderKey.Path is still the old path, while the lookup by handle returns the new
			// one, so the vault moves old to new.
			string targetPath = srcFolderKey.Path;
			string parentPath = dbFolder.FindFolderPath(srcFolderKey.Handle);
			FuncData.VaultOperator.MoveElementFolder(targetPath,parentPath);
			string parent = funcGPF.GetParentFolderPath(targetPath);
			Common.ComUpdateParentFolderLastWriteTime comUPF = new Common.ComUpdateParentFolderLastWriteTime(this.FuncData);
			comUPF.UpdateParentFolderLastWriteTime(null, parent);
			// The old parent is refreshed by path and the new parent by id.
			comUPF.UpdateParentFolderLastWriteTime(dstParentKey.Handle, null);
		}
		/// <summary>
		/// Search error file list in folder
		/// </summary>
		/// <param name="ctx">CommandContext</param>
		/// <param name="computerName">computerName</param>
		/// <param name="folderPath">folderPath</param>
		/// <returns>error file list</returns>
		private IList<IEntityKey> GetErrorListInFolder(CommandContext ctx, string computerName, string orgFolderPath, string folderPath) {
			//フォルダ内の部品一覧を取得
			IList<IEntityKey> retList = this.GetComponentListInFolder(computerName, folderPath);
			
			//戻り値用
			IList<IEntityKey> errorList = new List<IEntityKey>();

			// Each component found under the folder in RECYCLER is loaded as an update target at
			// the place it came from. For ASSY components, every sub-component path is loaded as
			// well.
			FuncFindSubComponents	funcFSC	= new FuncFindSubComponents(this.FuncData);
			foreach (IEntityKey part in retList) {
				// For an ASSY component, the sub-components are looked up by its current RECYCLER
				// path and id, while only the top component is loaded at its original path.
				string fullpath = this.GetOriginalFullPathInFolderInTrush(orgFolderPath, part.Path);
				ComponentFunctions.LoadUpdateTarget(fullpath);
				string type = vSDDPath.GetElementType(fullpath);
				if (String.Compare("ASSY",type,true)==0){
					//ASSYの場合は、その下のコンポーネントを調べる
					IDictionary<string,string> subCompMap = funcFSC.FindSubComponents(ctx, part.Path, part.Handle);
					if (subCompMap != null) {
						foreach (string value in subCompMap.Values) {
							ComponentFunctions.LoadUpdateTarget(value);
						}
					}
				}
			}
			return errorList;
		}
		/// <summary>
		/// Get component list in folder
		/// </summary>
		/// <param name="computerName">Computer name</param>
		/// <param name="folderPath">Folder path</param>
		/// <returns>Component list</returns>
		private IList<IEntityKey> GetComponentListInFolder(string computerName, string folderPath) {

			// Each entry pairs a component id, as handle, with its full path.
			IList<IEntityKey> retList = new List<IEntityKey>();
			//部品のフルパスを、コンポーネントIDをキーとして取得する
			foreach (KeyValuePair<string,string> compPath in FolderFunctions.BuildComponentPathMap(computerName, folderPath, null)) {
				IEntityKey componentKey = new EntityKey(compPath.Key, compPath.Value);
				retList.Add(componentKey);
			}
			
			return retList;
		}
		/// <summary>
		/// Get original full path from full path on Trush Container
		/// </summary>
		/// <param name="orgFolderPath">Original folder full path</param>
		/// <param name="fullPath">componwent's full path in Trush Container</param>
		/// <returns>component's original full path</returns>
		private string GetOriginalFullPathInFolderInTrush(string orgFolderPath, string fullpath) {
			// Drops the first three separator-delimited segments and puts the original folder path
			// in front. For example, for segments "R", "G", "F", "P" and original folder "D", the
			// result is "D", separator, "P".
			char separate = vSDDPath.PathSeparatorChar;
			// Paths with fewer than four segments return null.
			if (fullpath.Split(new char[]{separate}).Length < 4) {
				//フォルダのみのとき（部品なし）はnull
				return null;
			}
			string retPath = fullpath;
			int ind1 = retPath.IndexOf(separate);
			retPath = retPath.Substring(ind1 + 1);
			int ind2 = retPath.IndexOf(separate);
			retPath = retPath.Substring(ind2 + 1);
			int ind3 = retPath.IndexOf(separate);
			retPath = retPath.Substring(ind3 + 1);
			return orgFolderPath + separate.ToString() + retPath;
		}
		#endregion
		#region FindSubComponents
		/// <summary>
		/// Find sub components.
		/// </summary>
		/// <param name="id">the id of the component</param>
		/// <returns>the pairs of component path and id</returns>
		private IList<IEntityKey> FindSubComponents(string id) {
			// Only non-ASSY entries are returned, each with its id as handle and its path as path.
			FuncFindSubComponents funcSub = new FuncFindSubComponents(this.FuncData);
			Dictionary<string,string> allDictionary = funcSub.FindSubComponents(null,null,id);
			IList<IEntityKey> retList = new List<IEntityKey>();
			foreach (var component in allDictionary){
				//ASSY以外
				if (String.Compare("ASSY",Fenvilin.VSDD.Commons.vSDDPath.GetElementType(component.Value),true)!=0){
					retList.Add(new EntityKey(component.Key, component.Value));
				}
			}
			return retList;
		}
		#endregion

		/// <summary>
		/// 注記重複名称は許可可能かどうか
		/// </summary>
		/// <param name="commandContext"></param>
		/// <returns></returns>
		private bool BDuplicatedNameCheckSettingAllow(CommandContext commandContext) {
			// The setting is loaded once per instance. It allows the move when
			// LoadUniqueSettingBetweenSameTypes returns 0.
			if(isLoadSetting){
				return uniquePartsSetting;
			}
			// The flag is set before loading, so a failed load returns true this time, while later
			// calls return the field's default of false.
			this.isLoadSetting = true;
			try{
				FuncLoadUniqueSettingBetweenSameTypes funcUniqueSame
					= new FuncLoadUniqueSettingBetweenSameTypes(this.FuncData);
				int unique = funcUniqueSame.LoadUniqueSettingBetweenSameTypes(commandContext);
				//0:注記重複名称は許可しない
				this.uniquePartsSetting = (unique==0);
				return this.uniquePartsSetting;
			}catch{
				log.Error("Error occors in FuncLoadDuplicatedNameCheckSetting");
			}
			return true;
		}
		
		#region 2012/02/13 add「同名が存在」example-移動　(対象部品属部品表は削除して移動する)
		/// <summary>
		/// Gets the components that refer to components in the folder tree, searching recursively.
		/// It removes each reference whose referring component lies outside the folder and its
		/// subfolders, passing both ids through Component.GetRealId.
		/// </summary>
		private void DeleteReferenceInFolder(IEntityKey folderKey) {
			FuncGetReferringComponentsFromFolder funcGetRef = new FuncGetReferringComponentsFromFolder(FuncData);
			//2012/10/10 フォルダ配下の部品参照先の部品表が移動対象フォルダにあるかどうかを再帰フォルダ配下
			IDictionary<string,IList<Fenvilin.VSDD.Components.Component>> componentRefs = funcGetRef.GetReferringComponentsFromFolder(folderKey, true);

			if (componentRefs != null) {
				foreach (KeyValuePair<string, IList<Fenvilin.VSDD.Components.Component>> componentRef in componentRefs) {
					if (componentRef.Value != null) {
						foreach (Fenvilin.VSDD.Components.Component component in componentRef.Value) {
							if(!Fenvilin.VSDD.Commons.vSDDPath.isIncludeInTheFolderOrSubFolder(component.Path, false, folderKey.Path)){
								DeleteReference(Fenvilin.VSDD.Components.Component.GetRealId(component.ID), Fenvilin.VSDD.Components.Component.GetRealId(componentRef.Key));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Deletes the reference with a null command context.
		/// </summary>
		private void DeleteReference(string componentId, string referenceId) {
			FuncDeleteComponentReference funcDelRef = new FuncDeleteComponentReference(FuncData);
			funcDelRef.DeleteComponentReference(null, componentId, referenceId);
		}
		#endregion
		
		#region add2012/02/20 「同名が存在」example-リネームメッセージ
		/// <summary>
		///新規部品の場合は、新規部品名称が、他のフォルダに存在しないかチェックする
		/// </summary>
		/// <param name="componentId"></param>
		private void CheckSameNameInOtherFolder(string componentId) {
			
			//保存対象フォルダ配下に存在する部品のリスト
			FuncLoadComponentReference funcCRef = new FuncLoadComponentReference(this.FuncData);
			// Loads the references of the component being restored, resolves each referenced id to
			// its current path with CheckExisting, and passes those paths with the component id to
			// FuncCheckSameNameInOtherFolder. Nothing is checked when the list is empty or null.
			Common.ComCheckExisting funcCE = new Common.ComCheckExisting(this.FuncData);
			
			vSDDComponentReferenceInfo componentInfo = funcCRef.LoadComponentReference(null, componentId, null);
			List<string>componentNames = new List<string>();
			if(componentInfo!= null && componentInfo.GetIdList()!= null){
			foreach (string componentIdAndRet in componentInfo.GetIdList()) {
				string id;
				string path;
				funcCE.CheckExisting(null, "Component", Fenvilin.VSDD.Components.Component.GetRealId(componentIdAndRet), null, out id, out path);
				componentNames.Add(path);
			}
			}
			if (componentNames.Count > 0) {
				FuncCheckSameNameInOtherFolder funcCheck = new FuncCheckSameNameInOtherFolder(this.FuncData );
				funcCheck.CheckSameNameInOtherFolder(null, componentId, componentNames);
			}
		}
		#endregion
	}
}
