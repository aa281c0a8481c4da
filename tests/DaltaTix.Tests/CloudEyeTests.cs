/*
 * Checks CloudEye against a one-shot HTTP server on loopback. Serve answers a single request with
 * a fixed JSON reply and hands back the path and decoded form fields it received, which the tests
 * read only after CompareFile has returned. One test checks what is posted and how the score is
 * read; the other checks that a non-zero result comes back as the code and maps to its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DaltaTix;
using Xunit;

public class CloudEyeTests
{
    /// <summary>Plays the face-compare service on loopback for one request, answering with reply.</summary>
    static (string server, Task<(string path, Dictionary<string, string> form)> request) Serve(string reply)
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var task = Task.Run(() =>
        {
            var ctx = listener.GetContext();
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&'))
            {
                var kv = pair.Split('=');
                // Each body field is split at '=' and its value unescaped, so escaped Base64
                // images compare equal to Convert.ToBase64String.
                form[kv[0]] = Uri.UnescapeDataString(kv[1]);
            }
            byte[] data = Encoding.UTF8.GetBytes(reply);
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
            // The listener stops after its one reply, freeing the port.
            listener.Stop();
            return (ctx.Request.Url.AbsolutePath, form);
        });
        return ($"127.0.0.1:{port}", task);
    }

    static string TempFile(byte[] data)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public void CompareFile_PostsCredentialsAndEscapedImages_AndReadsScore()
    {
        // '+' and '/' appear in the Base64 of these bytes, so the escaping is exercised.
        byte[] a = { 0xfb, 0xff, 0xbf, 1, 2, 3 }, b = { 0xff, 0xfe, 0xfd, 9 };
        var (server, request) = Serve("{\"result\":0,\"score\":0.875}");

        int code = new CloudEye(server).CompareFile(TempFile(a), TempFile(b), out float score);

        // Result blocks until the server task has handled the request.
        var (path, form) = request.Result;
        Assert.Equal("/face/tool/compare", path);
        Assert.Equal("YOUR_APP_ID", form["app_id"]);
        Assert.Equal("YOUR_APP_SECRET", form["app_secret"]);
        Assert.Equal(Convert.ToBase64String(a), form["imgA"]);
        Assert.Equal(Convert.ToBase64String(b), form["imgB"]);
        Assert.Equal(0, code);
        Assert.Equal(0.875f, score);
    }

    [Fact]
    public void CompareFile_NonZeroResult_TurnsIntoItsMessage()
    {
        var (server, _) = Serve("{\"result\":8497,\"score\":0}");
        var eye = new CloudEye(server);

        int code = eye.CompareFile(TempFile(new byte[] { 1 }), TempFile(new byte[] { 2 }), out _);

        // 8497 is 0x2131, so the reply's result field comes back unchanged as the code.
        Assert.Equal(0x2131, code);
        Assert.Equal("图片数据错误", eye.ErrorCode(code));
        Assert.Equal("未知的错误", eye.ErrorCode(0x7777));
    }
}
