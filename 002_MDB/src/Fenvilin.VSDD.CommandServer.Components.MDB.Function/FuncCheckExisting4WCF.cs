using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Functional Model
	/// Involved in modeling the functional and/or data semantics
	/// Encapsulate and protect the business logic object
	/// </summary>
	public class FuncCheckExisting4WCF : BaseFunction
	{
		#region Static fields
		
		// ログ出力のFasadeクラスのインスタンス取得
		private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		
		#endregion // Static fields
		#region Construction and Destruction

		/// <summary>
		/// Constructor
		/// </summary>
        public FuncCheckExisting4WCF(FuncData funcData) : base(funcData)
		{}
		#endregion // Construction and Destruction

		/// <summary>
		/// IDから、データの存在を確認を行い、存在するならフルパスを返す。
		/// </summary>
		/// <param name="objectType"></param>
		/// <param name="key"></param>
		/// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEntityKey CheckExisting4WCF( CommandContext commandContext,string objectType, IEntityKey key)
        {
            string existingId   = "";
			string existingPath   = "";

			// The key must not be null, because both its Handle and its Path are read and passed
			// to the existence check.
			ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
			if (comCheckExisting.CheckExisting(commandContext, 
					objectType,
					key.Handle, key.Path,
					out existingId, out existingPath))
			{
				return new EntityKey( existingId, existingPath);
			}
			// A miss returns null instead of throwing, so callers must test the result before they
			// use it.
			return null;
        }
    }
}
//end of file
