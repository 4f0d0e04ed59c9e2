/*
 * Tests the updater side. CUpdaterInfo reads the installed version from a local file below HOME
 * and the available version from the server folder. Each kind of bad version file gets its own
 * error text, and a newer updater executable is started with the server URL encrypted. Confirm and
 * the error path are checked by answering their modal message boxes from a timer. The TextCrypt
 * round trips cover strings, byte arrays and files.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class UpdaterTests : TestHome
    {
        /// <summary>
        /// The key the recorded argument is decrypted with; it has to match the one CUpdaterInfo
        /// encrypts with.
        /// </summary>
        private const string UpdaterPassword = "UPDATER_PASSWORD_PLACEHOLDER";

        private static CUpdaterInfo Versions(string installed, string available)
        {
            // The installed version comes from this local file; the available version comes from
            // server/alvitra/alvitra.xml.
            Write("Telrebex/AlviTra/AlviTra.xml", "<?xml version=\"1.0\"?>\r\n<AlviTra Installed=\"" + installed + "\"/>");
            Write("server/alvitra/alvitra.xml", "<?xml version=\"1.0\"?>\r\n<AlviTra Available=\"" + available + "\"/>");
            CUpdaterInfo updater = new CUpdaterInfo();
            Assert.True(updater.GetInstalledVersion());
            Assert.True(updater.GetAvailableVersion(Server));
            return updater;
        }

        /// <summary>Runs 'show' and answers the message box it opens with 'answer'; gives the boxes' captions.</summary>
        private static string Answer(DialogResult answer, Action show)
        {
            string captions = "";
            // The WinForms timer ticks on the UI thread while the modal box runs its message loop.
            // Setting DialogResult on each open form closes it, and its caption is collected.
            // ToList copies OpenForms first because closing a form changes that collection.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions += form.Text;
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                show();
            }
            return captions;
        }

        [Fact]
        public void UpdaterVersionsAreRead()
        {
            CUpdaterInfo updater = Versions("1.0.0.0", "1.1.0.0");
            Assert.Equal(new Version(1, 0, 0, 0), updater.Installed);
            Assert.Equal(new Version(1, 1, 0, 0), updater.Available);
        }

        [Theory]
        [InlineData(null, "File not found!", "An error occured!")]
        [InlineData("<Other {0}=\"1.0\"/>", "File structure malformed!", "File structure malformed. Please contact Telrebex support!")]
        [InlineData("<AlviTra/>", "Version information missing!", "Version information missing. Please contact Telrebex support!")]
        [InlineData("<AlviTra {0}=\"one\"/>", "Version information invalid!", "Version information invalid. Please contact Telrebex support!")]
        public void BadVersionFilesGiveTheirErrorText(string xml, string installedError, string availableError)
        {
            // For the null row nothing is written, so both reads fail with file-not-found;
            // otherwise {0} becomes the attribute each reader expects.
            if (xml != null)
            {
                Write("Telrebex/AlviTra/AlviTra.xml", string.Format(xml, "Installed"));
                Write("server/alvitra/alvitra.xml", string.Format(xml, "Available"));
            }
            CUpdaterInfo updater = new CUpdaterInfo();
            Assert.False(updater.GetInstalledVersion());
            // StartsWith allows further text after the expected message.
            Assert.StartsWith("AlviTra version file: " + installedError, updater.ErrorText);
            Assert.False(updater.GetAvailableVersion(Server));
            Assert.StartsWith("AlviTra version info: " + availableError, updater.ErrorText);
        }

        [Fact]
        public void NewerUpdaterIsStartedWithTheEncryptedServer()
        {
            string exe = Path.Combine(Home, "Telrebex", "AlviTra", "AlviTraUpdater.exe");
            string recorded = Path.Combine(Home, "Telrebex", "AlviTra", "AlviTraUpdater.args.txt");
            CUpdaterInfo updater = Versions("1.0.0.0", "1.0.0.0");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlviTraUpdater.exe"), exe);
            // The versions are equal, so UpdateUpdater returns false and does not start anything.
            Assert.False(updater.UpdateUpdater(Server));

            updater = Versions("1.0.0.0", "1.1.0.0");
            // A newer version starts the executable and returns true. The process writes its file
            // on its own, so the test polls up to 300 times at 100 ms, which is 30 seconds.
            Assert.True(updater.UpdateUpdater(Server));
            for (int i = 0; i < 300 && !File.Exists(recorded); i++)
                Thread.Sleep(100);
            // The single argument is the server URL encrypted with the updater key.
            Assert.Equal(Server, TextCrypt.Decrypt(File.ReadAllText(recorded), UpdaterPassword));
        }

        [Fact]
        public void UpdaterThatCannotStartShowsTheErrorDialog()
        {
            // No updater executable was copied into the settings folder, so starting it fails.
            CUpdaterInfo updater = Versions("1.0.0.0", "1.1.0.0");
            bool started = true;
            // The failure is shown in a box captioned Error, and the method returns false.
            Assert.Equal("Error", Answer(DialogResult.OK, () => started = updater.UpdateUpdater(Server)));
            Assert.False(started);
        }

        [Fact]
        public void ConfirmIsTrueOnYes()
        {
            bool confirmed = false;
            // Confirm's box is captioned Confirmation; Yes gives true and No gives false.
            Assert.Equal("Confirmation", Answer(DialogResult.Yes, () => confirmed = UpdaterUtils.Confirm("Update now?")));
            Assert.True(confirmed);
            Answer(DialogResult.No, () => confirmed = UpdaterUtils.Confirm("Update now?"));
            Assert.False(confirmed);
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            Assert.Equal("file:///server/", TextCrypt.Decrypt(TextCrypt.Encrypt("file:///server/", "secret"), "secret"));

            byte[] data = Encoding.UTF8.GetBytes("livery data");
            byte[] cipher = TextCrypt.Encrypt(data, "secret");
            Assert.NotEqual(data, cipher);
            Assert.Equal(data, TextCrypt.Decrypt(cipher, "secret"));
            // A wrong key may either yield different bytes or throw CryptographicException, and
            // both outcomes pass.
            try
            {
                Assert.NotEqual(data, TextCrypt.Decrypt(cipher, "other"));
            }
            catch (CryptographicException) { }

            string plain = Write("plain.txt", "aircraft.cfg contents");
            // both output files are there already, longer than what is written into them
            string crypt = Write("crypt.bin", new string('c', 100)), back = Write("back.txt", new string('b', 100));
            // The output files were longer than the new content, so an exact read-back shows they
            // are replaced rather than partly overwritten.
            TextCrypt.Encrypt(plain, crypt, "secret");
            TextCrypt.Decrypt(crypt, back, "secret");
            Assert.Equal("aircraft.cfg contents", File.ReadAllText(back));
        }
    }
}
