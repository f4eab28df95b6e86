/*
 * Exercises the engine-facing services on the shared loop: keyboard input for the two co-op
 * schemes, interact latching and text capture, and cue playback through an audio profile. Every
 * test resets the loop first. Frame ticks the input services after each step, so Current reflects
 * the keyboard state of the frame just run. Each test disposes the services it creates.
 */
using System.Collections.Generic;
using System.Linq;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Input;
using JALMENIA.Domain.Audio;
using JALMENIA.Infrastructure.Audio;
using JALMENIA.Infrastructure.Input;
using JALMENIA.Tests.Support;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace JALMENIA.Tests.Infrastructure
{
    // Runs frames on the shared stand-in engine, so it must not run beside other engine tests.
    [Collection("Engine")]
    public class EngineServicesTests
    {
        private static void Frame(params UnityInputService[] players)
        {
            EngineLoop.Step();
            foreach (var p in players) p.Tick(); // as LocalPlayerInput.Update does
        }

        [Fact]
        public void Keys_held_and_released_reach_each_keyboard_scheme_through_its_bindings()
        {
            EngineLoop.Reset();
            // Space and D drive player 1, while right shift and the up arrow drive player 2. p1
            // reads move (1,0) from D, p2 reads (0,1) from the up arrow, and each jump key sets
            // only its owner's jump.
            var p1 = new UnityInputService(PlayerInputScheme.CoopPlayer1);
            var p2 = new UnityInputService(PlayerInputScheme.CoopPlayer2);
            var kb = Keyboard.current;
            kb.SetButton("space", true);
            kb.SetButton("d", true);
            kb.SetButton("rightShift", true);
            kb.SetButton("upArrow", true);
            Frame(p1, p2);
            InputSnapshot a = p1.Current, b = p2.Current;
            Assert.True(a.JumpPressed && a.JumpHeld && b.JumpPressed && b.JumpHeld);
            Assert.Equal((1f, 0f), (a.MoveX, a.MoveZ));
            Assert.Equal((0f, 1f), (b.MoveX, b.MoveZ));

            // After p1's presses are consumed and space is released, p1 reports JumpReleased. p2
            // keeps JumpHeld because right shift is still down.
            p1.ConsumeMovementPresses();
            kb.SetButton("space", false);
            Frame(p1, p2);
            Assert.False(p1.Current.JumpHeld);
            Assert.True(p1.Current.JumpReleased);
            Assert.True(p2.Current.JumpHeld);
            p1.Dispose();
            p2.Dispose();
        }

        [Fact]
        public void Interact_press_is_consumed_once_and_text_capture_zeroes_the_snapshot()
        {
            EngineLoop.Reset();
            var input = new UnityInputService();
            Keyboard.current.SetButton("e", true);
            Frame(input);
            // E is held across two frames and InteractPressed is still true, so the press stays
            // latched until consumed.
            Frame(input);
            Assert.True(input.Current.InteractPressed);
            input.ConsumeInteractPress();
            Frame(input);
            Assert.False(input.Current.InteractPressed);

            Keyboard.current.SetButton("w", true);
            Keyboard.current.SetButton("q", true);
            Frame(input);
            // With capture on, one frame zeroes movement and the action flags even though W and Q
            // are still held.
            InputGate.TextCaptureActive = true;
            try
            {
                Frame(input);
                InputSnapshot s = input.Current;
                Assert.Equal(0f, s.MoveZ);
                Assert.False(s.Action1Pressed || s.Action1Held);
            }
            finally
            {
                InputGate.TextCaptureActive = false;
            }
            Assert.False(input.Current.Action1Pressed); // the latch was cleared, not frozen
            Assert.Equal(1f, input.Current.MoveZ);
            input.Dispose();
        }

        [Fact]
        public void A_cue_plays_its_profile_clip_clamped_and_no_profile_stays_silent()
        {
            EngineLoop.Reset();
            var clip = new AudioClip { name = "jump" };
            var profile = Serialized.Set(ScriptableObject.CreateInstance<AudioCueProfile>(), "entries",
                new[] { new AudioCueProfile.CueEntry { Cue = AudioCue.Jump, Clip = clip, Volume = 1.5f, Pitch = 1.2f } });
            var audio = new UnityAudioService(profile);
            audio.Play(AudioCue.Jump);
            audio.Play(AudioCue.Land); // not in the profile
            // All sources in the scene are searched, so a single one-shot shows the Land cue
            // played nothing.
            AudioSource[] sources = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
            var played = sources.SelectMany(s => s.playedOneShots.Select(p => (s, p))).ToList();
            Assert.Single(played);
            Assert.Equal((clip, 1f), played[0].p);
            Assert.Equal(1.2f, played[0].s.pitch);
            audio.Dispose();
            EngineLoop.Step(); // the pool host goes at the end of the frame

            var errors = new List<string>();
            // Only errors are counted; a service without a profile logs one error in total across
            // both calls.
            void Record(LogType t, string m) { if (t == LogType.Error) errors.Add(m); }
            Debug.LogWritten += Record;
            try
            {
                var silent = new UnityAudioService(null);
                silent.Play(AudioCue.Jump);
                silent.PlayLoop(AudioCue.Jump);
            }
            finally
            {
                Debug.LogWritten -= Record;
            }
            Assert.Single(errors);
            Assert.DoesNotContain(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.playedOneShots.Count > 0 || s.isPlaying);
        }
    }
}
