namespace TalviTo.Touch.Properties {
    
    
    /// <summary>
    /// The icons of Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TalviTo.Touch.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Icon NS_GreenBall {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("NS_GreenBall"))); }
        }
        
        internal static global::System.Drawing.Icon File_32x32 {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("File_32x32"))); }
        }
        
        internal static global::System.Drawing.Icon Folder_32x32 {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("Folder_32x32"))); }
        }
        
        internal static global::System.Drawing.Icon FolderUp_32x32 {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("FolderUp_32x32"))); }
        }
        
        internal static global::System.Drawing.Icon FolderZip_32x32 {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("FolderZip_32x32"))); }
        }
    }
}
