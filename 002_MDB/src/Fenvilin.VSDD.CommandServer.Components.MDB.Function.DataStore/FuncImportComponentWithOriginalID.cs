/*
 * Imports an exported component tree into the component store while keeping each component's
 * original ID. The public entry first validates the whole tree with CheckImportPossiblity. That
 * check compares each component with any stored one of the same real ID (path, structure kind and
 * last-write time) and throws ImportFailException on conflicts; a result of false means nothing in
 * the import is newer. ImportComponent then walks the tree recursively: it deletes and
 * re-registers existing entries, links related partners and copies vault files. The importInfo
 * dictionary is state shared across that recursion; besides the caller's paths, it carries the
 * current parent path, the owner's vault folder and one vault folder for each parent ID.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Document;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Operation;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Semi;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Commons.Model;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;
using Fenvilin.VSDD.Shell;
using Component = Fenvilin.VSDD.Components.Component;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore
{
public class FuncImportComponentWithOriginalID : BaseFunction
{
  #region Private

    /// <summary>
    /// Kinds of component tree that decide which checks and folder layouts apply;
    /// IdentifyDataStructure assigns one to each component.
    /// </summary>
    private enum DataStructure
    {
        Parts,              //部品
        StandardAssy,       //標準アセンブリ
        ReferenceAssy,      //部品表アセンブリ
        RelatedParts,       //関連部品
    }

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


  #endregion

  #region constractors

    public FuncImportComponentWithOriginalID(FuncData funcData)
        : base(funcData)
    {
    }

  #endregion

  #region Public

    /// <summary>
    ///  コンポーネントデータインポート独自ID維持
    /// </summary>
    /// <param name="componentData"></param>
    /// <param name="importInfo"></param>
    public void ImportCompornentWithOriginalID(ComponentData componentData, Dictionary<string, string> importInfo)
    {
        if(componentData == null || importInfo == null)
        {
            throw new ArgumentNullException("componentData");
        }

        // 検証処理をチェックする
        bool checkImport = this.CheckImportPossiblity(componentData, importInfo["ImportPath"], null);

        // CheckImportPossiblity throws for conflicts itself. It returns false only when a stored
        // component with the same ID exists and no imported timestamp is newer, which is reported
        // here as an unchanged import.
        if(!checkImport)
        {
            // 検証エラー処理
            throw new ImportFailException(new ImportErrorMessages(
                    "No need to Import because LastWriteTime is same",
                    ImportErrorMessages.ErrorReasonEnum.LastWriteTimeIsSame,
                    vSDDPath.Combine(importInfo["ImportPath"], componentData.Name)));
        }

        // データをインポートする
        this.ImportComponent(componentData, importInfo);

    }

  #endregion

  #region Private method

    /// <summary>
    /// 検証処理
    /// </summary>
    /// <param name="componentData"></param>
    /// <param name="parentComponentData"></param>
    /// <returns></returns>
    private bool CheckImportPossiblity(ComponentData componentData, string importPath, ComponentData parentComponentData = null)
    {
        // Starts as false. Branches below set it to true only when the import would change
        // something, and conflicts throw instead of returning.
        bool checkImportPossiblity = false;

        IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
        IDbRelatedPart dbRelatedPart = FuncData.DBManager.GetServerHandlingRelatedPart();

        // IDを取得
        string realId = Component.GetRealId(componentData.OLDcomponentId);

        // インポート対象コンポーネントIDがDBに存在するか
        bool hasUniqueId =  dbComponent.IsExistComponent(realId);

        // データ構造を判定
        DataStructure dataStructure = this.IdentifyDataStructure(componentData);

        // ディレクトリ取得
        string targetPath = vSDDPath.Combine(importPath, componentData.Name);

        // パレンツ部品が存在する場合の処理
        if(parentComponentData != null)
        {
            // The nested path is used only when the parent is a standard assembly; children of a
            // reference assembly keep the flat importPath/Name path. A parent is passed only by
            // the recursive checks for components whose ID is not yet stored.
            DataStructure parentDataStructure = this.IdentifyDataStructure(parentComponentData);
            if(parentDataStructure.Equals(DataStructure.StandardAssy))
            {
                targetPath = vSDDPath.Combine(importPath, vSDDPath.Combine(parentComponentData.Name, componentData.Name));
            }
        }

        // ユニークIDがDBに存在したら、以下の検証を行う
        if (hasUniqueId)
        {
            // For an existing ID, the stored path must equal the computed one exactly, or the
            // import fails before any timestamp is compared.
            string componentId = realId;

            // パスを取得
            string dbComponentPath = dbComponent.FindComponentPath(componentId);

            //ディレクトリーがDBに格納していると違います。
            if(targetPath != dbComponentPath)
            {
                throw new ImportFailException(new ImportErrorMessages(
                    "ComponentPath is defferent",
                    ImportErrorMessages.ErrorReasonEnum.DirectoryIsDifferent,
                    dbComponentPath));
            }

            // The checks below test CompareDateTime results for exactly -1 (import older) and 1
            // (import newer); an equal time (0) leaves the result false.
            int compareDateTime = -1;
            ComponentFormatVersion dbComponentFormatVersion = dbComponent.GetFormatVersion(componentId);
            FuncLoadComponentReference funcLoadComponentReference = new FuncLoadComponentReference(FuncData);
            Dictionary<string, vSDDComponentReferenceInfo> referenceAssy = null;
            Hashtable hash = null;

            switch (dataStructure)
            {
                // A plain part fails when the related-ID lookup for it returns more than one ID.
                // Otherwise an older time fails, a newer time allows the import, and an equal time
                // leaves false.
                case DataStructure.Parts:

                    // インポート対象部品が関連部品を指してたらエラー
                    if (dbRelatedPart.GetRelatedIDwithOwn(componentId).Count > 1)
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "Duplicate Component have Related Data",
                            ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                            dbComponentPath));
                    }

                    compareDateTime = this.CompareDateTime(componentData.LastWriteTime, componentId);

                    // 更新日時が古い
                    if (compareDateTime == -1)
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "LastWriteTime of ImportComponent is old",
                            ImportErrorMessages.ErrorReasonEnum.ImportComponentLasWriteTimeIsOld,
                            dbComponentPath));
                    }
                    else if (compareDateTime == 1)
                    {
                        checkImportPossiblity = true;
                    }

                    break;

                case DataStructure.StandardAssy:

                    // A standard assembly may only replace a stored component that is not in
                    // reference-assembly format; the timestamp rule then matches the plain-part
                    // case.
                    if (dbComponentFormatVersion.Equals(ComponentFormatVersion.ReferenceAssembly))
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "Duplicate Component is RefernceAssy",
                            ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                            dbComponentPath));
                    }

                    compareDateTime = this.CompareDateTime(componentData.LastWriteTime, componentId);

                    // 更新日時が古い
                    if (compareDateTime == -1)
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "LastWriteTime of ImportComponent is old",
                            ImportErrorMessages.ErrorReasonEnum.ImportComponentLasWriteTimeIsOld,
                            dbComponentPath));
                    }
                    else if (compareDateTime == 1)
                    {
                        checkImportPossiblity = true;
                    }


                    break;

                case DataStructure.ReferenceAssy:

                    // A reference assembly may only replace a stored reference assembly; the whole
                    // tree is then compared entry by entry.
                    if (!dbComponentFormatVersion.Equals(ComponentFormatVersion.ReferenceAssembly))
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "Duplicate Component is StandardAssy",
                            ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                            dbComponentPath));
                    }

                    // 部品表アセンブリ情報の取得
                    referenceAssy = funcLoadComponentReference.LoadComponentReference(new Dictionary<string, int> { { componentId, 0 } });

                    // インポート対象コンポート構成
                    Dictionary<string, string[]> importData = this.GetStructureByID(importPath, componentData);

                    // DB内コンポート構成
                    Dictionary<string, string[]> dbData = this.GetStructureByID(string.Empty, referenceAssy);

                    // 更新日時の比較・ユニークの検証・構造検証
                    if (!importData.Keys.SequenceEqual(dbData.Keys))
                    {
                        // Both dictionaries are filled breadth-first with sorted children, so the
                        // IDs must match in order as well as in content; an added, removed or
                        // moved ID fails here.
                        throw new ImportFailException(new ImportErrorMessages(
                            "ComponentStructure is defferent",
                            ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                            dbComponentPath));
                    }

                    // One comparison is collected for each entry of the imported tree, keyed by
                    // its original ID, so the stored time is found under the same ID.
                    List<int> compareDateTimeList = new List<int>();

                    foreach (KeyValuePair<string,string[]> data in importData)
                    {
                        // ユニークデータの検証
                        PathDuplicateListBuilder pathDuplicateListBuilder = this.IsUniqueData(null, data.Value[1], true);

                        // With isExistDuplicateID true, only a PathDuplicateException fills the
                        // builder, so entries found at their own path do not count as duplicates.
                        if(pathDuplicateListBuilder.Count() > 0)
                        {
                            // ユニークエラー
                            throw new ImportFailException(new ImportErrorMessages(
                                "Unique Error",
                                ImportErrorMessages.ErrorReasonEnum.Unique,
                                pathDuplicateListBuilder.PathList[data.Value[1]][0].TargetPath));
                        }

                        // 部品表アセンブリのインポートファイルは比較対象日時が古いでもインポートする
                        compareDateTime = this.CompareDateTime(data.Value[0], data.Key);

                        // Older entries do not fail here on their own, unlike the single-component
                        // cases above.
                        compareDateTimeList.Add(compareDateTime);
                    }

                    bool boolComparison = false;
                    // Throws when the tree mixes older and newer entries. Example: results [1, 0,
                    // -1] intersect to {1, -1} and sort to [-1, 1], which equals this list, so the
                    // import fails; [-1, 0] gives [-1] and passes on.
                    List<int> compareWriteTimeAllValues = new List<int>(){
                        -1,
                        1
                    };

                    var compareWriteTimeIsOldList = compareDateTimeList.Intersect(compareWriteTimeAllValues);
                    compareWriteTimeIsOldList = compareWriteTimeIsOldList.OrderBy(x => x);
                    boolComparison = compareWriteTimeAllValues.SequenceEqual(compareWriteTimeIsOldList);
                    if(boolComparison)
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "LastWriteTime of ImportComponent is old",
                            ImportErrorMessages.ErrorReasonEnum.ImportComponentLasWriteTimeIsOld,
                            dbComponentPath));
                    }


                    // Together with the fallback below, the result is true exactly when at least
                    // one entry is newer. Example: [0, 1, 0] gives [0, 1] and matches. [1, 1]
                    // gives [1], misses the first match, then matches {1} once 0 is removed. [0,
                    // -1] gives [0] and then an empty set, so the result stays false.
                    List<int> compareWriteTimeAllValuesIsNew = new List<int>(){
                        0,
                        1
                    };

                    var compareWriteTimeIsNewList = compareDateTimeList.Intersect(compareWriteTimeAllValuesIsNew);
                    compareWriteTimeIsNewList = compareWriteTimeIsNewList.OrderBy(x => x);
                    boolComparison = compareWriteTimeAllValuesIsNew.SequenceEqual(compareWriteTimeIsNewList);

                    if(!boolComparison)
                    {
                        compareWriteTimeAllValuesIsNew.Remove(0);
                        compareWriteTimeIsNewList = compareDateTimeList.Intersect(compareWriteTimeAllValuesIsNew);
                        boolComparison = compareWriteTimeAllValuesIsNew.SequenceEqual(compareWriteTimeIsNewList);
                    }

                    checkImportPossiblity = boolComparison;

                    break;

                case DataStructure.RelatedParts:

                    // A related part is judged first on its own time and then on its partner's
                    // time.
                    compareDateTime = this.CompareDateTime(componentData.LastWriteTime, componentId);

                    // 更新日時が古い
                    if (compareDateTime == -1)
                    {
                        throw new ImportFailException(new ImportErrorMessages(
                            "LastWriteTime of ImportComponent is old",
                            ImportErrorMessages.ErrorReasonEnum.ImportComponentLasWriteTimeIsOld,
                            dbComponentPath));
                    }
                    else if (compareDateTime == 1)
                    {
                        checkImportPossiblity = true;
                    }

                    // 関連IDを取得
                    hash = new Hashtable()
                    {
                        { "@ComponentId", componentId }
                    };

                    // The ID the database links to this component; it may be null or empty when no
                    // link is stored, which the branches below tell apart.
                    string relatedPartID = dbRelatedPart.SelectRelatedPartID(hash);

                    // 関連部品のパスを取得
                    string dbPareCompPath = dbComponent.FindComponentPath(relatedPartID);

                    // The partner's real ID from the import data. If that ID is already stored, it
                    // must be the very part linked in the database, and a newer partner time also
                    // allows the import.
                    string relatedPartsComponentId = Component.GetRealId(componentData.RelatedComponentData.OLDcomponentId);

                    // インポートパレンツコンポーネントの伴フラグがNONの場合
                    if(dbComponent.IsExistComponent(relatedPartsComponentId))
                    {
                        // 対象パスが異なる場合、エラー
                        if(relatedPartsComponentId != relatedPartID)
                        {
                            throw new ImportFailException(new ImportErrorMessages(
                                "RelatedComponent exists as single parts",
                                ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                                dbComponentPath));
                        }

                        compareDateTime = this.CompareDateTime(componentData.
                                                               RelatedComponentData.LastWriteTime, relatedPartID);

                        // 更新日時が古い
                        if (compareDateTime == -1)
                        {
                            throw new ImportFailException(new ImportErrorMessages(
                                "LastWriteTime of RelatedComponent is old",
                                ImportErrorMessages.ErrorReasonEnum.ImportComponentLasWriteTimeIsOld,
                                dbPareCompPath));
                        }
                        else if (compareDateTime == 1 && !checkImportPossiblity)
                        {
                            checkImportPossiblity = true;
                        }

                        break;
                    }
                    else if(!string.IsNullOrEmpty(relatedPartID))
                    {
                        // The imported partner is not stored, yet the database links this
                        // component to another part, so the structures differ.
                        throw new ImportFailException(new ImportErrorMessages(
                            "ComponentID of RelatedParts is defferent",
                            ImportErrorMessages.ErrorReasonEnum.DuplicateComponentStructureIsDifferent,
                            dbPareCompPath));
                    }

                    // Reached when neither the imported partner nor a stored link exists; the
                    // result then rests on this component's own time alone.
                    break;

                default:
                    break;
            }
        }
        else
        {
            // For a new ID no time is compared. Children are checked with this component as their
            // parent so their paths nest under a standard assembly; only exceptions from these
            // recursive calls matter, and their return values are discarded.
            foreach(var data in componentData.Components)
            {
                // 子コンポーネントの検証
                this.CheckImportPossiblity(data, importPath, componentData);
            }

            // The partner is checked without a parent, so its path is importPath plus the
            // partner's own name.
            if(dataStructure.Equals(DataStructure.RelatedParts))
            {
                // 関連コンポーネントの検証
                this.CheckImportPossiblity(componentData.RelatedComponentData, importPath);
            }

            // ユニークデータの検証
            PathDuplicateListBuilder pathDuplicateListBuilder = this.IsUniqueData(null, targetPath, false);

            // With isExistDuplicateID false, every entity already found at the target path counts
            // as a duplicate, so a new ID cannot take an occupied path.
            if(pathDuplicateListBuilder.Count() > 0)
            {
                // ユニークエラー
                throw new ImportFailException(new ImportErrorMessages(
                    "Unique Error",
                    ImportErrorMessages.ErrorReasonEnum.Unique,
                    pathDuplicateListBuilder.PathList[targetPath][0].TargetPath));
            }

            checkImportPossiblity = true;
        }

        return checkImportPossiblity;
    }

    /// <summary>
    /// インポート対象コンポーネントデータの更新日時とDB内のコンポーネントの更新日時を比較する
    /// </summary>
    /// <param name="importDataLastWriteTime"> インポート対象コンポーネント更新日時</param>
    /// <param name="DBDataComponentID">比較対象コンポーネントID</param>
    /// <returns></returns>
    private int CompareDateTime(string importDataLastWriteTime, string DBDataComponentID)
    {
        // 更新日時がの変数を初期化する
        DateTime importDateTime;
        // If the import time is missing or not in Exporter.DATETIME_FORMAT, TryParseExact leaves
        // importDateTime at DateTime.MinValue. The import then compares as older than any later
        // stored time, which the single-component checks treat as an old-time failure.
        DateTime dbComponetDateTime;

        IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();

        // The stored time is looked up by the real ID derived from the given ID.
        Hashtable hash = new Hashtable()
        {
            { "@ComponentID", Component.GetRealId(DBDataComponentID) }
        };

        //インポート対象データの更新日時を取得する
        DateTime.TryParseExact(importDataLastWriteTime,
                                        Exporter.DATETIME_FORMAT,
                                        System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                        System.Globalization.DateTimeStyles.None,
                                        out importDateTime);

        //比較対象データの更新日時を取得する
        dbComponetDateTime = dbComponent.GetLastWriteTimeByDateTimeType(hash);

        // 比較する
        return importDateTime.CompareTo(dbComponetDateTime);
    }

    /// <summary>
    /// コンポート構成を取得（ユニーク用）
    /// </summary>
    /// <param name="obj">部品表アセンブリかインポートファイルかの判断</param>
    private Dictionary<string, string[]> GetStructureByID(string importPath, object obj)
    {
        // Maps each component ID in the tree to {last-write time, path}. Database entries get an
        // empty path, and import entries get importPath/Name with no parent folders between.
        // Dictionary.Add throws ArgumentException if the same ID is reached twice.
        Dictionary<string, string[]> componentStructure = new Dictionary<string, string[]>();
        string[] lastWriteTimeList;

        IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();

        // Any other object type yields an empty dictionary.
        if (obj is Dictionary<string, vSDDComponentReferenceInfo>)
        {
            Dictionary<string, vSDDComponentReferenceInfo> referenceAssy
                = (Dictionary<string, vSDDComponentReferenceInfo>)obj;

            // 幅優先探索
            Queue<vSDDComponentReferenceInfo> queue = new Queue<vSDDComponentReferenceInfo>();
            vSDDComponentReferenceInfo componentReferenceInfo = new vSDDComponentReferenceInfo();

            // Only the first value is walked; the caller fills the dictionary from a one-entry
            // request for the assembly's own ID.
            queue.Enqueue(referenceAssy.Values.First());

            while (queue.Count != 0)
            {
                componentReferenceInfo = queue.Dequeue();
                string componentId = Component.GetRealId(componentReferenceInfo.Id);

                // キーに基づいてDBからデータを取得
                Hashtable hash = new Hashtable()
                {
                    { "@ComponentID", componentId }
                };

                // 部品情報の更新日時取得
                string lastWirteTime = dbComponent.GetLastWriteTime(hash);

                // DB内データのパスは空文字
                lastWriteTimeList = new string[2] { lastWirteTime, string.Empty };

                // 部品表アセンブリ克己に子部品の次ノードに追加、ノードというは部品のDB上のID
                componentStructure.Add(componentReferenceInfo.Id, lastWriteTimeList);

                // A related partner is added right after its owner, matching the import side,
                // where RelatedComponentData follows its owner.
                if (!string.IsNullOrEmpty(componentReferenceInfo.RelatedId))
                {
                    // キーに基づいてDBからデータを取得
                    hash = new Hashtable()
                    {
                        { "@ComponentID", Component.GetRealId(componentReferenceInfo.RelatedId) }
                    };

                    // 部品情報の更新日時取得
                    lastWirteTime = dbComponent.GetLastWriteTime(hash);

                    // DB内データのパスは空文字
                    lastWriteTimeList = new string[2] { lastWirteTime, string.Empty };

                    // 部品表アセンブリ克己に子部品の次ノードに追加、ノードというは部品のDB上のID
                    componentStructure.Add(componentReferenceInfo.RelatedId, lastWriteTimeList);
                }

                if (componentReferenceInfo.ChildComponents != null)
                {
                    // 追加は辞書順に
                    componentReferenceInfo.ChildComponents.Sort((x, y) =>
                    {
                        return string.Compare(x.Id, y.Id);
                    });

                    // 子部品の検証
                    foreach (vSDDComponentReferenceInfo childComponent in componentReferenceInfo.ChildComponents)
                    {
                        // 子部品
                        queue.Enqueue(childComponent);
                    }
                }
            }
        }
        else if (obj is ComponentData)
        {
            ComponentData componentData = (ComponentData)obj;

            // 幅優先探索
            Queue<ComponentData> queue = new Queue<ComponentData>();
            ComponentData child = new ComponentData();

            queue.Enqueue(componentData);

            while (queue.Count != 0)
            {
                child = queue.Dequeue();

                // Listにデータの存在チェックは更新日時を同じ場合
                lastWriteTimeList = new string[2] { child.LastWriteTime, vSDDPath.Combine(importPath, child.Name) };
                // Keys here are the original IDs, while the database side uses the reference-info
                // Ids; the caller compares both key sequences directly.
                componentStructure.Add(child.OLDcomponentId, lastWriteTimeList);

                if (child.RelatedComponentData != null)
                {
                    lastWriteTimeList = new string[2] { child.RelatedComponentData.LastWriteTime,
                                                        vSDDPath.Combine(importPath, child.RelatedComponentData.Name) };
                    componentStructure.Add(child.RelatedComponentData.OLDcomponentId, lastWriteTimeList);
                }

                if (child.Components != null)
                {
                    // Import children are sorted in place with ComponentData's own default
                    // ordering before being queued.
                    child.Components.Sort();

                    // 子部品の検証
                    foreach (ComponentData childComponent in child.Components)
                    {
                        queue.Enqueue(childComponent);
                    }
                }
            }
        }

        return componentStructure;
    }

    /// <summary>
    /// コンポーネントのデータ構造を判断する
    /// </summary>
    /// <param name="componentData"></param>
    /// <returns></returns>
    private DataStructure IdentifyDataStructure(ComponentData componentData)
    {
        DataStructure dataStructure;

        // Checks run in priority order: a related partner outranks the reference-assembly format,
        // which outranks having children. For example, a reference assembly that has a partner is
        // classed as RelatedParts.
        if (componentData.RelatedComponentData != null)
        {
            //関連部品
            dataStructure = DataStructure.RelatedParts;
        }
        else if (componentData.FormatVersion.Equals(ComponentFormatVersion.ReferenceAssembly))
        {
            //部品情報の参照形式がReferenceAssemblyの場合は部品表アセンブリ
            dataStructure = DataStructure.ReferenceAssy;
        }
        else if (componentData.Components.Count >= 1)
        {
            // 子部品を持っていたら標準アセンブリ
            dataStructure = DataStructure.StandardAssy;
        }
        else
        {
            // 部品の場合
            dataStructure = DataStructure.Parts;
        }

        return dataStructure;
    }

    /// <summary>
    /// ユニークコードの検証
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="targetPath"></param>
    /// <param name="isExistDuplicateID">ユニークIDが検証時に存在するかどうか</param>
    /// <returns>ユニークエラーデータ</returns>
    private PathDuplicateListBuilder IsUniqueData(CommandContext commandContext, string targetPath, bool isExistDuplicateID)
    {
        FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
        IEntityKey entityKeyNoId = new EntityKey(null, targetPath);

        // ユニークデータの検証
        PathDuplicateListBuilder pathDuplicateListBuilder = new PathDuplicateListBuilder();

        try
        {
            // A PathDuplicateException raised by this lookup is not an error here; it becomes the
            // result.
            IList<IEntityKey> entityKeyList = funcLoadUpdateTarget.LoadUpdateTarget(commandContext,
                                                  "ComponentVerify", entityKeyNoId,
                                                  (IEntityKey)null, true, false);

            // 指定パスがユニークIDがDBに存在しないが、指定パスが存在する場合
            if(!isExistDuplicateID)
            {
                // When the ID is not yet stored, every loaded entity key is recorded as a
                // duplicate of targetPath; when it is stored, the loaded list is ignored.
                foreach (IEntityKey entityKey in entityKeyList)
                {
                    pathDuplicateListBuilder.Add(targetPath, entityKey.Path);
                }
            }
        }
        catch(PathDuplicateException pathDuplicateException)
        {
            // The exception's path list is merged whole, so callers index it by the path they
            // checked and read its first target.
            IDictionary<string, IList<PathDuplicateTarget>> pathDuplicateList = pathDuplicateException.PathList;
            pathDuplicateListBuilder.Add(pathDuplicateList);
        }

        return pathDuplicateListBuilder;
    }

    /// <summary>
    /// コンポーネント情報のインポート
    /// </summary>
    /// <param name="componentData"></param>
    /// <param name="importInfo"></param>
    /// <param name="parentAssyComponentData"></param>
    private void ImportComponent(ComponentData componentData, Dictionary<string, string> importInfo,
                                                              ComponentData parentAssyComponentData = null)
    {
        // コンポーネントIDセット(ImportCreateメソッドで必要)
        componentData.ComponentId = componentData.OLDcomponentId;

        // RealID
        string realId = Component.GetRealId(componentData.OLDcomponentId);

        // DB保管オブジェクトのインスタンスを取得する
        IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
        // importInfo must already hold the keys ImportPath, VaultFolderPath, ParentComponentPath,
        // PareCompVaultFolderPath and ExportFileVersion, with null allowed where it is checked,
        // because the indexer reads in this method throw KeyNotFoundException for a missing key.
        IDbFolder dbFolder = FuncData.DBManager.GetServerHandlingFolder();
        IDbRelatedPart dbRelatedPart = FuncData.DBManager.GetServerHandlingRelatedPart();

        // それぞれのディレクトリを作成し、そのディレクトリIDを取得する
        string dirIdImportTarget = dbFolder.FindFolderId(importInfo["ImportPath"]);

        // ディレクトリパスの作成
        string dirPath = vSDDPath.Combine(importInfo["ImportPath"], componentData.Name);

        // 格納先のフォルダ
        string vaultFolderPath = importInfo["VaultFolderPath"];


        // パレンツ部品が存在する場合の処理
        if(parentAssyComponentData != null)
        {
            // Under a standard assembly, the store path gains the parent's name and the vault
            // folder is this component's name below the vault root. Under a reference assembly,
            // the store path stays flat, the parent's path is recorded for
            // RegisterImportComponent, and the vault folder is taken from the one saved for the
            // parent's ID.
            DataStructure parentDataStructure = this.IdentifyDataStructure(parentAssyComponentData);
            if(parentDataStructure.Equals(DataStructure.StandardAssy))
            {
                dirPath = vSDDPath.Combine(importInfo["ImportPath"], vSDDPath.Combine(parentAssyComponentData.Name, componentData.Name));
                vaultFolderPath = Path.Combine(importInfo["VaultFolderPath"], componentData.Name);
            }
            // 子部品の場合でパレンツ部品が部品表アセンブリだった場合の処理
            else if(parentDataStructure.Equals(DataStructure.ReferenceAssy))
            {
                importInfo["ParentComponentPath"] = vSDDPath.Combine(importInfo["ImportPath"], parentAssyComponentData.Name);
                vaultFolderPath = vSDDPath.Combine(importInfo[parentAssyComponentData.OLDcomponentId], componentData.Name);
            }
        }
        // 関連部品のパレンツが存在する場合の処理
        else if(importInfo["PareCompVaultFolderPath"] != null)
        {
            // Set only while a related partner is being imported, so the partner's files are read
            // from inside its owner's vault folder.
            vaultFolderPath = vSDDPath.Combine(importInfo["PareCompVaultFolderPath"], componentData.Name);
        }

        // 部品情報の作成日時
        DateTime duplicateComponentCreateDateTime = DateTime.MinValue;


        // For an existing ID, the stored creation time and related link are kept across the
        // delete. The old record is removed and registered again under the same ID, then the saved
        // related ID is written back.
        if(dbComponent.IsExistComponent(realId))
        {
            // 関連部品IDを取得
            FuncRelatedPart funcRelatedPart = new FuncRelatedPart(FuncData);
            string relatedID = funcRelatedPart.GetRelatedID(realId);

            string insertTargetId = realId;

            // 重複データの作成時間取得
            duplicateComponentCreateDateTime = dbComponent.selectCreationTimeByComponentId(insertTargetId);

            // 親部品が所属しているかどうか
            FuncGetReferringPathList funcGetReferringPathList = new FuncGetReferringPathList(FuncData);
            // When other components refer to this one, the delete runs with WithParentReference
            // turned off; otherwise the internal command keeps its default.
            ComDeleteComponentInternal comDeleteComponentInternal =
                                           new ComDeleteComponentInternal(this.FuncData);

            // インポートコンポーネントのパレンツが存在する場合
            if(funcGetReferringPathList.GetReferringPathList(null, insertTargetId).Count > 0)
            {
                // インポート対象コンポーネントのコンポーネント参照先ファイルとDBのデータを削除する
                comDeleteComponentInternal.WithParentReference = false;
            }
            // 親を持つ部品を削除する
            comDeleteComponentInternal.DeleteComponentInternal(new EntityKey(insertTargetId, dirPath), false, true, true);

            // 部品情報のDB登録
            this.RegisterImportComponent(importInfo, componentData, duplicateComponentCreateDateTime, parentAssyComponentData);

            // 関連部品IDの更新
            dbRelatedPart.UpdateRelatedID(realId, relatedID);
        }
        else
        {
            // 部品情報のDB登録
            this.RegisterImportComponent(importInfo, componentData, duplicateComponentCreateDateTime, parentAssyComponentData);
        }

        // 既存のファイルがあれば削除していく
        VaultOperator vaultOperator = FuncData.VaultOperator;

        // Existing files of the element are removed before the partner, the children and the vault
        // files are imported.
        vaultOperator.DeleteElementFolder(dirPath);

        if(componentData.RelatedComponentData != null)
        {
            // Tells the recursive call that it is importing a partner. That places the partner's
            // vault folder under this one and skips its component-reference row in
            // RegisterImportComponent; the key is reset to null afterwards.
            importInfo["PareCompVaultFolderPath"] = vaultFolderPath;

            // 関連部品のインポート
            this.ImportComponent(componentData.RelatedComponentData, importInfo);

            // インポート前の関連部品にID
            string oldRelatedPartsId = Component.GetRealId(componentData.RelatedComponentData.OLDcomponentId);

            // コンポーネント区分の取得
            string componentType = vSDDPath.GetElementType(componentData.Name);

            // 部品情報の種類に統括部品と単体部品とベンド部品の場合
            if(componentType.Equals("SDD") ||
               componentType.Equals("SDD-B") ||
               componentType.StartsWith("SDDBEND$", StringComparison.InvariantCultureIgnoreCase))
            {
                // For the types SDD and SDD-B and for types starting with SDDBEND$, the link is
                // written with the partner's old ID first and this component's ID second; any
                // other type swaps the two arguments.
                dbRelatedPart.UpdateRelatedID(oldRelatedPartsId, realId);
            }
            // 部品情報のコンポーネント区分が伴フラグだった場合
            else
            {
                dbRelatedPart.UpdateRelatedID(realId, oldRelatedPartsId);
            }

            importInfo["PareCompVaultFolderPath"] = null;
        }

        if(componentData.Components.Count > 0)
        {
            // Saves this component's vault folder under its original ID, where children of a
            // reference assembly look it up; importing the same ID twice as a parent in one run
            // makes Add throw.
            importInfo.Add(componentData.OLDcomponentId, vaultFolderPath);
        }

        // ParentComponentPath is restored after the children, so a value set for the children of a
        // reference assembly does not reach later siblings of this component.
        string previousParentComponentPath = importInfo["ParentComponentPath"];
        foreach(ComponentData childComponentData in componentData.Components)
        {
            this.ImportComponent(childComponentData, importInfo, componentData);
        }
        importInfo["ParentComponentPath"] = previousParentComponentPath;

        // Vaultファイルをインポートする
        DirectoryInfo directoryInfo = new DirectoryInfo(vaultFolderPath);
        // Vault files are copied only from an existing, non-empty folder and only after all
        // children have been imported; the vault operator takes this component's format version
        // first.
        if(directoryInfo.Exists && directoryInfo.GetFileSystemInfos().Length != 0)
        {
            vaultOperator.FormatVersion = componentData.FormatVersion;
            vaultOperator.ImportVault(dirPath, vaultFolderPath, importInfo["ExportFileVersion"], null);
        }
    }

    /// <summary>
    /// インポートファイルを更新領域に取り込む
    /// </summary>
    /// <param name="importInfo">インポートファイルのデータ</param>
    private void RegisterImportComponent(Dictionary<string, string> importInfo, ComponentData componentData,
                                        DateTime creationDateOfDuplicateComponent, ComponentData parentComponentData)
    {
        logger.Debug("Before RegisterImportComponent();");

        // Title
        string componentTitle = vSDDPath.GetElementTitle(componentData.Name);

        // Type
        string componentType = vSDDPath.GetElementType(componentData.Name);

        // 大元のディレクトリーID
        string dirIdImportTarget = FuncData.DBManager.GetServerHandlingFolder().
                                                      FindFolderId(importInfo["ImportPath"]);

        // Builds the column values for the new record; an empty or null DisableProcessing is
        // stored as "0".
        Dictionary<string, object> newDataHash = new Dictionary<string, object>();

        newDataHash.Add("Title", componentTitle);
        newDataHash.Add("Type", componentType);
        newDataHash.Add("Uses", componentData.Uses);
        newDataHash.Add("Comment", componentData.Comment);

        if (string.IsNullOrEmpty(componentData.DisableProcessing))
        {
            newDataHash.Add("DisableProcessing", "0");
        }
        else
        {
            newDataHash.Add("DisableProcessing", componentData.DisableProcessing);
        }

        DateTime createTime;
        // Creation time comes from the deleted duplicate when there was one, otherwise from the
        // export data, and otherwise from the current time.
        if (creationDateOfDuplicateComponent != DateTime.MinValue)
        {
            createTime = creationDateOfDuplicateComponent;
        }
        else if (componentData.CreationTime != null)
        {
            createTime = DateTime.ParseExact(componentData.CreationTime,
                 Exporter.DATETIME_FORMAT, null);
        }
        else
        {
            createTime = DateTime.Now;
        }
        newDataHash.Add("CreationTime", createTime);

        // Unlike CompareDateTime, parsing here is strict: a value not in Exporter.DATETIME_FORMAT
        // throws FormatException, and a null value throws ArgumentNullException.
        DateTime lastWriteTime = DateTime.ParseExact(componentData.LastWriteTime,
            Exporter.DATETIME_FORMAT, null);
        newDataHash.Add("LastWriteTime", lastWriteTime);

        newDataHash.Add("ApplicationVersion", componentData.ApplicationVersion);

        // 作成先の親ID
        string parentIdOfCreation = dirIdImportTarget;
        // Without a parent, the format stays at the enum default and the record is created under
        // the import folder.
        ComponentFormatVersion parentFormatVersion = default(ComponentFormatVersion);
        if (parentComponentData != null)
        {
            parentFormatVersion = parentComponentData.FormatVersion;

            // 親部品が部品表アセンブリ以外でサブタイプの場合は親部品の下に作成する
            if (!parentFormatVersion.Equals(ComponentFormatVersion.ReferenceAssembly) && vSDDPath.IsSubType(componentType))
            {
                // A subtype under a parent that is not a reference assembly is created beneath the
                // parent component. That works because ImportComponent registers the parent before
                // recursing into its children.
                parentIdOfCreation = Component.GetRealId(parentComponentData.OLDcomponentId);
            }
        }

        // ディレクトリの作成
        FuncCreateComponent funcCreateComponent = new FuncCreateComponent(FuncData);
        // The record is created with the real form of the original ID; the last argument tells
        // whether it is being imported under a parent.
        string idOfComponentCreated = funcCreateComponent.CreateComponentInternal(parentIdOfCreation,
            Component.GetRealId(componentData.OLDcomponentId), newDataHash, parentComponentData != null);

        // パスを取得
        string targetPath = vSDDPath.Combine(importInfo["ImportPath"], componentData.Name);

        // 属性・文書・セモコンテンツ参照をテーブルに保管する
        FuncImportComponentForReferenceParts ifcr = new FuncImportComponentForReferenceParts(FuncData);
        ifcr.ImportAttributeData(idOfComponentCreated, importInfo["ImportPath"], "Component", componentData.Attributes, parentFormatVersion);
        ifcr.ImportDocumentData(dirIdImportTarget, idOfComponentCreated, targetPath, componentData, importInfo["VaultFolderPath"]);
        ifcr.importSemMoldelUpdateTime(idOfComponentCreated,
                                        componentData.SemModelFlatLayoutUpateTime,
                                        componentData.SemModelMergedUnfoldUpateTime);

        // インポート対象指定が部品表アセンブリかつ伴データが存在しない場合
        if(importInfo["ParentComponentPath"] != null && importInfo["PareCompVaultFolderPath"] == null)
        {
            // Runs whenever a reference assembly's path is recorded and no related partner is
            // being imported, writing a reference row with that path and the component's Number.
            ifcr.insertComponentReference(idOfComponentCreated, importInfo["ParentComponentPath"], componentData.Number);
        }

        logger.Debug("After RegisterImportComponent();");
    }

  #endregion
}
}
