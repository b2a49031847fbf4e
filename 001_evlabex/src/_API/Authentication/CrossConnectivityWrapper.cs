/*
 * Puts the static CrossConnectivity plugin behind the ICrossConnectivityWrapper instance that
 * AuthorizationService receives. Both properties forward on every read, so nothing is cached and
 * each read reflects the plugin's current state.
 */
using Plugin.Connectivity;
using Xamarin.Forms;

namespace evlabex._API.Authentication
{
    public class CrossConnectivityWrapper : ICrossConnectivityWrapper
    {
        #region public interface

        public bool IsSupported
        {
            get
            {
                return CrossConnectivity.IsSupported;
            }
        }

        public Plugin.Connectivity.Abstractions.IConnectivity Current
        {
            get
            {
                return CrossConnectivity.Current;
            }
        }

        #endregion
        public void Dispose()
        {
        }

    } //CrossConnectivityWrapper

} // namespace evlabex._API.Authentication
