/*
 * Asks the component lock handler whether a named part on the linked SDD is locked. The part name
 * is passed together with the calling client, user and application names taken from FuncData, and
 * the handler carries out the check.
 */
using System.Collections;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 連携SDDパーツがロック状態か
    /// </summary>
    public class FuncIsLockedPartsIntegratedSDD : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsLockedPartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public function IsLockedPartsIntegratedSDD(CommandContext commandContext, string sddPartsName, bool withSubComponent)

        /// <summary>
        /// SDDパーツがロック状態か
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="sddPartsName">パーツ名</param>
        /// <param name="withSubComponent">ロック状態を確認するパーツにサブパーツを含める場合 true:サブパーツも含める,false:サブパーツは含めない</param>
        /// <returns>ロック状態かどうかを返す。true:ロックされている,false:ロックされていない</returns>
        public bool IsLockedPartsIntegratedSDD(CommandContext commandContext, string sddPartsName, bool withSubComponent)
        {

            string clientName = FuncData.ClientName;
            string userName = FuncData.UserName;
            string applicationName = FuncData.ApplicationName;

            IDbComponentLock work = this.DBManager.GetServerHandlingComponentLock();
            // Parameter names carry the '@' prefix used for query parameters. Each key is added
            // once, so Hashtable.Add cannot hit a duplicate key. The values come from the session
            // data held in FuncData, not from the command context.
            Hashtable ht = new Hashtable();
            ht.Clear();
            ht.Add("@Name", sddPartsName);
            ht.Add("@ComputerName", clientName);
            ht.Add("@UserName", userName);
            ht.Add("@ApplicationName", applicationName);

            // withSubComponent is passed through unchanged and decides whether sub-parts are
            // included in the lock check.
            return work.IsLockedPartsIntegratedSDD(ht, withSubComponent);
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
