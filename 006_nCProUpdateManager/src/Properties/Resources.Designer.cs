namespace nCProUpdateManager.Properties {
    
    
    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("nCProUpdateManager.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap nano_beads_flat_border {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("nano_beads_flat_border"))); }
        }
    }
}
