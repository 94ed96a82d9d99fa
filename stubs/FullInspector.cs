// Stands in for Full Inspector (inspector serialisation): the game imports its namespace FullInspector but calls nothing from it.
namespace FullInspector { static class NamespaceMarker { } }
