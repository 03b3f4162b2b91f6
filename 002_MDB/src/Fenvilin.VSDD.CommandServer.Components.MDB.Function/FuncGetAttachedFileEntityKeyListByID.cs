/*
 * Lists a component's attached documents by component ID; after the ID is adjusted and its element
 * path found, the list comes from ComGetAttachedFileEntityKeyList. One extra gate applies only
 * when the calling application has a specific executable name and the element is a SHEET. In that
 * case, if IsRemoveDisableProcessing returns true for the loaded status, the component's
 * DisableProcessing value is read and a non-zero value refuses the request.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief コンポーネントに添付されているファイル一覧をID指定で取得を行います。
    * ver.2.2.3.3
    */
    public class FuncGetAttachedFileEntityKeyListByID : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetAttachedFileEntityKeyListByID(FuncData funcData) : base(funcData) { }

        /**
        * @brief 添付ファイルのキー情報を取得を行います。
        * ver.2.2.3.3
        */
        public IList<IEntityKey> GetAttachedFileEntityKeyListByID(CommandContext commandContext, string componentId) {
            //===============================
            //0-1.コンポーネントID存在チェック
            //===============================
            var hComponent = FuncData.DBManager.GetServerHandlingComponent();
            // The component handler serves the path lookup and, when the gate applies, the
            // DisableProcessing query.
            if (hComponent == null) {
                throw new Exception();
            }

            string elemPath = "";

            // ver.2.2.5.2(JobNo.2262)  添付ファイル図の定義情報が履歴で表示されない
            if (componentId.Length != 33) {
                // As in the other ID-based listing, a length other than 33 gets "c" appended. The
                // suffixed ID is used for the path, the gate query and the final listing.
                componentId = componentId + "c";
            }

            elemPath = hComponent.FindComponentPath(componentId);



            // The case-insensitive match against FuncData.ApplicationName means other applications
            // skip the gate entirely.
            if (string.Compare(FuncData.ApplicationName, "SelsavikBlankApplication.exe", true) == 0) {

                // An empty path skips the gate, so an unknown ID still reaches the listing step.
                if (!string.IsNullOrEmpty(elemPath) && string.Compare(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elemPath), "SHEET", true) == 0) {
                    if (Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.IsRemoveDisableProcessing(new Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing(FuncData.ApplicationName).LoadDisableProcessingStatus())) {
                        // Ver2.1.3.1 2014-02-02 MDBの添付ファイル図の閲覧二次元図面申請チェックオフ機能する対応(追加)
                        string disableProcessing = "0";
                        // Only the first row's value is taken. No rows leaves the default "0",
                        // which lets the request through.
                        using (var result = hComponent.SelectDisableProcessing(componentId)) {
                            while (result.Read()) {
                                disableProcessing = result.GetInt32("DisableProcessing").ToString();
                                break;
                            }
                        }
                        // Any non-zero value, such as 1, throws a bare Exception, and the caller
                        // receives no list.
                        if (String.Compare(disableProcessing, "0", true) != 0) {
                            throw new Exception();
                        }
                    }
                }
            }

            //===============================
            //1-2.ComponentIDに属する添付ドキュメント取得処理
            //===============================
            return new ComGetAttachedFileEntityKeyList(FuncData).GetAttachedFileEntityKeyList(componentId, elemPath);
        }
    }
}
