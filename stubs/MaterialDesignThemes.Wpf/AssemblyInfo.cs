// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
