// Shared start of the job tests: the server stand-in on a free loopback port and the phone stand-in against it.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Civic.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Civic.Tests
{
    public sealed class Session : IDisposable
    {
        public WebApplication Server { get; }
        public Store Store { get; }
        public Civic.Phone.Phone Phone { get; }

        Session()
        {
            Server = Task.Run(() => ServerApp.StartAsync("http://127.0.0.1:0")).GetAwaiter().GetResult();
            Store = Server.Services.GetRequiredService<Store>();
            Phone = new Civic.Phone.Phone(dataDir: Directory.CreateTempSubdirectory("civic-test-").FullName, apiUrl: Server.Urls.First() + "/api/");
            Phone.Start();
        }

        /// <summary>A fresh server and phone; signed in as the given seed user when one is named.</summary>
        public static Session Start(string user = null, string password = null)
        {
            var session = new Session();
            if (user != null)
                session.SignIn(user, password);
            return session;
        }

        public string SignIn(string user, string password)
        {
            Phone.Execute("type txt_UName " + user);
            Phone.Execute("type txt_pwd " + password);
            return Phone.Execute("tap btn_login");
        }

        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>Runs the commands while the phone's gallery, camera and file pickers hand back a file of these bytes.</summary>
        public string WithFile(string name, byte[] bytes, params string[] commands)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory("civic-pick-").FullName, name);
            File.WriteAllBytes(file, bytes);
            Environment.SetEnvironmentVariable("CIVIC_PICK_FILE", file);
            try { return Do(commands); }
            finally { Environment.SetEnvironmentVariable("CIVIC_PICK_FILE", null); }
        }

        public string WithPicture(params string[] commands) => WithFile("tiny.png", Png, commands);

        /// <summary>Taps the page's upload button, picks a picture, submits it and goes back.</summary>
        public string Upload(string button, string source = "Photo Library") =>
            WithPicture("tap " + button, "tap btn_PickImg", "sheet " + source, "tap btn_Submit", "alert OK", "tap btn_back");

        public string Do(params string[] commands) => commands.Select(Phone.Execute).ToList().LastOrDefault();

        public void Dispose()
        {
            Phone.Dispose();
            // Off the phone's main thread, whose loop no longer runs.
            Task.Run(async () => { await Server.StopAsync(); await Server.DisposeAsync(); }).GetAwaiter().GetResult();
        }
    }
}
