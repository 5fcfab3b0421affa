namespace Autodesk.Inventor.WebBrowserWV2;

public class ModuleInterface
    {
        public ModuleInterface()
        {
            // Every construction registers a new WV2ServiceProvider with the shared static
            // WebBrowser interface.
            _CreateServiceProvider();
        }

        /// <summary>
        /// Create the service provider to pass to the static WebBrowser interface.
        /// </summary>
        private void _CreateServiceProvider()
        {
            WebBrowser.ModuleInterface.SetWebBrowserServiceProvider(new WV2ServiceProvider());
        }
    }
