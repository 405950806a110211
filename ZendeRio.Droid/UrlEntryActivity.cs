/*
 * Logs the authority part of the data URI in the intent that started the activity, then completes
 * the normal activity creation.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace ZendeRio.Droid
{
    [Activity(Label = "Droid.UrlEntryActivity")]

    public class UrlEntryActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            string url = Intent.Data.EncodedAuthority;

            Console.WriteLine("Data: "+url);

            base.OnCreate(savedInstanceState);
        }
    }
}
