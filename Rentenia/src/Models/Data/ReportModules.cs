/*
 * Readonly records that bind report-module settings from JSON: three required booleans and eight
 * required lists of untyped objects, each under an explicit JSON key, plus a small name-and-list
 * record.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

/// <summary>
/// Holds a name and a list of strings read from the lowercase keys name and unfold.
/// </summary>
public readonly record struct ReportModulesRoiData {
    [JsonPropertyName("name")]
    public required string Name {
        get; init;
    }
    [JsonPropertyName("unfold")]
    public required List<string> Unfold {
        get; init;
    }
}
/// <summary>
/// Every member is required, so System.Text.Json rejects a payload that lacks any of these keys
/// instead of filling in defaults.
/// </summary>
public readonly record struct ReportModules {
    // 脑影像图谱数据
    [JsonPropertyName("brain_roi")]
    public required bool BrainRoi {
        get; init;
    }

    // 解剖报告模块
    [JsonPropertyName("AAL")]
    public required bool ReportModuleAal {
        get; init;
    }

    // 病灶位置
    [JsonPropertyName("show_roi_location")]
    public required bool ShowRoiLocation {
        get; init;
    }
    // 总灌注/RAPID后处理
    [JsonPropertyName("regional_perfusion")]
    public required List<object> RegionalPerfusion {
        get; init;
    }
    // 伪彩+CBF/TTP
    [JsonPropertyName("param_color_img")]
    public required List<object> ParamColorImg {
        get; init;
    }
    // CBF/Tracer
    [JsonPropertyName("cbf")]
    public required List<object> Cbf {
        get; init;
    }
    [JsonPropertyName("att")]
    public required List<object> Att {
        get; init;
    }
    // CBV
    [JsonPropertyName("acbv")]
    public required List<object> Acbv {
        get; init;
    }
    // 前循环保护区
    [JsonPropertyName("anterior_aspects")]
    public required List<object> AnteriorAspects {
        get; init;
    }
    // 后循环保护区
    [JsonPropertyName("posterior_aspects")]
    public required List<object> PosteriorAspects {
        get; init;
    }
    // 急性核心区
    [JsonPropertyName("restricted_diffusion")]
    public required List<object> RestrictedDiffusion {
        get; init;
    }
}
