// Stand-in for namespaces the game imports without using a type from them (lip-sync plug-in, data/XML libraries, a content folder).
// A namespace only exists in a compiled assembly through a type, so each holds one internal marker nobody else can see.
namespace RogoDigital.Lipsync { internal static class NamespaceMarker { } }
namespace CM.Data { internal static class NamespaceMarker { } }
namespace C7.Xml { internal static class NamespaceMarker { } }
namespace Assets._Scripts.Content.Player { internal static class NamespaceMarker { } }
