/*
 * Deletes a component and handles the parts related to it. The six-argument DeleteComponent first
 * resolves the stored key. When the instance's withReferenceParts flag is set, it recursively
 * deletes every component listed as referring to it. It then collects the related part IDs,
 * sub-parts included, and deletes the component through ComDeleteComponentInternal. Each related
 * part is then either deleted as well or has its links released, depending on whether it is
 * top-level and on withRelated. The shorter overloads fill in defaults, and the seven-argument
 * overload sets withReferenceParts before delegating.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Engine.Logging;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteComponent : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Boolean isDebug = false;
        /// <summary>
        /// Read by the six-argument overload on every call, including its recursive calls for
        /// referring components; only the seven-argument overload sets it, and it keeps its last
        /// value for later calls on the same instance.
        /// </summary>
        private Boolean withReferenceParts = false;     // 参照アイテムもまとめて削除するかどうか

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncDeleteComponent(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// パーツを削除する。
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public Boolean DeleteComponent(CommandContext commandContext, IEntityKey componentKey)
        {
            // Delegates with withRelated false and empty computer, user and application names; the
            // Synchronized attribute holds this instance's lock for the whole nested call.
            return DeleteComponent(commandContext, componentKey, false, string.Empty, string.Empty, string.Empty);
        }
        /// <summary>
        /// パーツを削除する。
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public Boolean DeleteComponent(CommandContext commandContext, IEntityKey componentKey, string computerName, string userName, string applicationName)
        {
            // Same as the two-argument overload, but passes the caller details through to the
            // internal delete.
            return DeleteComponent(commandContext, componentKey, false, computerName, userName, applicationName);
        }


        /// <summary>
        /// パーツを削除する。
        /// （ロックチェック・自身解放・リトライはしないので、利用時は注意のこと）
        /// 指定で以下も削除する。
        ///     削除指定したパーツ配下のパーツ
        /// </summary>
        public Boolean DeleteComponent(CommandContext commandContext, IEntityKey componentKey, Boolean withRelated, string computerName, string userName, string applicationName)
        {
            try
            {
                logger.Debug("Before DeleteComponent();");

                ComDeleteComponentInternal fComDelComp = new ComDeleteComponentInternal(FuncData);

                FuncCheckExisting4WCF funcCheckExisting = new FuncCheckExisting4WCF(FuncData);
                // The resolved key's Handle drives the referrer and related-part lookups below,
                // while the deletion itself uses the caller's componentKey.
                IEntityKey existKey = funcCheckExisting.CheckExisting4WCF(commandContext, "Component", componentKey);

                // 参照アイテムも削除
                if (withReferenceParts)
                {
                    // GetReferringIdList returns null when no reference rows exist, hence the null
                    // check before the loop.
                    List<string> referringCompIdList = GetReferringIdList(existKey.Handle);
                    if (referringCompIdList != null)
                    {
                        foreach (string referringCompId in referringCompIdList)
                        {
                            // Each referring component is deleted recursively with the same
                            // withRelated flag; because withReferenceParts is still set, the
                            // recursion also removes that component's own referrers.
                            DeleteComponent(commandContext, new EntityKey(referringCompId, null), withRelated, computerName, userName, applicationName);
                        }
                    }
                }

                FuncRelatedPart relatedDLL = new FuncRelatedPart(FuncData);
                // Related IDs are collected from the resolved handle before
                // DeleteComponentInternal runs.
                List<string> relcomponentIds = relatedDLL.GetRelatedIDwithSub(existKey.Handle);

                // Holds the result of the most recent DeleteComponentInternal call: first the
                // component itself, then any top-level related part deleted when withRelated is
                // true, so the return value reflects the last delete made.
                Boolean success = false;

                // 先にパーツ・配下パーツを削除
                success = fComDelComp.DeleteComponentInternal(null, componentKey, true, true, computerName, userName, applicationName);

                foreach (string componentId in relcomponentIds)
                {
                    // Empty IDs in the related list are skipped.
                    if (string.IsNullOrEmpty(componentId))
                    {
                        continue;
                    }

                    //削除対象のパーツパスを取得
                    string path = this.DBManager.GetServerHandlingComponent().FindComponentPath(componentId);

                    // Related IDs whose path cannot be found are skipped without error.
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    // Top-level related parts are deleted outright only when withRelated is true;
                    // otherwise, and for every part that is not top-level,
                    // ReleaseRelatedComponentByTypeSDDID is called instead.
                    if (vSDDPath.IsTopComponent(path))
                    {
                        if (withRelated)
                        {
                            //withRelatedがtrueの場合、削除対象のComponentIDからパーツを削除
                            EntityKey entKey = new EntityKey(componentId, null);
                            success = fComDelComp.DeleteComponentInternal(null, entKey, true, true, computerName, userName, applicationName);
                        }
                        else
                        {
                            FuncReleaseRelatedComponentByTypeSDD frrcbts = new FuncReleaseRelatedComponentByTypeSDD(FuncData);
                            // The argument is the deleted component's handle from componentKey,
                            // not the related componentId.
                            frrcbts.ReleaseRelatedComponentByTypeSDDID(componentKey.Handle);
                        }
                    }
                    else
                    {
                        String componentId2 = componentKey.Handle;
                        if (string.IsNullOrEmpty(componentId2))
                        {
                            // When the caller supplied only a path, the ID is looked up from
                            // componentKey.Path; an empty result skips the release.
                            componentId2 = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, componentKey.Path, false);
                        }
                        if (!string.IsNullOrEmpty(componentId2))
                        {
                            FuncReleaseRelatedComponentByTypeSDD frrcbts = new FuncReleaseRelatedComponentByTypeSDD(FuncData);
                            frrcbts.ReleaseRelatedComponentByTypeSDDID(componentId2);
                        }
                    }
                }

                return success;
            }
            finally
            {
                logger.Debug("After DeleteComponent();");
            }
        }

        /// <summary>
        /// Returns the ReferenceComponentID of every reference row selected for componentId, or
        /// null when there are none. For example, two rows yield a two-item list and zero rows
        /// yield null.
        /// </summary>
        private List<string> GetReferringIdList(string componentId)
        {
            IDbComponentReference iDbCompReference = FuncData.DBManager.GetServerHandlingComponentReference();
            List<string> result = null;

            using (VSDDDataReader reader = iDbCompReference.Select(componentId))
            {
                while (reader.Read())
                {
                    if (result == null)
                    {
                        result = new List<string>();
                    }
                    result.Add(reader.GetString("ReferenceComponentID"));
                }
            }

            return result;
        }

        public Boolean DeleteComponent(CommandContext commandContext, IEntityKey componentKey,
            Boolean withRelated,
            string computerName, string userName, string applicationName, bool withReferenceParts)
        {
            // Stores the flag on the instance so the six-argument overload and its recursion see
            // it; it is not reset afterwards.
            this.withReferenceParts = withReferenceParts;
            return DeleteComponent(commandContext, componentKey, withRelated, computerName, userName, applicationName);
        }


    }
}
