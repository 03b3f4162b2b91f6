/*
 * Converts BFT, IGA and BMF input files into a SEM file inside a fresh folder under the system
 * temp directory, and returns the outcome as three strings. Each supplied input is copied from its
 * temporary location into that folder, under the file name of its original path. The converter
 * runs under a static lock, so only one conversion runs at a time in the process. Afterwards, the
 * copies, the temporary source files and an XML file beside the SEM output are deleted. The SEM
 * file and the work folder remain, and the SEM path is returned on success.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Functional Model
    /// Involved in modeling the functional and/or data semantics
    /// Encapsulate and protect the business logic object
    /// </summary>
    public class FuncConvertToSEM : BaseFunction
    {
        #region Static fields

        // ログ出力のFasadeクラスのインスタンス取得
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion // Static fields
        #region Construction and Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public FuncConvertToSEM(FuncData funcData) : base(funcData)
        { }

        #endregion // Construction and Destruction

        /// <summary>
        /// SEMファイル取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="machineName">機種名</param>
        /// <param name="bftPath">曲げファイル（.BFT）パス</param>
        /// <param name="igaPath">面間ファイル（.IGA）パス</param>
        /// <param name="bmfPath">ベンドマネージャファイル（.BMF）パス</param>
        /// <param name="semFileName">SEMファイル名</param>
        /// <param name="bftTmpPath">曲げファイル（.BFT）一時FS上のパス</param>
        /// <param name="igaTmpPath">面間ファイル（.IGA）一時FS上のパス</param>
        /// <param name="bmfTmpPath">ベンドマネージャファイル（.BMF）一時FS上のパス</param>
        /// <param name="unit">単位</param>
        /// <param name="thickness">板厚</param>
        /// <param name="materialName">材質名</param>
        /// <param name="materialType">材質区分</param>
        /// <returns>変換結果、エラーコード、作成したSEMファイルのパス</returns>
        public List<string> ConvertToSEM(CommandContext commandContext,
                                         string machineName,
                                         string bftPath,
                                         string igaPath,
                                         string bmfPath,
                                         string bftTmpPath,
                                         string igaTmpPath,
                                         string bmfTmpPath,
                                         string semFileName,
                                         string unit,
                                         string thickness,
                                         string materialName,
                                         string materialType)
        {
            // The outer finally writes the exit log line whether conversion succeeds, fails or the
            // thickness parse throws.
            try
            {

                // GetRandomFileName gives a new name on each call, so every conversion works in
                // its own folder and copies from parallel calls do not collide by name. This
                // method never removes the folder.
                string localTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                #region 调试
                log.DebugFormat("Path.GetRandomFileName 102 START value = {0}", localTempPath);
                #endregion

                // 「一時作業フォルダ」が存在しない場合
                if (!Directory.Exists(localTempPath))
                {
                    // 作成する
                    Directory.CreateDirectory(localTempPath);
                }

                #region 文字列をDoubleに変換する

                //文字列をDoubleに変換する
                double dTickness;
                // thickness must parse as a double under the current culture. Otherwise an
                // ArgumentException with no message is thrown before any file is copied.
                if (!double.TryParse(thickness, out dTickness))
                {
                    throw new ArgumentException();
                }

                #endregion

                try
                {
                    #region SEMファイルを出力する

                    string resultCode;
                    // Only the file name part of semFileName is used, so any directory in it is
                    // dropped and the output always lands in the work folder.
                    string zippedFilePath = Path.Combine(localTempPath, Path.GetFileName(semFileName));
                    log.Info("SEM Convert file path:" + zippedFilePath);

                    // 一時作業フォルダへファイルをコピー
                    string bftRenamedPath = "";
                    string igaRenamedPath = "";
                    string bmfRenamedPath = "";

                    // Each input is optional. When its original path is null or empty, the copy is
                    // skipped and the converter receives an empty path. The content comes from the
                    // temp path but the name from the original path: bftPath D:\a\part.BFT with
                    // bftTmpPath X gives <work folder>\part.BFT holding the data of X.
                    if ((bftPath != null) && (bftPath != ""))
                    {
                        bftRenamedPath = Path.Combine(localTempPath, Path.GetFileName(bftPath));
                        // The existing file is deleted first because File.Copy without overwrite
                        // throws when the target already exists.
                        if (File.Exists(bftRenamedPath))
                        {
                            File.Delete(bftRenamedPath);
                        }
                        File.Copy(bftTmpPath, bftRenamedPath);
                    }
                    if ((igaPath != null) && (igaPath != ""))
                    {
                        igaRenamedPath = Path.Combine(localTempPath, Path.GetFileName(igaPath));
                        if (File.Exists(igaRenamedPath))
                        {
                            File.Delete(igaRenamedPath);
                        }
                        File.Copy(igaTmpPath, igaRenamedPath);
                    }
                    if ((bmfPath != null) && (bmfPath != ""))
                    {
                        bmfRenamedPath = Path.Combine(localTempPath, Path.GetFileName(bmfPath));
                        if (File.Exists(bmfRenamedPath))
                        {
                            File.Delete(bmfRenamedPath);
                        }
                        File.Copy(bmfTmpPath, bmfRenamedPath);
                    }

                    bool result = false;
                    // objlock is static, so this lock serializes conversions across all instances,
                    // not just calls on one object. Copying and cleanup stay outside the lock.
                    lock (objlock)
                    {
                        #region 调试
                        log.Info(string.Format("SemConvertUtil.ConvertBmfToSem Start: machineName = {0}, bftRenamedPath = {1}, igaRenamedPath = {2}, bmfRenamedPath = {3}, semPath = {4}, unit = {5}, dTickness = {6}, materialName = {7}, materialType = {8}", machineName, bftRenamedPath, igaRenamedPath, bmfRenamedPath, zippedFilePath, unit, dTickness.ToString(), materialName, materialType));
                        #endregion
                        result = SemConvertUtil.ConvertBmfToSem(
                                              machineName,
                                              bftRenamedPath,
                                              igaRenamedPath,
                                              bmfRenamedPath,
                                              zippedFilePath,
                                              unit,
                                              dTickness,
                                              materialName,
                                              materialType,
                                              out resultCode );
                        #region 调试
                        log.Info(string.Format("SemConvertUtil.ConvertBmfToSem End: result = {0}, errorCode = {1}", result.ToString(), resultCode ));
                        #endregion
                    }

                    // The list always has three entries: the result as "True" or "False", the
                    // converter's result code, and the SEM path on success or an empty string on
                    // failure.
                    List<string> retList = new List<string>();
                    retList.Add( result.ToString() );
                    retList.Add( resultCode );
                    if ( result )
                    {
                        // 一時ファイルのパスを返す
                        retList.Add( zippedFilePath );
                    }
                    else
                    {
                        // 空文字
                        retList.Add( "" );
                    }

                    // 削除
                    if (File.Exists(bftRenamedPath))
                    {
                        File.Delete(bftRenamedPath);
                    }
                    if (File.Exists(igaRenamedPath))
                    {
                        File.Delete(igaRenamedPath);
                    }
                    if (File.Exists(bmfRenamedPath))
                    {
                        File.Delete(bmfRenamedPath);
                    }

                    // The caller's temporary source files are deleted too. This cleanup runs only
                    // when nothing above has thrown; if copying or conversion fails, the catch
                    // below rethrows and none of these files are removed.
                    if (File.Exists(bftTmpPath))
                    {
                        File.Delete(bftTmpPath);
                    }
                    if (File.Exists(igaTmpPath))
                    {
                        File.Delete(igaTmpPath);
                    }
                    if (File.Exists(bmfTmpPath))
                    {
                        File.Delete(bmfTmpPath);
                    }

                    // 削除
                    string xmlPath = vSDDPath.GetParentPath(zippedFilePath) + "\\" + vSDDPath.GetElementTitle(zippedFilePath) + ".XML";
                    // An XML file, with its path built from the SEM path's parent folder and
                    // title, is removed as well, leaving the SEM file as the only output.
                    if (File.Exists(xmlPath))
                    {
                        File.Delete(xmlPath);
                    }

                    // リターン
                    return retList;

                    #endregion
                }
                catch (Exception ex)
                {
                    // Any failure in copying, conversion or cleanup is logged and rethrown
                    // unchanged to the caller.
                    string err = ex.Message;
                    #region 疏通
                    log.Error(err);
                    #endregion
                    throw ex;
                }
            }
            finally
            {
                #region 疏通
                log.Debug("After ConvertToSem();");
                #endregion
            }
        }

        /// <summary>
        /// Shared by every instance of this class and taken only around the converter call.
        /// </summary>
        private static object objlock = new object();
    }
}
//end of file
