/*
 * Builds a documentation zip inside a fresh project and then drives the hub's documentation widget
 * through three steps. A download from a URL that cannot be fetched must fail with a logged error.
 * An install from the zip asset must extract into the folder chosen in the dialog, skipping
 * entries that point outside it. The delete button must then remove that folder.
 */
using Fusion.Editor;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace FusionEditorTests
{
    public class DocumentationTests
    {
        [Fact]
        public void DocumentationZipInstallsIntoTheChosenFolderWithoutEntriesOutsideIt()
        {
            var log = new List<string>();
            // Collects every logged message so the download failure can be found.
            Debug.LogWritten += (type, text) => log.Add(text);
            string project = Hub.NewProject(), zip = Path.Combine(project, "Assets", "Docs.zip"), folder = Path.Combine(project, "Docs", "Fusion");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The "../outside.txt" entry would land outside the target folder if its path were
                // followed.
                foreach (var (name, text) in new[] { ("version.txt", "generated: 2025-03-04T10:00:00Z"), ("index.md", "# Docs"), ("../outside.txt", "x") })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(text);
            }
            // A meta file with a guid lets the asset database load the zip as an asset.
            File.WriteAllText(zip + ".meta", "guid: 5d0c5d0c5d0c5d0c5d0c5d0c5d0c5d0c\n");
            var widget = Hub.Widget("DocumentationDownload", "Docs");
            widget.Url = "ftp://127.0.0.1/docs.zip"; // a scheme HttpClient refuses: no host is contacted
            Hub.Open(project, ("Assets/Docs.asset", Hub.Page("Docs", widget)));
            widget.Asset = AssetDatabase.LoadMainAssetAtPath("Assets/Docs.zip");

            var screen = Hub.Draw(("  Docs", true));
            Assert.Contains("Install from package", screen);
            EditorUtility.ScriptedAnswers.Enqueue(folder);
            Hub.Draw(("Download and install the documentation from ftp://127.0.0.1/docs.zip", true));
            Assert.Contains(log, l => l.Contains("Failed to download the documentation"));

            EditorUtility.ScriptedAnswers.Enqueue(folder);
            Hub.Draw(("Install the documentation from Assets/Docs.zip", true));
            Assert.True(File.Exists(Path.Combine(folder, "index.md")));
            Assert.False(File.Exists(Path.Combine(project, "Docs", "outside.txt")));
            // The installed date shown is read from the generated timestamp in version.txt and
            // written day first.
            Assert.Contains("<b>Installed:</b></color> 04.03.2025", Hub.Draw());

            // Confirms the delete dialog.
            EditorUtility.ScriptedAnswers.Enqueue(true);
            Hub.Draw(("Delete the documentation folder", true));
            Assert.False(Directory.Exists(folder));
        }
    }
}
