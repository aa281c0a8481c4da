/*
 * Stands in, on loopback, for the two remote services the program calls:
 * - the face-compare server CloudEye posts to (/face/tool/compare): it checks app_id and app_secret,
 *   decodes both Base64 images and scores how alike they are (1 for the same picture);
 * - the person-info SOAP service WebService calls (/QueryPersonInfo, operation sfz): it checks the
 *   ID number, appends each record it accepts to sfz-records.txt beside this program and answers "1",
 *   or an error text.
 * Start: StandInServices PORT [APP_ID APP_SECRET]   (the credentials default to CloudEye's own)
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SkiaSharp;

namespace StandInServices
{
    public static class Program
    {
        public static string AppId = "YOUR_APP_ID", AppSecret = "YOUR_APP_SECRET";
        public static string RecordFile = Path.Combine(AppContext.BaseDirectory, "sfz-records.txt");

        static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace ws = "http://service.ws.vendor.example/";

        public static void Main(string[] args)
        {
            if (args.Length >= 3)
            {
                AppId = args[1];
                AppSecret = args[2];
            }
            HttpListener listener = Start(int.Parse(args[0]));
            Console.WriteLine("Listening on http://127.0.0.1:{0}/face/tool/compare and /QueryPersonInfo", args[0]);
            Serve(listener);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            return listener;
        }

        /// <summary>Answers requests one at a time until the listener stops.</summary>
        public static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) when (!listener.IsListening) { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                switch (ctx.Request.Url.AbsolutePath)
                {
                    case "/face/tool/compare":
                        Answer(ctx, 200, "application/json", Compare(body));
                        break;
                    case "/QueryPersonInfo":
                        Soap(ctx, body);
                        break;
                    default:
                        Answer(ctx, 404, "text/plain", "not found");
                        break;
                }
            }
        }

        static void Answer(HttpListenerContext ctx, int status, string type, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        static string Compare(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[pair.Substring(0, eq)] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            if (form.GetValueOrDefault("app_id") != AppId || form.GetValueOrDefault("app_secret") != AppSecret)
                return "{\"result\":4096}";
            using SKBitmap a = Decode(form.GetValueOrDefault("imgA")), b = Decode(form.GetValueOrDefault("imgB"));
            if (a == null || b == null)
                return "{\"result\":8497}";
            double difference = Thumbnail(a).Zip(Thumbnail(b), (x, y) => Math.Abs(x - y)).Average();
            return string.Format(CultureInfo.InvariantCulture, "{{\"result\":0,\"score\":{0:0.####}}}", 1 - difference);
        }

        static SKBitmap Decode(string base64)
        {
            try { return SKBitmap.Decode(Convert.FromBase64String(base64 ?? "")); }
            catch (Exception) { return null; }
        }

        /// <summary>The image shrunk to 16 x 16 grey levels from 0 to 1.</summary>
        static double[] Thumbnail(SKBitmap image)
        {
            using SKBitmap small = image.Resize(new SKImageInfo(16, 16), new SKSamplingOptions(SKFilterMode.Linear));
            return small.Pixels.Select(c => (0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue) / 255).ToArray();
        }

        static void Soap(HttpListenerContext ctx, string body)
        {
            XElement call = XElement.Parse(body).Element(soap + "Body").Elements().First();
            if (call.Name != ws + "sfz")
            {
                var fault = new XElement(soap + "Fault", new XElement("faultcode", "S:Client"),
                    new XElement("faultstring", "No operation " + call.Name.LocalName));
                Answer(ctx, 500, "text/xml; charset=utf-8", Envelope(fault));
                return;
            }
            string[] arg = Enumerable.Range(0, 5).Select(i => (string)call.Element("arg" + i) ?? "").ToArray();
            string result;
            if (Regex.IsMatch(arg[1], @"^[0-9]{17}[0-9X]\z"))
            {
                File.AppendAllText(RecordFile, string.Join("\t", arg) + Environment.NewLine);
                result = "1";
            }
            else
            {
                result = "Invalid ID number: " + arg[1];
            }
            Answer(ctx, 200, "text/xml; charset=utf-8", Envelope(new XElement(ws + "sfzResponse",
                new XAttribute(XNamespace.Xmlns + "ns2", ws), new XElement("return", result))));
        }

        static string Envelope(XElement content)
        {
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "S", soap),
                new XElement(soap + "Body", content)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
