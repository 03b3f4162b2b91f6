/*
 * Holds one pipe component's settings as public read-write properties and writes the whole object
 * to an XML file with XmlSerializer. Most dimension and flag values are strings, so they go into
 * the XML exactly as given, and only PipeType is an integer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// パイプ（チューブ）部品の情報です（TubeInfo テーブルの 1 行）。
    /// XML ファイルに書き出してクライアントへ渡します。
    /// </summary>
    [Serializable]
    public class TubeInfo
    {
        #region プロパティ

        /// <summary>部品 ID（公開 ID）</summary>
        public string ComponentID { get; set; }
        /// <summary>パイプの種類</summary>
        public int PipeType { get; set; }
        /// <summary>パイプ長さ</summary>
        public string PipeLength { get; set; }
        /// <summary>パイプ幅</summary>
        public string PipeWidth { get; set; }
        /// <summary>パイプ高さ</summary>
        public string PipeHeight { get; set; }
        /// <summary>パイプ R1</summary>
        public string PipeR1 { get; set; }
        /// <summary>パイプ R2</summary>
        public string PipeR2 { get; set; }
        /// <summary>CAD の種類</summary>
        public string CadType { get; set; }
        /// <summary>内寸か</summary>
        public string IsInner { get; set; }
        /// <summary>属性から作成したか</summary>
        public string IsAttribute { get; set; }
        /// <summary>属性を使うか</summary>
        public string UseAttribute { get; set; }
        /// <summary>回転可能か</summary>
        public string EnableRotate { get; set; }
        /// <summary>反転可能か</summary>
        public string EnableFlip { get; set; }
        /// <summary>シームラインがあるか</summary>
        public string IsSeamLine { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// XML ファイルへ書き出します。
        /// </summary>
        /// <param name="filePath">書き出すファイルのパス</param>
        public void Serialize(string filePath)
        {
            // The serializer is built for the TubeInfo type, so the root element and member
            // element names come from this class's public properties.
            XmlSerializer serializer = new XmlSerializer(typeof(TubeInfo));
            // FileMode.Create replaces an existing file at the path or creates a new one; a
            // missing directory or a locked file makes the constructor throw before anything is
            // written.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // The using block closes the stream whether or not serialization succeeds.
                serializer.Serialize(stream, this);
            }
        }

        #endregion
    }
}
