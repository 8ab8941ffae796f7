using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using SelsaFen.UIControls;
using SelsaFen.Models;
using SelsaFen.Helpers;
using SelsaFen.Enums;
using Xamarin.Essentials;
using Rollbar;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        private void RefreshActionButtons()
        {
            try
            {
                if (FirstActionItem?.State == MenuItemState.Init)
                {
                    var _btnPrev = u(typeof(ActionDividerLayout));
                    _btnPrev.Children.Clear();
                    v(_btnPrev);
                    w(_btnPrev, string.Empty, CurrentIndex);
                }
                if (SecondActionItem?.State == MenuItemState.Init)
                {
                    var _btnNext = u(typeof(ActionHeaderLayout));
                    _btnNext.Children.Clear();
                    x(_btnNext, CurrentIndex);
                }
                if (ReloadItem?.State == MenuItemState.Init)
                {
                    var _btnPlay = u(typeof(ActionFooterLayout));
                    _btnPlay.Children.Clear();
                    z(_btnPlay, CurrentIndex);
                }
                if (ExitItem?.State == MenuItemState.Init)
                {
                    var _block_quote = u(typeof(ActionSectionLayout));
                    _block_quote.Children.Clear();
                    aa(_block_quote, CurrentIndex);
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
    }

}
