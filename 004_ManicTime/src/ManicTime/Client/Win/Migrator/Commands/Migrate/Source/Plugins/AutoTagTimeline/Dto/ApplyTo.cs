/*
 * Declares a three-value choice that XmlSerializer reads and writes under the XML type name
 * ATTPApplyTo; values are written by member name, since no XmlEnum overrides them.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    [XmlType(TypeName = "ATTPApplyTo")]
    public enum ApplyTo
    {
        [EditorBrowsable(EditorBrowsableState.Always)]
        All,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Selected,
        [EditorBrowsable(EditorBrowsableState.Always)]
        NotSelected
    };

}
