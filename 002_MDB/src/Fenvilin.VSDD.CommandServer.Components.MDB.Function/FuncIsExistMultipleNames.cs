/*
 * Collects element paths that clash across a set of folders and returns them as one string. Each
 * path is loaded through FuncLoadUpdateTarget in ComponentVerify mode, and every resulting entity
 * path is fed to PathDuplicateListBuilder together with its folder. A PathDuplicateException is
 * caught per folder and its path list is added instead, so a clash in one folder does not stop the
 * rest.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncIsExistMultipleNames : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    
        #endregion

        public FuncIsExistMultipleNames(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData) : base(funcData)
        {
        }

        #region 概要
        /// <summary>
        /// 概要 :　複数の名前が存在するかチェック(フォルダ以下)
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="elementPathList">elementPathList</param>
        /// <returns></returns>
        #endregion
        public string IsExistMultipleNames(CommandContext commandContext, IList<string> elementPathList)
        {
            // A null list throws, and an empty list returns the builder's string for no entries.
            if(elementPathList==null)
            {
                throw new ArgumentNullException("elementPathList");
            }

            var funcLoadUpdateTarget =
                new Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncLoadUpdateTarget(this.FuncData);
            var pathDuplicateListBuilder = new PathDuplicateListBuilder();

            foreach (var elementPath in elementPathList)
            {
                // Only the path is known at this point, so the key carries a null ID.
                var folderKey = new EntityKey(null, elementPath);
                try
                {
                    var entityKeys =
                        funcLoadUpdateTarget.LoadUpdateTarget(commandContext, "ComponentVerify",
                            folderKey, (IEntityKey)null, true, false);
                    foreach (var entityKey in entityKeys)
                    {
                        pathDuplicateListBuilder.Add(elementPath, entityKey.Path);
                    }
                }
                catch (PathDuplicateException ex)
                {
                    // Other exceptions are not caught and end the whole call.
                    var pathList = ex.PathList;
                    pathDuplicateListBuilder.Add(pathList);
                }
            }
            return pathDuplicateListBuilder.ToString();
        }
    }
}
