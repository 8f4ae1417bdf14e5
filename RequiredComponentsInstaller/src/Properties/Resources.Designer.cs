namespace RequiredComponentsInstaller.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RequiredComponentsInstaller.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap done {
            get { return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])ResourceManager.GetObject("done"))); }
        }
        
        internal static System.Drawing.Bitmap error {
            get { return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])ResourceManager.GetObject("error"))); }
        }
        
        internal static System.Drawing.Bitmap downloading {
            get { return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])ResourceManager.GetObject("downloading"))); }
        }
    }
}
