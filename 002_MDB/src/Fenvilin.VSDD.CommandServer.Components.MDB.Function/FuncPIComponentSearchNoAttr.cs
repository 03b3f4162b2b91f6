/*
 * Searches PIs by a single component ID, without attribute conditions. The ID is normalised with
 * Component.GetRealId and bound as @componentId, and the PI operator returns the matching rows.
 * Each new ProgramID becomes one CSV entry, with a full path built from its parent folder or
 * component. Parent paths are cached in an ordered map for the duration of the call. The method is
 * marked Synchronized, so calls on the same instance run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Util;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 属性無しPI検索処理
    /// </summary>
    public class FuncPIComponentSearchNoAttr : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug = false;

        // 検索対象フォルダ指定配下のPI検索の戻り値が巨大なとき、Large Objects Heap（85,0000 Byte以上のオブジェクトが該当）で問題が発生する（非常に大きな StringBuilder オブジェクトの発生により、大きなオブジェクトヒープの断片化が発生することなどにより。参考「大きなオブジェクトのガベージ コレクション(ホスティングなし)」http://msdn.microsoft.com/ja-jp/library/ms730590.aspx）。
        // Large Objects Heapを考慮し、ストリーム経由でクライアントに戻り値を受け渡すように対応 2014/10/31
        public Stream LargeData = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncPIComponentSearchNoAttr(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// 属性無しPI検索処理
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="ComponentID">Ver2.2.0以降は、Ver1.2.1PIでもPI部品編集経由の保存では付与されているPI部品IDで用いている「\」付き形式）</param>
        /// <returns>TOOLSETUP本体宣言＋アトリビュート宣言＋TOOLSETUP本体定義＋アトリビュート定義のCSVを格納したリスト</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> PIComponentSearchNoAttr(CommandContext ctx, string ComponentID)
        {
            logger.Debug("Before PIComponentSearchNoAttr();");

            // サーバ側処理系アクセス用アクセサの準備
            IDbPIOperator handlingPIOperator = FuncData.DBManager.GetServerHandlingPIOperator();
            IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();
            // All three accessors must exist; otherwise a plain Exception is thrown before any
            // query runs.
            if (handlingPIOperator == null || handlingFolder == null || handlingComponent == null)
            {
                throw new Exception();
            }

            // 返却用オブジェクト
            CsvToolSetupFoundEntity rets = new CsvToolSetupFoundEntity();

            // 要素パスバッファ
            OrderedDictionary keyPathMap = new OrderedDictionary();

            // SQLパラメタ
            Hashtable paramPairs = new Hashtable
            {
                {"@componentId", Fenvilin.VSDD.Components.Component.GetRealId(ComponentID) } 
            };

            // 前回のProgramIDを初期化
            string prevProgramId = string.Empty;

            // PI部品IDからシノニムに使用しているIDを取得
            using (VSDDDataReader vdr = handlingPIOperator.PIComponentSearchNoAttr(paramPairs))
            {
                while (vdr.Read())
                {
                    // PIを一意に識別するProgramIDを取得
                    string nextProgramId = vdr.GetString("ProgramID");
                    // A row is skipped only when its ProgramID equals the one just processed, so
                    // duplicates are dropped only when adjacent: ProgramIDs A, A, B, A produce
                    // entries for A, B and A.
                    if (string.Compare(nextProgramId, prevProgramId) == 0)
                    {
                        continue;
                    }
                    prevProgramId = nextProgramId;

                    // フォルダパスを得る
                    string folderPath = null;
                    string parentID = vdr.GetString("ParentID");

                    // A cache hit avoids a database lookup; a miss resolves the parent once and
                    // stores it for later rows.
                    if (keyPathMap.Contains(parentID))
                    {
                        folderPath = (string)keyPathMap[parentID];
                    }
                    else
                    {
                        // A case-insensitive f suffix selects the folder lookup; any other ID is
                        // treated as a component, and its nested path is used.
                        if (parentID.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                        {
                            // 親がフォルダなのでフォルダパスを得る
                            folderPath = handlingFolder.FindFolderPath(parentID);
                        }
                        else
                        {
                            // 親が部品なので外側の部品ネスト部品パスを得る
                            folderPath = handlingComponent.FindComponentPath(parentID);
                        }
                        keyPathMap.Add(parentID, folderPath);
                    }

                    string fileName = vdr.GetString("Name");
                    string extension = vdr.GetString("Type");
                    // Same path shape as the other PI searches: \\server\Components\folder
                    // path\Name.Type.
                    string fullPath = @"\\" + FuncData.CalledServerName + @"\Components\" + folderPath + @"\" + fileName + @"." + extension;
                    // No additional ID is built in this search, so every entry receives an empty
                    // one.
                    string componentAdditionalId = string.Empty;

                    // Entries use the Bendv1_2 sort type together with the current reader row.
                    rets.SetToolSetupEntity(fullPath, nextProgramId, componentAdditionalId, vdr, CsvToolSetupFoundEntity.SortType.Bendv1_2);
                }
            }

            // With no rows read, the result is whatever toCSVs returns for an empty entity.
            return rets.toCSVs();
        }

    }
}
