// Stand-in for the EasyRoads3D plug-in's namespace, which the garage script imports and does not use.
// A namespace reaches another assembly only through a type, so it holds one that nothing uses.
namespace EasyRoads3D { class Unused { } }
