namespace TALNEVEX.Mobile.Modules.Properties {
    using System.Reflection;
    
    
    /// <summary>
    ///    A strongly-typed resource class, for looking up the default descriptions of the document
    ///    upload steps.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DocumentUploadModuleDescriptions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal DocumentUploadModuleDescriptions() {
        }
        
        /// <summary>
        ///    Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TALNEVEX.Mobile.Modules.Properties.DocumentUploadModuleDescriptions", typeof(DocumentUploadModuleDescriptions).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
