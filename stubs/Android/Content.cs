// Stand-in for Android.App, Android.Content, Android.OS, Android.Runtime and Android.Util: only the
// members that the SDK calls. Broadcasts reach every registered receiver, as Android's do.
using Android.Bluetooth;

namespace Android.App
{
    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string BluetoothService = "bluetooth";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers = new();

        public object GetSystemService(string name) => name == BluetoothService ? new BluetoothManager() : null;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter, this));
            }
            // Always null here; Android returns the current sticky broadcast that matches the
            // filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                // A receiver that was never registered is ignored, unlike Android, which throws
                // IllegalArgumentException.
                receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        internal static void Broadcast(Intent intent)
        {
            (BroadcastReceiver Receiver, IntentFilter Filter, Context Context)[] targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Filter.Action == intent.Action).ToArray();
            }
            foreach (var target in targets)
            {
                // Receivers run synchronously on the thread that broadcasts, whereas Android
                // delivers broadcasts asynchronously on the main thread.
                target.Receiver.OnReceive(target.Context, intent);
            }
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        internal readonly string Action;

        public IntentFilter(string action)
        {
            Action = action;
        }
    }

    public class Intent
    {
        private readonly Dictionary<string, object> extras = new();

        internal Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        internal void PutExtra(string name, object value) => extras[name] = value;

        public OS.IParcelable GetParcelableExtra(string name) => extras.GetValueOrDefault(name) as OS.IParcelable;

        public OS.IParcelable[] GetParcelableArrayExtra(string name) => extras.GetValueOrDefault(name) as OS.IParcelable[];

        public int GetIntExtra(string name, int defaultValue) => extras.GetValueOrDefault(name) is int value ? value : defaultValue;
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class ParcelUuid : IParcelable
    {
        private readonly Java.Util.UUID uuid;

        internal ParcelUuid(Java.Util.UUID uuid)
        {
            this.uuid = uuid;
        }

        public override string ToString() => uuid.ToString();
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the simulated phone.</summary>
            public static int SdkInt => 34;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string message)
        {
            Console.Error.WriteLine("E/" + tag + ": " + message);
            // Always 0; Android returns the number of bytes written.
            return 0;
        }
    }
}
