/*
 * Finds the name under which a component was last registered in a folder or under a parent
 * component, allowing for copy and import suffixes. The public method checks its arguments, then
 * resolves the element path to a folder ID, or to a component ID for sub-components. It loads
 * components of the given type whose name starts with the given name and returns the first loaded
 * name that is the plain name or a -COPY or -IMPORT variant. When nothing fits it throws rather
 * than returning null.
 */
using System;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetLastRegisterdComponentName : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    
        #endregion

        public FuncGetLastRegisterdComponentName(FuncData funcData) : base(funcData)
        {

        }

        #region 概要
        /// <summary>
        /// 概要 :　get last registed component name
        /// 詳細 :　執行登録 name 取得
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="folderElementPath"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="bSubComponent"></param>
        /// <returns></returns>
        #endregion
        public string GetLastRegisterdComponentName(CommandContext ctx, string folderElementPath, string name, string type, bool bSubComponent)
        {
            // Each of the three string arguments must be non-empty; the first one that fails
            // raises ArgumentException.
            if(string.IsNullOrEmpty(folderElementPath))
            {
                throw new ArgumentException("folderElementPath is empty.");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is empty.");
            }
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentException("Type is empty.");
            }
            string parentId = null;
            // bSubComponent picks the parent kind: true resolves the path as a component, so the
            // search runs under another component; false resolves it as a folder.
            if (bSubComponent)
            {
                parentId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(folderElementPath);
            }
            else
            {
                parentId = FuncData.DBManager.GetServerHandlingFolder().FindFolderId(folderElementPath);
            }
            
            // An unresolved path is reported as an argument error before any component query runs.
            if(string.IsNullOrEmpty(parentId))
            {
                throw new ArgumentException(string.Format("Target elementPath is not exists. {0}", folderElementPath));
            }

            // The name plus "%" is passed as the partial-match pattern, so candidates start with
            // the name; IsCopiedName and IsImportedName then narrow them. The first row, in the
            // order the reader yields them, that passes either test is returned.
            using (var reader = ((Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent)DBManager.GetServerHandling("Component"))
                .LoadComponentsByPartialMatchNameInFolder(parentId, name+"%" , type))
            {
                while (reader.Read())
                {
                    string readerCmpName = reader.GetString("Name");
                    if (IsCopiedName(name, readerCmpName))
                    {
                        return readerCmpName;
                    }
                    else if(IsImportedName(name, readerCmpName))
                    {
                        return readerCmpName;
                    }
                }
            }
            throw new ApplicationException(string.Format(
                    "Target not found. folderElementPath:{0} name:{1} type:{2} bSubComponent:{3}",
                    folderElementPath, name, type, bSubComponent));
        }

        /// <summary>
        /// True when targetName equals orgName, equals orgName + "-COPY", or contains orgName +
        /// "-COPY" followed by any digits; orgName is regex-escaped, so dots or brackets in it
        /// match literally. For the name "Bolt", both "Bolt-COPY" and "Bolt-COPY12" pass, but
        /// "Bolt-IMPORT" does not.
        /// </summary>
        private bool IsCopiedName(string orgName, string targetName)
        {
            string copySuffix = "-COPY"; 

            if (targetName.Equals(orgName))
            {
                return true;
            }
            if (targetName.Equals(string.Format("{0}{1}", orgName, copySuffix)))
            {
                return true;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(targetName, string.Format("{0}{1}\\d*", System.Text.RegularExpressions.Regex.Escape(orgName), copySuffix)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same three tests as IsCopiedName with "-IMPORT" as the suffix, so
        /// "Bolt-IMPORT3" passes for "Bolt".
        /// </summary>
        private bool IsImportedName(string orgName, string targetName)
        {
            string importSuffix = "-IMPORT";
            if (targetName.Equals(orgName))
            {
                return true;
            }
            if (targetName.Equals(string.Format("{0}{1}", orgName, importSuffix)))
            {
                return true;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(targetName, string.Format("{0}{1}\\d*", System.Text.RegularExpressions.Regex.Escape(orgName), importSuffix)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 概要 :　get last registed component name
        /// 詳細 :　執行登録 name 取得
        ///         フォルダ下をチェックする
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="folderElementPath"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetLastRegisterdComponentName(CommandContext ctx, string folderElementPath, string name, string type)
        {
            // Folder-only overload: it always searches directly under a folder, never under a
            // parent component.
            return GetLastRegisterdComponentName(ctx, folderElementPath, name, type, false);
        }


    }
}
