/*
 * Holds one row of folder data as strings, plus extra fields used by the measurement data tree and
 * the job tree. Every backing field starts as an empty string, so a property returns null only if
 * null was assigned, and Keys is the only property that changes its value when read.
 */
using System;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// 参照先テーブル：F_FOLDERS
    /// </summary>
    class FoldersTable
    {
        /// <summary>フォルダのキー</summary>
        public string FolderID
        {
            get { return this._FolderID; }
            set { this._FolderID = value; }
        }
        /// <summary>親のフォルダのキー</summary>
        public string ParentID
        {
            get { return this._ParentID; }
            set { this._ParentID = value; }
        }
        /// <summary>名前</summary>
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }
        /// <summary>タイプ</summary>
        public string Type
        {
            get { return this._Type; }
            set { this._Type = value; }
        }
        /// <summary>コメント</summary>
        public string Comment
        {
            get { return this._Comment; }
            set { this._Comment = value; }
        }
        /// <summary>生成日</summary>
        public string CreationTime
        {
            // Dates are kept as text; nothing in this class parses or checks them.
            get { return this._CreationTime; }
            set { this._CreationTime = value; }
        }
        /// <summary>更新日</summary>
        public string LastWriteTime
        {
            get { return this._LastWriteTime; }
            set { this._LastWriteTime = value; }
        }
        /// <summary>階層</summary>
        public string Hop
        {
            // Hop is stored as text as well, with no numeric check.
            get { return this._Hop; }
            set { this._Hop = value; }
        }
        /// <summary>フォルダのパス</summary>
        public string Path
        {
            get { return this._Path; }
            set { this._Path = value; }
        }
        /// <summary>キーの値(途中にカンマあり)</summary>
        public string Keys
        {
            // 末尾に残ったカンマを除去して返す
            get { return this._Keys.TrimEnd(new char[] { ',' }); }
            // The value is stored as given; trimming happens only in the getter, which removes
            // every trailing comma, so "a,b,," reads back as "a,b". Assigning null makes the
            // getter throw, because it calls TrimEnd.
            set { this._Keys = value; }
        }

        /// <summary>***** ここから下は計測データツリーのカラム参照用 *****</summary>
        ///        
        /// <summary>(計測データツリー参照)xml、Picture等の容量が大きいファイルのデータが存在するフォルダパス</summary>
        public string deletePath
        {
            // deletePath is only stored here; nothing in this class reads it to delete anything.
            get { return this._deletePath; }
            set { this._deletePath = value; }
        }

        /// ***** ここから下はジョブツリー対応 *****
        /// <summary>(ジョブツリー)材質のキー</summary>
        public string Material
        {
            get { return this._Material; }
            set { this._Material = value; }
        }
        /// <summary>(ジョブツリー)板厚</summary>
        public string Thickness
        {
            get { return this._Thickness; }
            set { this._Thickness = value; }
        }
        /// <summary>(ジョブツリー)材料名 （名前の調整が必要）</summary>
        public string MaterialName
        {
            get { return this._MaterialName; }
            set { this._MaterialName = value; }
        }
        /// <summary>(ジョブツリー)開始位置X</summary>
        public string OpenX
        {
            // Position and size values are text too, with no unit or range check.
            get { return this._OpenX; }
            set { this._OpenX = value; }
        }
        /// <summary>(ジョブツリー)開始位置Y</summary>
        public string OpenY
        {
            get { return this._OpenY; }
            set { this._OpenY = value; }
        }
        /// <summary>(ジョブツリー)材料サイズX</summary>
        public string MaterialSizeX
        {
            get { return this._MaterialSizeX; }
            set { this._MaterialSizeX = value; }
        }
        /// <summary>(ジョブツリー)材料サイズY</summary>
        public string MaterialSizeY
        {
            get { return this._MaterialSizeY; }
            set { this._MaterialSizeY = value; }
        }
        /// <summary>(ジョブツリー)機械名</summary>
        public string MachineName
        {
            get { return this._MachineName; }
            set { this._MachineName = value; }
        }
        /// <summary>(ジョブツリー)ｽﾃｰﾀｽ</summary>
        public string Status
        {
            // Status is free text; no set of allowed values is enforced here.
            get { return this._Status; }
            set { this._Status = value; }
        }
        /// <summary>(ジョブツリー)納期日</summary>
        public string DueTime
        {
            get { return this._DueTime; }
            set { this._DueTime = value; }
        }
        /// <summary>(ジョブツリー)開始日</summary>
        public string StartTime
        {
            get { return this._StartTime; }
            set { this._StartTime = value; }
        }
        /// <summary>(ジョブツリー)完了日</summary>
        public string EndTime
        {
            get { return this._EndTime; }
            set { this._EndTime = value; }
        }

        #region initialize
        /// <summary>
        /// テーブル内の値なので、すべてnull回避
        /// </summary>
        private string _FolderID = "";
        private string _ParentID = "";
        private string _Name = "";
        private string _Type = "";
        private string _Comment = "";
        private string _CreationTime = "";
        private string _LastWriteTime = "";
        private string _Hop = "";
        private string _Path = "";
        private string _Keys = "";
        //(計測データツリー参照)xml、Picture等の容量が大きいファイルのデータが存在するフォルダパス
        private string _deletePath = "";
        // (ジョブツリー)材質ｺｰﾄﾞ
        private string _Material = "";
        // (ジョブツリー)板厚
        private string _Thickness = "";
        // (ジョブツリー)材料名
        private string _MaterialName = "";
        // (ジョブツリー)開始位置X
        private string _OpenX = "";
        // (ジョブツリー)開始位置Y
        private string _OpenY = "";
        // (ジョブツリー)材料サイズX
        private string _MaterialSizeX = "";
        // (ジョブツリー)材料サイズY
        private string _MaterialSizeY = "";
        // (ジョブツリー)機械名
        private string _MachineName = "";
        // (ジョブツリー)ｽﾃｰﾀｽ
        private string _Status = "";
        // (ジョブツリー)納期日
        private string _DueTime = "";
        // (ジョブツリー)開始日
        private string _StartTime = "";
        // (ジョブツリー)完了日
        private string _EndTime = "";
        #endregion
    }
}
