/*
 * Provides static helpers for the component layer. They read HKLM registry values named by
 * "subkey@valueName" strings, create new IDs from a GUID with a one-letter type suffix, and turn
 * dates into quoted SQL literals.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Finder;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Microsoft.Win32;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Fenvilin.VSDD.Shell;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    public class ComponentsUtil
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Any failure, such as a missing '@', a missing subkey or a missing value, is logged and
        /// gives "". Callers therefore cannot tell a failed read from a value that is really empty.
        /// </summary>
        public static string GetRegistryValue(string registry)
        {
            string subkey = "";
            string keyname = "";
            string value = "";
            try
            {
                string[] list = registry.Split(new Char[] {'@'});
                subkey = list[0];
                keyname = list[1];
                value = Registry.LocalMachine.OpenSubKey(subkey).GetValue(keyname).ToString();
            }
            catch (Exception e)
            {
                logger.ErrorFormat("GetRegistryValue Error!! registry = {0}", registry);
                logger.Error(e.ToString());
                value = "";
            }
            return value;
        }

        /// <summary>フォルダID取得</summary>
        public static string CreateFolderId()
        {
            // The "N" format gives 32 hex digits with no hyphens. The suffix, "f" here, "d" for
            // documents and "c" for components, makes 33 characters and marks the kind of object.
            return Guid.NewGuid().ToString("N") + "f";
        }

        /// <summary>ドキュメントID取得</summary>
        public static string CreateDocumentId()
        {
            return Guid.NewGuid().ToString("N") + "d";
        }

        /// <summary>コンポーネントID取得</summary>
        public static string CreateComponentId()
        {
            return Guid.NewGuid().ToString("N") + "c";
        }


        /// <summary>
        /// クライアントから送信されてきたデータベースに登録する日付を
        /// XX/XX/XX XX:XX:XXというフォーマットにする。
        /// ※クライアントから送信されてきた場合に入力フォーマットがDateTime型なら、アポストロフィ記号が付加されていない
        /// 文字列として送信されてきた場合は、'アポストロフィ記号が付いていなので付加したりフォーマットを別のものに変える。
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns>SQLServerに登録する情報</returns>
        internal static string BuildToDateTimeString(DateTime dateTime)
        {
            // Invariant culture keeps '/' and ':' literal whatever the thread culture is, so the
            // string overload sees a '/' and only adds quotes.
            return BuildToDateTimeString(dateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A string with no '/' is read as a fixed layout: digits 0–3, 4–5 and 6–7 form the date,
        /// character 8 is skipped, and 9–10, 11–12 and 13–14 form the time. So "20001231x235958"
        /// becomes "2000/12/31 23:59:58". Input shorter than 15 characters throws, and so does
        /// null. Single quotes are doubled before the value is wrapped in quotes.
        /// </summary>
        internal static string BuildToDateTimeString(string dateTimeString)
        {
            if (!dateTimeString.Contains("/"))
                dateTimeString = dateTimeString.Substring(0, 4) + "/" +
                                 dateTimeString.Substring(4, 2) + "/" +
                                 dateTimeString.Substring(6, 2) + " " +
                                 dateTimeString.Substring(9, 2) + ":" +
                                 dateTimeString.Substring(11, 2) + ":" +
                                 dateTimeString.Substring(13, 2);
            return "'" + dateTimeString.Replace("'", "''") + "'";
        }
    }
}
