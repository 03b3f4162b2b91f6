using System.IO;
using System.ServiceModel;

namespace Fenvilin.VSDD.VsddWcfService
{
    #region IVsddWcfService

    /// <summary>
    /// vSDDサービスのコマンド実行契約
    /// </summary>
    [ServiceContract(Namespace = "http://www.fenvilin.com/vsdd")]
    public interface IVsddWcfService
    {
        /// <summary>
        /// コマンド(Func&lt;コマンド名&gt;クラスの&lt;コマンド名&gt;メソッド)を実行します。
        /// </summary>
        /// <param name="clientName">クライアント(コンピュータ)名</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="commandName">コマンド名</param>
        /// <param name="arguments">引数配列(object[])のシリアライズ</param>
        /// <returns>戻り値と呼出し後の引数配列(ref/out)をまとめた object[]{ 戻り値, 引数配列 } のシリアライズ</returns>
        [OperationContract]
        byte[] ExecuteCommand(string clientName, string userName, string applicationName, string commandName, byte[] arguments);

        /// <summary>
        /// クライアントのファイルをサーバーの一時フォルダに置きます(ファイルのパスを引数に取るコマンドの前に呼びます)。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="data">ファイルの内容</param>
        /// <returns>サーバー上のファイルのフルパス</returns>
        [OperationContract]
        string UploadFile(string fileName, byte[] data);
    }

    #endregion

    #region IVsddWcfStreamingService

    /// <summary>
    /// vSDDサービスのストリーミング契約(大きなデータ LargeData を Stream で返す)
    /// </summary>
    [ServiceContract(Namespace = "http://www.fenvilin.com/vsdd")]
    public interface IVsddWcfStreamingService
    {
        /// <summary>
        /// コマンドを実行し、コマンドが LargeData に設定したデータを返します。
        /// </summary>
        /// <param name="clientName">クライアント(コンピュータ)名</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="commandName">コマンド名</param>
        /// <param name="arguments">引数配列(object[])のシリアライズ</param>
        /// <returns>LargeData (設定されない場合は空のストリーム)</returns>
        [OperationContract]
        Stream ExecuteStreamingCommand(string clientName, string userName, string applicationName, string commandName, byte[] arguments);
    }

    #endregion
}
