using System;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// フォルダです。データベースから読んだ列の値、属性、文書を持ちます。
    /// 実 ID の種類の文字は 'f' です。
    /// </summary>
    [Serializable]
    public class Folder : vSDDElement
    {
        #region 生成

        /// <summary>
        /// ID からフォルダを作ります。値は <see cref="vSDDElement.SetInitialData"/> で設定します。
        /// 読み込む内容（属性・文書・子部品）は呼び出し側が指定に従って設定します。
        /// </summary>
        /// <param name="id">フォルダ ID</param>
        /// <param name="loadAttributes">属性を読み込むか</param>
        /// <param name="loadDocuments">文書を読み込むか</param>
        public static Folder NewFromId(string id, bool loadAttributes, bool loadDocuments)
        {
            return new Folder { ID = id };
        }

        #endregion

        #region ID 変換

        /// <summary>公開 ID を実 ID（データベースの FolderID）にします。</summary>
        /// <param name="id">公開 ID または実 ID</param>
        public static string GetRealId(string id)
        {
            return ElementId.ToReal(id, 'f');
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
