/*
 * Keeps all navigation state in static fields shared by every instance: the page stack, the live
 * activities, the current Context and the case the next resumed screen receives. Navigate and Back
 * set that case before starting or finishing an activity, and MvvMActivity.OnResume then reads and
 * resets it. Stack changes lock the stack list and activity changes lock the activity list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Provider;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Uri = Android.Net.Uri;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Navigation between activities. The app maps each page to its activity in Pages. Navigate starts the page's
    /// activity and pushes the page; GoBack pops the page and closes the current activity, so the one below shows
    /// again (BackTo); PopTopFromBackstack pops without showing anything; ClearBackStack empties the stack and
    /// closes the activities below the current one.
    /// </summary>
    public class NavigationAdapter : INavigationAdapter
    {
        /// <summary>
        /// Navigate sets this to Forward and Back sets it to BackTo, each just before the activity
        /// change. MvvMActivity.OnResume reads it and resets it to Appearing.
        /// </summary>
        public static NavigationCase _navigatedTo = NavigationCase.Forward;

        /// <summary>
        /// Must be filled before Navigate is called. Several pages may map to one activity type.
        /// </summary>
        public static readonly Dictionary<PageName, Type> Pages = new Dictionary<PageName, Type>();

        private static readonly List<PageName> backstack = new List<PageName>();
        /// <summary>
        /// Activities between OnCreate and OnDestroy, added by Attach and removed by Detach.
        /// </summary>
        private static readonly List<Activity> activities = new List<Activity>();

        /// <summary>
        /// The current activity.
        /// </summary>
        public static Context Context { get; internal set; }

        /// <summary>
        /// Exposes the live static list, not a copy.
        /// </summary>
        public IList<PageName> Backstack => backstack;

        public void Navigate(PageName page)
        {
            // An unmapped page throws before the stack changes.
            if (!Pages.TryGetValue(page, out var activity))
                throw new ArgumentException($"No activity is mapped to the page {page}", nameof(page));

            lock (backstack)
                backstack.Add(page);
            _navigatedTo = NavigationCase.Forward;

            // Before any activity attaches, the application context starts the activity, which
            // requires NewTask.
            var context = Context ?? Application.Context;
            var intent = new Intent(context, activity);
            if (!(context is Activity))
                intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        public void GoBack()
        {
            // With no current activity, only the stack is popped.
            Back(Context as Activity);
        }

        public void PopTopFromBackstack()
        {
            Pop();
        }

        public void ClearBackStack()
        {
            lock (backstack)
                backstack.Clear();

            // Finishes each attached activity except the current one, iterating over a copy taken
            // under the lock.
            foreach (var activity in Below())
                activity.Finish();
        }

        public void NavigateToAppSettings()
        {
            var intent = new Intent(Settings.ActionApplicationDetailsSettings, Uri.Parse("package:" + Application.Context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public void CloseApplication()
        {
            lock (backstack)
                backstack.Clear();

            (Context as Activity)?.FinishAffinity();
        }

        internal static void Back(Activity activity)
        {
            Pop();
            // Set before Finish so the activity shown beneath sees BackTo in its OnResume.
            _navigatedTo = NavigationCase.BackTo;
            activity?.Finish();
        }

        internal static void Attach(Activity activity)
        {
            // The newest created activity becomes current even before its OnResume runs.
            Context = activity;
            lock (activities)
                activities.Add(activity);
        }

        internal static void Detach(Activity activity)
        {
            lock (activities)
                activities.Remove(activity);
        }

        private static void Pop()
        {
            lock (backstack)
                if (backstack.Count > 0)
                    backstack.RemoveAt(backstack.Count - 1);
        }

        private static List<Activity> Below()
        {
            lock (activities)
                return activities.Where(a => a != Context).ToList();
        }
    }
}
