/*
 * Resolves links between SEM and SDD components and programs, and lists related, child and parent
 * component IDs, through the "RelatedPart" database handler. Some methods also turn IDs into paths
 * with the component handler. Each method fetches its handlers from DBManager on every call, so no
 * state is kept between calls. Several methods first normalise the incoming ID with
 * Component.GetRealId. The list-returning queries log any exception and rethrow it unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.Persistences;

using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Every public method is independent, and none needs another to be called first.
    /// </summary>
    public class FuncRelatedPart : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region コンストラクタ
        public FuncRelatedPart(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region Function

        /// <summary>
        /// 関連コンポーネントのSDDのコンポーネントIDを返却する。
        /// 関連コンポーネントのSDDが存在しない場合は、
        /// 関連コンポーネントがSDDのものかを判定し状態を返却する
        /// </summary>
        /// <param name="semComponentId">SEMのコンポーネントID</param>
        /// <param name="isTypeSdd">SDDかどうかを判定します。</param>
        /// <returns>関連コンポーネントのSDDコンポーネントID</returns>
        public string GetSddComponentId(string semComponentId, ref bool isTypeSdd)
        {
            // The handler is looked up by name and cast with "as", so the rest of the method
            // assumes the "RelatedPart" entry implements IDbRelatedPart.
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            isTypeSdd = false;
            Hashtable keys = new Hashtable();

            keys.Clear();
            keys.Add("@ComponentId", semComponentId);

            string componentId = string.Empty;

            // When several rows come back, each one overwrites componentId, so the last row read
            // wins.
            using (VSDDDataReader reader = dbRelatedPart.SelectComponentIdFromSemComponentId(keys))
            {
                while (reader.Read())
                {
                    componentId = reader.GetString("RELATEDID");
                }
            }
            // Trace: if the SEM ID has a linked SDD ID "B", the method returns "B" with isTypeSdd
            // true. With no link, it asks whether the given ID is itself an SDD component. If so,
            // it returns that same ID with true. Otherwise it returns an empty string with false.
            if (string.IsNullOrEmpty(componentId))
            {
                if (dbRelatedPart.isSddComponentID(keys))
                {
                    componentId = semComponentId;
                    isTypeSdd = true;
                }
                else
                {
                    isTypeSdd = false;
                }
            }
            else
            {
                isTypeSdd = true;
            }

            return componentId;
        }

        /// <summary>
        /// 関連コンポーネントのSDDのプログラムIDを返却する。
        /// 関連コンポーネントのSDDが存在しない場合は、
        /// 関連コンポーネントがSDDのものかを判定し状態を返却する
        /// </summary>
        /// <param name="semProgramID">SEMのプログラムID</param>
        /// <param name="isTypeSdd">SDDかどうかを判定します。</param>
        /// <returns>関連コンポーネントのSDDプログラムID</returns>
        public string GetSddProgramId(string semProgramID, ref bool isTypeSdd)
        {
            // Works the same way as GetSddComponentId, but uses program IDs, the "@ProgramId"
            // parameter and the PROGRAMID column.
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            isTypeSdd = false;
            Hashtable keys = new Hashtable();

            keys.Clear();
            keys.Add("@ProgramId", semProgramID);

            string programID = string.Empty;

            using (VSDDDataReader reader = dbRelatedPart.SelectProgramIdFromSemProgramId(keys))
            {
                while (reader.Read())
                {
                    // As above, the last row read overwrites earlier ones.
                    programID = reader.GetString("PROGRAMID");
                }
            }
            // No link falls back to isSddProgramID. The result is the input ID with true, or an
            // empty string with false.
            if (string.IsNullOrEmpty(programID))
            {
                if (dbRelatedPart.isSddProgramID(keys))
                {
                    programID = semProgramID;
                    isTypeSdd = true;
                }
                else
                {
                    isTypeSdd = false;
                }
            }
            else
            {
                isTypeSdd = true;
            }

            return programID;
        }




        /// <summary>
        /// Returns whatever SelectRelatedPartID yields for the raw ID. Unlike the list methods, it
        /// does not call GetRealId first. GetRelatedIdWithSubAndMySelfId and GetRelatedTypeFromID
        /// rely on this lookup.
        /// </summary>
        public string GetRelatedID(string componentId)
        {
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;

            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@ComponentId", componentId);

            return dbRelatedPart.SelectRelatedPartID(keys);
             
        }

        //関連と配下を返却
        public List<string> GetRelatedIDwithSub(string componentId)
        {

            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;

            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@ComponentId", componentId);

            return dbRelatedPart.SelectRelatedPartIDwithSub(keys);
        }

        //関連取得(関係はないが指定IDのコンポーネントが入っていたら取得。)
        public List<string> GetRelatedIDwithOwn(string componentID)
        {
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            // GetRealId normalises the incoming ID before the query. Callers may pass the same
            // form they use elsewhere.
            string realId = Component.GetRealId(componentID);

            List<string> relatedIdList = new List<string>();

            // A query failure is logged with its full text and then rethrown with the original
            // stack, so callers still see the exception.
            try
            {
                //関連Part対象のMyIDリスト取得。
                relatedIdList = dbRelatedPart.GetRelatedIDwithOwn(realId);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }

            return relatedIdList;
        }

        /// <summary>
        /// ストアードプロシージャ「up_Get_RelatedComponents」を実行して、
        /// 当該構成要素IDの関連部品または関連品種（MYコンポーネント）として指定した構成要素IDと、
        /// 指定した構成要素IDが同じものとして登録されている構成要素ID（親）を抽出する。
        /// 
        /// ※戻り値のキーには今回指定した構成要素ID、値に関連部品、
        /// または関連品種として指定されている構成要素IDが入ってくる。
        /// </summary>
        /// <param name="strID">構成要素ID</param>
        /// <returns>ComponentIds</returns>
        public Dictionary<string, string> GetRelatedComponentIds(string strID)
        {
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            // The returned dictionary maps each queried ID to the ID registered as its related
            // part or kind.
            string realId = Component.GetRealId(strID);

            Dictionary<string, string> relatedIdList = new Dictionary<string, string>();

            try
            {
                //関連Part対象のMyIDリスト取得。
                relatedIdList = dbRelatedPart.GetRelatedComponents(realId);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }

            return relatedIdList;
        }

        /// <summary>
        /// ストアードプロシージャ「up_Get_RelatedComponents」を実行して、
        /// 当該構成要素IDの関連部品または関連品種（MYコンポーネント）として指定した構成要素IDと、
        /// 指定した構成要素IDが同じものとして登録されている構成要素ID（親）を抽出する。
        /// </summary>
        /// <param name="elementPath">構成要素のパス</param>
        /// <returns>ComponentPaths</returns>
        public Dictionary<string, string> GetRelatedComponentPaths(string elementPath)
        {
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();
            // Converts the path to an ID, fetches the related ID pairs, and maps each pair back to
            // paths. Keys and values in the result keep the same pairing as the ID dictionary.
            string strID = dbComponent.FindComponentId(elementPath);
            // 当該コンポーネントIDの関連品種を取得
            Dictionary<string, string> retIDs = GetRelatedComponentIds(strID);
            Dictionary<string, string> retPaths = new Dictionary<string, string>();

            foreach (System.Collections.Generic.KeyValuePair<string, string> retID in retIDs)
            {
                string key = retID.Key;
                string value = retID.Value;
                // 構成要素のパス取得
                string keyPath = dbComponent.FindComponentPath(key);
                string valuePath = dbComponent.FindComponentPath(value);
                // Dictionary.Add throws if two key IDs resolve to the same path.
                retPaths.Add(keyPath, valuePath);
            }

            return retPaths;
        }

        /// <summary>
        /// SDDの構成要素パスから、関連するSEMの構成要素パスを返します。
        /// </summary>
        /// <param name="sddElementPath">SDDの構成要素のパス</param>
        /// <returns>関連するSEMの構成要素のパス（存在しない場合は空文字）</returns>
        public String getRelatedSemElementPath(String sddElementPath)
        {
            // Two lookups run through CheckExisting4WCF. The first goes by path only, with an
            // empty handle, to get the SDD ID. The second goes by related ID only, with an empty
            // path, to get the SEM path.
            FuncCheckExisting4WCF func = new FuncCheckExisting4WCF(base.FuncData);
            IEntityKey retValue = func.CheckExisting4WCF(null, "Component", new EntityKey(string.Empty, sddElementPath));
            // An empty handle means the SDD path is not registered, so the result is an empty
            // string.
            if (string.IsNullOrEmpty(retValue.Handle))
            {
                return string.Empty;
            }
            else
            {
                String sddComponentId = retValue.Handle;

                string relatedID = GetRelatedID(sddComponentId);

                // A registered SDD component with no related ID also yields an empty string.
                if (string.IsNullOrEmpty(relatedID))
                {
                    return string.Empty;
                }
                else
                {
                    return func.CheckExisting4WCF(null, "Component", new EntityKey(relatedID, string.Empty)).Path;
                }
            }
        }

        /// <summary>
        /// 関連するコンポーネントIDのリストを返します
        /// </summary>
        /// <param name="componentId">構成要素ID</param>
        /// <returns>継承Tree内の構成要素IDのリスト</returns>
        public List<String> GetRelatedIdWithSubAndMySelfId(String componentId)
        {
            List<String> relatedIds = new List<String>();
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();

            // existCount counts the rows, because the list is built only when exactly one
            // parent-or-self row exists.
            int existCount = 0;
            string parentOrSelfId = null;
            using (VSDDDataReader reader = dbRelatedPart.GetParentOrSelfID(componentId)) // componentId:継承元or自身
            {
                while (reader.Read())
                {
                    parentOrSelfId = reader.GetString("ComponentID"); // リターン親 or 自身
                    ++existCount;
                }
            }

            // Zero rows, or two or more rows, make the method return null rather than an empty
            // list. Callers must check for null. With one row, the list starts with that
            // parent-or-self ID. It then holds the related IDs of the children, then those of the
            // ID itself, in query order.
            if (parentOrSelfId != null && (existCount == 1)) // 関連部品IDが存在する場合
            {
                relatedIds.Add(parentOrSelfId);

                using (VSDDDataReader reader = dbRelatedPart.GetRelatedIDToChildren(parentOrSelfId)) // 親を継承先で使用している場合
                {
                    while (reader.Read())
                    {
                        relatedIds.Add(reader.GetString("RelatedID"));
                    }
                }
                using (VSDDDataReader reader = dbRelatedPart.GetRelatedIDToSelf(parentOrSelfId))
                {
                    while (reader.Read())
                    {
                        relatedIds.Add(reader.GetString("RelatedID"));
                    }
                }
            }
            else // 関連部品IDが存在しない場合
            {
                relatedIds = null;
            }
            return relatedIds;
        }

        /// <summary>
        /// 指定された構成要素IDの配下及び自部品となっているレコードで関連部品、または関連品種となるコンポーネント（ＩＤ）を返します。
        /// </summary>
        /// <param name="componentId">構成要素ID</param>
        /// <returns>サブ部品一覧を表す配列のリスト</returns>
        public IList<string> GetChildAndChildRelatedComponentId(string componentId)
        {
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            // Uses the normalised ID and gathers every ComponentID row in query order. An empty
            // list means no matching records.
            string realId = Component.GetRealId(componentId);
            IList<string> retIDs = new List<string>();
            try
            {
                //当該構成要素IDの配下及び、自部品となっているレコードで
                //関連部品、または関連品種となるコンポーネント（ＩＤ）を抽出する。
                using (VSDDDataReader reader = dbRelatedPart.GetChildAndChildRelatedComponentId(realId))
                {
                    while (reader.Read())
                    {
                        retIDs.Add(reader.GetString("ComponentID"));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }

            return retIDs;
        }

        /// <summary>
        /// 関連コンポーネントの種類（拡張子）を返します。
        /// </summary>
        /// <param name="id">構成要素ID</param>
        /// <returns>関連コンポーネントの種類（存在しない場合はnull）</returns>
        public string GetRelatedTypeFromID(string id)
        {
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();
            // The related ID goes to FindComponentPath. A missing or unregistered related
            // component gives an empty path, and the method returns null.
            string relatedId = GetRelatedID(id);
            string relatedPath = dbComponent.FindComponentPath(relatedId);
            if (!string.IsNullOrEmpty(relatedPath))
            {
                // The type is taken from the related component's path, such as its extension, and
                // not from the ID passed in.
                return vSDDPath.GetElementType(relatedPath);
            }
            return null;
        }

        #endregion

    }
}
