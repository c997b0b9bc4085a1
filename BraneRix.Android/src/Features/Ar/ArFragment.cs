/*
 * Builds one ArUiFlow per fragment in OnCreate and gives it every view, dialog, camera and
 * Wikitude action as a delegate, so the flow decides what is shown and this class carries it out.
 * The view delegates use the fields that OnCreateView fills and do not check them for null, so
 * they work only once the view exists. Resume registers the gravity sensor and then continues the
 * flow. Pause unregisters the sensor and then pauses the flow, and destroy shuts the flow down.
 * Gravity readings go to the ArchitectView and model-loading messages come back from it; that view
 * exists only between StartWikitudeView and StopWikitudeView.
 */
using System;
using System.Globalization;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using BraneRix.SharedWikitube;
using Org.Json;
using Wikitude.Architect;
using Fragment = Android.Support.V4.App.Fragment;
using Uri = Android.Net.Uri;

namespace BraneRix.Android.Features.Ar
{
    /// <summary>
    /// The AR screen: the Wikitude view and the info panel, driven by one ArUiFlow whose UI and
    /// camera actions this fragment supplies.
    /// </summary>
    public class ArFragment : Fragment, ISensorEventListener, ArchitectView.IArchitectJavaScriptInterfaceListener
    {
        /// <summary>
        /// OnRequestPermissionsResult matches this code and ignores results for any other request.
        /// </summary>
        private const int CameraPermissionRequestCode = 1;

        /// <summary>
        /// This is fixed at construction and handed to the flow in OnCreate.
        /// </summary>
        private readonly bool _skipUpdate;
        private ArUiFlow _flow;
        /// <summary>
        /// This is non-null only between a successful StartWikitudeView and StopWikitudeView.
        /// WikitudeIsRunning and OnSensorChanged both read it.
        /// </summary>
        private ArchitectView _architectView;
        private FrameLayout _wikitudeContainer;
        private View _infoPanel;
        private ImageView _decorationImage;
        private TextView _infoLabel;
        private ProgressBar _activityIndicator;
        private Button _downloadButton;
        private Button _skipButton;
        /// <summary>
        /// The host sets these menu items and may leave them null, so every use goes through a
        /// null-conditional call.
        /// </summary>
        private IMenuItem _deleteFilesItem;
        private IMenuItem _infoItem;
        /// <summary>
        /// AuthorizeCameraAccess stores these only when it must ask the user, and
        /// OnRequestPermissionsResult picks one of them.
        /// </summary>
        private Action _onCameraGranted;
        private Action _onCameraDenied;

        public ArFragment(bool skipUpdate)
        {
            _skipUpdate = skipUpdate;
        }

        /// <summary>
        /// Shown while the flow allows deleting the files.
        /// </summary>
        public IMenuItem DeleteFilesItem
        {
            get => _deleteFilesItem;
            set
            {
                _deleteFilesItem = value;
                // Before OnCreate there is no flow and nothing updates. After OnCreate the flow
                // applies its current delete-button state to the new item.
                _flow?.UpdateDeleteButton();
            }
        }

        /// <summary>
        /// Shown while the AR view shows.
        /// </summary>
        public IMenuItem InfoItem
        {
            get => _infoItem;
            set
            {
                _infoItem = value;
                // Before OnCreate there is no flow, so the item starts hidden.
                _infoItem?.SetVisible(_flow?.IsInArMode ?? false);
            }
        }

