// Stand-in for fo-dicom, written for this project: only the members the project calls.
using Microsoft.Extensions.DependencyInjection;

namespace FellowOakDicom;

/// <summary>
/// Collects service registrations and applies them to its own service collection on <see cref="Build"/>.
/// </summary>
public class DicomSetupBuilder
{
    private readonly ServiceCollection _services = new();
    private readonly List<Action<IServiceCollection>> _registrations = new();

    public DicomSetupBuilder RegisterServices(Action<IServiceCollection> registration)
    {
        _registrations.Add(registration);
        return this;
    }

    public void Build()
    {
        foreach (Action<IServiceCollection> registration in _registrations)
            registration(_services);
    }
}
