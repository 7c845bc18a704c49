/*
 * Stand-in for FirstFloor.ModernUI (WPF, not served): 008 DsModernDialog names the namespace
 * FirstFloor.ModernUI.Windows.Internals in a using directive but uses no type of it; this type only
 * makes the namespace exist.
 */
namespace FirstFloor.ModernUI.Windows.Internals
{
    internal static class NamespaceMarker
    {
    }
}
