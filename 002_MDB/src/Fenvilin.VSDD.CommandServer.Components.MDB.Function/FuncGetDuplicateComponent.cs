/*
 * Finds the components that share the title of the given element path. FuncLoadUpdateTarget works
 * out which component types to check from the element's type and the isUnique2 flag. The component
 * handler loads the components with that title among those types, and each returned ID is turned
 * into a component path. The result is an empty list, not null, when nothing matches.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetDuplicateComponent : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="funcData">FuncData instanse</param>
        public FuncGetDuplicateComponent(FuncData funcData)
            : base(funcData)
        {
        }

        public IList<string> GetDuplicateComponent(CommandContext dmy, string elementpath, bool isUnique2)
        {
            return GetDuplicateComponent(elementpath, isUnique2);
        }

        public IList<string> GetDuplicateComponent(string elementpath, bool isUnique2)
        {
            //処理開始を出力
            logger.Info("GetDuplicateComponent Start");

            //重複部品一覧リストを作成
            IList<string> duplicateComponentList = new List<string>();
            //チェック対象のコンポーネント種類を取得
            FuncLoadUpdateTarget funcLoadUpdateTarget = new FuncLoadUpdateTarget(FuncData);
            // The element type and title are both taken from the path through vSDDPath, so the
            // caller passes only the path.
            IList<string> checkTargetTypeList = funcLoadUpdateTarget.GetCheckTargetTypes(vSDDPath.GetElementType(elementpath), isUnique2);
            // Looked up by the name "Component". The `as` cast gives null if the handler is of
            // another type.
            IDbComponent dbComponent = DBManager.GetServerHandling("Component") as IDbComponent;
            using (VSDDDataReader vSDDDataReader = dbComponent.LoadComponentsByName(vSDDPath.GetElementTitle(elementpath), checkTargetTypeList))
            {
                while (vSDDDataReader.Read())
                {
                    //格納
                    duplicateComponentList.Add(dbComponent.FindComponentPath(vSDDDataReader.GetString("ComponentID")));
                }
            }

            //処理終了を出力
            logger.Info("GetDuplicateComponent end");

            return duplicateComponentList;
        }

    }
}
