/*
 * Looks up the device's own host name through DNS and returns the first address as text, or null
 * when the lookup yields null or throws. Exceptions are reported through RollbarHelper.
 */
using System;
using System.Net;
using SelsaFen.Helpers;
using Rollbar;

[assembly: Xamarin.Forms.Dependency(typeof(SelsaFen.Droid.Services.NetworkService))]

namespace SelsaFen.Droid.Services
{
  using SelsaFen.Interfaces;

  public class NetworkService : INetworkService
  {
    public string GetIpAddress()
    {
      try
      {
        var ips = Dns.GetHostAddresses( Dns.GetHostName() );
        if ( ips == null )
        {
          return null;
        }

        if ( ips[ 0 ] == null )
        {
          return null;
        }

        return ips[ 0 ].ToString();
      }
      catch( Exception exception )
      {
        RollbarHelper.SendRollbarData( exception , null , ErrorLevel.Error );
        return null;
      }
    }
  }
}
