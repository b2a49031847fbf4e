// Stand-in for the driver-management API gateway that the app calls (App.APIGatewayAuthentication
// "token_url" and "gateway_url"), which cannot be had: an in-memory replacement seeded from data.json,
// with the drivers' shared files under files/. Run it with
//   dotnet run --project stubs/GatewayServer -- --urls http://127.0.0.1:5080
// The app and tests then use token_url "http://127.0.0.1:5080/token" and gateway_url
// "http://127.0.0.1:5080/channel/driver-management-v1/".
using GatewayServer;

GatewayApp.Build(args).Run();
