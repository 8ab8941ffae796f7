/*
 * Defines a cross-platform view element for web content. Its events are raised from outside
 * through public methods. Each raise method fires the matching event and reports any exception a
 * handler throws through RollbarHelper, so the exception does not reach the caller. A single
 * string callback can be registered, fired with InvokeAction and cleared with Cleanup. The address
 * to show is held in the bindable Uri property.
 */
using System;
using Xamarin.Forms;
using SelsaFen.Helpers;

namespace SelsaFen.UIControls
{
    public class HybridWebView : View
    {
        /// <summary>
        /// Holds at most one callback. RegisterAction replaces any earlier one instead of adding to
        /// it.
        /// </summary>
        Action<string> action;
        public event EventHandler<OnPageInitEventArgs> OnPageInit;
        public event EventHandler<OnPageCompletedEventArgs> OnPageCompleted;
        public event EventHandler<OnTypeAheadElevatedEventArgs> OnTypeAheadElevated;
        public event EventHandler<OnOpenExternalLinkEventArgs> OnOpenExternalLink;
        public event EventHandler OnForceCartCountUpdate;
        /// <summary>
        /// Backing the property with BindableProperty lets Uri be data-bound and raises
        /// property-change notifications when it is set.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridWebView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void PageCompleted(OnPageCompletedEventArgs e)
        {
            try
            {
                // If a subscriber throws, any subscribers after it in the invocation list are not
                // called. The exception is only logged.
                OnPageCompleted?.Invoke(this, e);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }

        public void PageInit(OnPageInitEventArgs e)
        {
            try
            {
                OnPageInit?.Invoke(this, e);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }

        public void TypeAheadElevated(OnTypeAheadElevatedEventArgs e)
        {
            try
            {
                OnTypeAheadElevated?.Invoke(this, e);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }

        public void ForceCartCountUpdate(EventArgs e)
        {
            try
            {
                OnForceCartCountUpdate?.Invoke(this, e);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }

        public void OpenExternalLink(OnOpenExternalLinkEventArgs e)
        {
            try
            {
                OnOpenExternalLink?.Invoke(this, e);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }

        public HybridWebView()
        {
        }


        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        /// <summary>
        /// After this call InvokeAction does nothing until RegisterAction is called again.
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            try
            {
                // A call before RegisterAction or after Cleanup is dropped silently. So is a call
                // with null data.
                if (action == null || data == null)
                {
                    return;
                }
                action.Invoke(data);
            }
            catch (Exception ex) { RollbarHelper.SendRollbarData(ex); }
        }
    }
}
