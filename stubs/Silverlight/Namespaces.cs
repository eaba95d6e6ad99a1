// Stand-in of the Silverlight runtime: namespaces the plug-ins name in their usings and take nothing from (yet). A
// namespace is seen by the code that uses it only through a type in it, hence the empty marker types.
namespace System.Windows.Ink { internal static class NamespaceMarker { } }

namespace System.Windows.Media.Animation { internal static class NamespaceMarker { } }

namespace System.Windows.Controls.Primitives { internal static class NamespaceMarker { } }

namespace System.Windows.Documents { internal static class NamespaceMarker { } }
