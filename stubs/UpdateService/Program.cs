// Stand-in for the update web service (a server that can't be had here). It answers the three
// SOAP 1.1 operations that jClip's jClip_WebService client sends.
// Usage: UpdateService [prefix] [latestVersion] [downloadUrl]
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace UpdateService
{
    public static class Program
    {
        private const string ServiceNamespace = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8731/";
            string latestVersion = args.Length > 1 ? args[1] : "2.1.0.0";
            string downloadUrl = args.Length > 2 ? args[2] : prefix + "download/jClip-" + latestVersion + ".zip";
            Start(prefix, latestVersion, downloadUrl);
            Console.WriteLine("Update service stand-in at " + prefix + ", latest version " + latestVersion + ". Press Enter to stop.");
            Console.ReadLine();
        }

        public static HttpListener Start(string prefix, string latestVersion, string downloadUrl)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnRequest, new object[] { listener, latestVersion, downloadUrl });
            return listener;
        }

        private static void OnRequest(IAsyncResult result)
        {
            object[] state = (object[])result.AsyncState;
            HttpListener listener = (HttpListener)state[0];
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, state);
            }
            catch (Exception)
            {
                return;
            }
            string body;
            try
            {
                body = Answer(context.Request, (string)state[1], (string)state[2]);
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
                context.Response.StatusCode = 500;
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Answer(HttpListenerRequest request, string latestVersion, string downloadUrl)
        {
            XmlDocument document = new XmlDocument();
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                document.LoadXml(reader.ReadToEnd());
            }
            XmlNamespaceManager names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            names.AddNamespace("s", ServiceNamespace);
            XmlNode call = document.SelectSingleNode("/soap:Envelope/soap:Body/s:*", names);
            string action = (request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            if (call == null || action != ServiceNamespace + call.LocalName)
            {
                throw new InvalidOperationException("Unknown operation " + action + ".");
            }
            string version = Argument(call, "version", names);
            string answer;
            if (call.LocalName == "CheckForUpdates")
            {
                answer = new Version(version) < new Version(latestVersion) ? "true" : "false";
            }
            else if (call.LocalName == "GetLatestVersion")
            {
                answer = latestVersion;
            }
            else if (call.LocalName == "GetUpdateUrl" && Argument(call, "latestVersion", names) == latestVersion)
            {
                answer = downloadUrl;
            }
            else
            {
                throw new InvalidOperationException("No answer to " + call.LocalName + ".");
            }
            return "<" + call.LocalName + "Response xmlns=\"" + ServiceNamespace + "\"><" + call.LocalName + "Result>" + SecurityElement.Escape(answer) + "</" + call.LocalName + "Result></" + call.LocalName + "Response>";
        }

        private static string Argument(XmlNode call, string name, XmlNamespaceManager names)
        {
            XmlNode node = call.SelectSingleNode("s:" + name, names);
            if (node == null)
            {
                throw new ArgumentException("Missing " + name + ".");
            }
            return node.InnerText;
        }
    }
}
