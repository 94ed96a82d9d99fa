// Stands in for PowerUnityUI (uGUI helpers): the game imports its namespace PowerUnityUI.UGUI but calls nothing from it.
namespace PowerUnityUI.UGUI { static class NamespaceMarker { } }
