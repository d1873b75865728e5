/*
 * Copies a file in 4 KB chunks, reporting the running byte count to an optional callback after
 * each chunk and checking cancellation between steps. CopyAsync opens both files and then hands
 * the streams to the CopyToAsync extension, which runs the read/write loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string sourceFileName, string destinationFileName,
            bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // FileShare.ReadWrite lets the source be read while another process still has it open
            // for writing.
            using (var source = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // When overwrite is false, CreateNew throws if the destination already exists.
                using (var destination = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await source.CopyToAsync(destination, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress,
            CancellationToken cancellationToken)
        {
            const int BUFFER_SIZE = 4 * 1024; // 4K

            cancellationToken.ThrowIfCancellationRequested();
            byte[] buffer = new byte[BUFFER_SIZE];
            int count = 0;
            long position = 0;
            // ReadAsync returns 0 only at end of stream, which ends the loop; earlier reads may
            // return fewer bytes than the buffer holds.
            while ((count = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, count, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                // The progress value is cumulative; for example, a 10,000-byte file reports 4096,
                // 8192 and then 10000.
                position += count;
                progress?.Invoke(position);
            }
        }
    }
}
