/*
 * Checks whether a proposed folder name, or a set of new folder names, would clash with existing
 * folders. The list overload first asks the folder handler whether the name already exists outside
 * the recycle area. It then compares the name with each supplied name through a database
 * comparison query. The dictionary overload first checks the new names against each other with
 * FuncIsUniqueNamesInList, and then asks the folder handler about clashes with other folders.
 * Every equality decision is made by database calls rather than by C# string comparison.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Reflection;
using System.Linq;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// フォルダ重複のチェック
    /// </summary>
    public class FuncIsExistDuplicateFolder : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsExistDuplicateFolder(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public function IsExistDuplicateFolder(CommandContext ctx, string renameFolder, List<string> duplicateFolders)
        /// <summary>
        /// フォルダ重複のチェックを行う
        /// </summary>
        /// <param name="ctx">起動コンテキスト</param>
        /// <param name="renameFolder"></param>
        /// <param name="duplicateFolders">In:重複していないことが確定しているフォルダ名のリスト</param>
        /// <returns>true:リストと重複
        ///          false:リストと重複しない</returns>
        public bool IsExistDuplicateFolder(CommandContext ctx, string renameFolder, List<string> duplicateFolders)
        {
            // A null list is rejected before any database work is done.
            if (duplicateFolders == null)
            {
                throw new ArgumentNullException("duplicateFolders");
            }
            return isExistDuplicateFolder(renameFolder, duplicateFolders);
        }
        #endregion

        #region private function isExistDuplicateFolder()
        /// <summary>
        /// フォルダ重複のチェックを行う
        /// </summary>
        /// <param name="renameFolder"></param>
        /// <param name="duplicateFolders">In:重複していないことが確定しているフォルダ名のリスト</param>
        /// <returns>true:リストと重複
        ///          false:リストと重複しない</returns>
        private bool isExistDuplicateFolder(string renameFolder, List<string> duplicateFolders)
        {
            if (duplicateFolders == null)
            {
                throw new ArgumentNullException("duplicateFolders");
            }

            // The existing-folder check runs first, so a name already in the database returns true
            // without any per-entry comparison. With an empty list, this is the only check that
            // runs.
            IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
            if (dbFolder.IsExistSameNameExceptRecycle(new List<string>() { renameFolder }))
            {
                return true;
            }

            IDbCommon dbCommon = this.FuncData.DBManager.GetServerHandlingCommon();
            foreach (string oneFolder in duplicateFolders)
            {
                // Each list entry costs one CompareValue round trip. A Compare value of 0 on any
                // row counts as a match and ends the search at once.
                using (VSDDDataReader reader = dbCommon.CompareValue(renameFolder, oneFolder))
                {
                    while (reader.Read())
                    {
                        int result = reader.GetInt32("Compare");
                        if (result == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region public function IsExistDuplicateFolder(CommandContext ctx, Dictionary<string,string> duplicateFolders)
        /// <summary>
        /// フォルダ重複のチェックを行う
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="duplicateFolders"></param>
        /// <returns></returns>
        public bool IsExistDuplicateFolder(CommandContext ctx, Dictionary<string, string> duplicateFolders)
        {
            // Null is rejected here. The overload without a context has no check of its own and
            // would fail on .Values.
            if (duplicateFolders == null)
            {
                throw new ArgumentNullException("duplicateFolders");
            }
            return IsExistDuplicateFolder(duplicateFolders);
        }
        /// <summary>
        /// フォルダ重複のチェックを行う
        /// </summary>
        /// <param name="duplicateFolders">key:FolderID,value:新しいフォルダ名</param>
        /// <returns>true:リストと重複 false:リストと重複しない</returns>
        public bool IsExistDuplicateFolder(Dictionary<string, string> duplicateFolders)
        {
            // 同名フォルダのチェックを行う。
            FuncIsUniqueNamesInList isUniqueInListFunc = new FuncIsUniqueNamesInList(this.FuncData);
            // Names that clash among themselves are reported as duplicates before the stored
            // folders are consulted. For n names this costs n(n-1)/2 comparison queries, for
            // example 6 for 4 names.
            if (!isUniqueInListFunc.IsUniqueNamesInList(duplicateFolders.Values.ToList()))
            {
                return true;
            }

            IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
            // The dictionary keys are folder IDs, so the handler receives each folder together
            // with its new name. True from the handler means some other folder already carries one
            // of those names.
            if (dbFolder.IsExistSameNameWithoutOwnExceptRecycle(duplicateFolders))
            {
                return true;
            }

            return false;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
