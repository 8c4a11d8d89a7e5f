/*
 * Application subclass that keeps its application context in a static field, so code without an
 * activity can fetch it through getAppContext, which returns null before the constructor has run.
 */
using System;
using Android.Runtime;
using Android.App;
using Android.Content;

namespace RalnoTix.Droid
{
    [Application]
    public class MyApplication : Application
    {
        #region Fields
        private static Context context = null;
        #endregion

        #region Interface Constructors
        /// <summary>
        /// Constructor taking a JNI handle, which the Xamarin.Android runtime uses when it creates
        /// the managed peer.
        /// </summary>
        public MyApplication(IntPtr p, JniHandleOwnership jni)
            : base(p, jni)
        {
            OnCreate();
            context = this.ApplicationContext;
        }
        #endregion

        #region Functions
        public static Context getAppContext()
        {
            return MyApplication.context; 
        }
        
        #endregion
    }
}
