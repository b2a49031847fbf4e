// Stands in for the NuGet package Xam.Plugin.Connectivity: the device's network state, which the host
// sets (connected unless it says offline).
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation _current = new ConnectivityImplementation();

        public static bool IsSupported => true;

        public static IConnectivity Current => _current;
    }
}
