/*
 * Saves component items under a path, choosing between creating and updating them and keeping
 * related records in step. SaveComponent validates its arguments, decides from the calling
 * application name and version whether a force save applies, and runs an update-target
 * verification. A PathDuplicateException from that verification is either rethrown or, in force
 * mode, resolved by ComForceConvertComponent, which can change the path and turn the call into an
 * update. The save goes through ComSaveComponent, followed by relation refresh or sheet-reference
 * deletion for certain element types. The result lists identity and timestamp entries for
 * Component and Document items. The private helpers read a stored title, type and comment and
 * compare them with incoming items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveComponent : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveComponent(FuncData funcData)
            : base(funcData)
        {
        }
 
        /// <summary>
        /// <list type="number">
        /// <see cref="IEntityKey"/>の内容を格納する。
        /// 作成日時（移行操作）<list type="number">
        /// <listheader><see cref="IEntityKey.CreationTime"/></listheader>
        /// <listheader><see cref="IEntityKey.LastWriteTime"/></listheader>
        /// <listheader><see cref="IEntityKey.ItemType"/></listheader>
        /// </list>
        /// <listheader>[<see cref="ComponentServer"/>]：コンポーネントツリー情報を保存する。</listheader>
        /// <item><code>path</code>[string]</item>[nullは上記エラーの異常データとみなされる。]
        /// <listheader>[<see cref="ComponentServer"/>]：コンポーネント情報を保存する。</listheader>
        /// <item><code>path</code>[string]</item>
        /// <item><code>item</code>
        /// <see cref="IListDictionary{TKey,TValue}"/> list of <br/>
        /// <see cref="IDictionary{TKey,TValue}"/> {string item, object value}: string => object<br/>
        /// {<see cref="Component.Title"/>	  , string       }<br/>
        /// {<see cref="Component.Type"/>	  , string       }<br/>
        /// {<see cref="Component.Comment"/>  , string       }<br/>
        /// {<see cref="Component.CreateName"/>,string       }</item>[nullは上記エラーの異常データとみなされる。]
        /// </list>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<IDictionary<string, object>> SaveComponent(CommandContext commandContext,
            string path, IList<IDictionary<string, object>> items, bool isUpdate,
            string computerName, string userName, string applicationName, 
            bool withRelation = false, string version = null, int formatVersion = 0, bool waitToReadSEM = true )
        {
            // MethodImplOptions.Synchronized locks the instance for the whole call, so concurrent
            // saves through the same FuncSaveComponent object run one at a time.
            logger.DebugFormat("Before SaveComponent");
            // A null path or list gives ArgumentNullException. An empty path, an empty list or a
            // null first item gives ArgumentException, since items[0] is read for its ID later.
            if( path == null || items == null )
            {
                throw new ArgumentNullException();
            }
            if( path == string.Empty || items.Count <= 0 || items[0] == null )
            {
                throw new ArgumentException();
            }

            // A force save turns on withRelation, so the verification below also takes related
            // components into account.
            bool forceSaveTarget = IsForceSaveTarget(applicationName, version);
            if( forceSaveTarget )
            {
                withRelation = true;
            }

            bool isSavePathChanged = false;
            int itemCount = items.Count;
            ComSaveComponent comSavecComponent = new ComSaveComponent(FuncData);
            // formatVersion is cast directly to ComponentFormatVersion, so the default 0 equals
            // default(ComponentFormatVersion) and selects the item-based verification.
            comSavecComponent.FormatVersion = (ComponentFormatVersion)formatVersion;
            comSavecComponent.WaitToReadSEM = waitToReadSEM;
            try
            {
                FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
                // Format 0 verifies the full item list; any other format verifies only an
                // EntityKey built from path. Exceptions other than PathDuplicateException
                // propagate to the caller.
                if( default(ComponentFormatVersion).Equals(comSavecComponent.FormatVersion) )
                {
                    funcLoadUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", items, true, withRelation);
                }
                else
                {
                    funcLoadUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify", new EntityKey(null, path), (IEntityKey)null, true, withRelation);
                }
            }
            catch( PathDuplicateException ex )
            {
                // throw; rethrows the original exception with its stack trace, both here and when
                // the conversion reports CanNotForceSave.
                if( !forceSaveTarget )
                {
                    throw;
                }
                IDictionary<string, IList<PathDuplicateTarget>> pathList = ex.PathList;
                ComForceConvertComponent comForceConvertComponent = new ComForceConvertComponent(FuncData);
                // ForceConvertComponent may rewrite path through ref, and the rewritten path is
                // the one used for the save below.
                ComForceConvertComponent.ConvertResult convertResult = comForceConvertComponent.ForceConvertComponent(ref path, items, pathList, computerName, userName, applicationName);
                if( convertResult == ComForceConvertComponent.ConvertResult.CanNotForceSave )
                {
                    throw;
                }
                // These two results turn the call into an update and mark the path as changed,
                // which later leaves the returned list empty. Any other result keeps isUpdate as
                // passed.
                if( convertResult == ComForceConvertComponent.ConvertResult.ChangeSavePath
                    || convertResult == ComForceConvertComponent.ConvertResult.MoveDuplicateComponent )
                {
                    isUpdate = true;
                    isSavePathChanged = true;
                }
            }

            if( !isUpdate )
            {
                // Here isUpdate is false, and that value is passed on to NewComponent.
                comSavecComponent.NewComponent(commandContext, path, items, isUpdate, computerName, userName, applicationName);
            }
            else
            {
                // The element type comes from the path. SEM, SM, BEND and ASSY must match exactly
                // and case-sensitively, while any type starting with BEND$ matches regardless of
                // case.
                string elementType = vSDDPath.GetElementType(path);
                if( string.Compare("SEM", elementType) == 0 || string.Compare("SM", elementType) == 0
                    || string.Compare("BEND", elementType) == 0 || string.Compare("ASSY", elementType) == 0
                    || elementType.StartsWith("BEND$", StringComparison.InvariantCultureIgnoreCase) )
                {
                    // The relation map is read using the first item's ID before UpdateComponent
                    // runs, and each pair is re-applied afterwards. The ID entry must be a string,
                    // or the cast throws.
                    string componentId = (string)items[0]["ID"];
                    FuncRelatedPart funcRelatedPart = new FuncRelatedPart(FuncData);
                    Dictionary<string, string> relatedIds = funcRelatedPart.GetRelatedComponentIds(componentId);
                    comSavecComponent.UpdateComponent(commandContext, path, items, isUpdate, computerName, userName, applicationName);
                    foreach( KeyValuePair<string, string> related in relatedIds )
                    {
                        string sourceId = related.Key;
                        string relatedId = related.Value;
                        // Pairs with an empty side are skipped. A pair is re-applied only when
                        // both IDs still resolve to a component path after the update.
                        if( string.IsNullOrEmpty(sourceId) || string.IsNullOrEmpty(relatedId) ) continue;

                        IDbComponent compHandling = DBManager.GetServerHandlingComponent();
                        string sourcePath = compHandling.FindComponentPath(sourceId);
                        string relatedPath = compHandling.FindComponentPath(relatedId);
                        if( !string.IsNullOrEmpty(sourcePath) && !string.IsNullOrEmpty(relatedPath) )
                        {
                            FuncUpdateRelatedComponent funcUpdateRelatedComponent = new FuncUpdateRelatedComponent(FuncData);
                            funcUpdateRelatedComponent.UpdateRelatedComponentByID(sourceId, relatedId);
                        }
                    }
                }
                else if( string.Compare("SHEET", elementType) == 0 )
                {
                    // For sheets, the sheet's ID is looked up by path after the update and its
                    // sheet-part reference rows are deleted. The real ID is passed single-quoted
                    // as a one-element ID list, so abc becomes 'abc'.
                    comSavecComponent.UpdateComponent(commandContext, path, items, isUpdate, computerName, userName, applicationName);
                    IDbComponent compHandling = DBManager.GetServerHandlingComponent();
                    IDbSheetPartReference sheetPartReference = DBManager.GetServerHandlingSheetPartReference();
                    string sheetId = compHandling.FindComponentId(EntityKey.Empty, path, false);
                    Hashtable inputPram = new Hashtable() {{ "[@strIdList]", "'" + Fenvilin.VSDD.Components.Component.GetRealId(sheetId) + "'" }};
                    sheetPartReference.Delete(inputPram);
                }
                else
                {
                    comSavecComponent.UpdateComponent(commandContext, path, items, isUpdate, computerName, userName, applicationName);
                }
            }

            // The capacity is the item count captured before any force conversion.
            var returnList = new List<IDictionary<string,object>>(itemCount);
            // When force conversion changed the save path or moved a duplicate, an empty list is
            // returned.
            if( !isSavePathChanged )
            {
                // Item...Component,Documentしか必要ない
                foreach( IDictionary<string, object> v in items )
                {
                    // Only items whose ItemType is Component or Document, ignoring case, are
                    // reported. Each result holds just ID, CreationTime, LastWriteTime and
                    // ItemType, copied from the input item.
                    if( string.Compare(v["ItemType"].ToString(), "Component", true) != 0
                        && string.Compare(v["ItemType"].ToString(), "Document", true) != 0 ) continue;
                    IDictionary<string, object> tmp = new Dictionary<string, object>();
                    tmp.Add("ID", v["ID"]);
                    tmp.Add("CreationTime", v["CreationTime"]);
                    tmp.Add("LastWriteTime", v["LastWriteTime"]);
                    tmp.Add("ItemType", v["ItemType"]);
                    returnList.Add(tmp);
                }
            }
            logger.DebugFormat("After SaveComponent");
            return returnList;
        }
        
        /// <summary>
        /// 強制上書き対象かどうかを判断します。
        /// </summary>
        private bool IsForceSaveTarget(string applicationName, string version)
        {
            // A force save applies only to the two application names checked below, compared
            // ignoring case, and only when no version is supplied. Example: the main application
            // with a null or empty version returns true, with version 2 it returns false, and any
            // other application returns false.
            bool forceSave = false;
            if( string.Compare(applicationName, @"SelsavikBlankApplication.exe", true) == 0 )
            {
                // VSDD-Verify
                if( string.IsNullOrEmpty(version) )
                {
                    forceSave = true;
                }
            }
            else if( string.Compare(applicationName, @"SelsavikMain.exe", true) == 0 )
            { 
                //VSDD-Make
                if( string.IsNullOrEmpty(version) )
                {
                    //版数なしの最新を選択して、登録する場合
                    forceSave = true;
                }
            }
            return forceSave;
        }

        private void GetComponentInfosFromKey( string id, out string title, out string type, out string comment )
        {
            // Reads only the first row returned for the component ID. All three outputs stay null
            // when no row is found.
            IDbComponent compHandling = DBManager.GetServerHandling("Component") as IDbComponent;
            title = null;
            type = null;
            comment = null;
            Hashtable inputPram = new Hashtable() {{ "@componentId", id }};
            using( VSDDDataReader reader = compHandling.LoadComponent( inputPram ) )
            {
                if( reader.Read() )
                {
                    title = reader.GetString("Name");
                    type = reader.GetString("Type");
                    comment = reader.GetString("Comment");
                }
            }
        }

        private bool CheckCommentUpdate( IList<IDictionary<string,object>> newItems, IList<IEntityKey> oldKeysInDb, out string comment )
        {
            // Returns true at the first pair where an incoming item's Title and Type equal the
            // stored ones but its Comment differs, and hands back the incoming comment. Each pair
            // costs one database read, so n items and m keys take up to n×m loads. Example: stored
            // Part, SM, old against incoming Part, SM, new returns true with comment new.
            bool ret = false;
            comment = null;
            foreach( IDictionary<string,object> newValue in newItems )
            {
                foreach( IEntityKey oldKey in oldKeysInDb )
                {
                    string newTitle = newValue["Title"] as string;
                    string newType = newValue["Type"] as string;
                    string newComment = newValue["Comment"] as string;
                    string oldTitle = null;
                    string oldType = null;
                    string oldComment = null;
                    GetComponentInfosFromKey( oldKey.Handle, out oldTitle, out oldType, out oldComment );
                    if( newTitle.Equals(oldTitle) && newType.Equals(oldType) && !newComment.Equals(oldComment) )
                    {
                        ret = true;
                        comment = newComment;
                        break;
                    }
                }
                // The break above leaves only the inner loop; this check ends the outer one once a
                // match is found.
                if( ret )
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 同名コンポーネントの対象がないかをチェック
        /// </summary>
        /// <param name="v"></param>
        private void CheckSameNameInOtherFolder(IList<IDictionary<string, object>> items )
        {
            // Passes a null command context along with the items to
            // FuncCheckSameNameInOtherFolder.
            FuncCheckSameNameInOtherFolder funcCheckSameNameInOtherFolder = new FuncCheckSameNameInOtherFolder( FuncData );
            funcCheckSameNameInOtherFolder.CheckSameNameInOtherFolder(null, items );
        }
    }
}
