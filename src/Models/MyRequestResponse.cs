/*
 * Groups an HTTP response, its content headers and an optional MIME type override.
 */
using System.Net.Http.Headers;
using System.Net.Http;
using System;
namespace SelsaFen.Models
{
    public class MyRequestResponse
    {
        public HttpContentHeaders ContentHeaders { get; set; }
        public HttpResponseMessage Response { get; set;  }
        public String MimeTypeOverride { get; set; }
    }
}
