/*
 * Holds the linked SDD server settings as a plain object stored inside the system configuration
 * XML. SDDSQLUserName and SDDSQLPassword only read and write the login user and password, and they
 * are marked XmlIgnore, so each value is written to the XML once, under its main property name.
 */
using System;
using System.Xml.Serialization;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// 連携SDDサーバーの設定
    /// </summary>
    [Serializable]
    public class vSDDIntegratedSDDServerSetting
    {
        #region プロパティ

        /// <summary>SDDサーバー名(SQL Server のインスタンス)</summary>
        public string SDDServerName { get; set; }

        /// <summary>SQL Server のログインユーザー</summary>
        public string SqlServerLoginUser { get; set; }

        /// <summary>SQL Server のログインパスワード</summary>
        public string SqlServerLoginPassword { get; set; }

        /// <summary>「存在するSDDを表示」設定</summary>
        public bool IsDisplayExistSdd { get; set; }

        /// <summary>SQL Server のログインユーザー(<see cref="SqlServerLoginUser"/>の別名)</summary>
        [XmlIgnore]
        public string SDDSQLUserName
        {
            get { return SqlServerLoginUser; }
            set { SqlServerLoginUser = value; }
        }

        /// <summary>SQL Server のログインパスワード(<see cref="SqlServerLoginPassword"/>の別名)</summary>
        [XmlIgnore]
        public string SDDSQLPassword
        {
            get { return SqlServerLoginPassword; }
            set { SqlServerLoginPassword = value; }
        }

        #endregion
    }
}
