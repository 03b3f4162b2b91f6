using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// This function changes comment of each element.
	/// </summary>
	public class FuncBulkChangeComment : BaseFunction
	{
		#region Constructors & Destructors

		/// <summary>
		/// This constructor initializes the object that contains MDB Function Common Settings.
		/// </summary>
        /// <param name="funcData"></param>
        public FuncBulkChangeComment(FuncData funcData)
            : base(funcData)
		{
		}
		
		#endregion
        #region Public Methods

		/// <summary>
		/// This method changes comment of a designated element. Comment of Sample is invalid.
		/// </summary>
		/// <param name="commandContext"></param>
		/// <param name="elementPaths"></param>
			/// <param name="newComment"></param>
			/// <returns></returns>
		public bool BulkChangeComment(CommandContext commandContext, List<string> elementPaths, string newComment)
        {
            // A null list is rejected, but an empty list changes nothing and returns true.
            if (elementPaths == null)
            {
                throw new ArgumentNullException("elementPaths");
            }

            // A null or empty comment is rejected, so this method cannot clear an element's
            // comment.
            if (string.IsNullOrEmpty(newComment))
            {
                throw new ArgumentNullException("newTitle");
            }

			FuncData.DBManager.GetServerHandlingComponent();

            FuncChangeComment funcChangeComment = new FuncChangeComment(FuncData);

            // Elements are changed one by one in list order. The first failure returns false at
            // once, so earlier elements keep the new comment and later ones are never tried.
            foreach (string elementPath in elementPaths)
            {

                // The key holds only the element path, with an empty first part.
                IEntityKey key = new EntityKey(string.Empty, elementPath);

				//履歴用コンピュータ名
				string computerName = FuncData.ClientName;
				//履歴用ユーザー名
				string userName = FuncData.UserName;
				//履歴用アプリケーション名
				string applicationName = FuncData.ApplicationName;

                if (!funcChangeComment.ChangeComment(null, key, newComment, computerName, userName, applicationName))
                {
                    return false;
                }
            }

            return true;
        }
		#endregion

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
