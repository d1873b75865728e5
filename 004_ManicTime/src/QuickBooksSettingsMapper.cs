/*
 * Converts QuickBooks export settings read from the source database into a new QuickBooksSettings
 * object. It makes one reader call and then copies each value across unchanged. No values are
 * transformed or defaulted.
 */
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;

class QuickBooksSettingsMapper
{
    public static QuickBooksSettings MapSettings(SourceDatabaseReader reader, CancellationToken cancellationToken)
    {
        SourceQuickBooksExportSettings sourceSettings = reader.GetQuickBooksExportSettings(cancellationToken);
        // When the reader finds no settings, no object is created and the caller gets null.
        if (sourceSettings == null)
        {
            return null;
        }
        // Each source value is copied to the property of the same name, so the result mirrors the
        // source field for field.
        QuickBooksSettings settings = new QuickBooksSettings();
        settings.JobItem = sourceSettings.JobItem;
        settings.JobText = sourceSettings.JobText;
        settings.EmployeeItem = sourceSettings.EmployeeItem;
        settings.EmployeeText = sourceSettings.EmployeeText;
        settings.ServiceItemItem = sourceSettings.ServiceItemItem;
        settings.ServiceItemText = sourceSettings.ServiceItemText;
        settings.IsItemUnderJob = sourceSettings.IsItemUnderJob;
        settings.PayrollItemItem = sourceSettings.PayrollItemItem;
        settings.PayrollItemText = sourceSettings.PayrollItemText;
        settings.NotesItem = sourceSettings.NotesItem;
        settings.NotesText = sourceSettings.NotesText;
        settings.BillableItem = sourceSettings.BillableItem;
        settings.Billable = sourceSettings.Billable;
        return settings;
    }
}
