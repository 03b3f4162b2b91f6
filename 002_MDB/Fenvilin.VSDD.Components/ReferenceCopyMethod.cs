namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 参照部品の複写方法です。クライアントからは int で渡されます。
    /// </summary>
    public enum ReferenceCopyMethod
    {
        /// <summary>参照部品をすべて一つのフォルダへ複写する</summary>
        AllToOneFolder = 0,
        /// <summary>フォルダ構成を保って複写する</summary>
        CopyFolderStructure = 1,
    }
}
