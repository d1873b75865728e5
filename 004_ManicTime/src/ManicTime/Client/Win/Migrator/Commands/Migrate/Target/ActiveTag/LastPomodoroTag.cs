/*
 * Holds the tag-and-note selections last used for pomodoro work periods and for breaks.
 * LastActiveTagDatabase stores them together as one document. The constructor does not check
 * either argument, so either one can be null.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        private TagNoteCombination workTag;
        private TagNoteCombination breakTag;

        public TagNoteCombination WorkTag
        {
            get { return workTag; }
            set { workTag = value; }
        }

        public TagNoteCombination BreakTag
        {
            get { return breakTag; }
            set { breakTag = value; }
        }

        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            this.workTag = workTag;
            this.breakTag = breakTag;
        }
    }
}
