/*
 * Removes every schema attribute definition and then every schema record through the database
 * accessors, clearing the attributes first. The schema type names are read before the schema rows
 * are deleted.
 */
using System.Collections.Generic;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  public class FuncDeleteAllSchemas : BaseFunction
  {
    public FuncDeleteAllSchemas(FuncData funcData)
      : base(funcData)
    {
    }
    /// <summary>
    /// 全てのスキーマ情報を削除します。
    /// </summary>
    /// <param name="commandContext"></param>
    public void DeleteAllSchemas(CommandContext commandContext)
    {
      // Delete SchemaAttributes.
      IDbAttribute serverHandlingAttribute;
      serverHandlingAttribute = DBManager.GetServerHandlingAttribute();
      // Attribute definitions are removed before the schemas they belong to.
      serverHandlingAttribute.DeleteAllSchemas();

      // Delete Schemas.
      IDbSchemas serverHandlingSchemas;
      serverHandlingSchemas = DBManager.GetServerHandlingSchemas();
      IList<string> schemaTypes;
      // The type list is read while the schema rows still exist.
      schemaTypes = serverHandlingSchemas.LoadSchemaTypes();

      // A positive value reports that at least one schema row was deleted.
      int ret = serverHandlingSchemas.DeleteAllSchemas();
      if (0 < ret)
      {
        foreach (string schemaType in schemaTypes)
        {
        }
      }
    }

    #region ロガー
    private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
  }
}
