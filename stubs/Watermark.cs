// Stand-in for the watermark plug-in: activating marks the watermark on and logs it.
using BepInEx;
using BepInEx.Logging;

namespace AddWatermark
{
	[BepInPlugin("neo.lbol.tools.watermark", "Watermark", "1.0.0")]
	public class WatermarkPlugin : BaseUnityPlugin { }

	public static class API
	{
		public static bool Active { get; set; }

		public static void ActivateWatermark()
		{
			Active = true;
			new ManualLogSource("Watermark").LogInfo("Watermark activated");
		}
	}
}