        /// <summary>
        /// The flow is created here, after the fragment that this one replaces has shut its flow
        /// down, since shutting down clears the store's events.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _flow = new ArUiFlow();
            _flow.SetSkipUpdate(_skipUpdate);
            // Every UI language other than German falls back to English; for example "fr" gives
            // "en".
            _flow.LocalizedStrings = new ArLocalizedStrings
            {
                CurrentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "de" : "en"
            };
            _flow.WikitudeIsRunning = () => _architectView != null;
            _flow.StartWikitudeView = StartWikitudeView;
            _flow.StopWikitudeView = StopWikitudeView;
            // This dereferences _architectView without a check, so it works only after
            // StartWikitudeView has succeeded.
            _flow.LoadWorld = () => _architectView.Load(ArFileStore.Shared.WikitudeHtmlFilePath);
            _flow.ShowDialog = ShowDialog;
            _flow.AuthorizeCameraAccess = AuthorizeCameraAccess;
            _flow.UseOpenCameraSettingsDialog = true;
            // This opens the system's details page for this app, addressed by a "package" URI
            // built from the activity's package name.
            _flow.OpenCameraSettings = () => StartActivity(new Intent(Settings.ActionApplicationDetailsSettings, Uri.FromParts("package", Activity.PackageName, null)));
            _flow.ShowWikitudeView = show =>
            {
                SetShown(_wikitudeContainer, show);
                // The info menu item follows the Wikitude view, as the InfoItem setter does with
                // IsInArMode.
                _infoItem?.SetVisible(show);
            };
            _flow.ShowInfoView = show => SetShown(_infoPanel, show);
            _flow.ShowDeleteButton = show => _deleteFilesItem?.SetVisible(show);
            _flow.ShowActivityIndicator = show => SetShown(_activityIndicator, show);
            _flow.ShowDecorationImage = show => SetShown(_decorationImage, show);
            _flow.ShowDownloadButton = show => SetShown(_downloadButton, show);
            _flow.ShowSkipButton = show => SetShown(_skipButton, show);
            // Unlike the menu delegates, this has no null check and needs OnCreateView to have
            // run.
            _flow.EnableDownloadButton = enable => _downloadButton.Enabled = enable;
            _flow.SetInfoLabelText = SetInfoLabelText;
            _flow.DispatchOnUiThread = action => Activity.RunOnUiThread(action);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is not attached here because the fragment manager adds the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.fragment_ar, container, false);

            _wikitudeContainer = view.FindViewById<FrameLayout>(Resource.Id.wikitude_container);
            _infoPanel = view.FindViewById<View>(Resource.Id.info_panel);
            _decorationImage = view.FindViewById<ImageView>(Resource.Id.decoration_image);
            _infoLabel = view.FindViewById<TextView>(Resource.Id.info_label);
            _activityIndicator = view.FindViewById<ProgressBar>(Resource.Id.activity_indicator);
            _downloadButton = view.FindViewById<Button>(Resource.Id.download_button);
            _skipButton = view.FindViewById<Button>(Resource.Id.skip_button);

            // The button titles come from the flow's strings, so they follow the language chosen
            // in OnCreate rather than the Android string resources.
            _downloadButton.Text = _flow.LocalizedStrings.DownloadButtonTitle;
            _skipButton.Text = _flow.LocalizedStrings.SkipButtonTitle;
            _downloadButton.Click += (sender, e) => _flow.HandleDownloadButton();
            _skipButton.Click += (sender, e) => _flow.HandleSkipButton();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            var sensorManager = (SensorManager)Activity.GetSystemService(Context.SensorService);
            // The listener is registered on resume and removed in OnPause, so no gravity events
            // arrive while paused.
            sensorManager.RegisterListener(this, sensorManager.GetDefaultSensor(SensorType.Gravity), SensorDelay.Ui);

