namespace TalviTo.DualUse.Properties {
    
    
    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TalviTo.DualUse.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap menu_btn_ivd_tile {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("menu_btn_ivd_tile"))); }
        }
        
        internal static global::System.Drawing.Bitmap menu_btn_sel_ivd_tile {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("menu_btn_sel_ivd_tile"))); }
        }
        
        internal static global::System.Drawing.Bitmap menu_btn_ruo_tile {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("menu_btn_ruo_tile"))); }
        }
    }
}
