/*
 * Removes Blanking programs for one machine from the SDD components tied to a part or an assembly.
 * After the key is resolved to a path, GetSddIds finds SDD component ids by the same rules as
 * FuncDeleteIGAinTypeSDD. Each id is then handled one of two ways. If
 * GetCountBMFandToolSetupWithoutMachine returns zero for it and machineName, the component is
 * deleted whole through FuncDeleteComponent. Otherwise the component stays and only the program
 * ids returned for that machine are deleted through FuncDeleteProgram.
 */
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Sdd.Element;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Sdd.Element.Attribute;
using System;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteSY5inTypeSDD : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteSY5inTypeSDD(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping calls through one object wait for
        /// each other. Other instances are not held back.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteSY5inTypeSDD(CommandContext commandContext, IEntityKey componentKey, string machineName, string computerName, string userName, string applicationName)
        {
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }

            try
            {
                logger.Debug("Before DeleteSY5inTypeSDD();");

                // When only a handle is given, the path is found from the real id and stored into
                // the caller's key object.
                if (componentKey.Path == null)
                {
                    string id = Component.GetRealId(componentKey.Handle);
                    Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent component = FuncData.DBManager.GetServerHandlingComponent();
                    componentKey.Path = component.FindComponentPath(id);
                }

                // SY5タイプじゃなかったら終わる
                if (string.IsNullOrEmpty(componentKey.Path))
                {
                    // Returns with nothing deleted when no component path was found for the
                    // handle.
                    return;
                }

                List<string> sddIdList = GetSddIds(componentKey.Path);
                foreach (var sddId in sddIdList)
                {
                    // 削除対象のコンポーネントか？
                    if (IsDeleteComponent(sddId, machineName))
                    {
                        var funcDeleteComponent = new FuncDeleteComponent(FuncData);
                        funcDeleteComponent.DeleteComponent(null, new EntityKey(sddId, null), false, computerName, userName, applicationName);
                        continue;
                    }

                    // プログラムのみ削除
                    var programIdList = GetProgramIds(sddId, machineName);
                    // Each program id is deleted with its own FuncDeleteProgram and without a
                    // command context.
                    foreach (var programId in programIdList)
                    {
                        var funcDeleteProgram = new FuncDeleteProgram(FuncData);
                        funcDeleteProgram.DeleteProgram(null, programId);
                    }
                }
            }
            finally
            {
                logger.Debug("After DeleteSY5inTypeSDD();");
            }
        }

        /// <summary>
        /// A SEM or MOL path maps to the SDD of the same title in its parent folder. An ASSY path
        /// maps to the SDDs named after each SEM or MOL child, looked up in the assembly's parent
        /// folder. Duplicate ids are dropped, and other types give an empty list.
        /// </summary>
        private List<string> GetSddIds(string partsPath)
        {
            List<string> sddIdList = new List<string>();
            string sddId = string.Empty;
            string sddPath = string.Empty;

            string elementTitle = vSDDPath.GetElementTitle(partsPath);
            string elementType = vSDDPath.GetElementType(partsPath);
            // SY5＋SDDが直接指定されていたら
            if (string.Compare(elementType, "SEM", true) == 0 ||
                string.Compare(elementType, "MOL", true) == 0)
            {
                string parentFolderPath = vSDDPath.GetParentFolderPath(partsPath);
                string sddFileName = string.Concat(elementTitle, vSDDPath.TypeSeparatorChar, "SDD");
                sddPath = vSDDPath.Combine(parentFolderPath, sddFileName);

                sddId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, sddPath, false);
                if (!string.IsNullOrEmpty(sddId))
                {
                    sddIdList.Add(sddId);
                }
            }
            // 合成
            else if (string.Compare(elementType, "ASSY", true) == 0)
            {
                var subComponents = new List<string>();
                var componentDictionary = new Dictionary<string, string>();
                try
                {
                    var funcFindSubComponents = new FuncFindSubComponents(FuncData);
                    // 子カテゴリの取得
                    componentDictionary = funcFindSubComponents.FindSubComponents(null, partsPath, null);
                }
                catch (NotFoundIdFromPathException)
                {
                    // 子がいない場合はreturnも可
                }

                // If the assembly path has no id, FindSubComponents throws and the dictionary
                // stays empty, so this returns an empty list.
                foreach (var componentPath in componentDictionary)
                {
                    elementTitle = vSDDPath.GetElementTitle(componentPath.Value);
                    elementType = vSDDPath.GetElementType(componentPath.Value);

                    if (string.Compare(elementType, "SEM", true) == 0 ||
                        string.Compare(elementType, "MOL", true) == 0)
                    {
                        string parentFolderPath = vSDDPath.GetParentFolderPath(partsPath);
                        string sddFileName = string.Concat(elementTitle, vSDDPath.TypeSeparatorChar, "SDD");
                        sddPath = vSDDPath.Combine(parentFolderPath, sddFileName);

                        sddId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, sddPath, false);
                        if (!string.IsNullOrEmpty(sddId) && !sddIdList.Contains(sddId))
                        {
                            sddIdList.Add(sddId);
                        }
                    }
                }
            }

            return sddIdList;
        }

        /// <summary>
        /// True when the count for this SDD and machine is zero. The component is then removed
        /// entirely instead of just its programs.
        /// </summary>
        private bool IsDeleteComponent(string sddId, string machineName)
        {
            bool result = false;
            if (FuncData.DBManager.GetServerHandlingToolSetup().GetCountBMFandToolSetupWithoutMachine(sddId, machineName) == 0)
            {
                result = true;
            }
            
            return result;
        }

        /// <summary>
        /// The empty operation id, the task type Blanking and the machine name select the programs.
        /// The list from GetProgramIDsByKeys is returned as is, with no filtering here.
        /// </summary>
        private List<string> GetProgramIds(string sddId, string machineName)
        {
            var programIds = new List<string>();
            string operationID = string.Empty; // ALL
            string taskType = "Blanking";
            return FuncData.DBManager.GetServerHandlingPIOperator().GetProgramIDsByKeys(sddId, operationID, taskType, machineName);
        }
    }
}
