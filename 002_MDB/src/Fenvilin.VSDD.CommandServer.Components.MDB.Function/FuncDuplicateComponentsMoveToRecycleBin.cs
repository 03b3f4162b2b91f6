/*
 * Moves a component into the recycle bin inside a new holder folder. The steps run in order. First
 * it confirms the element exists, then creates a folder under RECYCLER named with a new GUID. It
 * tags that folder with a deletePath attribute holding the element's full path, then moves the
 * element into it with overwrite. Each step helper catches its own exceptions, logs them and
 * returns false. A failure after the folder exists deletes that folder again before false is
 * returned.
 */
using System;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Commons;

using log4net;
using System.Reflection;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsMoveToRecycleBin : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDuplicateComponentsMoveToRecycleBin(FuncData funcData) : base(funcData) { }

        public bool DuplicateComponentsMoveToRecycleBin(CommandContext ctx, string elementPath)
        {
            bool ret = true;

            // 01:コンポーネント存在確認
            ret = StepCheckExistence(ctx, elementPath);
            // A missing element counts as success: there is nothing to move, and no folder is
            // created.
            if (!ret)
            {
                return true;
            }

            // 02:リサイクルビン作成
            string folderName = System.Guid.NewGuid().ToString();
            string recyclerPath = vSDDPath.Combine("RECYCLER", folderName);
            // The full path records the local machine name and the service name along with the
            // element path, taken before anything is moved.
            string deletePath = vSDDPath.GetFullPath(System.Environment.MachineName, Service.SERVICE_NAME, elementPath);
            ret = StepCreateFolder(ctx, "RECYCLER", folderName);
            if (!ret)
            {
                return false;
            }

            // 03:削除属性追加
            ret = StepCreateAttribute(ctx, recyclerPath, "deletePath", deletePath);
            if (!ret)
            {
                // Removes the folder just created. Its own result is ignored, so false is returned
                // whether or not the cleanup worked.
                StepDeleteFolder(ctx, recyclerPath, true);
                return false;
            }

            // 04:Move To ごみ箱
            ret = StepMoveTo(ctx, elementPath, recyclerPath, true);

            if (!ret)
            {
                StepDeleteFolder(ctx, recyclerPath, true);
                return false;
            }

            return ret;
        }

        private bool StepCheckExistence(CommandContext ctx, string elementPath)
        {
            string id;
            string path;
            ComCheckExisting action = new ComCheckExisting(FuncData);
            return action.CheckExisting(ctx, "ComponentVerify", string.Empty, elementPath, out id, out path);
        }

        private bool StepCreateFolder(CommandContext ctx, string parentPath, string folderName)
        {
            bool ret = true;
            try
            {
                // An empty name fails before any database call. The GUID name used by
                // DuplicateComponentsMoveToRecycleBin is never empty.
                if (string.IsNullOrEmpty(folderName))
                {
                    return false;
                }
                EntityKey.CheckKey(null, parentPath);
                IEntityKey key = new EntityKey(null, parentPath);
                FuncCreateFolder action = new FuncCreateFolder(FuncData);
                action.CreateFolder(ctx, key, folderName, string.Empty);
            }
            catch (Exception e)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin CreateFolder failed.");
                log.Error(e.ToString());
                return false;
            }

            return ret;
        }


        private bool StepCreateAttribute(CommandContext ctx, string folderPath, string attributeName, string attributeValue)
        {
            string entryType = "Folder";
            bool ret = true;

            try
            {
                // An empty name or value fails without creating anything.
                if (string.IsNullOrEmpty(attributeName) || string.IsNullOrEmpty(attributeValue))
                {
                    return false;
                }

                EntityKey.CheckKey(null, folderPath);
                IEntityKey key = new EntityKey(null, folderPath);
                FuncCreateAttribute action = new FuncCreateAttribute(FuncData);
                action.CreateAttribute(ctx, key, entryType, attributeName, attributeValue);
            }
            catch (Exception e)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin CreateAttribute failed.");
                log.Error(e.ToString());
                return false;
            }

            return ret;
        }

        private bool StepMoveTo(CommandContext ctx, string sourceElementPath, string destinationParentPath, bool overWrite)
        {
            return DuplicateComponentsMoveToByKey(ctx, sourceElementPath, null, destinationParentPath, null, overWrite, FuncData);
        }

        /// <summary>
        /// Being public static, it needs only a FuncData, not an instance. Each side is given by
        /// id, path or both, checked by EntityKey.CheckKey. Folder.GetRealId is applied to the ids,
        /// which are null when called from StepMoveTo. The move is recorded under the local machine
        /// name with empty user and application names. Any exception is logged and turned into
        /// false.
        /// </summary>
        public static bool DuplicateComponentsMoveToByKey(CommandContext ctx, string fromPath, string fromId, string toPath, string toId, bool overwrite, FuncData funcData)
        {
            bool ret = true;

            try
            {
                EntityKey.CheckKey(fromId, fromPath);
                EntityKey.CheckKey(toId, toPath);

                IEntityKey fromKey = new EntityKey(Folder.GetRealId(fromId), fromPath);
                IEntityKey toKey = new EntityKey(Folder.GetRealId(toId), toPath);

                FuncMoveTo action = new FuncMoveTo(funcData);
                action.MoveTo(ctx, fromKey, toKey, overwrite, System.Environment.MachineName, string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin MoveTo failed.");
                log.Error(e.ToString());
                return false;
            }

            return ret;
        }

        private bool StepDeleteFolder(CommandContext ctx, string folderPath, bool recursive)
        {
            bool ret = true;

            try
            {
                EntityKey.CheckKey(null, folderPath);
                IEntityKey key = new EntityKey(null, folderPath);

                bool deleteAlsoInRecycleBin = true;
                FuncDeleteFolder action = new FuncDeleteFolder(FuncData);
                // ret takes DeleteFolder's own result, so a delete that reports false without
                // throwing also gives false.
                ret = action.DeleteFolder(ctx, key, deleteAlsoInRecycleBin);
            }
            catch (Exception e)
            {
                log.Error("FuncDuplicateComponentsMoveToRecycleBin DeleteFolder failed.");
                log.Error(e.ToString());
                return false;
            }

            return ret;
        }

    }
}
