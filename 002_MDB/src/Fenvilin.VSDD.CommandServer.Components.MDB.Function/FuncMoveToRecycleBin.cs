/*
 * Moves an element to a recycle area in three steps. It creates a fresh folder under "RECYCLER"
 * named with a new GUID. It tags that folder with a "deletePath" attribute holding the element's
 * full path. It then moves the element into the folder. The create, move and delete helpers each
 * wrap one other function class, log and swallow exceptions, and report a bool. MoveToRecycleBin
 * chains the steps and deletes the new folder when tagging or moving fails. The caller's computer,
 * user and application names are kept in fields, because the move helper reads them from there.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Reflection;

    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Commons;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;

    using log4net;

    /// <summary>
    ///     ベンダー部品削除移動機能クラスです。
    /// </summary>
    public class FuncMoveToRecycleBin : BaseFunction
    {
        /// <summary>
        ///     クラス名取得用のオブジェクトです。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>コンピュータ名</summary>
        private string _computerName = string.Empty;

        /// <summary>アプリケーション名</summary>
        private string _applicationName = string.Empty;

        /// <summary>ユーザ名</summary>
        private string _userName = string.Empty;

        /// <summary>
        ///     <see cref="FuncMoveToRecycleBin" />クラスの初期化を実行します。
        /// </summary>
        /// <param name="funcData">The function data.</param>
        public FuncMoveToRecycleBin(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>ベンダー部品削除移動する</summary>
        /// <param name="commandContext">受信コマンド情報の保持保存用クラス</param>
        /// <param name="elementPath">削除する要素のフルパス</param>
        /// <param name="computerName">削除操作が行われたコンピュータ</param>
        /// <param name="userName">削除操作が行われたユーザ名</param>
        /// <param name="applicationName">削除操作が行われたアプリケーション</param>
        /// <returns>実行結果</returns>
        public bool MoveToRecycleBin(CommandContext commandContext, string elementPath, string computerName, string userName, string applicationName)
        {
            /// コンピュータ名
            this._computerName = computerName;

            /// ユーザ名
            this._userName = userName;

            /// アプリケーション名
            this._applicationName = applicationName;

            bool retVal = true;

            // 削除対象の存在チェック
            retVal = this.StepCheckExistence(elementPath);
            // A missing element is treated as already gone, so true is returned without creating
            // anything.
            if (!retVal)
            {
                // ゴミ箱に入れようとしたものが無いので終了
                return true;
            }

            // ゴミ箱フォルダを作成
            string newId = Guid.NewGuid().ToString();
            // parentId is the GUID folder's path under RECYCLER. It is both the folder created
            // next and the target of the move.
            string parentId = vSDDPath.Combine("RECYCLER", newId);
            // The recorded path adds the machine name and Service.SERVICE_NAME to the element
            // path, so the attribute holds the element's full original location.
            string fullDeletePath = vSDDPath.GetFullPath(System.Environment.MachineName, Service.SERVICE_NAME, elementPath);

            // ゴミ箱フォルダ作成
            retVal = this.StepCreateFolder("RECYCLER", newId);
            // No folder exists yet at this point, so there is nothing to undo.
            if (!retVal)
            {
                return false;
            }

            // 削除位置情報属性作成
            retVal = this.StepCreateAttribute(parentId, "deletePath", fullDeletePath);
            // The folder just created is deleted before false is returned. The result of that
            // delete is not checked.
            if (!retVal)
            {
                // ゴミ箱フォルダ削除
                this.StepDeleteFolder(parentId, true);

                return false;
            }

            // ゴミ箱に移動
            retVal = this.StepMoveTo(elementPath, parentId, true);
            // The same rollback as above. If the delete itself fails, the folder remains and false
            // is still returned.
            if (!retVal)
            {
                // ゴミ箱から削除(空フォルダであることを確認しているが念のため再帰を使って削除)
                this.StepDeleteFolder(parentId, true);

                return false;
            }

            // This is reached only after every step succeeded, so the value is true.
            return retVal;
        }

        /// <summary>ベンダー部品削除移動指定部品存在チェックをする</summary>
        /// <param name="elementPath">部品要素パス</param>
        /// <returns>実行結果</returns>
        private bool StepCheckExistence(string elementPath)
        {
            bool retVal = true;
            string foundId = string.Empty;
            string foundPath = string.Empty;
            ComCheckExisting funcCheckExisting = new ComCheckExisting(this.FuncData);
            // The check runs as "ComponentVerify" when the full path from GetFullPath contains a
            // dot, and as "FolderVerify" otherwise. The dot test applies to that whole string, not
            // only to elementPath.
            if (vSDDPath.GetFullPath(System.Environment.MachineName, Service.SERVICE_NAME, elementPath).Contains("."))
            {
                // The found id and path outputs are discarded. This helper has no catch, so an
                // exception from CheckExisting reaches the caller of MoveToRecycleBin.
                retVal = funcCheckExisting.CheckExisting(null, "ComponentVerify", string.Empty, elementPath, out foundId, out foundPath);
            }
            else
            {
                retVal = funcCheckExisting.CheckExisting(null, "FolderVerify", string.Empty, elementPath, out foundId, out foundPath);
            }

            return retVal;
        }

        /// <summary>ベンダー部品削除移動フォルダを作成する</summary>
        /// <param name="parentPath">親部品要素パス</param>
        /// <param name="folderName">作成フォルダ名称</param>
        /// <returns>実行結果</returns>
        private bool StepCreateFolder(string parentPath, string folderName)
        {
            bool retVal = true;

            try
            {
                // An empty folder name returns false before any key is built.
                if (string.IsNullOrEmpty(folderName))
                {
                    return false;
                }

                // I/Fベンダー部品削除移動に渡すためのIEntityKeyを取得
                EntityKey.CheckKey(null, parentPath);
                IEntityKey parentKey = new EntityKey(null, parentPath);

                FuncCreateFolder funcCreateFolder = new FuncCreateFolder(this.FuncData);
                funcCreateFolder.CreateFolder(null, parentKey, folderName, string.Empty);
            }
            catch (Exception ex)
            {
                // Every log message in this class starts with the prefix
                // FuncDuplicateComponentsMoveToRecycleBin.
                log.Error("FuncDuplicateComponentsMoveToRecycleBin CreateFolder failed.");
                log.Error(ex.ToString());
                return false;
            }

            return retVal;
        }

        /// <summary>ベンダー部品削除移動フォルダに属性を付ける</summary>
        /// <param name="folderPath">フォルダ部品要素パス</param>
        /// <param name="attributeName">作成属性名称</param>
        /// <param name="attributeValue">作成属性値</param>
        /// <returns>実行結果</returns>
        private bool StepCreateAttribute(string folderPath, string attributeName, string attributeValue)
        {
            // The attribute is always created with element type "Folder", which matches the
            // recycle folder it is attached to.
            string elementTypeStr = "Folder";
            bool retVal = true;

            try
            {
                // Both the attribute name and its value must be non-empty. Otherwise false is
                // returned without touching the database.
                if (string.IsNullOrEmpty(attributeName) || string.IsNullOrEmpty(attributeValue))
                {
                    return false;
                }

                // I/Fベンダー部品削除移動属性作成に渡すためのIEntityKeyを取得
                EntityKey.CheckKey(null, folderPath);
                IEntityKey folderKey = new EntityKey(null, folderPath);

                // 属性付与
                FuncCreateAttribute funcCreateAttribute = new FuncCreateAttribute(this.FuncData);
                funcCreateAttribute.CreateAttribute(null, folderKey, elementTypeStr, attributeName, attributeValue);
            }
            catch (Exception ex)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin CreateAttribute failed.");
                log.Error(ex.ToString());
                return false;
            }

            return retVal;
        }

        /// <summary>ベンダー部品削除移動指定要素を移動する</summary>
        /// <param name="sourceElementPath">移動元部品要素パス</param>
        /// <param name="destinationParentPath">移動先親部品要素パス</param>
        /// <param name="overWrite">部品上書有無フラグ</param>
        /// <returns>実行結果</returns>
        private bool StepMoveTo(string sourceElementPath, string destinationParentPath, bool overWrite)
        {
            // Both ids are passed as null, so each end of the move is located by its path.
            return this.DuplicateComponentsMoveToByKey(sourceElementPath, null, destinationParentPath, null, overWrite, this.FuncData);
        }

        /// <summary>ベンダー部品削除移動指定要素を移動する</summary>
        /// <param name="fromPath">移動元部品要素パス</param>
        /// <param name="fromId">移動元のobjectID</param>
        /// <param name="toPath">移動先部品要素パス</param>
        /// <param name="toId">移動先のobjectID</param>
        /// <param name="overwrite">部品上書有無フラグ</param>
        /// <param name="funcData">The function data.</param>
        /// <returns>実行結果</returns>
        public bool DuplicateComponentsMoveToByKey(string fromPath, string fromId, string toPath, string toId, bool overwrite, FuncData funcData)
        {
            bool retVal = true;

            try
            {
                // Each id and path pair is checked first. The ids then go through Folder.GetRealId
                // before the keys are built.
                EntityKey.CheckKey(fromId, fromPath);
                EntityKey.CheckKey(toId, toPath);
                IEntityKey fromKey = new EntityKey(Folder.GetRealId(fromId), fromPath);
                IEntityKey toKey = new EntityKey(Folder.GetRealId(toId), toPath);

                FuncMoveTo funcMoveTo = new FuncMoveTo(funcData);
                // The names come from the fields set by MoveToRecycleBin. On an instance where
                // they were never set, empty strings are passed. FuncMoveTo is built from the
                // funcData argument, not from this.FuncData.
                funcMoveTo.MoveTo(null, fromKey, toKey, overwrite, this._computerName, this._userName, this._applicationName);
            }
            catch (Exception ex)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin MoveTo failed.");
                log.Error(ex.ToString());
                return false;
            }

            return retVal;
        }

        /// <summary>ベンダー部品削除移動指定フォルダを削除する</summary>
        /// <param name="folderPath">移動元部品要素パス</param>
        /// <param name="recursive">再帰フラグ（指定したフォルダ下部の内容物も削除するかどうか）</param>
        /// <returns>実行結果</returns>
        private bool StepDeleteFolder(string folderPath, bool recursive)
        {
            bool retVal = true;

            try
            {
                EntityKey.CheckKey(null, folderPath);
                IEntityKey folderKey = new EntityKey(null, folderPath);
                bool isReal = true;

                FuncDeleteFolder funcDeleteFolder = new FuncDeleteFolder(this.FuncData);

                // DeleteFolder is called with isReal set to true. Its own bool result is returned,
                // and any exception becomes false.
                retVal = funcDeleteFolder.DeleteFolder(null, folderKey, isReal);
            }
            catch (Exception ex)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin DeleteFolder failed.");
                log.Error(ex.ToString());
                return false;
            }

            return retVal;
        }
    }
}
