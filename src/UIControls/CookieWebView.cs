/*
 * Extends the Xamarin.Forms web view with its own navigation events, which carry cookie-aware
 * arguments, and a Cookies property holding the latest cookies. Callers raise the events through
 * OnNavigating and OnNavigated. OnNavigated first copies the arguments' cookies into Cookies, so
 * handlers that read the view see the new set. Subscriptions live in two private delegate fields
 * that are updated without locks. Any exception thrown while raising an event is reported through
 * RollbarHelper and not rethrown.
 */
using System;
using System.Net;
using SelsaFen.Helpers;
using Rollbar;
using Xamarin.Forms;

namespace SelsaFen.UIControls
{
    public class CookieWebView : WebView
    {
        private WebViewNavigatedHandler _onNavigated;
        private WebViewNavigatingHandler _onNavigating;
        private CookieCollection _cookies;

        /// <summary>
        /// Hides the base Navigated event, so these subscribers run only when OnNavigated is
        /// called. Each add or remove reads the current list and builds the new one. It swaps the
        /// new list in only if no other thread changed the field meanwhile, and otherwise retries,
        /// so concurrent subscriptions are not lost.
        /// </summary>
        public event WebViewNavigatedHandler Navigated
        {
            add
            {
                WebViewNavigatedHandler handler;
                WebViewNavigatedHandler newHandler;
                do
                {
                    handler = _onNavigated;
                    newHandler = (WebViewNavigatedHandler)Delegate.Combine(handler, value);
                } while (handler != System.Threading.Interlocked.CompareExchange(ref _onNavigated, newHandler, handler));
            }
            remove
            {
                WebViewNavigatedHandler handler;
                WebViewNavigatedHandler newHandler;
                do
                {
                    handler = _onNavigated;
                    newHandler = (WebViewNavigatedHandler)Delegate.Remove(handler, value);
                } while (handler != System.Threading.Interlocked.CompareExchange(ref _onNavigated, newHandler, handler));
            }
        }

        /// <summary>
        /// Uses the same retrying add and remove pattern as Navigated, over the navigating handler
        /// list.
        /// </summary>
        public event WebViewNavigatingHandler Navigating
        {
            add
            {
                WebViewNavigatingHandler handler;
                WebViewNavigatingHandler newHandler;
                do
                {
                    handler = _onNavigating;
                    newHandler = (WebViewNavigatingHandler)Delegate.Combine(handler, value);
                } while (handler != System.Threading.Interlocked.CompareExchange(ref _onNavigating, newHandler, handler));
            }
            remove
            {
                WebViewNavigatingHandler handler;
                WebViewNavigatingHandler newHandler;
                do
                {
                    handler = _onNavigating;
                    newHandler = (WebViewNavigatingHandler)Delegate.Remove(handler, value);
                } while (handler != System.Threading.Interlocked.CompareExchange(ref _onNavigating, newHandler, handler));
            }
        }

        /// <summary>
        /// Outside code can only read the cookies; OnNavigated replaces them.
        /// </summary>
        public CookieCollection Cookies { get => _cookies; protected set => _cookies = value; }

        public virtual void OnNavigated(CookieNavigatedEventArgs args)
        {
            try
            {
                // Cookies are stored before handlers run. A null args throws here and is reported.
                Cookies = args.Cookies;
                if (_onNavigated != null)
                {
                    _onNavigated(this, args);
                }
            }
            catch (Exception ex)
            {
                // Handler failures are logged at Info level and swallowed.
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        public virtual void OnNavigating(CookieNavigationEventArgs args)
        {
            try
            {
                if (_onNavigating != null)
                    _onNavigating(this, args);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
    }
}
