/*
 * Rewrites a component's SEM file so its top title and sub-component names change, and can move it
 * to a new file name beside the old one. The outer overloads turn a key and titles into an ID and
 * a map from old sub names to new ones. The core overload copies the vault file to a temp file and
 * lets SEMHandlerWrapper edit that copy. It then removes the old vault file if the name changes
 * and copies the temp file back into the vault. For Format0 components it repeats this for each
 * renamed sub-component. RenameReferringSEM applies the same file edit to every component that
 * refers to a given ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;

using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncRenameSEM:BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncRenameSEM(Function.DataStore.FuncData funcData):base(funcData)
        {
        }

        /// <summary>
        /// This entry always uses withReference true. The Synchronized attribute locks this
        /// instance. The recursive call inside the core overload comes back here on the same
        /// thread, and the lock is re-entrant, so it does not block.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RenameSEM(CommandContext commandContext, IEntityKey topKey, string newTopTitle, IDictionary<string, string> subTitleDict )
        {
            return RenameSEM(commandContext, topKey, newTopTitle, subTitleDict, true);
        }

        public bool RenameSEM(CommandContext commandContext, IEntityKey topKey, string newTopTitle, IDictionary<string, string> subTitleDict, bool withReference)
        {
            // The top ID is needed to find the sub-components, and the new titles are matched
            // against their paths.
            string topId = GetIdFromKey(topKey, newTopTitle);
            IDictionary<string, string> subNameDict = GetSubNameFromSubTitle(topId, subTitleDict);

            return RenameSEM(commandContext, topKey, newTopTitle, withReference, subNameDict);
        }


        public bool RenameSEM(CommandContext commandContext, IEntityKey topKey, string newTopTitle, bool withReference, IDictionary<string, string> subNameDict)
        {
            // A key with no SEM file is treated as success and nothing is touched.
            if (!vSDDPath.HasSemFile(topKey.Path)) return true;

            VaultOperator vaultOperator = this.FuncData.VaultOperator;

            // A null or empty newTopTitle means only the sub names inside the file are edited. The
            // file then keeps its path, because toSemPath stays equal to fromSemPath.
            bool bRename = !string.IsNullOrEmpty(newTopTitle);
            string fromSemPath = vaultOperator.GetVaultFilePath(topKey.Path);
            string toSemPath = fromSemPath;
            try
            {
                if (bRename)
                {
                    var fromSemDir = Path.GetDirectoryName(fromSemPath);
                    // Example: a vault file in folder D with new title "X" becomes D\X.SEM.11000.
                    toSemPath = Path.Combine(fromSemDir, newTopTitle + ".SEM.11000");
                    // If the combined path leaves the original folder, for instance because the
                    // title contains folder parts, the ArgumentException is caught below. The
                    // method then returns true without changing anything.
                    if (!string.Equals(Path.GetFullPath(Path.GetDirectoryName(toSemPath)), Path.GetFullPath(fromSemDir), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("Invalid title.", "newTopTitle");
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }
            string tempFilePath = null;
            try
            {
                // All edits happen on a temp copy. The vault file is replaced only after
                // SEMHandlerWrapper reports success.
                tempFilePath = vaultOperator.CopyVaultFileToTempFolder(fromSemPath);

                logger.DebugFormat("Path.GetTempPath 309 START value = {0}", tempFilePath);

                if (!SEMHandlerWrapper.RenameSEM(tempFilePath, newTopTitle, subNameDict))
                {
                    logger.Error("Application error in FuncRenameSEM. ");
                    throw new ApplicationException("Application error in FuncRenameSEM. ");
                }

                // The old file is deleted only when the name actually changes. Its content is
                // already in the temp file, so deleting it before the copy loses nothing.
                if (bRename)
                {
                    if(System.IO.File.Exists(fromSemPath))
                    {
                        // SEMファイル名が変更になるなら現在のファイルは削除 (内容は tempFilePath にある)。
                        if (!fromSemPath.Equals(toSemPath))
                        {
                            System.IO.File.Delete(fromSemPath);
                        }
                    }
                    
                }

                // 正常にリネーム処理できたら、Vaultのファイルを置き換える。
                System.IO.File.Copy(tempFilePath, toSemPath, true);
                // The format version is read from the top key after the top file has been
                // rewritten.
                FuncGetFormatVersion func = new FuncGetFormatVersion(this.FuncData);
                if (withReference)
                {
                    if (func.GetFormatVersion(topKey).Equals(ComponentFormatVersion.Format0) && subNameDict != null)
                    {
                        // ver2.0 Component Fileの上にぶら下がっているComponent Fileをリネーム
                        foreach (KeyValuePair<string, string> subName in subNameDict)
                        {
                            // Entries whose old and new names are equal are skipped. Each changed
                            // entry is renamed as a sibling under the top component's parent
                            // folder. It passes no sub map, so the recursion goes only one level
                            // deep.
                            if (string.Compare(subName.Key, subName.Value) != 0)
                            {
                                string subPath = vSDDPath.Combine(vSDDPath.GetParentFolderPath(topKey.Path), subName.Value);
                                RenameSEM(null, new EntityKey(null, subPath), vSDDPath.GetElementTitle(subName.Value), null); 
                            }
                        }
                    }
                }
                
                return true;
            }
            catch (System.Exception ex)
            {
                logger.Error("Application error in FuncRenameSEM. " + ex.StackTrace);
                // Failures after the temp copy are logged and rethrown. The finally block still
                // removes the temp file.
                throw;
            }
            finally
            {
                // 結局ＶＡＵＬＴには反映されないＴＥＭＰ
                if (tempFilePath != null && File.Exists(tempFilePath))
                {
                    logger.DebugFormat("Path.GetTempPath 309 END value = {0}", tempFilePath);
                    try
                    {
                        // Errors while deleting the temp file are ignored, so they cannot hide the
                        // method's result or exception.
                        System.IO.File.Delete(tempFilePath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Uses the key's handle when present. Otherwise it looks for a ComponentVerify entry at
        /// the path the renamed file would have: the same parent and type with newTitle as the
        /// title. If nothing is found it returns the original empty or null handle.
        /// </summary>
        private string GetIdFromKey(IEntityKey key, string newTitle)
        {
            string topId = key.Handle;

            if (string.IsNullOrEmpty(topId))
            {
                string topPath = key.Path;

                string topDir = vSDDPath.GetParentPath(topPath);
                string fileName = newTitle;
                string filePath = vSDDPath.Combine(topDir, fileName + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(topPath));
                FuncCheckExisting4WCF func = new FuncCheckExisting4WCF(this.FuncData);
                IEntityKey retObj = func.CheckExisting4WCF(null, "ComponentVerify", new EntityKey(null, filePath));

                if (retObj != null)
                {
                    topId = retObj.Handle;
                }
            }
            return topId;
        }

        /// <summary>
        /// Matches are made on the new title (sub.Value) against the current titles of the
        /// sub-components. The top component's own real ID is excluded.
        /// </summary>
        private IDictionary<string, string> GetSubNameFromSubTitle(string topId, IDictionary<string, string> subTitleDict)
        {
            if (subTitleDict == null)
            {
                return null;
            }

            Function.FuncFindSubComponents funcSub = new Function.FuncFindSubComponents(this.FuncData);
            IDictionary<string, string> subDict = funcSub.FindSubComponents(null, null, topId, true);
            IDictionary<string, string> subNameDict = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> sub in subTitleDict)
            {
                string findTitle = sub.Value;

                foreach (KeyValuePair<string, string> key in subDict)
                {
                    if (!Fenvilin.VSDD.Components.Component.GetRealId(topId ).Equals(key.Key, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string title = vSDDPath.GetElementTitle(key.Value);
                        if (string.Compare(findTitle, title, true) == 0)
                        {
                            // Example: with {"Old":"New"} and a sub-component titled "New" of type
                            // t, the entry is "Old" + separator + "t" mapped to "New" + separator
                            // + "t". Two sub-components with the same title and type would make
                            // Add throw.
                            subNameDict.Add(sub.Key + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(key.Value), sub.Value + vSDDPath.FileTypeSeparatorChar + vSDDPath.GetElementType(key.Value));
                        }
                    }
                }
            }
            return subNameDict;
        }

        /// <summary>
        /// 指定された構成要素IDのコンポーネントファイルを参照しているコンポーネント及び
        /// その下位のコンポーネントファイルをリネーム
        /// </summary>
        /// <param name="componentId">参照先コンポーネントＩＤ</param>
        /// <param name="orgTitle">オリジナル題名</param>
        /// <param name="newTitle">変更後タイトル</param>
        /// <param name="type">種類（拡張子）</param>
        public void RenameReferringSEM(string componentId, string orgTitle, string newTitle, string type)
        {
            // Finds every component that references componentId.
            Function.FuncGetReferringComponentsFromReferencedIds funcReferring = new Function.FuncGetReferringComponentsFromReferencedIds(this.FuncData);
            System.Collections.Generic.IList<string> cIdList = new System.Collections.Generic.List<string>(new string[] { componentId });
            IDictionary<string, System.Collections.Generic.IList<Component>> dict = funcReferring.GetReferringComponentsFromReferencedIds(cIdList);

            if (dict != null && dict.Count > 0)
            {
                foreach (System.Collections.Generic.IList<Component> cList in dict.Values)
                {
                    if (cList != null && cList.Count > 0)
                    {
                        foreach (Component c in cList)
                        {
                            // Each referrer gets its own map from the old name "orgTitle.type" to
                            // the new name "newTitle.type". The top title is null, so each
                            // referrer's file is rewritten in place. withReference false stops any
                            // further cascade.
                            IDictionary<string, string> subNameDict = new Dictionary<string, string>(){{orgTitle + "." + type, newTitle + "." + type}};
                            RenameSEM(null, new EntityKey(c.ID, c.Path), null, false, subNameDict); 
                        }
                    }
                }
            }
        }
    }
}
