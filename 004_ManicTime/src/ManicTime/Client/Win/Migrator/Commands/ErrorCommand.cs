using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;

namespace ManicTime.Client.Win.Migrator.Commands
{
    /// <summary>
    /// Runs when the arguments do not parse; the parser has printed its help text already. Asking for
    /// help or the version is not an error.
    /// </summary>
    public class ErrorCommand : ICommand
    {
        private readonly IEnumerable<Error> errors;

        public ErrorCommand(IEnumerable<Error> errors)
        {
            this.errors = errors;
        }

        public Task<int> RunAsync(CancellationToken cancellationToken)
        {
            var onlyHelp = errors.All(e => e.Tag == ErrorType.HelpRequestedError || e.Tag == ErrorType.HelpVerbRequestedError || e.Tag == ErrorType.VersionRequestedError);
            return Task.FromResult(onlyHelp ? 0 : 1);
        }
    }
}
