/*
 * Keeps one interpolation Timeline per networked behaviour, fed from each object's latest
 * snapshot. Update walks the simulation's objects and adds a point per behaviour from the snapshot
 * tick and that behaviour's changed tick. It then drops the timelines of objects the simulation no
 * longer has. Removed timelines are cleared and pooled so that later additions can reuse them.
 */
namespace Fusion
{
	using System;
	using System.Collections.Generic;

	internal class Timelines
	{
		private readonly Simulation _simulation;

		/// <summary>
		/// Maps an object id to the behaviour count recorded on its first update, which
		/// RemoveObject uses to rebuild the behaviour ids.
		/// </summary>
		private Dictionary<NetworkId, int> _objects;

		private Dictionary<NetworkBehaviourId, Timeline> _timelines;
		private List<NetworkBehaviourId> _recycle;
		/// <summary>
		/// Holds cleared timelines waiting to be reused before any new one is built.
		/// </summary>
		private Stack<Timeline> _pool;

		public Timelines(Simulation simulation) : this(simulation, 0) { }
		public Timelines(Simulation simulation, int count)
		{
			_simulation = simulation;
			Reset(count);
		}

		/// <summary>
		/// Replaces every collection, so existing timelines and pooled ones are dropped rather than
		/// recycled; count only presizes the timeline map, list and pool.
		/// </summary>
		public void Reset(int count = 0)
		{
			_objects = new Dictionary<NetworkId, int>();

			_timelines = new Dictionary<NetworkBehaviourId, Timeline>(count);
			_recycle = new List<NetworkBehaviourId>(count);
			_pool = new Stack<Timeline>(count);
		}

		public bool ContainsTimeline(NetworkBehaviourId id)
		{
			return _timelines.ContainsKey(id);
		}

		public bool GetTimeline(NetworkBehaviourId id, out Timeline timeline)
		{
			return _timelines.TryGetValue(id, out timeline);
		}

		/// <summary>
		/// Returns true only when a timeline was added, taken from the pool when possible and
		/// otherwise built with the current tick rate.
		/// </summary>
		public bool GetOrAddTimeline(NetworkBehaviourId id, out Timeline timeline)
		{
			if (!_timelines.TryGetValue(id, out timeline))
			{
				if (_pool.Count > 0)
				{
					timeline = _pool.Pop();
				}
				else
				{
					timeline = new Timeline(_simulation.TickRate);
				}

				_timelines.Add(id, timeline);
				return true;
			}

			return false;
		}

		public void AddTimelinePoint(NetworkBehaviourId id, Tick snapshot, Tick changed)
		{
			GetOrAddTimeline(id, out var timeline);
			timeline.AddPoint(new TimelinePoint(snapshot, changed, _simulation.TickDeltaDouble), _simulation.TickDeltaDouble);
		}

		public bool RemoveTimeline(NetworkBehaviourId id)
		{
			if (_timelines.TryGetValue(id, out var timeline))
			{
				timeline.Clear();
				_pool.Push(timeline);

				_timelines.Remove(id);

				return true;
			}

			return false;
		}

		public void RemoveObject(NetworkId obj)
		{
			if (_objects.TryGetValue(obj, out var count))
			{
				// Rebuilds the ids for behaviours 0 to count-1, so an object recorded with 3
				// behaviours removes entries 0, 1 and 2.
				for (int i = 0; i < count; ++i)
				{
					NetworkBehaviourId id = new NetworkBehaviourId
					{
						Object    = obj,
						Behaviour = i,
					};

					RemoveTimeline(id);
				}

				_objects.Remove(obj);
			}
		}

		public void RemoveDestroyedObjectTimelines()
		{
			// RemoveObject also removes the entry from _objects, so destroyed ids are collected first
			// and removed after the enumeration.
			List<NetworkId> destroyed = null;

			foreach (var kvp in _objects)
			{
				NetworkId obj = kvp.Key;

				if (_simulation.HasObject(obj) == false)
				{
					if (destroyed == null)
					{
						destroyed = new List<NetworkId>();
					}

					destroyed.Add(obj);
				}
			}

			if (destroyed != null)
			{
				for (int i = 0; i < destroyed.Count; ++i)
				{
					RemoveObject(destroyed[i]);
				}
			}
		}

		/// <summary>
		/// Reads the timeline's Params as they stand, while the overload below computes them for a
		/// given time.
		/// </summary>
		public bool GetInterpolationParams(NetworkBehaviourId id, out InterpolationParams param)
		{
			if (_timelines.TryGetValue(id, out var timeline))
			{
				param = timeline.Params;
				return true;
			}

			param = default;
			return false;
		}

		public bool GetInterpolationParams(NetworkBehaviourId id, double time, out InterpolationParams param)
		{
			if (_timelines.TryGetValue(id, out var timeline))
			{
				param = timeline.GetInterpolationParams(time);
				return true;
			}

			param = default;
			return false;
		}

		public void UpdateInterpolationParams(double time)
		{
			foreach (var kvp in _timelines)
			{
				var timeline = kvp.Value;
				timeline.UpdateInterpolationParams(time);
			}
		}

		public void Update()
		{
			foreach (var kvp in _simulation.Objects)
			{
				NetworkObjectMeta meta = kvp.Value;

				// ReferenceEquals tests for a true null reference, bypassing any overloaded
				// equality on the instance.
				if (!ReferenceEquals(meta.Instance, null))
				{
					UpdateObject(meta);
				}
			}

			RemoveDestroyedObjectTimelines();
		}

		public void UpdateObject(NetworkObjectMeta obj)
		{
			if (obj.HasSnapshots == false)
				return;

			var objSnaphost = obj.SnapshotLatest;
			var objBehaviours = obj.Instance.NetworkedBehaviours;

			for (int i = 0; i < objBehaviours.Length; ++i)
			{
				int changedTick = objSnaphost.GetChangedTickForBehaviour(i);

				AddTimelinePoint(objBehaviours[i].Id, objSnaphost.Tick, (Tick)changedTick);
			}

			// The count is stored only the first time, so later changes to the behaviour array do
			// not update it.
			if (!_objects.ContainsKey(obj.Id))
			{
				_objects.Add(obj.Id, objBehaviours.Length);
			}
		}
	}
}
