/*
 * Keeps a client's simulation clock ahead of the server and its interpolation clock behind the
 * newest received state, steering each toward a target offset. ReadOffsetFeedback smooths the
 * offsets and input timing that the server reports. UpdateTargetOffsets measures the intervals
 * between state arrivals and recomputes both targets from the observed deviations. Update, run
 * each frame, does nothing until a state has arrived; it advances interpolation time, samples RTT,
 * then drives two PID controllers: one sets the tick accumulator's TimeScale, the other the
 * interpolation speed. When the error grows too large, either clock is hard-reset, at most about
 * once per 2 seconds. It then picks the two history snapshots that straddle interpolation time and
 * the blend alpha between them.
 */
using System;

namespace Fusion {
  internal class SimulationTimeSync {
    
    // PUBLIC
    public double SimulationOffset       => _simOffsetAvg;
    public double SimulationTargetOffset => _simTargetOffset;
    
    public double InterpTime        => _interpTime;
    public double InterpTimeScale   => _interpSpeed;
    public double InterpOffset      => _interpOffset.Avg;
    public double InterpTargetOffset => _interpTargetOffset;
    /// <summary>
    /// Rewritten by UpdateInterpolationState on every Update that gets past its early return.
    /// </summary>
    public Tick InterpFrom => _from;
    public Tick InterpTo   => _to;
    public float InterpAlpha => _alpha;
    
    // PRIVATE
    
    double _interpTime;      // The actual interpolation time.
    double _interpSpeed = 1; // How fast the interpolation time is advancing. Should be 1 at all times, unless we are adjusting it.
    /// <summary>
    /// Seconds that interpolation time should trail the estimated current server time.
    /// </summary>
    double _interpTargetOffset;
    /// <summary>
    /// Measured interpolation offsets, sampled at most once per client tick delta.
    /// </summary>
    TimeSeries _interpOffset;
    /// <summary>
    /// Gates sampling for both RTT and the interpolation offset; it is restarted only in
    /// UpdateInterpolationSpeed.
    /// </summary>
    Timer _sampleDeltaTimer;
    
    TimeSeries _rtt;
    /// <summary>
    /// Seconds between consecutive state arrivals; its deviation drives the interpolation target.
    /// </summary>
    TimeSeries _stateRecvDelta;
    /// <summary>
    /// Runs from the latest state arrival; its elapsed time extends LatestServerTime to an estimate
    /// of the current server time. Update also treats a stopped timer as "no state received yet".
    /// </summary>
    Timer _stateRecvDeltaTimer;
    Tick _from;
    Tick _to;
    float _alpha;
    
    /// <summary>
    /// While running, further hard resets of that clock are suppressed; each is cleared after 2
    /// seconds.
    /// </summary>
    Timer _simResetTimer;
    Timer _interpResetTimer;
    
    PID _simPID;
    PID _interpPID;

    /// <summary>
    /// These multipliers are computed once from the configured loss thresholds and scale measured
    /// deviations into extra target offset.
    /// </summary>
    readonly double _packetRecvDevMultiplier;
    readonly double _stateRecvDevMultiplier;
    
    /// <summary>
    /// Holds one entry per client tick: the offset change applied during that tick by a hard reset
    /// or by PID speed changes. It is sized to the client tick rate.
    /// </summary>
    RingBuffer<(Tick, double)> _prevAdjust;
    Tick _prevAdjustTick;
    /// <summary>
    /// Sum of adjustments not yet reflected in the server-reported offset; it is added to
    /// _simOffsetAvg to project the current offset.
    /// </summary>
    double _totalAdjust;

    readonly Simulation _sim;
    readonly SimulationRuntimeConfig _simRuntimeConfig;
    readonly TimeSyncConfiguration _syncConfig;
    
    double _simTargetOffset;
    double _simOffsetAvg;
    double _simOffsetDev;
    double _packetRecvDeltaAvg;
    double _packetRecvDeltaDev;
    
