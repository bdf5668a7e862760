using System.Collections.Generic;

namespace Rentenia.Models.Data
{
    public readonly record struct PerfusionDataJson
    {
        /// <summary>
        /// Null when the JSON omits Regions, so callers must check.
        /// </summary>
        public List<PerfusionData>? Regions { get; init; }
    }
}
