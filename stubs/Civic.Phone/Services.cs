// Stand-in for the phone and its Xamarin.Forms platform: the phone's own services that Civic asks DependencyService for.
using System;
using System.Collections.Generic;
using System.IO;
using Civic.AppDatabase;
using Civic.AppInterface;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Civic.Phone
{
    /// <summary>SQLite file, toasts, dialer, GPS, and the platform's system resources.</summary>
    sealed class PhoneServices : ISQLite, IToast, ICall, GetGPS, IEnableGPS, ISystemResourcesProvider, IDisposable
    {
        readonly Phone phone;
        readonly string dataDir;
        readonly List<SQLiteConnection> connections = new List<SQLiteConnection>();

        public PhoneServices(Phone phone, string dataDir) { this.phone = phone; this.dataDir = dataDir; }

        public void Register()
        {
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<ISQLite>(this);
            DependencyService.RegisterSingleton<IToast>(this);
            DependencyService.RegisterSingleton<ICall>(this);
            DependencyService.RegisterSingleton<GetGPS>(this);
            DependencyService.RegisterSingleton<IEnableGPS>(this);
        }

        /// <summary>civic.db in the data folder, so the stored session outlives a restart.</summary>
        public SQLiteConnection GetConnection()
        {
            Directory.CreateDirectory(dataDir);
            var connection = new SQLiteConnection(Path.Combine(dataDir, "civic.db"));
            lock (connections) connections.Add(connection);
            return connection;
        }

        public void Msg(string msg) { phone.toasts.Add(msg); phone.Print("[toast] " + msg); }
        public void callTo(string number) { phone.calls.Add(number); phone.Print("[call] " + number); }
        public bool GPSSetting() => true;
        public void EnableGps() => phone.Print("[gps] the phone opens its location settings");
        /// <summary>
        /// Gives an empty dictionary here, whereas Xamarin.Forms on Android fills it with the
        /// system text styles behind Device.Styles, such as TitleStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public void Dispose()
        {
            lock (connections) { foreach (var c in connections) c.Close(); connections.Clear(); }
        }
    }
}
