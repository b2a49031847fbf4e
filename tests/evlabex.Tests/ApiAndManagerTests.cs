using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._API.Exceptions;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using GatewayServer;
using Newtonsoft.Json;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The app's API layer (AuthorizationService/BaseService, SDPAPI) against the gateway stand-in, and the
    /// managers' rules as the pages call them: FilterRoutes and the ServiceResponse -> LogicResult mapping.
    /// </summary>
    public class ApiAndManagerTests
    {
        const string NeverIssuedToken = "token-the-gateway-never-issued";

        #region API layer (gateway issue)

        [Fact]
        public async Task AuthorizationService_LogsInOrRefusesPin_AndRefreshesAfter401()
        {
            await using var app = await AppSession.StartAsync();

            var login = app.Host.Invoke(async () =>
            {
                using (var service = new AuthorizationService())
                    return await service.Login("1001", "1234");
            });
            Assert.Null(login.Error);
            Assert.Equal("Maria", login.Model.FirstName);
            Assert.Equal("22", login.Model.DefaultCenter);

            var wrongPin = app.Host.Invoke(async () =>
            {
                using (var service = new AuthorizationService())
                    return await service.Login("1001", "9999");
            });
            Assert.Null(wrongPin.Model);
            Assert.NotNull(wrongPin.Error);
            Assert.Equal(HttpStatusCode.BadRequest, wrongPin.StatusCode);

            // A token the gateway never issued, not yet expired locally: the first call gets a 401, then
            // BaseService refreshes, stores the new token in the shared CredentialManager and retries once.
            var afterRefresh = app.Host.Invoke(async () =>
            {
                App.CredentialManager.SetToken(new SDPToken { AccessToken = NeverIssuedToken, ExpiresIn = 3600 });
                using (var service = new AuthorizationService())
                    return await service.Login("1002", "2345");
            });
            Assert.Null(afterRefresh.Error);
            Assert.Equal("James", afterRefresh.Model.FirstName);
            Assert.NotEqual(NeverIssuedToken, App.CredentialManager.CurrentToken);
            Assert.True(App.CredentialManager.CurrentTokenExpiration > DateTime.Now.AddMinutes(30));
        }

        /// <summary>
        /// SDPAPI refreshes after a 401 when the stored token is null or expired, and when the gateway no longer
        /// takes the token it still holds (a restarted gateway forgets its tokens). Each wait is bounded.
        /// </summary>
        [Fact]
        public async Task SDPAPI_401_WithAnExpiredOrAForgottenToken_RefreshesAndRetries()
        {
            await using var app = await AppSession.StartAsync();

            List<SDPFile> Files() => app.Host.Invoke(async () =>
            {
                var done = new TaskCompletionSource<List<SDPFile>>();
                await SDPAPI.GetFileStructure("", list => done.TrySetResult(list), () => done.TrySetResult(null),
                    (exception, failure) => done.TrySetException(exception));
                var finished = await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(15)));
                Assert.True(finished == done.Task, "SDPAPI did not answer in 15 s (a 401 loop?)");
                return await done.Task;
            });

            // SDPAPI's header holds no token of this gateway (set from this made-up one, or from an earlier
            // gateway of this process), so the first call gets a 401.
            app.Host.Invoke(async () => { App.CredentialManager.SetToken(new SDPToken { AccessToken = NeverIssuedToken, ExpiresIn = -60 }); return 0; });
            Assert.NotEmpty(Files());
            var token = App.CredentialManager.CurrentToken;
            Assert.NotEqual(NeverIssuedToken, token);
            Assert.True(App.CredentialManager.CurrentTokenExpiration > DateTime.Now);

            // The gateway restarts: the token, still valid here, gets a 401, and a new one is taken.
            await using var restarted = GatewayApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await restarted.StartAsync();
            app.Host.Invoke(async () =>
            {
                App.APIGatewayAuthentication["gateway_url"] = restarted.Urls.First() + "/channel/driver-management-v1/";
                App.APIGatewayAuthentication["token_url"] = restarted.Urls.First() + "/token";
                return 0;
            });
            Assert.NotEmpty(Files());
            Assert.NotEqual(token, App.CredentialManager.CurrentToken);
        }

        #endregion

        #region Managers (managers issue)

        [Fact]
        public async Task FilterRoutes_FlagsSubscribed_FiltersEmptyCompletedAndUnsubscribed_Sorts()
        {
            await using var app = await AppSession.StartAsync();
            // RouteNumber is only set by JSON, as routes come from the gateway.
            List<SDPRoute> Routes() => JsonConvert.DeserializeObject<List<SDPRoute>>(@"[
                { ""RouteId"": 1, ""RouteNumber"": ""300"", ""NumberOfStops"": 3, ""RouteStage"": 5, ""AdjustedDispatchTime"": ""2024-05-01T10:00:00"" },
                { ""RouteId"": 2, ""RouteNumber"": ""100"", ""NumberOfStops"": 0, ""RouteStage"": 5, ""AdjustedDispatchTime"": ""2024-05-01T09:00:00"" },
                { ""RouteId"": 3, ""RouteNumber"": ""200"", ""NumberOfStops"": 2, ""RouteStage"": 6, ""AdjustedDispatchTime"": ""2024-05-01T08:00:00"" },
                { ""RouteId"": 4, ""RouteNumber"": ""150"", ""NumberOfStops"": 1, ""RouteStage"": 1, ""AdjustedDispatchTime"": ""2024-05-01T11:00:00"" }]");
            var subscribed = new List<SDPLiteRoute> { new SDPLiteRoute { RouteId = 1 }, new SDPLiteRoute { RouteId = 3 } };
            LogicResult<List<SDPRoute>> Filter(bool onlySubscribed, bool hideEmpty, string sortBy) =>
                app.Host.Invoke(() => App.RouteManager.FilterRoutes(Routes(), onlySubscribed, hideEmpty, sortBy, subscribed));
            string Ids(LogicResult<List<SDPRoute>> result) => string.Join(",", result.Model.Select(r => r.RouteId));

            // Empty (2) and completed (3) hidden; by dispatch time; flags from the subscribed list.
            var byTime = Filter(false, true, "");
            Assert.True(byTime.Successful);
            Assert.Equal(HttpStatusCode.OK, byTime.StatusCode);
            Assert.Equal("1,4", Ids(byTime));
            Assert.Equal(new[] { true, false }, byTime.Model.Select(r => r.IsSubscribed));

            Assert.Equal("2,4,1", Ids(Filter(false, false, "ROUTENUMBER")));
            Assert.Equal("1", Ids(Filter(true, false, "")));

            // Settings' "Show Completed Routes" brings stage 6 back.
            app.Host.Invoke(async () => { PreferencesHelper.Set(PreferenceKeys.ShowCompletedRoutes.ToString(), true); return 0; });
            Assert.Equal("3,1", Ids(Filter(true, false, "")));
        }

        [Fact]
        public async Task Managers_MapServiceResponses_Success404Unauthorized401Offline()
        {
            await using var app = await AppSession.StartAsync();

            var found = app.Host.Invoke(() => App.RouteManager.GetRouteByRouteId(5101, 22));
            Assert.True(found.Successful);
            Assert.Equal(HttpStatusCode.OK, found.StatusCode);
            Assert.Equal(5101, found.Model.RouteId);
            Assert.Null(found.ErrorTitle);

            var unknown = app.Host.Invoke(() => App.RouteManager.GetRouteByRouteId(999999, 0));
            Assert.False(unknown.Successful);
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.False(string.IsNullOrEmpty(unknown.ErrorTitle));
            Assert.False(string.IsNullOrEmpty(unknown.ErrorText));
            Assert.Null(unknown.Exception);

            // The token endpoint refuses the app, so the 401 cannot be refreshed.
            var refused = app.Host.Invoke(() =>
            {
                App.APIGatewayAuthentication["client_secret"] = "not-the-gateways-secret";
                App.CredentialManager.SetToken(new SDPToken { AccessToken = NeverIssuedToken, ExpiresIn = 3600 });
                return App.RouteManager.GetRouteByRouteId(5101, 22);
            });
            Assert.False(refused.Successful);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.IsType<NotLoggedInException>(refused.Exception);
            Assert.False(string.IsNullOrEmpty(refused.ErrorTitle));

            app.Run("offline");
            try
            {
                var offline = app.Host.Invoke(() => App.RouteManager.GetRouteByRouteId(5101, 22));
                Assert.False(offline.Successful);
                Assert.IsType<NoNetworkConnectionException>(offline.Exception);
                Assert.False(string.IsNullOrEmpty(offline.ErrorTitle));
            }
            finally
            {
                app.Run("online");
            }
        }

        #endregion
    }
}
