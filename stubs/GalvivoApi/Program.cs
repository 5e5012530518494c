// Stand-in for the GALVIVO rates server: serves, on 127.0.0.1 at the port of its first argument
// (default 5080), the paths that PerDiemAPI calls and the logo that the PDFs fetch, from the
// files in data/. The rate tables apply to whatever fiscal year is asked.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

string port = args.Length > 0 ? args[0] : "5080";
string data = Path.Combine(AppContext.BaseDirectory, "data");
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("GalvivoApi listening on http://127.0.0.1:" + port);

while (true)
{
    var context = listener.GetContext();
    string path = context.Request.Url.AbsolutePath;
    string file = path switch
    {
        "/api/rs/perdiem/usps" => "usps.json",
        "/sites/galvivo.gov/templates/resources/images/nav-logo.png" => "nav-logo.png",
        _ => Regex.Match(path, @"^/travel/perdiem/v2/rates/conus/(lodging|zipcodes|mie)/\d{4}$") is { Success: true } table ? table.Groups[1].Value + ".json" : null
    };
    byte[] body;
    if (path == "/api/rs/perdiem/latestfy")
    {
        // The fiscal year of today's date: October starts the next one.
        DateTime today = DateTime.Today;
        int fiscalYear = today.Month >= 10 ? today.Year + 1 : today.Year;
        body = Encoding.UTF8.GetBytes("[{\"FY\":\"" + fiscalYear + "\",\"Updated\":\"" + File.GetLastWriteTime(Path.Combine(data, "lodging.json")).ToString("yyyy-MM-dd") + "\"}]");
    }
    else if (file != null)
    {
        body = File.ReadAllBytes(Path.Combine(data, file));
    }
    else
    {
        context.Response.StatusCode = 404;
        body = Encoding.UTF8.GetBytes("{\"Message\":\"Not Found\",\"Details\":\"No resource at " + path + "\"}");
    }
    context.Response.ContentType = file != null && file.EndsWith(".png") ? "image/png" : "application/json";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
