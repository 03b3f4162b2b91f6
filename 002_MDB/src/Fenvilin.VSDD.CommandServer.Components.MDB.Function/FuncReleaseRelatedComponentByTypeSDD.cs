/*
 * Releases the external-link relations of a component through the RelatedPart database handler. It
 * either resolves an element path to its component id first or takes the id directly. Errors from
 * the release are logged in full and rethrown unchanged.
 */
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 指定したコンポーネントが外部リンク関係にあるときはそのリンクを解除する「本体」
    /// </summary>
    public class FuncReleaseRelatedComponentByTypeSDD : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncReleaseRelatedComponentByTypeSDD(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// The context is ignored; this overload only forwards to the path-based one.
        /// </summary>
        public void ReleaseRelatedComponentByTypeSDD(CommandContext dmy, string elementPath)
        {
            ReleaseRelatedComponentByTypeSDD(elementPath);
        }
        public void ReleaseRelatedComponentByTypeSDD(string elementPath)
        {
            IDbComponent dbHandling = FuncData.DBManager.GetServerHandlingComponent();
            // A missing component handler fails with a bare Exception before any release is tried.
            if (dbHandling == null)
            {
                throw new System.Exception();
            }

            string comId = dbHandling.FindComponentId(elementPath);

            // The as-cast gives null if the registered handler is not an IDbRelatedPart. The call
            // inside the try then fails and is logged and rethrown like any other error.
            IDbRelatedPart dbPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            try
            {
                dbPart.ReleaseRelatedIDByTypeSDD(comId);
            }
            catch (System.Exception e)
            {
                log.Error(e.ToString());
                // A plain throw keeps the original stack trace.
                throw;
            }
        }

        public void ReleaseRelatedComponentByTypeSDDID(string sddID)
        {
            IDbRelatedPart dbPart = DBManager.GetServerHandling("RelatedPart") as IDbRelatedPart;
            try
            {
                dbPart.ReleaseRelatedIDByTypeSDD(sddID);
            }
            catch (System.Exception e)
            {
                log.Error(e.ToString());
                throw;
            }
        }
    }
}
