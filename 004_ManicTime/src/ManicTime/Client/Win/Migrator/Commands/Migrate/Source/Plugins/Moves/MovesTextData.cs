/*
 * Holds a Moves plugin source's credential, data and activity group and name, rebuilt from stored
 * text by the shared SourceTextData.Deserialize helper.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    [Serializable]
    public class MovesTextData
    {
        public string Credential { get; set; }
        public string MovesData { get; set; }

        public string ActivityGroup { get; set; }
        public string ActivityName { get; set; }

        public static MovesTextData Deserialize(string textData) => SourceTextData.Deserialize<MovesTextData>(textData);
    }
}
