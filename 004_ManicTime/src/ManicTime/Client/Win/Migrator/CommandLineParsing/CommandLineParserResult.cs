namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>What the command line asks the application controller to do.</summary>
    public class CommandLineParserResult
    {
        public string Action { get; set; }
    }
}
