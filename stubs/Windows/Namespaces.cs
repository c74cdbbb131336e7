// Stand-in for the Windows Runtime, for Linux: namespaces the plug-in names only in `using`
// lines. A C# namespace exists only when a type is in it (or in a namespace inside it), so each
// of these holds one empty internal type.
namespace Windows.Foundation.Collections { internal static class NamespaceMarker { } }
namespace Windows.Graphics.Display { internal static class NamespaceMarker { } }
namespace Windows.UI.Text { internal static class NamespaceMarker { } }
namespace Windows.UI.Xaml.Shapes { internal static class NamespaceMarker { } }
