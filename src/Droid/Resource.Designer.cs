namespace SelsaFen.Droid {
    
    
    public partial class Resource {
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        public class Xml {
            
            // aapt resource value: 0x7f080000
            public const int ua_default_actions = 2131230720;
            
            // aapt resource value: 0x7f080001
            public const int ua_default_channels = 2131230721;
            
            // aapt resource value: 0x7f080002
            public const int ua_notification_button_overrides = 2131230722;
            
            // aapt resource value: 0x7f080003
            public const int ua_notification_buttons = 2131230723;
            
            // aapt resource value: 0x7f080004
            public const int xamarin_essentials_fileprovider_file_paths = 2131230724;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
