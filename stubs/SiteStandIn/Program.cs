// Stand-in, not the real sites: a small HTTP proxy on 127.0.0.1 that the programs reach through the http_proxy
// setting. It answers for IMDb, Rotten Tomatoes, SourceForge, the subtitle sites and the trailer sites with pages
// made from catalog.xml (Sites.cs), and an https request (CONNECT host:443) with TLS under a certificate signed by
// a local CA that it makes on first start and adds to Mono's trust with cert-sync.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SiteStandIn
{
    class Program
    {
        static Sites sites;
        static string certDir;
        static readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
            sites = new Sites(Catalog.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.xml")));
            certDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".sitestandin");
            MakeCertificateAuthority();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SiteStandIn listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                // Unlike an HTTP/1.1 server, each connection carries exactly one request, and the
                // answer always closes it.
                using (client)
                {
                    Stream stream = client.GetStream();
                    string[] request = ReadLine(stream).Split(' ');
                    Dictionary<string, string> headers = ReadHeaders(stream);
                    string url = request[1];

                    // A CONNECT is not tunnelled to the named host: this process ends the TLS
                    // itself and answers from the catalog, whatever port follows the host.
                    if (request[0] == "CONNECT")
                    {
                        string host = url.Split(':')[0];
                        WriteAscii(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        SslStream ssl = new SslStream(stream);
                        // Only TLS 1.2 is accepted, no client certificate is asked for, and
                        // revocation is not checked.
                        ssl.AuthenticateAsServer(CertificateFor(host), false, SslProtocols.Tls12, false);
                        stream = ssl;
                        request = ReadLine(stream).Split(' ');
                        headers = ReadHeaders(stream);
                        url = "https://" + host + request[1];
                    }

                    string range;
                    headers.TryGetValue("range", out range);
                    // Of the request's headers only Range is used, and a request body is never
                    // read.
                    Response response = sites.Handle(new Uri(url), range);
                    Console.WriteLine(request[0] + " " + url + " -> " + response.Status);

                    StringBuilder head = new StringBuilder("HTTP/1.1 " + response.Status + " " + response.Reason + "\r\n");
                    head.Append("Content-Type: " + response.ContentType + "\r\n");
                    head.Append("Content-Length: " + response.Body.Length + "\r\n");
                    foreach (string header in response.Headers)
                        head.Append(header + "\r\n");
                    // Mono reads Proxy-Connection on an answer through a proxy: without it a closed connection is used again.
                    head.Append("Connection: close\r\nProxy-Connection: close\r\n\r\n");
                    WriteAscii(stream, head.ToString());
                    if (request[0] != "HEAD")
                        stream.Write(response.Body, 0, response.Body.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) > -1 && b != '\n')
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }

        static Dictionary<string, string> ReadHeaders(Stream stream)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim().ToLower()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Makes the local CA once and adds it to the user's Mono trust store on every start.
        /// </summary>
        static void MakeCertificateAuthority()
        {
            Directory.CreateDirectory(certDir);
            if (!File.Exists(Path.Combine(certDir, "ca.pem")))
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj \"/CN=SiteStandIn local CA\" -keyout ca.key -out ca.pem");
            Run("cert-sync", "--quiet --user ca.pem");
        }

        /// <summary>
        /// A certificate for the host, signed by the local CA, made the first time the host is asked for.
        /// </summary>
        static X509Certificate2 CertificateFor(string host)
        {
            lock (certificates)
            {
                X509Certificate2 certificate;
                if (certificates.TryGetValue(host, out certificate))
                    return certificate;

                string pfx = Path.Combine(certDir, host + ".pfx");
                if (!File.Exists(pfx))
                {
                    File.WriteAllText(Path.Combine(certDir, host + ".ext"), "subjectAltName=DNS:" + host + "\nextendedKeyUsage=serverAuth\n");
                    Run("openssl", "req -newkey rsa:2048 -nodes -subj \"/CN=" + host + "\" -keyout " + host + ".key -out " + host + ".csr");
                    Run("openssl", "x509 -req -days 825 -in " + host + ".csr -CA ca.pem -CAkey ca.key -CAcreateserial -extfile " + host + ".ext -out " + host + ".pem");
                    // Mono reads only the older PKCS#12 ciphers.
                    Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: -inkey " + host + ".key -in " + host + ".pem -out " + host + ".pfx");
                }
                return certificates[host] = new X509Certificate2(pfx, "", X509KeyStorageFlags.Exportable);
            }
        }

        static void Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.WorkingDirectory = certDir;
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception(program + " " + arguments + " failed: " + errors);
            }
        }
    }
}
