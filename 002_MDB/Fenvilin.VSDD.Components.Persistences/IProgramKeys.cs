namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// プログラムを特定するキー項目 (部品・インスタンス・工程・加工機・プログラム名等)。
    /// </summary>
    public interface IProgramKeys
    {
        /// <summary>部品のパス (部品IDが無い場合に使う)</summary>
        string ComponentPath { get; set; }

        /// <summary>部品ID</summary>
        string ComponentId { get; set; }

        /// <summary>インスタンス名</summary>
        string InstanceName { get; set; }

        /// <summary>工程名</summary>
        string ProcessName { get; set; }

        /// <summary>加工機名</summary>
        string MachineName { get; set; }

        /// <summary>プログラム名</summary>
        string ProgramName { get; set; }

        /// <summary>レイアウト名</summary>
        string LayoutName { get; set; }

        /// <summary>割付名 (ToolSetup.NodeName)</summary>
        string AssignmentName { get; set; }

        /// <summary>ライン</summary>
        string Line { get; set; }
    }
}
