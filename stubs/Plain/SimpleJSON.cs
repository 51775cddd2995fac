// Stand-in for the SimpleJSON namespace: imported by src/ but unused.
namespace SimpleJSON
{
    internal static class Marker { }
}
