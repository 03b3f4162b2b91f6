/*
 * Finds the existing parts that loading or updating a component path would hit, and raises
 * PathDuplicateException when the path clashes with other parts of the same name. The single-key
 * LoadUpdateTarget looks up the exact path through FuncCheckExisting4WCF and, for SEM and MOL
 * paths, also tries the counterpart type. The list overloads either reuse that lookup or, when a
 * uniqueness check applies, search by name and type with GetSameNameAndType, filter rows with
 * IsTargetComponent, and collect every clash before throwing. The batch overload runs this check
 * for each Component item and merges the results and clashes. The duplicate-name setting is cached
 * in two instance fields after its first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    [CLSCompliant(false)]
    public class FuncLoadUpdateTarget : BaseFunction
    {

        #region Private Fields

        /// <summary>
        /// Set to true on the first call to BDuplicatedNameCheckSettingAllow, even when loading the
        /// setting fails, so the setting is read at most once per instance.
        /// </summary>
        private bool isLoadSetting = false;

        /// <summary>
        /// Cached result of BDuplicatedNameCheckSettingAllow: true only when the loaded uniqueness
        /// setting was 0, and false if loading threw.
        /// </summary>
        private bool uniquePartsSetting = false;

        #endregion

        #region Constructor

        public FuncLoadUpdateTarget(FuncData funcData)
            : base(funcData)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Load更新対象のシステム情報（WCSD実装用）
        /// </summary>
        /// <param name="commandContext">The command context.</param>
        /// <param name="objectType">objectType</param>
        /// <param name="key">Partsの中身</param>
        /// <param name="ownkey">部品表を指している部品</param>
        /// <returns>Partsの中身</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEntityKey LoadUpdateTarget(CommandContext commandContext, string objectType, IEntityKey key,
            IEntityKey ownkey)
        {

            IEntityKey iReturn = null;

            // if 部品表．中身がNullまたは空文字．
            if (key != null)
            {
                // Handles are replaced by their real IDs on the key objects themselves, so the
                // caller's key and ownkey carry the resolved handle after this call.
                key.Handle = Component.GetRealId(key.Handle);
            }

            if (ownkey != null)
            {
                ownkey.Handle = Component.GetRealId(ownkey.Handle);
            }

            // Only paths that vSDDPath.IsTopComponent accepts are looked up; every other key
            // returns null.
            if (key != null && vSDDPath.IsTopComponent(key.Path) == false)
            {
                return null;
            }

            // check
            iReturn = GetSamePathParts(commandContext, objectType, key);

            // The parent directory is taken once and used below to build the SEM/MOL counterpart
            // path.
            string dir = vSDDPath.GetParentPath(key.Path);

            // SEMPath check (SEMパス指定時SEMおよびMOLPathを確認する)
            if (iReturn == null
                && string.Compare("SEM", vSDDPath.GetElementType(key.Path)) == 0)
            {

                // For a SEM path with title T in dir, the retry path is dir combined with T,
                // FileTypeSeparatorChar and "MOL", so a part with the same title stored as MOL is
                // returned for a SEM path.
                string path = vSDDPath.Combine(dir,
                    vSDDPath.GetElementTitle(key.Path) + vSDDPath.FileTypeSeparatorChar + "MOL");

                iReturn = GetSamePathParts(commandContext, objectType, new EntityKey(null, path));

            }

            // MOLPath check (MOLパス指定時SEMおよびSEMPathを確認する)
            if (iReturn == null
                && string.Compare("MOL", vSDDPath.GetElementType(key.Path)) == 0)
            {

                // Mirrors the SEM case; this branch runs only when nothing has been found yet and
                // the element type is MOL.
                string path = vSDDPath.Combine(dir,
                vSDDPath.GetElementTitle(key.Path) + vSDDPath.FileTypeSeparatorChar + "SEM");

                iReturn = GetSamePathParts(commandContext, objectType, new EntityKey(null, path));

            }

            // Null when neither the exact path nor, for SEM/MOL, the counterpart path exists.
            return iReturn;
        }

        /// <summary>
        /// Load更新対象のシステム情報（WEBAPI実装用）
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="objectType"></param>
        /// <param name="key"></param>
        /// <param name="ownkey"></param>
        /// <param name="withUniqueCheck"></param>
        /// <param name="withRelation"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<IEntityKey> LoadUpdateTarget(CommandContext commandContext, string objectType, IEntityKey key,
            IEntityKey ownkey, bool withUniqueCheck, bool withRelation)
        {
            // ownkey becomes a one-item exclusion list; a null ownkey gives a list holding null,
            // which IsOwnKeySameAsTargetKey treats as matching nothing.
            return LoadUpdateTarget(commandContext, objectType, key, new List<IEntityKey> { ownkey }, withUniqueCheck,
                withRelation);
        }

        /// <summary>
        /// Load更新対象のシステム情報（WEBAPI実装用）
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="objectType"></param>
        /// <param name="key"></param>
        /// <param name="excludeKeys"></param>
        /// <param name="withUniqueCheck"></param>
        /// <param name="withRelation"></param>
        /// <returns></returns>
        public IList<IEntityKey> LoadUpdateTarget(CommandContext commandContext, string objectType, IEntityKey key,
            IList<IEntityKey> excludeKeys, bool withUniqueCheck, bool withRelation)
        {
            //単一要素の場合は基本的に同一パーツを返す（SEM-MOL間の変換を含む）
            IList<IEntityKey> iReturn = new List<IEntityKey>();

            // True when the duplicate-name setting is 0; the value is read once per instance and
            // then cached.
            bool isUnique = BDuplicatedNameCheckSettingAllow(commandContext);

            //パーツ追加こちらの制約が逆転しているのでパーツ追加に合わせるため、判定を入れ替え
            if (!withUniqueCheck || isUnique)
            {
                // The short path runs when no uniqueness check is requested or the setting is 0:
                // only the single-key lookup is used, and excludeKeys and withRelation are not
                // consulted.
                var existingPartsAry = LoadUpdateTarget(commandContext, objectType, key, null);
                if (existingPartsAry != null)
                {
                    // The found path is compared ignoring case, so an exact match or a case-only
                    // difference returns the found part.
                    if (string.Compare(existingPartsAry.Path, key.Path, true) == 0)
                    {
                        // 大文字小文字以外が同じであれば、そのパーツを返す
                        iReturn = new List<IEntityKey> { existingPartsAry };
                    }
                    else
                    {
                        // 大文字小文字に違いがあるのなら、パス重複エラーを返す。
                        var pathDuplicateBuilder = new PathDuplicateListBuilder();
                        // Reached only when the paths differ even ignoring case, for example when
                        // the lookup matched the SEM/MOL counterpart; the pair is thrown as a
                        // duplicate of key.Path.
                        pathDuplicateBuilder.Add(key.Path, existingPartsAry.Path);
                        throw new PathDuplicateException(pathDuplicateBuilder);
                    }
                    return iReturn;
                }
                // When nothing is found the result is an empty list, not null.
                return iReturn;
            }

            //HandlingPath
            if (key != null)
            {
                // From here the full check runs; the handles of key and of each exclusion key are
                // resolved on the objects themselves, and null keys and null handles are skipped.
                key.Handle = Component.GetRealId(key.Handle);
            }

            if (excludeKeys != null)
            {
                foreach (var item in excludeKeys)
                {
                    if (item != null && item.Handle != null)
                    {
                        item.Handle = Component.GetRealId(item.Handle);
                    }
                }
            }

            //componentPath
            var componentPath = (key != null) ? key.Path : string.Empty;

            // if componentPathがNull
            if (string.IsNullOrEmpty(componentPath))
            {
                // A null key also ends here, because componentPath is then empty.
                throw new ArgumentException("componentPath is null.");
            }

            //parts name
            var componentName = vSDDPath.GetDisplayName(componentPath);

            // if componentPathから名前が取れないなら   
            if (string.IsNullOrEmpty(componentName))
            {
                // A path without a display name returns null rather than an empty list, so callers
                // must handle both results.
                return null;
            }

            //parts type
            var componentType = vSDDPath.GetElementType(componentPath);

            // componentTypeからタイプが取れないなら   
            if (string.IsNullOrEmpty(componentType))
            {
                // Same null result as above when no element type can be taken from the path.
                return null;
            }

            // Clashes for the path and for its relation path are gathered here and thrown together
            // at the end.
            var throwPathList = new PathDuplicateListBuilder();

            // check
            // 更新対象 check
            var updateTarget = GetSamePathParts(commandContext, objectType, key);

            // if 更新対象 exists
            if (updateTarget != null)
            {
                // An exact-path hit is returned, and the name search for the main path is skipped.
                iReturn.Add(updateTarget);
            }
            else
            {
                // else 存在しない
                var list = GetSameNameAndType(componentName, componentType, excludeKeys);

                // Otherwise every same-name part of the checked types, minus the exclusion keys,
                // is a candidate clash.
                if (list != null && list.Count > 0)
                {
                    // if スローするPathリンクドリスト
                    foreach (var item in list)
                    {
                        // The comparison is case-sensitive, so a part at the same path with
                        // different case counts as a clash; each clash is recorded as the pair
                        // (componentPath, found path).
                        if (!item.Path.Equals(componentPath))
                        {
                            throwPathList.Add(componentPath, item.Path);
                        }
                    }
                }
            }

            // relation部品 path
            var relationPath = vSDDPath.GetRelationPath(componentPath);

            // if relation部品があるのなら、かつ制約チェック　
            if (withRelation && !string.IsNullOrEmpty(relationPath))
            {
                // relation部品名から部品タイプを取得
                string relationType = vSDDPath.GetElementType(relationPath);

                // relation部品 check
                // 更新対象 check
                var relationUpdateTarget =
                    GetSamePathParts(commandContext, objectType, new EntityKey(null, relationPath));

                // if 部品が存在する
                if (relationUpdateTarget != null)
                {
                    // ReturnListにadd
                    iReturn.Add(relationUpdateTarget);
                }
                else
                {
                    // else
                    IList<IEntityKey> eklist = null;
                    // When the relation part does not exist, the exclusion keys are rebuilt as
                    // path-only keys with their type changed to relationType, so they can match
                    // found parts only by path.
                    if (excludeKeys != null)
                    {
                        foreach (var item in excludeKeys)
                        {
                            if (item != null)
                            {
                                if (eklist == null)
                                {
                                    // eklist stays null when excludeKeys is null or holds only
                                    // nulls, and GetSameNameAndType then excludes nothing.
                                    eklist = new List<IEntityKey>();
                                }
                                eklist.Add(new EntityKey(null, vSDDPath.ChangeType(item.Path, relationType)));
                            }
                        }
                    }
                    // The search uses the main part's display name together with the relation
                    // type.
                    var relationList = GetSameNameAndType(componentName, relationType, eklist);

                    if (relationList != null && relationList.Count > 0)
                    {
                        // if スローするPathリンクドリスト
                        foreach (var item in relationList)
                        {
                            // Same case-sensitive rule as for the main path; clashes here are
                            // recorded against relationPath.
                            if (!item.Path.Equals(relationPath))
                            {
                                throwPathList.Add(relationPath, item.Path);
                            }
                        }
                    }
                }
            }


            // Thrown only after both checks, so one exception lists every clash; any parts already
            // gathered in iReturn are discarded.
            if (throwPathList.Count() > 0)
            {
                // Pathリンクドリストのカウントが0以上ならエラーをスローする
                throw new PathDuplicateException(throwPathList.PathList);
            }

            // Holds zero, one or two keys: the part at the path and, when withRelation is set, the
            // part at its relation path.
            return iReturn;
        }

        /// <summary>
        /// 指定した名称と部品種類で同名同部品種類の部品を取得します。
        /// </summary>
        /// <param name="componentName">部品名称。</param>
        /// <param name="componentType">部品種類。</param>
        /// <param name="ownKey">自分の部品</param>
        /// <returns>部品キーのリスト。</returns>
        public IList<IEntityKey> GetSameNameAndType(string componentName, string componentType,
            IEntityKey ownKey)
        {
            // ownKey is wrapped in a one-item list; a null ownKey excludes nothing.
            return GetSameNameAndType(componentName, componentType, new List<IEntityKey>() { ownKey });
        }

        /// <summary>
        /// 指定した名称と部品種類で同名同部品種類の部品を取得します。
        /// </summary>
        /// <param name="componentName">部品名称。</param>
        /// <param name="componentType">部品種類。</param>
        /// <param name="excludeKeys">自分の部品</param>
        /// <returns>部品キーのリスト。</returns>
        public IList<IEntityKey> GetSameNameAndType(string componentName, string componentType,
            IList<IEntityKey> excludeKeys)
        {
            // returnList
            IList<IEntityKey> sameNameANDTypsList = new List<IEntityKey>();

            IDbComponent componentDb = DBManager.GetServerHandling("Component") as IDbComponent;
            // Which types count as the same kind depends on the assembly/parts uniqueness setting,
            // which GetCheckTargetTypes reads.
            IList<string> targetTypes = GetCheckTargetTypes(componentType);

            using (VSDDDataReader dr = componentDb.LoadComponentsByName(componentName, targetTypes))
            {
                while (dr.Read())
                {
                    string targetId = dr.GetString("ComponentID");
                    string parentId = dr.GetString("ParentID");
                    string type = dr.GetString("Type");
                    // IsTargetComponent drops types outside its list and parts whose parent maps
                    // to the trash folder.
                    if (IsTargetComponent(type, parentId))
                    {
                        //パーツ追加に合わせ
                        //if 同じ部品かどうか確認
                        string targetPath = componentDb.FindComponentPath(targetId);
                        // The path is looked up for each row before it is compared with the
                        // exclusion keys, which match either by handle or by path.
                        if (!IsOwnKeySameAsTargetKey(excludeKeys, targetId, targetPath))
                        {
                            sameNameANDTypsList.Add(new EntityKey(targetId, targetPath));
                        }
                    }
                }
            }

            // An empty list when nothing matches; this method does not return null.
            return sameNameANDTypsList;
        }
        #endregion

        #region Private Method
        private bool IsOwnKeySameAsTargetKey(IEntityKey ownKey, string targetId, string targetPath)
        {

            if (ownKey == null)
            {
                return false;
            }

            // A key with neither a handle nor a path matches nothing.
            if (string.IsNullOrEmpty(ownKey.Handle) && string.IsNullOrEmpty(ownKey.Path))
            {
                return false;
            }

            // The handle is checked first, and case-sensitively, against the ComponentID read from
            // the row.
            if (!string.IsNullOrEmpty(ownKey.Handle) && ownKey.Handle.Equals(targetId))
            {
                return true;
            }

            var ownPath = ownKey.Path;

            // Full paths are cut down with GetElementPath so that they compare against the element
            // path returned by FindComponentPath.
            if (vSDDPath.IsPathFull(ownPath))
            {
                ownPath = vSDDPath.GetElementPath(ownPath);
            }

            if (!string.IsNullOrEmpty(ownPath) && ownPath.Equals(targetPath))
            {
                return true;
            }

            return false;
        }

        private IEntityKey GetSamePathParts(CommandContext commandContext, string objectType, IEntityKey key)
        {

            // A new FuncCheckExisting4WCF is built on the same FuncData for each lookup.
            FuncCheckExisting4WCF fce = new FuncCheckExisting4WCF(FuncData);
            return fce.CheckExisting4WCF(commandContext, objectType, key);

        }

        private bool BDuplicatedNameCheckSettingAllow(CommandContext commandContext)
        {
            // Returns the cached value after the first call, whether that call succeeded or
            // failed.
            if (isLoadSetting)
            {
                return uniquePartsSetting;
            }
            // The flag is set before loading, so a failed load is not retried and later calls
            // return false.
            isLoadSetting = true;

            try
            {
                FuncLoadUniqueSettingBetweenSameTypes funcUniqueness =
                    new FuncLoadUniqueSettingBetweenSameTypes(FuncData);
                int config = funcUniqueness.LoadUniqueSettingBetweenSameTypes(commandContext);
                // if ユニーク判定Type 0になってので制約はかけない
                uniquePartsSetting = (config == 0);
                return uniquePartsSetting;

            }
            catch
            {
                // Any exception is logged and swallowed, and the method then returns false.
                logger.Error("Error occors in FuncLoadDuplicatedNameCheckSetting");
            }

            return false;
        }


        /// <summary>
        /// Check for exclusion objects
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public bool IsTargetComponent(string type, string parentId)
        {

            bool retVal = false;

            // Type matching ignores case; BEND and SDDBEND also match with any suffix after "$",
            // for example "BEND$X".
            if (string.Compare(type, "ASSY", true) == 0
                || string.Compare(type, "SEM", true) == 0
                || string.Compare(type, "SM", true) == 0
                || string.Compare(type, "SDD", true) == 0
                || string.Compare(type, "SDD-B", true) == 0
                || string.Compare(type, "BEND", true) == 0
                || type.StartsWith("BEND$", StringComparison.InvariantCultureIgnoreCase)
                || string.Compare(type, "SDDBEND", true) == 0
                || type.StartsWith("SDDBEND$", StringComparison.InvariantCultureIgnoreCase)
                || string.Compare(type, "MOL", true) == 0
                || string.Compare(type, "SHEET", true) == 0
                || string.Compare(type, "PLAN", true) == 0
                || string.Compare(type, "NONSM", true) == 0
                || string.Compare(type, "WELD-TP", true) == 0
                || string.Compare(type, "TUBEPROC", true) == 0
                || string.Compare(type, "TUBEASSY", true) == 0
                || string.Compare(type, "TUBESEM", true) == 0)
            {
                // if 制約中の設定
                retVal = true;

                // ユニーク設定OffならもうRoot Checkしない
                if (parentId.LastIndexOf("c") == 0x20)
                {
                    // Reached only when the last "c" in parentId is at index 0x20. If the setting
                    // is not 0, the check moves up to the parent's own ParentID; if the setting is
                    // 0, the part is excluded. A null command context is passed, so the cached
                    // value is used if one is already loaded.
                    if (!BDuplicatedNameCheckSettingAllow(null))
                    {
                        // ParentIDから親を取る
                        parentId = GetParentId(parentId);
                    }
                    else
                    {
                        // The part is excluded here, but the trash check below still runs and can
                        // only leave it excluded.
                        retVal = false;
                    }
                }

                // Check parent folder
                // Load parent IDFolder
                string nodeIdFolder = ((IDbFolder)DBManager.GetServerHandling("Folder")).GetNodeIdOfMaxHop(parentId);
                // if IDFolderが取れている且つTrashフォルダ
                if (!string.IsNullOrEmpty(nodeIdFolder) && (IdUtil.TrashFolderID.Equals(nodeIdFolder)))
                {
                    // A part whose parentId maps through GetNodeIdOfMaxHop to IdUtil.TrashFolderID
                    // is not a target, whatever its type.
                    retVal = false;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Load更新対象のシステム情報（WCSD実装用）
        /// </summary>
        /// <param name="commandContext">The command context.</param>
        /// <param name="objectType">objectType</param>
        /// <param name="items">FilePathが含まれるコレクション</param>
        /// <param name="withUniqueCheck"></param>
        /// <param name="withRelation"></param>
        /// <returns>更新対象（WCSD固有のPartsです）</returns>
        /// <exception cref="Fenvilin.VSDD.Components.PathDuplicateException">不整合なシステム情報が存在した場合</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<IEntityKey> LoadUpdateTarget(CommandContext commandContext,
            string objectType,
            IList<IDictionary<string, object>> items,
            bool withUniqueCheck = false,
            bool withRelation = false)
        {
            // A null or empty list, or a null first item, is rejected with ArgumentNullException.
            if (items == null || items.Count <= 0 || items[0] == null)
            {
                throw new ArgumentNullException();
            }

            //出力用
            IList<IEntityKey> ret = new List<IEntityKey>();

            //不整合なシステム情報をまとめてスローしてやる
            var throwPathList = new PathDuplicateListBuilder();

            //同じ部品表以下の部品取得のキャッシュ
            var partsParentCache = new Dictionary<string, IList<IEntityKey>>();

            // Items whose ItemType is not "Component" are skipped.
            foreach (IDictionary<string, object> item in items)
            {
                var type = item["ItemType"] as string;

                //単なる伝搬
                //if typeがComponent
                if ("Component".Equals(type))
                {
                    var path = item["Path"] as string;
                    try
                    {
                        //各部品のチェック
                        IList<IEntityKey> parts = null;
                        // When ParentPartsPath is given, the parent's existing children become
                        // exclusion keys for this item's check.
                        if (item.ContainsKey("ParentPartsPath")
                            && !string.IsNullOrEmpty(item["ParentPartsPath"].ToString()))
                        {
                            string parentPartsPath = item["ParentPartsPath"].ToString();
                            // Children are loaded once per parent path, and a null result from
                            // GetSubComponentList is cached too.
                            if (partsParentCache.ContainsKey(parentPartsPath))
                            {
                                parts = partsParentCache[parentPartsPath];
                            }
                            else
                            {
                                parts = GetSubComponentList(parentPartsPath);
                                partsParentCache[parentPartsPath] = parts;
                            }
                        }

                        // With the default withUniqueCheck of false, this call takes the short
                        // path of the list overload, so the exclusion keys are not used.
                        var same = LoadUpdateTarget(commandContext,
                            objectType,
                            new EntityKey(null, path),
                            parts,
                            withUniqueCheck,
                            withRelation);
                        if (same != null)
                        {
                            // Concat builds a new list each time, so ret keeps the items in their
                            // original order.
                            ret = ret.Concat(same).ToList();
                        }
                    }
                    catch (PathDuplicateException e)
                    {
                        // A clash on one item is collected and the loop continues, so every item
                        // is checked before the combined exception is thrown.
                        throwPathList.Add(e.PathList);
                    }

                    //そもパーツそれぞれのチェック
                    if (LoadUniqueSettingBetweenAssyAndParts())
                    {
                        //自身のタイトル
                        var thisPartTitle = path != null ? vSDDPath.GetElementTitle(path) : string.Empty;

                        //if 同じタイトルが同時にOpenされているか否か（自分自身をはねる）
                        foreach (IDictionary<string, object> test in items)
                        {

                            // When the assembly/parts uniqueness setting is 1, each Component
                            // item's title is compared with every other Component item's title;
                            // the setting is read again from the database for each item.
                            var testtype = test["ItemType"] as string;
                            //if typeがComponent
                            if ("Component".Equals(testtype))
                            {
                                var testpath = test["Path"] as string;
                                // check
                                //（同じパーツじゃない＆同じタイトルがいるか否か）
                                var testPartTitle = testpath != null ? vSDDPath.GetElementTitle(testpath) : string.Empty;
                                // Two different paths, compared case-sensitively, with equal
                                // titles from GetElementTitle throw ApplicationException at once,
                                // ahead of any collected duplicates; an item compared with itself
                                // is skipped because its path is equal.
                                if (string.Compare(path, testpath) != 0
                                    && string.Compare(thisPartTitle, testPartTitle) == 0)
                                {
                                    //同時にOpenされているなら例外
                                    throw new ApplicationException("Same title exists in argument components");
                                }
                            }
                        }
                    }
                }
            }

            //Return
            if (throwPathList != null && throwPathList.Count() > 0)
            {
                // スローするPathリンクドリスト
                throw new PathDuplicateException(throwPathList);
            }
            // Reached only when there are no clashes; ret then holds the found parts of all items
            // in order.
            return ret;
        }

        ///  <summary>
        ///  指定したComponentIDを持つ部品のparent部品IDを取得する
        ///  </summary>
        ///  <param name="id">ComponentID</param>
        ///  <returns>ComponentIDを持つ部品のparent部品ID</returns>
        private string GetParentId(string id)
        {
            // Returns the ParentID of the first row for the ID, or null when no row exists.
            IDbComponent db = DBManager.GetServerHandling("Component") as IDbComponent;
            string ret = null;
            var paramMap = new System.Collections.Hashtable { { "@componentId", id } };
            using (VSDDDataReader dr = db.LoadComponent(paramMap))
            {
                if (dr.Read())
                {
                    ret = dr.GetString("ParentID");
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定した部品種類で同名部品種類の部品を取得します。
        /// </summary>
        /// <param name="type">部品種類。</param>
        /// <returns>部品キーのリスト。</returns>
        public IList<string> GetCheckTargetTypes(string type)
        {
            // Check duplication name
            var isUnique = LoadUniqueSettingBetweenAssyAndParts();
            // The assembly/parts setting is read afresh on every call; unlike the duplicate-name
            // setting, it is not cached.
            return GetCheckTargetTypes(type, isUnique);
        }

        /// <summary>
        /// 指定した部品種類で同名部品種類の部品を取得します。
        /// </summary>
        /// <param name="type">部品種類。</param>
        /// <param name="isUnique2">アセンブリと部品で同名否か判定</param>
        /// <returns>部品キーのリスト。</returns>
        public IList<string> GetCheckTargetTypes(string type, bool isUnique2)
        {
            // A null or empty type returns null; otherwise the type list comes from
            // ComponentFunctions.
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            var uniqueSetting = isUnique2;
            return ComponentFunctions.GetCheckTargetTypes(type, uniqueSetting);
        }

        private bool LoadUniqueSettingBetweenAssyAndParts()
        {
            FuncLoadUniqueSettingBetweenOtherTypes funcUnique = new FuncLoadUniqueSettingBetweenOtherTypes(FuncData);
            // True only when the loaded value is 1; null is passed as the command context.
            return (funcUnique.LoadUniqueSettingBetweenOtherTypes(null) == 1);
        }

        private bool IsOwnKeySameAsTargetKey(IList<IEntityKey> excludeKeys, string targetId, string targetPath)
        {
            // A null list excludes nothing, and null entries inside it match nothing in the
            // single-key overload.
            if (excludeKeys == null)
            {
                return false;
            }
            foreach (var item in excludeKeys)
            {
                if (IsOwnKeySameAsTargetKey(item, targetId, targetPath))
                {
                    return true;
                }
            }
            return false;
        }

        // Gets a list of child parts below the same folder path.
        private IList<IEntityKey> GetSubComponentList(string parentPath)
        {
            // The batch overload calls this only with a non-empty path.
            if (string.IsNullOrEmpty(parentPath))
            {
                throw new ApplicationException();
            }
            string parentId = null;
            ComCheckExisting ce = new ComCheckExisting(FuncData);
            string resultPath;
            // Resolves the parent path to its ID through ComCheckExisting; an unknown path returns
            // null.
            if (!ce.CheckExisting(null, "Component", null, parentPath, out parentId, out resultPath))
                return null;

            //Sub-components are not target of the search because they do not have child components
            if (!parentId.EndsWith("c"))
                return null;

            IDbComponent componentDb = FuncData.DBManager.GetServerHandlingComponent();
            IList<IEntityKey> list = new List<IEntityKey>();
            using (VSDDDataReader dr = componentDb.SelectComponentsFromParentID(parentId))
            {
                while (dr.Read())
                {
                    // Each child's path is resolved by ID with the same ComCheckExisting, and
                    // childId receives the resolved ID back through out.
                    string childId = dr.GetString("ComponentID");
                    string childPath = null;
                    ce.CheckExisting(null, "Component", childId, null, out childId, out childPath);
                    list.Add(new EntityKey(childId, childPath));
                }
            }
            // Null when the parent is missing or its ID does not end in "c"; otherwise the list
            // holds one key per child and may be empty.
            return list;
        }

        #endregion

        #region Field

        private static readonly ILog logger = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
