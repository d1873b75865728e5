// Stand-in for the host time tracker's common services (translation, help topics, dates, colours,
// clock, password protection): only the members the calendar plug-ins call.
using System;
using System.Collections.Generic;
using System.Text;

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string Translate(string key);
    }

    /// <summary>Translates from a table of texts; a key without a text is shown as itself.</summary>
    public class Translator : ITranslator
    {
        private readonly IDictionary<string, string> texts;

        public Translator(IDictionary<string, string> texts = null)
        {
            this.texts = texts ?? new Dictionary<string, string>();
        }

        public string Translate(string key) => texts.TryGetValue(key, out var text) ? text : key;
    }

    /// <summary>Help topics of the host's web help (stand-in topic names).</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }

    public static class DateHelper
    {
        /// <summary>The local midnight of a day number; day numbers are OLE Automation dates.</summary>
        public static DateTime FromDayNumber(int day) => DateTime.FromOADate(day);
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPasswordEncryptor
    {
        string Encrypt(string password);
        string Decrypt(string encryptedPassword);
    }

    /// <summary>Stand-in for the host's password protection: reversible, and it protects nothing.</summary>
    public class PasswordEncryptor : IPasswordEncryptor
    {
        public string Encrypt(string password) => password == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(password));

        public string Decrypt(string encryptedPassword) => encryptedPassword == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(encryptedPassword));
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class ColorHelper
    {
        /// <summary>Packs a colour as 0xRRGGBB.</summary>
        public static int FromRgb(byte r, byte g, byte b) => (r << 16) | (g << 8) | b;
    }

    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }
}
