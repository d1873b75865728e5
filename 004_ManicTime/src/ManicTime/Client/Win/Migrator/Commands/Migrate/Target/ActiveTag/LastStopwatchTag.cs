/*
 * Gives the last stopwatch tags and notes their own document type, passing both unchanged to the
 * base constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag(string[] tags, string notes)
            : base(tags, notes) { }
    }
}
