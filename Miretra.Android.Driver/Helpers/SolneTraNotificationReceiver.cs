/*
 * Handles incoming push messages. The receiver passes each message's custom data and text to
 * StartupActionHelper.HandlePush, which parses the JSON payload, plays a sound after a short delay
 * and, when the app is in the foreground, shows the text in a snackbar. HandlePush also asks the
 * orders provider to refresh and then runs the caller's extra action, here opening the activity
 * for the push.
 */
using System;
using Android.Net;
using Android.Runtime;
using Android.Views;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver.Interfaces;
using Org.Json;
using Solnetra.Notification;
using Java.Net;
using Java.Lang;
using Miretra.Android.Adapters;
using Miretra.Android.Driver.Helpers;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Interfaces;
using Plugin.CurrentActivity;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Task = System.Threading.Tasks.Task;
using ProgressBar = Android.Widget.ProgressBar;
using HttpURLConnection = Java.Net.HttpURLConnection;
using URL = Java.Net.URL;


namespace Miretra.Android.Driver.Helpers
{
	[Register("com/miretra/driverappnew/Helpers/SolneTraNotificationReceiver")]
	public class SolneTraNotificationReceiver : NotificationServiceExtension
	{
		protected override bool OnMessageReceived(PushMessage message)
		{
			// The lambda defers StartActivityForPushMessage so it runs after the refresh request
			// inside HandlePush.
			StartupActionHelper.HandlePush(message.CustomData, message.Message, IsAppOnForeground, () =>
			{
				StartActivityForPushMessage(message);
			});
			
			return base.OnMessageReceived(message);
		}
	}

	public static class StartupActionHelper
    {
        public static StartupActionPayload Payload { get; set; }

        public static void HandlePush(string actionPayload, string alternativeMessage, bool isForegroud = false, Action additionalStartupAction = null)
        {
	        // A message without custom data gets no sound, snackbar, refresh or extra action.
	        if (actionPayload == null)
		        return;
	        
	        // Payload text that is not valid JSON makes the JSONObject constructor throw before
	        // anything else runs.
	        var json = new JSONObject(actionPayload);
	        // Only a type of ORDER_ASSIGNED selects the new-order sound; a missing or other type
	        // uses the general one.
	        bool driverAssignedNotification = json.Has("type") && json.GetString("type") == "ORDER_ASSIGNED";

	        // Not awaited, so the refresh and extra action below run first and the sound follows
	        // about a second later.
	        Task.Run(async () =>
	        {
		        await Task.Delay(TimeSpan.FromSeconds(1));

		        var activity = (global::Android.Support.V7.App.AppCompatActivity)NavigationAdapter.Context;
		        var soundName = driverAssignedNotification ? "new_order_sound" : "notification_sound";
		        var player = global::Android.Media.MediaPlayer.Create(activity, activity.Resources.GetIdentifier(soundName , "raw", activity.PackageName));
		        // Releasing the player once playback ends frees its resources.
		        player.Completion += (sender, e) => player.Release();
		        player.Start();
		        
		        // Snackbar work must run on the UI thread, and this code is on a pooled task
		        // thread.
		        if (isForegroud) activity.RunOnUiThread(() =>
		        {
			        //show toast
			        var snackBar = global::Android.Support.Design.Widget.Snackbar.Make(activity.FindViewById(global::Android.Resource.Id.Content), alternativeMessage, 3000);
			        // The snackbar stays for 3000 ms on the activity's content view, with a
			        // primary-color background and white, centered text.
			        snackBar.View.SetBackgroundColor(new global::Android.Graphics.Color(global::Android.Support.V4.Content.ContextCompat.GetColor(activity,
						Resource.Color.colorPrimary)));
			        var textView = snackBar.View.FindViewById<global::Android.Widget.TextView>(Resource.Id.snackbar_text);
			        textView.SetTypeface(global::Android.Support.V4.Content.Res.ResourcesCompat.GetFont(activity, Resource.Font.lato_regular), global::Android.Graphics.TypefaceStyle.Normal);
			        textView.SetTextColor(global::Android.Graphics.Color.White);
			        textView.Gravity = GravityFlags.CenterHorizontal;
			        snackBar.Show();
		        });
	        });
	        
			SimpleIoc.Default.GetInstance<IOrdersRefreshProvider>().ForceUpdate();
			additionalStartupAction?.Invoke();
        }
    }
}
