/*
 * Switches WPF rendering for the whole process between the default render mode and software-only
 * rendering.
 */
using System.Windows.Interop;
using System.Windows.Media;

namespace AnalyseTool.Services
{
    public static class HardwareHelper
    {
        public static void EnableHardwareAcceleration(bool enable)
        {
            RenderOptions.ProcessRenderMode = enable ? RenderMode.Default : RenderMode.SoftwareOnly;
        }
    }
}
