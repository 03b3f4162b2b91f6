/*
 * Copies one element into a given parent folder under a new title by handing the work to
 * FuncCopyTo.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Commons.Exceptions;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Persistences;
using System.Runtime.CompilerServices;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Protocols;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncCopyWithNewTitle : BaseFunction
    {
        #region Constructors & Destructors

        public FuncCopyWithNewTitle(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region Public Methods

        public bool CopyWithNewTitle(CommandContext commandContext, string sourceElementPath, string destinationParentPath, string newTitle)
		{
			FuncCopyTo funcCopy = new FuncCopyTo(this.FuncData);
			// Both keys carry only a path; their first part is null.
			IEntityKey sourceEntityKey = new EntityKey(null, sourceElementPath);
			IEntityKey destinationEntityKey = new EntityKey(null, destinationParentPath);

			// Passes empty computer, user and application names, where the bulk copy forwards the
			// caller's names. The result is always true, so failures surface only as exceptions
			// from CopyTo.
			funcCopy.CopyTo(null, sourceEntityKey, destinationEntityKey, false, string.Empty, string.Empty, string.Empty, true, 0, newTitle);
			return true;
		}
        #endregion


		#region logger
		
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
