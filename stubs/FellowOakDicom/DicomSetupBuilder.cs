// Stand-in for fo-dicom, written for this project: only the members the project calls.
using Microsoft.Extensions.DependencyInjection;

namespace FellowOakDicom;

/// <summary>
/// The setup chain the project calls at start; the stand-in's classes need no services, so it keeps none.
/// </summary>
public class DicomSetupBuilder
{
    public DicomSetupBuilder RegisterServices(Action<IServiceCollection> registration) => this;

    public void Build()
    {
    }
}
