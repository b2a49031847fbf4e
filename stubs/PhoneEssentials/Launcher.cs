// Stands in for the phone-side part of Xamarin.Essentials' Launcher: on a phone the package's Android assembly hands
// the address to the system (dialer, maps app, browser); here Device.OpenUri, which the host prints.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Any absolute address has an app for it (Android's dialer takes "tel:(404) 555-0177" with its spaces).</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));
        }

        public static Task OpenAsync(string uri)
        {
            Device.OpenUri(new Uri(uri));
            return Task.CompletedTask;
        }
    }
}
