using Rentenia.ViewModels.Modules;

namespace Rentenia.Models.Data
{
    /// <summary>
    /// Holds one AdditionalInfoJson, replaced by SetConfig and read by the other members.
    /// </summary>
    public interface IConfigService
    {
        void SetConfig(AdditionalInfoJson config);
        
        AdditionalInfoJson GetConfig();

        /// <summary>
        /// 모듈 참조 문자열을 기반으로 모듈 구성을 반환
        /// </summary>
        /// <param name="moduleRef">모듈 참조 문자열 (형식: "{ModuleType}/{ModuleName}", 예: "Atlas/Core7")</param>
        /// <returns>모듈 구성 객체</returns>
        /// <exception cref="ArgumentException">모듈 참조가 유효하지 않은 경우</exception>
        ModuleConfigBase GetModuleConfig(string moduleRef);

        /// <summary>
        /// _config에서 AxialImages 목록을 반환
        /// </summary>
        /// <returns>AxialImage 리스트, 없으면 빈 리스트</returns>
        List<AxialImage> GetAxialConfig();

        /// <summary>
        /// _config에서 주어진 key에 해당하는 AxialImage를 반환
        /// </summary>
        /// <param name="axialConfigKey">검색할 key 값</param>
        /// <returns>매칭된 AxialImage, 없으면 null</returns>
        AxialImage? GetAxialConfigByKey(string axialConfigKey);

        /// <summary>
        /// 주어진 ModuleType과 일치하는 모듈 키들을 반환
        /// </summary>
        /// <param name="type">모듈 타입</param>
        /// <returns>ModuleRef의 키 값 (/ 오른쪽)</returns>
        IEnumerable<string> GetModuleKeysByModuleType(ModuleType type);
        
        /// <summary>
        /// _config에서 perfusion 테이블 목록을 반환
        /// </summary>
        /// <returns>perfusion 테이블 리스트, 없으면 빈 리스트</returns>
        IEnumerable<string> GetPerfusionTables();

        /// <summary>
        /// Read-only, so callers cannot change the stored scan details through this dictionary.
        /// </summary>
        IReadOnlyDictionary<string, string> GetScanInfoDictionary();

        /// <summary>
        /// Unlike GetModuleConfig, this takes no module reference.
        /// </summary>
        ModuleConfigBase GetCbfAtlasInfo();
    }
}
