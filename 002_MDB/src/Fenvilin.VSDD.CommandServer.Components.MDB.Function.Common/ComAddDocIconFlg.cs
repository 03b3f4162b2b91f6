/*
 * Maintains a component's per-file-type icon display flag. AddDocIconFlg sets the flag column for
 * a drawing file type to "1". DelDocIconFlg clears it when the document being removed is the
 * owner's last document of that type. Both map the type string to a flag column through
 * DocumentTypeConditionUtil.isDocIconType, which also rejects types that have no icon column. Both
 * write through UpdateDocIconFlg, which passes the column name and bound parameters to the server
 * component handler, and success means the handler reported a count of exactly 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.SearchCondition;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using log4net;
using System.Reflection;
using Microsoft.Win32;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// 図面アイコン用の表示フラグ操作クラス
    /// </summary>
    internal class ComAddDocIconFlg : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AddDocIconFlgのデバッグフラグ
        /// </summary>
        private bool isDebug = false;

        /// <summary>Initializes a new instance of the <see cref="ComAddDocIconFlg"/> class.</summary>
        /// <param name="funcData">Function編集用の内部データ</param>
        public ComAddDocIconFlg(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 指定した部品に対して引数に合致する図面が登録されているかを調べ、有った場合に「表示フラグ」を１にする
        /// </summary>
        /// <param name="OwnerID">アイコンに表示したい図面ファイルを登録している部品のコンポーネントID</param>
        /// <param name="TypeStr">図面ファイルの「ファイルタイプNo」の文字列</param>
        /// <returns>「表示フラグ」を１にする事に成功したらtrue</returns>
        public bool AddDocIconFlg(string OwnerID, string TypeStr)
        {
            logger.Debug("Before AddDocIconFlg();");
            string columnName = string.Empty;
            // The type string is checked first, so a type with no icon column returns false before
            // any ID conversion or database access; columnName is filled only through this ref
            // call.
            if (!DocumentTypeConditionUtil.isDocIconType(TypeStr, ref columnName))
            {
                return false;
            }
            try
            {
                // OwnerID is converted to its real ID form before it is bound as @ComponentID.
                OwnerID = Component.GetRealId(OwnerID);
                string val = "1";

                if (UpdateDocIconFlg(OwnerID, columnName, val) == 1)
                {
                    return true;
                }

                return false;
            }
            finally
            {
                logger.Debug("After AddDocIconFlg();");
            }
        }

        /// <summary>
        /// 指定した部品に対して引数に合致する図面が紐づいているかを調べ、無かった場合に「表示フラグ」を０にする
        /// </summary>
        /// <param name="compKey">アイコンに表示したい図面ファイルを登録している部品のキー</param>
        /// <param name="docKey">対象の図面のキー</param>
        /// <returns>「表示フラグ」を０にする事に成功したらtrue</returns>
        internal bool DelDocIconFlg(IEntityKey compKey, IEntityKey docKey)
        {
            logger.Debug("Before DelDocIconFlg();");
            // Both handlers are needed: the component handler resolves a component path to an ID,
            // and the document handler resolves document paths and lists the owner's documents. A
            // missing handler throws before any key is touched.
            IDbComponent dbc = FuncData.DBManager.GetServerHandlingComponent();
            IDbDocument dbd = FuncData.DBManager.GetServerHandlingDocument();
            if (dbc == null || dbd == null)
            {
                throw new ApplicationException();
            }

            try
            {
                // A key with no handle is resolved from its path, and the found ID is written back
                // into the caller's key object. A key with neither handle nor path, or whose path
                // finds nothing, throws ArgumentException.
                if (string.IsNullOrEmpty(compKey.Handle))
                {
                    if (string.IsNullOrEmpty(compKey.Path))
                    {
                        throw new ArgumentException("Component Key is Invalid.");
                    }
                    compKey.Handle = dbc.FindComponentId(EntityKey.Empty, compKey.Path, false);
                }
                if (string.IsNullOrEmpty(compKey.Handle))
                {
                    throw new ArgumentException("Component Key is Invalid.");
                }
                // The document key is resolved the same way, but only when it has a path; a handle
                // that is still empty ends in the exception below.
                if (string.IsNullOrEmpty(docKey.Handle) && !string.IsNullOrEmpty(docKey.Path))
                {
                    docKey.Handle = dbd.FindDocumentId(docKey.Path);
                }
                if (string.IsNullOrEmpty(docKey.Handle))
                {
                    throw new ArgumentException("Document Key is Invalid.");
                }

                string OwnerID = Component.GetRealId(compKey.Handle);
                string docId = Document.GetRealId(docKey.Handle);
                string TypeStr = string.Empty;
                List<string> docTypeList = new List<string>();
                int sameTypeCount = 0;

                string columnName = string.Empty;

                Hashtable parameter = new Hashtable() { { "@OwnerID", OwnerID } };
                // Each row is read as (document ID, file type number) for one of the owner's
                // documents. The type of the row whose ID matches docId case-insensitively becomes
                // TypeStr, and every row's type is collected for the count below.
                using (VSDDDataReader reader = dbd.DelDocIconFlg(parameter))
                {
                    while (reader.Read())
                    {
                        string id = (reader.GetValue(0)).ToString();
                        string type = (reader.GetValue(1)).ToString();
                        if (string.Compare(docId, id, true) == 0)
                        {
                            TypeStr = type;
                        }
                        docTypeList.Add(type);
                    }
                }
                // An empty TypeStr means the document is not among the owner's rows or its type is
                // empty, and this is reported as an exception rather than as false.
                if (string.IsNullOrEmpty(TypeStr))
                {
                    throw new ArgumentException("Document not found or Type is nullstring.");
                }
                if (!DocumentTypeConditionUtil.isDocIconType(TypeStr, ref columnName))
                {
                    return false;
                }
                // Counts the owner's documents that share the removed document's type,
                // case-insensitively, and the count includes the document itself. Example: types
                // 11000, 11000, 2 with TypeStr 11000 give 2, so another document of that type
                // remains and the method returns false without touching the flag.
                foreach (string type in docTypeList)
                {
                    if (string.Compare(TypeStr, type, true) == 0)
                    {
                        sameTypeCount += 1;
                    }
                }
                if (sameTypeCount > 1)
                {
                    return false;
                }

                // The flag is cleared by writing an empty string as @val.
                if (UpdateDocIconFlg(OwnerID, columnName, string.Empty) == 1)
                {
                    return true;
                }

                return false;
            }
            finally
            {
                logger.Debug("After DelDocIconFlg();");
            }
        }

        private int UpdateDocIconFlg(string ComponentID, string columnName, string val)
        {
            logger.Debug("Before UpdateDocIconFlg();");

            try
            {

                Hashtable parameter = new Hashtable() { { "@val", val }, { "@ComponentID", ComponentID } };
                return FuncData.DBManager.GetServerHandlingComponent().UpdateDocIconFlg(columnName, parameter);
            }
            finally
            {
                logger.Debug("After UpdateDocIconFlg();");
            }
        }
    }
}
