/*
 * Records the start or end of work on one sheet of a schedule. It does this inside the schedule's
 * attached XML documents, then mirrors the outcome into schedule attributes in the database.
 * Attached documents with type number 21100, 22100 or 23100 are downloaded into a per-call work
 * directory. A document is skipped when its header ID names a different schedule. Otherwise every
 * Sheet is scanned to total its planned quantity, made quantity and latest due date. Sheets whose
 * ID matches sheetID get their Result element created or updated. When the XML changed, it is
 * saved and uploaded, and the totals decide whether status, start, due or end attributes are
 * written through updateScheduleAttributes. The work directory is deleted in finally whether or
 * not the call succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using log4net;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Dac;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  /// <summary>
  /// スケジュールの予実状態・数を更新するクラス
  /// </summary>
  public class FuncUpdateScheduleStatus : BaseFunction
  {
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncUpdateScheduleStatus(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// スケジュールの予実状態・数を更新する
    /// </summary>
    /// <param name="ctx">コマンドコンテキスト</param>
    /// <param name="startEndFlg">0;始め1;終わり</param>
    /// <param name="scheduleID">スケジュールID</param>
    /// <param name="sheetID">シートID</param>
    /// <param name="OKcnt">正常数</param>
    /// <param name="NGcnt">異常数</param>
    public void UpdateScheduleStatus(CommandContext ctx, int startEndFlg, string scheduleID, string sheetID, int OKcnt, int NGcnt)
    {
      // The integer is cast without validation. A value that equals neither start_end_start nor
      // start_end_end leaves every Result untouched.
      start_end startEnd = (start_end)startEndFlg;

      string tempDirPath = vSDDInfo.TempDirectoryPath;
      // In this format "B" is copied literally, followed by minutes, seconds and milliseconds. For
      // example, 12:05:07.123 gives "B0507123".
      string SID = System.DateTime.Now.ToString("Bmmssfff");
      string workDirPath = Path.Combine(tempDirPath, SID);

      try
      {
        bool isUpdate = false;
        // If a directory with this name already exists, it is removed together with its contents,
        // so each call starts from an empty directory.
        if (Directory.Exists(workDirPath))
        {
          Directory.Delete(workDirPath, true);
        }
        Directory.CreateDirectory(workDirPath);
        //今回見つけた予定開始時刻（各部品の開始時刻の最小が予定開始時刻）
        DateTime newScheduleStart = DateTime.MinValue;
        // DateTime.MinValue means "not set by this call". The attribute updates after the upload
        // check these two values against MinValue.
        DateTime newScheduleEnd = DateTime.MinValue;
        //該当スケジュールの添付ファイル取得、ドキュメントIDから、ドキュメントを特定する。
        IList<IEntityKey> documentKeys = this.GetAttachedFileEntityKeyListByID(ctx, scheduleID);
        foreach (IEntityKey documentKey in documentKeys)
        {
          // The type number is taken from the document path. Only the three numbers tested below
          // are processed, and every other attachment is ignored.
          string typeNo = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);

          //20100:MainFile(部品リスト) 21100:スケジュール 21200:セットリスト 22000:ロットリスト 22100:スケジュール 22200:セットリスト 23100:スケジュール 23200:セットリスト
          //それをダウンロード
          if (typeNo.Equals("21100") || typeNo.Equals("22100") || typeNo.Equals("23100"))
          {
            //docファイルの置き場所
            string filePath = Path.Combine(workDirPath, vSDDPath.GetDocumentFileName(documentKey.Path));

            //ドキュメントをダウンロードする
            ComDownloadDocument comDownloadDocument = new ComDownloadDocument(this.FuncData);
            comDownloadDocument.DownloadDocument(ctx, documentKey, filePath);

            //ファイル読め取り権限を変えて開く
            FileStream outFs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

            //.scfファイル読み込み
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(outFs);
            // The stream must be closed before the later Save to the same path. The stream was
            // opened ReadWrite with the default share mode, which would block Save from writing
            // the file.
            outFs.Close();

            //ヘッダのIDが今回のスケジュールIDと異なる場合は対象外
            bool isOtherSchedule = false;
            string thisScheID = Component.GetRealId(scheduleID);
            // IDs are compared case-insensitively after normalization. Any header ID that differs
            // marks the document as another schedule's. A document with no header ID at all is
            // processed.
            foreach (XmlNode idNode in xmlDocument.SelectNodes("/ScheduleTable/Header/ID"))
            {
              if (string.Compare(thisScheID, Component.GetRealId(idNode.InnerText), true) != 0)
              {
                isOtherSchedule = true;
              }
            }

            if (false == isOtherSchedule)
            {
              //保存XMLのID列と一致する明細を選択して、
              string thisSheetID = Component.GetRealId(sheetID);
              List<XmlNode> matchNodes = new List<XmlNode>();
              // These totals cover every Sheet in the document, not only the matching ones. They
              // decide the schedule-level attribute updates after the upload.
              int totalQuantity = 0;
              int totalMakeQuantity = 0;
              DateTime totalDueDateTime = DateTime.MinValue;
              foreach (XmlNode idNode in xmlDocument.SelectNodes("/ScheduleTable/Sheet/ID"))
              {
                if (string.Compare(thisSheetID, Component.GetRealId(idNode.InnerText), true) == 0)
                {
                  matchNodes.Add(idNode.ParentNode);
                }

                int qty = 0;
                int res = 0;
                string date = string.Empty;
                string time = string.Empty;
                DateTime dueDate = DateTime.MinValue;

                // A missing element raises NullReferenceException and bad text raises
                // FormatException. Both are swallowed, and values parsed before the failure are
                // kept. For example, if Result is absent, qty and dueDate are already set while
                // res stays 0.
                try
                {
                  qty = int.Parse(idNode.ParentNode.SelectSingleNode("Quantity").InnerText);
                  date = idNode.ParentNode.SelectSingleNode("Dates/Due/Date").InnerText;
                  time = idNode.ParentNode.SelectSingleNode("Dates/Due/Time").InnerText;
                  dueDate = DateTime.Parse(date + " " + time);
                  res = int.Parse(idNode.ParentNode.SelectSingleNode("Result/Quantites/Normal").InnerText);
                }
                catch (NullReferenceException) { }
                catch (FormatException) { }

                totalQuantity += qty;
                // The made count is capped at the planned count. With qty 10, res 4 adds 4; with
                // qty 10, res 12 adds 10.
                if (res < qty)
                {
                  totalMakeQuantity += res;
                }
                else
                {
                  totalMakeQuantity += qty;
                }
                if (dueDate > totalDueDateTime)
                {
                  totalDueDateTime = dueDate;
                }
              }

              //該当するノードのResultに追記する。
              foreach (XmlNode Node in matchNodes)
              {
                //製造数量
                int quantity = 0;
                // The planned quantity stays 0 when the Quantity element is missing or unparsable.
                // In that case any end report with counts meets the completion test below.
                try 
                {
                  XmlNode quanNode = Node.SelectSingleNode("Quantity");
                  if(quanNode != null)
                  {
                    quantity = int.Parse(quanNode.InnerText);
                  }
                }
                catch (NullReferenceException) { }
                catch (FormatException) { }

                XmlNode resultNode = null;

                resultNode = Node.SelectSingleNode("Result"); // 既存Resultノードを検索する
                // A missing Result element is created, and creating it alone counts as a change
                // that forces save and upload.
                if (null == resultNode)
                {
                  isUpdate = true;
                  resultNode = Node.AppendChild(xmlDocument.CreateElement("Result"));
                }


                //「（Result）終了状態」、「（Result）日時（開始）」、「（Result）個数（合計）」
                if ((start_end.start_end_start == startEnd) && (resultNode.ChildNodes.Count < 1))
                {
                  isUpdate = true;

                  //終了状態
                  resultNode.AppendChild(xmlDocument.CreateElement("EndStatus")).InnerText = "1";

                  //個数（合計）
                  XmlNode quantitesNode = resultNode.AppendChild(xmlDocument.CreateElement("Quantites"));
                  quantitesNode.AppendChild(xmlDocument.CreateElement("Normal")).InnerText = "0";
                  quantitesNode.AppendChild(xmlDocument.CreateElement("Error")).InnerText = "0";
                  quantitesNode.AppendChild(xmlDocument.CreateElement("Plan")).InnerText = "0";

                  //日時（開始）
                  XmlNode processStartNode = resultNode.AppendChild(xmlDocument.CreateElement("Dates")).AppendChild(xmlDocument.CreateElement("Process")).AppendChild(xmlDocument.CreateElement("Start"));

                  DateTime now = System.DateTime.Now;
                  XmlElement xmlDate = xmlDocument.CreateElement("Date");
                  XmlElement xmlTime = xmlDocument.CreateElement("Time");

                  xmlDate.InnerText = now.ToString("yyyy-MM-dd");
                  xmlTime.InnerText = now.ToString("HH:mm:ss");

                  processStartNode.AppendChild(xmlDate);
                  processStartNode.AppendChild(xmlTime);

                  newScheduleStart = now;
                }


                //「（Result）終了状態」、「（Result）個数（正常）」、「（Result）個数（異常）」、「（Result）個数（合計）」、「（Result）日時（終了）」
                if (startEnd == start_end.start_end_end)
                {
                  // An end report needs non-zero counts and an existing Quantites element, which
                  // normally comes from an earlier start report. If Normal, Error, Plan, EndStatus
                  // or Dates/Process is missing, the resulting NullReferenceException is rethrown
                  // by the outer catch.
                  if ((OKcnt != 0 || NGcnt != 0) && (resultNode.SelectSingleNode("Quantites") != null))
                  {
                    isUpdate = true;

                    XmlNode normalNode = resultNode.SelectSingleNode("Quantites/Normal");
                    XmlNode errorNode = resultNode.SelectSingleNode("Quantites/Error");
                    // For example, Normal 3 plus OKcnt 2 gives 5, and Error 1 plus NGcnt 0 gives
                    // 1, so Plan becomes 6.
                    int newNormalCnt = int.Parse(normalNode.InnerText) + OKcnt;
                    int newErrorCnt = int.Parse(errorNode.InnerText) + NGcnt;

                    //個数（正常）
                    normalNode.InnerText = newNormalCnt.ToString();

                    //個数（異常）
                    errorNode.InnerText = newErrorCnt.ToString();

                    //個数（計画数（正常＋異常））
                    resultNode.SelectSingleNode("Quantites/Plan").InnerText = (newNormalCnt + newErrorCnt).ToString();

                    //終了状態
                    XmlNode endStatusNode = resultNode.SelectSingleNode("EndStatus");
                    // The sheet is complete (EndStatus 3, with an End timestamp) once the
                    // accumulated normal count reaches the planned quantity. Otherwise it stays in
                    // progress (EndStatus 2).
                    if (quantity <= newNormalCnt)
                    {
                      endStatusNode.InnerText = "3";

                      //日時（終了）
                      XmlNode processEndNode = resultNode.SelectSingleNode("Dates/Process").AppendChild(xmlDocument.CreateElement("End"));

                      DateTime now = System.DateTime.Now;
                      XmlElement xmlDate = xmlDocument.CreateElement("Date");
                      XmlElement xmlTime = xmlDocument.CreateElement("Time");

                      xmlDate.InnerText = now.ToString("yyyy-MM-dd");
                      xmlTime.InnerText = now.ToString("HH:mm:ss");

                      processEndNode.AppendChild(xmlDate);
                      processEndNode.AppendChild(xmlTime);
                      //今回作った数が確定したら、現在日時を候補にしておく（製作中でも、現在日時が予定終了をさすことあるので）
                      totalMakeQuantity += OKcnt;
                      newScheduleEnd = now;
                    }
                    else
                    {
                      endStatusNode.InnerText = "2";
                    }
                  }
                }
              }

              // Nothing is saved, uploaded or written to the database unless this call changed a
              // Result.
              if (isUpdate)
              {
                xmlDocument.Save(filePath);

                UploadDocument(ctx, documentKey, filePath);

                //試作スケジュールが存在しないのに、進捗管理でスケジュール登録されそうだから、対策いれました
                if ((startEnd == start_end.start_end_start) && (0 < totalQuantity) && (totalMakeQuantity == 0) && (newScheduleStart != DateTime.MinValue))
                {
                  //予実状態を「製作中」にする
                  updateScheduleAttributes(ctx, thisScheID, ComponentsConst.SCHEMA_STATUS, ComponentsConst.STATUS_START);
                  //予定開始日時を更新する
                  updateScheduleAttributes(ctx, thisScheID, ComponentsConst.SCHEMA_START, newScheduleStart);
                  //予定終了日時を更新する
                  updateScheduleAttributes(ctx, thisScheID, ComponentsConst.SCHEMA_DUE, totalDueDateTime);
                }

                // For example, with 10 planned, 6 counted from the XML and OKcnt 4 completing a
                // sheet, 10 <= 10 holds and the schedule is marked ended at this call's time.
                if ((totalQuantity <= totalMakeQuantity) && (newScheduleEnd != DateTime.MinValue))
                {
                  //予実状態を「終了」にする
                  updateScheduleAttributes(ctx, thisScheID, ComponentsConst.SCHEMA_STATUS, ComponentsConst.STATUS_END);
                  //進捗管理完了日時を更新する
                  updateScheduleAttributes(ctx, thisScheID, ComponentsConst.SCHEMA_END, newScheduleEnd);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged at Info level and rethrown to the caller. The finally block still
        // removes the work directory.
        log.Info("UpdateScheduleStatus() failed.", ex);
        //エラーは呼び出し元に返す
        throw ex;
      }
      finally
      {
        //テンポラリディレクトリ削除
        Directory.Delete(workDirPath, true);
      }
    }

    /// <summary>
    /// ドキュメントをアップロードします
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト。</param>
    /// <param name="documentKey">アップロードするドキュメント。</param>
    /// <param name="documentFilePath">アップロードするファイル。</param>
    private void UploadDocument(CommandContext commandContext, IEntityKey documentKey, string documentFilePath)
    {
      // The command context is not passed on. The upload depends only on the document key and the
      // local file path.
      var comUploadDocument = new ComUploadDocument(this.FuncData);
      comUploadDocument.UploadDocument(documentKey, documentFilePath);
    }

    /// <summary>
    /// 子コンポーネントを取得するメソッド
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト(アプリケーション名等が入ってる)</param>
    /// <param name="componentId">ノードID</param>
    /// <returns>子コンポーネントリスト</returns>
    private IList<IEntityKey> GetAttachedFileEntityKeyListByID(CommandContext commandContext, string componentId)
    {
      string linkComponentPath = "";
      // Any ID whose length is not 33 gets "c" appended before the component path is looked up.
      if (componentId.Length != 33)
      {
        componentId += "c";
      }
      // The component path and the ID are both passed on to list the attached document keys.
      linkComponentPath = DBManager.GetServerHandlingComponent().FindComponentPath(componentId);

      ComGetAttachedFileEntityKeyList comGetAttachedFileEntityKeyList = new ComGetAttachedFileEntityKeyList(this.FuncData);
      return comGetAttachedFileEntityKeyList.GetAttachedFileEntityKeyList(componentId, linkComponentPath);
    }

    /// <summary>
    /// スケジュールのステータスを更新する。
    /// </summary>
    /// <param name="ctx">コマンドコンテキスト</param>
    /// <param name="scheduleID">スケジュールのコンポーネントID</param>
    /// <param name="SchemaNo">スキーマ番号</param>
    /// <param name="objval">挿入する値</param>
    private void updateScheduleAttributes(CommandContext ctx, string scheduleID, int SchemaNo, object objval)
    {
      // Each call builds a fresh parameter set. @ID is normalized here, so callers may pass either
      // form of the schedule ID.
      Hashtable param = new Hashtable();

      IDbAttribute dbAttribute = DBManager.GetServerHandlingAttribute();

      try
      {
        //属性値を更新し、存在しなければ挿入する
        param.Add("@VAL", objval);
        param.Add("@NUM", SchemaNo);
        param.Add("@ID", Component.GetRealId(scheduleID));

        // The call updates first and inserts only when no row was affected, so an attribute that
        // is not yet stored is created.
        if (dbAttribute.Update(param) < 1)
        {
          dbAttribute.Insert(param);
        }
      }
      catch (Exception ex)
      {
        // The failure is logged at Error level and rethrown. UpdateScheduleStatus then logs it
        // again and rethrows it.
        log.Error("updateScheduleAttributes failed.", ex);
        throw ex;
      }
    }
  }
}
