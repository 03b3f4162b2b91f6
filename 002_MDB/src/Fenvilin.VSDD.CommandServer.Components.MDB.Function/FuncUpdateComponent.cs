/*
 * Writes component data to the database and offers two maintenance passes over all components.
 * UpdateComponent resolves the component id from its path when needed and turns every map entry
 * into an @-prefixed string parameter. It sends both the parameters and the original map to the
 * component handler, and on success it fills in a missing path. UpdateAllComponentsAttributeValue
 * walks every schema attribute and asks the handler to rebuild that attribute's values.
 * UpdateAllComponentsRecycleBinFlg makes a single handler call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Components.Constants;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// コンポーネントの属性を変更する。
    /// </summary>
    public class FuncUpdateComponent : BaseFunction
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUpdateComponent(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// 指定されたコンポーネントの属性を更新する。
        /// </summary>
        /// <param name="componentKey">コンポーネントを識別するキー</param>
        /// <param name="dataMap">名前と属性値のマップ</param>
        /// <returns>変更に成功すると、<code>true</code> </returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateComponent(CommandContext commandContext, IEntityKey componentKey, IDictionary<string, object> dataMap)
        {
            // Both arguments are required. An empty map is allowed and then sends only the
            // @componentId parameter.
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }
            if (dataMap == null)
            {
                throw new ArgumentNullException("dataMap");
            }

            int result = 0;
            try
            {
                IDbComponent componentDBHandling = FuncData.DBManager.GetServerHandlingComponent();

                logger.Debug("Before UpdateComponent();");

                // A missing handle is resolved from the path and written back onto the key. If the
                // path yields no id, NotFoundIdFromPathException is thrown before any update.
                if (string.IsNullOrEmpty(componentKey.Handle))
                {
                    componentKey.Handle = componentDBHandling.FindComponentId(componentKey.Path);
                    if (string.IsNullOrEmpty(componentKey.Handle))
                    {
                        throw new NotFoundIdFromPathException(componentKey.ToString(), "component is not found.");
                    }
                }

                // 属性を設定する。
                Hashtable condition = new Hashtable();
                foreach (string key in dataMap.Keys)
                {
                    object val = dataMap[key];
                    // Null values become empty strings and all other values use ToString; for
                    // example {Name: "A", Size: 3} gives @Name=A and @Size=3. A map key named
                    // componentId would make the Add below throw, because Hashtable rejects
                    // duplicate keys.
                    condition.Add("@" + key, val == null ? string.Empty : val.ToString());
                }
                condition.Add("@componentId", componentKey.Handle);
                // The handler receives both the string parameters and the untyped map.
                result = componentDBHandling.UpdateComponent(condition, dataMap);

                //IDを経路を返すようにしたのは、なにかよい方法がないか、
                //もう少し検討してから反映する
                if (result == 1)
                {
                    // The path is filled in only after a single-row update and only if it is
                    // missing.
                    if (componentKey.Path == null)
                    {
                        componentKey.Path = componentDBHandling.FindComponentPath(componentKey.Handle);
                    }
                }
            }
            finally
            {
                logger.Debug("After UpdateComponent();");
            }

            // True only when exactly one row was updated.
            return result == 1;
        }

        /// <summary>
        /// サーバが保持している設計情報の ComponentAttribute の値を
        /// すべて再構築する。
        /// 管理者が、設計者のタイムゾーンが適切に設定されておらず
        /// 属性値のTIME系の値に矛盾を発生させた際に呼ぶ想定
        /// また、思わぬところで撤去されていない属性値データの
        /// ガーベジを一掃するために使用する
        /// </summary>
        public void UpdateAllComponentsAttributeValue()
        {
            IDbSchemas cmnDbAccessor = this.DBManager.GetServerHandlingSchemas();
            IDbComponent cmnDbAccessorComp = this.DBManager.GetServerHandlingComponent();
            // サーバ（Store:DB）にあるスキーマをリストで取得する
            // キー＝名前ってなってるのをAttribute[オブジェクト]という名前で取得
            // 他にあるのはスキーマ名か、属性名か、とか
            using (VSDDDataReader schemaAttributeDataReader = cmnDbAccessor.CreateSchemaDic())
            {
                // The using block disposes the reader even if an update throws. Each row's
                // AttributeName and SchemaAttributeNo drive one bulk update over all components.
                while (schemaAttributeDataReader.Read())
                {
                    string attributeName = schemaAttributeDataReader.GetString("AttributeName");
                    int schemaAttributeNo = schemaAttributeDataReader.GetInt32("SchemaAttributeNo");
                    // サーバにあるコンポーネントを検索し、ComponentAttributeにあるKeyValueRowで
                    // うまいことこれまでには必要なかった値の突っ込みを行う　当意即妙
                    cmnDbAccessorComp.UpdateAllAttributeValue(attributeName, schemaAttributeNo);
                }
            }
        }

        /// <summary>
        /// UpdateAllComponentsRecycleBinFlg
        /// </summary>
        public void UpdateAllComponentsRecycleBinFlg()
        {
            IDbComponent cmnDbAccessor = this.DBManager.GetServerHandlingComponent();
            // A single handler call; nothing is returned or logged here.
            cmnDbAccessor.UpdateAllRecycleBingFlg();
        }
    }
}
