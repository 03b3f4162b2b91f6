using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Shell.VsddViewerEstimate;
using Fenvilin.VSDD.Shell.VsddViewerEstimate.Template;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// パーツ見積情報CSV出力クラス
    /// </summary>
    internal class ComEstimateCsv
    {
        /// <summary>
        /// Logメソッド
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constant
        #region target application
        /// <summary>
        /// 出力対象のアプリケーション(EPP)
        /// </summary>
        private const string CnstTargetAppABEPlanner = "ProductionPlanner.exe";

        /// <summary>
        /// 出力対象のアプリケーション(ABE)
        /// </summary>
        private const string CnstTargetAppPD = "ProductionDesigner.exe";

        /// <summary>
        /// 出力対象のアプリケーション(SDD)
        /// </summary>
        private const string CnstTargetAppSD = "SheetDesigner.exe";

        /// <summary>
        /// 出力対象のアプリケーション(SW)
        /// </summary>
        private const string CnstTargetAppSW = "ShtwxVPSS3iServer.exe";
        #endregion
        #region FileTypeNo
        /// <summary>
        /// 曲げプログラムのFileTypeNo
        /// </summary>
        private const string CnstBesFileTypeNo = "24060";
        #endregion

        /// <summary>
        /// Format for the part's last-write and creation timestamps that ReadSEM produces.
        /// DeletePastRecord parses the same pattern, written there as a literal, so the two must
        /// stay identical or aged records will no longer be recognised and removed.
        /// </summary>
        private const string CnstDateTimeFormat = "yyyy/MM/dd HH:mm:ss";
        #endregion Constant

        #region key

        #region BESのキー
        /// <summary>
        /// Keys from here down to CnstBesVSizeOfBendProcesses are the names of the child elements
        /// of the BES document's root. _besToEstimateCsvKey maps each one to a template item Name;
        /// an element name missing from that map is read but never reaches a row.
        /// </summary>
        private const string CnstBesBendingMahineName = "BendingMahineName";
        private const string CnstBesNumberofBendLines = "NumberofBendLines";
        private const string CnstBesNumberofVBends = "NumberofV-bends";
        private const string CnstBesNumberofRRBends = "NumberofRR-bends";
        private const string CnstBesNumberofFRBends = "NumberofFR-bends";
        private const string CnstBesNumberofHemmingBends = "NumberofHemming-bends";
        private const string CnstBesNumberofZBends = "NumberofZ-bends";
        private const string CnstBesTotalProcess = "TotalProcess";
        private const string CnstBesNumberofSetups = "NumberofSetups";
        private const string CnstBesBendLength = "BendLength";
        private const string CnstBesNumberofStages = "NumberofStages";
        private const string CnstBesSashBend = "Sash-bend";
        private const string CnstBesPunchingToolNumber = "PunchingToolNumber";
        private const string CnstBesPunchingHolderType = "PunchingHolderType";
        private const string CnstBesPunchingToolType = "PunchingToolType";
        private const string CnstBesPunchingSectionalToolLengthSize = "PunchingSectionalToolLengthSize";
        private const string CnstBesNumberofAvailablePunchingSectionalTools = "NumberofAvailablePunchingSectionalTools";
        private const string CnstBesDieToolNumber = "DieToolNumber";
        private const string CnstBesDieHolderType = "DieHolderType";
        private const string CnstBesDieToolType = "DieToolType";
        private const string CnstBesDieSectionalToolLengthSize = "DieSectionalToolLengthSize";
        private const string CnstBesNumberofAvailableDieSectionalTools = "NumberofAvailableDieSectionalTools";
        /// <summary>
        /// CnstBesNone through CnstBesReturnRotation are element names like the rest;
        /// GetEstimationCriteriaInfos lists these six together under the groupTitleMatehanInfo
        /// heading.
        /// </summary>
        private const string CnstBesNone = "None";
        private const string CnstBesRotation = "Rotation";
        private const string CnstBesTurnover = "Turnover";
        private const string CnstBesTurnoverRotation = "TurnoverRotation";
        private const string CnstBesReturn = "Return";
        private const string CnstBesReturnRotation = "ReturnRotation";
        private const string CnstBesDrABEFeasibilityReport = "Dr.ABEFeasibilityReport";
        private const string CnstBesSearchStoreBlankMaterial = "SearchStoreBlankMaterial";
        private const string CnstBesBENDCAMBendSequenceToolDecistion = "BENDCAMBendSequenceToolDecistion";
        private const string CnstBesBENDCAMLDValueDecision = "BENDCAMLDValueDecision";
        private const string CnstBesToolSetup = "ToolSetup";
        private const string CnstBesMachineSetup = "MachineSetup";
        private const string CnstBesTrialBending = "TrialBending";
        private const string CnstBesActualProcessing = "ActualProcessing";
        private const string CnstBesProcessingInspectation = "ProcessingInspectation";
        private const string CnstBesReordFinalAdjustmentoValue = "ReordFinalAdjustmentoValue";
        private const string CnstBesTotalBendingProcesstime = "TotalBendingProcesstime";
        private const string CnstBesGripper = "Gripper";
        private const string CnstBesPackageSetupName = "PackageSetupName";
        /// <summary>
        /// GetEstimationCriteriaInfos treats this element as optional and no other. Its value may
        /// hold several numbers joined by CnstVwidthSplit.
        /// </summary>
        private const string CnstBesVSizeOfBendProcesses = "VSizeOfBendProcesses";
        #endregion

        #region SEMのキー
        /// <summary>
        /// Keys from here to CnstBndVSizeProcess are item Names in the estimate template. Values
        /// reach CSV columns only by matching these Names, so renaming a constant or a template
        /// item disconnects that column.
        /// </summary>
        private const string CnstPrtUserId = "PrtUserId";
        private const string CnstPrtUserName = "PrtUserName";
        private const string CnstPrtName = "PrtName";
        private const string CnstPrtComment = "PrtComment";
        private const string CnstPrtMaterialName = "PrtMaterialName";
        private const string CnstPrtThickness = "PrtThickness";
        private const string CnstPrtDevX = "PrtDevX";
        private const string CnstPrtDevY = "PrtDevY";
        /// <summary>
        /// Prt2dBmp and Prt3dBmp are set to empty wherever this class assigns them; images are
        /// exported separately as PNG files by OutputEstimateCsv.
        /// </summary>
        private const string CnstPrt2dBmp = "Prt2dBmp";
        private const string CnstPrt3dBmp = "Prt3dBmp";
        private const string CnstPrtHoleNum = "PrtHoleNum";
        private const string CnstPrtFormingNum = "PrtFormingNum";
        private const string CnstPrtPrimitiveNum = "PrtPrimitiveNum";
        private const string CnstPrtRectArea = "PrtRectArea";
        private const string CnstPrtRectWeight = "PrtRectWeight";
        private const string CnstPrtRealArea = "PrtRealArea";
        private const string CnstPrtRealWeight = "PrtRealWeight";
        private const string CnstPrtLength = "PrtLength";
        private const string CnstBndMac = "BndMac";
        private const string CnstBlnkMac = "BlnkMac";
        private const string CnstBlnkMacSub = "BlnkMacSub";
        /// <summary>
        /// PrtNum is filled from the Quantity column in ReadSEM rather than from a file.
        /// </summary>
        private const string CnstPrtNum = "PrtNum";
        private const string CnstPrtLastWriteTime = "PrtLastWriteTime";
        private const string CnstPrtCreationTime = "PrtCreationTime";
        /// <summary>
        /// BlnkMacType carries a code, not text. GetBlankEstimateValue stores "1", "2", "3" or
        /// empty based on the program's ProcessType, and GetEstimationCriteriaInfos turns these
        /// codes back into labels.
        /// </summary>
        private const string CnstBlnkMacType = "BlnkMacType";
        private const string CnstBlnkToolNum = "BlnkToolNum";
        private const string CnstBlnkPunchNum = "BlnkPunchNum";
        private const string CnstBlnkNibblingNum = "BlnkNibblingNum";
        private const string CnstBlnkAllNum = "BlnkAllNum";
        private const string CnstBlnkPathLength = "BlnkPathLength";
        private const string CnstBlnkHoleLength = "BlnkHoleLength";
        private const string CnstBlnkForwardLength = "BlnkForwardLength";
        private const string CnstBlnkPierceLength = "BlnkPierceLength";
        private const string CnstBlnkTimeMac = "BlnkTimeMac";
        private const string CnstBlnkTimeTool = "BlnkTimeTool";
        private const string CnstBlnkTimeProc = "BlnkTimeProc";
        private const string CnstBlnkTime = "BlnkTime";
        private const string CnstBndBendNum = "BndBendNum";
        private const string CnstBndVNum = "BndVNum";
        private const string CnstBndRRNum = "BndRRNum";
        private const string CnstBndFRNum = "BndFRNum";
        private const string CnstBndHemmingNum = "BndHemmingNum";
        private const string CnstBndOffsetNum = "BndOffsetNum";
        private const string CnstBndProcessNum = "BndProcessNum";
        private const string CnstBndSetupNum = "BndSetupNum";
        private const string CnstBndBendLength = "BndBendLength";
        private const string CnstBndStageNum = "BndStageNum";
        private const string CnstBndSashFlg = "BndSashFlg";
        private const string CnstBndPncNo = "BndPncNo";
        private const string CnstBndPncMidType = "BndPncMidType";
        private const string CnstBndPncKind = "BndPncKind";
        private const string CnstBndPncDivisionSize = "BndPncDivisionSize";
        private const string CnstBndDivisionNum = "BndDivisionNum";
        private const string CnstBndDaiNo = "BndDaiNo";
        private const string CnstBndDaiMidType = "BndDaiMidType";
        private const string CnstBndDaiKind = "BndDaiKind";
        private const string CnstBndDaiDivisionSize = "BndDaiDivisionSize";
        private const string CnstBndDaiDivisionNum = "BndDaiDivisionNum";
        private const string CnstBndMetehanF = "BndMetehanF";
        private const string CnstBndMetehanR = "BndMetehanR";
        private const string CnstBndMetehanB = "BndMetehanB";
        private const string CnstBndMetehanBR = "BndMetehanBR";
        private const string CnstBndMetehanS = "BndMetehanS";
        private const string CnstBndMetehanSR = "BndMetehanSR";
        private const string CnstBndAbe = "BndAbe";
        private const string CnstBndTimeLoad = "BndTimeLoad";
        private const string CnstBndTimeCam = "BndTimeCam";
        private const string CnstBndTimeLD = "BndTimeLD";
        private const string CnstBndTimeTool = "BndTimeTool";
        private const string CnstBndTimeMac = "BndTimeMac";
        private const string CnstBndTimeTest = "BndTimeTest";
        private const string CnstBndTimeProc = "BndTimeProc";
        private const string CnstBndTimeInspection = "BndTimeInspection";
        private const string CnstBndTimeRevision = "BndTimeRevision";
        private const string CnstBndTime = "BndTime";
        private const string CnstCstBlank = "CstBlank";
        private const string CnstCstBend = "CstBend";
        private const string CnstCstMaterial = "CstMaterial";
        private const string CnstCstAll = "CstAll";
        /// <summary>
        /// PrtFolderPath and PrtProductNum are not read from the database; ReadSEM derives both
        /// from the part's element path.
        /// </summary>
        private const string CnstPrtFolderPath = "PrtFolderPath";
        private const string CnstPrtProductNum = "PrtProductNum";
        private const string CnstPrtDimX = "PrtDimX";
        private const string CnstPrtDimY = "PrtDimY";
        private const string CnstPrtDimZ = "PrtDimZ";
        private const string CnstPrtCPNum = "PrtCPNum";
        private const string CnstPrtBRNum = "PrtBRNum";
        private const string CnstPrtTPNum = "PrtTPNum";
        private const string CnstPrtDTPNum = "PrtDTPNum";
        private const string CnstPrtSPNum = "PrtSPNum";
        private const string CnstPrtSENum = "PrtSENum";
        private const string CnstPrtTRNum = "PrtTRNum";
        private const string CnstPrtAikiNum = "PrtAikiNum";
        private const string CnstPrtChkiNum = "PrtChkiNum";
        private const string CnstPrtMaterial = "PrtMaterial";
        private const string CnstPrtMaterialWeight = "PrtMaterialWeight";
        private const string CnstBlnkCostMethod = "BlnkCostMethod";
        private const string CnstBlnkUserRatio = "BlnkUserRatio";
        private const string CnstBlnkClamp = "BlnkClamp";
        private const string CnstBlnkOffset = "BlnkOffset";
        private const string CnstBlnkToolOffset = "BlnkToolOffset";
        private const string CnstBlnkParamSheetX = "BlnkParamSheetX";
        private const string CnstBlnkParamSheetY = "BlnkParamSheetY";
        private const string CnstBlnkTotal = "BlnkTotal";
        private const string CnstPrtCPKinds = "PrtCPKinds";
        private const string CnstPrtBRKinds = "PrtBRKinds";
        private const string CnstPrtTPKinds = "PrtTPKinds";
        private const string CnstPrtDTPKinds = "PrtDTPKinds";
        private const string CnstPrtSPKinds = "PrtSPKinds";
        private const string CnstPrtSEKinds = "PrtSEKinds";
        private const string CnstPrtTRKinds = "PrtTRKinds";
        private const string CnstPrtAikiKinds = "PrtAikiKinds";
        private const string CnstPrtChkiKinds = "PrtChkiKinds";
        private const string CnstBndGripper = "BndGripper";
        private const string CnstBndPackageSetupName = "BndPackageSetupName";
        /// <summary>
        /// BlnkMasterSheetX and BlnkMasterSheetY come from the sheet size attributes of the UTLX
        /// file and are among the blank values converted to inches.
        /// </summary>
        private const string CnstBlnkMasterSheetX = "BlnkMasterSheetX";
        private const string CnstBlnkMasterSheetY = "BlnkMasterSheetY";
        /// <summary>
        /// These three bend counts are taken from SEM data (MergedUnfoldBendLineCount,
        /// BendLineCount and MergedUnfoldBendProcessCount), not from BES files.
        /// </summary>
        private const string CnstPrtBendNum = "PrtBendNum";
        private const string CnstPrtBendLineCount = "PrtBendLineCount";
        private const string CnstPrtGroupBendNum = "PrtGroupBendNum";
        /// <summary>
        /// BndVSizeProcess holds several values joined by CnstVwidthSplit. GenerateEstimateInfoCSV
        /// formats each part separately, and ConvertVwidthMmToInch converts each part separately.
        /// </summary>
        private const string CnstBndVSizeProcess = "BndVSizeProcess";
        #endregion

        #region DBKey
        /// <summary>
        /// Column names read from VSDDDataReader rows in ReadSEM, GetBlankEstimateValue and
        /// GetEstimationCriteriaInfos. Some are also used as dictionary keys.
        /// CnstDbReaderMachineName and CnstMachineName hold the same text.
        /// </summary>
        private const string CnstDbReaderID = "ComponentID";
        private const string CnstDbReaderName = "Name";
        private const string CnstDbReaderComment = "Comment";
        private const string CnstDbReaderMaterialName = "MaterialName";
        private const string CnstDbReaderThickness = "Thickness";
        private const string CnstDbReaderOpenX = "OpenX";
        private const string CnstDbReaderOpenY = "OpenY";
        private const string CnstDbReaderQuantity = "Quantity";
        private const string CnstDbReaderUpdateTime = "UpdateTime";
        private const string CnstDbReaderMachineName = "MachineName";
        private const string CnstDbReaderMaterial = "Material";
        /// <summary>
        /// From CnstProgramID on, the names also serve as keys in the dictionaries that
        /// GetEstimationCriteriaInfos returns, so callers depend on these exact strings.
        /// </summary>
        private const string CnstProgramID = "ProgramID";
        private const string CnstInstanceName = "InstanceName";
        private const string CnstCategory = "Category";
        private const string CnstMachineName = "MachineName";
        private const string CnstAngle = "Angle";
        private const string CnstProgramName = "ProgramName";
        private const string CnstLayoutName = "LayoutName";
        /// <summary>
        /// HaveEstimate is "1" when estimate values were found for a part or program and "0"
        /// otherwise. ReadSEM sets it for parts and GetEstimationCriteriaInfos sets it for
        /// programs.
        /// </summary>
        private const string CnstHaveEstimate = "HaveEstimate";
        private const string CnstProcessType = "ProcessType";
        /// <summary>
        /// DataType is added to returned dictionaries only when the calling application's version
        /// passes the check in GetEstimationCriteriaInfos.
        /// </summary>
        private const string CnstDataType = "DataType";
        #endregion
        #endregion

        /// <summary>
        /// Separator inside the multi-valued BndVSizeProcess item. GenerateEstimateInfoCSV and
        /// ConvertVwidthMmToInch split on it and rejoin with it, so "1::2" stays two values inside
        /// one CSV cell.
        /// </summary>
        private const string CnstVwidthSplit = "::";

        #region Member variables
        /// <summary>
        /// CSV出力項目情報
        /// </summary>
        EstimateTemplate estimateTemplate;
        /// <summary>
        /// Set only by the two-argument constructor. When it is true, estimateTemplate has been
        /// assigned, and the delimiter, the quoting and the optional title row come from that
        /// template instead of the service settings.
        /// </summary>
        bool isUseUserTemplate;

        /// <summary>
        /// 曲げファイルから取得した値を格納するディクショナリ
        /// </summary>
        private Dictionary<string, string> _besEstimateValues;

        /// <summary>
        /// FileTypeNo values handled as blank programs. Together with CnstBesFileTypeNo they form
        /// the set that IsOutputTargetFileType accepts. OutputEstimateCsv checks membership here to
        /// decide whether the registered program is already the blank program.
        /// </summary>
        private readonly string[] CnstUtlxFileTypeNos = { "21000", "22000", "23000" };

        /// <summary>
        /// 見積り情報の設定: 有効/無効
        /// </summary>
        private bool _settingIsEnalbe;

        /// <summary>
        /// FuncData
        /// </summary>
        private FuncData _funcData;

        /// <summary>
        /// 自動削除の設定: 有効/無効
        /// </summary>
        private bool _settingAutoDelete;

        /// <summary>
        /// 自動削除設定: 何日経ったレコードを削除するか
        /// </summary>
        private int _settingDeleteDateSpan;

        /// <summary>
        /// パート見積情報のDBアクセス
        /// </summary>
        private IDbComponentEstimate dbComponentEstimate;

        /// <summary>
        /// パートのDBアクセス
        /// </summary>
        private IDbComponent dbComponent;

        /// <summary>
        /// 文書のDBアクセス
        /// </summary>
        private IDbDocument dbDocument;

        /// <summary>
        /// 見積り情報のCSV出力設定: 出力タイプ
        /// </summary>
        private vSDDServiceEstimateSetting.CsvOutputType _settingType = vSDDServiceEstimateSetting.CsvOutputType.SINGLE;

        /// <summary>
        /// 見積り情報のCSV出力設定: タイプ:単一ファイルの場合のフォルダパス
        /// </summary>
        private string _folderPathTypeF = string.Empty;

        /// <summary>
        /// 見積り情報のCSV出力設定: タイプ:単一ファイルの場合のファイル名
        /// </summary>
        private string _fileNameTypeF = string.Empty;

        /// <summary>
        /// 見積り情報のCSV出力設定: タイプ:パーツ単位の場合のフォルダパス
        /// </summary>
        private string _folderPathTypeP = string.Empty;

        /// <summary>
        /// 見積り情報のCSV出力設定: 浮動小数点データの出力形式
        /// </summary>
        private string _floatFormat = "0.00000";

        /// <summary>
        /// 見積り情報のCSV出力設定: 文字列データにダブルクォーテーションを付加
        /// </summary>
        private bool _isAddDoubleQuote = true;
        /// <summary>
        /// Separator written between items. It stays "," unless a user template supplies
        /// DelimiterValue, and the quoting rules in GenerateEstimateInfoCSV and
        /// GenerateEstimateInfoCSVTitle test values for this same string.
        /// </summary>
        private string delimiter = ",";
        /// <summary>
        /// Text placed around a value or title that contains the delimiter, on the user-template
        /// path only. It stays empty unless the template's QuotationMarksValue sets it; while
        /// empty, such values are written as they are.
        /// </summary>
        private string quateMarks = string.Empty;


        /// <summary>
        /// 2D/3DのBMPファイルを出力する: V6.8.3.0で追加
        /// </summary>
        private bool _export2D3DImage;

        /// <summary>
        /// BESの項目IDとESTIMATECSVの項目IDをマッピング
        /// </summary>
        Dictionary<string, string> _besToEstimateCsvKey = new Dictionary<string, string>()
        {
          {CnstBesBendingMahineName,CnstBndMac},
          {CnstBesNumberofBendLines,CnstBndBendNum},
          {CnstBesNumberofVBends,CnstBndVNum},
          {CnstBesNumberofRRBends,CnstBndRRNum},
          {CnstBesNumberofFRBends,CnstBndFRNum},
          {CnstBesNumberofHemmingBends,CnstBndHemmingNum},
          {CnstBesNumberofZBends,CnstBndOffsetNum},
          {CnstBesTotalProcess,CnstBndProcessNum},
          {CnstBesNumberofSetups,CnstBndSetupNum},
          {CnstBesBendLength,CnstBndBendLength},
          {CnstBesNumberofStages,CnstBndStageNum},
          {CnstBesSashBend,CnstBndSashFlg},
          {CnstBesPunchingToolNumber,CnstBndPncNo},
          {CnstBesPunchingHolderType,CnstBndPncMidType},
          {CnstBesPunchingToolType,CnstBndPncKind},
          {CnstBesPunchingSectionalToolLengthSize,CnstBndPncDivisionSize},
          {CnstBesNumberofAvailablePunchingSectionalTools,CnstBndDivisionNum},
          {CnstBesDieToolNumber,CnstBndDaiNo},
          {CnstBesDieHolderType,CnstBndDaiMidType},
          {CnstBesDieToolType,CnstBndDaiKind},
          {CnstBesDieSectionalToolLengthSize,CnstBndDaiDivisionSize},
          {CnstBesNumberofAvailableDieSectionalTools,CnstBndDaiDivisionNum},
          {CnstBesNone,CnstBndMetehanF},
          {CnstBesRotation,CnstBndMetehanR},
          {CnstBesTurnover,CnstBndMetehanB},
          {CnstBesTurnoverRotation,CnstBndMetehanBR},
          {CnstBesReturn,CnstBndMetehanS},
          {CnstBesReturnRotation,CnstBndMetehanSR},
          {CnstBesDrABEFeasibilityReport,CnstBndAbe},
          {CnstBesSearchStoreBlankMaterial,CnstBndTimeLoad},
          {CnstBesBENDCAMBendSequenceToolDecistion,CnstBndTimeCam},
          {CnstBesBENDCAMLDValueDecision,CnstBndTimeLD},
          {CnstBesToolSetup,CnstBndTimeTool},
          {CnstBesMachineSetup,CnstBndTimeMac},
          {CnstBesTrialBending,CnstBndTimeTest},
          {CnstBesActualProcessing,CnstBndTimeProc},
          {CnstBesProcessingInspectation,CnstBndTimeInspection},
          {CnstBesReordFinalAdjustmentoValue,CnstBndTimeRevision},
          {CnstBesTotalBendingProcesstime,CnstBndTime},
          {CnstBesGripper,CnstBndGripper},
          {CnstBesPackageSetupName,CnstBndPackageSetupName},
          {CnstBesVSizeOfBendProcesses,CnstBndVSizeProcess},
        };
        #endregion

        /// <summary>
        /// SEMファイルから取得した値を格納するディクショナリ
        /// </summary>
        Dictionary<string, string> _semEstimateValues = new Dictionary<string, string>()
        {
          { CnstPrtName,string.Empty},
          { CnstPrtComment,string.Empty},
          { CnstPrtMaterialName,string.Empty},
          { CnstPrtThickness,string.Empty},
          { CnstPrtDevX,string.Empty},
          { CnstPrtDevY,string.Empty},
          { CnstPrtNum,string.Empty},
          { CnstPrtLastWriteTime,string.Empty},
          { CnstPrtCreationTime,string.Empty},
          { CnstPrtFolderPath,string.Empty},
          { CnstPrtProductNum,string.Empty},
          { CnstPrtMaterial,string.Empty},
          { CnstPrtUserId,"1"},
          { CnstPrtUserName,"user"},
          { CnstPrt2dBmp,string.Empty},
          { CnstPrt3dBmp,string.Empty},
          { CnstPrtHoleNum,"0"},
          { CnstPrtFormingNum,"0"},
          { CnstPrtPrimitiveNum,"0"},
          { CnstPrtRectArea,"0"},
          { CnstPrtRectWeight,"0"},
          { CnstPrtRealArea,"0"},
          { CnstPrtRealWeight,"0"},
          { CnstPrtLength,"0"},
          { CnstPrtDimX,"0"},
          { CnstPrtDimY,"0"},
          { CnstPrtDimZ,"0"},
          { CnstPrtCPNum,"0"},
          { CnstPrtBRNum,"0"},
          { CnstPrtTPNum,"0"},
          { CnstPrtDTPNum,"0"},
          { CnstPrtSPNum,"0"},
          { CnstPrtSENum,"0"},
          { CnstPrtTRNum,"0"},
          { CnstPrtAikiNum,"0"},
          { CnstPrtChkiNum,"0"},
          { CnstPrtMaterialWeight,"0"},
          { CnstPrtCPKinds,"0"},
          { CnstPrtBRKinds,"0"},
          { CnstPrtTPKinds,"0"},
          { CnstPrtDTPKinds,"0"},
          { CnstPrtSPKinds,"0"},
          { CnstPrtSEKinds,"0"},
          { CnstPrtTRKinds,"0"},
          { CnstPrtAikiKinds,"0"},
          { CnstPrtChkiKinds,"0"},
          { CnstPrtBendNum,"0"},
          { CnstPrtGroupBendNum,"0"},
          { CnstPrtBendLineCount,"0"},
        };

        /// <summary>
        /// DataBaseから見積CSVのデータを一活して取得する際に、
        /// 見積CSVの各行を格納するリスト
        /// </summary>
        List<VsddViewerEstimateDetail> _vsddViewerEstimateDetailList = new List<VsddViewerEstimateDetail>();

        /// <summary>
        /// 見積CSV出力クラス
        /// </summary>
        /// <remarks>書き出し先は前に見積CSV出力クラスで指定した設定にて行う</remarks>
        /// <param name="funcData">FuncData</param>
        internal ComEstimateCsv(FuncData funcData)
        {
            // Reads the service estimate settings once into fields, so setting changes apply only
            // to instances created afterwards. The three DB accessors and the master template are
            // also obtained here. The master template's CsvItemList becomes the working item list
            // that rows are copied from.
            logger.Info("START");
            _funcData = funcData;
            vSDDSystem vSDDSystem = new vSDDSystem();
            vSDDServiceEstimateSetting servicenEstimateSetting = vSDDSystem.LoadServiceEstimateSetting();
            this._settingIsEnalbe = servicenEstimateSetting.VsddViewerEstimateCsvEnable;
            this._settingType = servicenEstimateSetting.VsddViewerEstimateCsvOutputType;
            this._folderPathTypeF = servicenEstimateSetting.VsddViewerEstimateCsvTypeFileFolderPath;
            this._fileNameTypeF = servicenEstimateSetting.VsddViewerEstimateCsvTypeFileFileName;
            this._folderPathTypeP = servicenEstimateSetting.VsddViewerEstimateCsvTypePartFolderPath;
            // _floatFormat is passed to float.ToString and double.ToString as a custom numeric
            // format, so it decides how many decimal places numeric CSV cells get.
            this._floatFormat = servicenEstimateSetting.VsddViewerEstimateCsvFloatFormat;
            // _isAddDoubleQuote matters only without a user template; with one, quoting follows
            // the template's quotation marks instead.
            this._isAddDoubleQuote = servicenEstimateSetting.VsddViewerEstimateCsvAddDoublQuate;
            // _export2D3DImage turns on the PNG export that OutputEstimateCsv performs beside each
            // CSV output.
            this._export2D3DImage = servicenEstimateSetting.VsddViewerExport2D3DImage;

            // The accessors are fetched here. GetOutputCsvComponentId, ReadSEM and
            // GetSEMFilePathFromElementPathList fetch them again if they are null, for instances
            // where they were never set.
            this.dbDocument = this._funcData.DBManager.GetServerHandlingDocument();
            this.dbComponentEstimate = this._funcData.DBManager.GetServerHandlingComponentEstimate();
            this.dbComponent = this._funcData.DBManager.GetServerHandlingComponent();

            // Later value writes go into the items of this list. OutputEstimateCsv and
            // GenerateEstimateInfoList therefore copy the items before filling rows, so one part's
            // values are not kept for the next.
            this._vsddViewerEstimateDetailList = this.LoadMasterTemplate().CsvItemList;

            // Must run after the list is loaded, because it writes the chosen user name into that
            // list's PrtUserName item.
            SetOutputUserName(servicenEstimateSetting, funcData.UserName);

            this._settingAutoDelete = servicenEstimateSetting.VsddViewerEstimateCsvAutoRemoveEnable;
            // The auto-delete flag and day span are read later by DeletePastFile on the writer
            // thread.
            this._settingDeleteDateSpan = servicenEstimateSetting.VsddViewerEstimateCsvAutoRemoveDays;
        }

        /// <summary>
        /// Leaves every setting at its field default and all accessors null; nothing here reads
        /// settings or templates.
        /// </summary>
        private ComEstimateCsv()
        {
        }

        /// <summary>
        /// 見積CSV出力クラス(ユーザーテンプレートの使用有無込み)
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="isUseUserTemplate">ユーザーテンプレートを使用するか</param>
        internal ComEstimateCsv(FuncData funcData, bool isUseUserTemplate) : this(funcData)
        {
            // Runs after the one-argument constructor, so the master list already holds the user
            // name chosen by SetOutputUserName. That name is captured first because the list is
            // about to be replaced by the user template's items.
            if (isUseUserTemplate == true)
            {
                //ユーザーテンプレートへ出力するユーザー名をマスタから取得
                string userName = string.Empty;
                // Matches PrtUserName ignoring case. The value is kept only if the master list has
                // such an item.
                VsddViewerEstimateDetail detailMaster = this._vsddViewerEstimateDetailList.Find(x => string.Compare(x.Name, ComEstimateCsv.CnstPrtUserName, true) == 0);
                if (detailMaster != null)
                {
                    userName = detailMaster.Value;
                }

                this.isUseUserTemplate = isUseUserTemplate;
                this._vsddViewerEstimateDetailList = null;
                // LoadValidTemplate returns the template whose name matches the configured valid
                // name, or else the master template. estimateTemplate therefore receives one of
                // those two.
                estimateTemplate = this.LoadValidTemplate();
                this._vsddViewerEstimateDetailList = estimateTemplate.CsvItemList;
                // From here on, the user template supplies the separator and quote text used by
                // GenerateEstimateInfoCSV, GenerateEstimateInfoCSVTitle and DeletePastRecord.
                delimiter = estimateTemplate.DelimiterValue;
                quateMarks = estimateTemplate.QuotationMarksValue;

                //ユーザーテンプレートへ出力するユーザー名を設定
                VsddViewerEstimateDetail detailUserTemplate = this._vsddViewerEstimateDetailList.Find(x => string.Compare(x.Name, ComEstimateCsv.CnstPrtUserName, true) == 0);
                // The captured name is copied only when the user template has a PrtUserName item
                // and the name is non-empty. Otherwise the user template keeps its own value for
                // that item.
                if (detailUserTemplate != null && !string.IsNullOrEmpty(userName))
                {
                    detailUserTemplate.Value = userName;
                }
            }
        }

        /// <summary>
        /// マスターテンプレート情報を取得する
        /// </summary>
        /// <returns></returns>
        private EstimateTemplate LoadMasterTemplate()
        {
            // A new EstimateManageModel is created on every call, and the master template is
            // whatever its EstimateMasterTemplate property returns.
            EstimateManageModel estimateManageModel = new EstimateManageModel();
            return estimateManageModel.EstimateMasterTemplate;
        }

        /// <summary>
        /// 見積情報定義データを取得する
        /// </summary>
        /// <returns></returns>
        private EstimateTemplate LoadValidTemplate()
        {
            // Loads the estimate format with argument true and returns the first template whose
            // Name equals ValidTemplateName, ignoring case. With no match, the master template is
            // returned.
            EstimateManageModel model = new EstimateManageModel();
            EstimateFormat ef = model.LoadEstimateFormat(true);
            string validTemplateName = ef.ValidTemplateName;
            foreach (EstimateTemplate et in ef.EstimateTemplateList)
            {
                if (string.Compare(et.Name, validTemplateName, true) == 0)
                {
                    return et;
                }
            }
            return this.LoadMasterTemplate();
        }

        /// <summary>
        /// 見積情報出力対象であるか判定 
        /// </summary>
        /// <param name="applicationName">申請アプリケーション名</param>
        /// <param name="fileTypeNo">登録文書のFileTypeNo</param>
        /// <param name="programId">登録文書のID</param>
        /// <param name="fileName">登録文書のファイル名</param>
        /// <param name="componentId">登録プログラムのパートID(本メソッドの戻り値)</param>
        /// <returns>見積情報の出力可否</returns>
        internal bool IsOutputEstimateCsv(string applicationName, string fileTypeNo, string programId, string fileName, ref string componentId)
        {
            // Runs three checks in order and stops at the first failure: the file extension, the
            // FileTypeNo, then whether a part id can be resolved from the program. componentId is
            // written only in the third step, so after an early false it keeps the value the
            // caller passed in. applicationName is not examined here; OutputEstimateCsv checks it
            // separately through IsOutputTargetCommonCheck.
            logger.Debug("START");

            #region 見積情報出力対象のファイル名かどうか
            // The extension must be .BES or .UTLX, ignoring case.
            if (!IsOutputTargetFileName(fileName))
            {
                logger.Info("EstimateCSV is not output."
                    + "Registration document is not BES(24060).");
                return false;
            }
            #endregion

            #region 見積情報出力対象のファイル形式かどうか
            // The FileTypeNo check is separate from the extension check, so both must pass for a
            // program to qualify.
            if (!IsOutputTargetFileType(fileTypeNo))
            {
                logger.Info("EstimateCSV is not output."
                    + "Registration document is not FileTypeNo." + fileTypeNo);
                return false;
            }
            #endregion

            #region パートIDの取得
            // A null or empty id from GetOutputCsvComponentId ends the check with false. That
            // result covers both an SDD part of another type and a same-named part that already
            // exists.
            componentId = this.GetOutputCsvComponentId(programId);
            if (string.IsNullOrEmpty(componentId))
            {
                logger.Info("EstimateCSV is not output."
                    + "Registered already with part and machine name of the same name.");
                return false;
            }
            #endregion

            logger.Info("EstimateCSV is output target.");
            logger.Debug("END");
            return true;
        }

        /// <summary>
        /// 見積情報の元になるパートIDを取得 
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>パートID</returns>
        private string GetOutputCsvComponentId(string programId)
        {
            // Finds which part id the estimate row should describe. The accessor is fetched lazily
            // in case it was not set at construction.
            if (dbComponentEstimate == null)
            {
                dbComponentEstimate = this._funcData.DBManager.GetServerHandlingComponentEstimate();
            }
            Hashtable htParam = new Hashtable();
            htParam.Clear();
            // The parameter table is keyed by the parameter name that both accessor calls below
            // expect.
            htParam.Add("@ProgramId", programId);        //プログラムID

            // A non-empty SEM part id linked to the program is returned as it is; the search below
            // runs only when there is no such id.
            string semComponentId = dbComponentEstimate.GetSemComponentIdByProgramId(htParam);

            if (string.IsNullOrEmpty(semComponentId))
            {
                // Falls back to the SDD part linked to the program. The cast and the four key
                // lookups expect the accessor to return a Dictionary that contains ComponentID,
                // Name, Type and MachineName.
                Dictionary<string, string> sddComponentInfo = (Dictionary<string, string>)dbComponentEstimate.GetSddComponentInfoByProgramId(htParam);
                string componentId = sddComponentInfo[CnstDbReaderID];
                string partName = sddComponentInfo[CnstDbReaderName];
                string dataType = sddComponentInfo["Type"];
                string machineName = sddComponentInfo["MachineName"];

                // Builds an AND search over all subfolders for parts with the same name, the
                // mapped type and the same machine name.
                PISearchConditionRoot pISearchConditionRoot = new PISearchConditionRoot();
                pISearchConditionRoot.IncludesSubFolders = true;

                // つなぐAND
                PIAndCondition andOperator = new PIAndCondition();
                pISearchConditionRoot.Conditions.Add(andOperator);

                // パート名
                PIComponentNameCondition searchPartName = new PIComponentNameCondition();
                searchPartName.Value = partName;
                andOperator.Conditions.Add(searchPartName);

                // タイプ
                PIComponentTypeCondition componentType = new PIComponentTypeCondition();
                // SDD parts are searched as SEM and SDD-B parts as SM. Any other type returns
                // semComponentId, which is null or empty at this point, so nothing is output.
                if (string.Compare(dataType, "SDD", true) == 0)
                {
                    componentType.Value = "SEM";
                }
                else if (string.Compare(dataType, "SDD-B", true) == 0)
                {
                    componentType.Value = "SM";
                }
                else
                {
                    return semComponentId;
                }

                andOperator.Conditions.Add(componentType);

                // 機械名
                PIMachineNameCondition searchMachineName = new PIMachineNameCondition();
                searchMachineName.Value = machineName;
                andOperator.Conditions.Add(searchMachineName);


                // Runs the search with a null CommandContext; the result is the list of matching
                // ids.
                FuncPISearch funcPISearch = new FuncPISearch(this._funcData);
                CommandContext context = null;
                List<string> resultDictionaryList = funcPISearch.PISearch(context, pISearchConditionRoot);
                // The SDD part's own id becomes the result only when no same-named part of that
                // type and machine exists. If one exists, the empty id is returned and
                // IsOutputEstimateCsv rejects the program.
                if (resultDictionaryList.Count == 0)
                {
                    semComponentId = componentId;
                }
            }

            return semComponentId;
        }

        /// <summary>
        /// パーツ見積情報CSV出力処理（パーツ情報管理用）
        /// </summary>
        /// <param name="programId">登録文書のID</param>
        /// <param name="fileName">登録文書のファイル名</param>
        /// <param name="fileTypeNo">登録文書のファイルタイプ</param>
        /// <param name="applicationName">申請アプリケーション名</param>
        /// <param name="componentIds">パートIDのリスト</param>
        /// <returns>成否</returns>
        internal bool OutputEstimateCsv(string programId, string fileName, string fileTypeNo, string applicationName, List<string> componentIds)
        {
            // Prepares one CSV line per target part and queues the lines for writing on a separate
            // thread. Targets come from componentIds when that list is given; each id must refer
            // to a SEM, SM or MOL element. Without the list, the single target is resolved from
            // the program through IsOutputEstimateCsv. The method returns false only when the
            // common check fails or an exception escapes preparation; it does not report whether
            // the background write later succeeds.
            logger.Debug("START");

            List<string> outputList = new List<string>();
            List<OutputCsvInfo> outputList2 = new List<OutputCsvInfo>();
            List<VsddViewerEstimateDetail> vsddViewerEstimateDetailListSrc = new List<VsddViewerEstimateDetail>();
            // Snapshot of the working item list, taken before any part is processed. Each loop
            // iteration rebuilds _vsddViewerEstimateDetailList from new copies of these items, so
            // values written for one part do not carry over to the next.
            vsddViewerEstimateDetailListSrc.AddRange(this._vsddViewerEstimateDetailList.Select(i => new VsddViewerEstimateDetail
            {
                Number = i.Number,
                NumberCsv = i.NumberCsv,
                Name = i.Name,
                Title = i.Title,
                Type = i.Type,
                Value = i.Value,
                IsFixed = i.IsFixed,
                IsFloat = i.IsFloat
            }));

            bool ret = true;

            try
            {
                #region 処理対象OKチェック
                // The application, the enabled setting and the output folder are checked before
                // any part lookup, so a disabled setting or a missing folder costs no database
                // work.
                if (!this.IsOutputTargetCommonCheck(applicationName))
                {
                    // 見積CSV出力処理実行エラー
                    this.OutputEstimateResultLog(false, "CommonCheck", programId, fileName, fileTypeNo, applicationName, string.Empty);
                    return false;
                }

                // With an explicit id list, the program checks of IsOutputEstimateCsv are skipped
                // and each id is filtered only by its element type.
                if (componentIds != null)
                {
                    #region パートへの登録か

                    foreach (string componentId in componentIds)
                    {
                        // Null or empty ids are skipped without a log entry.
                        if (string.IsNullOrEmpty(componentId))
                        {
                            continue;
                        }
                        string elementPath = this.dbComponent.FindComponentPath(componentId);
                        string eleType = string.Empty;
                        // Only the SEM, SM and MOL element types, compared ignoring case, are
                        // queued. Any other type is logged as a PartCheck failure and skipped, and
                        // the remaining ids are still processed.
                        eleType = vSDDPath.GetElementType(elementPath);
                        // パートへの登録でない場合は終了
                        // SDD-Bでも出力 => SM
                        if (string.Compare("SEM", eleType, true) == 0 || string.Compare("SM", eleType, true) == 0 || string.Compare("MOL", eleType, true) == 0)
                        {
                            // Ids are queued in input order. That order decides which part counts
                            // as first when the single-file title row is considered.
                            outputList.Add(componentId);
                        }
                        else
                        {
                            // 見積CSV出力処理実行エラー
                            this.OutputEstimateResultLog(false, "PartCheck", programId, fileName, fileTypeNo, applicationName, componentId);
                            continue;
                        }
                    }
                    #endregion
                }
                else
                {
                    // Without an id list at most one part is produced: the id that
                    // IsOutputEstimateCsv resolves from the program.
                    string componentId = null;
                    #region 見積情報出力対象か
                    // A false result is logged but does not return. In the failing cases
                    // componentId stays null or empty, so the check below adds nothing.
                    if (!this.IsOutputEstimateCsv(applicationName, fileTypeNo, programId, fileName,
                                                ref componentId))
                    {
                        // 見積CSV出力処理実行エラー
                        this.OutputEstimateResultLog(false, "ProgramCheck", programId, fileName, fileTypeNo, applicationName, string.Empty);
                    }
                    #endregion 見積情報出力対象か

                    if (!string.IsNullOrEmpty(componentId))
                    {
                        outputList.Add(componentId);
                    }
                }
                #endregion 処理対象OKチェック


                string strFileTmpName = null;
                string somTmpSubFolder = null;
                string titleRow = null;
                // Each queued part becomes one OutputCsvInfo. An exception for any part escapes to
                // the outer catch, which ends preparation, so no line is written for any part.
                foreach (string componentId in outputList)
                {
                    try
                    {
                        // チェック後にテンプレートをリストア
                        this._vsddViewerEstimateDetailList = new List<VsddViewerEstimateDetail>();
                        this._vsddViewerEstimateDetailList.AddRange(vsddViewerEstimateDetailListSrc.Select(i => new VsddViewerEstimateDetail
                        {
                            Number = i.Number,
                            NumberCsv = i.NumberCsv,
                            Name = i.Name,
                            Title = i.Title,
                            Type = i.Type,
                            Value = i.Value,
                            IsFixed = i.IsFixed,
                            IsFloat = i.IsFloat
                        }));

                        #region リアルID取得
                        string realComponentId = Component.GetRealId(componentId);
                        #endregion リアルID取得

                        #region プログラムID取得
                        // Both program ids start as the registered program. For a BES registration
                        // the blank id is replaced by GetLastBlankProgram. For a file type in
                        // CnstUtlxFileTypeNos the bend id is replaced by GetLastBendProgram. Any
                        // other type replaces both.
                        string bendProgramId = programId;
                        string blankProgramId = programId;

                        // 拡張子で板取りか曲げかを判定
                        if (!CnstUtlxFileTypeNos.Contains(fileTypeNo))
                        {
                            // 「.UTLX」以外の場合パーツの最新ブランクプログラムを取得する
                            blankProgramId = this.GetLastBlankProgram(componentId);
                        }

                        // 拡張子で板取りか曲げかを判定
                        if (string.Compare(ComEstimateCsv.CnstBesFileTypeNo, fileTypeNo, true) != 0)
                        {
                            // 「.BES」以外の場合パーツの最新曲げプログラムを取得する
                            bendProgramId = this.GetLastBendProgram(componentId);
                        }
                        #endregion プログラムID取得

                        // SEMファイルパス取得
                        string semPartsElementPath = this.dbComponent.FindComponentPath(componentId);
                        // The full path joins this machine's name, the service name and the
                        // element path; together with componentId it forms the entity key that
                        // GetEstimateInfoList reads.
                        string semPartsElementFullPath = vSDDPath.GetFullPath(Environment.MachineName, Service.SERVICE_NAME, semPartsElementPath);
                        IEntityKey entityKey = new EntityKey(componentId, semPartsElementFullPath);

                        // A single entry with one bend id and one blank id makes
                        // GenerateEstimateInfoList yield exactly one row for this part, which is
                        // why First() is used below.
                        List<EntityKeyAndProgramID> entityKeyAndIDList = new List<EntityKeyAndProgramID>();
                        EntityKeyAndProgramID entityKeyAndID = new EntityKeyAndProgramID();

                        entityKeyAndID.Key = entityKey;
                        // A null program id (no program found) is still added. GetEstimateInfoList
                        // and GenerateEstimateInfoList skip null ids, so the row then carries only
                        // the values from the other sources.
                        entityKeyAndID.BendProgramID.Add(bendProgramId);
                        entityKeyAndID.BlankProgramID.Add(blankProgramId);
                        entityKeyAndIDList.Add(entityKeyAndID);

                        //パートから出力する値の取得
                        List<List<VsddViewerEstimateDetail>> multiEstimateInfo = GetEstimateInfoList(entityKeyAndIDList);

                        //パートから各項目の情報を取得(インチ変換あり)
                        if (this.IsOutPutInch())
                        {
                            // Conversion happens before formatting because GenerateEstimateInfoCSV
                            // applies the float format to whatever numbers the items hold at that
                            // point.
                            ConvertEstimationCsvToInches(multiEstimateInfo.First());
                        }

                        //ファイルに出力するために、各種パラメータを設定
                        OutputCsvInfo oci = new OutputCsvInfo();
                        // SINGLE appends every part to one configured file. PER_PART writes one
                        // file per part and overwrites it. Any other output type leaves outputPath
                        // empty.
                        switch (this._settingType)
                        {
                            case vSDDServiceEstimateSetting.CsvOutputType.SINGLE:
                                oci.isAppend = true;
                                oci.outputPath = Path.Combine(this._folderPathTypeF, this._fileNameTypeF);
                                break;

                            case vSDDServiceEstimateSetting.CsvOutputType.PER_PART:
                                oci.isAppend = false;
                                // Takes the last backslash segment of the element path, drops its
                                // extension and adds .CSV. An element path ending in \Bracket.sem
                                // gives Bracket.CSV inside the per-part folder.
                                string csvFileName = Path.GetFileNameWithoutExtension(semPartsElementPath.Substring(semPartsElementPath.LastIndexOf('\\') + 1)) + ".CSV";
                                oci.outputPath = Path.Combine(this._folderPathTypeP, csvFileName);
                                break;

                            default:
                                break;
                        }

                        //出力文字列を見積情報から生成する
                        oci.outputCsvString = GenerateEstimateInfoCSV(multiEstimateInfo.First());
                        // A title row is added only on the user-template path and only when that
                        // template asks for one. It is built once from the working list and reused
                        // for later parts.
                        if (this.isUseUserTemplate && estimateTemplate.IsDisplayTitleRow)
                        {
                            //ヘッダ行を生成する
                            if (titleRow == null)
                            {
                                titleRow = GenerateEstimateInfoCSVTitle(this._vsddViewerEstimateDetailList);
                            }

                            //見積情報CSVに生成したヘッダを書き込む
                            if (!oci.isAppend)
                            {
                                // パート単位
                                oci.outputCsvString = oci.outputCsvString.Insert(0, titleRow);
                            }
                            else if (!File.Exists(oci.outputPath))
                            {
                                // 単一(初回)
                                if (componentId.Equals(outputList.First()))
                                {
                                    oci.outputCsvString = oci.outputCsvString.Insert(0, titleRow);
                                }
                            }
                        }

                        #region v6.8.3.0 add Parts image of 2D and 3D export.
                        // Image export is optional and isolated: the inner catch logs any failure,
                        // and the CSV line is still queued.
                        if (this._export2D3DImage == true)
                        {
                            try
                            {
                                // The part's documents are scanned for the two type codes below.
                                // Each match is fetched to a PNG beside the CSV output, named
                                // after the element path without its extension plus _3D or _2D.
                                List<Dictionary<string, object>> documents = this.dbDocument.GetDocuments(componentId);
                                string typeBmp3d = "10000";
                                string typeBmp2d = "10001";

                                VaultOperator lVaultOperator = new VaultOperator(this._funcData);

                                // 保存先ファイルパス
                                string outFile = Path.GetFileNameWithoutExtension(semPartsElementPath);
                                // The images go into the folder of oci.outputPath: the single-file
                                // folder for SINGLE, the per-part folder for PER_PART.
                                string saveFilepath = Path.Combine(Path.GetDirectoryName(oci.outputPath), outFile);
                                string outFilePath3d = saveFilepath + "_3D.png";
                                string outFilePath2d = saveFilepath + "_2D.png";
                                // Existing images are deleted first, so a part whose image
                                // document is gone does not keep a stale image next to its new
                                // line.
                                if (File.Exists(outFilePath3d))
                                {
                                    File.Delete(outFilePath3d);
                                }
                                if (File.Exists(outFilePath2d))
                                {
                                    File.Delete(outFilePath2d);
                                }

                                foreach (Dictionary<string, object> doc in documents)
                                {
                                    if (typeBmp3d.Equals(doc["Type"]))
                                    {
                                        // GetFile receives the element path, the document's Name
                                        // and Type, and the target path; the string.Format call
                                        // passes the path through unchanged.
                                        lVaultOperator.GetFile(semPartsElementPath, doc[ComEstimateCsv.CnstDbReaderName] as string, doc["Type"] as string,
                                            string.Format("{0}", outFilePath3d));
                                    }
                                    if (typeBmp2d.Equals(doc["Type"]))
                                    {
                                        lVaultOperator.GetFile(semPartsElementPath, doc[ComEstimateCsv.CnstDbReaderName] as string, doc["Type"] as string,
                                            string.Format("{0}", outFilePath2d));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Parts image export failed.");
                                logger.Error(ex.ToString());
                            }
                        }
                        #endregion

                        outputList2.Add(oci);
                    }
                    finally
                    {
                        // 一時ファイルを削除する
                        if (File.Exists(strFileTmpName))
                        {
                            File.Delete(strFileTmpName);
                            logger.DebugFormat("Path.GetTempFileName 201 END value = {0}", strFileTmpName);
                        }
                        if (File.Exists(somTmpSubFolder))
                        {
                            File.Delete(somTmpSubFolder);
                            logger.DebugFormat("Path.GetTempFileName 202 END value = {0}", somTmpSubFolder);
                        }
                    }

                }
                #region 見積り情報をCSVファイルに出力する
                // Nothing is started when no lines were prepared. Otherwise the list is passed
                // wrapped in an object array, which matches the unwrapping in
                // ComEstimateCsv_OutputEstimateCsv.
                if (outputList2.Count != 0)
                {
                    object[] objs = new object[] { outputList2 };
                    Thread t = new Thread(
                        new ParameterizedThreadStart(
                        ComEstimateCsv_OutputEstimateCsv));
                    // The thread is not joined, so this method returns before the files are
                    // written. A new Thread is a foreground thread by default, so the process
                    // keeps running until the write has finished.
                    t.Start(objs);

                    ret = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception from any part ends the whole preparation here; it is logged and
                // reported as false.
                logger.Error("EstimateCSV output failed.");
                logger.Error(ex.ToString());
                ret = false;
            }

            logger.Debug("END");
            return ret;
        }

        /// <summary>
        /// 見積CSV出力処理実行結果ログ出力処理
        /// </summary>
        /// <param name="result">対象判定結果</param>
        /// <param name="category">チェック種別</param>
        /// <param name="programId">登録文書のID</param>
        /// <param name="fileName">登録文書のファイル名</param>
        /// <param name="fileTypeNo">登録文書のファイルタイプ</param>
        /// <param name="applicationName">申請アプリケーション名</param>
        /// <param name="componentId">パートID</param>
        private void OutputEstimateResultLog(bool result, string category, string programId, string fileName,
                                     string fileTypeNo, string applicationName, string componentId)
        {
            // Writes a framed block of Debug lines about the request; the check-category line
            // appears only when result is false, which is what every caller in this class passes.
            logger.Debug("*******************************" + result.ToString() + "**********************");
            if (result == false)
            {
                logger.Debug("OutputEstimateResultLog - CheckMethod    :" + category);
            }
            logger.Debug("OutputEstimateResultLog - ProgramID      :" + programId);
            logger.Debug("OutputEstimateResultLog - FileName       :" + fileName);
            logger.Debug("OutputEstimateResultLog - FileTypeNo     :" + fileTypeNo);
            logger.Debug("OutputEstimateResultLog - ApplicationName:" + applicationName);
            logger.Debug("OutputEstimateResultLog - ComponentID    :" + componentId);
            logger.Debug("*****************************************************************************");
        }

        /// <summary>
        /// 曲げファイルの読み込み
        /// </summary>
        /// <param name="documentFilePath">BESファイルパス</param>
        private void ReadBes(string documentFilePath)
        {
            // Clears _besEstimateValues first, so a null, empty or missing path leaves it null;
            // GetEstimationCriteriaInfos reads null as "no bend estimate".
            this._besEstimateValues = null;
            if (string.IsNullOrEmpty(documentFilePath))
            {
                return;
            }

            if (!File.Exists(documentFilePath))
            {
                return;
            }

            this._besEstimateValues = new Dictionary<string, string>();

            logger.Debug("START");

            XmlDocument xmlDoc = new XmlDocument();
            // XmlDocument.Load throws on an unreadable or malformed file; nothing here catches
            // that, so the caller's exception handling applies.
            xmlDoc.Load(documentFilePath);

            // Each direct child element of the root becomes one entry keyed by its element name.
            // When an element name repeats, the last value read is kept.
            foreach (XmlElement element in xmlDoc.DocumentElement)
            {
                string strKey = element.Name;
                // InnerText joins all text below the element, so any nested markup is flattened
                // into one value.
                string strValue = element.InnerText;
                this._besEstimateValues[strKey] = strValue;
            }

            // Also copies the mapped values into the working template list, so ReadBes changes
            // that shared list as a side effect.
            this.SetBesToEstimateCsv(this._besEstimateValues);
            logger.Debug("END");
        }

        /// <summary>
        /// 曲げの値を見積り情報のリストに格納する
        /// </summary>
        /// <param name="besEstimateValues">曲げ情報</param>
        private void SetBesToEstimateCsv(Dictionary<string, string> besEstimateValues)
        {
            // For each BES entry whose key appears in _besToEstimateCsvKey, writes the value into
            // the first working-list item that is not IsFixed and whose Name equals the mapped
            // key, ignoring case. A NumberofV-bends value of 4 lands in the BndVNum item, and keys
            // outside the map change nothing.
            logger.Debug("START");
            foreach (KeyValuePair<string, string> kvp in besEstimateValues)
            {
                string outputKey = string.Empty;

                if (this._besToEstimateCsvKey.TryGetValue(kvp.Key, out outputKey))
                {
                    foreach (VsddViewerEstimateDetail detail in this._vsddViewerEstimateDetailList)
                    {
                        if (detail.Name.Equals(outputKey, StringComparison.OrdinalIgnoreCase)
                            && !detail.IsFixed)
                        {
                            detail.Value = kvp.Value;
                            break;
                        }
                    }
                }
            }
            logger.Debug("END");
        }

        /// <summary>
        /// 見積値の数値のみの値のセット（CSV出力用）
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Nullまたは空ではなく、"0"以外の場合は値そのまま戻す
        /// 該当しない場合は、"０"を戻す
        /// </returns>
        private string SetNumberEstimateValueOfOutPutCsv(string value)
        {
            // CSV form of a single value: null, empty or exactly "0" becomes "0", and anything
            // else passes through unchanged, including non-numeric text. "0.0" is not equal to "0"
            // and is returned as it is.
            if (string.IsNullOrEmpty(value) || value.Equals("0"))
            {
                return "0";
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// 見積値の数値のみの値のセット（情報表示用）
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Nullまたは空ではなく、"0"以外の場合は値そのまま戻す
        /// 該当しない場合は、"－"を表示する
        /// </returns>
        private string SetNumberEstimateValue(string value)
        {
            // Display form with the same test: a missing or zero value becomes "-" so a viewer can
            // tell it apart from a real number.
            if (string.IsNullOrEmpty(value) || value.Equals("0"))
            {
                return "-";
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// 加算処理（CSV版）
        /// 加算対象(addingTheTargets)を加算して戻す（小数許容）
        /// </summary>
        /// <param name="addingTheTargets">加算対象:文字列のリスト</param>
        /// <returns>加算結果の数値ありの文字列</returns>
        private string AdditionOfOutPutCsv(List<string> addingTheTargets)
        {
            // Sums every entry that is non-empty, not "0" and parses as a number in invariant
            // culture with NumberStyles.Number, which allows thousands separators; all other
            // entries count as zero. ["2", "", "0", "3.5", "x"] gives "5.5", and an empty list
            // gives "0".
            Double addResult = 0;
            Double temporary = -1;
            foreach (string targetValue in addingTheTargets)
            {
                // TryParse and Parse use the same style and culture, so Parse cannot fail for an
                // entry that passed TryParse.
                if (!string.IsNullOrEmpty(targetValue) && targetValue != "0" &&
                    Double.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                {
                    addResult += Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                }
                else
                {
                    addResult += 0;
                }
            }
            // Invariant formatting keeps the dot as the decimal separator whatever the server
            // culture, so later TryParse calls and the CSV reader see the same text.
            return addResult.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 加算処理（情報表示用）
        /// 加算対象(addingTheTargets)を加算して戻す（小数許容）
        /// </summary>
        /// <param name="addingTheTargets">加算対象:文字列のリスト</param>
        /// <returns>加算結果の数値ありの文字列</returns>
        private string Addition(List<string> addingTheTargets)
        {
            // Display form of the sum. It adds the same entries, but when none qualifies it
            // returns the placeholder string instead of "0". addResultValue starts at -1 as a
            // marker and is reset to 0 at the first usable entry: ["", "0"] keeps the marker and
            // returns the placeholder, while ["1", "2"] gives "3".
            string addResult = "‐";
            Double addResultValue = -1;
            Double temporary = -1;
            bool firstCheck = true;
            foreach (string targetValue in addingTheTargets)
            {
                if (!string.IsNullOrEmpty(targetValue) && targetValue != "0" &&
                    Double.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                {

                    if (firstCheck)
                    {
                        addResultValue = 0;
                        firstCheck = false;
                    }
                    addResultValue += Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                }
            }
            if (addResultValue != -1)
            {
                addResult = addResultValue.ToString(CultureInfo.InvariantCulture);
            }
            return addResult;
        }

        /// <summary>
        /// 減算処理
        /// グループAからグループBを減算して戻す
        /// </summary>
        /// <param name="groupAList">グループA:文字列のリスト</param>
        /// <param name="groupBList">グループB:文字列のリスト</param>
        /// <returns>減算結果の数値ありの文字列</returns>
        private string Subtraction(List<string> groupAList, List<string> groupBList)
        {
            // Sums both groups with the display-form Addition, then subtracts. When both sums are
            // numeric, the difference is returned only if it is positive, otherwise an empty
            // string. When group B has no usable entry its placeholder does not parse and A's sum
            // is returned; when A has none the result is empty. A ["5", "3"] with B ["2"] gives
            // "6", and A ["2"] with B ["2"] gives "".
            string result = string.Empty;
            string convertedGroupASum = this.Addition(groupAList);
            string convertedGroupBSum = this.Addition(groupBList);
            Double temporaryA;
            Double temporaryB;

            bool isConvertA = Double.TryParse(convertedGroupASum, NumberStyles.Number, CultureInfo.InvariantCulture, out temporaryA);
            bool isConvertB = Double.TryParse(convertedGroupBSum, NumberStyles.Number, CultureInfo.InvariantCulture, out temporaryB);

            if (isConvertA & isConvertB)
            {
                double resultTemp = temporaryA - temporaryB;
                if (resultTemp > 0)
                {
                    result = resultTemp.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (isConvertA)
            {
                result = temporaryA.ToString(CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// 乗算処理（CSV版）
        /// 乗算対象(multiplicationTarget)を乗算して戻す（小数許容）
        /// </summary>
        /// <param name="multiplicationTarget">乗算対象:文字列のリスト</param>
        /// <returns>乗算結果の数値ありの文字列</returns>
        private string MultiplicationOfOutPutCsv(List<string> multiplicationTarget)
        {
            // CSV form of the product. The first usable factor seeds the product and later factors
            // multiply it, but any factor that is empty, "0" or non-numeric sets the result to 0
            // and stops the loop. ["100", "200", "2"] gives "40000", ["100", ""] gives "0", and an
            // empty list also gives "0".
            Double multipleValue = 0;
            Double temporary = -1;
            bool firstCheck = true;
            foreach (string targetValue in multiplicationTarget)
            {
                // Each factor and the result go to the debug log, which is the only trace of why a
                // weight or area came out as 0.
                logger.DebugFormat("multiple factor:{0}", targetValue);
                if (!string.IsNullOrEmpty(targetValue) && targetValue != "0" &&
                    Double.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                {

                    if (firstCheck)
                    {
                        multipleValue = Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                        firstCheck = false;
                    }
                    else
                    {
                        multipleValue *= Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    multipleValue = 0;
                    break;
                }
            }
            string multipleValueString = multipleValue.ToString(CultureInfo.InvariantCulture);
            logger.DebugFormat("multiple result:{0}", multipleValue);
            return multipleValueString;
        }

        /// <summary>
        /// 乗算処理（情報表示用）
        /// 乗算対象(multiplicationTarget)を乗算して戻す（小数許容）
        /// </summary>
        /// <param name="multiplicationTarget">乗算対象:文字列のリスト</param>
        /// <returns>乗算結果の数値ありの文字列</returns>
        private string Multiplication(List<string> multiplicationTarget)
        {
            // Display form of the product. Any unusable factor returns the placeholder at once,
            // and an empty list also returns it because temporaryValue keeps its -1 marker.
            // GetEstimateInfoFromSemFilepath also uses this form for the density factor on the CSV
            // path.
            string multipleValue = "‐";
            Double temporaryValue = -1;
            Double temporary = -1;
            bool firstCheck = true;
            foreach (string targetValue in multiplicationTarget)
            {
                logger.DebugFormat("multiple factor:{0}", targetValue);
                if (!string.IsNullOrEmpty(targetValue) && targetValue != "0" &&
                    Double.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                {

                    if (firstCheck)
                    {
                        temporaryValue = Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                        firstCheck = false;
                    }
                    else
                    {
                        temporaryValue *= Double.Parse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    return multipleValue;
                }
            }
            if (temporaryValue != -1)
            {
                multipleValue = temporaryValue.ToString(CultureInfo.InvariantCulture);
            }
            logger.DebugFormat("multiple result:{0}", temporaryValue);
            return multipleValue;
        }

        /// <summary>
        /// SEMの値を見積り情報への格納
        /// </summary>
        /// <param name="estimateValues">SEM情報</param>
        private void SetEstimateValueToEstimateInfo(Dictionary<string, string> estimateValues)
        {
            // Null input is ignored. This lets GetEstimationCriteriaInfos pass the null entry that
            // GetBlankEstimateValue stores for a program without a UTLX file.
            if (estimateValues == null)
            {
                return;
            }

            logger.Debug("START");

            // semの情報を格納する
            foreach (KeyValuePair<string, string> kvp in estimateValues)
            {
                // Writes each value into the first working-list item that is not IsFixed and whose
                // Name matches the key, ignoring case under the current culture. Keys without a
                // matching item are dropped. This changes the working list itself, so the values
                // stay there for any later reader of that list.
                foreach (VsddViewerEstimateDetail detail in this._vsddViewerEstimateDetailList)
                {
                    if (detail.Name.Equals(kvp.Key, StringComparison.CurrentCultureIgnoreCase)
                        && !detail.IsFixed)
                    {
                        detail.Value = kvp.Value;
                        break;
                    }
                }
            }
            logger.Debug("END");
        }

        /// <summary>
        /// 見積CSV出力
        /// </summary>
        /// <param name="obj">見積CSVの文字列、出力先を格納したリスト</param>
        private void ComEstimateCsv_OutputEstimateCsv(object obj)
        {
            // Runs on the thread started by OutputEstimateCsv. The argument must be an object
            // array whose first element is the List<OutputCsvInfo>.
            List<OutputCsvInfo> lstocInfo = (List<OutputCsvInfo>)((object[])obj)[0];

            logger.Debug("START");
            // Aged records are pruned before any new line is written, so lines added in this run
            // are not removed by this run's cleanup.
            this.DeletePastFile();
            foreach (var ocInfo in lstocInfo)
            {
                // Each file gets up to 10 attempts, one second apart, so that a briefly locked
                // file can still be written. After the tenth failure the line is dropped, leaving
                // only the logged errors.
                for (int cnt = 0; cnt < 10; ++cnt)
                {
                    try
                    {
                        // isAppend chooses between appending (SINGLE) and overwriting (PER_PART).
                        // WriteLine adds a line break after the text, so appended lines stay one
                        // per line.
                        using (StreamWriter sw = new StreamWriter(ocInfo.outputPath, ocInfo.isAppend, Encoding.UTF8))
                        {
                            sw.WriteLine(ocInfo.outputCsvString);
                            if (sw != null)
                            {
                                sw.Close();
                            }
                            // Leaves the retry loop after a successful write; leaving the using
                            // block also disposes the writer.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Estimate CSV Output Error. Execute the retry process.");
                        logger.Error(ex.ToString());
                        Thread.Sleep(1000);
                    }
                }
            }
            logger.Debug("END");
        }

        /// <summary>
        /// 判定内容
        /// 見積CSVファイル出力対象か判定
        /// 
        /// 見積条件情報を作成する対象のファイル形式かどうか
        /// ファイルタイプNo=24060, 21000, 22000, 23000
        /// </summary>
        /// <param name="fileTypeNo"></param>
        /// <returns>判定結果</returns>
        internal bool IsOutputTargetFileType(string fileTypeNo)
        {
            // Accepts CnstBesFileTypeNo, compared ignoring case, or any value in
            // CnstUtlxFileTypeNos, matched exactly. A null fileTypeNo throws instead of returning
            // false.
            return fileTypeNo.Equals(CnstBesFileTypeNo, StringComparison.CurrentCultureIgnoreCase) || CnstUtlxFileTypeNos.Contains(fileTypeNo);
        }

        /// <summary>
        /// 判定内容
        /// 見積条件情報を作成する申請アプリケーションかどうか
        /// SD, EPP, ABE, SW
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        internal bool IsOutputTargetApplication(string applicationName)
        {
            // True when applicationName equals one of the four CnstTargetApp constants, ignoring
            // case. A value that includes a folder path or has a different extension does not
            // match.
            if (string.Compare(ComEstimateCsv.CnstTargetAppABEPlanner, applicationName, true) == 0 ||
              string.Compare(ComEstimateCsv.CnstTargetAppPD, applicationName, true) == 0 ||
              string.Compare(ComEstimateCsv.CnstTargetAppSD, applicationName, true) == 0 ||
              string.Compare(ComEstimateCsv.CnstTargetAppSW, applicationName, true) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// CSV出力のための共通チェックメソッド
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        internal bool IsOutputTargetCommonCheck(string applicationName)
        {
            #region 申請元がSD, EPP, ABE, SWか
            // The checks run in this order; the first failure is logged at Info level and returns
            // false. All three must pass before OutputEstimateCsv looks at any part.
            if (!this.IsOutputTargetApplication(applicationName))
            {
                logger.Info("EstimateCSV is not output."
                    + "Registration request application is invalid.");
                return false;
            }
            #endregion

            #region 見積情報の設定が"有効"か
            if (this._settingIsEnalbe != true)
            {
                logger.Info("EstimateCSV is not output."
                    + "Estimate output setting is invalid.");
                return false;
            }
            #endregion

            // The folder is tested at request time. If it disappears before the background write,
            // the failure shows up only in the writer's retry loop.
            if (!this.IsExistOutputFolder())
            {
                logger.Info("EstimateCSV is not output."
                    + "Output folder is not exist.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判定内容
        /// 出力先フォルダがあるかどうか
        /// CSVの出力タイプがパート単位の場合は、親フォルダが存在しているかのみでこのメソッドを使用して判定します。
        /// </summary>
        /// <returns></returns>
        private bool IsExistOutputFolder()
        {
            // SINGLE checks the single-file folder, and every other output type checks the
            // per-part folder. Only the folder's existence is tested, not the target file or
            // whether it can be written.
            string checkPath = string.Empty;
            if (vSDDServiceEstimateSetting.CsvOutputType.SINGLE == this._settingType)
            {
                checkPath = this._folderPathTypeF;
            }
            else
            {
                checkPath = this._folderPathTypeP;
            }
            if (Directory.Exists(checkPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 見積CSVに出力するユーザー名をチェックし、ディクショナリにセットする処理
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="requsetUser"></param>
        private void SetOutputUserName(vSDDServiceEstimateSetting setting, string requsetUser)
        {
            // The setting's raw value is cast to CsvOutputUserNameSource. FIXED uses the
            // configured name and AUTHOR uses the registering user. Any other value returns early
            // and leaves the template's PrtUserName value untouched.
            vSDDServiceEstimateSetting.CsvOutputUserNameSource source = (vSDDServiceEstimateSetting.CsvOutputUserNameSource)setting.VsddViewerEstimateCsvUserNameSource;

            string user = string.Empty;
            if (source == vSDDServiceEstimateSetting.CsvOutputUserNameSource.FIXED)
            {
                //出力ユーザ名を設定から取得
                user = setting.VsddViewerEstimateCsvOutputUserName;
            }
            else if (source == vSDDServiceEstimateSetting.CsvOutputUserNameSource.AUTHOR)
            {
                //登録者のユーザ名を取得
                user = requsetUser;
            }
            else
            {
                //ユーザ名を出力しない。処理を抜ける
                return;
            }

            //ユーザ名をディクショナリに設定
            foreach (VsddViewerEstimateDetail kvp in this._vsddViewerEstimateDetailList)
            {
                // Only the first PrtUserName item, matched ignoring case, is set.
                if (string.Compare(kvp.Name, ComEstimateCsv.CnstPrtUserName, true) == 0)
                {
                    kvp.Value = user;
                    break;
                }
            }
        }

        /// <summary>
        /// 本見積CSVに出力する情報を取得する
        /// </summary>
        /// <param name="componentId">パートID</param>
        /// <returns>見積り情報</returns>
        public vSDDEstimationCriteriaInfos GetEstimationCriteriaInfos(string componentId)
        {
            // Builds grouped display data for one part: part values in PartsInfo, one dictionary
            // per bending program in BendingInfos and one per blanking program in BlankInfos. Part
            // values come from ReadSEM in display form, so missing numbers appear as placeholders
            // rather than 0. Returns null when the part's name comes back empty. Lengths and areas
            // are converted to inches when IsOutPutInch says so.
            bool checkVersion = true;
            string otherUserVersion = this._funcData.Version;
            Version compareSystemVersion = null;
            // The caller's version string from FuncData decides whether DataType entries are
            // added. A non-empty string that is not a valid version makes the Version constructor
            // throw.
            if (!string.IsNullOrEmpty(otherUserVersion))
            {
                compareSystemVersion = new Version(otherUserVersion);
            }
            //リモート呼び出しをしてきたアプリ側のVersionが2.4.0.0未満のときはDataTypeを返さない
            if (compareSystemVersion == null || compareSystemVersion < new Version("2.4.0.0"))
            {
                checkVersion = false;
            }

            vSDDEstimationCriteriaInfos vSDDEstimationCriteriaInfos = new vSDDEstimationCriteriaInfos();

            #region パート情報の取得
            string componentPath = this.dbComponent.FindComponentPath(componentId);
            string dataType = vSDDPath.GetElementType(componentPath);
            // SDD and SDD-B parts get no PartsInfo; only their program lists are filled below.
            if (string.Compare(dataType, "SDD", true) == 0 || string.Compare(dataType, "SDD-B", true) == 0)
            {
                vSDDEstimationCriteriaInfos.PartsInfo = null;
            }
            else
            {
                string realComponentId = Component.GetRealId(componentId);
                List<string> realCopmonentIDList = new List<string>() { realComponentId };
                Dictionary<string, string> idList = new Dictionary<string, string>() { { componentId, componentPath } };
                // The element path is mapped to a SEM file path, then ReadSEM runs with
                // isOutPutCsv false so the values use the display form.
                Dictionary<string, string> idAndSEMFilePath = GetSEMFilePathFromElementPathList(idList);
                Dictionary<string, Dictionary<string, string>> partsInfos = this.ReadSEM(realCopmonentIDList, idList, idAndSEMFilePath, false);
                // The returned values replace the instance's _semEstimateValues. ReadSEM copies
                // that field as the defaults for every row it builds. The values are also written
                // into the working template list.
                this._semEstimateValues = partsInfos[realComponentId];
                SetEstimateValueToEstimateInfo(this._semEstimateValues);

                // パートが不明な場合はnullを戻して終了
                if (string.IsNullOrEmpty(this._semEstimateValues[ComEstimateCsv.CnstPrtName]))
                {
                    // A part whose name came back empty is treated as unknown and returns null
                    // instead of partial data.
                    return null;
                }

                vSDDEstimationCriteriaInfos.PartsInfo = new Dictionary<string, string>();
                //パートの見積情報の取得が完了しているかどうかのフラグを取得
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstHaveEstimate, this._semEstimateValues[ComEstimateCsv.CnstHaveEstimate]);
                if (checkVersion)
                {
                    vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstDataType, dataType);
                }
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtName, this._semEstimateValues[ComEstimateCsv.CnstPrtName]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtComment, this._semEstimateValues[ComEstimateCsv.CnstPrtComment]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtMaterialName, this._semEstimateValues[ComEstimateCsv.CnstPrtMaterialName]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtThickness, this._semEstimateValues[ComEstimateCsv.CnstPrtThickness]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtDevX, this._semEstimateValues[ComEstimateCsv.CnstPrtDevX]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtDevY, this._semEstimateValues[ComEstimateCsv.CnstPrtDevY]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtHoleNum, this._semEstimateValues[ComEstimateCsv.CnstPrtHoleNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtFormingNum, this._semEstimateValues[ComEstimateCsv.CnstPrtFormingNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtPrimitiveNum, this._semEstimateValues[ComEstimateCsv.CnstPrtPrimitiveNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtRectArea, this._semEstimateValues[ComEstimateCsv.CnstPrtRectArea]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtRectWeight, this._semEstimateValues[ComEstimateCsv.CnstPrtRectWeight]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtRealArea, this._semEstimateValues[ComEstimateCsv.CnstPrtRealArea]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtRealWeight, this._semEstimateValues[ComEstimateCsv.CnstPrtRealWeight]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtLength, this._semEstimateValues[ComEstimateCsv.CnstPrtLength]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtNum, this._semEstimateValues[ComEstimateCsv.CnstPrtNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtLastWriteTime, this._semEstimateValues[ComEstimateCsv.CnstPrtLastWriteTime]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtCreationTime, this._semEstimateValues[ComEstimateCsv.CnstPrtCreationTime]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtFolderPath, this._semEstimateValues[ComEstimateCsv.CnstPrtFolderPath]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtProductNum, this._semEstimateValues[ComEstimateCsv.CnstPrtProductNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtDimX, this._semEstimateValues[ComEstimateCsv.CnstPrtDimX]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtDimY, this._semEstimateValues[ComEstimateCsv.CnstPrtDimY]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtDimZ, this._semEstimateValues[ComEstimateCsv.CnstPrtDimZ]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtCPNum, this._semEstimateValues[ComEstimateCsv.CnstPrtCPNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtBRNum, this._semEstimateValues[ComEstimateCsv.CnstPrtBRNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtTPNum, this._semEstimateValues[ComEstimateCsv.CnstPrtTPNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtSPNum, this._semEstimateValues[ComEstimateCsv.CnstPrtSPNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtSENum, this._semEstimateValues[ComEstimateCsv.CnstPrtSENum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtChkiNum, this._semEstimateValues[ComEstimateCsv.CnstPrtChkiNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtMaterial, this._semEstimateValues[ComEstimateCsv.CnstPrtMaterial]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtMaterialWeight, this._semEstimateValues[ComEstimateCsv.CnstPrtMaterialWeight]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtCPKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtCPKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtBRKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtBRKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtTPKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtTPKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtSPKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtSPKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtSEKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtSEKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtChkiKinds, this._semEstimateValues[ComEstimateCsv.CnstPrtChkiKinds]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtBendNum, this._semEstimateValues[ComEstimateCsv.CnstPrtBendNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtGroupBendNum, this._semEstimateValues[ComEstimateCsv.CnstPrtGroupBendNum]);
                vSDDEstimationCriteriaInfos.PartsInfo.Add(ComEstimateCsv.CnstPrtBendLineCount, this._semEstimateValues[ComEstimateCsv.CnstPrtBendLineCount]);
            }
            #endregion
            #region プログラム情報の取得
            // Programs linked to the part are read in the order the reader returns them.
            // Categories other than BENDING and BLANKING, compared ignoring case, are skipped.
            using (VSDDDataReader reader = this._funcData.DBManager.GetServerHandlingPIOperator().GetProgramsByComponentID(componentId))
            {
                while (reader.Read())
                {
                    #region プログラム情報の取得
                    string strCategory = reader.GetString(ComEstimateCsv.CnstCategory);
                    string programId = reader.GetString(ComEstimateCsv.CnstProgramID);
                    if (string.Compare("BENDING", strCategory, true) == 0)
                    {
                        // BESファイルを取得
                        string documentFilePath = this.GetBesFilePathFromProgramId(programId);

                        this.ReadBes(documentFilePath);
                        IDictionary<string, string> bendingInfo = new Dictionary<string, string>();
                        // Program ids are returned in public form through Program.GetPublicId,
                        // while file and database lookups use the id as the reader returned it.
                        bendingInfo.Add(ComEstimateCsv.CnstProgramID, Program.GetPublicId(programId));
                        if (checkVersion)
                        {
                            bendingInfo.Add(ComEstimateCsv.CnstDataType, dataType);
                        }
                        bendingInfo.Add(ComEstimateCsv.CnstInstanceName, reader.GetString(ComEstimateCsv.CnstInstanceName));
                        bendingInfo.Add(ComEstimateCsv.CnstLayoutName, reader.GetString(ComEstimateCsv.CnstLayoutName));
                        bendingInfo.Add(ComEstimateCsv.CnstCategory, reader.GetString(ComEstimateCsv.CnstCategory));
                        bendingInfo.Add(ComEstimateCsv.CnstMachineName, reader.GetString(ComEstimateCsv.CnstMachineName));
                        bendingInfo.Add(ComEstimateCsv.CnstAngle, reader.GetString(ComEstimateCsv.CnstAngle));
                        bendingInfo.Add(ComEstimateCsv.CnstProgramName, reader.GetString(ComEstimateCsv.CnstProgramName));
                        // HaveEstimate starts at "0" and becomes "1" only when a BES file was
                        // read.
                        bendingInfo.Add(ComEstimateCsv.CnstHaveEstimate, "0");
                        bendingInfo.Add(ComEstimateCsv.CnstProcessType, reader.GetString(ComEstimateCsv.CnstProcessType));

                        if (this._besEstimateValues != null)
                        {
                            bendingInfo[ComEstimateCsv.CnstHaveEstimate] = "1";
                            // Keys starting with groupTitle and holding a null value mark section
                            // headings. The keys after each heading are the template item Names
                            // mapped from BES keys, so the insertion order groups the entries
                            // under their headings.
                            bendingInfo.Add("groupTitlePunchInfo", null);
                            // Each value is read from _besEstimateValues with the indexer. A BES
                            // file that lacks one of these elements therefore throws
                            // KeyNotFoundException out of this method; only the V-size element
                            // below has a fallback.
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesPunchingToolNumber], this._besEstimateValues[ComEstimateCsv.CnstBesPunchingToolNumber]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesPunchingHolderType], this._besEstimateValues[ComEstimateCsv.CnstBesPunchingHolderType]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesPunchingToolType], this._besEstimateValues[ComEstimateCsv.CnstBesPunchingToolType]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesPunchingSectionalToolLengthSize], this._besEstimateValues[ComEstimateCsv.CnstBesPunchingSectionalToolLengthSize]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofAvailablePunchingSectionalTools], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofAvailablePunchingSectionalTools]);
                            bendingInfo.Add("groupTitleDaiInfo", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesDieToolNumber], this._besEstimateValues[ComEstimateCsv.CnstBesDieToolNumber]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesDieHolderType], this._besEstimateValues[ComEstimateCsv.CnstBesDieHolderType]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesDieToolType], this._besEstimateValues[ComEstimateCsv.CnstBesDieToolType]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesDieSectionalToolLengthSize], this._besEstimateValues[ComEstimateCsv.CnstBesDieSectionalToolLengthSize]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofAvailableDieSectionalTools], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofAvailableDieSectionalTools]);
                            bendingInfo.Add("groupTitleMatehanInfo", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNone], this._besEstimateValues[ComEstimateCsv.CnstBesNone]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesRotation], this._besEstimateValues[ComEstimateCsv.CnstBesRotation]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesTurnover], this._besEstimateValues[ComEstimateCsv.CnstBesTurnover]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesTurnoverRotation], this._besEstimateValues[ComEstimateCsv.CnstBesTurnoverRotation]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesReturn], this._besEstimateValues[ComEstimateCsv.CnstBesReturn]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesReturnRotation], this._besEstimateValues[ComEstimateCsv.CnstBesReturnRotation]);
                            bendingInfo.Add("groupTitleKouteisu", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofVBends], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofVBends]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofRRBends], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofRRBends]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofFRBends], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofFRBends]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofHemmingBends], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofHemmingBends]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofZBends], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofZBends]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesTotalProcess], this._besEstimateValues[ComEstimateCsv.CnstBesTotalProcess]);
                            bendingInfo.Add("groupTitleWorkTime", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesSearchStoreBlankMaterial], this._besEstimateValues[ComEstimateCsv.CnstBesSearchStoreBlankMaterial]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesBENDCAMBendSequenceToolDecistion], this._besEstimateValues[ComEstimateCsv.CnstBesBENDCAMBendSequenceToolDecistion]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesBENDCAMLDValueDecision], this._besEstimateValues[ComEstimateCsv.CnstBesBENDCAMLDValueDecision]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesToolSetup], this._besEstimateValues[ComEstimateCsv.CnstBesToolSetup]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesMachineSetup], this._besEstimateValues[ComEstimateCsv.CnstBesMachineSetup]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesTrialBending], this._besEstimateValues[ComEstimateCsv.CnstBesTrialBending]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesActualProcessing], this._besEstimateValues[ComEstimateCsv.CnstBesActualProcessing]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesProcessingInspectation], this._besEstimateValues[ComEstimateCsv.CnstBesProcessingInspectation]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesReordFinalAdjustmentoValue], this._besEstimateValues[ComEstimateCsv.CnstBesReordFinalAdjustmentoValue]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesTotalBendingProcesstime], this._besEstimateValues[ComEstimateCsv.CnstBesTotalBendingProcesstime]);
                            bendingInfo.Add("groupTitleBendInfo", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofBendLines], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofBendLines]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofSetups], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofSetups]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesBendLength], this._besEstimateValues[ComEstimateCsv.CnstBesBendLength]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesNumberofStages], this._besEstimateValues[ComEstimateCsv.CnstBesNumberofStages]);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesSashBend], this._besEstimateValues[ComEstimateCsv.CnstBesSashBend]);
                            bendingInfo.Add("groupTitleCamInfo", null);
                            bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesDrABEFeasibilityReport], this._besEstimateValues[ComEstimateCsv.CnstBesDrABEFeasibilityReport]);

                            // The V-size element may be missing from a BES file. In that case the
                            // heading has already been added, and the item is then added with an
                            // empty value.
                            try
                            {
                                bendingInfo.Add("groupTitleVSize", null);
                                bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesVSizeOfBendProcesses], this._besEstimateValues[ComEstimateCsv.CnstBesVSizeOfBendProcesses]);
                            }
                            catch (KeyNotFoundException)
                            {
                                bendingInfo.Add(this._besToEstimateCsvKey[ComEstimateCsv.CnstBesVSizeOfBendProcesses], string.Empty);
                            }
                        }
                        // The list is created when the first bending program is met, so
                        // BendingInfos stays null for a part that has none.
                        if (vSDDEstimationCriteriaInfos.BendingInfos == null)
                        {
                            vSDDEstimationCriteriaInfos.BendingInfos = new List<IDictionary<string, string>>();
                        }
                        vSDDEstimationCriteriaInfos.BendingInfos.Add(bendingInfo);
                    }
                    else if (string.Compare("BLANKING", strCategory, true) == 0)
                    {
                        List<string> blankProgramIDList = new List<string>() { programId };
                        // GetBlankEstimateValue stores a null entry when the UTLX file is missing.
                        // HaveEstimate then stays "0" and only the reader columns are returned.
                        Dictionary<string, Dictionary<string, string>> blankEstimateValueDictionary = this.GetBlankEstimateValue(blankProgramIDList);
                        this.SetEstimateValueToEstimateInfo(blankEstimateValueDictionary[programId]);
                        Dictionary<string, string> blankEstimateValue = blankEstimateValueDictionary[programId];

                        IDictionary<string, string> blankingInfo = new Dictionary<string, string>();
                        blankingInfo.Add(ComEstimateCsv.CnstProgramID, Program.GetPublicId(programId));
                        if (checkVersion)
                        {
                            blankingInfo.Add(ComEstimateCsv.CnstDataType, dataType);
                        }
                        blankingInfo.Add(ComEstimateCsv.CnstInstanceName, reader.GetString(ComEstimateCsv.CnstInstanceName));
                        blankingInfo.Add(ComEstimateCsv.CnstLayoutName, reader.GetString(ComEstimateCsv.CnstLayoutName));
                        blankingInfo.Add(ComEstimateCsv.CnstCategory, reader.GetString(ComEstimateCsv.CnstCategory));
                        blankingInfo.Add(ComEstimateCsv.CnstMachineName, reader.GetString(ComEstimateCsv.CnstMachineName));
                        blankingInfo.Add(ComEstimateCsv.CnstAngle, reader.GetString(ComEstimateCsv.CnstAngle));
                        blankingInfo.Add(ComEstimateCsv.CnstProgramName, reader.GetString(ComEstimateCsv.CnstProgramName));
                        blankingInfo.Add(ComEstimateCsv.CnstHaveEstimate, "0");

                        if (blankEstimateValue != null)
                        {
                            blankingInfo[ComEstimateCsv.CnstHaveEstimate] = "1";


                            // Turns the code stored by GetBlankEstimateValue back into a label; an
                            // empty or unknown code adds no BlnkMacType key.
                            if ("1".Equals(blankEstimateValue[ComEstimateCsv.CnstBlnkMacType]))
                            {
                                blankingInfo.Add(ComEstimateCsv.CnstBlnkMacType, "Punching");
                            }
                            else if ("2".Equals(blankEstimateValue[ComEstimateCsv.CnstBlnkMacType]))
                            {
                                blankingInfo.Add(ComEstimateCsv.CnstBlnkMacType, "Laser");
                            }
                            else if ("3".Equals(blankEstimateValue[ComEstimateCsv.CnstBlnkMacType]))
                            {
                                blankingInfo.Add(ComEstimateCsv.CnstBlnkMacType, "Combination");
                            }
                            // Values that GetAttributeFromXPath could not find are added as null.
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkToolNum, blankEstimateValue[CnstBlnkToolNum]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkAllNum, blankEstimateValue[CnstBlnkAllNum]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkPathLength, blankEstimateValue[CnstBlnkPathLength]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkHoleLength, blankEstimateValue[CnstBlnkHoleLength]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkForwardLength, blankEstimateValue[CnstBlnkForwardLength]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkPierceLength, blankEstimateValue[CnstBlnkPierceLength]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkTimeProc, blankEstimateValue[CnstBlnkTimeProc]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkUserRatio, blankEstimateValue[CnstBlnkUserRatio]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkTotal, blankEstimateValue[CnstBlnkTotal]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkMasterSheetX, blankEstimateValue[CnstBlnkMasterSheetX]);
                            blankingInfo.Add(ComEstimateCsv.CnstBlnkMasterSheetY, blankEstimateValue[ComEstimateCsv.CnstBlnkMasterSheetY]);
                        }

                        if (vSDDEstimationCriteriaInfos.BlankInfos == null)
                        {
                            vSDDEstimationCriteriaInfos.BlankInfos = new List<IDictionary<string, string>>();
                        }
                        vSDDEstimationCriteriaInfos.BlankInfos.Add(blankingInfo);
                    }
                    #endregion
                }
            }
            #endregion プログラム情報の取得
            #region 計算単位がInchか判定
            // The conversion returns a new object that shares the same dictionaries, so the
            // converted values live in those shared dictionaries.
            if (this.IsOutPutInch())
            {
                vSDDEstimationCriteriaInfos.IsCalculatedOnInch = true;
                vSDDEstimationCriteriaInfos = this.ConvertEstimationToinches(vSDDEstimationCriteriaInfos);
            }
            #endregion
            return vSDDEstimationCriteriaInfos;
        }


        /// <summary>
        /// 本見積CSVに出力する情報を取得する
        /// </summary>
        /// <param name="componentId">パートID</param>
        /// <param name="bendProgramId">曲げプログラムID</param>
        /// <param name="blankProgramId">板取りプログラムID</param>
        /// <returns>CSVの文字列</returns>
        public string GetCSVString(string componentId, string bendProgramId, string blankProgramId)
        {
            // Builds a one-entry list from the part and one bend and one blank program id, then
            // returns the same text that GetMultiEstimateCriteriaCSVString produces. A null
            // program id leaves that program's values out. Nothing is written to disk.
            string elementPath = this.dbComponent.FindComponentPath(componentId);
            string elementFullPath = vSDDPath.GetFullPath(Environment.MachineName, Service.SERVICE_NAME, elementPath);
            List<EntityKeyAndProgramID> entityKeyAndIDList = new List<EntityKeyAndProgramID>();
            IEntityKey entityKey = new EntityKey(componentId, elementFullPath);
            EntityKeyAndProgramID entityKeyAndID = new EntityKeyAndProgramID();

            entityKeyAndID.Key = entityKey;
            entityKeyAndID.BendProgramID.Add(bendProgramId);
            entityKeyAndID.BlankProgramID.Add(blankProgramId);
            entityKeyAndIDList.Add(entityKeyAndID);


            return GetMultiEstimateCriteriaCSVString(entityKeyAndIDList);
        }

        /// <summary>
        /// モックからの一活取得時の見積条件情報取得メソッド
        /// </summary>
        /// <param name="keyAndIDList">エンティティとプログラムIDのリスト</param>
        /// <returns>CSVの文字列</returns>
        public string GetMultiEstimateCriteriaCSVString(List<EntityKeyAndProgramID> keyAndIDList)
        {
            // Produces one line for each pairing of bend and blank program in each entry.
            // GenerateEstimateInfoCSVString joins the lines with line breaks and applies inch
            // conversion and the optional title row.
            List<List<VsddViewerEstimateDetail>> estimateInfoList = this.GetEstimateInfoList(keyAndIDList);
            return this.GenerateEstimateInfoCSVString(estimateInfoList);
        }


        /// <summary>
        /// パートIDとパートのフルパスを引数に取り、コンポーネントIDとSEMファイルのパスの辞書を作成する
        /// [key:パートID、value:SEMファイルパス]で辞書を作成する
        ///  </summary>
        /// <param name="idAndElementPath">パートIDとエレメントパスのディクショナリ</param>
        /// <returns>パートIDとSEMファイルのフルパスのディクショナリ</returns>
        private Dictionary<string, string> GetSEMFilePathFromElementPathList(Dictionary<string, string> idAndElementPath)
        {
            // Maps each part id to the vault file of the element that holds its SEM data. When the
            // parent folder path and the parent path differ, the part is nested under another
            // element and that parent's file is used; otherwise the element's own file is used. An
            // exception stops the loop, is logged, and the entries collected so far are returned.
            if (this.dbComponent == null)
            {
                this.dbComponent = this._funcData.DBManager.GetServerHandlingComponent();
            }

            Dictionary<string, string> ret = new Dictionary<string, string>();
            try
            {
                foreach (string key in idAndElementPath.Keys)
                {
                    string fileFullPath = null;
                    string fileTempFolderPath = string.Empty;
                    string parentPath = string.Empty;
                    // For a part that sits directly in a folder, GetParentFolderPath and
                    // GetParentPath return the same text, and the comparison below depends on
                    // that.
                    string parentFolderPath = vSDDPath.GetParentFolderPath(idAndElementPath[key]);
                    parentPath = vSDDPath.GetParentPath(idAndElementPath[key]);

                    VaultOperator vop = this._funcData.VaultOperator;
                    if (parentFolderPath != parentPath)
                    {
                        //  子品番
                        fileFullPath = vop.GetVaultFilePath(parentPath);
                    }
                    else
                    {
                        //  単品
                        fileFullPath = vop.GetVaultFilePath(idAndElementPath[key]);
                    }
                    ret.Add(key, fileFullPath);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return ret;
        }

        /// <summary>
        /// DBアクセスを行いてSEMの一活取得を行い格納する
        /// </summary>
        /// <param name="realComponentIDList">リアルIDのリスト</param>
        /// <param name="idAndPath">純粋なリアルIDとエレメントパスのディクショナリ</param>
        /// <param name="idAndSEMFilePath">純粋なリアルIDとSEMファイルパスのディクショナリ</param>
        /// <param name="isOutPutCsv">CSV出力用か</param>
        /// <returns>見積もり情報のディクショナリのディクショナリ</returns>
        private Dictionary<string, Dictionary<string, string>> ReadSEM(List<string> realComponentIDList, Dictionary<string, string> idAndPath, Dictionary<string, string> idAndSEMFilePath, bool isOutPutCsv)
        {
            // Builds one value dictionary per part. Each starts with defaults copied from
            // _semEstimateValues, then gets fields from the component-estimate rows, then folder
            // and product data. When a SEM file path exists, values computed from the SEM file are
            // added. Results are keyed by the rows' ComponentID column, and isOutPutCsv selects
            // CSV zeros or display placeholders further down.
            logger.Debug("readSEM START");

            if (dbComponentEstimate == null)
            {
                dbComponentEstimate = this._funcData.DBManager.GetServerHandlingComponentEstimate();
            }
            if (this.dbComponent == null)
            {
                this.dbComponent = this._funcData.DBManager.GetServerHandlingComponent();
            }

            IDbProcessInstance dbProcessInstance = this._funcData.DBManager.GetServerHandlingProcessInstance();
            Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();

            Dictionary<string, Dictionary<string, string>> idAndNamesDictionary = new Dictionary<string, Dictionary<string, string>>();

            List<List<string>> realComponentIDListParts = new List<List<string>>();
            // Ids are queried in chunks of at most 5000. For 12000 ids the chunks hold 5000, 5000
            // and 2000 ids, each sent in its own SelectByComponentIDList call.
            const int DEVIDE_SIZE = 5000;
            for (int offSet = 0; offSet < realComponentIDList.Count; offSet += DEVIDE_SIZE)
            {
                List<string> realComponentIDListTemp = new List<string>();
                realComponentIDListTemp = realComponentIDList.GetRange(offSet, Math.Min(DEVIDE_SIZE, realComponentIDList.Count - offSet));
                realComponentIDListParts.Add(realComponentIDListTemp);
            }

            foreach (List<string> realComponentIDListDevide in realComponentIDListParts)
            {
                // Each chunk's reader is disposed before the next query runs.
                using (VSDDDataReader reader = dbComponentEstimate.SelectByComponentIDList(realComponentIDListDevide))
                {
                    while (reader.Read())
                    {
                        Dictionary<string, string> partsActualValue = new Dictionary<string, string>();
                        // Every row starts from a fresh copy of _semEstimateValues, so keys not
                        // filled below keep their defaults: "0", empty, or the fixed user id and
                        // name.
                        foreach (KeyValuePair<string, string> kvp in this._semEstimateValues)
                        {
                            partsActualValue.Add(kvp.Key, kvp.Value);
                        }

                        // パートの情報として必要なものをDBからデータを取得
                        partsActualValue[CnstPrtName] = reader.GetString(CnstDbReaderName);
                        partsActualValue[CnstPrtComment] = reader.GetString(CnstDbReaderComment);
                        partsActualValue[CnstPrtMaterialName] = reader.GetString(CnstDbReaderMaterialName);
                        partsActualValue[CnstPrtThickness] = reader.GetString(CnstDbReaderThickness);
                        partsActualValue[CnstPrtDevX] = reader.GetString(CnstDbReaderOpenX);
                        partsActualValue[CnstPrtDevY] = reader.GetString(CnstDbReaderOpenY);
                        partsActualValue[CnstPrtNum] = reader.GetString(CnstDbReaderQuantity);
                        // A DBNull update time becomes an empty string. Otherwise it is formatted
                        // with CnstDateTimeFormat, the layout that DeletePastRecord later parses.
                        var temp = reader.GetValue(CnstDbReaderUpdateTime);
                        if (temp is DBNull)
                        {
                            partsActualValue[CnstPrtLastWriteTime] = string.Empty;
                        }
                        else
                        {
                            partsActualValue[CnstPrtLastWriteTime] = ((DateTime)temp).ToString(CnstDateTimeFormat);
                        }

                        // The creation time receives the same value as the last write time.
                        partsActualValue[CnstPrtCreationTime] = partsActualValue[CnstPrtLastWriteTime];
                        partsActualValue[CnstPrtMaterial] = reader.GetString(CnstDbReaderMaterial);

                        // 製品数取得用に、親パート名とタイプ (SEMかSM)を取得する
                        Dictionary<string, string> componentNameAndType = new Dictionary<string, string>();
                        // Type and name are kept per id for GetEstimateInfoFromSemFilepath, which
                        // uses them to pick the right entry in a SEM file that holds several
                        // parts.
                        componentNameAndType.Add("Type", reader.GetString("Type"));
                        componentNameAndType.Add("ComponentName", reader.GetString(CnstDbReaderName));
                        idAndNamesDictionary.Add(reader.GetString(CnstDbReaderID), componentNameAndType);

                        ret.Add(reader.GetString(CnstDbReaderID), partsActualValue);
                    }
                }
            }

            // Only ids in idAndPath are completed. Rows whose name is empty keep their raw
            // database values and get no HaveEstimate key.
            foreach (string componentId in idAndPath.Keys)
            {
                // if name is emptry,part has been deleted.
                if (!string.IsNullOrEmpty(ret[componentId][ComEstimateCsv.CnstPrtName]))
                {
                    #region パート一覧の場合
                    // PrtFolderPath receives the display form of the part's parent folder path.
                    string tmpFolderPath = vSDDPath.GetParentFolderPath(idAndPath[componentId]);
                    string tmpDispFolderPath = vSDDPath.GetDisplayPath(tmpFolderPath);
                    ret[componentId][ComEstimateCsv.CnstPrtFolderPath] = tmpDispFolderPath;

                    string productNum = string.Empty;
                    string componentParentPath = vSDDPath.GetParentPath(idAndPath[componentId]);
                    // When the part's parent is not its folder, the part sits under another
                    // element and that element's title becomes PrtProductNum. Otherwise the
                    // product number stays empty.
                    if (!tmpFolderPath.Equals(componentParentPath))
                    {
                        productNum = vSDDPath.GetElementTitle(componentParentPath);
                    }
                    ret[componentId][ComEstimateCsv.CnstPrtProductNum] = productNum;
                    #endregion パート一覧の場合

                    // HaveEstimate becomes "1" whenever a SEM file path was found, even if reading
                    // that file failed, because GetEstimateInfoFromSemFilepath catches and logs
                    // its own errors.
                    if (idAndSEMFilePath[componentId] != null)
                    {
                        // Whether the part has a merged unfold helps decide, together with
                        // isOutPutCsv, between zeros and placeholders for the counts.
                        bool mergedUnfold = dbProcessInstance.HasMergdUnfold(componentId);
                        Dictionary<string, string> estimateValue = ret[componentId];
                        
                        GetEstimateInfoFromSemFilepath(ref estimateValue, idAndSEMFilePath[componentId],
                            idAndNamesDictionary[componentId]["Type"], productNum, idAndNamesDictionary[componentId]["ComponentName"], isOutPutCsv, mergedUnfold);
                        // The ref parameter lets the helper replace the dictionary, so the result
                        // is stored back under the same id.
                        ret[componentId] = estimateValue;
                        ret[componentId][ComEstimateCsv.CnstHaveEstimate] = "1";
                    }
                    else
                    {
                        ret[componentId][ComEstimateCsv.CnstHaveEstimate] = "0";
                    }

                }
            }

            logger.Debug("readSEM END");
            return ret;
        }

        /// <summary>
        /// プログラムID指定にてブランクプログラム情報を取得
        /// </summary>
        /// <param name="blankProgramIDList">プログラムID</param>
        /// <returns>ブランクプログラム情報のディクショナリ</returns>
        private Dictionary<string, Dictionary<string, string>> GetBlankEstimateValue(List<string> blankProgramIDList)
        {
            // Builds one dictionary per blank program. Machine name, machine-type code and process
            // time come from the database. Tool count, hit counts, lengths, yield, total and sheet
            // sizes come from the program's UTLX XML. A program whose UTLX file does not exist
            // ends with a null entry, which callers check for.
            Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();

            List<List<string>> blankProgramIDListParts = new List<List<string>>();
            // Uses the same 5000-id chunking as ReadSEM.
            const int DEVIDE_SIZE = 5000;
            for (int offSet = 0; offSet < blankProgramIDList.Count; offSet += DEVIDE_SIZE)
            {
                List<string> realComponentIDListPart = new List<string>();
                realComponentIDListPart = blankProgramIDList.GetRange(offSet, Math.Min(DEVIDE_SIZE, blankProgramIDList.Count - offSet));
                blankProgramIDListParts.Add(realComponentIDListPart);
            }

            foreach (List<string> blankProgramIDListTempDate in blankProgramIDListParts)
            {
                using (VSDDDataReader reader = dbComponentEstimate.SelectByProgramIdList(blankProgramIDListTempDate))
                {
                    while (reader.Read())
                    {
                        Dictionary<string, string> blankEstimateValue = new Dictionary<string, string>();

                        blankEstimateValue[CnstBlnkMac] = reader.GetString(CnstDbReaderMachineName);

                        // ProcessType PUNCHING, LASER and PUNCHLASER, compared ignoring case, map
                        // to "1", "2" and "3"; any other value stores an empty code.
                        string processType = reader.GetString(ComEstimateCsv.CnstProcessType);
                        if (string.Compare("PUNCHING", processType, true) == 0)
                        {
                            blankEstimateValue[CnstBlnkMacType] = "1";
                        }
                        else if (string.Compare("LASER", processType, true) == 0)
                        {
                            blankEstimateValue[CnstBlnkMacType] = "2";
                        }
                        else if (string.Compare("PUNCHLASER", processType, true) == 0)
                        {
                            blankEstimateValue[CnstBlnkMacType] = "3";
                        }
                        else
                        {
                            blankEstimateValue[CnstBlnkMacType] = string.Empty;
                        }
                        // The seconds column is read as a 16-bit integer and stored in both the
                        // process-time item and the total-time item.
                        blankEstimateValue[CnstBlnkTimeProc] = reader.GetInt16("ProcessTimeInSeconds").ToString();
                        blankEstimateValue[CnstBlnkTime] = reader.GetInt16("ProcessTimeInSeconds").ToString();

                        // Entries are keyed by the ProgramID column; the XML step below writes
                        // into these entries by the ids the caller passed.
                        ret.Add(reader.GetString(ComEstimateCsv.CnstProgramID).ToString(), blankEstimateValue);
                    }
                }
            }

            foreach(string blankProgramId in blankProgramIDList)
            {
                string documentFilePath = GetUtlxFilePathFromProgramId(blankProgramId);
                // XML values are added only when the UTLX file exists, and they are written into
                // the entry that the database step created for that id.
                if (File.Exists(documentFilePath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(documentFilePath);
                    // BlnkMacSub is reset to empty for each program that has a UTLX file.
                    ret[blankProgramId][CnstBlnkMacSub] = string.Empty;
                    // The tool count defaults to "0" and then becomes the number of ToolInfo
                    // nodes. SelectNodes returns an empty list when nothing matches, so a file
                    // without tools gives "0".
                    ret[blankProgramId][CnstBlnkToolNum] = "0";
                    XmlNodeList toolList = xmlDoc.SelectNodes("ProgramInfo/NctInf/ToolInfo");
                    if (toolList != null)
                    {
                        ret[blankProgramId][CnstBlnkToolNum] = toolList.Count.ToString();
                    }
                    int tempPunchingHit = 0;
                    // A missing or non-numeric hit count leaves 0, because TryParse sets its out
                    // value to 0 when it fails. 120 punching hits and 30 nibbling hits store "150"
                    // in both BlnkPunchNum and BlnkAllNum.
                    int.TryParse(GetAttributeFromXPath(xmlDoc, "ProgramInfo/NctInf/ProcessInfo/@nNumPunchingHit"), NumberStyles.Number, CultureInfo.InvariantCulture, out tempPunchingHit);
                    int tempNibblingHit = 0;
                    int.TryParse(GetAttributeFromXPath(xmlDoc, "ProgramInfo/NctInf/ProcessInfo/@nNumNibblingHit"), NumberStyles.Number, CultureInfo.InvariantCulture, out tempNibblingHit);
                    int tempTotalHits = tempPunchingHit + tempNibblingHit;
                    ret[blankProgramId][CnstBlnkPunchNum] = tempTotalHits.ToString(CultureInfo.InvariantCulture);
                    int tempAllTotalHits = tempPunchingHit + tempNibblingHit;
                    ret[blankProgramId][CnstBlnkAllNum] = tempAllTotalHits.ToString(CultureInfo.InvariantCulture);
                    // These attributes are stored as raw strings, or null when the node is
                    // missing; numeric handling happens later, during formatting or inch
                    // conversion.
                    ret[blankProgramId][CnstBlnkPathLength] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/LaserInf/ProcessInfo/@nLenCourseCut");
                    ret[blankProgramId][CnstBlnkHoleLength] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/LaserInf/ProcessInfo/@nLenFixedHole");
                    ret[blankProgramId][CnstBlnkForwardLength] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/LaserInf/ProcessInfo/@nLenFeed");
                    ret[blankProgramId][CnstBlnkPierceLength] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/LaserInf/ProcessInfo/@nNumPias");
                    ret[blankProgramId][CnstBlnkUserRatio] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/Infomation/NestingInfo/@dYieldRate");
                    ret[blankProgramId][CnstBlnkTotal] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/Infomation/ConfigurationInfo/@nPartsTotal");
                    ret[blankProgramId][CnstBlnkMasterSheetX] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/Infomation/ConfigurationInfo/@dSheetX");
                    ret[blankProgramId][CnstBlnkMasterSheetY] = GetAttributeFromXPath(xmlDoc, "ProgramInfo/Infomation/ConfigurationInfo/@dSheetY");
                }
                else
                {
                    // Replacing the entry with null marks the program as having no UTLX data;
                    // GenerateEstimateInfoList and GetEstimationCriteriaInfos both check for this
                    // null.
                    ret[blankProgramId] = null;
                }
            }

            return ret;
        }


        /// <summary>
        /// 指定されたパートと曲げ・ブランクのプログラムから見積情報のリストを作成する
        /// </summary>
        /// <param name="keyAndIDList">エンティティとプログラムIDのリスト</param>
        /// <returns>見積情報のリストのリスト</returns>
        private List<List<VsddViewerEstimateDetail>> GetEstimateInfoList(List<EntityKeyAndProgramID> keyAndIDList)
        {
            //リストの作成
            List<string> selectRealComponentIDList = new List<string>();
            // Collects everything needed for the rows: real part ids, real blank program ids,
            // element paths and SEM file paths. It then reads SEM values in CSV form, BES values
            // per bend program and blank values, and passes all of them to
            // GenerateEstimateInfoList. Null program ids are not read.
            List<string> selectBlankProgramIDList = new List<string>();

            foreach (EntityKeyAndProgramID keyAndID in keyAndIDList)
            {
                // Part ids are reduced to real ids with Component.GetRealId, and blank ids with
                // Program.GetRealId; bend ids are used as given.
                selectRealComponentIDList.Add(Component.GetRealId(keyAndID.Key.Handle));
                foreach (string blankProgramID in keyAndID.BlankProgramID)
                {
                    if (blankProgramID != null)
                    {
                        selectBlankProgramIDList.Add(Program.GetRealId(blankProgramID));
                    }
                }
            }

            Dictionary<string, string> idAndPath = dbComponent.FindComponentPathList(selectRealComponentIDList);
            Dictionary<string, string> idAndSEMFilePath = this.GetSEMFilePathFromElementPathList(idAndPath);

            // isOutPutCsv true makes counts and sizes use the zero form that CSV cells expect.
            Dictionary<string, Dictionary<string, string>> SEMEstimateValueList = this.ReadSEM(selectRealComponentIDList, idAndPath, idAndSEMFilePath, true);
            Dictionary<string, Dictionary<string, string>> BESEstimateValueList = new Dictionary<string, Dictionary<string, string>>();

            #region 曲げファイルからのデータ取得
            foreach (EntityKeyAndProgramID keyAndID in keyAndIDList)
            {
                foreach (string bendProgramID in keyAndID.BendProgramID)
                {
                    if (bendProgramID != null)
                    {
                        // BES files are parsed here directly rather than through ReadBes, so the
                        // working template list is not changed. Each bend program gets its own new
                        // dictionary, which stays empty when no file path is returned.
                        string documentFilePath = GetBesFilePathFromProgramId(bendProgramID);

                        //曲げプログラムから曲げ情報ののリストを取得
                        this._besEstimateValues = new Dictionary<string, string>();

                        if (documentFilePath != null)
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // Load throws for a missing or malformed file, and the exception
                            // propagates to the caller; inside OutputEstimateCsv it ends
                            // preparation for every part.
                            xmlDoc.Load(documentFilePath);

                            foreach (XmlElement element in xmlDoc.DocumentElement)
                            {
                                string strKey = element.Name;
                                string strValue = element.InnerText;
                                this._besEstimateValues[strKey] = strValue;
                            }
                        }

                        // Because _besEstimateValues is reassigned on each pass, it holds the last
                        // bend program's values when the loop ends.
                        BESEstimateValueList.Add(bendProgramID, this._besEstimateValues);
                    }
                }
            }
            #endregion

            #region ブランクファイルからのデータ取得
            Dictionary<string, Dictionary<string, string>> blankEstimateValueList = null;
            // Without any blank id the blank dictionary stays null. GenerateEstimateInfoList never
            // indexes it in that case, because every blank id it sees is then null.
            if (selectBlankProgramIDList.Count > 0)
            {
                //ブランクプログラムからブランク情報ののリストを取得
                blankEstimateValueList = this.GetBlankEstimateValue(selectBlankProgramIDList);
            }
            #endregion

            return this.GenerateEstimateInfoList(keyAndIDList, SEMEstimateValueList, BESEstimateValueList, blankEstimateValueList);
        }

        /// <summary>
        /// 見積情報のリストのリストを作る
        /// </summary>
        /// <param name="keyAndIDList">エンティティとプログラムIDのリスト</param>
        /// <param name="SEMEstimateValueDictionary">パートからの情報のディクショナリ</param>
        /// <param name="BESEstimateValueDictionary">曲げプログラムからの情報のディクショナリ</param>
        /// <param name="blankEstimateValueDictionary">ブランクプログラムからの情報のディクショナリ</param>
        /// <returns>見積もり情報のリストのリスト</returns>
        private List<List<VsddViewerEstimateDetail>> GenerateEstimateInfoList(
            List<EntityKeyAndProgramID> keyAndIDList, 
            Dictionary<string, Dictionary<string, string>> SEMEstimateValueDictionary,
            Dictionary<string, Dictionary<string, string>> BESEstimateValueDictionary,
            Dictionary<string, Dictionary<string, string>> blankEstimateValueDictionary)
        {
            // Produces one row per pairing of bend and blank id in each entry, so two bend ids and
            // three blank ids give six rows for that part. Each row is a fresh copy of the working
            // item list, filled first with SEM values, then with BES values through
            // _besToEstimateCsvKey, then with blank values. A later source overwrites an earlier
            // one on the same Name, and IsFixed items keep their template value.
            List<List<VsddViewerEstimateDetail>> ret = new List<List<VsddViewerEstimateDetail>>();
            foreach (EntityKeyAndProgramID keyAndID in keyAndIDList)
            {
                // An empty id list gets a null placeholder so the pairing still yields at least
                // one row. This changes the caller's EntityKeyAndProgramID objects.
                if (keyAndID.BendProgramID.Count <= 0)
                {
                    keyAndID.BendProgramID.Add(null);
                }

                if (keyAndID.BlankProgramID.Count <= 0)
                {
                    keyAndID.BlankProgramID.Add(null);
                }


                foreach (var bendProgramID in keyAndID.BendProgramID)
                {
                    foreach (var blankProgramID in keyAndID.BlankProgramID)
                    {

                        List<VsddViewerEstimateDetail> estimateInfo = new List<VsddViewerEstimateDetail>();
                        estimateInfo.AddRange(this._vsddViewerEstimateDetailList.Select(i => new VsddViewerEstimateDetail
                        {
                            Number = i.Number,
                            NumberCsv = i.NumberCsv,
                            Name = i.Name,
                            Title = i.Title,
                            Type = i.Type,
                            Value = i.Value,
                            IsFixed = i.IsFixed,
                            IsFloat = i.IsFloat
                        }));

                        //パートの情報のDictionaryから行付き見積り情報の作成
                        string realcomponentId = Component.GetRealId(keyAndID.Key.Handle);
                        // Looks up the part by real id. Name matches in this method are
                        // case-sensitive, unlike those in SetEstimateValueToEstimateInfo and
                        // SetBesToEstimateCsv.
                        foreach (KeyValuePair<string, string> kvp in SEMEstimateValueDictionary[realcomponentId])
                        {
                            foreach (VsddViewerEstimateDetail detail in estimateInfo)
                            {
                                if (detail.Name.Equals(kvp.Key) && !detail.IsFixed)
                                {
                                    detail.Value = kvp.Value;
                                    break;
                                }
                            }
                        }
                        //曲げプログラムの情報のDictionaryから行付き見積情報の作成
                        if (bendProgramID != null)
                        {
                            // BES keys outside _besToEstimateCsvKey are ignored.
                            foreach (KeyValuePair<string, string> kvp in BESEstimateValueDictionary[bendProgramID])
                            {
                                string outputKey = string.Empty;

                                if (this._besToEstimateCsvKey.TryGetValue(kvp.Key, out outputKey))
                                {
                                    foreach (VsddViewerEstimateDetail detail in estimateInfo)
                                    {
                                        if (detail.Name.Equals(outputKey)
                                            && !detail.IsFixed)
                                        {
                                            detail.Value = kvp.Value;
                                            break;
                                        }
                                    }
                                }

                            }
                        }


                        //ブランクプログラムの情報のDictionaryから行付き見積情報の作成
                        if (blankProgramID != null && blankEstimateValueDictionary[Program.GetRealId(blankProgramID)] != null)
                        {
                            // The blank dictionary is keyed by real id, so the passed id is
                            // converted both for the null check and for the lookup.
                            string realBlankProgramId = Program.GetRealId(blankProgramID);
                            foreach (KeyValuePair<string, string> kvp in blankEstimateValueDictionary[realBlankProgramId])
                            {
                                foreach (VsddViewerEstimateDetail detail in estimateInfo)
                                {
                                    if (detail.Name.Equals(kvp.Key) && !detail.IsFixed)
                                    {
                                        detail.Value = kvp.Value;
                                        break;
                                    }
                                }
                            }
                        }
                        ret.Add(estimateInfo);
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// 見積情報のListのListをCSV形式の文字列にして戻す
        /// </summary>
        /// <param name="estimateInfoList">見積もり情報のリストのリスト</param>
        /// <returns>CSVの文字列</returns>
        private string GenerateEstimateInfoCSVString(List<List<VsddViewerEstimateDetail>> estimateInfoList)
        {
            //1行(業)の情報にする（各見積情報をCSV形式の文字列の連結）
            StringBuilder ret = new StringBuilder();
            // Each row gets inch conversion when enabled, is formatted and is followed by a line
            // break. The optional title goes in front, and TrimEnd removes the final line break
            // along with any trailing whitespace of the last row.
            foreach (List<VsddViewerEstimateDetail> estimateInfo in estimateInfoList)
            {
                // IsOutPutInch runs once per row and reads the customization file again each time.
                if (IsOutPutInch())
                {
                    ConvertEstimationCsvToInches(estimateInfo);
                }

                string estimateInfoCsv = GenerateEstimateInfoCSV(estimateInfo);
                ret.AppendLine(estimateInfoCsv);
            }

            if (isUseUserTemplate && estimateTemplate.IsDisplayTitleRow)
            {
                //ヘッダ行を生成する
                string titleRow = GenerateEstimateInfoCSVTitle(this._vsddViewerEstimateDetailList);

                //見積情報CSVに生成したヘッダを書き込む
                ret.Insert(0, titleRow);
            }

            return ret.ToString().TrimEnd();
        }

        /// <summary>
        /// 見積りのリストをCSV形式の文字列に変換する
        /// </summary>
        /// <param name="estimateInfo">見積りのリスト</param>
        /// <returns>CSV形式の文字列</returns>
        private string GenerateEstimateInfoCSV(List<VsddViewerEstimateDetail> estimateInfo)
        {
            //出力する見積もり情報及び設定に応じてCSVの文字列を作成する
            StringBuilder ret = new StringBuilder();

            // Turns one row into delimited text. Hidden items are skipped. Float items are
            // reformatted with _floatFormat, and the BndVSizeProcess item is reformatted value by
            // value. Other values have line breaks escaped and are quoted when they contain the
            // delimiter.
            foreach (VsddViewerEstimateDetail detail in estimateInfo)
            {
                //非表示見積項目は出力しない。
                if (!detail.IsHidden())
                {
                    // IsFloat values that parse as float are written with _floatFormat, so "1.5"
                    // with "0.00000" becomes "1.50000". Text that does not parse, such as a
                    // placeholder, is written unchanged.
                    if (detail.IsFloat)
                    {
                        float temporary;
                        if (float.TryParse(detail.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                        {
                            ret.Append(temporary.ToString(_floatFormat));
                        }
                        else
                        {
                            ret.Append(detail.Value);
                        }
                    }
                    else if (detail.Name.Equals(ComEstimateCsv.CnstBndVSizeProcess))
                    {
                        // The value is split on CnstVwidthSplit and each part formatted on its
                        // own, so "1::2.5::x" becomes "1.00000::2.50000::x" with the default
                        // format.
                        string[] splitValues = detail.Value.Split(new string[] { ComEstimateCsv.CnstVwidthSplit }, StringSplitOptions.None);
                        List<string> outPutValues = new List<string>();
                        foreach (string splitValue in splitValues)
                        {
                            float temporary = 0;
                            if (float.TryParse(splitValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                            {
                                outPutValues.Add(temporary.ToString(_floatFormat));
                            }
                            else
                            {
                                outPutValues.Add(splitValue);
                            }
                        }
                        ret.Append(string.Join(ComEstimateCsv.CnstVwidthSplit, outPutValues));
                    }
                    else
                    {
                        string estimateValue = detail.Value;
                        if (estimateValue != null)
                        {
                            // Line breaks inside a value become the literal text %0D%0A so that
                            // one row stays on one line. Only Environment.NewLine sequences are
                            // replaced.
                            estimateValue = estimateValue.Replace(Environment.NewLine, "%0D%0A");
                        }
                        else
                        {
                            estimateValue = string.Empty;
                        }

                    
                        // With a user template, a value that contains the template delimiter is
                        // wrapped in quateMarks. Without one, quoting happens when
                        // _isAddDoubleQuote is set and the value contains a comma. Quote
                        // characters already inside the value are left as they are.
                        if (isUseUserTemplate)
                        {
                            if (!string.IsNullOrEmpty(delimiter) && estimateValue.Contains(delimiter))
                            {
                                ret.Append(quateMarks);
                                ret.Append(estimateValue);
                                ret.Append(quateMarks);
                            }
                            else
                            {
                                ret.Append(estimateValue);
                            }
                        }
                        else
                        {
                            if ((this._isAddDoubleQuote) && (estimateValue.Contains(',')))
                            {
                                ret.Append('\"');
                                ret.Append(estimateValue);
                                ret.Append('\"');
                            }
                            else
                            {
                                ret.Append(estimateValue);
                            }
                        }
                    }

                    // The delimiter follows every written item except the row's last item, which
                    // is found by comparing each item with Last() using Equals.
                    if (!estimateInfo.Last().Equals(detail))
                    {
                        ret.Append(delimiter);
                    }
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// 見積りのリストからCSVのヘッダ行を作成する
        /// </summary>
        /// <param name="estimateInfo">見積りのリスト</param>
        /// <returns>CSV形式の文字列</returns>
        private string GenerateEstimateInfoCSVTitle(List<VsddViewerEstimateDetail> estimateInfo)
        {
            //出力する見積もり情報及び設定に応じてCSVの文字列を作成する
            StringBuilder ret = new StringBuilder();

            // Builds the header from the Title of each visible item, using the same delimiter and
            // quoting rules as the user-template path.
            foreach (VsddViewerEstimateDetail detail in estimateInfo)
            {
                //非表示見積項目は出力しない。
                if (!detail.IsHidden())
                {
                    if (!string.IsNullOrEmpty(delimiter) && detail.Title.Contains(delimiter))
                    {
                        ret.Append(quateMarks);
                        ret.Append(detail.Title);
                        ret.Append(quateMarks);
                    }
                    else
                    {
                        ret.Append(detail.Title);
                    }

                    if (!estimateInfo.Last().Equals(detail))
                    {
                        ret.Append(delimiter);
                    }
                }
            }
            // The trailing line break lets callers insert the header directly in front of the
            // data.
            ret.AppendLine();
            return ret.ToString();
        }

        /// <summary>
        /// CSV用の見積もり情報を計算しインチに変換する
        /// </summary>
        /// <param name="estimateInfo">見積もり情報</param>
        private void ConvertEstimationCsvToInches(List<VsddViewerEstimateDetail> estimateInfo)
        {
            // Converts selected items in place, chosen by their template Number. The first group
            // is divided by 25.4 once and Numbers 14 and 16 twice. Numbers 52 and 57 go through
            // ConvertContainingDelimitersAndNumbers with CSV formatting, and 119 goes through
            // ConvertVwidthMmToInch. Because the choice is made by Number, a template that
            // renumbers its items changes which values get converted.
            foreach (VsddViewerEstimateDetail detail in estimateInfo)
            {
                if (detail.Number == 6 || detail.Number == 7 || detail.Number == 8 ||
                detail.Number == 18 || detail.Number == 30 || detail.Number == 31 || detail.Number == 32 || detail.Number == 46 ||
                detail.Number == 82 || detail.Number == 83 || detail.Number == 84 || detail.Number == 115 || detail.Number == 116)
                {
                    detail.Value = ConvertFromMMtoInches(detail.Value, 1);
                }
                else if (detail.Number == 14 || detail.Number == 16)
                {
                    // Dividing twice by 25.4 turns a square-millimetre value into square inches;
                    // 645.16 becomes about 1.
                    detail.Value = ConvertFromMMtoInches(detail.Value, 2);
                }
                else if (detail.Number == 52 || detail.Number == 57)
                {
                    // These items hold mixed text, so only their numeric pieces are converted and
                    // then written with _floatFormat.
                    detail.Value = ConvertContainingDelimitersAndNumbers(detail.Value, true);
                }
                else if (detail.Number == 119)
                {
                    detail.Value = ConvertVwidthMmToInch(detail.Value);
                }
            }
        }

        /// <summary>
        /// SEMファイルから見積り情報を取得してディクショナリに格納
        /// </summary>
        /// <param name="SEMEstimateValue">SEM情報</param>
        /// <param name="semfilePath">SEMファイルパス</param>
        /// <param name="type">パートのタイプ</param>
        /// <param name="parentName">親コンポーネント名</param>
        /// <param name="componentName">コンポーネント名</param>
        /// <param name="isOutputCsv">CSV出力用か</param>
        /// <param name="hasMergedUnfold">ProcessInstanceを持っているかどうか</param>
        private void GetEstimateInfoFromSemFilepath(
            ref Dictionary<string, string> SEMEstimateValue,
            string semfilePath, string type, string parentName, string componentName, bool isOutputCsv, bool hasMergedUnfold = false)
        {
            // Computes hole counts, areas, weights and sizes from the SEM estimate entries and
            // writes them into SEMEstimateValue. Any error is caught and logged at the end, and
            // whatever was written before the failure stays.
            try
            {
                // MOL and SM parts take their rectangle sizes from the database values already in
                // SEMEstimateValue instead of the merged unfold sizes in the SEM data.
                bool calcMol = type.Equals("MOL", StringComparison.CurrentCultureIgnoreCase);
                bool isSm = type.Equals("SM", StringComparison.CurrentCultureIgnoreCase);

                // Counts use the CSV zero form when the output is for CSV, when the part has a
                // merged unfold, or for MOL parts; otherwise they use display placeholders. Area,
                // weight and size values choose their form by isOutputCsv alone.
                bool isHaveMerdUnfold = isOutputCsv || hasMergedUnfold || calcMol;
                // calcMol is passed to the SEM reader, and a null result skips every assignment
                // below.
                List<Dictionary<string, string>> estimateInfoList = SEMHandlerWrapper.GetEstimateInfo(semfilePath, calcMol);
                    
                if (estimateInfoList != null)
                {
                    int compomentIndex = 0;

                    string tmpComponentName = componentName;

                    // With a product number the SEM file may hold several parts, so the entry
                    // whose PartName equals the component name, ignoring case, is chosen. Without
                    // one, the first entry is used.
                    if (!string.IsNullOrEmpty(parentName))
                    {
                        foreach (Dictionary<string, string> dic in estimateInfoList)
                        {
                            // Each entry must have a PartName key; a missing key throws and ends
                            // in the catch below.
                            string tmpName = dic["PartName"];
                            if (string.Compare(tmpComponentName, tmpName, true) == 0)
                            {
                                break;
                            }
                            // When no entry matches, the index ends equal to the list count, the
                            // indexer below throws, and the catch logs it, leaving the database
                            // values in place.
                            compomentIndex++;
                        }
                    }

                    // パートに出力したい見積情報のみをディクショナリに格納
                    Dictionary<string, string> tmp = estimateInfoList[compomentIndex];
                    string semUnfMergLenValue;
                    List<string> tmpList;
                    List<string> tmpList2;
                    List<string> tmpList3;
                    string sizeValue;
                    string materialValue;
                    // User id, user name and both image items are reset to the same fixed values
                    // that serve as defaults.
                    SEMEstimateValue[CnstPrtUserId] = "1";
                    SEMEstimateValue[CnstPrtUserName] = "user";
                    SEMEstimateValue[CnstPrt2dBmp] = string.Empty;
                    SEMEstimateValue[CnstPrt3dBmp] = string.Empty;
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountFormingCenterPunchUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingCenterPunchDown"]);
                    tmpList.Add(tmp["StdHoleCountStampingOneCharStampingUp"]);
                    tmpList.Add(tmp["StdHoleCountStampingOneCharStampingDown"]);
                    tmpList.Add(tmp["StdHoleCountStdHoleCount"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingDown"]);
                    // PrtHoleNum is the sum of the listed hole counts. With center punch up 4,
                    // down 2 and every other listed count empty, the CSV form gives "6".
                    SEMEstimateValue[CnstPrtHoleNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    semUnfMergLenValue = null;
                    tmpList2 = new List<string>();
                    tmpList2.Add(tmp["StdHoleCountFormingUp"]);
                    tmpList2.Add(tmp["StdHoleCountFormingDown"]);
                    tmpList2.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionUp"]);
                    tmpList2.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionDown"]);
                    tmpList2.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingUp"]);
                    tmpList2.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingDown"]);

                    tmpList3 = new List<string>();
                    tmpList3.Add(tmp["StdHoleCountFormingCenterPunchUp"]);
                    tmpList3.Add(tmp["StdHoleCountFormingCenterPunchDown"]);

                    // PrtFormingNum is the first list's sum minus the center-punch sum, kept only
                    // if positive. A sum of 10 minus 4 gives "6"; a zero or negative difference
                    // becomes "0" in CSV form or "-" on display.
                    semUnfMergLenValue = this.Subtraction(tmpList2, tmpList3);
                    SEMEstimateValue[CnstPrtFormingNum] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(semUnfMergLenValue) : this.SetNumberEstimateValue(semUnfMergLenValue);

                    // 図形数の設定:G0
                    tmpList = new List<string>();
                    tmpList.Add(tmp["OuterLoopEntityCount"]);
                    tmpList.Add(tmp["InnerLoopEntityCount"]);
                    tmpList.Add(tmp["ReferenceLineEntityCount"]);
                    tmpList.Add(tmp["MarkingLineEntityCount"]);
                    tmpList.Add(tmp["SlitLineCount"]);
                    tmpList.Add(tmp["DotCount"]);
                    // PrtPrimitiveNum adds the loop, reference line, marking line, slit and dot
                    // counts.
                    SEMEstimateValue[CnstPrtPrimitiveNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 矩形面積[mm2]の設定:DY/0
                    tmpList = new List<string>();
                    if (calcMol || isSm)
                    {
                        tmpList.Add(SEMEstimateValue[CnstPrtDevX]);
                        tmpList.Add(SEMEstimateValue[CnstPrtDevY]);
                    }
                    else
                    {
                        tmpList.Add(tmp["MergedUnfoldSizeX"]);
                        tmpList.Add(tmp["MergedUnfoldSizeY"]);
                    }
                    if (isOutputCsv)
                    {
                        // The rectangle area is the product of the two sizes, so 100 by 200 gives
                        // "20000". A missing or zero size gives "0" in CSV form or the placeholder
                        // on display.
                        SEMEstimateValue[CnstPrtRectArea] = this.MultiplicationOfOutPutCsv(tmpList);
                    }
                    else
                    {
                        SEMEstimateValue[CnstPrtRectArea] = this.Multiplication(tmpList);
                    }

                    materialValue = null;
                    tmpList = new List<string>();
                    tmpList.Add(tmp["MassPropertiesDensity"]);
                    tmpList.Add("1000");
                    // The density is multiplied by 1000 with the display-form Multiplication in
                    // both modes. A missing density therefore yields the placeholder, which the
                    // CSV-form product below counts as unusable, turning the weight into 0.
                    materialValue = this.Multiplication(tmpList);

                    // 矩形重量[Kg]の設定:DY
                    tmpList = new List<string>();
                    if (calcMol || isSm)
                    {
                        tmpList.Add(SEMEstimateValue[CnstPrtDevX]);
                        tmpList.Add(SEMEstimateValue[CnstPrtDevY]);
                        tmpList.Add(SEMEstimateValue[CnstPrtThickness]);
                    }
                    else
                    {
                        tmpList.Add(tmp["MergedUnfoldSizeX"]);
                        tmpList.Add(tmp["MergedUnfoldSizeY"]);
                        tmpList.Add(tmp[CnstDbReaderThickness]);

                    }
                    // The weight multiplies both sizes, the thickness, the scaled density and
                    // 0.001. Sizes 100 and 200, thickness 2 and density 0.00785 (scaled to 7.85)
                    // give 314.
                    tmpList.Add(materialValue);
                    tmpList.Add("0.001");

                    if (isOutputCsv)
                    {
                        SEMEstimateValue[CnstPrtRectWeight] = this.MultiplicationOfOutPutCsv(tmpList);
                    }
                    else
                    {
                        SEMEstimateValue[CnstPrtRectWeight] = this.Multiplication(tmpList);
                    }

                    // 正味面積[mm2]の設定:0
                    sizeValue = null;

                    // The net area is the merged unfold area including holes, passed through the
                    // single-value helpers so that zero or missing becomes "0" or "-".
                    if (isOutputCsv)
                    {
                        sizeValue = tmp["MergedUnfoldAreaWithHole"];
                        SEMEstimateValue[CnstPrtRealArea] = this.SetNumberEstimateValueOfOutPutCsv(sizeValue);
                    }
                    else
                    {
                        sizeValue = tmp["MergedUnfoldAreaWithHole"];
                        SEMEstimateValue[CnstPrtRealArea] = this.SetNumberEstimateValue(sizeValue);
                    }

                    // 正味重量[Kg]の設定:0
                    sizeValue = null;

                    tmpList = new List<string>();
                    tmpList.Add(tmp["MergedUnfoldAreaWithHole"]);
                    // MOL parts use the database thickness already stored in SEMEstimateValue;
                    // every other type, SM included, uses the Thickness value from the SEM entry
                    // here.
                    if (calcMol)
                    {
                        tmpList.Add(SEMEstimateValue[CnstPrtThickness]);
                    }
                    else
                    {
                        tmpList.Add(tmp[CnstDbReaderThickness]);
                    }
                    tmpList.Add(materialValue);
                    tmpList.Add("0.001");
                    if (isOutputCsv)
                    {
                        SEMEstimateValue[CnstPrtRealWeight] = this.MultiplicationOfOutPutCsv(tmpList);
                    }
                    else
                    {
                        SEMEstimateValue[CnstPrtRealWeight] = this.Multiplication(tmpList);
                    }

                    // 展開長[mm]の設定:DY
                    sizeValue = null;

                    if (isOutputCsv)
                    {
                        // The outer loop length and the part sizes in X, Y and Z are copied
                        // through the single-value helpers, so zero or missing becomes "0" or "-".
                        sizeValue = tmp["OuterLoopTotalLength"];
                        SEMEstimateValue[CnstPrtLength] = this.SetNumberEstimateValueOfOutPutCsv(sizeValue);
                    }
                    else
                    {
                        sizeValue = tmp["OuterLoopTotalLength"];
                        SEMEstimateValue[CnstPrtLength] = this.SetNumberEstimateValue(sizeValue);
                    }

                    // CX[mm]の設定:DY
                    sizeValue = null;

                    if (isOutputCsv)
                    {
                        sizeValue = tmp["PartSizeX"];
                        SEMEstimateValue[CnstPrtDimX] = this.SetNumberEstimateValueOfOutPutCsv(sizeValue);
                    }
                    else
                    {
                        sizeValue = tmp["PartSizeX"];
                        SEMEstimateValue[CnstPrtDimX] = this.SetNumberEstimateValue(sizeValue);
                    }

                    // CY[mm]の設定:DY
                    sizeValue = null;

                    if (isOutputCsv)
                    {
                        sizeValue = tmp["PartSizeY"];
                        SEMEstimateValue[CnstPrtDimY] = this.SetNumberEstimateValueOfOutPutCsv(sizeValue);
                    }
                    else
                    {
                        sizeValue = tmp["PartSizeY"];
                        SEMEstimateValue[CnstPrtDimY] = this.SetNumberEstimateValue(sizeValue);
                    }

                    // CZ[mm]の設定:DY
                    sizeValue = null;

                    if (isOutputCsv)
                    {
                        sizeValue = tmp["PartSizeZ"];
                        SEMEstimateValue[CnstPrtDimZ] = this.SetNumberEstimateValueOfOutPutCsv(sizeValue);
                    }
                    else
                    {
                        sizeValue = tmp["PartSizeZ"];
                        SEMEstimateValue[CnstPrtDimZ] = this.SetNumberEstimateValue(sizeValue);
                    }

                    // 穴総数:センタパンチ穴数の設定：上金型+下金型
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountFormingCenterPunchUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingCenterPunchDown"]);
                    // The hole totals and hole kinds below follow the same pattern: up and down
                    // values are added, in the form chosen by isHaveMerdUnfold.
                    SEMEstimateValue[CnstPrtCPNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴総数:フォーミング穴エクストルージョン穴エクストルージョンタップ穴数の設定：上金型+下金型
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingDown"]);
                    SEMEstimateValue[CnstPrtBRNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴総数:フォーミング穴タップ穴エクストルージョンタップ穴数の設定：上金型+下金型
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingTappingDown"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingUp"]);
                    tmpList.Add(tmp["StdHoleCountFormingExtrusionTappingExtrusionTappingDown"]);
                    SEMEstimateValue[CnstPrtTPNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴総数:DTP穴数
                    //SEM杭は0
                    SEMEstimateValue[CnstPrtDTPNum] = "0";

                    // 穴総数:特殊穴数の設定
                    SEMEstimateValue[CnstPrtSPNum] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(tmp["StdHoleCountStdHoleSpecialHoleCount"]) : this.SetNumberEstimateValue(tmp["StdHoleCountStdHoleSpecialHoleCount"]);

                    // 穴総数:SE穴数の設定
                    semUnfMergLenValue = null;

                    // PrtSENum repeats the forming-minus-center-punch subtraction, this time with
                    // only the plain forming counts in the first group.
                    tmpList2 = new List<string>();
                    tmpList2.Add(tmp["StdHoleCountFormingUp"]);
                    tmpList2.Add(tmp["StdHoleCountFormingDown"]);

                    tmpList3 = new List<string>();
                    tmpList3.Add(tmp["StdHoleCountFormingCenterPunchUp"]);
                    tmpList3.Add(tmp["StdHoleCountFormingCenterPunchDown"]);

                    semUnfMergLenValue = this.Subtraction(tmpList2, tmpList3);
                    SEMEstimateValue[CnstPrtSENum] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(semUnfMergLenValue) : this.SetNumberEstimateValue(semUnfMergLenValue);

                    // 穴総数:TR穴数の設定
                    //SEM杭は0
                    SEMEstimateValue[CnstPrtTRNum] = "0";

                    // 穴総数:AI穴数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountStampingAIStampingUp"]);
                    tmpList.Add(tmp["StdHoleCountStampingAIStampingDown"]);
                    SEMEstimateValue[CnstPrtAikiNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴総数:KI穴数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleCountStampingOneCharStampingUp"]);
                    tmpList.Add(tmp["StdHoleCountStampingOneCharStampingDown"]);
                    SEMEstimateValue[CnstPrtChkiNum] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 材料比重の設定
                    if (isOutputCsv)
                    {
                        // The scaled density is stored as PrtMaterialWeight through the
                        // single-value helpers.
                        SEMEstimateValue[CnstPrtMaterialWeight] = this.SetNumberEstimateValueOfOutPutCsv(materialValue);
                    }
                    else
                    {
                        SEMEstimateValue[CnstPrtMaterialWeight] = this.SetNumberEstimateValue(materialValue);
                    }

                    // 穴種類数:センタパンチ穴数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleKindFormingCenterPunchUp"]);
                    tmpList.Add(tmp["StdHoleKindFormingCenterPunchDown"]);
                    SEMEstimateValue[CnstPrtCPKinds] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴種類数:フォーミング穴エクストルージョン穴数種類数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleKindExtUp"]);
                    tmpList.Add(tmp["StdHoleKindExtDown"]);
                    SEMEstimateValue[CnstPrtBRKinds] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴種類数:タップ穴数種類数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleKindTapUp"]);
                    tmpList.Add(tmp["StdHoleKindTapDown"]);
                    SEMEstimateValue[CnstPrtTPKinds] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴種類数:DTP穴数の設定
                    //SEM杭は0
                    SEMEstimateValue[CnstPrtDTPKinds] = "0";

                    // 穴種類数:特殊穴数の設定
                    SEMEstimateValue[CnstPrtSPKinds] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(tmp["StdHoleKindStdHoleSpecialHoleCount"]) : this.SetNumberEstimateValue(tmp["StdHoleKindStdHoleSpecialHoleCount"]);

                    // 穴種類数:SE穴数の設定
                    semUnfMergLenValue = null;

                    // PrtSEKinds applies the same subtraction to the hole-kind values.
                    tmpList2 = new List<string>();
                    tmpList2.Add(tmp["StdHoleKindFormingUp"]);
                    tmpList2.Add(tmp["StdHoleKindFormingDown"]);

                    tmpList3 = new List<string>();
                    tmpList3.Add(tmp["StdHoleKindFormingCenterPunchUp"]);
                    tmpList3.Add(tmp["StdHoleKindFormingCenterPunchDown"]);

                    semUnfMergLenValue = this.Subtraction(tmpList2, tmpList3);
                    SEMEstimateValue[CnstPrtSEKinds] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(semUnfMergLenValue) : this.SetNumberEstimateValue(semUnfMergLenValue);

                    // 穴種類数:TR穴数の設定
                    //SEM杭は0
                    SEMEstimateValue[CnstPrtTRKinds] = "0";

                    // 穴種類数:AI穴数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleKindStampingAIStampingUp"]);
                    tmpList.Add(tmp["StdHoleKindStampingAIStampingDown"]);
                    SEMEstimateValue[CnstPrtAikiKinds] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 穴種類数:KI穴数の設定
                    tmpList = new List<string>();
                    tmpList.Add(tmp["StdHoleKindStampingOneCharStampingUp"]);
                    tmpList.Add(tmp["StdHoleKindStampingOneCharStampingDown"]);
                    SEMEstimateValue[CnstPrtChkiKinds] = isHaveMerdUnfold ? this.AdditionOfOutPutCsv(tmpList) : this.Addition(tmpList);

                    // 折曲げ本数／展開行数の設定
                    SEMEstimateValue[CnstPrtBendNum] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(tmp["MergedUnfoldBendLineCount"]) : this.SetNumberEstimateValue(tmp["MergedUnfoldBendLineCount"]);

                    // 曲げ回数／展開行数の設定
                    SEMEstimateValue[CnstPrtGroupBendNum] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(tmp["MergedUnfoldBendProcessCount"]) : this.SetNumberEstimateValue(tmp["MergedUnfoldBendProcessCount"]);

                    // 折曲げ本数／曲げ本数の設定
                    SEMEstimateValue[CnstPrtBendLineCount] = isHaveMerdUnfold ? this.SetNumberEstimateValueOfOutPutCsv(tmp["BendLineCount"]) : this.SetNumberEstimateValue(tmp["BendLineCount"]);
                }


            }
            catch (Exception e)
            {
                // Any failure, including a key missing from the SEM entry, is logged and not
                // rethrown; ReadSEM still marks the part as having an estimate.
                logger.Error(e);
            }
        }

        /// <summary>
        /// プログラムID指定にて曲げ情報のファイルパスを取得
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>ファイルパス</returns>
        private string GetBesFilePathFromProgramId(string programId)
        {
            // Delegates to the vault operator. GetLastBendProgram reads an empty result as "no BES
            // file", and GetEstimateInfoList loads the file whenever the result is non-null.
            return this._funcData.VaultOperator.GetBesFilePathFromProgramId(programId);
        }

        /// <summary>
        /// プログラムID指定にてブランクプログラム情報を取得
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>ファイルパス</returns>
        private string GetUtlxFilePathFromProgramId(string programId)
        {
            // Delegates to the vault operator; GetBlankEstimateValue checks the returned path with
            // File.Exists before reading it.
            return this._funcData.VaultOperator.GetUtlxFilePathFromProgramId(programId);
        }

        /// <summary>
        /// XML属性の取り出し
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="xPath">XPath</param>
        /// <returns>XML属性</returns>
        private String GetAttributeFromXPath(XmlDocument doc, String xPath)
        {
            // SelectSingleNode returns null when nothing matches, and reading Value from null
            // throws. The empty catch turns that, or an invalid XPath, into a null result. An
            // attribute node's Value is its text.
            String ret = null;
            try
            {
                ret = doc.SelectSingleNode(xPath).Value;
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Forwards to OutputEstimateCsv and discards its result; the file writing already happens
        /// on the thread that method starts.
        /// </summary>
        internal void OutputEstimateCsvAsynchronous(string programId, string fileName, string fileTypeNo, string applicationName, List<string> componentIds)
        {
            this.OutputEstimateCsv(programId, fileName, fileTypeNo, applicationName, componentIds);
        }

        /// <summary>
        /// 最新のBESファイルを取得する
        /// </summary>
        /// <param name="componentId">パートID</param>
        private string GetLastBendProgram(string componentId)
        {
            // Returns the first id, in the order the accessor lists them, whose BES file path is
            // non-empty. Returns null when the list is null or no id has a file.
            List<string> programIds = this._funcData.DBManager.GetServerHandlingComponentEstimate().GetProgramIDByCompIdAndFileType(componentId, "BES");
            string programId = null;
            if (programIds != null)
            {
                foreach (var programIdValue in programIds)
                {
                    if (!string.IsNullOrEmpty(this.GetBesFilePathFromProgramId(programIdValue)))
                    {
                        programId = programIdValue;
                        break;
                    }
                }
            }
            return programId;
        }
        /// <summary>
        /// 最新のUTLXファイルを取得する
        /// </summary>
        /// <param name="componentId">パートID</param>
        private string GetLastBlankProgram(string componentId)
        {
            // Returns the first listed UTLX program id without checking for a file, or null when
            // the list is null or empty.
            List<string> programIds = this._funcData.DBManager.GetServerHandlingComponentEstimate().GetProgramIDByCompIdAndFileType(componentId, "UTLX");
            string programId = null;
            if (programIds != null)
            {
                foreach (var programIdValue in programIds)
                {
                    programId = programIdValue;
                    break;
                }
            }
            return programId;
        }
        /// <summary>
        /// 拡張子によるファイルチェック
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>判定結果</returns>
        internal bool IsOutputTargetFileName(string fileName)
        {
            // Accepts the .BES and .UTLX extensions, ignoring case; a name without an extension
            // yields an empty extension and false.
            return Path.GetExtension(fileName).Equals(".BES", StringComparison.CurrentCultureIgnoreCase) || Path.GetExtension(fileName).Equals(".UTLX", StringComparison.CurrentCultureIgnoreCase);

        }
        /// <summary>
        /// 過去分の削除
        /// </summary>
        private void DeletePastFile()
        {
            // Runs only when auto delete is enabled. The cut-off is the current time minus the
            // configured days; with 30 days, records stamped earlier than the same moment 30 days
            // ago are removed.
            if (!this._settingAutoDelete)
            {
                return;
            }
            DateTime dtBorder = DateTime.Now.AddDays(this._settingDeleteDateSpan * -1);
            string[] files = null;
            // SINGLE prunes only the one configured file. PER_PART prunes every .CSV file directly
            // inside the per-part folder, without descending into subfolders.
            if (this._settingType == vSDDServiceEstimateSetting.CsvOutputType.SINGLE)
            {
                files = new string[] { Path.Combine(this._folderPathTypeF, this._fileNameTypeF) };
            }
            else if (this._settingType == vSDDServiceEstimateSetting.CsvOutputType.PER_PART)
            {
                files = Directory.GetFiles(this._folderPathTypeP, "*.CSV", SearchOption.TopDirectoryOnly);
            }
            foreach (string file in files)
            {
                // Each file is pruned inside its own try block, so one locked or unreadable file
                // does not stop the others.
                try
                {
                    this.DeletePastRecord(file, dtBorder);
                }
                catch (Exception ex)
                {
                    logger.Error("Fail to delete past files.");
                    logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// CSVファイルから削除対象となるレコードを除去する。
        /// </summary>
        /// <param name="filePath">デストファイルパス</param>
        /// <param name="dtBorder">削除対象になる日時</param>
        private void DeletePastRecord(string filePath, DateTime dtBorder)
        {
            // Finds the timestamp column from the template. NumberCsv is 1-based, so an item at
            // NumberCsv 5 gives index 4. Without such an item the fallback index stays, and when
            // several items match, the last one wins.
            int index = 22; // default last write time index.
            foreach (VsddViewerEstimateDetail detail in this.estimateTemplate.CsvOutputItemList)
            {
                if (detail.Name.Equals(CnstPrtLastWriteTime))
                {
                    index = detail.NumberCsv - 1;
                }
            }
            
            // Records to keep are copied to a temporary file, which replaces the original only
            // when something was removed. The finally block deletes the temporary file in every
            // case.
            string tmpFile = Path.GetTempFileName();
            logger.DebugFormat("Path.GetTempFileName 205 START value = {0}", tmpFile);
            try
            {
                bool isDeleted = false;
                bool isRemain = false;
                using (StreamWriter sw = new StreamWriter(tmpFile, true, Encoding.UTF8))
                {
                    // ReadAllLines loads the whole file before the loop, so the original is not
                    // held open while the temporary file is written.
                    foreach (string record in File.ReadAllLines(filePath, Encoding.UTF8))
                    {
                        try
                        {
                            // Splits on the delimiter only outside quotes: the lookahead accepts a
                            // delimiter only when an even number of quote marks follow it up to
                            // the end of the record. With delimiter , and quote ", the record
                            // a,"b,c",d splits into a, "b,c" and d. The comma and quote in the
                            // pattern are replaced by the template's delimiter and quotation text
                            // before the Regex is built.
                            string[] strings = new System.Text.RegularExpressions.Regex(@",(?=(?:[^""]*""[^""]*"")*[^""]*$)".Replace(",", estimateTemplate.DelimiterValue).Replace(@"""", estimateTemplate.QuotationMarksValue)).Split(record);
                            DateTime temp;
                            // A record is dropped only when it has enough fields, its field parses
                            // exactly with the fixed timestamp layout, and that time is before the
                            // cut-off. A header row, or any record whose timestamp does not parse,
                            // is kept.
                            if ((strings.Length > index) &&
                                DateTime.TryParseExact(strings[index], "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out temp) &&
                                temp < dtBorder)
                            {
                                isDeleted = true;
                            }
                            else
                            {
                                isRemain = true;
                                sw.WriteLine(record);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A record whose processing throws is logged. It is neither written
                            // nor counted, so it is missing from the file if the file gets
                            // rewritten.
                            logger.Error(ex.ToString());
                        }
                    }
                }
                // The original is overwritten only when at least one record was removed, and
                // deleted when no record was kept. A file with no lines stays unchanged.
                if (isDeleted == true)
                {
                    File.Copy(tmpFile, filePath, true);
                }
                if (isRemain == false)
                {
                    File.Delete(filePath);
                }
            }
            finally
            {
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                    logger.DebugFormat("Path.GetTempFileName 205 END value = {0}", tmpFile);
                }
            }
        }

        /// <summary>
        /// インチ出力チェック
        /// </summary>
        /// <returns>インチで出力する場合:true、ミリで出力する場合:false.</returns>
        private bool IsOutPutInch()
        {
            // Decides the unit on each call. A Customization.xml in a fixed folder under the
            // common application data folder takes precedence when it exists; otherwise the
            // current thread's culture decides, and only en-US means inches.
            bool isInch = false;

            //サーバーの付属Customization.Xmlがあるかどうか確認
            string baseFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\FENVILIN3i\\Common\\";
            string getInchInfoXmlName = "Customization.xml";
            string getInchInfoXmlPath = Path.Combine(baseFolder, getInchInfoXmlName);
            if (!string.IsNullOrEmpty(getInchInfoXmlPath) && File.Exists(getInchInfoXmlPath))
            {
                //XMLファイルを読み取り専用で開く
                FileStream fStream = null;
                StreamReader sReader = null;

                try
                {
                    // FileShare.ReadWrite lets the file be read while another process has it open
                    // for writing.
                    fStream = new FileStream(
                                    getInchInfoXmlPath,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.ReadWrite);

                    //XmlSerializerオブジェクトを作成
                    XmlSerializer serializer = new XmlSerializer(typeof(CommonCustomization));
                    //XMLファイルから読み込み、逆シリアル化する
                    CommonCustomization commonCustomization =
                        (CommonCustomization)serializer.Deserialize(fStream);

                    if (commonCustomization != null)
                    {
                        // DisplayUnitType INCH, ignoring case, selects inches. Any other value, a
                        // missing displayUnit or a deserialization error (all swallowed by the
                        // empty catch) leaves millimetres.
                        if (string.Compare(commonCustomization.displayUnit.DisplayUnitType, "INCH", true) == 0)
                        {
                            isInch = true;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    if (fStream != null)
                    {
                        fStream.Close();
                    }

                    if (sReader != null)
                    {
                        sReader.Close();
                    }
                }
            }
            else
            {
                //カルチャーが日本の場合はミリ,アメリカの場合はインチ
                CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                logger.Info("**********************" + culture.Name + "************************");
                // The culture name is compared exactly, so en-GB or en-CA stay in millimetres.
                if (culture.Name.Equals("en-US"))
                {
                    isInch = true;
                }
            }

            return isInch;
        }

        /// <summary>
        /// vSDDEstimationCriteriaInfosをインチで計算した見積もり情報を取得する
        /// </summary>
        /// <param name="infos">見積もり情報</param>
        /// <returns>見積もり情報（インチ）</returns>
        private vSDDEstimationCriteriaInfos ConvertEstimationToinches(vSDDEstimationCriteriaInfos infos)
        {
            // The new object gets the same dictionary references, so the conversions below also
            // change the dictionaries of the object passed in.
            vSDDEstimationCriteriaInfos ret = new vSDDEstimationCriteriaInfos();
            ret.PartsInfo = infos.PartsInfo;
            ret.BendingInfos = infos.BendingInfos;
            ret.BlankInfos = infos.BlankInfos;
            ret.IsCalculatedOnInch = infos.IsCalculatedOnInch;

            // PartsInfo is null for SDD and SDD-B parts, so this check handles that case.
            if (ret.PartsInfo != null)
            {
                // パートの情報からインチの値を計算し値を格納する
                List<string> list = new List<string>(ret.PartsInfo.Keys);
                foreach (string key in list)
                {
                    // The seven listed part keys are divided by 25.4 once, and the PrtRectArea and
                    // PrtRealArea keys twice; keys are compared exactly.
                    if (string.Compare(key, ComEstimateCsv.CnstPrtThickness) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtDevX) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtDevY) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtLength) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtDimX) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtDimY) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtDimZ) == 0)
                    {
                        ret.PartsInfo[key] = this.ConvertFromMMtoInches(ret.PartsInfo[key], 1);
                    }
                    else if (string.Compare(key, ComEstimateCsv.CnstPrtRectArea) == 0 ||
                        string.Compare(key, ComEstimateCsv.CnstPrtRealArea) == 0)
                    {
                        ret.PartsInfo[key] = ConvertFromMMtoInches(ret.PartsInfo[key], 2);
                    }
                }
            }

            if (ret.BendingInfos != null)
            {
                // 曲げプログラムの情報からインチの値を計算し値を格納する
                foreach (IDictionary<string, string> bendValues in ret.BendingInfos)
                {
                    List<string> subList = new List<string>(bendValues.Keys);
                    foreach (string key in subList)
                    {
                        // BndBendLength is divided once. The punch and die division-size strings
                        // are converted piece by piece without CSV formatting, and BndVSizeProcess
                        // is converted per CnstVwidthSplit part.
                        if (string.Compare(key, ComEstimateCsv.CnstBndBendLength) == 0)
                        {
                            bendValues[key] = this.ConvertFromMMtoInches(bendValues[key], 1);
                        }
                        else if (string.Compare(key, ComEstimateCsv.CnstBndPncDivisionSize) == 0 ||
                                 string.Compare(key, ComEstimateCsv.CnstBndDaiDivisionSize) == 0)
                        {
                            bendValues[key] = this.ConvertContainingDelimitersAndNumbers(bendValues[key], false);
                        }
                        else if (string.Compare(key, ComEstimateCsv.CnstBndVSizeProcess) == 0)
                        {
                            bendValues[key] = ConvertVwidthMmToInch(bendValues[key]);
                        }
                    }
                }
            }

            if (ret.BlankInfos != null)
            {
                // 板取りプログラムの情報からインチの値を計算し値を格納する
                foreach (IDictionary<string, string> blankValues in ret.BlankInfos)
                {
                    List<string> subList = new List<string>(blankValues.Keys);
                    foreach (string key in subList)
                    {
                        // The three blank length keys and the two master sheet sizes are divided
                        // once; counts, times and ratios are left as they are.
                        if (string.Compare(key, ComEstimateCsv.CnstBlnkPathLength) == 0 ||
                            string.Compare(key, ComEstimateCsv.CnstBlnkHoleLength) == 0 ||
                            string.Compare(key, ComEstimateCsv.CnstBlnkForwardLength) == 0 ||
                            string.Compare(key, ComEstimateCsv.CnstBlnkMasterSheetX) == 0 ||
                            string.Compare(key, ComEstimateCsv.CnstBlnkMasterSheetY) == 0)
                        {
                            blankValues[key] = ConvertFromMMtoInches(blankValues[key], 1);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts each CnstVwidthSplit-separated part separately and rejoins them, so
        /// "25.4::50.8" becomes "1::2". Non-numeric parts stay as they were, and null or empty
        /// input gives an empty string.
        /// </summary>
        private string ConvertVwidthMmToInch(string vWidth)
        {
            if (string.IsNullOrEmpty(vWidth))
            {
                return string.Empty;
            }

            string[] splitValues = vWidth.Split(new string[] { ComEstimateCsv.CnstVwidthSplit }, StringSplitOptions.None);

            List<string> outPutValues = new List<string>();

            foreach (string splitValue in splitValues)
            {
                string cnvVal = string.Empty;
                cnvVal = ConvertFromMMtoInches(splitValue, 1);
                outPutValues.Add(cnvVal);
            }

            return string.Join(ComEstimateCsv.CnstVwidthSplit, outPutValues);
        }

        /// <summary>
        /// 指定された値を指定された回数インチ換算した値を戻す
        /// </summary>
        /// <param name="targetValue">換算対象</param>
        /// <param name="calculationsCount">換算回数</param>
        /// <returns>換算された値</returns>
        private string ConvertFromMMtoInches(string targetValue, int calculationsCount)
        {
            // Divides a numeric value by 25.4 calculationsCount times. Empty, null or non-numeric
            // input is returned unchanged, so placeholders pass through. "50.8" with count 1 gives
            // "2".
            string convertedValue = targetValue;
            if (!string.IsNullOrEmpty(targetValue))
            {
                Double temporary = -1;
                if (Double.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out temporary))
                {
                    for (int calcCount = 0; calcCount < calculationsCount; calcCount++)
                    {
                        temporary = temporary / 25.4;
                    }
                    // Invariant formatting keeps the dot separator and full double precision;
                    // _floatFormat rounding is applied only later, by GenerateEstimateInfoCSV for
                    // float items.
                    convertedValue = temporary.ToString(CultureInfo.InvariantCulture);
                }
            }
            return convertedValue;
        }

        /// <summary>
        /// Converts the numbers inside a mixed string; it is used for BndPncDivisionSize,
        /// BndDaiDivisionSize and template items 52 and 57. Each -, space, :, L or R is surrounded
        /// by line breaks and the string is split there, with empty pieces removed. Numeric pieces
        /// are divided by 25.4, other pieces are copied, and all are joined back together. With the
        /// default float format and isOutPutCsv true, "254-508" becomes "10.00000-20.00000".
        /// </summary>
        private string ConvertContainingDelimitersAndNumbers(string targetValue, bool isOutPutCsv)
        {
            string result = targetValue;
            string outputValue = string.Empty;
            result = Regex.Replace(result, "[- :LR]", Environment.NewLine + "$&" + Environment.NewLine);
            string[] separators = { Environment.NewLine };
            string[] conversionTargets = result.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string conversionTarget in conversionTargets)
            {
                double doubleConversion = -1;
                float floatConversion = -1;
                if (Double.TryParse(conversionTarget, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleConversion)
                    && float.TryParse(conversionTarget, NumberStyles.Number, CultureInfo.InvariantCulture, out floatConversion))
                {
                    double sizeConversion;
                    // The piece is parsed as float and then read back as double from the float's
                    // text, so the value carries float precision before the division.
                    double.TryParse(floatConversion.ToString(CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out sizeConversion);
                    sizeConversion /= 25.4;
                    if (isOutPutCsv)
                    {
                        outputValue += sizeConversion.ToString(_floatFormat);
                    }
                    else
                    {
                        // Without CSV formatting the double is written with the current culture's
                        // default format, unlike ConvertFromMMtoInches, which uses the invariant
                        // culture.
                        outputValue += sizeConversion.ToString();
                    }
                }
                else
                {
                    outputValue += conversionTarget;
                }
            }

            return outputValue;
        }

        /// <summary>
        /// OutputCsvメソッドに渡す用の情報を格納するクラス。
        /// 出力先、出力内容、上書き出力有無を格納する。
        /// </summary>
        class OutputCsvInfo
        {
            /// <summary>
            /// OutputEstimateCsv sets outputPath and isAppend per part from the output type;
            /// outputCsvString may begin with the title row.
            /// </summary>
            public string outputPath = string.Empty;
            public string outputCsvString = string.Empty;
            public bool isAppend = false;
        }
    }
}
