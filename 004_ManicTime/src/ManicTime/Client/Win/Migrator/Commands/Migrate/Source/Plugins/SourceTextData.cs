using System.IO;
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins
{
    /// <summary>
    /// Reads a timeline's TextData, the XML a plugin saved. As in SourceEntityTextDataHelper, text
    /// that does not start with '&lt;' has its first character dropped.
    /// </summary>
    public static class SourceTextData
    {
        public static T Deserialize<T>(string textData) where T : new()
        {
            if (string.IsNullOrEmpty(textData)) return new T();
            if (textData[0] != '<') textData = textData.Substring(1);
            using (var reader = new StringReader(textData))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
