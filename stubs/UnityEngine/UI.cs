// Stand-in for Unity's uGUI (UnityEngine.UI): the game imports the namespace and calls nothing from it.
namespace UnityEngine.UI { class Marker { } }
