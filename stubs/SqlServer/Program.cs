// Stand-in for SQL Server: starts the TDS listener on 127.0.0.1 with the T-SQL scripts named on the command line.
// dotnet run --project stubs/SqlServer -- [--port N] script.sql ...
using SqlServerStandIn;

var (port, scripts) = args is ["--port", var number, .. var rest] ? (int.Parse(number), rest) : (1433, args);
using var server = TdsServer.Start(port, scripts.Select(File.ReadAllText).ToArray());
Console.WriteLine($"SQL Server stand-in ready on 127.0.0.1:{server.Port}");
await Task.Delay(Timeout.Infinite);
