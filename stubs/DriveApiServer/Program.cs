// Stands in for the cloud drive's HTTP API. Start by hand:
//   dotnet run --project stubs/DriveApiServer -- --urls http://127.0.0.1:5080 [--users users.json]
await DriveApiServer.DriveServer.Build(args).RunAsync();
