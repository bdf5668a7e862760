namespace Rentenia.Models.Data
{
    /// <summary>
    /// 모듈 타입을 구분하는 열거형
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Atlas 모듈 (변환 필요)
        /// </summary>
        Atlas,
        
        /// <summary>
        /// ROI 모듈 (2-image, 변환 불필요)
        /// </summary>
        Roi,
        
        /// <summary>
        /// Tile (7images) 모듈 (변환 불필요)
        /// </summary>
        Tile
    }
}
