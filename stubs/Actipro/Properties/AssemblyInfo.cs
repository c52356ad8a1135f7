/*
 * Stand-in for the commercial Actipro WPF controls: maps the Actipro XAML namespaces that the
 * project's XAML uses onto the stand-in's CLR namespaces.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]
