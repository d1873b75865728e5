/*
 * Holds a single server identifier string, which is given at construction and can be replaced
 * afterwards.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource {

    public class ServerTagSourceSettings {
        private string serverId;

        public string ServerId {
            get => serverId;
            set => serverId = value;
        }

        public ServerTagSourceSettings(string serverId) {
            ServerId = serverId;
        }
    }
}
