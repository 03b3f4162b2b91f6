using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// 属性(Attributes)に対するデータベース操作
    /// </summary>
    public interface IDbAttribute : IDbHandling
    {
        /// <summary>コンポーネントの属性をCSV用に取得します。</summary>
        VSDDDataReader fillComponentWithAttributesCsv(Hashtable selKey);
        /// <summary>スキーマの属性名を削除します。</summary>
        int DeleteSchemaName(Hashtable delKey);
        /// <summary>スキーマを削除します。</summary>
        int DeleteSchema(Hashtable delKey);
        /// <summary>全スキーマを削除します。</summary>
        int DeleteAllSchemas();
        /// <summary>コンポーネントの属性を削除します。</summary>
        int DeleteComponentInternal(Hashtable selKey);
        /// <summary>属性を登録します。</summary>
        int CreateAttributeInternalInsert(Hashtable insertKey);
        /// <summary>属性を登録します。</summary>
        int CreateAttributeInternalInsert(Hashtable insertKey, bool withComponentUpdate);
        /// <summary>登録する属性を取得します。</summary>
        VSDDDataReader CreateAttributeInternalSelect(Hashtable selKey);
        /// <summary>フォルダの属性を削除します。</summary>
        int DeleteForAttributeFolder(Hashtable selKey);
        /// <summary>属性を取得します。</summary>
        VSDDDataReader LoadAttributes(Hashtable selKey);
        /// <summary>属性を更新します。</summary>
        int UpdateAttribute(Hashtable updData);
        /// <summary>属性を更新します。</summary>
        int UpdateAttribute(Hashtable updData, bool withComponentUpdate);
        /// <summary>属性を削除します。</summary>
        int DeleteAttribute(Hashtable delKey);
        /// <summary>属性を更新します。</summary>
        int Update(Hashtable dbKey);
        /// <summary>属性を更新します。</summary>
        int Update(Hashtable dbKey, bool withComponentUpdate);
        /// <summary>属性を登録します。</summary>
        int Insert(Hashtable dbKey);
        /// <summary>属性を登録します。</summary>
        int Insert(Hashtable dbKey, bool withComponentUpdate);
        /// <summary>ドキュメント(10)の属性を登録します。</summary>
        int UploadDocumentInsert_10(Hashtable InsertKey);
        /// <summary>ドキュメント(10)の属性を更新します。</summary>
        int UploadDocumentUpdate_10(Hashtable updateKey);
        /// <summary>ドキュメント(10)の属性を更新します。</summary>
        int UploadDocumentUpdate_10(Hashtable updateKey, bool withComponentUpdate);
        /// <summary>ドキュメント(10)の属性を削除します。</summary>
        int UploadDocumentDelete_10(Hashtable deleteKey);
        /// <summary>ドキュメント(11)の属性を登録します。</summary>
        int UploadDocumentInsert_11(Hashtable InsertKey);
        /// <summary>ドキュメント(11)の属性を更新します。</summary>
        int UploadDocumentUpdate_11(Hashtable updateKey);
        /// <summary>ドキュメント(11)の属性を更新します。</summary>
        int UploadDocumentUpdate_11(Hashtable updateKey, bool withComponentUpdate);
        /// <summary>ドキュメント(11)の属性を削除します。</summary>
        int UploadDocumentDelete_11(Hashtable deleteKey);
        /// <summary>ドキュメント(12)の属性を登録します。</summary>
        int UploadDocumentInsert_12(Hashtable InsertKey);
        /// <summary>ドキュメント(12)の属性を更新します。</summary>
        int UploadDocumentUpdate_12(Hashtable updateKey);
        /// <summary>ドキュメント(12)の属性を更新します。</summary>
        int UploadDocumentUpdate_12(Hashtable updateKey, bool withComponentUpdate);
        /// <summary>ドキュメント(12)の属性を削除します。</summary>
        int UploadDocumentDelete_12(Hashtable deleteKey);
        /// <summary>ドキュメント(13)の属性を登録します。</summary>
        int UploadDocumentInsert_13(Hashtable InsertKey);
        /// <summary>ドキュメント(13)の属性を更新します。</summary>
        int UploadDocumentUpdate_13(Hashtable updateKey);
        /// <summary>ドキュメント(13)の属性を更新します。</summary>
        int UploadDocumentUpdate_13(Hashtable updateKey, bool withComponentUpdate);
        /// <summary>ドキュメント(13)の属性を削除します。</summary>
        int UploadDocumentDelete_13(Hashtable deleteKey);
        /// <summary>ドキュメントの属性を削除します。</summary>
        int DeleteDocumentInternal(Hashtable deleteKey);
        /// <summary>属性値の一覧を取得します。</summary>
        IList<string> GetAllAttributeValue(string objectType, string attibuteName);
        /// <summary>削除するコンポーネントのパスを取得します。</summary>
        VSDDDataReader LoadComponentDeletePath(Hashtable selKey);
        /// <summary>ゴミ箱フォルダのコンポーネントIDを取得します。</summary>
        VSDDDataReader LoadTrashFolderComponentID(Hashtable selKey);
        /// <summary>マシン名の値を取得します。</summary>
        VSDDDataReader GetMachineNameValue(DXDisplayTarget targetMode);
        /// <summary>ブランクのスケジュール実績をクリアします。</summary>
        void ClearBlankScheduleResult(string componentId);
    }
}
