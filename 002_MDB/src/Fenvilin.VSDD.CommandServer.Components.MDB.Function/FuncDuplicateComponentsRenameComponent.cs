/*
 * Creates a duplicate by running the ordinary component rename on the given key and new name. It
 * builds a FuncRenameComponent that shares this object's FuncData and returns that rename's result
 * string unchanged.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsRenameComponent : BaseFunction
    {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDuplicateComponentsRenameComponent(Function.DataStore.FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 複写作成処理
        /// （リネームとほぼ同じ）
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="componentKey"></param>
        /// <param name="newName"></param>
        /// <param name="computerName"></param>
        /// <param name="userName"></param>
        /// <param name="applicationName"></param>
        /// <param name="withUpdSEM"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string DuplicateComponentsRenameComponent(CommandContext commandContext, IEntityKey componentKey, string newName, string computerName, string userName, string applicationName, bool withUpdSEM = false)
        {

            // 複写作成時にリネームを無理やり実行する
            Function.FuncRenameComponent RenameComponentFunc = new Function.FuncRenameComponent(this.FuncData);

            // Every argument passes through untouched, including withUpdSEM, which defaults to
            // false. A duplicate therefore follows exactly the same checks and outcome as a
            // rename. The Synchronized attribute locks this instance for the whole call, so two
            // duplicate requests on the same object run one after the other.
            return RenameComponentFunc.RenameComponent(commandContext, componentKey, newName, computerName, userName, applicationName, withUpdSEM);
        }
    }
}
