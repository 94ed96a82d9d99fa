// Stands in for I2 Localization: the game imports its namespace I2.Loc but calls nothing from it.
namespace I2.Loc { static class NamespaceMarker { } }