    /// <summary>
    /// With ServerSend 30 and SampleWindowSeconds 2.5 each series holds 75 samples; a window of 20
    /// is clamped to 10, and ServerSend 2 is treated as 5.
    /// </summary>
    public SimulationTimeSync(Simulation sim, TimeSyncConfiguration syncConfig) {
      Assert.Check(sim.HasRuntimeConfig, "SimulationRuntimeConfig does not exist.");
      _sim = sim;
      _simRuntimeConfig = _sim.RuntimeConfig;
      _syncConfig = syncConfig;
      
      double sampleWindowSeconds = Maths.Clamp(_syncConfig.SampleWindowSeconds, 1, 10);
      int serverSendInSeconds = Math.Max(_simRuntimeConfig.TickRate.ServerSend, 5);
      int sampleWindowTicks = Maths.FloorToInt(serverSendInSeconds * sampleWindowSeconds);
      
      _interpOffset     = new TimeSeries(sampleWindowTicks);
      _stateRecvDelta   = new TimeSeries(sampleWindowTicks);
      _rtt              = new TimeSeries(sampleWindowTicks);

      Assert.Check(_simRuntimeConfig.TickRate.Client > 0, $"Client tick rate ({_simRuntimeConfig.TickRate.Client}) is not positive.");
      // The capacity must be positive, which the preceding check asserts.
      _prevAdjust       = new RingBuffer<(Tick, double)>(_simRuntimeConfig.TickRate.Client);

      _packetRecvDevMultiplier = TimeSeries.InverseCdfNormal(1.0 - _syncConfig.InputLossThreshold);
      _stateRecvDevMultiplier = TimeSeries.InverseCdfNormal(1.0 - _syncConfig.SnapLossThreshold);
      
      // The initial targets are one send interval plus a configured extra fraction of it;
      // ClientSendDelta 1/60 with extra 0.2 gives 0.02 s.
      _simTargetOffset = (1.0 + _syncConfig.ExtraSimulationOffset) * _simRuntimeConfig.TickRate.ClientSendDelta;
      _interpTargetOffset = (1.0 + _syncConfig.ExtraInterpolationOffset) * _simRuntimeConfig.TickRate.ServerSendDelta;

      // The acceleration window is band × ClientSendDelta / max adjust; band 0.5, delta 1/60 and
      // max 0.05 give about 0.167 s, so the PID receives 6 and bounds ±0.05. The interpolation
      // window also uses ClientSendDelta.
      double simAccelerationWindowSeconds = (syncConfig.SimAccelPropBand * _simRuntimeConfig.TickRate.ClientSendDelta / _syncConfig.MaxSimSpeedAdjust);
      double interpAccelerationWindowSeconds = (syncConfig.InterpAccelPropBand * _simRuntimeConfig.TickRate.ClientSendDelta / _syncConfig.MaxInterpSpeedAdjust);
      _simPID = new PID(1 / simAccelerationWindowSeconds, -_syncConfig.MaxSimSpeedAdjust, _syncConfig.MaxSimSpeedAdjust);
      _interpPID = new PID(1 / interpAccelerationWindowSeconds, -_syncConfig.MaxInterpSpeedAdjust, _syncConfig.MaxInterpSpeedAdjust);

      _interpSpeed = 1;
    }

    /// <summary>
    /// Each call moves every value halfway toward the new report; a stored 0.10 with a report of
    /// 0.06 becomes 0.08. From zero, the first report lands at half its value.
    /// </summary>
    public void ReadOffsetFeedback(double simOffsetAvg, double simOffsetDev, double packetRecvDeltaAvg, double packetRecvDeltaDev) {
      double weight = 0.5;
      _simOffsetAvg       = (1 - weight) * _simOffsetAvg       + weight * simOffsetAvg;
      _simOffsetDev       = (1 - weight) * _simOffsetDev       + weight * simOffsetDev;
      _packetRecvDeltaAvg = (1 - weight) * _packetRecvDeltaAvg + weight * packetRecvDeltaAvg;
      _packetRecvDeltaDev = (1 - weight) * _packetRecvDeltaDev + weight * packetRecvDeltaDev;
    }

