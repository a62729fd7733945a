// Namespaces the Android app imports without using a type from them; a using needs each to hold
// a type.
namespace ZalteLin.StandardLib.Models.Setup { internal static class NamespaceMarker { } }
namespace ZalteLin.StandardLib.Models.Chat { internal static class NamespaceMarker { } }
namespace ZalteLin.StandardLib.Helpers { internal static class NamespaceMarker { } }
namespace ZalteLin.StandardLib.Controllers.CaregiverControllers { internal static class NamespaceMarker { } }
namespace ZalteLin.StandardLib.ModelCells { internal static class NamespaceMarker { } }
namespace ZalteLin.StandardLib.Models.Class_Models { internal static class NamespaceMarker { } }
