/*
 * Tests the SDBackup widget's button images and its backup of a recording range from a
 * CameraStandIn. Backup makes a fresh save folder and camera and starts the widget with the mega
 * mode flag. It then defines the page function GetSelectedTime so the widget reads a range
 * starting at From, clicks the button, and waits for the alert and the save dialog. The range
 * tests check the saved file's layout. In normal mode that is a 232-byte header holding the total
 * length at offset 228, followed by one 4096-byte record per second. In mega mode it is a RIFF
 * file with a 2048-byte header, a movi list and an 8-byte chunk header per record.
 */
using System;
using System.IO;
using System.Text;
using Camera;
using Silverlight;
using Xunit;

namespace Tests.SDBackup
{
    [Collection("Host")]
    public class SDBackupTests
    {
        /// <summary>
        /// Year, month, day, hour, minute and second of the range's start, in the order GetTime
        /// takes them.
        /// </summary>
        const string From = "2026 1 2 3 4 5";

        // Starts the camera and the widget in a page on it, chooses the range (from From, the given seconds long),
        // clicks the button and waits for the alert; returns it, with the saved file's bytes (null if none).
        static string Backup(bool mega, int seconds, out byte[] saved, out HostSession session)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            HostHooks.SaveFolder = dir;
            using (CameraStandIn camera = new CameraStandIn(new CameraOptions { HttpPort = 0, Mega = mega }, line => { }))
            {
                camera.Start();
                // The session goes back to the caller through out and outlives the camera disposed
                // below, so callers dispose it themselves.
                session = new HostSession("SDBackup", "http://127.0.0.1:" + camera.HttpPort + "/", "culture=en-US", "isMEGAMODE=" + (mega ? "true" : "false"));
                // The end time is the start with the seconds added to its seconds field: 30 gives
                // 2026 1 2 3 4 35.
                session.Run("function GetSelectedTime call SDBackupControl.GetTime " + From + " 2026 1 2 3 4 " + (5 + seconds), "click SDBackupNormal");
                string alert = session.WaitFor("Alert:");
                string path = session.WaitFor("SaveFileDialog: ").Substring("SaveFileDialog: ".Length);
                // When the save fails no file is written, so saved is null. The bytes are read
                // here because the folder is deleted right after.
                saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
                Directory.Delete(dir, true);
                return alert;
            }
        }

        [Fact]
        public void DisableAndEnableButtonSwapTheImages()
        {
            using (HostSession s = new HostSession("SDBackup", "http://127.0.0.1/", "culture=en-US"))
            {
                s.Run("call SDBackupControl.DisableButton");
                Assert.Contains("Visibility=Visible", s.Run("show SDBackupDim")[0]);
                Assert.Contains("Visibility=Collapsed", s.Run("show SDBackupNormal")[0]);
                Assert.Contains("Visibility=Collapsed", s.Run("show SDBackupClick")[0]);
                s.Run("call SDBackupControl.EnableButton");
                Assert.Contains("Visibility=Collapsed", s.Run("show SDBackupDim")[0]);
                Assert.Contains("Visibility=Visible", s.Run("show SDBackupNormal")[0]);
                Assert.Contains("Visibility=Visible", s.Run("show SDBackupClick")[0]);
            }
        }

        [Fact]
        public void ClickSavesTheRecordingOfTheRangeHeaderFirst()
        {
            HostSession s;
            byte[] stx;
            Assert.Equal("Alert: File save was successfully done!", Backup(false, 30, out stx, out s));
            using (s)
            {
                // 30 seconds give 30 records of 4096 bytes after the 232-byte header: 122880 + 232
                // = 123112 bytes.
                Assert.Equal(232 + 30 * 4096, stx.Length);
                Assert.Equal(stx.Length, BitConverter.ToInt32(stx, 228));
                Assert.StartsWith("STX 2026-01-02T03:04:05 2026-01-02T03:04:35", Encoding.ASCII.GetString(stx, 0, 64));
                Assert.Equal("2026-01-02T03:04:05", Encoding.ASCII.GetString(stx, 232, 19));
                // The last record starts 4096 bytes from the end and is stamped 03:04:34, one
                // second before the range's end, so the end second itself is not saved.
                Assert.Equal("2026-01-02T03:04:34", Encoding.ASCII.GetString(stx, stx.Length - 4096, 19));
                Assert.Contains("Visibility=Visible", s.Run("show SDBackupNormal")[0]);
            }
        }

        [Fact]
        public void MegaModeSavesTheAviHeaderFirst()
        {
            HostSession s;
            byte[] avi;
            Assert.Equal("Alert: File save was successfully done!", Backup(true, 20, out avi, out s));
            using (s)
            {
                // 20 records, each an 8-byte chunk header plus 4096 bytes, follow the 2048-byte
                // header and the 12-byte movi list header: 2048 + 12 + 20 × 4104 = 84140 bytes.
                Assert.Equal(2048 + 12 + 20 * (8 + 4096), avi.Length);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                // The RIFF size field counts everything after the file's first 8 bytes.
                Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
                Assert.Equal("movi", Encoding.ASCII.GetString(avi, 2048 + 8, 4));
                // 20 seconds from 03:04:05 end with the record stamped 03:04:24.
                Assert.Equal("2026-01-02T03:04:24", Encoding.ASCII.GetString(avi, avi.Length - 4096, 19));
            }
        }

        [Fact]
        public void AnAnswerTooShortForTheHeaderFailsAndRestoresTheButton()
        {
            HostSession s;
            byte[] saved;
            // Zero seconds make the start and end equal. The answer is then too short to hold the
            // header, so the save fails.
            Assert.Equal("Alert: Failed to save the file", Backup(false, 0, out saved, out s));
            using (s)
            {
                Assert.Null(saved);
                Assert.Contains("Visibility=Visible Opacity=1", s.Run("show SDBackupNormal")[0]);
                Assert.Contains("Visibility=Collapsed", s.Run("show SDBackupDim")[0]);
                // Disabling and then enabling after the failure checks that the button still
                // responds normally to both calls.
                s.Run("call SDBackupControl.DisableButton", "call SDBackupControl.EnableButton");
                Assert.Contains("Visibility=Collapsed", s.Run("show SDBackupDim")[0]);
            }
        }
    }
}
