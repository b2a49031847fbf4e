/*
 * Declares a disposable wrapper exposing the connectivity plugin's support flag and current
 * instance.
 */
using Plugin.Connectivity.Abstractions;
using System;

namespace evlabex._API.Authentication
{
    public interface ICrossConnectivityWrapper : IDisposable
    {
        bool IsSupported { get; }

        IConnectivity Current { get; }
    }
}
