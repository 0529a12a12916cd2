using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeOwner.Tests
{
    public class BeOwnerRegisterTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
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
            string expected = Directory.GetDirectories("/sys/block").OrderBy(d => d, StringComparer.Ordinal)
                .SelectMany(d => new[] { d + "/serial", d + "/device/serial" }.Where(File.Exists).Take(1))
                .Select(f => File.ReadAllText(f).Trim()).FirstOrDefault(s => s != "") ?? "";
            using (BeOwnerRegister dialog = new BeOwnerRegister())
            {
                Assert.Equal(expected, dialog.GetHDDSerial());
            }
        }
    }
}
