/*
 * Rate-limits an event: TryFire passes only when more than the set interval has elapsed since the
 * last passing call, and then records that time. The check and the update share one lock, so
 * concurrent callers cannot both pass. Rejected calls are logged and leave the recorded time
 * unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.Utility
{
    /// <summary>
    /// used to ensure minimum interval between fired events
    /// </summary>
    public class DebounceHelper
    {
        private TimeSpan _timespan;
        private DateTime _lastFireTime;
        private readonly object _mutex;
        private readonly ILogger _logger;

        public DebounceHelper(TimeSpan timespan)
        {
            _timespan = timespan;
            // Starting at the epoch lets the first call pass unless the interval is longer than
            // the time since 1970.
            _lastFireTime = DateTime.UnixEpoch;
            _mutex = new object();
            _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        }

        public bool TryFire()
        {
            lock (_mutex)
            {
                var now = DateTime.Now;
                var diff = now - _lastFireTime;
                // An elapsed time exactly equal to the interval is still rejected.
                if (diff <= _timespan)
                {
                    _logger.LogInformation("Event fired too soon, {diff} < {timespan}", diff, _timespan);
                    return false;
                }
                _lastFireTime = now;
                return true;
            }
        }
    }
}
