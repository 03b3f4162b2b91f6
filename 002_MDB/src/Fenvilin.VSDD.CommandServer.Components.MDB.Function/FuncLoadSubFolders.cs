/*
 * Lists the child folders of a folder. If the key has no handle, it is resolved from the path. The
 * children are then read, and each becomes a dictionary of the standard folder fields plus
 * `Comment` and `Path`, keyed in the result by folder name. The caller's key object is updated
 * with any handle or path looked up on the way.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.Commons;
    using Fenvilin.VSDD.Components.Persistences;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// <para>子フォルダの取得処理クラスです。</para>
    /// </summary>
    public class FuncLoadSubFolders : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// <para>子フォルダの取得処理クラスのインスタンスを初期化します。</para>
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLoadSubFolders(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// <para>指定したフォルダの子フォルダの一覧を取得します。</para>
        /// </summary>
        /// <param name="commandContext">コマンド コンテキスト。</param>
        /// <param name="folderKey">フォルダ キー。</param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IDictionary<string, IDictionary<string, object>> LoadSubFolders(CommandContext commandContext, IEntityKey folderKey)
        {
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            try
            {
                log.DebugFormat("Before LoadSubFolders({0});", folderKey);

                IDbFolder accessor = this.DBManager.GetServerHandlingFolder();

                // Only a null handle starts a path lookup; an empty string is passed to the query
                // as it is.
                if (folderKey.Handle == null)
                {
                    folderKey.Handle = accessor.FindFolderId(folderKey.Path);

                    // A path that resolves to no folder raises `NotFoundIdFromPathException`
                    // instead of returning an empty result.
                    if (folderKey.Handle == null)
                    {
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder is not found.");
                    }
                }

                Hashtable parameters = new Hashtable();

                parameters.Add("@folderId", folderKey.Handle);

                IDictionary<string, IDictionary<string, object>> results = new Dictionary<string, IDictionary<string, object>>();

                using (VSDDDataReader reader = accessor.LoadSubFolders(parameters))
                {
                    while (reader.Read())
                    {
                        IDictionary<string, object> data = new Dictionary<string, object>(ComponentsConst.LoadFolderDataNames.Length);
                        string name;

                        // Columns are taken by position. The first `LoadFolderDataNames.Length`
                        // reader columns must come in the same order as those names. After this,
                        // `Comment` is overwritten to "0" when the `cnt` column is null or
                        // `DBNull`, and to "1" otherwise.
                        for (int i = 0; i < ComponentsConst.LoadFolderDataNames.Length; i++)
                        {
                            data.Add(ComponentsConst.LoadFolderDataNames[i], reader.GetValue(i));
                        }

                        // コメントの有無
                        data["Comment"] = (reader.GetValue("cnt") is System.DBNull || reader.GetValue("cnt") == null) ? "0" : "1";

                        // The parent path is looked up once, on the first row, and stored in the
                        // key. It is not looked up when the folder has no children.
                        if (folderKey.Path == null)
                        {
                            folderKey.Path = accessor.FindFolderPath(folderKey.Handle);
                        }

                        name = data["Name"] as string;

                        // Each child's path is the parent path joined with the child's name.
                        data.Add("Path", vSDDPath.Combine(folderKey.Path, name));

                        // Keyed by name, so `Add` throws if two children share a name.
                        results.Add(name, data);
                    }

                    // Returning inside the `using` still disposes the reader before the caller
                    // gets the dictionary.
                    return results;
                }
            }
            finally
            {
                log.Debug("After LoadSubFolders();");
            }
        }
    }
}
