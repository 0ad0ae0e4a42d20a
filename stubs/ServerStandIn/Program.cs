// STAND-IN, not the product's servers. It serves on localhost what settings.json names:
//   /license   LicenseApiUrl: always refuses, with a message. It holds no signing key, so no
//              licence can come from here.
//   /referral  ReferralApiUrl: "status" gives each machine a code and its friend count;
//              "redeem" counts a friend for another machine's code and refuses the machine's
//              own code, an unknown code or a second redeem. It cannot sign, so it grants no
//              bonus days.
//   /offers    PromoApiUrl: the offers in offers.json beside the exe.
// State lives in memory only. Start: ServerStandIn.exe [port], 5080 by default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ServerStandIn
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string offersFile;
        readonly Dictionary<string, string> codes = new Dictionary<string, string>();   // machine → its code
        readonly Dictionary<string, int> friends = new Dictionary<string, int>();       // code → machines that redeemed it
        readonly HashSet<string> redeemed = new HashSet<string>();                      // machines that redeemed a code
        readonly Random random = new Random();

        Server(int port, string offersFile)
        {
            this.offersFile = offersFile;
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static Server Start(int port, string offersFile)
        {
            var server = new Server(port, offersFile);
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        public void Stop() { listener.Close(); }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "offers.json"));
            Console.WriteLine("Server stand-in on http://localhost:" + port + "/ (license, referral, offers). Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }   // stopped
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); context.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var json = new JavaScriptSerializer();
            var fields = body.Trim().StartsWith("{") ? json.Deserialize<Dictionary<string, object>>(body) : new Dictionary<string, object>();
            int status = 200;
            string reply;
            if (path == "/license")
            {
                status = 403;
                reply = json.Serialize(new { ok = false, message = "এই সার্ভার শুধু পরীক্ষার জন্য, এখান থেকে লাইসেন্স দেওয়া হয় না।" });
            }
            else if (path == "/referral") lock (codes) reply = json.Serialize(Referral(fields));
            else if (path == "/offers") reply = File.ReadAllText(offersFile, Encoding.UTF8);
            else { status = 404; reply = json.Serialize(new { ok = false, message = "not found" }); }

            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        object Referral(Dictionary<string, object> fields)
        {
            string machine = Field(fields, "machine_id");
            if (machine == "") return new { ok = false, message = "machine_id is missing" };
            string own = CodeOf(machine);
            if (Field(fields, "action") == "redeem")
            {
                string code = Field(fields, "code").ToUpperInvariant();
                string refusal = code == own ? "নিজের রেফার কোড ব্যবহার করা যায় না।"
                    : !friends.ContainsKey(code) ? "এই রেফার কোডটি পাওয়া যায়নি।"
                    : redeemed.Contains(machine) ? "আপনি আগেই একটি রেফার কোড ব্যবহার করেছেন।"
                    : null;
                if (refusal != null) return new { ok = false, message = refusal, code = own, friends = friends[own] };
                redeemed.Add(machine);
                friends[code]++;
                return new { ok = true, message = "রেফার কোড গ্রহণ করা হয়েছে। ধন্যবাদ!", code = own, friends = friends[own] };
            }
            return new { ok = true, code = own, friends = friends[own] };
        }

        string CodeOf(string machine)
        {
            if (codes.TryGetValue(machine, out var code)) return code;
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            do code = new string(Enumerable.Range(0, 6).Select(i => letters[random.Next(letters.Length)]).ToArray());
            while (friends.ContainsKey(code));
            codes[machine] = code;
            friends[code] = 0;
            return code;
        }

        static string Field(Dictionary<string, object> fields, string name)
        {
            return fields.TryGetValue(name, out var v) && v != null ? Convert.ToString(v) : "";
        }
    }
}
