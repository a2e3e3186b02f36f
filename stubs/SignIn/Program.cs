// Stand-in for the sign-in of another application: prints a token for a user of a company.
// dotnet run --project stubs/SignIn -- <userId> <companyId> [appsettings.json]
using System.Text.Json;
using SignInStandIn;

var settings = args.Length > 2 ? args[2] : "src/Evaluaciones/appsettings.json";
var key = JsonDocument.Parse(File.ReadAllText(settings)).RootElement.GetProperty("Jwt").GetProperty("Key").GetString()!;
Console.WriteLine(TokenIssuer.Issue(key, args[0], int.Parse(args[1])));
