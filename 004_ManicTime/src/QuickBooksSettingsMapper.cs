using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;

/// <summary>
/// Maps the accounting-export settings read from the old local storage into the new settings model,
/// one field per getter and setter pair.
/// </summary>
class QuickBooksSettingsMapper
{
    public static QuickBooksSettings MapSettings(SourceDatabaseReader reader, CancellationToken cancellationToken)
    {
        SourceQuickBooksExportSettings sourceSettings = Sentinel114.fkj(reader, cancellationToken);
        // When the source holds no export settings, null is returned rather than an empty settings
        // object, so callers must check for null.
        if (sourceSettings == null)
        {
            return null;
        }
        // The new settings object is only created once source settings exist, and every field
        // below is copied from them before it is returned.
        QuickBooksSettings settings = Sentinel115.fkl();
        Sentinel117.fkp(settings, Sentinel116.fkn(sourceSettings));
        Sentinel119.fkt(settings, Sentinel118.fkr(sourceSettings));
        Sentinel121.fkx(settings, Sentinel120.fkv(sourceSettings));
        Sentinel123.flb(settings, Sentinel122.fkz(sourceSettings));
        Sentinel125.flf(settings, Sentinel124.fld(sourceSettings));
        Sentinel127.flj(settings, Sentinel126.flh(sourceSettings));
        Sentinel129.fln(settings, Sentinel128.fll(sourceSettings));
        Sentinel131.flr(settings, Sentinel130.flp(sourceSettings));
        Sentinel133.flv(settings, Sentinel132.flt(sourceSettings));
        Sentinel135.flz(settings, Sentinel134.flx(sourceSettings));
        Sentinel137.fmd(settings, Sentinel136.fmb(sourceSettings));
        Sentinel139.fmh(settings, Sentinel138.fmf(sourceSettings));
        Sentinel141.fml(settings, Sentinel140.fmj(sourceSettings));
        return settings;
    }
}
