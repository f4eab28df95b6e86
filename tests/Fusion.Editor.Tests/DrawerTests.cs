/*
 * Checks Fusion's inspector property drawers. Components are drawn through Inspector, whose output
 * is the screen as text, and inputs named after control labels are applied to the fields during
 * the next draw. Further tests call pure helpers of the drawers directly: path handling, unit
 * labels, condition checks and guid byte mangling.
 */
using Fusion;
using Fusion.Editor;
using System;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace FusionEditorTests
{
    public class DrawerTests
    {
        [Fact]
        public void ValueTypesAreDrawnFromTheFieldsAndWrittenBackAfterAnInput()
        {
            // Inspector.Add puts a component of the given type on a GameObject ready for drawing.
            var c = Inspector.Add<DrawnValues>();
            c.Ready = true;
            c.Nick = "Sabri";
            c.Level = SceneRef.FromIndex(2);
            var guid = Guid.NewGuid();
            // The explicit cast turns the Guid into the networked guid type, which the drawer
            // shows as a quoted string.
            c.Prefab = (NetworkObjectGuid)guid;

            var screen = Inspector.Draw(c);
            Assert.Contains("Ready: [x]", screen);
            Assert.Contains("Nick: \"Sabri\"", screen);
            // A SceneRef draws as a validity toggle followed by its index.
            Assert.Contains("Level: [x] 2", screen);
            Assert.Contains($"Prefab: \"{guid}\"", screen);

            var other = Guid.NewGuid();
            // "Level#1" addresses the second control on the Level row, its index field, and the
            // index is given as a long. The Nick input checks that a non-ASCII string survives the
            // round trip.
            Inspector.Draw(c, ("Ready", false), ("Nick", "😀 Kat"), ("Level#1", 5L), ("Prefab", other.ToString()));
            Assert.False((bool)c.Ready);
            Assert.Equal("😀 Kat", c.Nick.ToString());
            Assert.Equal(5, c.Level.AsIndex);
            Assert.Equal(other, (Guid)c.Prefab);

            // An unparsable guid logs an error and leaves the stored guid unchanged.
            Assert.Contains("[Error] Unable to parse not-a-guid", Inspector.Draw(c, ("Prefab", "not-a-guid")));
            Assert.Equal(other, (Guid)c.Prefab);
            // Unticking the Level toggle clears the whole raw value, not only the index.
            Inspector.Draw(c, ("Level", false));
            Assert.Equal(0UL, c.Level.RawValue);

            var crate = Inspector.Add<NetworkObject>();
            // The FusionPrefab label makes the object a Fusion prefab asset.
            AssetDatabase.AddAsset(crate.gameObject, "Assets/Prefabs/Crate.prefab", null, "FusionPrefab");
            // Dropping the prefab's GameObject on the Spawned field stores its NetworkObject
            // component.
            Inspector.Draw(c, ("Spawned", crate.gameObject));
            Assert.Same(crate, c.Spawned);
        }

        [Fact]
        public void DecoratingDrawersShowUnitsConditionsAndMessages()
        {
            var c = Inspector.Add<DrawnValues>();
            var screen = Inspector.Draw(c);
            // The unit drawer appends the unit label, here seconds.
            Assert.Contains("Delay: 0 s", screen);
            // With default values, Retries is hidden and a message is shown in its place.
            Assert.DoesNotContain("Retries", screen);
            Assert.Contains("No retries", screen);

            // Turning Advanced on and setting Retries to 11 flips both conditions: the field
            // appears and the warning replaces the empty-state message.
            c.Advanced = true;
            c.Retries = 11;
            screen = Inspector.Draw(c);
            Assert.Contains("Retries: 11", screen);
            Assert.Contains("Too many retries", screen);
            Assert.DoesNotContain("No retries", screen);
        }

        [Fact]
        public void SerializableDictionaryReportsDuplicateKeys()
        {
            var c = Inspector.Add<DrawnValues>();
            // The backing array is private, so reflection writes it directly to place a duplicate
            // key in it.
            var items = typeof(SerializableDictionary<string, int>).GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic);
            items.SetValue(c.Scores, new[]
            {
                new SerializableDictionary<string, int>.Entry { Key = "red", Value = 1 },
                new SerializableDictionary<string, int>.Entry { Key = "blue", Value = 2 },
                new SerializableDictionary<string, int>.Entry { Key = "red", Value = 3 },
            });
            // The report lists the indices of the duplicated key, 0 and 2, for the two "red"
            // entries.
            Assert.Contains("[Error] Duplicate keys for elements: 0, 2", Inspector.Draw(c));
        }

        [Fact]
        public void TickRateShowsItsFourRowsAndStoresTheChoice()
        {
            var c = Inspector.Add<DrawnValues>();
            var screen = Inspector.Draw(c);
            foreach (var row in new[] { "Client Tick Rate", "Client Send Rate", "Server Tick Rate", "Server Send Rate" })
                Assert.Contains(row, screen);
            Assert.Contains("(64)", screen);

            // The "1/2" button selects send index 1.
            Inspector.Draw(c, ("1/2", true));
            Assert.Equal(1, c.Rate.ClientSendIndex);
            Inspector.Draw(c, ("Client Tick Rate#1", 1)); // the second rate of the popup
            // Picking the second popup entry sets a client tick rate of 120.
            Assert.Equal(120, c.Rate.Client);
        }

        [Fact]
        public void ExpandableEnumShowsAToggleForEachFlag()
        {
            var c = Inspector.Add<Traced>();
            // "Channels#1" opens the enum's foldout so its flag toggles are drawn.
            Inspector.Draw(c, ("Channels#1", true));
            // Ticking Object and Time sets exactly those two flags, and Prefab stays off.
            Assert.Contains("Prefab: [ ]", Inspector.Draw(c, ("Object", true), ("Time", true)));
            Assert.Equal(TraceChannels.Object | TraceChannels.Time, c.Channels);
        }

        [Fact]
        public unsafe void FixedBufferIsEditedThroughItsSurrogate()
        {
            var c = Inspector.Add<Counted>();
            // Opening the "Counts [4]" foldout draws the buffer's elements, which are edited
            // through a surrogate.
            Inspector.Draw(c, ("Counts [4]", true));
            Assert.Contains("  Element 2: 7", Inspector.Draw(c, ("Element 2", 7)));
            // The edited value reaches the fixed buffer itself.
            Assert.Equal(7, c.Counts.Data[2]);
        }

        [Fact]
        public void AHubPageGrowsWithNewWidgetsWhoseTypeAndConditionArePickedFromTheirPopups()
        {
            foreach (var drawer in new[] { typeof(FusionEditorHubWidgetTypeDrawer), typeof(FusionEditorHubConditionDrawer) })
                drawer.GetMethod("InitializedPackageImportCallbacks", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); // [InitializeOnLoadMethod]
            var pages = ScriptableObject.CreateInstance<FusionEditorHubPageSO>();
            // Each input gets its own draw, so the controls one input reveals exist when the next
            // input is applied. The sequence adds one page and one widget, then picks popup
            // entries.
            foreach (var input in new (string, object)[] { ("Content [0]", true), ("Size", 1), ("Element 0", true), ("Elements [0]", true), ("Size@2", 1), ("Element 0@2", true), ("Widget Type", 2), ("Condition@2", 1) })
                Inspector.Draw(pages, input);
            var widget = pages.Content[0].Elements[0];
            // Popup index 2 in the widget type list is LinkButton, and index 1 in the condition
            // list is AssetMissing.
            Assert.Equal("LinkButton", widget.WidgetType.Value);
            Assert.Equal("AssetMissing", widget.Condition.Value);
        }

        [Fact]
        public void PrefabRefShowsBothItsErrorAndItsGuid() =>
            Assert.Contains("[Error] Prefab with guid " + new NetworkObjectGuid(1, 2) + " not found.\n[Info] " + new NetworkObjectGuid(1, 2), Inspector.Draw(Inspector.Add<DrawnValues>()));

        [Fact]
        public void PureHelpers()
        {
            // The folder text must occur in the path; what follows it is returned.
            Assert.True(PathUtils.TryMakeRelativeToFolder("Assets/Game/Resources/Prefabs/Player.prefab", "/Resources/", out var rest));
            Assert.Equal("Prefabs/Player.prefab", rest);
            Assert.False(PathUtils.TryMakeRelativeToFolder("Assets/Game/Player.prefab", "/Resources/", out _));
            Assert.Equal("Prefabs/Player", PathUtils.GetPathWithoutExtension(rest));
            // Backslashes become slashes, doubled separators collapse, and leading and trailing
            // separators are dropped.
            Assert.Equal("a/b/c", PathUtils.Normalize("\\a//b\\c/"));

            Assert.Equal("s", UnitAttributeDrawer.UnitToLabel(Units.Seconds));
            Assert.Equal("mag²", UnitAttributeDrawer.UnitToLabel(Units.MagnitudeSquared));
            // A value outside the enum throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => UnitAttributeDrawer.UnitToLabel((Units)999));

            var greater = new ErrorIfAttribute("x", 10L, "", CompareOperator.Greater);
            // Greater than 10 holds for 11 and fails for 10 itself.
            Assert.True(DoIfAttributeDrawer.CheckCondition(greater, 11L));
            Assert.False(DoIfAttributeDrawer.CheckCondition(greater, 10L));
            // MaskAny holds when the bitwise AND is nonzero: 4 & 6 is 4.
            Assert.True(DoIfAttributeDrawer.CheckCondition(new DrawIfAttribute("x", 4L, CompareOperator.MaskAny), 6L));
            // NonZero accepts an object reference, and a live object passes.
            Assert.True(DoIfAttributeDrawer.CheckCondition(new DrawIfAttribute("x", CompareOperator.NonZero), (object)new GameObject()));
            // Comparing a long condition with a double value throws.
            Assert.Throws<InvalidOperationException>(() => DoIfAttributeDrawer.CheckCondition(greater, 1.0));
            // Mask operators are not supported for doubles.
            Assert.Throws<NotSupportedException>(() => DoIfAttributeDrawer.CheckCondition(new DrawIfAttribute("x", 1.0, CompareOperator.MaskAny), 1.0));
        }

        [Fact]
        public unsafe void GuidManglingReversesItself()
        {
            var guid = Guid.NewGuid().ToByteArray();
            // Two 16-byte buffers on the stack, one for the mangled bytes and one for the result
            // of mangling them again.
            byte* mangled = stackalloc byte[16], back = stackalloc byte[16];
            fixed (byte* src = guid)
            {
                UnityAssetGuidAttributeDrawer.CopyAndMangleGuid(src, mangled);
                // Mangling the mangled bytes again must give back the original guid.
                UnityAssetGuidAttributeDrawer.CopyAndMangleGuid(mangled, back);
            }
            // The mangled bytes differ from the input, so the mangling is not the identity.
            Assert.False(new ReadOnlySpan<byte>(mangled, 16).SequenceEqual(guid));
            Assert.True(new ReadOnlySpan<byte>(back, 16).SequenceEqual(guid));
        }
    }
}
