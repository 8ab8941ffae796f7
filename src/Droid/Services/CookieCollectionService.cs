/*
 * Keeps the cookie container used by ApiRequest and the Android WebView cookie store in step, and
 * is registered with the Xamarin.Forms DependencyService. SyncCookies does the work under the
 * instance lock in two passes. The first pass always rewrites the container and writes to the
 * WebView only for UpdateNative. The second reads the WebView's cookies, always rewrites them
 * there, and adds them to the container only for UpdateApi. Each pass puts every cookie on the
 * base cookie domain with a one-year expiry, expires its same-name duplicates, and expires it if
 * its domain is not allowed. Session-named cookies are also saved to
 * Application.Current.Properties so CreateSessionCookies can restore them. Exceptions are reported
 * through RollbarHelper rather than rethrown.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(SelsaFen.Droid.Services.CookieCollectionService))]

namespace SelsaFen.Droid.Services
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Threading.Tasks;

  using SelsaFen.Enums;
  using SelsaFen.Helpers;
  using SelsaFen.Interfaces;
  using static SelsaFen.Views.HybridWebBrowser;

  using Xamarin.Forms;

  using Debug = System.Diagnostics.Debug;

  public class CookieCollectionService : ICookieCollectionService
  {
    /// <summary>
    /// Serialises the two sync directions on this instance, so one never interleaves with the other
    /// while both stores are being rewritten.
    /// </summary>
    private readonly object _syncLock = new object();

    public List<Cookie> GetCookieCollection(string url)
    {
      try
      {
        throw new NotImplementedException();
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
        return null;
      }
    }

    /// <summary>
    /// Signs the user out locally: clears the menu's auth state, wipes both cookie stores, then
    /// puts back every saved cookie whose name is not in App.RemoveSessionCookieNameList, so other
    /// cookies survive logout. The fixed device cookies are added again at the end because the
    /// container was replaced.
    /// </summary>
    public async Task RemoveAuthorizationCookieData()
    {
      try
      {
        AppMenuData.IsAuthenticated = false;
        AppMenuData.FirstName = string.Empty;
        // The snapshot is taken before the container is replaced, because the loop below rebuilds
        // both stores from it.
        List<Cookie> savedCookies = CookieHelper.GetAllCookies(ApiRequest.MyCookieContainer);
        ApiRequest.MyCookieContainer = new CookieContainer();
        Android.Webkit.CookieManager.Instance.RemoveAllCookie();

        foreach( Cookie c in savedCookies )
        {
          // The name is trimmed and the comparison ignores case, so " SessionId" and "sessionid"
          // are both left out.
          if (App.RemoveSessionCookieNameList.Contains(c.Name.Trim().ToLower(), StringComparer.OrdinalIgnoreCase)) continue;
          ApiRequest.MyCookieContainer.Add( c );
          // Each kept cookie goes to the WebView under the base cookie domain as its ToString
          // text, whatever its own domain.
          Android.Webkit.CookieManager.Instance.SetCookie(App.BaseCookieDomain, c.ToString());
        }
        CookieHelper.RemoveAllSessionDataFromLocalStorage();
        // Flush persists the WebView cookie changes to storage.
        Android.Webkit.CookieManager.Instance.Flush();

        CreateDisplayCookies();
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    public void SyncCookiesFromNativeToApi()
    {
      try
      {
        lock( _syncLock )
        {
          // Copies the WebView's cookies into the API container.
          SyncCookies( SyncTypeEnum.UpdateApi );
        }
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    public void SyncCookiesFromApiToNative()
    {
      try
      {
        lock( _syncLock )
        {
          // Copies the API container's cookies into the WebView.
          SyncCookies( SyncTypeEnum.UpdateNative );
        }
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// Adds four fixed cookies on the base cookie domain to the API container only; they reach the
    /// WebView when an API-to-native sync copies them.
    /// </summary>
    public void CreateDisplayCookies()
    {
      try
      {
        CookieContainer myCookieContainer = ApiRequest.MyCookieContainer;
        Cookie cIsMobile = new Cookie();
        cIsMobile.Name = "isMobile";
        cIsMobile.Value = "1";
        cIsMobile.Domain = App.BaseCookieDomain;
        myCookieContainer.Add( cIsMobile );

        ApiRequest.MyCookieContainer.Add( new Cookie { Name = "XAPP-PLATFORM-SUBDOMAIN" , Value = "m" , Domain = App.BaseCookieDomain } );
        // The value is the DeviceInfo plugin's id for the current device.
        ApiRequest.MyCookieContainer.Add( new Cookie { Name = "XAPP-DEVICE-ID" , Value = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id , Domain = App.BaseCookieDomain } );
        ApiRequest.MyCookieContainer.Add( new Cookie { Name = "XAPP-MOBILE-APP" , Value = "A6DCEF8C-0B23-4D94-AE57-93864EE54B19" , Domain = App.BaseCookieDomain } );

      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// Writes one cookie to both stores and flushes the WebView; a null or empty name means nothing
    /// is written. A missing domain is filled in first because CookieContainer.Add rejects a cookie
    /// without one, and the passed cookie itself is changed.
    /// </summary>
    public void SetCookie(Cookie cookie)
    {
      try
      {
        if ( !string.IsNullOrEmpty( cookie.Name ) )
        {
          if (string.IsNullOrEmpty(cookie.Domain))
          {
            cookie.Domain = App.BaseCookieDomain;
          }
          ApiRequest.MyCookieContainer.Add(cookie);
          // The WebView copy is always set against the base cookie domain, even when the cookie
          // carries another domain.
          Android.Webkit.CookieManager.Instance.SetCookie(App.BaseCookieDomain, cookie.ToString());
          Android.Webkit.CookieManager.Instance.Flush();
        }
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// Marks the cookie expired in place, with yesterday's expiry and the discard flag, and returns
    /// the same instance. Writing it to a store then replaces the matching live cookie there. On
    /// error, the cookie comes back with whatever changes were made before the failure.
    /// </summary>
    private static Cookie ExpireCookie( Cookie c)
    {
      try
      {
        c.Discard = true;
        c.Expired = true;
        c.Expires = DateTime.Now.AddDays( -1 );
        // The trim and the domain rewrite make the expired copy match the key under which the
        // trimmed, normalised live cookie is stored.
        c.Name = c.Name.Trim();

        if ( c.Domain.ToLower().Contains(App.BaseDomain))
        {
          c.Domain = App.BaseCookieDomain;
        }
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }

      return c;
    }

    /// <summary>
    /// Rebuilds session cookies from Application.Current.Properties, where SyncCookies saves them.
    /// Each entry whose key is in App.SessionCookieNameList and whose value text is non-empty
    /// becomes a path "/" cookie on the base cookie domain, sent through SetCookie into both
    /// stores.
    /// </summary>
    public void CreateSessionCookies()
    {
      try
      {
        var props = Application.Current.Properties;
        if ( props != null )
        {
          foreach ( var pc in props )
          {
            if(string.IsNullOrEmpty(pc.Key)) continue;
            var val = pc.Value == null ? null : pc.Value.ToString();
            if (string.IsNullOrEmpty(val)) continue;
            if ( !App.SessionCookieNameList.Contains( pc.Key.ToLower(), StringComparer.OrdinalIgnoreCase ) ) continue;
            var cookie = new Cookie( pc.Key , pc.Value.ToString() , "/" , App.BaseCookieDomain );
            SetCookie( cookie );
          }
        }
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// For each cookie the order is: copy it, expire every same-name entry, then add the copy, so
    /// the fresh cookie is written after its duplicates. Example: a container with "a" on two
    /// domains yields expired entries for both and one "a" on the base cookie domain expiring in a
    /// year.
    /// </summary>
    private static void SyncCookies( SyncTypeEnum updateSyncType )
    {
      try
      {
        List<Cookie> cookieCollection = CookieHelper.GetAllCookies(ApiRequest.MyCookieContainer);

        //sync cookies with domain baseCookieDomain
        foreach ( Cookie c in cookieCollection )
        {
          // The list includes c itself, and names are compared after trimming and lower-casing.
          var sameNameCookies = cookieCollection.Where( cookie => cookie.Name.Trim().ToLower() == c.Name.Trim().ToLower() ).ToList();
          c.Name = c.Name.Trim();
          if ( c.Domain.ToLower().Contains( App.BaseDomain ) )
            c.Domain = App.BaseCookieDomain;

          // The copy is built before the duplicates are expired, because ExpireCookie changes c
          // itself as one of sameNameCookies.
          var cFinal = new Cookie(c.Name.Trim(), c.Value)
          {
            Expires = DateTime.Now.AddYears(1),
            Discard = false,
            Expired = false,
            Domain = App.BaseCookieDomain
          };

          // Saved to application properties so CreateSessionCookies can rebuild it later.
          if (App.SessionCookieNameList.Contains(cFinal.Name.ToLower().Trim(), StringComparer.OrdinalIgnoreCase))
          {
            Application.Current.Properties[cFinal.Name.Trim()] = cFinal.Value;
            Application.Current.SavePropertiesAsync().ConfigureAwait(false);
          }

          foreach ( Cookie sameNameCookie in sameNameCookies )
          {
            var expiredCookie = ExpireCookie( sameNameCookie );
            ApiRequest.MyCookieContainer.Add( expiredCookie );
          }

          // A domain is allowed when any list entry contains it as a substring. cFinal always has
          // the base cookie domain, so that domain is tested, and a miss turns the fresh copy into
          // an expired one.
          if (!App.AllowedCookiesDomainList.Any( allowed => allowed.Contains( cFinal.Domain.ToLower() ) ))
          {
            cFinal = ExpireCookie(cFinal);
          }

          ApiRequest.MyCookieContainer.Add( cFinal );
         
          // Only an API-to-native sync writes container cookies to the WebView in this pass.
          if ( updateSyncType != SyncTypeEnum.UpdateNative )
          {
            continue;
          }

          Android.Webkit.CookieManager.Instance.SetCookie(App.BaseCookieDomain, cFinal.ToString());
        }

        // For an API-to-native sync, this read includes what the first pass just wrote.
        string nativeCookieHeader = Android.Webkit.CookieManager.Instance.GetCookie(App.BaseCookieDomain);
        List<Cookie> nativeCookies = CookieHelper.GetAllCookiesFromHeader(nativeCookieHeader, App.BaseCookieDomain, false);

        foreach ( Cookie c2 in nativeCookies )
        {
          var sameNameNativeCookies = nativeCookies.Where( cookie => cookie.Name.Trim().ToLower() == c2.Name.Trim().ToLower() ).ToList();
          if ( c2.Domain.ToLower().Contains( App.BaseDomain ) )
            c2.Domain = App.BaseCookieDomain;

          var cFinal = new Cookie( c2.Name.Trim() , c2.Value ) 
          {
            Expires = DateTime.Now.AddYears( 1 ),
            Discard=false,
            Expired=false,
            Domain=App.BaseCookieDomain
          };

          foreach ( Cookie sameNameNativeCookie in sameNameNativeCookies )
          {
            var expiredNativeCookie = ExpireCookie( sameNameNativeCookie );
            // Same-name duplicates are expired in the WebView store only.
            Android.Webkit.CookieManager.Instance.SetCookie( App.BaseCookieDomain , expiredNativeCookie.ToString() );
          }

          if ( !App.AllowedCookiesDomainList.Any( allowed => allowed.Contains( cFinal.Domain.ToLower() ) ) )
          {
            cFinal = ExpireCookie( cFinal );
          }

          Android.Webkit.CookieManager.Instance.SetCookie( App.BaseCookieDomain, cFinal.ToString());
          // Only a native-to-API sync copies the WebView cookie into the container.
          if ( updateSyncType != SyncTypeEnum.UpdateApi )
          {
            continue;
          }

          // The inner try reports one rejected cookie, with its name in Data["COOKIE"], while the
          // rest still sync.
          try
          {
            ApiRequest.MyCookieContainer.Add(cFinal);
          }
          catch( Exception err )
          {
            if ( cFinal != null && cFinal.Name != null && cFinal.Value != null )
            {
              err.Data.Add( "COOKIE" , cFinal.Name );
            }
            RollbarHelper.SendRollbarData( err , null , Rollbar.ErrorLevel.Error );
          }
        }

        // One flush after both passes persists every WebView write.
        Android.Webkit.CookieManager.Instance.Flush();

        
      }
      catch( Exception ex )
      {
        RollbarHelper.SendRollbarData( ex , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// Writes to the API container only, with no WebView write or flush.
    /// </summary>
    public void AddCartCookie(string cartId)
    {
      try
      {
        ApiRequest.MyCookieContainer.Add(new Cookie { Name = Constants.Cookies.CartId , Value = cartId , Domain = App.BaseCookieDomain });
      }
      catch( Exception e )
      {
        RollbarHelper.SendRollbarData( e , null , Rollbar.ErrorLevel.Error );
      }
    }

    public void UpdatePageSize(string pageSize)
    {
      try
      {
        throw new Exception("Not Implemented");
      }
      catch( Exception err )
      {
        RollbarHelper.SendRollbarData( err , null , Rollbar.ErrorLevel.Error );
      }
    }

    public void UpdateRetailPickupLocation(string pickupLocation)
    {
      try
      {
        throw new System.Exception( "Not Implemented" );
      }
      catch( Exception err )
      {
        RollbarHelper.SendRollbarData( err , null , Rollbar.ErrorLevel.Error );
      }
    }

    /// <summary>
    /// A null or empty id writes nothing; otherwise SetCookie puts the cookie into both stores.
    /// </summary>
    public void CreateChannelCookie(string channelId)
    {
      if ( string.IsNullOrEmpty( channelId ) )
      {
        return;
      }

      try
      {
        var channelCookie = new Cookie { Name = "UON_GA_CID" , Value = channelId , Domain = App.BaseCookieDomain };
        SetCookie( channelCookie );
      }
      catch( Exception err )
      {
        RollbarHelper.SendRollbarData( err , null , Rollbar.ErrorLevel.Error );
      }
    }
  }

}
