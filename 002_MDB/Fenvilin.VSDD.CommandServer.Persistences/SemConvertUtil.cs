using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Fenvilin.VSDD.CommandServer.Persistences
{
    /// <summary>
    /// BMF (曲げモデル) から SEM ファイルを作成する。
    /// </summary>
    /// <remarks>
    /// SEM ファイルは XML: ルート要素 SEM (属性 ConvertedFromBMF="true"、MachineName、Unit、Thickness、
    /// MaterialName、MaterialType) の下に、元ファイルごとの File 要素 (属性 Kind=BMF/IGA/BFT、Name、内容は Base64)。
    /// </remarks>
    public static class SemConvertUtil
    {
        #region 定数

        /// <summary>変換成功の結果コード</summary>
        public const string ResultSuccess = "0";

        /// <summary>BMF ファイルが無いときの結果コード</summary>
        public const string ResultBmfNotFound = "1";

        #endregion

        #region メソッド

        /// <summary>
        /// BMF (と任意の IGA・BFT) から SEM ファイルを作成する。
        /// </summary>
        /// <param name="machineName">加工機名</param>
        /// <param name="bftPath">BFT ファイルのパス (無い場合は空文字)</param>
        /// <param name="igaPath">IGA ファイルのパス (無い場合は空文字)</param>
        /// <param name="bmfPath">BMF ファイルのパス</param>
        /// <param name="semPath">作成する SEM ファイルのパス</param>
        /// <param name="unit">単位</param>
        /// <param name="thickness">板厚</param>
        /// <param name="materialName">材質名</param>
        /// <param name="materialType">材質種別</param>
        /// <param name="resultCode">結果コード ("0": 成功、"1": BMF が無い)</param>
        /// <returns>作成した場合 true</returns>
        public static bool ConvertBmfToSem(string machineName, string bftPath, string igaPath, string bmfPath, string semPath,
            string unit, double thickness, string materialName, string materialType, out string resultCode)
        {
            if (string.IsNullOrEmpty(bmfPath) || !File.Exists(bmfPath))
            {
                resultCode = ResultBmfNotFound;
                return false;
            }

            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("SEM");
            document.AppendChild(root);
            root.SetAttribute("ConvertedFromBMF", "true");
            root.SetAttribute("MachineName", machineName ?? string.Empty);
            root.SetAttribute("Unit", unit ?? string.Empty);
            root.SetAttribute("Thickness", thickness.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("MaterialName", materialName ?? string.Empty);
            root.SetAttribute("MaterialType", materialType ?? string.Empty);
            AddFile(root, "BMF", bmfPath);
            AddFile(root, "IGA", igaPath);
            AddFile(root, "BFT", bftPath);
            document.Save(semPath);

            resultCode = ResultSuccess;
            return true;
        }

        #endregion

        #region private

        private static void AddFile(XmlElement root, string kind, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            XmlElement file = root.OwnerDocument.CreateElement("File");
            file.SetAttribute("Kind", kind);
            file.SetAttribute("Name", Path.GetFileName(path));
            file.InnerText = Convert.ToBase64String(File.ReadAllBytes(path));
            root.AppendChild(file);
        }

        #endregion
    }
}
