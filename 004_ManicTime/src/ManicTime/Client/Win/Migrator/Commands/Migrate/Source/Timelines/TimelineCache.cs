using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines
{
    /// <summary>
    /// Loads values by key on first use and keeps them for the life of the cache.
    /// </summary>
    public class TimelineCache<TKey, TValue>
    {
        private readonly CancellationToken cancellationToken;
        private readonly Func<TKey[], IEnumerable<object[]>> load;
        private readonly Func<object[], TValue> parse;
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        public TimelineCache(CancellationToken cancellationToken, Func<TKey[], IEnumerable<object[]>> load, Func<object[], TValue> parse)
        {
            this.cancellationToken = cancellationToken;
            this.load = load;
            this.parse = parse;
        }

        public TValue Get(TKey key)
        {
            if (values.TryGetValue(key, out var value))
                return value;

            cancellationToken.ThrowIfCancellationRequested();
            value = load(new[] { key }).Select(parse).FirstOrDefault();
            values.Add(key, value);
            return value;
        }
    }
}
