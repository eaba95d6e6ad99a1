/*
 * Tests the GetSlimPlayer plug-in as the host runs it in a page, driving it with text commands and
 * reading back what it prints. One test toggles the button's disappearing and checks both the page
 * element's style lines and the images' visibility. The other two click the button against a
 * CameraStandIn on a free HTTP port: one camera serves a folder holding the player, the other has
 * nothing to serve. The save dialog writes into HostHooks.SaveFolder, which each clicking test
 * points at a fresh temporary folder before starting the session.
 */
using System;
using System.IO;
using System.IO.Compression;
using Camera;
using Silverlight;
using Xunit;

namespace Tests.GetSlimPlayer
{
    [Collection("Host")]
    public class GetSlimPlayerTests
    {
        [Fact]
        public void DisappearButtonSizesThePageElementAndTogglesTheImages()
        {
            using (HostSession s = new HostSession("GetSlimPlayer", "http://127.0.0.1/", "culture=en-US"))
            {
                // Hiding sizes the page element to 0 by 0 pixels. Showing it again sets 40 by 33,
                // and the same sizes appear on the plug-in's LayoutRoot.
                Assert.Equal(new[] { "Style: slimplayerbtn.width = 0px", "Style: slimplayerbtn.height = 0px" }, s.Run("call GetSlimPlayerControl.DisappearButton true"));
                Assert.Contains("Visibility=Collapsed", s.Run("show btn_slim_nor")[0]);
                Assert.Contains("Width=0", s.Run("show LayoutRoot")[0]);
                Assert.Equal(new[] { "Style: slimplayerbtn.width = 40px", "Style: slimplayerbtn.height = 33px" }, s.Run("call GetSlimPlayerControl.DisappearButton false"));
                Assert.Contains("Visibility=Visible", s.Run("show btn_slim_nor")[0]);
                Assert.Contains("Visibility=Visible", s.Run("show btn_slim_cli")[0]);
                Assert.Contains("Visibility=Collapsed", s.Run("show btn_slim_dim")[0]);
                Assert.Contains("Width=40 Height=33", s.Run("show LayoutRoot")[0]);
            }
        }

        [Fact]
        public void ClickSavesTheCamerasZipWholeAndSaysSo()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "player"));
            // A fixed seed gives the same 300000 pseudo-random bytes on each run, so any change
            // made to them on the way through the camera, the zip and the save shows up in the
            // byte comparison below.
            byte[] player = new byte[300000];
            new Random(3).NextBytes(player);
            File.WriteAllBytes(Path.Combine(dir, "player", "SlimPlayer.exe"), player);
            HostHooks.SaveFolder = Path.Combine(dir, "saves");
            using (CameraStandIn camera = new CameraStandIn(new CameraOptions { HttpPort = 0, ZipDir = Path.Combine(dir, "player") }, line => { }))
            {
                camera.Start();
                using (HostSession s = new HostSession("GetSlimPlayer", "http://127.0.0.1:" + camera.HttpPort + "/", "culture=en-US"))
                {
                    s.Run("click btn_slim_nor");
                    // The message box and the save dialog are printed by the plug-in's own threads
                    // after the click returns, so the test waits for them instead of reading Run's
                    // output.
                    Assert.Equal("MessageBox: File save was successfully done!", s.WaitFor("MessageBox:"));
                    string saved = s.WaitFor("SaveFileDialog: ").Substring("SaveFileDialog: ".Length);
                    using (ZipArchive zip = ZipFile.OpenRead(saved))
                    using (MemoryStream content = new MemoryStream())
                    {
                        zip.GetEntry("SlimPlayer.exe").Open().CopyTo(content);
                        Assert.Equal(player, content.ToArray());
                    }
                    // After the save, the normal image is visible again and the dimmed one is
                    // collapsed.
                    Assert.Contains("Visibility=Visible", s.Run("show btn_slim_nor")[0]);
                    Assert.Contains("Visibility=Collapsed", s.Run("show btn_slim_dim")[0]);
                }
            }
            // The folder is deleted only after the using blocks have disposed the session and the
            // camera.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnErrorAnswerOfTheCameraFailsAndRestoresTheButton()
        {
            HostHooks.SaveFolder = Directory.CreateTempSubdirectory().FullName;
            using (CameraStandIn camera = new CameraStandIn(new CameraOptions { HttpPort = 0 }, line => { }))   // no zip: 404
            {
                camera.Start();
                using (HostSession s = new HostSession("GetSlimPlayer", "http://127.0.0.1:" + camera.HttpPort + "/", "culture=en-US"))
                {
                    s.Run("click btn_slim_nor");
                    // With nothing to serve, the failure message appears and the button comes back
                    // just as it does after a successful save.
                    Assert.Equal("MessageBox: Failed to save the file", s.WaitFor("MessageBox:"));
                    Assert.Contains("Visibility=Visible", s.Run("show btn_slim_nor")[0]);
                    Assert.Contains("Visibility=Collapsed", s.Run("show btn_slim_dim")[0]);
                }
            }
            // SaveFolder is a static hook, so at this point it still holds the folder this test
            // created.
            Directory.Delete(HostHooks.SaveFolder, true);
        }
    }
}
