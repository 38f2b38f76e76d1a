// Stand-in for the game's patch server (a game server is not rebuilt here): a small HTTPS server on
// 127.0.0.1 that answers the patcher from a release folder:
//   dotnet run --project stubs/PatchServer -- <port> <release folder> <certificate file>
// Its certificate for 127.0.0.1 is made at start and written to the certificate file (PEM), for
// the client to trust as one installed on the device.
// The folder holds settings.json (minimumVer, permissionsVer) and a folder a platform with
// version.txt, MD5File.bytes and the files it lists. "{server}" in version.txt stands for this
// server's own address, which is what the version answer's url gives.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class PatchServer
{
    readonly WebApplication app;
    readonly string release;
    readonly string server;

    public int MinimumVer;
    public int PermissionsVer;

    /// <summary>
    /// The self-signed certificate the server answers with.
    /// </summary>
    public readonly X509Certificate2 Certificate = MakeCertificate();

    public PatchServer(int port, string release)
    {
        this.release = Path.GetFullPath(release);
        server = "https://127.0.0.1:" + port;
        JsonElement settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(this.release, "settings.json"))).RootElement;
        MinimumVer = settings.GetProperty("minimumVer").GetInt32();
        PermissionsVer = settings.GetProperty("permissionsVer").GetInt32();
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(options =>
        {
            options.AllowSynchronousIO = true;
            options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(Certificate));
        });
        app = builder.Build();
        app.Run(context =>
        {
            Serve(context);
            return Task.CompletedTask;
        });
        app.StartAsync().Wait();
    }

    public static void Main(string[] args)
    {
        PatchServer patchServer = new PatchServer(int.Parse(args[0]), args[1]);
        File.WriteAllText(args[2], patchServer.Certificate.ExportCertificatePem());
        Console.WriteLine("Patch server on https://127.0.0.1:{0}/ serving {1}, certificate in {2}", args[0], args[1], args[2]);
        patchServer.app.WaitForShutdown();
    }

    public void Stop()
    {
        app.StopAsync().Wait();
    }

    /// <summary>
    /// A certificate for 127.0.0.1, valid for a year from now.
    /// </summary>
    static X509Certificate2 MakeCertificate()
    {
        CertificateRequest request = new CertificateRequest("CN=127.0.0.1", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    void Serve(HttpContext context)
    {
        try
        {
            Answer(context.Request, context.Response);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            context.Response.StatusCode = 500;
        }
    }

    void Answer(HttpRequest request, HttpResponse response)
    {
        string path = request.Path.Value;
        if (path == "/php.action" && request.Method == "POST")
        {
            JsonElement command = JsonDocument.Parse(new StreamReader(request.Body).ReadToEnd()).RootElement;
            string platform = PlatformFolder(command.GetProperty("args").GetProperty("platform").GetString());
            if (command.GetProperty("cmd").GetString() != "version" || platform == null)
            {
                response.StatusCode = 400;
                return;
            }
            string answer = JsonSerializer.Serialize(new
            {
                version = Md5(Content(Path.Combine(platform, "version.txt"))) + "!version.txt",
                url = server,
                minimumVer = MinimumVer,
                permissionsVer = PermissionsVer
            });
            Write(response, Encoding.UTF8.GetBytes(answer));
        }
        else if (path == "/error")
        {
            Console.WriteLine("Error report: " + request.Query["err"]);
            Write(response, new byte[0]);
        }
        else
        {
            ServeFile(path, response);
        }
    }

    /// <summary>
    /// GET /platform/[dir/]md5!name: the release file when its md5 matches, else 404.
    /// </summary>
    void ServeFile(string path, HttpResponse response)
    {
        string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string platform = parts.Length > 1 ? PlatformFolder(parts[0]) : null;
        string[] name = parts.Last().Split('!', 2);
        string file = platform == null || name.Length < 2 ? null
            : Path.Combine(platform, string.Join("/", parts.Skip(1).Take(parts.Length - 2)), name[1]);
        byte[] content = file != null && File.Exists(file) ? Content(file) : null;
        if (content == null || Md5(content) != name[0])
        {
            response.StatusCode = 404;
            return;
        }
        Write(response, content);
    }

    string PlatformFolder(string platform)
    {
        return Directory.GetDirectories(release).FirstOrDefault(d => string.Equals(Path.GetFileName(d), platform, StringComparison.OrdinalIgnoreCase));
    }

    byte[] Content(string file)
    {
        return Path.GetFileName(file) == "version.txt"
            ? Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{server}", server))
            : File.ReadAllBytes(file);
    }

    static string Md5(byte[] data)
    {
        return Convert.ToHexString(MD5.HashData(data)).ToLower();
    }

    static void Write(HttpResponse response, byte[] data)
    {
        response.ContentLength = data.Length;
        response.Body.Write(data, 0, data.Length);
    }
}
