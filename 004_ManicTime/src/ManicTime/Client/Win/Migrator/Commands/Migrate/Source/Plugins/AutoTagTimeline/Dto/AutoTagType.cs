/*
 * XmlEnum makes XmlSerializer write these three values as the digits 0, 1 and 2 rather than their
 * member names.
 */
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    [XmlType(TypeName = "ATTPTimelineParsingResultType")]
    public enum AutoTagType
    {
        [XmlEnum("0")]
        Regular, 
        [XmlEnum("1")]
        Absorb, 
        [XmlEnum("2")]
        Append
    }

}