    public void UpdateTargetOffsets(Simulation.Client client) {
      // Called when a new packet comes in. We use the information on what time packets are arriving at, combined
      // with information on what server time they were tagged with, to compute the packet delta and deviation, as
      // well as the state delta and deviation. We use the deltas and deviations to determine the target offsets.
      
      if (_stateRecvDeltaTimer.IsRunning) {
        // Update samples.
        double elapsed = _stateRecvDeltaTimer.ElapsedInSeconds;
        // This is the interval since the previous state arrival; the timer is restarted so the
        // next interval starts now.
        _stateRecvDelta.Add(elapsed);
        _stateRecvDeltaTimer.Restart();
        
        // We will need these for debug drawing or logging.
        EngineProfiler.InputRecvDelta((float)_packetRecvDeltaAvg);
        client._stats.InputReceiveDelta.Add(_packetRecvDeltaAvg, true);
        
        EngineProfiler.InputRecvDeltaDeviation((float)_packetRecvDeltaDev);
        client._stats.InputReceiveDeltaDeviation.Add(_packetRecvDeltaDev, true);
        
        EngineProfiler.StateRecvDelta((float)_stateRecvDelta.Avg);
        client._stats.StateReceiveDelta.Add(_stateRecvDelta.Avg, true);
        
        EngineProfiler.StateRecvDeltaDeviation((float)_stateRecvDelta.Dev);
        client._stats.StateReceiveDeltaDeviation.Add(_stateRecvDelta.Dev, true);
        
        // Update target offsets.
        
        _simTargetOffset = _packetRecvDeltaDev * _packetRecvDevMultiplier;
        _simTargetOffset +=  _syncConfig.ExtraSimulationOffset * _simRuntimeConfig.TickRate.ClientSendDelta;
        
        // The interpolation target is the state-arrival deviation scaled by its multiplier plus (1
        // + extra) × ServerSendDelta; dev 0.005, multiplier 2, extra 0.2 and delta 1/30 give 0.05
        // s.
        _interpTargetOffset   = _stateRecvDelta.Dev * _stateRecvDevMultiplier;
        _interpTargetOffset +=  (1.0 + _syncConfig.ExtraInterpolationOffset) * _simRuntimeConfig.TickRate.ServerSendDelta;
        
        client._stats.SimulationTimeOffsetTarget.Add(_simTargetOffset, true);
        client._stats.InterpolationOffsetTarget.Add(_interpTargetOffset, true);
      }
      else {
        // The first arrival seeds the interval series with the nominal send interval so its
        // average is defined, starts the arrival timer and snaps both clocks.
        _stateRecvDelta.Add(_simRuntimeConfig.TickRate.ServerSendDelta);
        _stateRecvDeltaTimer = Timer.StartNew();
        
        ResetSimulationOffset(client);
        ResetInterpolationOffset(client);
      }
    }
    
    internal void Reset(Simulation.Client client) {
      // A seed RTT in seconds, so _rtt.Avg has a value before the first real sample.
      double initialRttGuess = 0.15;
      _rtt.Clear();
      _rtt.Add(initialRttGuess);
      
      _sampleDeltaTimer.Restart();
      
      _stateRecvDelta.Clear();
      _stateRecvDeltaTimer.Restart();
      
      // Restarting these blocks hard resets for the next 2 seconds after this forced reset.
      _simResetTimer.Restart();
      _interpResetTimer.Restart();

      // Unlike the constructor, only the extra fraction is used here, with no full send interval
      // added.
      _simTargetOffset = _syncConfig.ExtraSimulationOffset * _simRuntimeConfig.TickRate.ClientSendDelta; 
      _interpTargetOffset = (1.0 + _syncConfig.ExtraInterpolationOffset) * _simRuntimeConfig.TickRate.ServerSendDelta; 
      
      ResetSimulationOffset(client);
      ResetInterpolationOffset(client);
    }

    internal void ResetSimulationOffset(Simulation.Client client) {
      // Current lead over the latest server time, counting ticks still queued and the leftover
      // remainder. Time 10.5, server 10.4, 2 pending at 1/60 and remainder 0.005 give about 0.138
      // s.
      var prevSimulationOffset = client.Time - client.LatestServerTime + client._accumulator.Pending * client.TickDeltaDouble + client._accumulator.Remainder;
      // Desired lead: time since the last state plus average RTT plus target; 0.01 + 0.1 + 0.02 =
      // 0.13 s.
      var targetSimulationOffset = _stateRecvDeltaTimer.ElapsedInSeconds + _rtt.Avg + _simTargetOffset;

      client.ResetClientSimulationState();
      // A fresh accumulator is loaded with the whole desired lead, so that many ticks are queued
      // to simulate.
      client._accumulator = TickAccumulator.StartNew();
      client._accumulator.AddTime(targetSimulationOffset, client.TickDeltaDouble);
      Log.Debug(client, $"{client._accumulator.Pending} ticks queued for simulation.");
      
      _simPID.Reset();
      
      // The jump, here 0.13 − 0.138 ≈ −0.008 s, is logged under the current tick so
      // UpdateSimulationSpeed counts it until server feedback reflects it.
      var adjust = targetSimulationOffset - prevSimulationOffset;
      _prevAdjust.Clear();
      _prevAdjust.PushBack((client.Tick, adjust));
      _prevAdjustTick = client.Tick;
      _totalAdjust = adjust;
    }

    internal void ResetInterpolationOffset(Simulation.Client client) {
      Log.Debug(client, "Reset interpolation delay.");
      
      _interpSpeed = 1;
      // Places interpolation time exactly the target offset behind the estimated current server
      // time.
      _interpTime =  client.LatestServerTime + _stateRecvDeltaTimer.ElapsedInSeconds - _interpTargetOffset;
      _interpPID.Reset();
      _interpOffset.Clear();
    }

