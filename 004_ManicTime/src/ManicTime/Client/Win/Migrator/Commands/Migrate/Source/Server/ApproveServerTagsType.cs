/*
 * No numbers are given, so None, Warn and Strict take 0, 1 and 2, and EditorBrowsable keeps all
 * three visible.
 */
using System.ComponentModel;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType
    {
        [EditorBrowsable(EditorBrowsableState.Always)]
        None,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Warn,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Strict
    }
}
