// Stand-in of Android.App, Android.Content and the permission APIs. What the device shows or is
// asked (dialogs, started intents, the permission request) is kept in DeviceState.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.StandIn
{
    public class PermissionRequest
    {
        public Activity Activity;
        public string[] Permissions;
        public Action<Permission[]> Answer;
    }

    public static class DeviceState
    {
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly List<Intent> StartedIntents = new List<Intent>();
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        public static PermissionRequest PendingPermissionRequest;
        public static SensorManager SensorManager = new SensorManager();

        public static void Reset()
        {
            Dialogs.Clear();
            StartedIntents.Clear();
            GrantedPermissions.Clear();
            PendingPermissionRequest = null;
            SensorManager = new SensorManager();
        }

        /// <summary>
        /// The user's answer to the pending request; allowing grants every permission asked for.
        /// The system's permission dialog covered the activity, so it resumes after the answer.
        /// </summary>
        public static void AnswerPermissionRequest(bool allow)
        {
            var request = PendingPermissionRequest;
            PendingPermissionRequest = null;
            if (allow)
            {
                GrantedPermissions.UnionWith(request.Permissions);
            }

            request.Answer(request.Permissions.Select(p => GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            request.Activity.PerformResume();
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string SensorService = "sensor";

        public string PackageName => AppResources.PackageName;

        public string GetString(int resId) => AppResources.GetString(resId);

        public void StartActivity(Intent intent) => DeviceState.StartedIntents.Add(intent);

        /// <summary>
        /// In this stub any service name other than "sensor" gives null; Android returns the
        /// matching system service.
        /// </summary>
        public object GetSystemService(string name) => name == SensorService ? DeviceState.SensorManager : null;
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return DeviceState.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        public string Title { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsResumed { get; private set; }

        /// <summary>
        /// The view that SetContentView built, the root of what the activity shows.
        /// </summary>
        public View ContentView { get; private set; }

        public MenuInflater MenuInflater { get; } = new MenuInflater();

        public void SetContentView(int layoutResId) => ContentView = LayoutInflater.From(this).Inflate(layoutResId, null, false);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.IsUiThread)
            {
                action();
            }
            else
            {
                Looper.Post(action, 0);
            }
        }

        /// <summary>
        /// In this stub Finish only sets IsFinishing; Android also takes the activity through pause
        /// and destroy.
        /// </summary>
        public void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        // The launcher runs the lifecycle through these, as Android would.
        public void PerformCreate() => OnCreate(null);

        public void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        public void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        public void PerformDestroy() => OnDestroy();
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class AlertDialog
    {
        private EventHandler<DialogClickEventArgs> _positiveHandler;
        private EventHandler<DialogClickEventArgs> _negativeHandler;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string PositiveButton { get; private set; }
        public string NegativeButton { get; private set; }

        public void Dismiss() => DeviceState.Dialogs.Remove(this);

        /// <summary>
        /// The user taps the positive or the negative button: the dialog closes and the button's
        /// handler runs.
        /// </summary>
        public void Click(bool positive)
        {
            Dismiss();
            (positive ? _positiveHandler : _negativeHandler)?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored in this stub; Android uses it to build the dialog's window.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.PositiveButton = text;
                _dialog._positiveHandler = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.NegativeButton = text;
                _dialog._negativeHandler = handler;
                return this;
            }

            public AlertDialog Show()
            {
                DeviceState.Dialogs.Add(_dialog);
                return _dialog;
            }
        }
    }
}
