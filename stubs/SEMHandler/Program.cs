// Stands in for SEMHandler.exe, the program SEMHandlerWrapper starts to read and rewrite SEM files.
// A SEM file here is the XML that SemConvertUtil writes: root element SEM (attributes ConvertedFromBMF, MachineName, ...),
// plus, as this stand-in reads and writes them:
//   attribute Name (product name) and Guid on the root, child element Comment (product comment),
//   Part elements (attribute Name, child Comment) for the sub parts,
//   ProcessInformation elements whose attributes are the process information entries (key = attribute name),
//   File elements (attributes Kind, Name; base64 content) for the BMF/IGA files it was made from.
using System;
using System.IO;
using System.Xml;

namespace SEMHandler
{
    /// <summary>
    /// Entry point: SEMHandler "command" "SEM file" arguments...; answers on standard output or in the exit code
    /// as SEMHandlerWrapper reads them.
    /// </summary>
    internal static class Program
    {
        #region Main
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                return 1;
            }
            XmlDocument sem = new XmlDocument();
            sem.Load(args[1]);
            XmlElement root = sem.DocumentElement;
            switch (args[0])
            {
                case "IsConvertedFromBMF":
                    Console.Write(string.Equals(root.GetAttribute("ConvertedFromBMF"), "true", StringComparison.OrdinalIgnoreCase));
                    return 0;
                case "GetProcessInformationFromSEM":
                    // args: SEM file, isMOL, output file (key line, value line, ..., "END DICTIONARY" per entry)
                    using (StreamWriter writer = new StreamWriter(args[3]))
                    {
                        foreach (XmlElement information in root.GetElementsByTagName("ProcessInformation"))
                        {
                            foreach (XmlAttribute attribute in information.Attributes)
                            {
                                writer.WriteLine(attribute.Name);
                                writer.WriteLine(attribute.Value);
                            }
                            writer.WriteLine("END DICTIONARY");
                        }
                    }
                    return 0;
                case "GetIGAFromSEM":
                    // args: SEM file, parts name, instance name, IGA file; prints the result code (0 = written)
                    foreach (XmlElement file in root.GetElementsByTagName("File"))
                    {
                        if (file.GetAttribute("Kind") == "IGA")
                        {
                            File.WriteAllBytes(args[4], Convert.FromBase64String(file.InnerText));
                            Console.Write(0);
                            return 0;
                        }
                    }
                    Console.Write(1);
                    return 1;
                case "GetEstimateInfo":
                    // args: SEM file, output file, isMOL; the part's values (root attributes; PartName else the file title)
                    using (StreamWriter writer = new StreamWriter(args[2]))
                    {
                        if (!root.HasAttribute("PartName"))
                        {
                            writer.WriteLine("PartName");
                            writer.WriteLine(Path.GetFileName(args[1]).Split('.')[0]);
                        }
                        foreach (XmlAttribute attribute in root.Attributes)
                        {
                            writer.WriteLine(attribute.Name);
                            writer.WriteLine(attribute.Value);
                        }
                        writer.WriteLine("END DICTIONARY");
                    }
                    return 0;
                case "ChangeSemGuid":
                    root.SetAttribute("Guid", Guid.NewGuid().ToString());
                    break;
                case "RenameSEM":
                    // args: SEM file, new product name (empty: unchanged), then pairs of old and new part names
                    if (args[2].Length > 0)
                    {
                        root.SetAttribute("Name", args[2]);
                    }
                    for (int i = 3; i + 1 < args.Length; i += 2)
                    {
                        XmlElement part = FindPart(root, args[i]);
                        if (part != null)
                        {
                            part.SetAttribute("Name", args[i + 1]);
                        }
                    }
                    Console.Write(true);
                    break;
                case "ChangeCommentSEM":
                    // args: SEM file, 1 (product) or 0 (part), comment, part name
                    XmlElement owner = args[2] == "1" ? root : FindPart(root, args[4]);
                    if (owner == null)
                    {
                        Console.Write(false);
                        return 0;
                    }
                    XmlElement comment = owner["Comment"] ?? (XmlElement)owner.AppendChild(sem.CreateElement("Comment"));
                    comment.InnerText = args[3];
                    Console.Write(true);
                    break;
                default:
                    return 1;
            }
            sem.Save(args[1]);
            return 0;
        }
        #endregion

        #region private
        private static XmlElement FindPart(XmlElement root, string name)
        {
            foreach (XmlElement part in root.GetElementsByTagName("Part"))
            {
                if (part.GetAttribute("Name") == name)
                {
                    return part;
                }
            }
            return null;
        }
        #endregion
    }
}
