/*
 * Holds the set of key fields that identify one program, from the owning component down to layout,
 * assignment and line. An instance can be built empty, from explicit values, or from a
 * name-to-object dictionary. In the dictionary path, absent or null entries become null, except
 * that AssignmentName and AssySetupName become empty and Line becomes "0". The properties are
 * plain settable values, and derived types such as ProgramUpdateTime copy them one by one.
 */
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// プログラムを特定するキー項目。
    /// </summary>
    [Serializable]
    public class ProgramKeys : IProgramKeys
    {
        #region 定数

        /// <summary>ラインの既定値 (ToolSetup.Line が未設定のときの値)</summary>
        private const string DefaultLine = "0";

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 空のキーを作成する。
        /// </summary>
        public ProgramKeys()
        {
            // Only Line gets a value here; every other key stays null until it is set.
            this.Line = DefaultLine;
        }

        /// <summary>
        /// キー項目を指定して作成する。
        /// </summary>
        public ProgramKeys(string componentPath, string componentId, string instanceName, string processName,
            string machineName, string programName, string layoutName,
            string assignmentName = "", string line = DefaultLine, string assySetupName = "")
        {
            this.ComponentPath = componentPath;
            this.ComponentId = componentId;
            this.InstanceName = instanceName;
            this.ProcessName = processName;
            this.MachineName = machineName;
            this.ProgramName = programName;
            this.LayoutName = layoutName;
            this.AssignmentName = assignmentName;
            // Line is stored exactly as passed, so an explicit null overrides the "0" default.
            this.Line = line;
            this.AssySetupName = assySetupName;
        }

        /// <summary>
        /// 項目名 (プロパティ名。部品IDは "ComponentID" も可) をキーとする辞書から作成する。
        /// </summary>
        public ProgramKeys(IDictionary<string, object> item)
            : this(Get(item, "ComponentPath"), Get(item, "ComponentId") ?? Get(item, "ComponentID"),
                Get(item, "InstanceName"), Get(item, "ProcessName"), Get(item, "MachineName"),
                Get(item, "ProgramName"), Get(item, "LayoutName"), Get(item, "AssignmentName") ?? string.Empty,
                Get(item, "Line") ?? DefaultLine, Get(item, "AssySetupName") ?? string.Empty)
        {
        }

        #endregion

        #region プロパティ

        /// <summary>部品のパス</summary>
        public string ComponentPath { get; set; }

        /// <summary>部品ID</summary>
        public string ComponentId { get; set; }

        /// <summary>インスタンス名</summary>
        public string InstanceName { get; set; }

        /// <summary>工程名</summary>
        public string ProcessName { get; set; }

        /// <summary>加工機名</summary>
        public string MachineName { get; set; }

        /// <summary>プログラム名</summary>
        public string ProgramName { get; set; }

        /// <summary>レイアウト名</summary>
        public string LayoutName { get; set; }

        /// <summary>割付名</summary>
        public string AssignmentName { get; set; }

        /// <summary>ライン</summary>
        public string Line { get; set; }

        /// <summary>アセンブリ段取り名</summary>
        public string AssySetupName { get; set; }

        #endregion

        #region private

        /// <summary>
        /// Returns null when the dictionary is null, the name is absent or the value is null, and
        /// otherwise returns the value's ToString(). For example, an entry "Line" with the value 2
        /// gives "2". The lookup uses the dictionary's own comparer, so the "ComponentID" fallback
        /// in the constructor only changes the result when that comparer is case-sensitive.
        /// </summary>
        private static string Get(IDictionary<string, object> item, string name)
        {
            object value;
            return item != null && item.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        #endregion
    }
}
