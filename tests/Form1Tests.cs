/*
 * Drives Form1 in-process and checks the window title, icon and empty count label once it opens.
 * It converts dropped files and folders by invoking the private drop handler through reflection.
 * It also checks settings.config next to the executable: after a fresh start it must hold the
 * desktop as folderpath, and it must keep loaded paths when written back on close.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
                // The title must be the program name, 'Ver.' and a digit.
                Assert.Matches(@"^ConvertRecordFile Ver\.\d", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal("", form.Controls["lblcCnt"].Text);
                form.Close();
            }
        }

        [Fact]
        public void DropOnLabelConvertsEveryDatAmongFilesAndFolders()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "folder", "sub"));
            // The lower-case .dat and the .DATX file are expected to stay unconverted, while .DAT
            // files in the folder and its subfolder are found.
            string[] dats = { "loose.DAT", "folder/a.DAT", "folder/sub/b.DAT", "folder/sub/c.dat", "other.DATX" };
            foreach (string dat in dats)
            {
                // A header alone: 16 x 16 at 10 fps, 8000 Hz mono 16-bit, no blocks.
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, dat))))
                {
                    w.Write(16); w.Write(16); w.Write(10); w.Write(8000); w.Write((short)1); w.Write((short)16);
                }
            }
            string[] dropped = { Path.Combine(dir, "loose.DAT"), Path.Combine(dir, "folder"), Path.Combine(dir, "other.DATX") };

            using (Form1 form = new Form1())
            using (Timer closeMessage = new Timer { Interval = 200 })
            {
                form.Show();
                // If the handler opens another form modally, that form's message loop still runs
                // this Tick, which closes it so Invoke can return.
                closeMessage.Tick += (s, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form)?.Close();
                closeMessage.Start();
                // Null sender, with drop data listing one file, one folder and one .DATX file.
                typeof(Form1).GetMethod("lblMain_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null,
                    new DragEventArgs(new DataObject(DataFormats.FileDrop, dropped), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                closeMessage.Stop();
                form.Close();
            }
            // Only loose.DAT, folder/a.DAT and folder/sub/b.DAT may gain an .avi beside them.
            Assert.Equal(new[] { true, true, true, false, false }, dats.Select(dat => File.Exists(Path.Combine(dir, Path.ChangeExtension(dat, ".avi")))));
        }

        [Fact]
        public void SettingsAreReadOnLoadAndWrittenOnClose()
        {
            File.Delete(Config);
            using (Form1 form = new Form1())
            {
                form.Show();
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // With no config file, opening the form is expected to write one with the desktop
                // as folderpath.
                Assert.Contains("<folderpath>" + desktop + "</folderpath>", File.ReadAllText(Config));
                form.Close();
            }

            File.WriteAllText(Config, "<Settings><filepath>/picked/file</filepath><folderpath>/picked/folder</folderpath></Settings>");
            using (Form1 form = new Form1())
            {
                form.Show();
                // Deleted while the form is open, so the file read below can only come from
                // closing, which must write back the paths it loaded.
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
