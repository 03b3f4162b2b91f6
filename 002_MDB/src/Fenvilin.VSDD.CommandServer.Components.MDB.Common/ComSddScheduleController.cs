/*
 * Gives the component layer bend-schedule operations on the SDD database through a BendSchedule
 * built over the connection that a FuncData opens. Most methods pass their arguments straight to
 * BendSchedule. State shared by every instance sits in static members: a setting for whether bend
 * schedules run with SDD, read lazily from vSDDSystem service settings with -1 meaning not read
 * yet. IsExistSddServer combines that setting with BendSchedule's own static SDD check. Two
 * methods add logic of their own: LoadScheduleName works out the next schedule name from the
 * highest existing one, and Create turns status bits on the registered rows into an error list.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Sdd.Common;
using Fenvilin.VSDD.Shell;
using System;
using System.Collections.Generic;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    internal class ComSddScheduleController
    {
        internal ComSddScheduleController(FuncData funcData)
        {
            // Connects before reading SddDbManager, since BendSchedule is built from it.
            funcData.ConnectSdd();

            _bendSchedule = new BendSchedule(funcData.SddDbManager);
        }

        /// <summary>
        /// Private, so an instance cannot exist without a connected BendSchedule.
        /// </summary>
        private ComSddScheduleController(){ }

        /// <summary>
        /// Returns true only when the setting is exactly 1 and BendSchedule reports ExistSddDb. Any
        /// other setting value, or any other check status, gives false. Reading this may trigger
        /// the lazy settings load below.
        /// </summary>
        public static bool IsExistSddServer
        {
            get
            {
                //ベンドスケジュール管理がSDD連携で動作している場合で、且つ同期システムからSDDDBが存在している情報を得られていれば
                if ((1 == ComSddScheduleController.BendScheduleOperationWithSddEnable) && (BendSchedule.IsExistSddServer == BendSchedule.ExistSddCheckStatus.ExistSddDb))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// The first get with the cache at -1 loads the value from service settings, and later gets
        /// return the cached value. The setter overwrites the cache, and setting -1 makes the next
        /// get load it again.
        /// </summary>
        public static int BendScheduleOperationWithSddEnable
        {
            get
            {
                if (_bendScheduleOperationWithSdd == -1)
                {
                    _bendScheduleOperationWithSdd = (new vSDDSystem()).LoadServiceSettingBendScheduleOperationWithSdd();
                }
                return _bendScheduleOperationWithSdd;
            }
            set
            {
                _bendScheduleOperationWithSdd = value;
            }
        }
        /// <summary>
        /// Reloads the setting without checking the cache, so changes in the service settings are
        /// picked up.
        /// </summary>
        public static void ReadBendScheduleOperationWithSddEnable()
        {
            _bendScheduleOperationWithSdd = (new vSDDSystem()).LoadServiceSettingBendScheduleOperationWithSdd();
        }


        private BendSchedule _bendSchedule;
        /// <summary>
        /// Static, so one cached value is shared by all instances; -1 means not loaded yet.
        /// </summary>
        private static int _bendScheduleOperationWithSdd = -1;

        internal string LoadScheduleNameMaxSerialNo()
        {
            return _bendSchedule.LoadScheduleNameMaxSerialNo();
    }

    internal bool IsExistScheule(string scheduleName)
        {
            return _bendSchedule.IsExist(scheduleName);
        }
    
        internal string LoadScheduleName()
        {
            string maxScheduleName = LoadScheduleNameMaxSerialNo();
            // Expects the highest name to hold a three-digit decimal serial at character positions
            // 7 to 9. A name shorter than 10 characters throws ArgumentOutOfRangeException, and
            // non-digits there throw FormatException.
            int serial = Int32.Parse(maxScheduleName.Substring(7, 3));
         
            StringBuilder sb = new StringBuilder();
            sb.Append(maxScheduleName.Substring(0, 7));
            // Keeps the first seven characters, adds one to the serial, pads it to at least three
            // digits and appends "S". For example, a highest name of "ABCDEFG041X" gives
            // "ABCDEFG042S". A serial of 999 becomes "1000", which makes the name one character
            // longer, and any characters after position 9 are replaced by the "S".
            sb.Append(String.Format("{0:000}",(serial + 1)));
            sb.Append("S");
            return sb.ToString();
        }

        internal Dictionary<string, ScheduleSrch> LoadSchedules(List<string> scheduleNameInList)
        {
            return _bendSchedule.LoadSchedules(scheduleNameInList);
        }

        internal Dictionary<string, ScheduleDataSrch> SearchData(string condWorkCenterNo,
                                                                 string condScheduleName,
                                                                 string condPartName,
                                                                 string condLayout,
                                                                 string condProductNo,
                                                                 string condDeliveryDateMatch,
                                                                 string condDeliveryDateFrom, string condDeliveryDateTo)
        {
            return _bendSchedule.SearchData(condWorkCenterNo,
                                            condScheduleName,
                                            condPartName,
                                            condLayout,
                                            condProductNo,
                                            condDeliveryDateMatch,
                                            condDeliveryDateFrom,
                                            condDeliveryDateTo);
        }

        internal Dictionary<string, ScheduleDataSrch> LoadScheduleData(List<string> scheduleNameIn)
        {
            return _bendSchedule.LoadScheduleData(scheduleNameIn);
        }

        /// <summary>
        /// The error scan reads Status from the same ScheduleDataCrt objects after
        /// BendSchedule.Create has run, so it sees whatever status Create left on them.
        /// </summary>
        internal List<BendScheduleSvError> Create(KeyValuePair<ScheduleCrt, List<ScheduleDataCrt>> scheduleDataList)
        {
            _bendSchedule.Create(scheduleDataList);

            return getErrorListFromRegistData(scheduleDataList);
        }

        internal List<BendScheduleSvError> getErrorListFromRegistData(KeyValuePair<ScheduleCrt, List<ScheduleDataCrt>> registData)
        {
            // Comes back empty when no row is flagged, and also when the data list is empty.
            List<BendScheduleSvError> errList = new List<BendScheduleSvError>();

            foreach (ScheduleDataCrt data in registData.Value)
            {
                //Shift_Key_Flag if Component registrated, Get Error Status of Registing Data
                if (((((UInt32)data.Status) & 0x00000001) == 0x00000001))
                {
                    // Only the lowest status bit is tested: a status of 3 is reported and a status
                    // of 2 is not. Each error copies the row's part, machine and product names and
                    // always carries CERR_REGIST.
                    BendScheduleSvError err = new BendScheduleSvError();
                    err.PartName = data.PartName;
                    err.MachineName = data.MachineName;
                    err.ProductNo = data.ProductNo;
                    err.ErrorCode = BendScheduleSvError.RegistError.CERR_REGIST;
                    errList.Add(err);
                }
            }
            return errList;
        }

        internal string LoadMachineName(string workCenterNo)
        {
            return _bendSchedule.LoadMachineName(workCenterNo);
        }

        /// <summary>
        /// Returns a ScheduleCrt, the same key type that Create takes in its KeyValuePair.
        /// </summary>
        internal ScheduleCrt PreCreate(string workCenterNo, string machineName, string scheduleName, List<ScheduleDataCrt> scheduleDataList)
        {
            return _bendSchedule.PreCreate(workCenterNo, machineName, scheduleName, scheduleDataList);
        }

        internal void Copy(string scheduleNameFrom, string scheduleNameTo)
        {
            _bendSchedule.Copy(scheduleNameFrom, scheduleNameTo);
        }

        internal void Delete(string scheduleName)
        {
            _bendSchedule.Delete(scheduleName);
        }

        internal void DeleteData(string scheduleName,int order)
        {
            _bendSchedule.DeleteData(scheduleName, order);
        }

        internal void Rename(string scheduleNameFrom, string scheduleNameTo)
        {
            _bendSchedule.Rename(scheduleNameFrom, scheduleNameTo);
        }

        internal void Update(string scheduleName, int orderNo, string deliveryDate, int? productQuantity)
        {
            _bendSchedule.Update(scheduleName, orderNo, deliveryDate, productQuantity);
        }

        internal void UpdateProcessStart(string scheduleName, int orderNo)
        {
            _bendSchedule.UpdateProcessStart(scheduleName, orderNo);
        }

        internal void UpdateProcessreResult(string scheduleName, int orderNo, int nonDefective, int defective)
        {
            _bendSchedule.UpdateProcessreResult(scheduleName, orderNo,nonDefective,defective);
        }

        internal void UpdateProcessFinish(string scheduleName, int orderNo)
        {
            _bendSchedule.UpdateProcessFinish(scheduleName, orderNo);
        }

        internal void ChangeDataOrder(string workCenterNo, string scheduleName, SortedDictionary<int, int> order)
        {
            _bendSchedule.ChangeDataOrder(workCenterNo, scheduleName, order);
        }

    }
}
