/*
 * Declares two field-only containers of over-time stat buffers, each field tagged with a StatsMeta
 * attribute that carries its settings. SimulationConnectionStats covers one connection's traffic
 * in each direction, plus round-trip time. SimulationStats covers simulation-wide values such as
 * resets, resimulations, object counts, time offsets, receive deltas and interpolation state.
 */
namespace Fusion
{
	using System.Collections.Generic;
	using Fusion.Sockets;
	using UnityEngine;

	/// <summary>
	/// Every field here passes the same StatsMeta arguments, so none of them has a custom label.
	/// </summary>
	public class SimulationConnectionStats
	{
		/// <summary>
		/// SimulationStats has its own RoundTripTime with a label and different attribute
		/// arguments.
		/// </summary>
		[InlineHelp][StatsMeta(false, 3, 1f)] public OverTimeStatBuffer RoundTripTime;

		/// <summary>
		/// Inbound packets have a count and bandwidth only, while the outbound group below also has
		/// lost and delivered counts.
		/// </summary>
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InPacketsRecv;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InPacketsBandwidth;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutPacketsSent;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutPacketsLost;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutPacketsDelivered;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutPacketsBandwidth;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InObjectBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InObjectUpdatesPerPacket;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InObjectDestroysPerPacket;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutObjectBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutObjectUpdatesPerPacket;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutObjectDestroysPerPacket;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InMessagesBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InMessagesPerPacket;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutMessagesBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutMessagesPerPacket;

		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InputsBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InputsPerPacket;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InputsMissing;

		/// <summary>
		/// Reliable data has only a bandwidth field for each direction.
		/// </summary>
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer InReliableDataBandwidth;
		[InlineHelp][StatsMeta(false, 3, 1f)]      public OverTimeStatBuffer OutReliableDataBandwidth;
	}

	/// <summary>
	/// Most fields here pass a short text as the first attribute argument, and the rest use the
	/// overload without one.
	/// </summary>
	public class SimulationStats
	{
		[InlineHelp][StatsMeta("Resets", false, 3, 1f)]         public OverTimeStatBuffer TimeResets;
		/// <summary>
		/// Resimulations and ForwardSteps add two trailing numbers after the three leading
		/// arguments, as RoundTripTime below does.
		/// </summary>
		[InlineHelp][StatsMeta("Resims", true , 1, 1f, 4, 8)]   public OverTimeStatBuffer Resimulations;
		[InlineHelp][StatsMeta("Fwd Steps", true , 1, 1f, 2, 8)]   public OverTimeStatBuffer ForwardSteps;

		[InlineHelp][StatsMeta(false, 3, 1f)]                   public OverTimeStatBuffer EngineDelta;
		[InlineHelp][StatsMeta("Spawn Queue", false, 3, 1f)]    public OverTimeStatBuffer SpawnQueueSize;

		[InlineHelp][StatsMeta("RTT", true, 1, 1f, 200, 400)]   public OverTimeStatBuffer RoundTripTime;
		[InlineHelp][StatsMeta(false, 3, 1f)]                   public OverTimeStatBuffer PlayersCount;

		/// <summary>
		/// OutPackets and InPackets use the overload ending in StatAveraging.Exponential, as do the
		/// two bandwidth fields.
		/// </summary>
		[InlineHelp][StatsMeta(true, 1, 2, 4, float.PositiveInfinity, StatAveraging.Exponential)]
		public OverTimeStatBuffer OutPackets;
		/// <summary>
		/// This overload takes two texts, a short one and a longer one, ahead of the numeric
		/// arguments.
		/// </summary>
		[InlineHelp][StatsMeta("Out (Bytes)", "Out Bandwidth (Bytes)", true, 1, 0.125f, float.PositiveInfinity, float.PositiveInfinity, StatAveraging.Exponential)]
		public OverTimeStatBuffer OutBandwidth;

		[InlineHelp][StatsMeta(true, 1, 2, 4, float.PositiveInfinity, StatAveraging.Exponential)]
		public OverTimeStatBuffer InPackets;
		/// <summary>
		/// Where OutBandwidth passes PositiveInfinity for both numbers before the averaging mode,
		/// this field passes finite values.
		/// </summary>
		[InlineHelp][StatsMeta("In (Bytes)", "In Bandwidth (Bytes)", true, 1, 0.125f, 800, 4000, StatAveraging.Exponential)]
		public OverTimeStatBuffer InBandwidth;

		/// <summary>
		/// Object counts come as total, global and predicted, each with its own short label.
		/// </summary>
		[InlineHelp][StatsMeta("Objs Cnt", false, 3, 1f)]
		public OverTimeStatBuffer ObjectsCount;
		[InlineHelp][StatsMeta("Objs Glbl Cnt", false, 3, 1f)]
		public OverTimeStatBuffer ObjectsGlobalCount;
		[InlineHelp][StatsMeta("Objs Pred Cnt", false, 3, 1f)]
		public OverTimeStatBuffer ObjectsPredictedCount;

		/// <summary>
		/// The simulation time offset and the interpolation offset each come with target and
		/// deviation fields.
		/// </summary>
		[InlineHelp][StatsMeta(false, 3, 1f)]                          public OverTimeStatBuffer SimulationSpeed;
		[InlineHelp][StatsMeta("Sim Time Offset", false, 3, 1f)]       public OverTimeStatBuffer SimulationTimeOffset;
		[InlineHelp][StatsMeta("Sim Time Offset Targ", false, 3, 1f)]  public OverTimeStatBuffer SimulationTimeOffsetTarget;
		[InlineHelp][StatsMeta("Sim Time Offset Dev", false, 3, 1f)]   public OverTimeStatBuffer SimulationTimeOffsetDeviation;

		[InlineHelp][StatsMeta("Input Rcv Delta", false, 3, 1f)]       public OverTimeStatBuffer InputReceiveDelta;
		[InlineHelp][StatsMeta("Input Rcv Delta Dev", false, 3, 1f)]   public OverTimeStatBuffer InputReceiveDeltaDeviation;
		[InlineHelp][StatsMeta("State Rcv Delta", false, 3, 1f)]       public OverTimeStatBuffer StateReceiveDelta;
		[InlineHelp][StatsMeta("State Rcv Delta Dev", false, 3, 1f)]   public OverTimeStatBuffer StateReceiveDeltaDeviation;

		[InlineHelp][StatsMeta("Interp Speed", false, 3, 1f)]          public OverTimeStatBuffer InterpolationSpeed;
		[InlineHelp][StatsMeta("Interp Offset", false, 3, 1f)]         public OverTimeStatBuffer InterpolationOffset;
		[InlineHelp][StatsMeta("Interp Offset Targ", false, 3, 1f)]    public OverTimeStatBuffer InterpolationOffsetTarget;
		[InlineHelp][StatsMeta("Interp Offset Dev", false, 3, 1f)]     public OverTimeStatBuffer InterpolationOffsetDeviation;
	}
}
