namespace Fenvilin.VSDD.CommandServer.Engine
{
    /// <summary>
    /// コマンド呼び出しごとにホストが作るコンテキストです。
    /// 各コマンドの第 1 引数として渡されます（コマンド側では内容を参照しません）。
    /// </summary>
    public class CommandContext
    {
    }
}
