// Stands in for CamHandler2.exe (VCAM analysis): "SearchAssignedPart <partsDir> <tokenFile>" writes the paths of the
// parts placed on the sheets whose VCAM files are in partsDir, one per line. VCAM files are read as XML
// (as CamInfoUtil does): each placed part carries its vSDD path in a Path element.
using System.IO;
using System.Xml;

namespace CamHandler2
{
    /// <summary>
    /// Entry point: CamHandler2 SearchAssignedPart PARTSDIR TOKENFILE
    /// </summary>
    internal static class Program
    {
        #region Main
        /// <summary>
        /// Writes the Path element texts of every XML file in PARTSDIR to TOKENFILE. Other commands and files are ignored.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 3 || args[0] != "SearchAssignedPart")
            {
                return 1;
            }
            using (StreamWriter token = new StreamWriter(args[2]))
            {
                foreach (string file in Directory.GetFiles(args[1]))
                {
                    XmlDocument vcam = new XmlDocument { XmlResolver = null };
                    try
                    {
                        vcam.Load(file);
                    }
                    catch (XmlException)
                    {
                        continue;
                    }
                    foreach (XmlNode path in vcam.GetElementsByTagName("Path"))
                    {
                        token.WriteLine(path.InnerText.Trim());
                    }
                }
            }
            return 0;
        }
        #endregion
    }
}