    public bool Update(Simulation.Client client, Simulation.History history, double dt) {
      // This function is called every frame. We adjust interpolation and simulation times here.
      
      // If we haven't received any server packets yet, there's nothing to do.
      if (history.Latest.Tick <= 0 || !_stateRecvDeltaTimer.IsRunning) {
        return false;
      }

      // Interpolation proceeds in real world time, so increment real world seconds.
      _interpTime += dt * _interpSpeed;
      
      // Order matters: interpolation time has already advanced, the speed updates measure the new
      // errors, and snapshot selection uses the final time.
      SampleRtt(client);
      UpdateSimulationSpeed(client, dt);
      UpdateInterpolationSpeed(client, dt);
      UpdateInterpolationState(history);
      return true;
    }

    void SampleRtt(Simulation.Client client) {
      // The timer is restarted only in UpdateInterpolationSpeed later in the same Update, so RTT
      // and interpolation offset are sampled on the same frames.
      if (_sampleDeltaTimer.IsRunning) {
        if (_sampleDeltaTimer.ElapsedInSeconds > client.TickDeltaDouble) {
          _rtt.Add(client.RttToServer);
        }

        return;
      }
      
      // The first sample is always captured.
      _rtt.Add(client.RttToServer);
    }

    void UpdateSimulationSpeed(Simulation.Client client, double dt) {
      if (client.Tick != _prevAdjustTick) {
        // We got to a new tick exactly the total adjustment should be the same we started with + the adjustment we did for the current tick.
        // Because slightly too late is way better than slightly too early, we don't take the adjustment from the previous tick into account
        // since that would mean that we acceleration until the end of the previous tick and then immediately deaccelearate and reverse acceleration... not ideal!
        _totalAdjust = 0;
        // Only adjustments made at or after the latest server tick count as unseen by the server.
        // Entries (100, 0.002), (101, 0.001), (102, 0) with LatestServerTick 101 total 0.001.
        foreach (var (tick, adjust) in _prevAdjust) {
          if (tick >= client.LatestServerTick)
            _totalAdjust += adjust;
        }
        
        // Opens a zero entry for the new tick that PID adjustments below accumulate into.
        _prevAdjust.PushBack((client.Tick, 0));
        _prevAdjustTick = client.Tick;
      }

      // Projected current offset: the server-reported average plus adjustments the server has not
      // yet seen.
      var newAdjustedSimOffsetAvg = _simOffsetAvg + _totalAdjust;
      // Accumulate snap adjustments to the simulation offset.
      
      var simTime = Math.Abs(1 - newAdjustedSimOffsetAvg / _simTargetOffset);
      // The relative error is compared with a threshold clamped to [0.1/target, 1/target]. For
      // target 0.02 that is 5 to 50, meaning an absolute error between 0.1 s and 1 s.
      var resetThreshold = _syncConfig.SimResetThreshold;
      resetThreshold = Math.Max(resetThreshold, Math.Abs(0.1 / _simTargetOffset));
      resetThreshold = Math.Min(resetThreshold, Math.Abs(1.0 / _simTargetOffset));

      // Clearing the timer after 2 seconds re-enables hard resets, limiting them to roughly one
      // per 2 seconds.
      if (_simResetTimer.IsRunning && _simResetTimer.ElapsedInSeconds > 2.0) {
        _simResetTimer.Reset();
      }

      // A negative projection means the client is behind the server, which always triggers a reset
      // if one is allowed.
      if (simTime > resetThreshold || newAdjustedSimOffsetAvg < 0) {
        if (!_simResetTimer.IsRunning) {
          ResetSimulationOffset(client);
          _simResetTimer.Start();
        }
      }

      // Outside the dead band the PID sets TimeScale = 1 + output; within it the simulation runs
      // at normal speed.
      if (simTime > _syncConfig.SimAdjustThreshold) {
        _simPID.Update(newAdjustedSimOffsetAvg, _simTargetOffset, dt);
        client._accumulator.TimeScale = (1.0 + _simPID.Output());
        
        // Running faster shifts the offset by output × dt, so 0.05 × 0.016 adds 0.0008 s to the
        // current tick's entry and to the running total.
        var adjust = _simPID.Output() * dt;
        // The newest entry is popped and pushed back with the added adjustment, which effectively
        // rewrites it.
        var back = _prevAdjust.PopBack();
        _prevAdjust.PushBack((back.Item1, back.Item2 + adjust));
        _totalAdjust += adjust;
      }
      else {
        client._accumulator.TimeScale = 1;
      }
      
      EngineProfiler.SimulationOffset((float)_simOffsetAvg);
      _sim._stats.SimulationTimeOffset.Add(_simOffsetAvg, true);
      
      EngineProfiler.SimulationOffsetDeviation((float)_simOffsetDev);
      _sim._stats.SimulationTimeOffsetDeviation.Add(_simOffsetDev, true);
      
      EngineProfiler.SimulationSpeed((float)client._accumulator.TimeScale);
      _sim._stats.SimulationSpeed.Add(client._accumulator.TimeScale, true);
    }

