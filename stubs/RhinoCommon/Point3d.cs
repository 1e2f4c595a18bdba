// Stand-in for Rhino's RhinoCommon SDK (compile-time only). Bridge.cs imports Rhino.Geometry
// without using it; this type only makes that namespace exist.
namespace Rhino.Geometry
{
    public struct Point3d
    {
    }
}
