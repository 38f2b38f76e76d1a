// Stand-in for the game's patch server (a game server is not rebuilt here): a small HTTP server on
// 127.0.0.1 that answers the patcher from a release folder:
//   dotnet run --project stubs/PatchServer -- <port> <release folder>
// The folder holds settings.json (minimumVer, permissionsVer) and a folder a platform with
// version.txt, MD5File.bytes and the files it lists. "{server}" in version.txt stands for this
// server's own address, which is what the version answer's url gives.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

public class PatchServer
{
    readonly HttpListener listener = new HttpListener();
    readonly string release;
    readonly string server;

    public int MinimumVer;
    public int PermissionsVer;

    public PatchServer(int port, string release)
    {
        this.release = Path.GetFullPath(release);
        server = "http://127.0.0.1:" + port;
        JsonElement settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(this.release, "settings.json"))).RootElement;
        MinimumVer = settings.GetProperty("minimumVer").GetInt32();
        PermissionsVer = settings.GetProperty("permissionsVer").GetInt32();
        listener.Prefixes.Add(server + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        new PatchServer(int.Parse(args[0]), args[1]);
        Console.WriteLine("Patch server on http://127.0.0.1:{0}/ serving {1}", args[0], args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        if (path == "/php.action" && request.HttpMethod == "POST")
        {
            JsonElement command = JsonDocument.Parse(new StreamReader(request.InputStream).ReadToEnd()).RootElement;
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
            Console.WriteLine("Error report: " + request.QueryString["err"]);
            Write(response, new byte[0]);
        }
        else
        {
            ServeFile(Uri.UnescapeDataString(path), response);
        }
    }

    /// <summary>
    /// GET /platform/[dir/]md5!name: the release file when its md5 matches, else 404.
    /// </summary>
    void ServeFile(string path, HttpListenerResponse response)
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

    static void Write(HttpListenerResponse response, byte[] data)
    {
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
    }
}