            _flow.Continue();
        }

        public override void OnPause()
        {
            base.OnPause();

            ((SensorManager)Activity.GetSystemService(Context.SensorService)).UnregisterListener(this);

            // The listener is removed before the flow pauses, so OnSensorChanged does not call
            // into a view that the flow is pausing.
            _flow.Pause();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The existing comment on OnCreate depends on this: the replacing fragment's flow must
            // be created after this ShutDown.
            _flow.ShutDown();
        }

        public void HandleDeleteAllFilesButton()
        {
            _flow.HandleDeleteAllFilesButton();
        }

        public void HandleInfoButton()
        {
            // The message comes from the Android string resource, but the OK title comes from the
            // flow's strings. The empty handler only closes the dialog.
            new AlertDialog.Builder(Activity)
                .SetMessage(GetString(Resource.String.ar_info_text))
                .SetPositiveButton(_flow.LocalizedStrings.OkButtonTitle, (sender, e) => { })
                .Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == CameraPermissionRequestCode)
            {
                // An empty result array, which arrives when the request is cancelled, counts as
                // denied. Only the first entry is checked because only the camera permission is
                // asked for.
                var answer = grantResults.Length > 0 && grantResults[0] == Permission.Granted ? _onCameraGranted : _onCameraDenied;
                answer?.Invoke();
            }
        }

        public void OnSensorChanged(SensorEvent e)
        {
            // Only the x and y components of the gravity vector are passed; z is ignored. The
            // returned string runs as JavaScript in the world, and while no view is running the
            // reading is dropped.
            _architectView?.CallJavascript(DeviceOrientationMediator.Shared.JsStringToMediateOrientationFromGravityVector(e.Values[0], e.Values[1]));
        }

        public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
        {
        }

        /// <summary>
        /// The world reports when a model starts and ends loading; the indicator and the loading
        /// text show meanwhile.
        /// </summary>
        public void OnJSONObjectReceived(JSONObject jsonObject)
        {
            // The views are touched through RunOnUiThread, so this callback may arrive on any
            // thread. Messages without one of the three keys change nothing.
            Activity.RunOnUiThread(() =>
            {
                if (jsonObject.Has("modelDidStartLoading"))
                {
                    SetShown(_activityIndicator, true);
                    SetInfoLabelText(_flow.LocalizedStrings.LoadingModelsMessage);
                }
                else if (jsonObject.Has("modelDidFinishLoading") || jsonObject.Has("modelDidFailToLoad"))
                {
                    SetShown(_activityIndicator, false);
                    SetInfoLabelText(null);
                }
            });
        }

        private void StartWikitudeView(Action started, Action failed)
        {
            try
            {
                // The view is created, added to the container, then OnCreate runs, the listener is
                // registered, and OnResume runs.
                _architectView = new ArchitectView(Activity);
                _wikitudeContainer.AddView(_architectView);
                _architectView.OnCreate();
                _architectView.AddArchitectJavaScriptInterfaceListener(this);
                _architectView.OnResume();
            }
            catch (Exception)
            {
                // Any exception undoes the partial setup, so _architectView is null again and
                // WikitudeIsRunning reports false before failed runs.
                _wikitudeContainer.RemoveAllViews();
                _architectView = null;
                failed();
                return;
            }

            // started runs outside the try, so an exception thrown by started is not treated as a
            // start failure.
            started();
        }

        private void StopWikitudeView()
        {
            // This reverses the start order (pause, destroy, remove) and needs a running view,
            // since _architectView is not checked.
            _architectView.OnPause();
            _architectView.OnDestroy();
            _wikitudeContainer.RemoveView(_architectView);
            _architectView = null;
        }

        /// <summary>
        /// A null title or a null cancelButtonTitle leaves that part out, and either handler may be
        /// null.
        /// </summary>
        private void ShowDialog((string title, string message, string okButtonTitle, Action okHandler, string cancelButtonTitle, Action cancelHandler) dialog)
        {
            var builder = new AlertDialog.Builder(Activity)
                .SetMessage(dialog.message)
                .SetPositiveButton(dialog.okButtonTitle, (sender, e) => dialog.okHandler?.Invoke());

            if (dialog.title != null)
            {
                builder.SetTitle(dialog.title);
            }

            if (dialog.cancelButtonTitle != null)
            {
                // The negative button is added only when it has a title. Its handler then runs
                // only if the flow supplied one.
                builder.SetNegativeButton(dialog.cancelButtonTitle, (sender, e) => dialog.cancelHandler?.Invoke());
            }

            builder.Show();
        }

        /// <summary>
        /// Granted at once when the permission is held, else asked for; the answer arrives in
        /// OnRequestPermissionsResult.
        /// </summary>
        private void AuthorizeCameraAccess(Action granted, Action denied)
        {
            // When the permission is already held, granted runs synchronously and nothing is
            // stored.
            if (ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.Camera) == Permission.Granted)
            {
                granted();
                return;
            }

            _onCameraGranted = granted;
            _onCameraDenied = denied;
            // The fragment's own RequestPermissions is used so that the answer reaches this
            // fragment's OnRequestPermissionsResult.
            RequestPermissions(new[] { Manifest.Permission.Camera }, CameraPermissionRequestCode);
        }

        /// <summary>
        /// Null hides the label.
        /// </summary>
        private void SetInfoLabelText(string text)
        {
            _infoLabel.Text = text;
            // Only null hides the label; an empty string leaves an empty label visible.
            SetShown(_infoLabel, text != null);
        }

        private static void SetShown(View view, bool shown)
        {
            // Gone rather than Invisible, so hidden views take up no space in the layout.
            view.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
