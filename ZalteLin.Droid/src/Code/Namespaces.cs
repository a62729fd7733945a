// Namespaces the app's screens import without using a type from them; a using needs each to hold
// a type.
namespace DataTypeExtentions { internal static class NamespaceMarker { } }
namespace ZalteLin.Droid.Helpers { internal static class NamespaceMarker { } }
