/*
 * These tests drive the registration dialog through its private fields by reflection, and stand in
 * for the licence server by starting it as a child process under mono. The child listens on a free
 * loopback port that is set as WebRequest.DefaultWebProxy, so the dialog's requests reach it
 * whatever host they name. Tests run one at a time because they share that static proxy and
 * Application.OpenForms.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeOwner.Tests
{
    public class BeOwnerRegisterTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, so
        /// GetValue throws, and a wrong T throws InvalidCastException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        // Types the key into a fresh dialog, presses Register and gives the message box's text.
        private static string Register(string key)
        {
            using (BeOwnerRegister dialog = new BeOwnerRegister())
            using (Timer timer = new Timer { Interval = 100 })
            {
                string message = null;
                // Each tick takes the first open form that has a private msgbox_text field, keeps
                // that text and closes the form. Ticks fire only while a message loop runs, and
                // the test pumps none itself, so text is caught only from a modal form shown
                // during the click.
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null)
                        {
                            message = (string)text.GetValue(form);
                            form.Close();
                            return;
                        }
                    }
                };
                dialog.Show();
                Field<TextBox>(dialog, "ktext").Text = key;
                timer.Start();
                // PerformClick runs the handler synchronously, so message is set only if such a
                // form appeared; otherwise the method returns null.
                Field<Button>(dialog, "button1").PerformClick();
                return message;
            }
        }

        // Points the dialog's requests at a free loopback port and starts the licence server's
        // stand-in there, refusing with the given letter; null starts none.
        private static Process StartServer(string refusal)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            // With null the proxy still points at the now-closed port, so the dialog's connection
            // attempt is refused.
            if (refusal == null)
            {
                return null;
            }
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.exe");
            Process server = Process.Start(new ProcessStartInfo("mono", program + " " + port + " " + refusal)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            server.StandardOutput.ReadLine();
            return server;
        }

        // Stops the stand-in and gives the queries it received.
        private static string Stop(Process server)
        {
            server.Kill();
            return server.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void DialogOpensWithItsKeyBoxButtonImageAndIcon()
        {
            using (BeOwnerRegister dialog = new BeOwnerRegister())
            {
                dialog.Show();
                Application.DoEvents();
                Assert.True(dialog.Visible);
                Assert.Equal("BeOwner Registration", dialog.Text);
                Assert.Contains(Field<TextBox>(dialog, "ktext"), dialog.Controls.Cast<Control>());
                Assert.Equal("Register", Field<Button>(dialog, "button1").Text);
                Assert.Equal(new Size(1, 1), Field<PictureBox>(dialog, "pictureBox1").Image.Size);
                Assert.Equal(new Size(16, 16), dialog.Icon.Size);
            }
        }

        [Fact]
        public void GetHDDSerialGivesTheFirstDiskSerialInSysBlock()
        {
            // The expected serial takes the directories in ordinal order, tries serial and then
            // device/serial, and keeps the first non-empty trimmed text, or "" when none exists.
            string expected = Directory.GetDirectories("/sys/block").OrderBy(d => d, StringComparer.Ordinal)
                .SelectMany(d => new[] { d + "/serial", d + "/device/serial" }.Where(File.Exists).Take(1))
                .Select(f => File.ReadAllText(f).Trim()).FirstOrDefault(s => s != "") ?? "";
            using (BeOwnerRegister dialog = new BeOwnerRegister())
            {
                Assert.Equal(expected, dialog.GetHDDSerial());
            }
        }

        [Fact]
        public void MalformedKeyIsRefusedWithoutAskingTheServer()
        {
            Process server = StartServer("k");
            string shown = Register("ABCDE FGHJK LMNPQ RSTUV WXY");
            Assert.Equal("", Stop(server));
            Assert.Equal("The key is wrong. Please check again..", shown);
        }

        [Theory]
        [InlineData("k", "The Installation key is wrong. Please check again.")]
        [InlineData("t", "This Key has been used more than 10 times. Please enter another Key.")]
        [InlineData("u", "This Key has been used on another PC. Each key is valid only for one PC. Please enter another Key.")]
        public void WellFormedKeyGetsTheServersRefusal(string refusal, string message)
        {
            Process server = StartServer(refusal);
            string shown = Register("ABCDE FGHJK LMNPQ RCTUH WXY");
            string request = Stop(server);
            Assert.Equal(message, shown);
            // The key is sent with its spaces removed, and uid starts with the machine name
            // followed by a hyphen.
            Assert.Contains("ukey=ABCDEFGHJKLMNPQRCTUHWXY&", request);
            Assert.Contains("&uid=" + Environment.MachineName + "-", request);
            Assert.Contains("&product=beowner", request);
        }

        [Fact]
        public void NoServerGivesCannotConnect()
        {
            StartServer(null);
            Assert.StartsWith("Cannot connect to server to check installation Key. ", Register("ABCDE FGHJK LMNPQ RCTUH WXY"));
        }
    }
}
