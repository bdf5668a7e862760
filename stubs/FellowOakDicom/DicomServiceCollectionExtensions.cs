// Stand-in for fo-dicom, written for this project: only the members the project calls.
using Microsoft.Extensions.DependencyInjection;

namespace FellowOakDicom;

public static class DicomServiceCollectionExtensions
{
    /// <summary>
    /// The stand-in reads and renders without services, so there is nothing to add here.
    /// </summary>
    public static IServiceCollection AddFellowOakDicom(this IServiceCollection services) => services;

    /// <summary>
    /// Registers <typeparamref name="T"/> as the singleton image manager.
    /// </summary>
    public static IServiceCollection AddImageManager<T>(this IServiceCollection services) where T : class
        => services.AddSingleton<T>();
}
