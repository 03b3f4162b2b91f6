/*
 * Records a semantic-model update time for each process entry in a component setting.
 * ImportSemModelUpdateProgram walks componentSetting.ProcessInfos and resolves each entry's
 * component through FuncImportProgramDocuments.GetComponentFromSetting. It copies the entry's key
 * fields into a ProgramKeys and hands a column-to-value dictionary to
 * FuncdoUpdateToolSetupAdditionals.doUpdateToolSetupAdditionals. The dictionary is filled only by
 * setValidDataDateTimeUniversal, which turns the entry's SemModelUpdateTime into a universal
 * sortable string, so an entry whose time is empty or does not parse is skipped without any write.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Fenvilin.VSDD.CommandArgument;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Commons.AccessControl;
using Fenvilin.VSDD.Commons.StringConvert;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Exceptions;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Exceptions;
using Fenvilin.VSDD.CommandServer.MDB.Persistences;
using Fenvilin.VSDD.Components.Exceptions;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.SupportVersion;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components.Setting;
using log4net;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor.Reader;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncImportSemModelUpdateProgram
    /// </summary>
    public class FuncImportSemModelUpdateProgram : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncImportSemModelUpdateProgram(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// Entries are processed in ProcessInfos order, and both helper objects share this
        /// instance's FuncData and are reused for every entry.
        /// </summary>
        public void ImportSemModelUpdateProgram(Fenvilin.VSDD.Components.Setting.ComponentSetting componentSetting)
        {
            FuncImportProgramDocuments func = new FuncImportProgramDocuments(FuncData);
            FuncdoUpdateToolSetupAdditionals funcUpdateTimestamp = new FuncdoUpdateToolSetupAdditionals(FuncData);

            //コンポーネントインストゥルメント単位に更新時刻を登録
            foreach (ProcessInformationData informationData in componentSetting.ProcessInfos)
            {
                #region [UpdateTime]
                ComponentData componentdata = func.GetComponentFromSetting(informationData.Key.ComponentId, componentSetting.Components);
                if (componentdata == null)
                {
                    // A process entry whose ComponentId is not in componentSetting.Components
                    // stops the whole loop with this exception, and entries handled before it have
                    // already been passed to doUpdateToolSetupAdditionals.
                    throw new ApplicationException("target data not found. name:" + vSDDPath.GetElementName(informationData.Key.ComponentPath));
                }
                ProgramKeys programkeys = new ProgramKeys
                {
                    ComponentId = componentdata.ComponentId,
                    InstanceName = informationData.Key.InstanceName,
                    ProcessName = informationData.Key.ProcessName,
                    MachineName = informationData.Key.MachineName,
                    ProgramName = informationData.Key.ProgramName,
                    LayoutName = informationData.Key.LayoutName,
                    AssignmentName = informationData.Key.AssignmentName,
                    Line = informationData.Key.Line
                };

                // A fresh dictionary per entry keeps one entry's columns from being sent with the
                // next entry's update.
                Dictionary<string, string> setColumValue = new Dictionary<string, string>();

                // When the time is empty or not in Exporter.DATETIME_FORMAT, nothing is added and
                // this entry gets no update call.
                if (setValidDataDateTimeUniversal("ProgramUpdatetime", informationData.SemModelUpdateTime, setColumValue))
                {
                    string assyValue = string.Empty;
                    if (setColumValue.ContainsKey("AssySetupName"))
                    {
                        assyValue = setColumValue["AssySetupName"].ToString();
                    }
                    // The first two arguments are passed as null, the key values come from
                    // programkeys, and assyValue stays empty unless the dictionary holds an
                    // AssySetupName key.
                    funcUpdateTimestamp.doUpdateToolSetupAdditionals(null, null, programkeys.ComponentId, programkeys.InstanceName, assyValue, programkeys.ProcessName, programkeys.MachineName, programkeys.ProgramName, programkeys.LayoutName, programkeys.AssignmentName,programkeys.Line, setColumValue);
                }

                #endregion
            }
        }

        /// <summary>
        /// 指定した日時が正しいかで、データベースに登録する値を決める
        /// 登録するデータがあればtrueを返す
        /// </summary>
        /// <param name="columnaName">日時を登録するカラム名</param>
        /// <param name="registData">登録する日時</param>
        /// <param name="dic">キー：カラム名、値：日時(U形式)</param>
        /// <returns>登録するデータがあればtrue</returns>
        private bool setValidDataDateTimeUniversal(string columnaName, string registData, Dictionary<string, string> dic)
        {
            // Null or empty input returns false before any parsing and leaves dic untouched.
            if (string.IsNullOrEmpty(registData)) { return false; }
            try
            {
                // The text must match Exporter.DATETIME_FORMAT exactly, and a null provider means
                // the current culture's format information is used.
                DateTime build = DateTime.ParseExact(registData, Exporter.DATETIME_FORMAT, null);
                // The "u" format writes yyyy-MM-dd HH:mm:ssZ without converting the time zone, so
                // the stored text is the parsed clock time with a Z suffix. Adding a column name
                // that is already present throws ArgumentException, which is not caught here.
                dic.Add(columnaName, build.ToString("u"));
            }
            catch (FormatException)
            {
                // Only a format mismatch is turned into false, and any other exception propagates
                // to the caller.
                return false;
            }
            return true;
        }
    }
}
