// Shared start of the job tests: the server stand-in on a free loopback port and the phone stand-in against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Civic.Server;
using DLToolkit.Forms.Controls;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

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

        /// <summary>Reads what the server holds, under its lock.</summary>
        public T Read<T>(Func<Store, T> read) { lock (Store) return read(Store); }

        /// <summary>The selected item and the items of a picker on screen; the pictures an image list shows.</summary>
        public string Picked(string picker) => (string)Phone.Find<Picker>(picker).SelectedItem;
        public List<string> Items(string picker) => Phone.Find<Picker>(picker).Items.ToList();
        public int ImageCount(string list) => Phone.Find<FlowListView>(list).FlowItemsSource?.Count ?? 0;
        /// <summary>The bytes the picked-picture preview loads, after the page has disposed the picked file.</summary>
        public byte[] Preview() => File.ReadAllBytes(((FileImageSource)Phone.Find<Image>("img_Pick").Source).File);

        /// <summary>Stops the server stand-in, as when the phone loses its connection.</summary>
        public void StopServer() => Task.Run(() => Server.StopAsync()).GetAwaiter().GetResult();

        /// <summary>Whether the page's loader shows.</summary>
        public bool Loading() => Phone.Find<VisualElement>("loader").IsVisible;

        /// <summary>Answers each alert that opens with OK; returns their titles.</summary>
        public string[] AnswerAlerts()
        {
            var titles = new List<string>();
            while (Phone.Alerts.Count > 0) { titles.Add(Phone.Alerts[0].Title); Phone.AnswerAlert("OK"); }
            return titles.ToArray();
        }

        public string Do(params string[] commands) => commands.Select(Phone.Execute).ToList().LastOrDefault();

        public void Dispose()
        {
            Phone.Dispose();
            // Off the phone's main thread, whose loop no longer runs.
            Task.Run(async () => { await Server.StopAsync(); await Server.DisposeAsync(); }).GetAwaiter().GetResult();
        }
    }
}
