// Stand-in of the device: starts the app's launcher activity on the Android stand-in, carries out
// the user's inputs and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Hardware;
using Android.OS;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Wikitude.Architect;

namespace Launcher
{
    public class Device
    {
        private readonly Menu _optionsMenu = new Menu();

        /// <summary>
        /// Creates the activity marked MainLauncher in the app's assembly and runs OnCreate,
        /// OnResume and OnCreateOptionsMenu, as Android does when the app starts.
        /// </summary>
        public Device(Assembly app)
        {
            Looper.Prepare();
            DeviceState.Reset();
            AppResources.Load(app.GetTypes().First(t => t.Name == "Resource"), Path.GetDirectoryName(app.Location));

            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (Activity)Activator.CreateInstance(launcher);
            Activity.PerformCreate();
            Activity.PerformResume();
            Activity.OnCreateOptionsMenu(_optionsMenu);
            Looper.Loop(0);
        }

        public Activity Activity { get; }

        /// <summary>
        /// Carries out one input line, runs what is due on the UI thread and returns the screen.
        /// </summary>
        public string Input(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = words.Length > 1 ? words[1] : "";
            var problem = words.Length == 0 ? null : Carry(words[0], argument);
            // Posted actions run only here, in the constructor, in Stop and in wait, not
            // continuously as on a device's main looper, so a delayed post waits for a later
            // input.
            Looper.Loop(0);
            return (problem == null ? "" : "! " + problem + Environment.NewLine) + Screen();
        }

        /// <summary>
        /// The end of the input: the activity pauses and is destroyed.
        /// </summary>
        public void Stop()
        {
            Activity.PerformPause();
            Activity.PerformDestroy();
            Looper.Loop(0);
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            screen.AppendLine("== " + Activity.Title);
            foreach (var view in Shown(Activity.ContentView))
            {
                Describe(view, screen);
            }

            var options = _optionsMenu.Items.Where(i => i.IsVisible).Select(i => AppResources.NameOf("Id", i.ItemId));
            screen.AppendLine("options: " + string.Join(" ", options));
            foreach (var dialog in DeviceState.Dialogs)
            {
                screen.AppendLine($"dialog: {dialog.Title}{(dialog.Title == null ? "" : " - ")}{dialog.Message} [{dialog.PositiveButton}]" + (dialog.NegativeButton == null ? "" : $" [{dialog.NegativeButton}]"));
            }

            if (DeviceState.PendingPermissionRequest != null)
            {
                screen.AppendLine("permission request: " + string.Join(" ", DeviceState.PendingPermissionRequest.Permissions));
            }

            foreach (var intent in DeviceState.StartedIntents)
            {
                screen.AppendLine($"intent: {intent.Action} {intent.Data}");
            }

            if (Activity.IsFinishing)
            {
                screen.AppendLine("activity finished");
            }

            return screen.ToString();
        }

        private string Carry(string command, string argument)
        {
            switch (command)
            {
                case "tap":
                    return Tap(argument);
                case "drawer":
                    All(Activity.ContentView).OfType<Toolbar>().First().PerformNavigationClick();
                    return null;
                case "back":
                    Activity.OnBackPressed();
                    return null;
                case "ok":
                case "cancel":
                    if (DeviceState.Dialogs.Count == 0)
                    {
                        return "no dialog is open";
                    }

                    DeviceState.Dialogs.Last().Click(command == "ok");
                    return null;
                case "allow":
                case "deny":
                    if (DeviceState.PendingPermissionRequest == null)
                    {
                        return "no permission is asked for";
                    }

                    DeviceState.AnswerPermissionRequest(command == "allow");
                    return null;
                case "tilt":
                    var values = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    // The third axis is always 0 here, whereas a device's gravity sensor reports
                    // all three axes.
                    DeviceState.SensorManager.Report(SensorType.Gravity, values[0], values[1], 0f);
                    return null;
                case "world":
                    var world = Shown(Activity.ContentView).OfType<ArchitectView>().FirstOrDefault();
                    if (world == null)
                    {
                        return "no AR view shows";
                    }

                    world.SendJsonObject(argument);
                    return null;
                case "pause":
                    Activity.PerformPause();
                    return null;
                case "resume":
                    Activity.PerformResume();
                    return null;
                case "wait":
                    Looper.Loop(int.Parse(argument, CultureInfo.InvariantCulture));
                    return null;
                default:
                    return "unknown input: " + command;
            }
        }

        /// <summary>
        /// A shown view with that id is clicked; else the drawer item or the visible options item
        /// with that id is selected.
        /// </summary>
        private string Tap(string name)
        {
            int id;
            try
            {
                id = AppResources.IdOf("Id", name);
            }
            catch (InvalidOperationException)
            {
                return "the app has no id " + name;
            }

            var view = Shown(Activity.ContentView).FirstOrDefault(v => v.Id == id);
            if (view != null)
            {
                return view.PerformClick() ? null : name + " does not react";
            }

            var navigation = All(Activity.ContentView).OfType<NavigationView>().FirstOrDefault(n => n.Menu.FindItem(id) != null);
            if (navigation != null)
            {
                navigation.SelectItem(id);
                return null;
            }

            var option = _optionsMenu.FindItem(id);
            if (option != null && option.IsVisible)
            {
                Activity.OnOptionsItemSelected(option);
                return null;
            }

            return name + " is not on the screen";
        }

        private static void Describe(View view, StringBuilder screen)
        {
            if (view is ArchitectView architectView)
            {
                screen.AppendLine($"  ArchitectView world={architectView.World} script={architectView.LastScript}");
            }

            if (view.Id == -1)
            {
                return;
            }

            screen.Append("  " + AppResources.NameOf("Id", view.Id) + " " + view.GetType().Name);
            if (view is TextView textView && textView.Text != null)
            {
                screen.Append(" \"" + textView.Text + "\"");
            }

            if (view is NavigationView navigationView)
            {
                screen.Append(": " + string.Join(" ", ((Menu)navigationView.Menu).Items.Select(i => AppResources.NameOf("Id", i.ItemId))));
            }

            screen.AppendLine(view.Enabled ? "" : " (disabled)");
        }

        private static IEnumerable<View> Shown(View root)
        {
            return root == null || root.Visibility != ViewStates.Visible
                ? Enumerable.Empty<View>()
                : new[] { root }.Concat(root.ShownChildren.SelectMany(Shown));
        }

        private static IEnumerable<View> All(View root)
        {
            return new[] { root }.Concat((root as ViewGroup)?.Children.SelectMany(All) ?? Enumerable.Empty<View>());
        }
    }
}
