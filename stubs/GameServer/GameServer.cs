// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 that answers what
// ServerCommsManager asks. Every answer is JSON with a "code" (200 when all went well):
//   POST /session  username, password -> userId, userName, lastSaveTime and save of the user's last
//                  saved state (203 for an unknown user, 204 for a wrong password)
//   POST /state    userId, saveTime, state -> keeps the state as the user's save
//   POST /battle   the battle's fields -> keeps and prints them
//   GET  /ping
// What it is sent lives as long as it runs. Start it with: GameServer <port> <users.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Server : IDisposable
    {
        private class User
        {
            public string username;
            public string password;
            public int userId;
            public long lastSaveTime;
            public string save = "";
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<User> users;
        private readonly object gate = new object();

        /// <summary>The battles received, each as its form fields.</summary>
        public List<Dictionary<string, string>> Battles { get; } = new List<Dictionary<string, string>>();

        public Server(int port, string usersFile)
        {
            users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(usersFile));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Listen);
        }

        public static void Main(string[] args)
        {
            using var server = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine($"Game server listening on 127.0.0.1:{args[0]}; Ctrl+C stops it.");
            Task.Delay(-1).Wait();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var form = HttpUtility.ParseQueryString(body);
                JObject answer;
                lock (gate) answer = Answer(context.Request.Url.AbsolutePath, form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]));
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(string route, Dictionary<string, string> form)
        {
            switch (route)
            {
                case "/ping":
                    return new JObject { ["code"] = 200 };
                case "/session":
                    User user = users.FirstOrDefault(u => u.username == form.GetValueOrDefault("username"));
                    if (user == null) return Error(203, "User not found");
                    if (user.password != form.GetValueOrDefault("password")) return Error(204, "Password is incorrect");
                    return new JObject { ["code"] = 200, ["userId"] = user.userId, ["userName"] = user.username, ["lastSaveTime"] = user.lastSaveTime, ["save"] = user.save };
                case "/state":
                    User saver = users.FirstOrDefault(u => u.userId.ToString() == form.GetValueOrDefault("userId"));
                    if (saver == null) return Error(203, "User not found");
                    saver.lastSaveTime = long.Parse(form["saveTime"]);
                    saver.save = form.GetValueOrDefault("state") ?? "";
                    return new JObject { ["code"] = 200 };
                case "/battle":
                    Battles.Add(form);
                    Console.WriteLine("Battle: " + string.Join(", ", form.Select(f => f.Key + "=" + f.Value)));
                    return new JObject { ["code"] = 200 };
                default:
                    return Error(404, "Unknown request " + route);
            }
        }

        private static JObject Error(int code, string message) => new JObject { ["code"] = code, ["message"] = message };

        public void Dispose() => listener.Close();
    }
}
