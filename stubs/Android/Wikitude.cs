// Stand-in of the Wikitude SDK's ArchitectView: a plain view that records the world it was asked to
// load and the script it was asked to run, and hands the JSON objects that the world sends to its
// listeners. Org.Json.JSONObject is the stand-in of Android's JSON object.
using System.Collections.Generic;
using System.Text.Json;
using Android.Content;
using Android.Views;
using Org.Json;

namespace Wikitude.Architect
{
    public class ArchitectView : View
    {
        private readonly List<IArchitectJavaScriptInterfaceListener> _listeners = new List<IArchitectJavaScriptInterfaceListener>();

        public ArchitectView(Context context) : base(context)
        {
        }

        public interface IArchitectJavaScriptInterfaceListener
        {
            void OnJSONObjectReceived(JSONObject jsonObject);
        }

        public string World { get; private set; }

        public string LastScript { get; private set; }

        public void OnCreate()
        {
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }

        public void OnDestroy() => _listeners.Clear();

        public void Load(string url) => World = url;

        public void CallJavascript(string js) => LastScript = js;

        public void AddArchitectJavaScriptInterfaceListener(IArchitectJavaScriptInterfaceListener listener) => _listeners.Add(listener);

        /// <summary>
        /// The world calls AR.platform.sendJSONObject with this object.
        /// </summary>
        public void SendJsonObject(string json)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnJSONObjectReceived(new JSONObject(json));
            }
        }
    }
}

namespace Org.Json
{
    public class JSONObject
    {
        private readonly JsonElement _root;

        public JSONObject(string json)
        {
            _root = JsonDocument.Parse(json).RootElement.Clone();
        }

        public bool Has(string name) => _root.TryGetProperty(name, out _);
    }
}
