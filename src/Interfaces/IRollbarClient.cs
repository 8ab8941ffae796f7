/*
 * Posts a Rollbar payload asynchronously and gives a Guid. The proxy is used by default.
 */
using System;
using System.Threading.Tasks;
using Rollbar.DTOs;

namespace SelsaFen.Interfaces
{
    public interface IRollbarClient
    {
        Task<Guid> PostItemAsync(Payload payload, bool useProxy = true);
    }
}
