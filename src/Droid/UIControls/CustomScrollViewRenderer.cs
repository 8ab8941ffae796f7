/*
 * Registers a subclass of the Xamarin.Forms Android scroll view renderer for CustomScrollView. It
 * adds no behaviour, only constructors the platform can call.
 */
using System;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaFen.UIControls.CustomScrollView), typeof(SelsaFen.Droid.UIControls.CustomScrollViewRenderer))]

namespace SelsaFen.Droid.UIControls
{
  public class CustomScrollViewRenderer : Xamarin.Forms.Platform.Android.ScrollViewRenderer
  {
    public CustomScrollViewRenderer()
    {
      
    }

    public CustomScrollViewRenderer(IntPtr javaReference , Android.Runtime.JniHandleOwnership transfer)
    {
    }

    public CustomScrollViewRenderer(Context context) : base( context )
    {
    }
  }
}
