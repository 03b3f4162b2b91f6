/*
 * Collects tool setup entries for one program and returns them as CSV text lines. The program ID
 * is resolved to a component ID, and the process information rows for that component and program
 * become entries. Each entry's component path is built under the called server's Components share,
 * with an ID-to-path map caching lookups. If that yields nothing and the program is an SDD or
 * SDD-B Bending program, the method looks on the first related component, in the instance chosen
 * by GetCurrentInstanceName, for the program with the same process, machine, program and layout
 * names, and collects that program's rows instead. An empty component ID gives an empty result.
 */
using System.Web;
using System;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;

using log4net;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Logging;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using MDB = Fenvilin.VSDD.CommandServer.Components.MDB;

using Fenvilin.VSDD.ZipItemArchiver;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetPIListByProgramID : BaseFunction
    {
    #region CONSTRUCTOR

        public FuncGetPIListByProgramID(FuncData funcData)
            : base(funcData)
        {
        }

    #endregion CONSTRUCTOR

    #region PUBLIC METHOD

        /// <summary>
        /// The command context is not used; this overload only forwards the program ID.
        /// </summary>
        public List<string> GetPIListByProgramID(CommandContext dummy, string programID)
        {
            return GetPIListByProgramID(programID);
        }

        /// <summary>
        /// When no component ID is found for the program, no query runs and an empty CSV result is
        /// returned.
        /// </summary>
        public List<string> GetPIListByProgramID( string programID )
        {
            // プログラムIDをリアルなIDに変換する
            string pgmid = Program.GetRealId(programID);

            IDbFolder dbfolder = DBManager.GetServerHandlingFolder();
            IDbComponent dbcomponent = DBManager.GetServerHandlingComponent();

            IDbPIOperator dbpi = FuncData.DBManager.GetServerHandlingPIOperator();

            CsvToolSetupFoundEntity streamFounds = new CsvToolSetupFoundEntity();
            // This map starts empty and is not prebuilt from folders, so every parent path is
            // fetched from the database the first time it is seen and cached afterwards.
            IOrderedDictionary pathMap = new OrderedDictionary();

            // プログラムIDから、展開図IDを取得する
            string developmentId = dbpi.GetComponentIDByProgramID(pgmid);

            // The status is loaded even when no component ID is found, and it is passed to both PI
            // list queries below.
            ComDisableProcessing comDisableProcessing = new ComDisableProcessing(FuncData.ApplicationName);
            ComDisableProcessing.DisableProcessingStatus processingStatus = comDisableProcessing.LoadDisableProcessingStatus();

            if ( !String.IsNullOrEmpty(developmentId) )
            {
                // ツールセットアップ情報を収集する
                using (VSDDDataReader reader = dbpi.GetPIListByProgramID(developmentId, pgmid, processingStatus))
                {
                    while (reader.Read())
                    {
                        // The component, program and additional IDs are read before the path
                        // branch because every row's entry needs them, whichever branch runs.
                        string cmpId = reader.GetString("ComponentID");
                        string pgmId = reader.GetString("ProgramID");
                        string cmpAddId = reader.GetString("ComponentAdditionalID");

                        string foundCmpPath = null;

                        // ｺﾝﾎﾟｰﾈﾝﾄ・ﾌｫﾙﾀﾞパス情報を取得
                        if ( pathMap!= null )
                        {
                            // A component ID seen in an earlier row maps to the full path cached
                            // further down. Cached values not starting with two backslashes get
                            // the server prefix; example with server SRV: \A and A both become
                            // \\SRV\Components\A.
                            if ( pathMap.Contains(cmpId) )
                            {
                                // 既に取得済ならそれを使う
                                foundCmpPath = (string)pathMap[cmpId];
                                if ( !foundCmpPath.StartsWith("\\\\") )
                                {
                                    if ( foundCmpPath.StartsWith("\\") )
                                    {
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + (string)pathMap[cmpId];
                                    } 
                                    else
                                    {
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + (string)pathMap[cmpId];
                                    }
                                }
                            }
                            else
                            {
                                string parentId = null;
                                string folderPath = null;
                                string cmpName = null;
                                string cmpExt = null;

                                // まだ取得していない場合は取得する
                                parentId = reader.GetString("ParentID");
                                // Parent IDs ending in f or F are treated as folders and all
                                // others as components. The result is cached by parent ID, and the
                                // Contains check prevents a duplicate Add, which OrderedDictionary
                                // rejects.
                                if ( pathMap.Contains(parentId) )
                                {
                                    folderPath = (string)pathMap[parentId];
                                } 
                                else
                                {
                                    if ( parentId.EndsWith("f", StringComparison.OrdinalIgnoreCase) )
                                    {
                                        folderPath = dbfolder.FindFolderPath(parentId);
                                    } 
                                    else
                                    {
                                        folderPath = dbcomponent.FindComponentPath(parentId);
                                    }

                                    // 位置情報をキャッシュする
                                    pathMap.Add(parentId, folderPath);
                                }

                                // コンポーネント名・拡張子を取得
                                cmpName = reader.GetString("Name");
                                // An empty parent path or one with a leading backslash gets no
                                // extra separator. Example with server SRV, name P1, type SDD-B:
                                // parent Jobs gives \\SRV\Components\Jobs\P1.SDD-B, and so does
                                // \Jobs. The result is cached under the component ID.
                                cmpExt = reader.GetString("Type");

                                // フルパスを生成
                                if ( folderPath.Length == 0 || folderPath.StartsWith("\\") )
                                {
                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + folderPath + "\\" + cmpName + "." + cmpExt;
                                } 
                                else
                                {
                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + folderPath + "\\" + cmpName + "." + cmpExt;
                                }

                                // 検出対象に含める
                                pathMap[cmpId] = foundCmpPath;
                            }
                        }

                        // An entry is added for every row; pathMap is created above and never
                        // reassigned, so the null check always passes.
                        streamFounds.SetToolSetupEntity(foundCmpPath, pgmId, cmpAddId, reader, CsvToolSetupFoundEntity.SortType.Bend);
                    }
                }

                // ツールセットアップ情報が1件も検出できなかった場合はプログラムの復旧を考える
                if (streamFounds.Count == 0)
                {
                    // The fallback runs only when the main query added nothing. These variables
                    // start empty, so if the program search returns no rows, the type check below
                    // fails and nothing more is done.
                    string pgmType = string.Empty;
                    string machineName = string.Empty;
                    string processName = string.Empty;
                    string layoutName = string.Empty;
                    string pgmName = string.Empty;
                    // Named parameters for the program search: the resolved program ID and the
                    // component ID found for it.
                    Hashtable programParam = new Hashtable()
                    {
                        {"@ProgramID", pgmid},
                        {"@ComponentID", developmentId},
                    };

                    using (VSDDDataReader reader = dbpi.PISearch_ProgramID(programParam))
                    {
                        // If several rows come back, each one overwrites the variables, so the
                        // last row's values are used.
                        while(reader.Read())
                        {
                            pgmType = reader.GetString("Type");
                            machineName = reader.GetString("MachineName");
                            processName = reader.GetString("ProcessName");
                            layoutName = reader.GetString("LayoutName");
                            pgmName = reader.GetString("ProgramName");
                        }
                    }

                    // プログラムの拡張子の値がSDDもしくはSDD-BかつプログラムのAttr.1の値がBending(曲げ)
                    if ((string.Compare(pgmType, "SDD", true) == 0 || string.Compare(pgmType, "SDD-B", true) == 0) &&
                        (string.Compare(processName, "Bending", true) == 0))
                    {
                        {
                            // 曲げ工程に紐づくクミコンを復旧させる為に必要情報を取得する
                            string cmpId = string.Empty;
                            // Reached only for programs of type SDD or SDD-B, compared
                            // case-insensitively, whose process name is Bending. Example: type
                            // sdd-b with process bending qualifies, while type SDD with process
                            // Cutting does not.
                            string instance = string.Empty;
                            string sDD_PGM_ID = string.Empty;

                            // コンポーネントに紐づくクミコンを検索する為の工程ID(Program_ID)を取得する
                            FuncRelatedPart relateParts = new FuncRelatedPart(FuncData);

                            // Takes the first related ID that differs from developmentId, ignoring
                            // case; if every ID equals it, cmpId stays empty and the fallback ends
                            // without a query.
                            foreach (string id in relateParts.GetRelatedIDwithOwn(developmentId))
                            {               
                                if (string.Compare(id, developmentId, true) != 0)
                                {
                                    cmpId = id;
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(cmpId))
                            {
                                // コンポーネントIDと工程タイプと機械名を元にクミコンの工程IDを取得する
                                instance = GetCurrentInstanceName(cmpId);
                                // The program on the related component is matched by instance,
                                // process name, machine name, program name and layout name; all
                                // but the instance come from the original program's row.
                                sDD_PGM_ID = dbpi.GetProgramIDByKeys(cmpId, instance , processName, machineName, pgmName, layoutName);
                            }

                            // If no program is matched, nothing is added and the result stays
                            // empty.
                            if (!string.IsNullOrEmpty(sDD_PGM_ID))
                            {
                                // ツールセットアップ情報を収集する
                                using (VSDDDataReader reader = dbpi.GetPIListByProgramID(cmpId, sDD_PGM_ID, processingStatus))
                                {
                                    // The rows are handled exactly as in the main loop, with the
                                    // same path map, cache and prefix rules.
                                    while (reader.Read())
                                    {
                                        string cmpId2 = reader.GetString("ComponentID");
                                        string pgmId2 = reader.GetString("ProgramID");
                                        string cmpAddId2 = reader.GetString("ComponentAdditionalID");

                                        string foundCmpPath = null;

                                        // ｺﾝﾎﾟｰﾈﾝﾄ・ﾌｫﾙﾀﾞパス情報を取得
                                        if (pathMap != null)
                                        {
                                            if (pathMap.Contains(cmpId2))
                                            {
                                                // 既に取得済ならそれを使う
                                                foundCmpPath = (string)pathMap[cmpId2];
                                                if (!foundCmpPath.StartsWith("\\\\"))
                                                {
                                                    if (foundCmpPath.StartsWith("\\"))
                                                    {
                                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + (string)pathMap[cmpId2];
                                                    }
                                                    else
                                                    {
                                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + (string)pathMap[cmpId2];
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                string parentId2 = null;
                                                string folderPath2 = null;
                                                string cmpName = null;
                                                string cmpExt = null;

                                                // まだ取得していない場合は取得する
                                                parentId2 = reader.GetString("ParentID");
                                                if (pathMap.Contains(parentId2))
                                                {
                                                    folderPath2 = (string)pathMap[parentId2];
                                                }
                                                else
                                                {
                                                    if (parentId2.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        folderPath2 = dbfolder.FindFolderPath(parentId2);
                                                    }
                                                    else
                                                    {
                                                        folderPath2 = dbcomponent.FindComponentPath(parentId2);
                                                    }

                                                    // 位置情報をキャッシュする
                                                    pathMap.Add(parentId2, folderPath2);
                                                }

                                                // コンポーネント名・拡張子を取得
                                                cmpName = reader.GetString("Name");
                                                cmpExt = reader.GetString("Type");

                                                // フルパスを生成
                                                if (folderPath2.Length == 0 || folderPath2.StartsWith("\\"))
                                                {
                                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + folderPath2 + "\\" + cmpName + "." + cmpExt;
                                                }
                                                else
                                                {
                                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + folderPath2 + "\\" + cmpName + "." + cmpExt;
                                                }

                                                // 検出対象に含める
                                                pathMap[cmpId2] = foundCmpPath;
                                            }
                                        }

                                        // These entries carry the program and additional IDs read
                                        // from the related program's rows, not the requested
                                        // program ID.
                                        streamFounds.SetToolSetupEntity(foundCmpPath, pgmId2, cmpAddId2, reader, CsvToolSetupFoundEntity.SortType.Bend);
                                    }                                        
                                }
                            }
                        }
                    } // if (string.Compare(pgmType, "SDD", true) == 0 ...
                }// if( streamFounds.Count == 0 )
            }

            // The disable-processing status affects only the queries here; the collected entries
            // go straight to the conversion, and LargeData is passed by ref so the conversion can
            // replace the inherited field.
            return streamFounds.toCSVfs(ref LargeData);
        }

        #endregion PUBLIC METHOD

    #region PRIVATE METHOD

        /// <summary>
        /// Picks the instance name used to match the related program. The first row flagged current
        /// wins; otherwise the method takes DEFAULT if an instance has exactly that name, else the
        /// first name read, else DEFAULT when there are no rows.
        /// </summary>
        private string GetCurrentInstanceName(string comID)
        {
            string currentInstanceName = string.Empty;
            IDbProcessInstance instance = FuncData.DBManager.GetServerHandlingProcessInstance();

            List<string> instanceNames = new List<string>();
            using (VSDDDataReader reader = instance.GetInstanceNames(comID))
            {
                while (reader.Read())
                {
                    // Flag 1 ends the read at once; names are collected only from rows before it,
                    // and that list is used only when no row is flagged.
                    if (string.Compare(reader.GetString("CurrentInstanceFlg"), "1", true) == 0)
                    {
                        currentInstanceName = reader.GetString("InstanceName");
                        break;
                    }
                    else
                    {
                        instanceNames.Add(reader.GetString("InstanceName"));
                    }
                }
            }

            // カレント・インスタンスが取得できない場合はDefault又は取得したインスタンスの先頭を採用する
            if (string.IsNullOrEmpty(currentInstanceName))
            {
                // Contains compares case-sensitively, so an instance named Default does not count.
                // Examples: rows A(0), DEFAULT(0) give DEFAULT; A(0), B(0) give A; A(0), B(1) give
                // B; no rows give DEFAULT.
                if (instanceNames.Contains("DEFAULT"))
                {
                    currentInstanceName = "DEFAULT";
                }
                else
                {
                    if (instanceNames.Count > 0)
                    {
                        currentInstanceName = instanceNames[0];
                    }
                    else
                    {
                        currentInstanceName = "DEFAULT";
                    }
                }
            }

            return currentInstanceName;
        }

    #endregion PRIVATE METHOD

    #region PRIVATE MEMBER VARIABLE
        /// <summary>
        /// Static log4net logger named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion PRIVATE MEMBER VARIABLE
    }
}
