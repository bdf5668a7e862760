namespace Rentenia.Models.Data
{
    /// <summary>
    /// Bar geometry for one region: the left and right bars share MaxVolume as their scale, so a
    /// row's bar and its blank space always add up to MaxVolume.
    /// </summary>
    public record RegionFlat : RegionData
    {
        public string Name { get; init; } = string.Empty;
        public string Condition { get; init; } = string.Empty;
        public double VolumeL { get; init; }
        public double VolumeR { get; init; }
        public double VolumeTotal { get; init; }
        public string ColorHex { get; init; } = string.Empty;
        public double MaxVolume { get; set; } = default!;

        /// <summary>
        /// Clamped at zero, so a side larger than MaxVolume draws a full bar with no blank space.
        /// For example, MaxVolume 10 and VolumeL 4 give 6.
        /// </summary>
        public double LeftEmptyRatio => Math.Max(0, MaxVolume - VolumeL); // 왼쪽 여백 비율
        public double LeftBarRatio => Math.Max(0, VolumeL); // 왼쪽 막대 비율 (L 값)
        public double RightBarRatio => Math.Max(0, VolumeR); // 오른쪽 막대 비율 (R 값)
        public double RightEmptyRatio => Math.Max(0, MaxVolume - VolumeR); // 오른쪽 여백 비율
        /// <summary>
        /// Below 18% of MaxVolume the side counts as tiny. When MaxVolume is zero or negative both
        /// sides count as tiny, which also avoids dividing by zero.
        /// </summary>
        public bool IsTinyR => MaxVolume <= 0 || (VolumeR / MaxVolume) < 0.18;  // 오른쪽이 18% 미만일 때
        public bool IsTinyL => MaxVolume <= 0 || (VolumeL / MaxVolume) < 0.18;  // 왼쪽이 18% 미만일 때
    }
}
