// Stand-in for SQL Server: starts the TDS listener on 127.0.0.1 with the T-SQL scripts named on the command line.
// dotnet run --project stubs/SqlServer -- [--port N] script.sql ...
using SqlServerStandIn;

var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 1433;
var scripts = args.Length > 1 && args[0] == "--port" ? args[2..] : args;
using var server = TdsServer.Start(port, scripts.Select(File.ReadAllText).ToArray());
Console.WriteLine($"SQL Server stand-in ready on 127.0.0.1:{server.Port}");
await Task.Delay(Timeout.Infinite);
