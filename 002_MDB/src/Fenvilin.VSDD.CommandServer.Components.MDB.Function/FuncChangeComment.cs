/*
 * Changes the comment of one component. It resolves the given key to a confirmed id and path,
 * optionally checks that the caller may edit the component, writes the new comment through a
 * component update, and then passes the same comment to two text write-back functions. The short
 * overload passes no caller identity, so the edit check is skipped on that path. The long overload
 * runs the check only when RequireLock is true and all three identity strings are given. A lock
 * failure throws before anything is written, and a null key returns false.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using log4net;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// コメントを変更する
    /// </summary>
    /// <remarks></remarks>
    public class FuncChangeComment : BaseFunction
    {

        // ===========================================================================
        // = Private Fields
        // ===========================================================================

        #region Private Fields
        /// <summary>ログ出力用（※定型処理につき変更しない事）</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion


        // ===========================================================================
        // = Constructors
        // ===========================================================================

        #region Constructors
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能に渡されるデータ</param>
        /// <remarks></remarks>
        public FuncChangeComment(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        // ===========================================================================
        // = Public Methods
        // ===========================================================================

        #region Public Methods
        /// <summary>
        /// コメントを変更します
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="key">対象コンポーネントのキー</param>
        /// <param name="newComment">新しいコメント</param>
        /// <returns>変更結果</returns>
        /// <remarks></remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Boolean ChangeComment(CommandContext commandContext, 
            IEntityKey key, String newComment)
        {
            // The three nulls for computer, user and application name make the lock condition
            // below false whatever RequireLock holds.
            return ChangeComment(commandContext, key, newComment, null, null, null);
        }

        /// <summary>
        /// コメントを変更します
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="key">対象コンポーネントのキー</param>
        /// <param name="newComment">新しいコメント</param>
        /// <returns>変更結果</returns>
        /// <remarks></remarks>
        public Boolean ChangeComment(CommandContext commandContext,
            IEntityKey key, String newComment, string computerName, string userName, string applicationName)
        {
            Common.ComCheckExisting existingChecker = new Common.ComCheckExisting(FuncData);

            // This is the only false return; nothing is read or written for a null key.
            if (key == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(key.Handle))
            {
                // Only a non-empty handle is converted with GetRealId, and the converted value is
                // written back into the caller's key object.
                key.Handle = Fenvilin.VSDD.Components.Component.GetRealId(key.Handle);
            }
            String newId = key.Handle;
            String newPath = key.Path;
            // The initial values of newId and newPath are replaced through these out parameters.
            // Every later step uses the resolved pair rather than the key.
            existingChecker.CheckExisting(commandContext, "ComponentVerify", key.Handle, key.Path, out newId, out newPath);

            if (RequireLock && computerName != null && userName != null && applicationName != null)
            {
                FuncLoadLockStatus lockInfoFunc = new FuncLoadLockStatus(FuncData);
                // The level is set to LevelUnknown before asking whether this computer, user and
                // application may update newId.
                lockInfoFunc.componentLevel = Fenvilin.VSDD.Components.ComponentLevel.LevelUnknown;
                Boolean editable = lockInfoFunc.GetEnableUpdate(commandContext, newId, computerName, userName, applicationName);
                if (!editable)
                {
                    throw new Fenvilin.VSDD.Components.ComponentLockException();
                }
            }
            
            // A one-entry field map whose key "Comment" names the value UpdateComponent writes.
            IDictionary<String, Object> Comment = new Dictionary<String, Object>();
            Comment.Add("Comment", newComment);

            FuncUpdateComponent comFunc = new FuncUpdateComponent (FuncData);
            comFunc.UpdateComponent(commandContext, 
                new EntityKey(newId, newPath), Comment);

            //SEMの場合はテキストにも書き戻す
            FuncChangeCommentSEM FuncChangeSEM = new FuncChangeCommentSEM(FuncData);
            // Called on every change with the resolved path; whether the path belongs to a SEM is
            // not tested here.
            FuncChangeSEM.ChangeCommentSEM(commandContext, newPath, newComment);

            //ユーティリティプログラムの編集の場合はテキストにも書き戻す
            FuncChangeCommentUTLX FuncChangeUTLX = new FuncChangeCommentUTLX(FuncData);
            // Also called unconditionally, after the SEM write-back, with the same path and
            // comment.
            FuncChangeUTLX.ChangeCommentUTLX(commandContext, newPath, newComment);

            return true;
        }

        #endregion

    }
}
