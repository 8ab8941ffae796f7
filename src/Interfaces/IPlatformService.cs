/*
 * Device and app facts for shared code: ids, version and build, cache clearing tied to a version,
 * web view support, storage checks, prompts, opening settings, and sending the app to the
 * background.
 */
using System;
using SelsaFen.Enums;

namespace SelsaFen.Interfaces
{
    public interface IPlatformService
    {
        string GetUniqueDeviceId();
        string GetVersion();
        int GetVersionCode();
        string GetBuild();
        Version GetVersionOfCacheLastCleared();
        void SetVersionOfCacheLastCleared();
        bool ShouldClearAppCache();
        void ClearAppCache();
        WebViewSupportEnum GetWebViewSupport();
        void ShowLowStoragePrompt();
        void ShowUnsupportedWebviewPrompt(WebViewSupportEnum supportEnum);
        bool IsLowStorage();
        void OpenSettings();
        void SendAppToBackground();
    }
}
