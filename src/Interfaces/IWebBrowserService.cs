/*
 * Controls the app's web view and opens URLs in a custom tab.
 */
using System;

namespace SelsaFen.Interfaces
{
    public interface IWebBrowserService
    {
        void StopLoading();
        void SetUrl(string url);
        void Reload();
        Uri GetCurrentUrl();
        void OpenCustomTab(string url);
    }
}
