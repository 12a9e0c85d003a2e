/*
 * Provides lazy access to a ResourceManager over the embedded "App.Resources.StringResources"
 * resources in the assembly that holds this class. It also keeps a culture value in a static field
 * that callers can read and set.
 */
namespace App.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal class StringResources
    {
        private static global::System.Resources.ResourceManager resourceManager;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal StringResources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read and cached in the static field, so later
                // reads return that same instance.
                if (object.ReferenceEquals(resourceManager, null))
                {
                    resourceManager = new global::System.Resources.ResourceManager("App.Resources.StringResources", typeof(StringResources).Assembly);
                }
                return resourceManager;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                // The loop body returns on its first pass, so this just yields the stored culture,
                // which stays null until the setter is called.
                for (; ; ) return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
