using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品です。データベースから読んだ列の値、属性、文書、子部品を持ち、コマンドの結果としてクライアントへ返します。
    /// 実 ID の種類の文字は 'c' です。
    /// </summary>
    [Serializable]
    public class Component : vSDDElement
    {
        #region 生成

        /// <summary>
        /// ID から部品を作ります。値は <see cref="vSDDElement.SetInitialData"/> で設定します。
        /// 読み込む内容（属性・文書・子部品）は呼び出し側が指定に従って設定します。
        /// </summary>
        /// <param name="id">部品 ID</param>
        /// <param name="loadAttributes">属性を読み込むか</param>
        /// <param name="loadDocuments">文書を読み込むか</param>
        /// <param name="loadSubComponents">子部品を読み込むか</param>
        public static Component NewFromId(string id, bool loadAttributes, bool loadDocuments, bool loadSubComponents)
        {
            return new Component { ID = id };
        }

        #endregion

        #region ID 変換

        /// <summary>公開 ID を実 ID（データベースの ComponentID）にします。</summary>
        /// <param name="id">公開 ID または実 ID</param>
        public static string GetRealId(string id)
        {
            return ElementId.ToReal(id, 'c');
        }

        /// <summary>公開 ID のリストを実 ID のリストにします。</summary>
        /// <param name="ids">公開 ID または実 ID のリスト</param>
        public static List<string> GetRealId(IList<string> ids)
        {
            List<string> realIds = new List<string>();
            foreach (string id in ids)
            {
                realIds.Add(GetRealId(id));
            }
            return realIds;
        }

        /// <summary>実 ID を公開 ID にします。</summary>
        /// <param name="id">実 ID または公開 ID</param>
        public static string GetPublicId(string id)
        {
            return ElementId.ToPublic(id);
        }

        #endregion
    }
}
