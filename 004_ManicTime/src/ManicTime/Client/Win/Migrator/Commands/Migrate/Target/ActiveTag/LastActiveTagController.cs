namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>Which tag controller was active last, as its own document.</summary>
    public class LastActiveTagController
    {
        public string ActiveController { get; set; }

        public LastActiveTagController(string activeController)
        {
            ActiveController = activeController;
        }
    }
}
