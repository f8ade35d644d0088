/*
 * Exposes a hide/show signal for the main window, raised as an event with a null sender, and
 * version and metadata values read from the executing assembly each time a property is read.
 */
using System;
using System.Reflection;

namespace AnalyseTool.Services
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// The bool argument is true when HideMainWindow raises it and false when ShowMainWindow
        /// does; with no subscriber both calls do nothing.
        /// </summary>
        public static event EventHandler<bool>? MainWindowHideStateInvoke;
        public static void HideMainWindow()
        {
            if(MainWindowHideStateInvoke != null)
                MainWindowHideStateInvoke.Invoke(null, true);
        }

        public static void ShowMainWindow()
        {
            if (MainWindowHideStateInvoke != null)
                MainWindowHideStateInvoke.Invoke(null, false);
        }


        public static string? AppId => GetAssemblyMetadata("AppId");
        /// <summary>
        /// GetAssemblyMetadata returns an empty string for a missing key, so this yields "" rather
        /// than null.
        /// </summary>
        public static string? ReleaseType =>GetAssemblyMetadata("ReleaseType").ToUpper();

        /// <summary>
        /// Returns the value of the first AssemblyMetadata attribute whose key matches by
        /// case-sensitive equality, or an empty string if none does.
        /// </summary>
        public static string GetAssemblyMetadata(string key)
        {
            // Keressük meg a Metadata attribútumot
            foreach (var attribute in Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (attribute.Key == key)
                    return attribute.Value!;
            }

            return string.Empty;
        }

        public static string? Version => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();

        public static string? MajorVersion => string.Format("{0}.{1}", 
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.Major,
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.Minor
            );
        public static string? BuildVersion => string.Format("{0}.{1}",
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.Build,
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.Revision
            );

        public static string AppVersion => Assembly.GetExecutingAssembly()
                                            .GetName().Version?
                                            .ToString() ?? "1.0.0.0";
    }
}
