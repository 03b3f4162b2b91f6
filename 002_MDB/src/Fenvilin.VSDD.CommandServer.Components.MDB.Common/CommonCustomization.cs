/*
 * Holds display-unit customization settings in a shape XmlSerializer can read and write. A
 * CommonCustomization starts out with a new, empty DisplayUnit, whose four properties map to XML
 * elements under a DisplayUnit root.
 */
using System.Xml.Serialization;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    public class CommonCustomization
    {
        public DisplayUnit displayUnit { get; set; }
        public CommonCustomization()
        {
            // Created here so callers can set unit fields straight away; the public setter can
            // still replace it, including with null.
            displayUnit = new DisplayUnit();
        }
    }

    [XmlRoot("DisplayUnit")]
    public class DisplayUnit
    {
        [XmlElement("DisplayUnitType")]
        public string DisplayUnitType { get; set; }

        [XmlElement("LengthDecimal")]
        public string LengthDecimal { get; set; }

        [XmlElement("AngleDecimal")]
        public string AngleDecimal { get; set; }

        [XmlElement("RemoveTrailingZero")]
        public bool RemoveTrailingZero { get; set; }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object during
        /// deserialization.
        /// </summary>
        public DisplayUnit()
        {
        }
    }
}
