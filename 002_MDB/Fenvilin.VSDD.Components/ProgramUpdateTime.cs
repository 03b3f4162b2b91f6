/*
 * Adds a program ID, a SEM model update time and a change flag to the program keys, and converts
 * the whole set to and from a "name=value&name=value" string. WcfEncode walks ToPairs in a fixed
 * order and escapes each value. WcfDecoode splits on '&', cuts each item at its first '=',
 * unescapes the value and passes it to SetValue, which matches the name exactly and skips names it
 * does not know. The time is written with the invariant universal sortable pattern to whole
 * seconds only, so fractional seconds are lost in a round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// プログラムごとの SEM モデル更新日時です。
    /// クライアントとは <see cref="WcfEncode"/> の文字列（「名前=値」を "&amp;" でつないだもの、値は URI エスケープ）でやり取りします。
    /// </summary>
    [Serializable]
    public class ProgramUpdateTime : ProgramKeys
    {
        #region 定数

        /// <summary>日時の書式（世界協定時刻の並べ替え可能な書式）</summary>
        private static readonly string TimeFormat = DateTimeFormatInfo.InvariantInfo.UniversalSortableDateTimePattern;

        #endregion

        #region プロパティ

        /// <summary>プログラム ID</summary>
        public string ProgramId { get; set; }

        /// <summary>SEM モデル更新日時</summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>クライアントでプログラムが変更されたか（true のとき更新日時を登録する）</summary>
        public bool IsChange { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>空の値で初期化します。</summary>
        public ProgramUpdateTime() { }

        /// <summary>
        /// プログラムのキー、プログラム ID、更新日時を指定して初期化します。
        /// </summary>
        /// <param name="keys">プログラムのキー（見つからなかったときは null）</param>
        /// <param name="programId">プログラム ID</param>
        /// <param name="updateTime">SEM モデル更新日時</param>
        public ProgramUpdateTime(ProgramKeys keys, string programId, DateTime updateTime)
        {
            // When keys is null, only the implicit base constructor has run, so Line is "0" and
            // the other key fields stay null.
            if (keys != null)
            {
                ComponentPath = keys.ComponentPath;
                ComponentId = keys.ComponentId;
                InstanceName = keys.InstanceName;
                ProcessName = keys.ProcessName;
                MachineName = keys.MachineName;
                ProgramName = keys.ProgramName;
                LayoutName = keys.LayoutName;
                AssignmentName = keys.AssignmentName;
                Line = keys.Line;
                AssySetupName = keys.AssySetupName;
            }
            ProgramId = programId;
            UpdateTime = updateTime;
        }

        #endregion

        #region 文字列変換

        /// <summary>
        /// クライアントへ渡す文字列に変換します。
        /// </summary>
        /// <returns>「名前=値」を "&amp;" でつないだ文字列</returns>
        public string WcfEncode()
        {
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, string> item in ToPairs())
            {
                // EscapeDataString escapes '&' and '=' inside values, so the decoder's split
                // cannot break on them. A null value is sent as "", so it decodes as "" and not as
                // null; a null Line, for example, comes back as "" and replaces the default "0".
                items.Add(item.Key + "=" + Uri.EscapeDataString(item.Value ?? string.Empty));
            }
            return string.Join("&", items);
        }

        /// <summary>
        /// クライアントから受け取った文字列（<see cref="WcfEncode"/> の形式）から作成します。
        /// </summary>
        /// <param name="value">「名前=値」を "&amp;" でつないだ文字列</param>
        /// <returns>プログラムごとの SEM モデル更新日時</returns>
        public static ProgramUpdateTime WcfDecoode(string value)
        {
            ProgramUpdateTime result = new ProgramUpdateTime();
            // A null or empty input gives a default instance. For example,
            // "ProgramId=abc&IsChange=True" sets only those two fields and leaves Line at "0" and
            // UpdateTime at DateTime.MinValue.
            foreach (string item in (value ?? string.Empty).Split('&'))
            {
                int pos = item.IndexOf('=');
                // pos > 0 skips items without '=' and items with an empty name such as "=x".
                // Cutting at the first '=' keeps any later '=' in the value.
                if (pos > 0)
                {
                    result.SetValue(item.Substring(0, pos), Uri.UnescapeDataString(item.Substring(pos + 1)));
                }
            }
            return result;
        }

        private IEnumerable<KeyValuePair<string, string>> ToPairs()
        {
            yield return new KeyValuePair<string, string>("ProgramId", ProgramId);
            // The pattern string writes a literal 'Z' without converting to UTC, so UpdateTime is
            // written as stored, whatever its Kind.
            yield return new KeyValuePair<string, string>("UpdateTime", UpdateTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
            // bool.ToString() gives "True" or "False", which SetValue compares case-insensitively
            // against bool.TrueString.
            yield return new KeyValuePair<string, string>("IsChange", IsChange.ToString());
            yield return new KeyValuePair<string, string>("ComponentId", ComponentId);
            yield return new KeyValuePair<string, string>("ComponentPath", ComponentPath);
            yield return new KeyValuePair<string, string>("InstanceName", InstanceName);
            yield return new KeyValuePair<string, string>("AssySetupName", AssySetupName);
            yield return new KeyValuePair<string, string>("ProcessName", ProcessName);
            yield return new KeyValuePair<string, string>("MachineName", MachineName);
            yield return new KeyValuePair<string, string>("ProgramName", ProgramName);
            yield return new KeyValuePair<string, string>("LayoutName", LayoutName);
            yield return new KeyValuePair<string, string>("AssignmentName", AssignmentName);
            yield return new KeyValuePair<string, string>("Line", Line);
        }

        private void SetValue(string name, string value)
        {
            // Names are matched case-sensitively, so they must stay spelled exactly as in ToPairs.
            // Unknown names fall through and are ignored.
            switch (name)
            {
                case "ProgramId": ProgramId = value; break;
                case "UpdateTime":
                    DateTime time;
                    // The parse must use the same TimeFormat as ToPairs. On failure, UpdateTime
                    // keeps its previous value, and DateTimeStyles.None leaves the parsed Kind
                    // Unspecified.
                    if (DateTime.TryParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        UpdateTime = time;
                    }
                    break;
                // Any text other than "true" in some letter case, including "", gives false.
                case "IsChange": IsChange = string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase); break;
                case "ComponentId": ComponentId = value; break;
                case "ComponentPath": ComponentPath = value; break;
                case "InstanceName": InstanceName = value; break;
                case "AssySetupName": AssySetupName = value; break;
                case "ProcessName": ProcessName = value; break;
                case "MachineName": MachineName = value; break;
                case "ProgramName": ProgramName = value; break;
                case "LayoutName": LayoutName = value; break;
                case "AssignmentName": AssignmentName = value; break;
                case "Line": Line = value; break;
            }
        }

        #endregion
    }
}
