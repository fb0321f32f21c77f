using System;
using System.IO;
using System.Windows.Forms;
using ConvertRecordFile;
using Xunit;

namespace ConvertRecordFile.Tests
{
    public class Form1Tests
    {
        private static readonly string Config = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "settings.config");

        [Fact]
        public void MainWindowOpens()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.Matches(@"^ConvertRecordFile Ver\.\d", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal("", form.Controls["lblcCnt"].Text);
                form.Close();
            }
        }

        [Fact]
        public void SettingsAreReadOnLoadAndWrittenOnClose()
        {
            File.Delete(Config);
            using (Form1 form = new Form1())
            {
                form.Show();
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                Assert.Contains("<folderpath>" + desktop + "</folderpath>", File.ReadAllText(Config));
                form.Close();
            }

            File.WriteAllText(Config, "<Settings><filepath>/picked/file</filepath><folderpath>/picked/folder</folderpath></Settings>");
            using (Form1 form = new Form1())
            {
                form.Show();
                File.Delete(Config);
                form.Close();
            }
            string written = File.ReadAllText(Config);
            Assert.Contains("<filepath>/picked/file</filepath>", written);
            Assert.Contains("<folderpath>/picked/folder</folderpath>", written);
            File.Delete(Config);
        }
    }
}
