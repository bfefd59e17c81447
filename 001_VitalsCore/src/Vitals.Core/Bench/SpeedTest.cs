/*
 * Measures disk write speed, sequential read speed, 4 KiB random-read rate and SHA-256 hashing
 * throughput, using a temporary file in the given folder. Run goes through the stages in a fixed
 * order. It writes a 256 MiB file from one native buffer, reads the file back, and then does
 * random reads on the same read handle. After that it hashes 64 MiB in memory, first with one
 * thread and then with every processor. Progress gets a stage tag before each stage, and
 * cancellation is checked once per block, read or hash. The finally block frees the buffer and
 * deletes the file on every exit.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Vitals.Core.Bench
{
    /// <summary>Honest benchmark: no OS file cache, real on-disk files.</summary>
    public static class SpeedTest
    {
        /// <summary>
        /// 1 &lt;&lt; 20 is 1,048,576 bytes. FileSize is an exact multiple of it, so the write and
        /// read loops each make 256 calls and stop exactly at the end of the file.
        /// </summary>
        private const int Block = 1 << 20;             // 1 MiB
        private const long FileSize = 256L << 20;      // 256 MiB
        private const FileOptions NoBuffering = (FileOptions)0x2000_0000;

        /// <summary>Run the full test in a folder. Takes a few seconds.</summary>
        public static unsafe SpeedResult Run(string folder, IProgress<string>? progress = null,
            CancellationToken cancel = default)
        {
            // A new GUID in the N format gives each run its own file name, so runs in the same
            // folder never share a file.
            var path = Path.Combine(folder, $"vitals-speedtest-{Guid.NewGuid():N}.tmp");
            nint buffer = 0;
            try
            {
                // One 4 KiB-aligned, random 1 MiB block reused for all file writes.
                buffer = (nint)NativeMemory.AlignedAlloc(Block, 4096);
                var random = new byte[Block];
                Random.Shared.NextBytes(random);
                Marshal.Copy(random, 0, buffer, Block);

                double writeMbs, readMbs, iops;

                progress?.Report("disk-write");
                using (var handle = File.OpenHandle(path, FileMode.Create, FileAccess.Write,
                           FileShare.None, NoBuffering | FileOptions.WriteThrough, FileSize))
                {
                    var sw = Stopwatch.StartNew();
                    for (long done = 0; done < FileSize; done += Block)
                    {
                        cancel.ThrowIfCancellationRequested();
                        RandomAccess.Write(handle, Span(buffer, Block), done);
                    }
                    // Mebibytes divided by seconds: 256 written in 2 s gives 128.
                    writeMbs = (FileSize >> 20) / sw.Elapsed.TotalSeconds;
                }

                progress?.Report("disk-read");
                using (var handle = File.OpenHandle(path, FileMode.Open, FileAccess.Read,
                           FileShare.None, NoBuffering))
                {
                    var sw = Stopwatch.StartNew();
                    for (long done = 0; done < FileSize; done += Block)
                    {
                        cancel.ThrowIfCancellationRequested();
                        RandomAccess.Read(handle, Span(buffer, Block), done);
                    }
                    readMbs = (FileSize >> 20) / sw.Elapsed.TotalSeconds;

                    progress?.Report("disk-random");
                    var rng = new Random(42);
                    // FileSize >> 12 is 65,536 slots of 4 KiB. The largest offset is 65,535 × 4096
                    // = 268,431,360, which still leaves a full read inside the file. The fixed
                    // seed above repeats the same offsets on every run.
                    long blocks = FileSize >> 12;
                    int count = 0;
                    sw.Restart();
                    // Reads run for about three seconds. The IOPS figure divides by the actual
                    // elapsed time, which ends a little past 3 s.
                    while (sw.ElapsedMilliseconds < 3000)
                    {
                        cancel.ThrowIfCancellationRequested();
                        RandomAccess.Read(handle, Span(buffer, 4096),
                            rng.NextInt64(blocks) * 4096);
                        count++;
                    }
                    iops = count / sw.Elapsed.TotalSeconds;
                }

                progress?.Report("cpu");
                var data = new byte[64 << 20];
                Random.Shared.NextBytes(data);
                double cpu1 = Hash(data, 1, cancel);
                double cpuAll = Hash(data, Environment.ProcessorCount, cancel);

                return new SpeedResult(DateTime.Now,
                    Math.Round(writeMbs), Math.Round(readMbs), Math.Round(iops),
                    Math.Round(cpu1), Math.Round(cpuAll));
            }
            finally
            {
                // Zero means the allocation never happened. An IOException from deleting is
                // swallowed so that cleanup cannot replace an exception already thrown by the
                // test.
                if (buffer != 0) NativeMemory.AlignedFree((void*)buffer);
                try { File.Delete(path); } catch (IOException) { }
            }
        }

        private static double Hash(byte[] data, int threads, CancellationToken cancel)
        {
            // Two seconds per thread yields a stable  MB/s figure.
            long total = 0;
            var sw = Stopwatch.StartNew();
            Parallel.For(0, threads, new ParallelOptions
                { MaxDegreeOfParallelism = threads, CancellationToken = cancel }, _ =>
            {
                long done = 0;
                // Every thread reads the one shared stopwatch, and only between whole 64 MiB
                // hashes, so the last pass can run past two seconds.
                while (sw.ElapsedMilliseconds < 2000)
                {
                    SHA256.HashData(data);
                    done += data.Length;
                }
                Interlocked.Add(ref total, done);
            });
            // Example: four threads doing ten passes each add up to 2,560 MiB; over 2.5 s that
            // gives 1,024.
            return total / (1024.0 * 1024) / sw.Elapsed.TotalSeconds;
        }

        private static unsafe Span<byte> Span(nint p, int length) =>
            new((void*)p, length);

        /// <summary>Percentage change, before to after.</summary>
        public static double Change(double before, double after) =>
            !(before > 0) ? 0 : (after - before) / before * 100;
    }
}
