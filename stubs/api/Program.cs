// Starts the PelraLix API stand-in: dotnet run --project stubs/api -- http://127.0.0.1:5080/
using PelraLix.ApiStub;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
using var stub = new ApiStub(prefix);
stub.Start();
Console.WriteLine($"PelraLix API stand-in listening on {prefix}");
await Task.Delay(Timeout.Infinite);
