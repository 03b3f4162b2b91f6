namespace Fenvilin.VSDD.CommandServer.Components.Persistences
{
    /// <summary>
    /// 特別なフォルダ (ルート・ゴミ箱・スケジュール) のID・パスと、ID の変換。
    /// </summary>
    /// <remarks>
    /// ルートフォルダは Folders に行を持たず ID・パスとも空文字 (最上位フォルダの ParentID が空文字)。
    /// ゴミ箱・スケジュール・曲げスケジュールはルート直下の種別 'SP' のフォルダで、行は schema (vSDD.sql) が登録する。
    /// </remarks>
    public static class IdUtil
    {
        #region 定数

        /// <summary>ルートフォルダのID</summary>
        public const string RootFolderId = "";

        /// <summary>ゴミ箱フォルダのID</summary>
        public const string TrashFolderID = "1f";

        /// <summary>ゴミ箱フォルダのパス (名前)</summary>
        public const string TrashFolderPath = "RECYCLER";

        /// <summary>スケジュールフォルダのID</summary>
        public const string ScheduleFolderID = "schedulellllllllllllllllllllllllf";

        /// <summary>スケジュールフォルダのパス (名前)</summary>
        public const string ScheduleFolderPath = "schedulellllllllllllllllllllllll";

        /// <summary>曲げスケジュールフォルダのID (名前は末尾の f を除いたもの)</summary>
        public const string BendScheduleFolderID = "scheduleBendllllllllllllllllllllf";

        #endregion

        #region 判定

        /// <summary>
        /// ルートフォルダのID (空文字) かどうかを返す。null はルートではない (ID 未指定)。
        /// </summary>
        public static bool IsRootFolderId(string folderId)
        {
            return folderId != null && folderId.Length == 0;
        }

        /// <summary>
        /// ルートフォルダのパス (空文字) かどうかを返す。
        /// </summary>
        public static bool IsRootFolderPath(string folderPath)
        {
            return folderPath != null && folderPath.Trim(Fenvilin.VSDD.Commons.vSDDPath.PathSeparatorChar).Length == 0;
        }

        #endregion

        #region ID 変換

        /// <summary>
        /// 公開プログラムID (32桁) からデータベース上の実ID (末尾 "p") を返す。それ以外の値はそのまま返す。
        /// </summary>
        public static string GetRealProgramId(string programId)
        {
            return Fenvilin.VSDD.Components.Program.GetRealId(programId);
        }

        /// <summary>
        /// 実プログラムIDから公開ID (末尾の "p" を除いたもの) を返す。それ以外の値はそのまま返す。
        /// </summary>
        public static string GetPublicProgramId(string programId)
        {
            return Fenvilin.VSDD.Components.Program.GetPublicId(programId);
        }

        #endregion
    }
}
