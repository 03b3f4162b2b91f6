/*
 * Decides whether all strings in a list are distinct by comparing every pair through a database
 * comparison query instead of C# equality. The context overload only checks for null and then
 * delegates to the list overload.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// リスト内の要素が一意かどうかの判定
    /// </summary>
    public class FuncIsUniqueNamesInList : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsUniqueNamesInList(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public bool IsUniqueNamesInList(CommandContext ctx, List<string> titles)
        /// <summary>
        /// リスト内の要素が一意かどうかの判定
        /// </summary>
        /// <param name="ctx">起動コンテキスト</param>
        /// <param name="titles">リスト</param>
        /// <returns>true:リスト内の要素が一意,false:リスト内の要素が一意でない</returns>
        public bool IsUniqueNamesInList(CommandContext ctx, List<string> titles)
        {
            if (titles == null)
            {
                throw new ArgumentNullException("duplicateFolders");
            }

            return this.IsUniqueNamesInList(titles);
        }
        #endregion

        #region public bool IsUniqueNamesInList(List<string> titles)
        /// <summary>
        /// リスト内の要素が一意かどうかの判定
        /// </summary>
        /// <param name="titles">リスト</param>
        /// <returns>true:リスト内の要素が一意,false:リスト内の要素が一意でない</returns>
        public bool IsUniqueNamesInList(List<string> titles)
        {
            if (titles == null)
            {
                throw new ArgumentNullException("duplicateFolders");
            }

            // The handler is fetched even for empty or one-element lists, which need no query and
            // return true.
            IDbCommon dbCommon = this.FuncData.DBManager.GetServerHandlingCommon();

            // rightCount is read once. Each name is compared only with the names after it, so n
            // names need n(n-1)/2 queries; for example, 4 names need 6.
            for (int rightCount = titles.Count, baseCount = 0; baseCount < rightCount; baseCount++)
            {
                string baseTitle = titles[baseCount];
                for (int comCount = baseCount + 1; comCount < rightCount; comCount++)
                {
                    string compareTitle = titles[comCount];
                    // Each query opens its own reader, which is disposed before the next one. Any
                    // row with Compare 0 means the pair matches, and the method returns false at
                    // once.
                    using (VSDDDataReader reader = dbCommon.CompareValue(baseTitle, compareTitle))
                    {
                        while (reader.Read())
                        {
                            int result = reader.GetInt32("Compare");
                            if (result == 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
