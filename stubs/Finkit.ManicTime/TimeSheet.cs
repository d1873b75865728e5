// Stand-in for the host's timesheet option types, which the migrator's source timesheet
// documents name (only the types; the documents carry the values as numbers).
namespace Finkit.ManicTime.Shared.TimeSheet
{
    public enum RoundingOption
    {
    }

    public enum TotalType
    {
    }
}
