// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
namespace MaterialDesignThemes.Wpf;

/// <summary>
/// The icons the project shows; PackIcon draws each one.
/// </summary>
public enum PackIconKind
{
    Circle,
    QuestionMarkCircleOutline,
    InformationOutline,
    WarningOutline,
    ErrorOutline,
    ArrowBarLeft,
    ArrowBarRight,
    WindowMinimize,
    WindowMaximize,
    WindowRestore,
    WindowClose
}
