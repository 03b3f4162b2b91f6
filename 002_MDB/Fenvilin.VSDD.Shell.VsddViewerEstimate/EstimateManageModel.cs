/*
 * Provides the estimate CSV templates: a built-in master template generated from a fixed table of
 * item names, and user templates loaded from EstimateFormat.xml in the settings folder. The master
 * template is rebuilt on every read of EstimateMasterTemplate, so each caller gets a separate
 * object it can change. LoadEstimateFormat reads the user file and can put the master template in
 * front of the loaded templates.
 */
using System.IO;
using System.Linq;
using Fenvilin.VSDD.Shell.VsddViewerEstimate.Template;

namespace Fenvilin.VSDD.Shell.VsddViewerEstimate
{
    /// <summary>
    /// 見積情報CSVのテンプレート管理。
    /// マスターテンプレートは全項目を番号順に出力する。ユーザーテンプレートは
    /// 設定フォルダ(VSDDCommons)の EstimateFormat.xml に保存された<see cref="EstimateFormat"/>。
    /// </summary>
    public class EstimateManageModel
    {
        #region 定数

        /// <summary>マスターテンプレートの名前</summary>
        private const string MasterTemplateName = "Master";

        /// <summary>
        /// マスターテンプレートの項目名(配列の位置+1が項目番号)。末尾の * は浮動小数点の項目。
        /// </summary>
        private static readonly string[] MasterItems =
        {
            "PrtUserId", "PrtUserName", "PrtName", "PrtComment", "PrtMaterialName",
            "PrtThickness*", "PrtDevX*", "PrtDevY*", "Prt2dBmp", "Prt3dBmp",
            "PrtHoleNum", "PrtFormingNum", "PrtPrimitiveNum", "PrtRectArea*", "PrtRectWeight*",
            "PrtRealArea*", "PrtRealWeight*", "PrtLength*", "BndMac", "BlnkMac",
            "BlnkMacSub", "PrtNum", "PrtLastWriteTime", "PrtCreationTime", "BlnkMacType",
            "BlnkToolNum", "BlnkPunchNum", "BlnkNibblingNum", "BlnkAllNum", "BlnkPathLength*",
            "BlnkHoleLength*", "BlnkForwardLength*", "BlnkPierceLength", "BlnkTimeMac*", "BlnkTimeTool*",
            "BlnkTimeProc*", "BlnkTime*", "BndBendNum", "BndVNum", "BndRRNum",
            "BndFRNum", "BndHemmingNum", "BndOffsetNum", "BndProcessNum", "BndSetupNum",
            "BndBendLength*", "BndStageNum", "BndSashFlg", "BndPncNo", "BndPncMidType",
            "BndPncKind", "BndPncDivisionSize", "BndDivisionNum", "BndDaiNo", "BndDaiMidType",
            "BndDaiKind", "BndDaiDivisionSize", "BndDaiDivisionNum", "BndMetehanF", "BndMetehanR",
            "BndMetehanB", "BndMetehanBR", "BndMetehanS", "BndMetehanSR", "BndAbe*",
            "BndTimeLoad*", "BndTimeCam*", "BndTimeLD*", "BndTimeTool*", "BndTimeMac*",
            "BndTimeTest*", "BndTimeProc*", "BndTimeInspection*", "BndTimeRevision*", "BndTime*",
            "CstBlank*", "CstBend*", "CstMaterial*", "CstAll*", "PrtFolderPath",
            "PrtProductNum", "PrtDimX*", "PrtDimY*", "PrtDimZ*", "PrtCPNum",
            "PrtBRNum", "PrtTPNum", "PrtDTPNum", "PrtSPNum", "PrtSENum",
            "PrtTRNum", "PrtAikiNum", "PrtChkiNum", "PrtMaterial", "PrtMaterialWeight*",
            "BlnkCostMethod", "BlnkUserRatio*", "BlnkClamp", "BlnkOffset", "BlnkToolOffset",
            "BlnkParamSheetX", "BlnkParamSheetY", "BlnkTotal", "PrtCPKinds", "PrtBRKinds",
            "PrtTPKinds", "PrtDTPKinds", "PrtSPKinds", "PrtSEKinds", "PrtTRKinds",
            "PrtAikiKinds", "PrtChkiKinds", "BndGripper", "BndPackageSetupName", "BlnkMasterSheetX*",
            "BlnkMasterSheetY*", "PrtBendNum", "PrtGroupBendNum", "BndVSizeProcess", "PrtBendLineCount",
        };

        /// <summary>項目の区分(項目名の接頭辞)</summary>
        private static readonly string[] ItemTypes = { "Prt", "Blnk", "Bnd", "Cst" };

        #endregion

        #region プロパティ

        /// <summary>見積出力形式ファイルのパス</summary>
        private static string EstimateFormatPath
        {
            // The path is combined on each access, so it follows whatever vSDDSystem.SettingFolder
            // returns at that moment.
            get { return Path.Combine(vSDDSystem.SettingFolder, "EstimateFormat.xml"); }
        }

        /// <summary>
        /// マスターテンプレート(全項目、項目番号=CSVの列番号、ヘッダ行なし)
        /// </summary>
        public EstimateTemplate EstimateMasterTemplate
        {
            get
            {
                // The name is the fixed "Master". IsDisplayTitleRow stays false, and the delimiter
                // and quote mark keep their defaults.
                EstimateTemplate template = new EstimateTemplate { Name = MasterTemplateName };
                for (int i = 0; i < MasterItems.Length; i++)
                {
                    // The trailing * only marks float items and is stripped from the name; e.g.
                    // index 5, "PrtThickness*", gives Number 6, NumberCsv 6, Name and Title
                    // "PrtThickness", Type "Prt" and IsFloat true.
                    string name = MasterItems[i].TrimEnd('*');
                    // Number and NumberCsv are both position plus one, so every master item is
                    // visible and in table order. Type is the first ItemTypes prefix the name
                    // starts with; First throws if none matches, so each new MasterItems entry
                    // must begin with Prt, Blnk, Bnd or Cst.
                    template.CsvItemList.Add(new VsddViewerEstimateDetail
                    {
                        Number = i + 1,
                        NumberCsv = i + 1,
                        Name = name,
                        Title = name,
                        Type = ItemTypes.First(t => name.StartsWith(t)),
                        IsFloat = MasterItems[i].EndsWith("*"),
                    });
                }
                return template;
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 見積出力形式を読み込む。ファイルが無ければテンプレートなし。
        /// </summary>
        /// <param name="includeMasterTemplate">テンプレート一覧の先頭にマスターテンプレートを含めるか</param>
        public EstimateFormat LoadEstimateFormat(bool includeMasterTemplate)
        {
            // When ReadXml returns null, a new empty EstimateFormat is used instead, so the caller
            // always gets a format object.
            EstimateFormat format = vSDDSystem.ReadXml<EstimateFormat>(EstimateFormatPath) ?? new EstimateFormat();
            if (includeMasterTemplate)
            {
                // Inserting at index 0 puts the master template ahead of the user templates. It is
                // added to the returned object only, not to the file.
                format.EstimateTemplateList.Insert(0, EstimateMasterTemplate);
            }
            return format;
        }

        #endregion
    }
}
