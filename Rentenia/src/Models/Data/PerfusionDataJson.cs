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

    /// <summary>
    /// One row of an atlas table. Values and Colors: 0 left absolute, 1 right absolute, 2 left
    /// relative, 3 right relative, 6 left-right difference; a colour code (0 to 2) indexes the
    /// table's font colours, 0 being normal. ReferenceValue: 0 left, 1 right.
    /// </summary>
    public readonly record struct PerfusionData
    {
        public string DisplayName { get; init; }
        public double[] Values { get; init; }
        public int[] Colors { get; init; }
        public string?[] ReferenceValue { get; init; }
    }
}
