using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Schema access. The load members return plain string lists, while CreateSchemaDic returns a
    /// reader.
    /// </summary>
    public interface IDbSchemas: IDbHandling
    {
        IList<string> LoadSchemaTypes();
        /// <summary>
        /// スキーマを削除
        /// </summary>
        /// <param name="delKey">削除条件  "SchemaName" : スキーマ名</param>
        int DeleteSchemaName(Hashtable delKey);

        /// <summary>
        /// 条件にあるスキーマを削除
        /// </summary>
        /// <param name="delKey">削除条件  "SchemaName" : スキーマ名</param>
        int DeleteSchema(Hashtable delKey);

        /// <summary>
        /// 全ての登録済みスキーマを削除 
        /// </summary>
        int DeleteAllSchemas();

        /// <summary>
        /// Unlike LoadSchemaTypes, this takes selection keys.
        /// </summary>
        IList<string> LoadSchemaNames(Hashtable selKey);

        /// <summary>
        /// スキーマ辞書 ( Dictionary(AttributeNo, AttributeName) )を作成
        /// </summary>
        VSDDDataReader CreateSchemaDic();

        /// <summary>
        /// AttributeNoから、AttributeNameを返す
        /// </summary>
        /// <param name="attributeNo">スキーマ属性No.</param>
        /// <returns>スキーマ属性名</returns>
        string GetAttributeNameFromNo(int attributeNo);

        /// <summary>
        /// AttributeNameから、SchemaNameを返す
        /// </summary>
        /// <param name="attributeName">属性名</param>
        /// <returns>スキーマ名</returns>
        string GetSchemaNameFromAttributeName(string attributeName);
    }
}
