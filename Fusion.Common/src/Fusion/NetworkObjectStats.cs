/*
 * Groups the over-time stat buffers kept for one networked object: bandwidth and update counts in
 * each direction, plus the area-of-interest player count.
 */
namespace Fusion
{
	using UnityEngine;

	public class NetworkObjectStats
	{
		[InlineHelp][StatsMeta(false, 3, 0.125f)] public OverTimeStatBuffer InBandwidth;
		[InlineHelp][StatsMeta(false, 3, 0.125f)] public OverTimeStatBuffer OutBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]     public OverTimeStatBuffer InUpdates;
		[InlineHelp][StatsMeta(false, 3, 1f)]     public OverTimeStatBuffer OutUpdates;
		[InlineHelp][StatsMeta(false, 3, 1f)]     public OverTimeStatBuffer AreaOfInterestPlayerCount;

		/// <summary>
		/// Sets all five buffers back to default, leaving the instance ready to collect again.
		/// </summary>
		public void Reset()
		{
			InBandwidth                            = default;
			OutBandwidth                           = default;
			InUpdates                              = default;
			OutUpdates                             = default;
			AreaOfInterestPlayerCount              = default;
		}
	}
}
