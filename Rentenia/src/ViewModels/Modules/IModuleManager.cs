using Rentenia.Models.Data;

namespace Rentenia.ViewModels.Modules;

/// <summary>
/// 모듈 관리를 위한 인터페이스
/// </summary>
public interface IModuleManager
{
    /// <summary>
    /// 모듈 참조 문자열을 통해 모듈을 가져오거나 로드
    /// </summary>
    /// <param name="moduleRef">모듈 참조 문자열 (형식: "{ModuleType}/{ModuleName}")</param>
    /// <param name="cancellationToken">취소 토큰</param>
    /// <returns>모듈 ViewModel</returns>
    Task<ModuleViewModelBase> GetOrLoadModuleAsync(string moduleRef, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 현재 로드된 모듈 언로드
    /// </summary>
    void UnloadCurrentModule();
}
