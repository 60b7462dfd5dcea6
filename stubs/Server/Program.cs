// Server stand-in for the app's outside services, all on 127.0.0.1 (default http://127.0.0.1:5080):
// - the app maker's ASMX web service: GET /italkservice.asmx/{Method}?... and SOAP POST /italkservice.asmx
//   (Service.cs, data in SQLite: schema.sql, app SQL translated by Sql.cs);
// - Amazon S3: PUT/GET/HEAD /{bucket}/{key} (S3.cs);
// - Firebase push: GET /push/{token} hands over the notifications queued for a device;
// - Google Places text search: GET /maps/api/place/textsearch/json?query=..., over the places users saved.
// Run: dotnet run --project stubs/Server [--urls http://127.0.0.1:PORT] [--data FOLDER]
// Data folder: --data, else env LOCAL_SERVER_DATA, else <temp>/local-server.
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace Server;

public static class Program
{
    public const string KeyService = "SERVICE_KEY_PART_1SERVICE_KEY_PART_2", KeyMethod = "APP_KEY_METHOD", GoogleApi = "GOOGLE_API_KEY";

    public static void Main(string[] args)
    {
        string Url = Arg(args, "--urls") ?? "http://127.0.0.1:5080";
        string Data = Arg(args, "--data") ?? Environment.GetEnvironmentVariable("LOCAL_SERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "local-server");
        var App = Start(Url, Data);
        Console.WriteLine("Server stand-in on " + App.Urls.First() + ", data in " + Data);
        App.WaitForShutdown();
    }

    static string Arg(string[] args, string Name)
    {
        int i = Array.IndexOf(args, Name);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : args.FirstOrDefault(a => a.StartsWith(Name + "="))?[(Name.Length + 1)..];
    }

    // Starts the server on 127.0.0.1 at the port of Url (http://127.0.0.1:PORT), its data in
    // DataFolder (created if missing; an empty folder is a fresh start). Returns once it listens.
    // Stop it with await App.StopAsync() (closes the database), then DisposeAsync().
    public static WebApplication Start(string Url, string DataFolder)
    {
        Directory.CreateDirectory(DataFolder);
        var Builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        Builder.Logging.SetMinimumLevel(LogLevel.Warning);
        Builder.WebHost.UseUrls("http://127.0.0.1:" + new Uri(Url).Port);

        var Db = new SqliteConnection("Data Source=" + Path.Combine(DataFolder, "server.db") + ";Pooling=False");
        Db.Open();
        using (var Cmd = Db.CreateCommand())
        {
            using var Schema = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("schema.sql"));
            Cmd.CommandText = Schema.ReadToEnd();
            Cmd.ExecuteNonQuery();
        }
        var Svc = new Service(Db, DataFolder);

        var App = Builder.Build();
        App.Lifetime.ApplicationStopped.Register(() => Db.Dispose());

        // The web service: GET with the method in the path, or SOAP with it in the body.
        App.MapGet("/italkservice.asmx/{Method}", (HttpContext C, string Method) =>
        {
            var P = Query(C.Request.QueryString.Value);
            return Xml(ArrayOfString(Svc.Call(Method, P)));
        });
        App.MapPost("/italkservice.asmx", async (HttpContext C) =>
        {
            var P = Query(C.Request.QueryString.Value);
            string Method = C.Request.Headers["SOAPAction"].ToString().Split(',')[^1].Trim().Trim('"').Split('/')[^1];
            try
            {
                var Body = XDocument.Parse(await new StreamReader(C.Request.Body).ReadToEndAsync());
                var Call = Body.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                Method = Call.Name.LocalName;
                foreach (var E in Call.Elements()) P[E.Name.LocalName] = (E.Value, WebUtility.UrlDecode(E.Value));
            }
            catch (Exception) { return Xml(Soap(Method, new List<string> { "Error" })); }
            return Xml(Soap(Method, Svc.Call(Method, P)));
        });

        // Push (Firebase stand-in): the queue of one device token, emptied when read.
        App.MapGet("/push/{token}", (string token) => Results.Content("[" + string.Join(",", Svc.PushTake(token)) + "]", "application/json"));

        // Google Places text search over the places users saved.
        App.MapGet("/maps/api/place/textsearch/json", (string query, string key) =>
        {
            if (key != GoogleApi) return Results.Json(new { status = "REQUEST_DENIED", results = Array.Empty<object>() });
            var Found = Svc.PlaceSearch(query ?? "");
            return Results.Json(new { status = Found.Count > 0 ? "OK" : "ZERO_RESULTS", results = Found });
        });

        S3.Map(App, Path.Combine(DataFolder, "s3"));

        App.StartAsync().GetAwaiter().GetResult();
        return App;
    }

    // The raw query string parsed without ASP.NET's rules: values keep '+' as sent. Each entry
    // holds the value unescaped (what .NET's Uri escaped) and URL-decoded (for values the app
    // encoded with WebUtility.UrlEncode).
    public static Dictionary<string, (string Raw, string Decoded)> Query(string Q)
    {
        var P = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);
        foreach (string Part in (Q ?? "").TrimStart('?').Split('&'))
        {
            if (Part == "") continue;
            int i = Part.IndexOf('=');
            string Name = i < 0 ? Part : Part[..i], V = i < 0 ? "" : Part[(i + 1)..];
            P[Uri.UnescapeDataString(Name)] = (Uri.UnescapeDataString(V), WebUtility.UrlDecode(V));
        }
        return P;
    }

    static IResult Xml(string Body) => Results.Text(Body, "text/xml; charset=utf-8", Encoding.UTF8);

    // Replies are read by the app as: HtmlDecode(body), "<string " → "<string>", "/>" → "</string>",
    // then the text of each <string>…</string>. So values are XML-escaped and never empty elements.
    static string Items(List<string> L) => string.Concat(L.Select(v => "<string>" + WebUtility.HtmlEncode(Clean(v)) + "</string>"));

    static string ArrayOfString(List<string> L) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://tempuri.org/\">" + Items(L) + "</ArrayOfString>";

    static string Soap(string Method, List<string> L) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><"
        + Method + "Response xmlns=\"http://tempuri.org/\"><" + Method + "Result>" + Items(L) + "</" + Method + "Result></" + Method + "Response></soap:Body></soap:Envelope>";

    // Text that would break the app's reader (after its HtmlDecode) is defused.
    public static string Clean(string V) => (V ?? "").Replace("/>", "/ >").Replace("<string", "< string").Replace("</string", "< /string");

    // A value inside a row: also no column or row separator.
    public static string Cell(object V) => Clean(Convert.ToString(V, CultureInfo.InvariantCulture)).Replace("[c]", "[ c]").Replace("[r]", "[ r]");

    // A number written with a decimal comma ("47,5") is read as one with a point.
    public static double Double(string V) =>
        double.TryParse((V ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double D) ? D : 0;
}
