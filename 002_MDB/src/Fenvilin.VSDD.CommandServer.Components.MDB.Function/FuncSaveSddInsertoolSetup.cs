/*
 * Saves one imported process record. SaveSddInsertoolSetup flattens the fields of
 * ProcessInformationData into a dictionary of column name to string and hands it, with the program
 * keys, to FuncdoUpdateToolSetupAdditionals. It then uploads each program document under the same
 * keys through FuncUploadProgramDocumentByKeys. How an empty field is written depends on
 * AddValueNotSet: the column is left out, stored as null, or stored as an empty string. The
 * helpers use Dictionary.Add, so each column name may be added only once per call or an
 * ArgumentException is thrown.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// SddImport Setting 保存
    /// </summary>
    public class FuncSaveSddInsertoolSetup : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        string logMsaaege = "SddjImport {0}";

        /// <summary>
        /// 値がなかったときに下どういう処理にするか
        /// </summary>
        private enum AddValueNotSet
        {
            /// <summary>
            /// The column is not added, so the update step receives no value for it.
            /// </summary>
            None,
            /// <summary>
            /// The column is added with a null value.
            /// </summary>
            NULL,
            /// <summary>
            /// The column is added with an empty string.
            /// </summary>
            Empty
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncSaveSddInsertoolSetup(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// The tool-setup update runs before any document upload, so a failure there leaves every
        /// document unsent. programDocuments must not be null, since the loop reads it directly.
        /// procData is only read here.
        /// </summary>
        public void SaveSddInsertoolSetup(CommandContext commandContext, string componentId, ref ProcessInformationData procData, List<DocumentData> programDocuments, string clientName, string userName, string applicationName)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // These four columns are written with the indexer instead of Add, and each is simply
            // omitted when its value is empty.
            if (!string.IsNullOrEmpty(procData.MaterialSizeX))
            {
                parameters["MaterialSizeX"] = procData.MaterialSizeX;
            }
            if (!string.IsNullOrEmpty(procData.MaterialSizeY))
            {
                parameters["MaterialSizeY"] = procData.MaterialSizeY;
            }
            if (!string.IsNullOrEmpty(procData.MaterialName))
            {
                parameters["MaterialName"] = procData.MaterialName;
            }
            if (!string.IsNullOrEmpty(procData.ProgramComment))
            {
                parameters["ProgramComment"] = procData.ProgramComment;
            }
            // ProcessStatus is always present, written as the string "true" or "false".
            if (procData.ProcessStatus)
            {
                parameters["ProcessStatus"] = "true";
            }
            else
            {
                parameters["ProcessStatus"] = "false";
            }
            
            // Example: an empty InstanceName is stored as null, an empty MergedUnfold adds no
            // column, and an empty AssySetupName further down is stored as "".
            setValidDataString("InstanceName", procData.InstanceName, AddValueNotSet.NULL, ref parameters);
            setValidDataString("InstanceComment", procData.InstanceComment, AddValueNotSet.NULL, ref parameters);
            setValidDataString("MergedUnfold", procData.MergedUnfold, AddValueNotSet.None, ref parameters);
            setValidDataString("SizeX", procData.SizeX, AddValueNotSet.None, ref parameters);
            setValidDataString("SizeY", procData.SizeY, AddValueNotSet.None, ref parameters);
            setValidDataString("LineCount", procData.LineCount, AddValueNotSet.None, ref parameters);
            setValidDataString("FormingUp", procData.FormingUp, AddValueNotSet.None, ref parameters);
            setValidDataString("FormingDown", procData.FormingDown, AddValueNotSet.None, ref parameters);
            setValidDataString("ExtUp", procData.ExtUp, AddValueNotSet.None, ref parameters);
            setValidDataString("ExtDown", procData.ExtDown, AddValueNotSet.None, ref parameters);
            setValidDataString("AvoidBendDeformation", procData.AvoidBendDeformation, AddValueNotSet.None, ref parameters);
            setValidDataString("Quality", procData.Quality, AddValueNotSet.None, ref parameters);
            setValidDataString("Specification", procData.Specification, AddValueNotSet.None, ref parameters);
            //Rotation
            setValidDataString("Rotation", procData.Rotation, AddValueNotSet.None, ref parameters);
            //ThreeZT
            setValidDataString("ThreeZT", procData.ThreeZT, AddValueNotSet.None, ref parameters);
            // The flag column is added only for a non-empty value other than "0". For "0" or empty
            // it is left out entirely, not written as null.
            if (!string.IsNullOrEmpty(procData.CurrentInstanceFlg) && 0 != string.Compare(procData.CurrentInstanceFlg, "0"))
            {
                parameters.Add("CurrentInstanceFlg", procData.CurrentInstanceFlg);
            }
            setValidDataString("SequenceID", procData.SequenceID, AddValueNotSet.None, ref parameters);
            setValidDataString("Category", procData.Category, AddValueNotSet.NULL, ref parameters);
            setValidDataString("ProcessComment", procData.ProcessComment, AddValueNotSet.NULL, ref parameters);
            setValidDataString("MachineName", procData.MachineName, AddValueNotSet.NULL, ref parameters);
            setValidDataString("ProcessType", procData.ProcessType, AddValueNotSet.NULL, ref parameters);
            setValidDataString("ProcessName", procData.ProcessName, AddValueNotSet.NULL, ref parameters);
            setValidDataString("DataType", procData.DataType, AddValueNotSet.None, ref parameters);
            //LaserMaterialName
            setValidDataString("LaserMaterialName", procData.LaserMaterialName, AddValueNotSet.None, ref parameters);
            setValidDataString("AssySetupName", procData.AssySetupName, AddValueNotSet.Empty, ref parameters);
            setValidDataString("SelsavikType", procData.SelsavikType, AddValueNotSet.None, ref parameters);
            // ProcessTimeInSeconds and, further down, SetupNumber are added on every call in their
            // ToString form, whatever their value.
            parameters.Add("ProcessTimeInSeconds", procData.ProcessTimeInSeconds.ToString());
            setValidDataString("Generator", procData.Generator, AddValueNotSet.NULL, ref parameters);
            setValidDataString("IsMultiToolSetups", procData.IsMultiToolSetups, AddValueNotSet.None, ref parameters);
            setValidDataString("LayoutName", procData.LayoutName, AddValueNotSet.Empty, ref parameters);
            setValidDataString("ProgramName", procData.ProgramName, AddValueNotSet.Empty, ref parameters);
            // Date values go through the separate helper, which keeps an empty string as is and
            // skips only null.
            setValidDataDateTime("CreationTime", procData.CreationTime, ref parameters);
            setValidDataDateTime("UpdateTime", procData.UpdateTime, ref parameters);
            setValidDataString("ProgramID", procData.ProgramID, AddValueNotSet.None, ref parameters);
            setValidDataString("PunchName", procData.PunchName, AddValueNotSet.NULL, ref parameters);
            setValidDataString("DieName", procData.DieName, AddValueNotSet.NULL, ref parameters);
            parameters.Add("SetupNumber", procData.SetupNumber.ToString());
            setValidDataString("AssignmentAngle", procData.AssignmentAngle, AddValueNotSet.None, ref parameters);
            setValidDataString("MaterialCode", procData.MaterialCode, AddValueNotSet.None, ref parameters);
            setValidDataString("SetupFlg", procData.SetupFlg, AddValueNotSet.None, ref parameters);

            string procId = string.Empty;
            if (string.IsNullOrEmpty(procData.ProgramID))
            {
                procId = procData.ProgramID;
            }

            FuncdoUpdateToolSetupAdditionals dtsa = new FuncdoUpdateToolSetupAdditionals(FuncData);
            // Program identity goes in as explicit arguments, with assySetupName, assignmentName
            // and paletName empty, while the full column set travels in parameters.
            dtsa.doUpdateToolSetupAdditionals(commandContext, procId                                       //programId
                                            , componentId                                   //componentId
                                            , procData.InstanceName //instanceName
                                            , string.Empty          //assySetupName
                                            , procData.ProcessName  //processName
                                            , procData.MachineName  //machineName
                                            , procData.ProgramName  //programName（NCName）
                                            , procData.LayoutName   //layoutName
                                            , string.Empty          //assignmentName
                                            , string.Empty          //paletName
                                            , parameters);

            // One key set is built once and reused for every document. It matches the identity
            // used for the update above, with the layout name added and the assignment name empty.
            ProgramKeys keys = new ProgramKeys();
            keys.ComponentId = componentId;
            keys.InstanceName = procData.InstanceName;
            keys.ProcessName = procData.ProcessName;
            keys.MachineName = procData.MachineName;
            keys.ProgramName = procData.ProgramName;
            keys.LayoutName = procData.LayoutName;
            keys.AssignmentName = string.Empty; 
            

            // An unparsable creation or last-write time falls back to the current local time
            // instead of failing the upload.
            foreach (DocumentData data in programDocuments)
            {
                DateTime createDate;
                if (!DateTime.TryParse(data.CreationTime, out createDate))
                    createDate = DateTime.Now;
                DateTime lastWriteTime;
                if (!DateTime.TryParse(data.LastWriteTime, out lastWriteTime))
                    lastWriteTime = DateTime.Now;
                FuncUploadProgramDocumentByKeys func = new FuncUploadProgramDocumentByKeys(FuncData);
                // The document name passed is the text before the last file-type separator, while
                // the element type comes from the full name. For a name with two separators, only
                // the part after the last one is dropped. A name without the separator gives
                // Substring a length of -1, which throws.
                func.UploadProgramDocumentByKeys(commandContext, keys, data.Name.Substring(0, data.Name.LastIndexOf(vSDDPath.FileTypeSeparatorChar)), vSDDPath.GetElementType(data.Name), data.Comment, data.FilePath,
                                                        clientName, userName, applicationName, false, true, createDate, lastWriteTime);
            }
        }

        /// <summary>
        /// Adds registData under columnaName when it is non-empty; otherwise applies addValue,
        /// where None adds nothing.
        /// </summary>
        private void setValidDataString(string columnaName, string registData, AddValueNotSet addValue, ref Dictionary<string, string> dic)
        {
            //格納データあり
            if (!string.IsNullOrEmpty(registData))
            {
                dic.Add(columnaName, registData);
            }
            else
            {
                //addValue未指定の場合は列の追加なし
                if (AddValueNotSet.NULL == addValue)
                {
                    dic.Add(columnaName, null);
                }
                else if (AddValueNotSet.Empty == addValue)
                {
                    dic.Add(columnaName, string.Empty);
                }
            }
        }
        /// <summary>
        /// Unlike setValidDataString, this skips only null; an empty or non-date string is stored
        /// unchanged without parsing.
        /// </summary>
        private void setValidDataDateTime(string columnaName, string registData, ref Dictionary<string, string> dic)
        {
            //日時入力（文字列）はそのまま格納する
            if (registData == null)
                return;
            dic.Add(columnaName, registData);
        }
        /// <summary>
        /// Writes into an object-valued dictionary and adds the parsed bool only when bool.TryParse
        /// succeeds. "True" or "false" are added, while any other text, null included, adds
        /// nothing.
        /// </summary>
        private void setValidDataBool(string columnaName, string registData, ref Dictionary<string, object> dic)
        {
            //格納データあり
            bool target;
            if (bool.TryParse(registData, out target))
            {
                dic.Add(columnaName, target);
            }
        }
    }
}
