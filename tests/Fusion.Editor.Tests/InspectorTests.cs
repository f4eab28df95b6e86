/*
 * Checks Fusion's custom inspectors: the NetworkObject inspector before and after baking, with its
 * Is Spawnable toggle; the NetworkBehaviour warning and its button that adds a NetworkObject; the
 * prefab source that a package import fills in; and the popup behind a networked property icon.
 */
using Fusion;
using Fusion.Editor;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace FusionEditorTests
{
    public class InspectorTests
    {
        [Fact]
        public void NetworkObjectPrefabShowsItsFlagsAndTogglesIsSpawnable()
        {
            var obj = Inspector.Add<NetworkObject>();
            // A fresh NetworkObject has no version flag, so it shows the not-baked warning.
            Assert.Contains("[Warning] This object hasn't been baked yet.", Inspector.Draw(obj));

            obj.Flags = NetworkObjectFlags.V1 | NetworkObjectFlags.MasterClientObject;
            // Setting the flags and adding the object as a labeled prefab makes it a baked,
            // spawnable prefab.
            AssetDatabase.AddAsset(obj.gameObject, "Assets/Prefabs/Player.prefab", null, "FusionPrefab");
            var screen = Inspector.Draw(obj);
            Assert.Contains("Is Spawnable: [x]", screen);
            Assert.Contains("Prefab Source:", screen);
            Assert.Contains("Is Master Client Object: [x]", screen);
            Assert.Contains("Flags: V1, MasterClientObject", screen);

            Inspector.Draw(obj, ("Is Spawnable", false));
            // Unticking Is Spawnable marks the flags as ignored rather than clearing them.
            Assert.True(obj.Flags.IsIgnored());
            Assert.Contains("Is Spawnable: [ ]", Inspector.Draw(obj));
        }

        [Fact]
        public void NetworkBehaviourWithoutNetworkObjectWarnsAndOffersToAddOne()
        {
            var mover = Inspector.Add<Mover>();
            var screen = Inspector.Draw(mover);
            Assert.Contains("[Warning] This <b>NetworkBehaviour</b> requires a <b>NetworkObject</b>", screen);
            Assert.Contains("Speed: 2", screen);

            // The button adds the NetworkObject to the same GameObject, which removes the warning.
            Inspector.Draw(mover, ("Add Network Object", true));
            Assert.NotNull(mover.GetComponent<NetworkObject>());
            Assert.DoesNotContain("requires a", Inspector.Draw(mover));
        }

        [Fact]
        public void APackageImportFillsThePrefabTableTheInspectorShows()
        {
            typeof(FusionEditorHubWindow).GetMethod("InitializedPackageImportCallbacks", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); // [InitializeOnLoadMethod]
            Hub.Open(Hub.NewProject()); // the open hub handles the import
            var obj = Inspector.Add<NetworkObject>();
            AssetDatabase.AddAsset(obj.gameObject, "Assets/Resources/Crate.prefab", null, "FusionPrefab");
            // Before any import the prefab table has no entry for the object, so the source shows
            // Null.
            Assert.Contains("Prefab Source:\nNull", Inspector.Draw(obj));

            AssetDatabase.ImportPackage("Some Package");
            // After the import, the prefab under Resources is listed with a Resources source named
            // by its path.
            Assert.Contains("Prefab Source:\nResource: Crate", Inspector.Draw(obj));
        }

        [Fact]
        public void TheIconOfANetworkedPropertyOpensItsPopup()
        {
            // The setting enables the icon for this one draw and is switched off again right
            // after.
            EditorHubWidget.DrawNetworkedPropertiesIcon = true;
            var screen = Inspector.Draw(Inspector.Add<Health>(), ("", true));
            EditorHubWidget.DrawNetworkedPropertiesIcon = false;
            // Hp occupies one word at offset 0.
            Assert.Contains("== popup NetworkPropertyPopup ==\nNetworked Property: Hp\nWord Offset: 0\nWord Count: 1", screen);
        }
    }
}
