/*
 * Pairs a tag array with a notes string. Tags returns the same array that was passed in, not a
 * copy.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class TagNoteCombination
	{
		private readonly string[] tags;

		private readonly string notes;

		public string[] Tags => tags;

		public string Notes => notes;

		public TagNoteCombination(string[] tags, string notes)
		{
			this.tags = tags;
			this.notes = notes;
		}
	}
}
