// Does Android's part of starting the app: launches MainActivity with the launcher's intent through
// the lifecycle steps Android takes, shows which page the app shows, and keeps it open until Enter.
using System;
using Android.Content;
using Xamarin.Forms;
using ZendeRio.Droid;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            var activity = new MainActivity
            {
                Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
            };
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();

            var mainPage = (MasterDetailPage)Application.Current.MainPage;
            Page shown = ((NavigationPage)mainPage.Detail).CurrentPage;
            Console.WriteLine($"Showing: {shown.GetType().Name} ({shown.Title})");
            Console.WriteLine("Press Enter to close the app.");
            Console.ReadLine();
        }
    }
}
