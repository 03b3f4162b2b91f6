/*
 * Holds the values for a daily scheduled task and writes them as a Windows Task Scheduler XML
 * definition. The constructor fills every property. Save then emits registration info, a calendar
 * trigger that repeats every day from StartBoundary, a principal running as UserId, and one Exec
 * action running Command. Author is used three times: as the author text, as the principal id and
 * as the action context that ties the action to that principal.
 */
using System;
using System.Text;
using System.Xml;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// 自動削除タスク(タスク スケジューラに毎日登録する AutoDelete.exe の実行)の定義
    /// </summary>
    [Serializable]
    public class vSDDAutoDeleteTaskSetting
    {
        #region 定数

        /// <summary>タスク スケジューラ定義の名前空間</summary>
        private const string TaskNamespace = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        #endregion

        #region プロパティ

        /// <summary>登録日時</summary>
        public DateTime RegistrationDate { get; set; }

        /// <summary>作成者(実行アカウントの ID にも使う)</summary>
        public string Author { get; set; }

        /// <summary>実行開始日時(以後毎日この時刻に実行)</summary>
        public DateTime StartBoundary { get; set; }

        /// <summary>実行するプログラムのパス</summary>
        public string Command { get; set; }

        /// <summary>実行ユーザー</summary>
        public string UserId { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public vSDDAutoDeleteTaskSetting(DateTime registrationDate, string author, DateTime startBoundary, string command, string userId)
        {
            RegistrationDate = registrationDate;
            Author = author;
            StartBoundary = startBoundary;
            Command = command;
            UserId = userId;
        }

        #endregion

        #region 保存

        /// <summary>
        /// schtasks /CREATE /XML で読めるタスク定義(UTF-16)を書き出す。
        /// </summary>
        /// <param name="path">出力先ファイル</param>
        internal void Save(string path)
        {
            // 'T' is not a format specifier, so it is copied literally; the result is a local
            // date-time text with no time zone offset.
            const string format = "yyyy-MM-ddTHH:mm:ss";
            // The output is UTF-16, as the summary requires for schtasks /XML; Indent only changes
            // the layout.
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = Encoding.Unicode, Indent = true };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                // Every element is written in the task namespace, so the writer declares it once
                // on Task and the child elements carry no prefix.
                w.WriteStartElement("Task", TaskNamespace);
                w.WriteAttributeString("version", "1.2");
                w.WriteStartElement("RegistrationInfo", TaskNamespace);
                // Dates are written as the local clock values held in the DateTime, with no
                // conversion.
                w.WriteElementString("Date", TaskNamespace, RegistrationDate.ToString(format));
                w.WriteElementString("Author", TaskNamespace, Author);
                w.WriteEndElement();
                w.WriteStartElement("Triggers", TaskNamespace);
                // CalendarTrigger with ScheduleByDay and DaysInterval 1 makes the task run every
                // day at the time of day given by StartBoundary.
                w.WriteStartElement("CalendarTrigger", TaskNamespace);
                w.WriteElementString("StartBoundary", TaskNamespace, StartBoundary.ToString(format));
                w.WriteElementString("Enabled", TaskNamespace, "true");
                w.WriteStartElement("ScheduleByDay", TaskNamespace);
                w.WriteElementString("DaysInterval", TaskNamespace, "1");
                // This call and the next two close ScheduleByDay, CalendarTrigger and Triggers in
                // that order. The nesting must stay balanced, or the remaining elements end up
                // under the wrong parent.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("Principals", TaskNamespace);
                w.WriteStartElement("Principal", TaskNamespace);
                // The principal id must match the Actions Context written below; that match is
                // what binds the action to this principal.
                w.WriteAttributeString("id", Author);
                w.WriteElementString("UserId", TaskNamespace, UserId);
                // HighestAvailable runs the task with the highest privileges the account can have.
                w.WriteElementString("RunLevel", TaskNamespace, "HighestAvailable");
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("Actions", TaskNamespace);
                // Context refers back to the Principal id, which is also set from Author.
                w.WriteAttributeString("Context", Author);
                w.WriteStartElement("Exec", TaskNamespace);
                w.WriteElementString("Command", TaskNamespace, Command);
                w.WriteEndElement();
                w.WriteEndElement();
                // This closes the root Task element; disposing the writer then flushes it to the
                // file.
                w.WriteEndElement();
            }
        }

        #endregion
    }
}
