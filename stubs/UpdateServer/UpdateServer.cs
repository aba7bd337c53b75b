// Stand-in for the vendor's update server, which can't be had here. It serves a catalogue folder
// on a loopback address, following the protocol that GetDriverXML, UpgradeItem and DownloadMgr fix:
//   catalogue\fp.xml, catalogue\ap.xml   the fixpack and application manifests (ap.xml for URLs
//                                        that contain ALU_APP); a file fp.alurc or ap.alurc beside
//                                        one holds another ALURC value, which marks it as failing
//   catalogue\<id>\D, catalogue\<id>\B   the files of package D and package B of fixpack <id>
// It records the reports and analytics hits it takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        private readonly string catalogue;
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// "MANIFEST fp|ap ALURC n", "REPORT &lt;xml&gt;" or "ANALYTICS &lt;form&gt;", one a request,
        /// in the order they came.
        /// </summary>
        public readonly List<string> Records = new List<string>();

        public event Action<string> Recorded;

        public UpdateServer(string catalogueDir, string prefix)
        {
            catalogue = catalogueDir;
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public string Prefix { get; private set; }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: UpdateServer.exe <catalogue folder> [http://127.0.0.1:8080/]");
                return;
            }
            using (UpdateServer server = new UpdateServer(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8080/"))
            {
                server.Recorded += Console.WriteLine;
                server.Start();
                Console.WriteLine("Serving " + args[0] + " on " + server.Prefix + "; Enter stops.");
                Console.ReadLine();
            }
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Serve(context.Request, context.Response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST")
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                Record(path.EndsWith("/collect") ? "ANALYTICS " + HttpUtility.UrlDecode(body) : "REPORT " + body);
                return;
            }
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length == 4 && parts[0] == "application" && parts[1] == "fixpack")
            {
                ServePackage(parts[2], parts[3], response);
                return;
            }
            ServeManifest(path.Contains("ALU_APP") ? "ap" : "fp", request.Headers["Alririo"], response);
        }

        private void Record(string record)
        {
            lock (Records)
            {
                Records.Add(record);
            }
            Recorded?.Invoke(record);
        }

        /// <summary>
        /// ALURC 1 and no body when the client's cached manifest, whose SHA1 the Alririo header
        /// carries after its one-character client version, is the one it would get; else ALURC 0
        /// and the manifest.
        /// </summary>
        private void ServeManifest(string name, string alririo, HttpListenerResponse response)
        {
            string failing = Path.Combine(catalogue, name + ".alurc");
            byte[] manifest = File.ReadAllBytes(Path.Combine(catalogue, name + ".xml"));
            string alurc = File.Exists(failing) ? File.ReadAllText(failing).Trim()
                : alririo != null && alririo.Length > 41 && alririo.Substring(1, 40) == Sha1Hex(new MemoryStream(manifest)) ? "1" : "0";
            Record("MANIFEST " + name + " ALURC " + alurc);
            response.AddHeader("ALURC", alurc);
            if (alurc != "0")
            {
                return;
            }
            response.ContentType = "text/xml";
            response.ContentLength64 = manifest.Length;
            response.OutputStream.Write(manifest, 0, manifest.Length);
        }

        /// <summary>
        /// Zips the package's folder, with its fpex.xml given the Validation element: each other
        /// file's name, and their uppercase SHA1 hex in that order joined by ";".
        /// </summary>
        private void ServePackage(string id, string zipName, HttpListenerResponse response)
        {
            string package = zipName == "Fixpack-D.zip" ? "D" : zipName == "Fixpack-B.zip" ? "B" : null;
            string folder = Directory.GetDirectories(catalogue).FirstOrDefault(d => string.Equals(Path.GetFileName(d), id, StringComparison.OrdinalIgnoreCase));
            if (package == null || folder == null || !Directory.Exists(Path.Combine(folder, package)))
            {
                response.StatusCode = 404;
                return;
            }
            folder = Path.Combine(folder, package);
            string[] files = Directory.GetFiles(folder).Where(f => Path.GetFileName(f) != "fpex.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray();

            XmlDocument fpex = new XmlDocument();
            string fpexPath = Path.Combine(folder, "fpex.xml");
            if (File.Exists(fpexPath)) fpex.Load(fpexPath); else fpex.LoadXml("<FixpackExtension/>");
            XmlNode old = fpex.DocumentElement.SelectSingleNode("Validation");
            if (old != null) fpex.DocumentElement.RemoveChild(old);
            XmlElement validation = fpex.CreateElement("Validation");
            XmlElement list = fpex.CreateElement("Files");
            List<string> digests = new List<string>();
            foreach (string file in files)
            {
                XmlElement element = fpex.CreateElement("File");
                element.InnerText = Path.GetFileName(file);
                list.AppendChild(element);
                using (FileStream stream = File.OpenRead(file)) digests.Add(Sha1Hex(stream));
            }
            XmlElement pattern = fpex.CreateElement("Pattern");
            pattern.InnerText = string.Join(";", digests);
            validation.AppendChild(list);
            validation.AppendChild(pattern);
            fpex.DocumentElement.AppendChild(validation);

            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in files)
                {
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                    using (FileStream stream = File.OpenRead(file)) stream.CopyTo(entry);
                }
                using (Stream entry = archive.CreateEntry("fpex.xml").Open()) fpex.Save(entry);
            }
            response.ContentType = "application/zip";
            response.ContentLength64 = zip.Length;
            zip.WriteTo(response.OutputStream);
        }

        private static string Sha1Hex(Stream stream)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
