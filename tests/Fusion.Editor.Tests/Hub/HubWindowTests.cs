/*
 * Exercises the hub window through the Hub helper: which page opens first and is remembered, and
 * how pages are filtered, ordered and replaced. It also covers how a popup page takes over after a
 * script reload, and how the App Id field validates, trims and saves its value. Page buttons are
 * drawn as bracketed titles, and clicking one is an input named with that title.
 */
using Fusion.Editor;
using Fusion.Photon.Realtime;
using System.IO;
using System.Linq;
using UnityEditor;
using Xunit;

namespace FusionEditorTests
{
    public class HubWindowTests
    {
        [Fact]
        public void WindowDrawsItsFirstPageAndRemembersThePageChosen()
        {
            // A project without extra pages shows only the three built-in pages.
            Hub.Open(Hub.NewProject());
            var screen = Hub.Draw();
            Assert.Contains("[  Fusion Setup]\n[  Settings]\n[  Documentation]\nSet up Fusion in this project", screen);
            Assert.Contains("<b>Welcome to Fusion</b>", screen);
            Assert.Contains("<b>Switch hub mode</b>", screen);

            Assert.Contains("Networked property icons in inspectors: [ ]", Hub.Draw(("  Settings", true)));
            // Choosing Settings stores its position in the list, 1, as the current page.
            Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("Fusion.Hub.CurrentPage"));
        }

        [Fact]
        public void AfterAReloadTheFirstPopupRequiredPageOpens()
        {
            var popup = Hub.Page("Popup", Hub.Widget("Text", "Popup text"));
            popup.IsPopupRequired = true;
            Hub.Open(Hub.NewProject(), ("Assets/Popup.asset", popup));
            FusionEditorHubWindow.CloseOpenInstance();
            // A stored page index of 2 is what would otherwise reopen.
            UnityEngine.PlayerPrefs.SetInt("Fusion.Hub.CurrentPage", 2);

            FusionEditorHubWindow.CheckPopupCondition(); // what [DidReloadScripts] runs on the next editor tick
            // The tick runs the delayed call queued by the reload check.
            UnityEditor.EditorApplication.Tick();
            // The popup page's content is drawn instead of the remembered page's.
            Assert.Contains("[  Documentation]\nPopup text", Hub.Draw());
            // The scroll position is reset to zero when the popup page opens.
            Assert.Equal("{\"x\":0,\"y\":0}", UnityEngine.PlayerPrefs.GetString("Fusion.Hub.ScrollRect"));
        }

        [Fact]
        public void PageListDropsHiddenAndEmptyPagesAndLetsAPageTakeAnothersSlot()
        {
            var cloud = Hub.Page("Cloud", Hub.Widget("Text", "Cloud text"));
            cloud.Condition = new FusionEditorHubCondition { Value = "AppIdCreated" };
            var mySetup = Hub.Page("My Setup", Hub.Widget("Text", "My setup text"));
            mySetup.OverwritePage = "Fusion Setup";
            Hub.Open(Hub.NewProject(), ("Assets/Cloud.asset", cloud), ("Assets/MySetup.asset", mySetup),
                ("Assets/Empty.asset", Hub.Page("Empty")), ("Assets/Extras.asset", Hub.Page("Extras", Hub.Widget("Text", "Extra text"))));
            // Cloud's condition is unmet, so it is absent, and Empty has no widgets, so it is
            // dropped. My Setup takes Fusion Setup's slot. Extras comes first and, as the opening
            // page, has its text drawn.
            Assert.Contains("<ProductLogo>\n[  Extras]\n[  My Setup]\n[  Settings]\n[  Documentation]\nExtra text", Hub.Draw());

            // A well-formed id satisfies Cloud's AppIdCreated condition, and clearing the cache
            // makes the list be rebuilt.
            PhotonAppSettings.Global.AppSettings.AppIdFusion = "0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0";
            FusionEditorHubWindow.ClearPagesCache();
            Assert.Contains("<ProductLogo>\n[  Cloud]\n[  Extras]\n[  My Setup]", Hub.Draw());
        }

        [Fact]
        public void AppIdFieldShowsWhetherTheIdIsValid()
        {
            Hub.Open(Hub.NewProject());
            PhotonAppSettings.Global.AppSettings.AppIdFusion = "not-an-id";
            var screen = Hub.Draw(("  Fusion Setup", true));
            // An invalid id is drawn with the missing icon and without the App Id set note.
            Assert.Contains("\"not-an-id\"\n<MissingIcon>", screen);
            Assert.DoesNotContain("App Id set", screen);

            // The field has no label, so its input is addressed by an empty name. The surrounding
            // spaces are trimmed before the id is stored.
            Hub.Draw(("", " 0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0 ")); // typed into the field
            Assert.Equal("0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0", PhotonAppSettings.Global.AppSettings.AppIdFusion);
            screen = Hub.Draw();
            Assert.Contains("\"0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0\"\n<CorrectIcon>", screen);
            Assert.Contains("<b>App Id set</b>", screen);
        }

        [Fact]
        public void AnAppIdTypedInTheHubIsSavedToTheProjectsSettingsAsset()
        {
            var project = Hub.NewProject();
            var file = Path.Combine(project, "Assets/Resources/PhotonAppSettings.asset");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{ \"m_Script\": \"PhotonAppSettings\" }");
            File.WriteAllText(file + ".meta", "guid: 2c9abc64a997453684649e913360bd44");
            Hub.Open(project);
            // With the global cleared, the settings asset written into Assets/Resources becomes
            // the global.
            PhotonAppSettings.Global = null; // the project's asset

            Hub.Draw(("", "0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0"));
            // Reopening the project and clearing the global again reads the id from the saved
            // asset, which shows the id was written to the file.
            AssetDatabase.OpenProject(project); // the next start
            PhotonAppSettings.Global = null;
            Assert.Equal("0b3c1d2e-4f50-6172-8394-a5b6c7d8e9f0", PhotonAppSettings.Global.AppSettings.AppIdFusion);
        }

        [Fact]
        public void WithoutTheSettingsAssetTheAppIdIsReadOnlyAndTheHubOpensAfterAReload()
        {
            Hub.Open(Hub.NewProject());
            PhotonAppSettings.Global = null; // the project holds none
            // Without the asset, the id is shown as an empty string marked read-only.
            Assert.Contains("<b>App Id:</b>\n\"\" (read-only)", Hub.Draw());

            FusionEditorHubWindow.CloseOpenInstance();
            // The reload check reopens the window after the tick.
            FusionEditorHubWindow.CheckPopupCondition();
            EditorApplication.Tick();
            Assert.True(EditorWindow.HasOpenInstances<FusionEditorHubWindowSdk>());
        }
    }
}
