using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Commands
{
    /// <summary>A verb of the command line; the result is the process exit code.</summary>
    public interface ICommand
    {
        Task<int> RunAsync(CancellationToken cancellationToken);
    }
}
