/*
 * Loads the components that share a single line, found either from a component ID or from a folder
 * name and SDD parts name. Each overload asks the component handler for the member IDs. It then
 * loads full Component objects through FuncLoadComponentsById with a null context. When the input
 * is missing, or no IDs come back, the initial empty list is returned without any load call.
 */
using System.Collections.Generic;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>単体ラインに含まれる「主要ライン・付加設備ライン・置き場」のコンポーネントを取得する機能クラス</summary>
    public class FuncGetComponentsInSingleLine : BaseFunction
    {

        /// <summary>機能クラス コンストラクタ</summary>
        public FuncGetComponentsInSingleLine(FuncData funcData)
            : base(funcData)
        {
        }

        ///<summary>関連コンポーネント取得</summary>
        public IList<Component> GetComponentsInSingleLine(CommandContext dmy, string componentId)
        {

            IList<Component> result = new List<Component>();

            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            if (!string.IsNullOrEmpty(componentId))
            {
                //ComponentIDからPublicIDを外したものに変換
                componentId = Component.GetRealId(componentId);

                // The handler is queried with the real ID produced by GetRealId, not the ID passed
                // in.
                List<string> componentIdsInSingleLine = dbComponent.SelectComponentIdsInSingleLine(componentId);

                // A null or empty ID list skips the load, so the caller gets an empty list.
                if (componentIdsInSingleLine != null && componentIdsInSingleLine.Count > 0)
                {
                    FuncLoadComponentsById funcLoadComponentsById = new FuncLoadComponentsById(this.FuncData);
                    result = funcLoadComponentsById.LoadComponentsById(
                        null,
                        componentIdsInSingleLine);
                }

            }

            return result;
        }

        public IList<Component> GetComponentsInSingleLine(CommandContext dmy, string folderName, string sddPartsName)
        {
            IList<Component> result = new List<Component>();

            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            // Both names must be non-empty; if either is missing, no query runs and an empty list
            // is returned.
            if (!string.IsNullOrEmpty(folderName) && !string.IsNullOrEmpty(sddPartsName))
            {
                List<string> componentIdsInSingleLine = dbComponent.SelectComponentIdsInSingleLine(folderName, sddPartsName);

                if (componentIdsInSingleLine != null && componentIdsInSingleLine.Count > 0)
                {
                    FuncLoadComponentsById funcLoadComponentsById = new FuncLoadComponentsById(this.FuncData);
                    result = funcLoadComponentsById.LoadComponentsById(
                        null,
                        componentIdsInSingleLine);
                }
            }

            return result;
        }
    }
}
