/*
 * Renders CustomSwitch on Android with fixed colours: the same blue for thumb and track when on,
 * and light grey thumb over darker grey track when off. When the native control exists,
 * OnElementChanged tints it for its initial checked state and subscribes OnToggledEvent to
 * CheckedChange. That handler copies the native state to the Forms element's IsToggled and
 * retints. Dispose unsubscribes the handler. Exceptions are reported through RollbarHelper rather
 * than rethrown.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SelsaFen.Helpers;
using Rollbar;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaFen.UIControls.CustomSwitch), typeof(SelsaFen.Droid.UIControls.CustomSwitchRender))]

namespace SelsaFen.Droid.UIControls
{
  public class CustomSwitchRender : SwitchRenderer
  {
    /// <summary>
    /// Android.Graphics colours built from red, green and blue components, each from 0 to 255.
    /// </summary>
    readonly Color offThumbColor = new Color( 197 , 197 , 197 );

    readonly Color onThumbColor = new Color( 22 , 107 , 197 );
    readonly Color onTrackColor = new Color( 22 , 107 , 197 );

    readonly Color offTrackColor = new Color( 153 , 151 , 152 );
    
    [Obsolete( "This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead." )]
    public CustomSwitchRender () : base()
    {
    }

    public CustomSwitchRender (Context context) : base( context )
    {
    }

    protected override void Dispose( bool disposing )
    {
      try
      {
        // Unhooks the CheckedChange handler added in OnElementChanged before base disposal.
        if( Control != null )
          Control.CheckedChange -= OnToggledEvent;
        base.Dispose( disposing );
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , ErrorLevel.Error );
      }
    }

    protected override void OnElementChanged( ElementChangedEventArgs<Xamarin.Forms.Switch> e )
    {
      try
      {
        base.OnElementChanged( e );
        if( Control != null )
        {
          bool isChecked = Control.Checked;
          if( isChecked )
          {
            // SrcAtop paints the colour only where the drawable is drawn, so the switch keeps its
            // shape and takes the new colour.
            Control.ThumbDrawable.SetColorFilter( onThumbColor , PorterDuff.Mode.SrcAtop );
            Control.TrackDrawable.SetColorFilter( onTrackColor , PorterDuff.Mode.SrcAtop );
          }
          else
          {
            Control.ThumbDrawable.SetColorFilter( offThumbColor , PorterDuff.Mode.SrcAtop );
            Control.TrackDrawable.SetColorFilter( offTrackColor , PorterDuff.Mode.SrcAtop );
          }

          Control.CheckedChange += OnToggledEvent;
        }
      }
      catch( Exception exception )
      {
        RollbarHelper.SendRollbarData( exception , null , ErrorLevel.Error );
      }
    }

    private void OnToggledEvent(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
    {
      try
      {
        // Writes the native checked state back to the Forms element, so IsToggled follows taps on
        // the native switch.
        Element.IsToggled = Control.Checked;
        if( Control.Checked )
        {
          Control.ThumbDrawable.SetColorFilter( onThumbColor , PorterDuff.Mode.SrcAtop );
          Control.TrackDrawable.SetColorFilter( onTrackColor , PorterDuff.Mode.SrcAtop );
        }
        else
        {
          Control.ThumbDrawable.SetColorFilter( offThumbColor , PorterDuff.Mode.SrcAtop );
          Control.TrackDrawable.SetColorFilter( offTrackColor , PorterDuff.Mode.SrcAtop );
        }
      }
      catch( Exception exception )
      {
        RollbarHelper.SendRollbarData( exception , null , ErrorLevel.Error );
      }
    }
  }
}
