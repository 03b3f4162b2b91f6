using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SEMHandler
{
    /// <summary>
    /// Stand-in for SEMHandler.exe. Works on the plain SEM format that SemConvertUtil writes:
    /// root element SEM whose attributes hold the part's values, and File elements (Kind, Name, Base64 content).
    /// Only the commands the library's callers read back are answered:
    ///   GetIGAFromSEM "sem" "partsName" "instanceName" "iga"  writes the SEM's IGA file to "iga", prints the result code (0 = written)
    ///   GetEstimateInfo "sem" "out" "isMOL"                   writes the part's estimate values to "out": key line, value line, ..., "END DICTIONARY"
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : string.Empty)
                {
                    case "GetIGAFromSEM":
                        XElement iga = XDocument.Load(args[1]).Root.Elements("File").FirstOrDefault(f => (string)f.Attribute("Kind") == "IGA");
                        if (iga == null)
                        {
                            Console.Write(1);
                            return 1;
                        }
                        File.WriteAllBytes(args[4], Convert.FromBase64String(iga.Value));
                        Console.Write(0);
                        return 0;
                    case "GetEstimateInfo":
                        XElement root = XDocument.Load(args[1]).Root;
                        using (StreamWriter writer = new StreamWriter(args[2]))
                        {
                            // PartName: the attribute, else the SEM file's title
                            if (root.Attribute("PartName") == null)
                            {
                                writer.WriteLine("PartName");
                                writer.WriteLine(Path.GetFileName(args[1]).Split('.')[0]);
                            }
                            foreach (XAttribute attribute in root.Attributes())
                            {
                                writer.WriteLine(attribute.Name.LocalName);
                                writer.WriteLine(attribute.Value);
                            }
                            writer.WriteLine("END DICTIONARY");
                        }
                        return 0;
                    default:
                        Console.Error.WriteLine("SEMHandler stand-in: unsupported command " + string.Join(" ", args));
                        return 2;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Write(-1);
                return -1;
            }
        }
    }
}
