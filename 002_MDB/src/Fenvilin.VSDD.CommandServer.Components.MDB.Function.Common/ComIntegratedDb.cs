/*
 * Decides whether a VSDD component and its Sdd counterpart differ in modification time by more
 * than a tolerance, and which side is newer. compareDocumentModifyDate loads the component through
 * FuncLoadComponent and takes the VSDD time from the component or from the SEM model update table.
 * It fetches the Iga or Bmf date from ComSddController by part name and compares the two with
 * CompareDateTimeSpan. It returns the component ID when the side that should drive processing is
 * newer, otherwise an empty string. The part name, path and both dates stay in properties for the
 * caller to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;

using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    public class ComIntegratedDb
    {
        /// <summary>
        /// Set only by the FuncData constructor. loadUpdateTime reads it for the FlatLayout and
        /// MergedUnfold cases, so those document types need an instance built that way.
        /// </summary>
        private Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbSemModelUpdateTime dbSemModelUpdateTime; //AFC用

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal enum SddDocumentType
        {
            Iga, Bmf
        }

        internal enum VsddDocumentType
        {
            Default, FlatLayout, MergedUnfold
        }

        /// <summary>
        /// Default tolerance in seconds; two times closer than this count as the same time.
        /// </summary>
        internal const double SameTimeDifferenceSecond = 60.0;

        //SDDへの参照資材IDを処理する際に、時間差が発生した場合に参照とみなす時間差
        internal static string DifferenceSecondConfig = System.Configuration.ConfigurationManager.AppSettings["IntegratedDbSameTimeDifferenceSecond"];

        /// <summary>
        /// SDDのほうが新しかったら、true
        /// </summary>
        /// <param name="dtVsdd"></param>
        /// <param name="dtSdd"></param>
        /// <returns></returns>
        internal static bool isSddLatest(DateTime dtVsdd, DateTime dtSdd)
        {
            // True only when the Sdd time is later than the VSDD time by more than the tolerance.
            // A difference within the tolerance gives false here and in isVsddLatest.
            if (-1 == CompareDateTimeSpan(dtVsdd, dtSdd))
            {
                return true;
            }
            return false;
        }

        internal static bool isVsddLatest(DateTime dtVsdd, DateTime dtSdd)
        {
            if (1 == CompareDateTimeSpan(dtVsdd, dtSdd))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 1 when dtFrom is later than dtTo by more than the tolerance, -1 when it is
        /// earlier by more than the tolerance, and 0 otherwise, including exactly at the tolerance.
        /// The tolerance is the config value when it parses as an int, else 60 seconds. Example
        /// with 60: from 10:01:30 to 10:00:00 is +90 s and returns 1, while from 10:00:30 is +30 s
        /// and returns 0. Each call also writes its result to the console.
        /// </summary>
        internal static int CompareDateTimeSpan(DateTime dtFrom, DateTime dtTo)
        {
            double span = SameTimeDifferenceSecond;
            if (null != DifferenceSecondConfig)
            {
                int spanConf = 0;
                if (int.TryParse(DifferenceSecondConfig, out spanConf))
                {
                    span = spanConf;
                }
            }

            TimeSpan timeSpan = dtFrom - dtTo;
            double totalsecond = timeSpan.TotalSeconds;

            if (span < totalsecond)
            {
                System.Console.WriteLine("From:{0}  To:{1}  Result:{2}", dtFrom.ToString(), dtTo.ToString(), "FROM is the latest.");
                return 1;
            }
            else if ((-span) > totalsecond)
            {
                System.Console.WriteLine("From:{0}  To:{1}  Result:{2}", dtFrom.ToString(), dtTo.ToString(), "TO is the latest.");
                return -1;
            }
            System.Console.WriteLine("From:{0}  To:{1}  Result:{2}", dtFrom.ToString(), dtTo.ToString(), "SameTime");
            return 0;
        }

        internal static bool HasSemFile(string type)
        {
            // The type comparison ignores case, so "sem" and "SEM" both match.
            if (   (0 == string.Compare("ASSY", type, true))
                || (0 == string.Compare("SEM", type, true))
                || (0 == string.Compare("SM", type, true))
                || (0 == string.Compare("MOL", type, true)) )
            {
                return true;
            }
            return false;
        }

        FuncLoadComponent _loadComponent = null;
        Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComSddController _sddControler = null;

        /// <summary>
        /// This constructor leaves dbSemModelUpdateTime unset, so only the Default VSDD document
        /// type can be used with it.
        /// </summary>
        internal ComIntegratedDb(FuncLoadComponent loadComponent, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComSddController sddControler)
        {
            this._loadComponent = loadComponent;
            this._sddControler = sddControler;
        }
        /// <summary>
        /// IDb活性のときに使用する。
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="sddControler"></param>
        internal ComIntegratedDb(FuncData funcData, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComSddController sddControler)
        {
            this._loadComponent = new FuncLoadComponent(funcData);
            this._sddControler = sddControler;
            this.dbSemModelUpdateTime = funcData.DBManager.GetServerHandlingSemModelUpdateTime(); //AFC用
        }

        private string _partName = string.Empty;
        internal string PartName
        {
            get { return this._partName; }
        }
        private string _elementPath = string.Empty;
        internal string ElementPath
        {
            get { return this._elementPath; }
        }
        private DateTime _vsddModifyDate = DateTime.MinValue;
        internal DateTime VsddModifyDate
        {
            get { return this._vsddModifyDate; }
        }
        private DateTime _sddModifyDate = DateTime.MinValue;
        internal DateTime SddModifyDate
        {
            get { return this._sddModifyDate; }
        }

        internal string compareDocumentModifyDate(string componentId, SddDocumentType sddDocumnetType, bool isSourceSdd = false)
        {
            return this.compareDocumentModifyDate(componentId, sddDocumnetType, VsddDocumentType.Default, isSourceSdd);
        }

        internal string compareDocumentModifyDate(string componentId, SddDocumentType sddDocumnetType, VsddDocumentType vsddDocumnetType, bool isSourceSdd = false)
        {
            // Resetting the result properties first means an early return leaves empty strings and
            // DateTime.MinValue, not values from an earlier call.
            this._partName = string.Empty;
            this._elementPath = string.Empty;
            this._vsddModifyDate = DateTime.MinValue;
            this._sddModifyDate = DateTime.MinValue;

            string realId = Component.GetRealId(componentId);
            IDictionary<string, object> item;
            try
            {
                IEntityKey componentKey = new EntityKey(realId, string.Empty);
                // A null item and a NotFoundIdFromPathException both end the comparison with an
                // empty string.
                item = this._loadComponent.LoadComponent(null, componentKey);
                if (null == item)
                {
                    return string.Empty;
                }
            }
            catch (NotFoundIdFromPathException)
            {
                return string.Empty;
            }

            DateTime modifyDate = (DateTime)item[ComponentsConst.LoadComponentDataNames[7]];
            // The component's own time is passed as the fallback that loadUpdateTime returns for
            // the Default document type.
            this._vsddModifyDate = this.loadUpdateTime(vsddDocumnetType, realId, modifyDate);
            this._partName = (string)item[ComponentsConst.LoadComponentDataNames[2]];
            string type = (string)item[ComponentsConst.LoadComponentDataNames[3]];
            this._elementPath = (string)item["Path"];
            // Types other than ASSY, SEM, SM and MOL are logged and skipped, with the part name,
            // path and VSDD date left set.
            if (!HasSemFile(type))
            {
                log.Info(string.Format("VSDD data type is {0}. This type is not target", type));
                return string.Empty;
            }

            if (null == this._sddControler)
            {
                return string.Empty;
            }
            string resDate = string.Empty;
            // Any value other than Iga falls to the Bmf branch.
            if (SddDocumentType.Iga == sddDocumnetType)
            {
                resDate = this._sddControler.LoadIgaModifyDate(this._partName);
            }
            else  //SddDocumentType.Bmf == sddDocumnetType
            {
                resDate = this._sddControler.LoadBmfModifyDate(this._partName);
            }
            // An empty date from the controller ends the method with an empty string, and no
            // comparison is made.
            if (string.IsNullOrEmpty(resDate))
            {
                return string.Empty;
            }
            // ParseExact throws FormatException when the controller's string does not match this
            // format. With a null provider, the / and : in the format use the current culture's
            // separators.
            this._sddModifyDate = DateTime.ParseExact(resDate, "yyyy/MM/dd HH:mm:ss", null);

            //SDDへの参照資材の場合は、SDDの更新日が大きい場合のみ処理する。そのためVSDD用のメソッドで処理を返す
            if (isSourceSdd)
            {
                // For components that reference Sdd the check is inverted, so the ID is returned
                // only when VSDD is newer beyond the tolerance.
                if (isVsddLatest(this._vsddModifyDate, this._sddModifyDate))
                {
                    log.Info(string.Format("vSDD data is latest. VSDD:{0} SDD:{1}", this._vsddModifyDate, this._sddModifyDate));
                    return componentId;
                }
            }
            else
            {
                if (isSddLatest(this._vsddModifyDate, this._sddModifyDate))
                {
                    log.Info(string.Format("SDD data is latest. VSDD:{0} SDD:{1}", this._vsddModifyDate, this._sddModifyDate));
                    return componentId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the VSDD document type to the time to compare. FlatLayout and MergedUnfold query
        /// the SEM model update table by component ID, and any other value returns
        /// componentLastWriteTime unchanged.
        /// </summary>
        private DateTime loadUpdateTime(VsddDocumentType documentType, string componentId, DateTime componentLastWriteTime)
        {
            //FlatLayout, MergedUnfold
            DateTime resutl = DateTime.MinValue;
            switch (documentType)
            {
                case VsddDocumentType.FlatLayout:
                    resutl = this.dbSemModelUpdateTime.SelectFlatLayout(componentId);
                    break;
                case VsddDocumentType.MergedUnfold:
                    resutl = this.dbSemModelUpdateTime.SelectMergedUnfold(componentId);
                    break;
                default:
                    resutl = componentLastWriteTime;
                    break;
            }
            return resutl;
        }
    }
}
