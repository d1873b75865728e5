namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    public enum ServerServiceType
    {
        Apps
    }

    /// <summary>A server the new settings connect to.</summary>
    public class SettingsServerDto
    {
        public string ServerUrl { get; set; }
        public ServerServiceType ServerServiceType { get; set; }
    }
}
