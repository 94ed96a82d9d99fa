// Stands in for TextTable (text tables): the game imports its namespace TextTable but calls nothing from it.
namespace TextTable { static class NamespaceMarker { } }
