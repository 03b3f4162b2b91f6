/*
 * Holds the initial data read for one vSDD element and sorts each name/value pair into one of four
 * stores. SetInitialData sends "Path" to FullPath and "Attribute" into a dictionary keyed by the
 * attribute's own name. It sends "Document" and "Component" into lists that skip items already
 * present, and stores every other name as a column value, with DBNull turned into null. The public
 * properties hand out these same collections rather than copies, so a caller that changes them
 * changes the element. Column and attribute names match in any case, but the four routing names
 * must match exactly.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// vSDDの要素(フォルダ・部品・文書)の基底クラス。
    /// DBから読んだ初期データ(列の値、属性、文書、子部品)を保持する。
    /// </summary>
    [Serializable]
    public abstract class vSDDElement
    {
        #region 変数

        /// <summary>列名→値</summary>
        private readonly Dictionary<string, object> data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>属性名→属性</summary>
        private readonly Dictionary<string, vSDDAttribute> attributes = new Dictionary<string, vSDDAttribute>(StringComparer.OrdinalIgnoreCase);

        /// <summary>文書</summary>
        private readonly List<Document> documents = new List<Document>();

        /// <summary>子要素</summary>
        private readonly List<vSDDElement> children = new List<vSDDElement>();

        #endregion

        #region プロパティ

        /// <summary>要素ID</summary>
        public string ID { get; set; }

        /// <summary>要素のパス(未設定なら null)</summary>
        public string FullPath { get; private set; }

        /// <summary>要素のパス(<see cref="FullPath"/>と同じ)</summary>
        public string Path
        {
            get { return FullPath; }
        }

        /// <summary>親要素のパス</summary>
        public string ParentPath
        {
            // Worked out from FullPath on every read, so it follows any later "Path" value; what
            // it returns while FullPath is null is up to vSDDPath.GetParentPath.
            get { return vSDDPath.GetParentPath(FullPath); }
        }

        /// <summary>DBから読んだ列の値(列名→値。DBNull は null)</summary>
        public IDictionary<string, object> Data
        {
            get { return data; }
        }

        /// <summary>属性(属性名→属性)</summary>
        public IDictionary<string, vSDDAttribute> Attributes
        {
            get { return attributes; }
        }

        /// <summary>文書</summary>
        public IList<Document> Documents
        {
            get { return documents; }
        }

        /// <summary>子要素(部品の子部品)</summary>
        public IList<vSDDElement> Children
        {
            get { return children; }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 初期データを設定する。
        /// "Path":パス、"Attribute":<see cref="vSDDAttribute"/>、"Document":<see cref="Document"/>、
        /// "Component":子要素、それ以外:列の値。
        /// </summary>
        /// <param name="name">データ名</param>
        /// <param name="value">値</param>
        public virtual void SetInitialData(string name, object value)
        {
            switch (name)
            {
                case "Path":
                    // A direct cast: a value that is not a string throws InvalidCastException, and
                    // a null value clears the path.
                    FullPath = (string)value;
                    break;
                case "Attribute":
                    vSDDAttribute attribute = (vSDDAttribute)value;
                    // Assigns through the indexer, so a second attribute with the same name in any
                    // case replaces the first instead of throwing.
                    attributes[attribute.Name] = attribute;
                    break;
                case "Document":
                    // Contains uses Document's equality; without an override that is reference
                    // equality, so the same object passed twice is kept once.
                    if (!documents.Contains((Document)value))
                    {
                        documents.Add((Document)value);
                    }
                    break;
                case "Component":
                    if (!children.Contains((vSDDElement)value))
                    {
                        children.Add((vSDDElement)value);
                    }
                    break;
                default:
                    // A DBNull from the reader is stored as null so that callers test only one
                    // empty value; a repeated column name in any case overwrites the earlier
                    // value.
                    data[name] = (value is DBNull) ? null : value;
                    break;
            }
        }

        /// <summary>
        /// IDで文書を取得する。
        /// </summary>
        /// <param name="id">文書ID</param>
        /// <returns>文書。無ければ null</returns>
        public Document GetDocumentById(string id)
        {
            // Returns the first match in the order added; a null id matches only a document whose
            // ID is also null.
            return documents.Find(d => string.Equals(d.ID, id, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
