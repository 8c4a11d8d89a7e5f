/*
 * Shows a grey spinner while the news list is fetched through the service proxy inside a
 * registered async task, then binds the returned news lines to the list view and hides the
 * spinner. The fetch continuation hands the result to the display_news action, which shares the
 * spinner with OnCreate, and the task token decides whether that result is still applied.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using static RalnoTix.DataModel;
using RalnoTix.Droid.Adapters;
using Newtonsoft.Json;
using ModernHttpClient;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/news", Theme = "@style/MyTheme")]
    public class ActivityNews : ActivityBase
    {
        DataModel.DataCollection loaded_data;
        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.news);
            var loader = FindViewById<ProgressBar>(Resource.Id.loader);
            // Multiply tints the default spinner drawable grey.
            loader.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.ParseColor("#FFa6a6a6"), Android.Graphics.PorterDuff.Mode.Multiply);
            loader.Visibility = ViewStates.Visible;

            // Each call builds a fresh adapter over the given array, so the list shows only the
            // latest result.
            Action<DataModel.GetNews.NewsLine[]> display_news = (DataModel.GetNews.NewsLine[] data) =>
            {
                var listView = FindViewById<ListView>(Resource.Id.newsList);
                listView.Adapter = new DataAdapterNews(this) { data = data };
                loader.Visibility = ViewStates.Gone;
            };

            RegisterAsyncTask((sd) =>
            {
                _service_proxy.GetNews(sd, null, null, error_action)
                    .ContinueWith((r) =>
                    {
                        // When the token refuses the result, nothing is shown and the spinner
                        // stays visible.
                        if (sd.CanExecute(r))
                        {
                            RunOnUiThread(() =>
                            {
                                // display_news always captures the created view; the result is
                                // applied on the UI thread because the continuation runs off it.
                                if (display_news != null)
                                    display_news.Invoke(r.Result.news);
                            });
                        }
                    }).ContinueWith((res) =>
                    {

                    });

            });

        }


    }
}
