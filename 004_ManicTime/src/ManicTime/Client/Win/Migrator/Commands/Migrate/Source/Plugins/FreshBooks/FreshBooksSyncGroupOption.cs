/*
 * XmlEnum maps each value to digit text for XmlSerializer. The digits skip 2, so only 1, 3 and 4
 * read back as values.
 */
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    [XmlType(TypeName = "FreshBooksSyncGroupOption")]
    public enum FreshBooksSyncGroupOption
    {
        [XmlEnum("1")]
        DayTagNote, 
        [XmlEnum("3")]
        DayTagCombinedNotes, 
        [XmlEnum("4")]
        DayTagWithoutNotes
    }
}
