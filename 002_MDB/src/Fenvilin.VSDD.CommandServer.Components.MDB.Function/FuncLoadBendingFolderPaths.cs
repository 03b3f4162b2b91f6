/*
 * Lists the folder paths under a given folder that match a fixed root folder name, sorted. A
 * folder map is built through ComBuildFolderPathMap, optionally recursive. Each mapped path is
 * kept when it equals the root name or starts with the root name followed by a backslash.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncLoadBendingFolderPaths : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        public FuncLoadBendingFolderPaths(FuncData funcData) : base(funcData)
        {
        }

        #region 概要
        /// <summary>
        /// 指定フォルダ以下のスケジュール機能のフォルダリストを返す
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="folderKey">folderKey</param>
        /// <param name="recursive">recursive</param>
        /// <returns></returns>
        #endregion
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<string> LoadBendingFolderPaths(CommandContext commandContext, IEntityKey folderKey, bool recursive)
        {
            // The Synchronized attribute on this method locks on the instance, so concurrent calls
            // on the same object run one at a time.
            var ret = new List<string>();
            try
            {
                logger.Debug("Before LoadBendingFolderPaths();");

                    // 指定されたフォルダ以下をMapにて作成
                var comBuildFolderPathMap =
                    new ComBuildFolderPathMap(FuncData);
                var dic = comBuildFolderPathMap.BuildFolderPathMap(false,  folderKey, recursive);

                foreach (System.Collections.DictionaryEntry entry in dic)
                {
                    string folderPath = entry.Value as string ;

                    // A path one level down, such as the root name plus a backslash and "Sub", is
                    // kept, but a sibling whose name merely starts with the root name is not.
                    if (folderPath.CompareTo("scheduleBendllllllllllllllllllll") == 0
                        ||
                        folderPath.StartsWith("scheduleBendllllllllllllllllllll" + "\\")
                        )
                    {
                        ret.Add(folderPath);
                    }
                }

                // Sorted with the default string comparer.
                ret.Sort();

            }
            finally 
            {
                // This debug line is written even when building the map throws; the exception
                // still reaches the caller.
                logger.Debug("After LoadBendingFolderPaths();");
            }

            return ret;

        }
    }
}
