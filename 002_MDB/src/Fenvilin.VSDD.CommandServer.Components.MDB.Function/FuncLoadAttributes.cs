/*
 * Reads every stored attribute of one object into a name-to-value dictionary. ComFindObjectIds
 * turns the key and object type into owner IDs, and the one for objectType feeds the attribute
 * query. Empty values are dropped. On the way out, a path whose last element type is SEM, SM or
 * NONSM gets Quantity 1 when no Quantity was read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// <para>オブジェクトの属性を読み込む。</para>
    /// <para>複数読み込むことが可能。</para>
    /// <para>キーはAttributeName。バリューはAttributeValue。</para>
    /// <para>
    /// 取得可能なデータ例。
    /// Comment, Version, Quantity, DocumentName, DocumentVersion, DocumentType, …, UserLabel, OptionLabel, …
    /// </para>
    /// </summary>
    public class FuncLoadAttributes : BaseFunction
    {
        #region コンストラクタ

        /// <summary>
        /// Function Load Attributes
        /// </summary>
        public FuncLoadAttributes(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #endregion コンストラクタ

        #region ILoadAttrinutes メンバ

        /// <summary>
        /// Function LoadAttributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDictionary<string, string> LoadAttributes(
                  CommandContext commandContext
                , IEntityKey elementKey
                , string objectType
            )
        {
            if (elementKey == null)
            {
                throw new ArgumentNullException("elementKey");
            }
            // Created before the try so the finally block can add the Quantity default to it.
            IDictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                log.Debug("Before LoadAttributes();");

                ComFindObjectIds comFindObjectIds = new ComFindObjectIds(this.FuncData);
                // The map must contain objectType; a missing entry throws KeyNotFoundException
                // from the indexer.
                IDictionary<string, string> objectIdMap = comFindObjectIds.FindObjectIds(elementKey, objectType);
                Hashtable parameters = new Hashtable();
                parameters.Add("@ownerId", objectIdMap[objectType]);

                IDbAttribute dao = this.DBManager.GetServerHandlingAttribute();
                using (VSDDDataReader reader = dao.LoadAttributes(parameters))
                {
                    while (reader.Read())
                    {
                        string attributeName = reader.GetString("AttributeName");
                        object attributeValueObject = reader.GetValue("AttributeValue");
                        string attributeValue;
                        // A null value becomes empty and is then dropped by the check below, so
                        // attributes with null or empty values never appear in the result.
                        if (attributeValueObject == null)
                        {
                            attributeValue = string.Empty;
                        }
                        else
                        {
                            attributeValue = attributeValueObject.ToString();
                        }
                        if(!string.IsNullOrEmpty(attributeValue))
                        {
                            // Add throws ArgumentException if the query returns the same attribute
                            // name twice.
                            result.Add(attributeName, attributeValue);
                        }
                    }
                }
            }
            finally
            {
                log.Debug("After LoadAttributes();");
                
                // The default runs in finally, so it also runs when the lookup fails, but the
                // result is returned only on success. The type test ignores case: a path whose
                // element type is sm, with no Quantity row, yields Quantity set to 1. A null or
                // empty path is left alone.
                if (!result.ContainsKey("Quantity") && elementKey.Path != null)
                {
					string path = elementKey.Path;
					if (!string.IsNullOrEmpty(path))
					{
						string lastElementType = vSDDPath.GetElementType(path);
						if ((string.Compare(lastElementType, "SEM", true) == 0)
							|| (string.Compare(lastElementType, "SM", true) == 0)
							|| (string.Compare(lastElementType, "NONSM", true) == 0))
						{
							result.Add("Quantity", "1");
						}
					}
                }
            }
            return result;
		}

        #endregion ILoadAttrinutes メンバ

        #region クラス変数

        /// <summary>
        /// Logger static instance.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion クラス変数
    }
}
