// Stand-in for the Unity engine: namespaces that src/ imports but takes nothing from.
namespace UnityEngine.Analytics { static class Imported { } }
namespace UnityEngine.Assertions { static class Imported { } }
namespace UnityEngine.Scripting { static class Imported { } }
