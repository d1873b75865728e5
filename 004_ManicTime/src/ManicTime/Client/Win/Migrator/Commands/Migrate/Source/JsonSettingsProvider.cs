using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The serializer settings every JSON document of the source database is read with.
    /// </summary>
    public static class JsonSettingsProvider
    {
        public static JsonSerializerSettings Settings { get; } = new JsonSerializerSettings();

        public static JsonSerializerSettings GetSettings() => Settings;
    }
}
