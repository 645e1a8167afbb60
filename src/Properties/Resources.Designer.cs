namespace HOMo.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
            => resourceManager ?? (resourceManager = new System.Resources.ResourceManager("HOMo.Properties.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static System.Drawing.Icon greenIcon => (System.Drawing.Icon)ResourceManager.GetObject("greenIcon", Culture);

        internal static System.Drawing.Icon yellowIcon => (System.Drawing.Icon)ResourceManager.GetObject("yellowIcon", Culture);

        internal static System.Drawing.Icon redIcon => (System.Drawing.Icon)ResourceManager.GetObject("redIcon", Culture);

        /// <summary>
        /// {0}: median round trip in ms, {1}: errors.
        /// </summary>
        internal static string iconTextPingFormat => ResourceManager.GetString("iconTextPingFormat", Culture);

        /// <summary>
        /// {0}: percent.
        /// </summary>
        internal static string iconTextPerformanceFormat => ResourceManager.GetString("iconTextPerformanceFormat", Culture);
    }
}
