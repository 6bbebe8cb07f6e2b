// Stand-in for MercatorTunnel.dll (and, built under another name, for an optional component):
// an assembly the updater only loads.
namespace MercatorTunnel
{
    public class Tunnel
    {
    }
}