    void UpdateInterpolationSpeed(Simulation.Client client, double dt) {
      // Actual lag behind the estimated server time; 10.0 + 0.02 − 9.97 gives 0.05 s.
      var interpOffset  = client.LatestServerTime + _stateRecvDeltaTimer.ElapsedInSeconds - _interpTime;
      // Compare actual offset vs. target offset.
      double interpTime = Math.Abs(1 - interpOffset / _interpTargetOffset);
      var resetThreshold = _syncConfig.InterpResetThreshold;
      resetThreshold = Math.Max(resetThreshold, Math.Abs(0.1 / _interpTargetOffset));
      resetThreshold = Math.Min(resetThreshold, Math.Abs(1.0 / _interpTargetOffset));

      // Same 2-second limit on hard resets as the simulation side; a negative offset below means
      // interpolation has run past the server estimate.
      if (_interpResetTimer.IsRunning && _interpResetTimer.ElapsedInSeconds > 2.0) {
        _interpResetTimer.Reset();
      }
      
      if (interpTime > resetThreshold || interpOffset < 0) {
        if (!_interpResetTimer.IsRunning) {
          ResetInterpolationOffset(client);
          _interpResetTimer.Start();
        }
      }

      // Adjust interpolation speed if needed.
      if (interpTime > _syncConfig.InterpAdjustThreshold) {
        _interpPID.Update(interpOffset, _interpTargetOffset, dt);
        // The output is subtracted, unlike the simulation's 1 + output, because raising
        // interpolation speed shrinks this offset while raising simulation speed grows that one.
        _interpSpeed = (1.0 - _interpPID.Output());
      }
      else {
        _interpSpeed = 1.0;
      }

      // Update samples.
      if (_sampleDeltaTimer.IsRunning) {
        if (_sampleDeltaTimer.ElapsedInSeconds > client.TickDeltaDouble) {
          _interpOffset.Add(interpOffset);
          _sampleDeltaTimer.Restart();
        }
      }
      else {
        _interpOffset.Add(interpOffset);
        _sampleDeltaTimer = Timer.StartNew();
      }
      
      EngineProfiler.InterpolationOffset((float)_interpOffset.Avg);
      _sim._stats.InterpolationOffset.Add(_interpOffset.Avg, true);
      
      EngineProfiler.InterpolationOffsetDeviation((float)_interpOffset.Dev);
      _sim._stats.InterpolationOffsetDeviation.Add(_interpOffset.Dev, true);
      
      EngineProfiler.InterpolationSpeed((float)_interpSpeed);
      _sim._stats.InterpolationSpeed.Add(_interpSpeed, true);
    }

    /// <summary>
    /// Outputs are cleared first, so if no pair matches, for example when the history is empty,
    /// from and to stay default with alpha 0.
    /// </summary>
    void UpdateInterpolationState(Simulation.History history) {
      _to   = default;
      _from = default;
      _alpha = 0;
      
      // We iterate over all pairs of state snapshots, checking to see if they are straddling interpolation time.
      // As soon as we find a pair of packets / server times that straddle interpolation time, we stop.

      if (_interpTime <= history.Oldest?.Time) {
        // Before the oldest snapshot, interpolation clamps to it; a null Oldest makes the lifted
        // comparison false, so this branch is skipped.
        _from = history.Oldest.Tick;
        _to   = history.Oldest.Tick;
        _alpha = 0;
      }
      else if (_interpTime >= history.Latest?.Time) {
        _from = history.Latest.Tick;
        _to   = history.Latest.Tick;
        _alpha = 0;
      }
      else {
        for (var oldest = history.Oldest; oldest?.Next is Simulation.History.Entry latest; oldest = oldest.Next) {
          if (oldest.Time <= _interpTime && _interpTime < latest.Time) {
            _from = oldest.Tick;
            _to   = latest.Tick;
            // Alpha is the fraction of the gap covered: times 10.0 and 10.0333 with interpolation
            // at 10.02 give about 0.6.
            _alpha = (float)Maths.Clamp01((_interpTime - oldest.Time) / (latest.Time - oldest.Time));
            break;
          }
        }
      }
    }
  }
}
