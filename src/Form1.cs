/*
 * Runs a small window that passes DAT files one at a time to the shared AviMaker. Files come from
 * three places: picking one file, picking a folder, or dropping files and folders on the main
 * label. GetFilesMostDeep expands each folder into every matching file beneath it. During a batch
 * the inputs are disabled, the progress bar steps, and Application.DoEvents pumps messages, so the
 * window can close mid-batch; FormClosed then sets blnFormEnd, which stops the loop after the
 * current file. The remembered dialog folders are loaded from the settings file in Load and saved
 * back in FormClosed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace ConvertRecordFile
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds the last file and folder picked so the dialogs reopen there; it is read from and
        /// written to settings.config beside the program.
        /// </summary>
        private Settings appSettings = new Settings();
        /// <summary>
        /// One converter instance serves all three entry points; the constructor creates it after
        /// the controls exist.
        /// </summary>
        private AviMaker avimaker;
        private string strSettingsFileName = "settings.config";
        /// <summary>
        /// Only FormClosed sets this; the batch loops test it after each file so they stop touching
        /// the controls of a closed window.
        /// </summary>
        private bool blnFormEnd;
        private IContainer components;
        private Button button1;
        private Button button2;
        private Label lblMain;
        private ProgressBar progressBar1;
        private Label lblcCnt;

        public Form1()
        {
            InitializeComponent();
            avimaker = new AviMaker();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text += " Ver." + Application.ProductVersion;
            lblcCnt.Text = "";
            blnFormEnd = false;
            // Must run before any dialog opens, since both dialogs start in folders read here; it
            // also replaces the whole appSettings object.
            ReadSetting();

        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            blnFormEnd = true;
            // This can run while a batch is still inside DoEvents, so the saved paths are those
            // remembered before that batch.
            WriteSetting();
        }

        private void button1_Click(object sender, EventArgs e) {
            var dlg = new OpenFileDialog() {
                FileName = "*.Dat",
                InitialDirectory = appSettings.filepath,
                Filter = "DATファイル(*.DAT)|*.DAT",
                FilterIndex = 2,
                // ダイアログタイトル
                Title = "開くファイルを選択してください",
                // ダイアログボックスを閉じる前に現在のディレクトリを復元する
                RestoreDirectory = true,
                // ファイルの存在チェック
                CheckFileExists = true,
                // パスの存在チェック
                CheckPathExists = true,
            };

            // Okボタンが押されたかの判定
            if (dlg.ShowDialog() == DialogResult.OK) {
                string fileName = dlg.FileName;
                // The test is case-sensitive: only names ending exactly in .DAT pass, so a file
                // named clip.dat is ignored without any message.
                if (Path.GetExtension(fileName) == ".DAT") {
                    avimaker.Get_H264Data_AudioData(fileName);
                    MessageBox.Show("DATファイルの保存場所に、\r\n変換したAVIファイルを作成しました。", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // The folder is remembered only after the call returns, so a rejected name or
                    // a thrown error leaves the next dialog's start folder unchanged.
                    appSettings.filepath = Path.GetDirectoryName(fileName);
                }
            }
        }

        private void button2_Click(object sender, EventArgs e) {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "DATAフォルダを指定してください。";
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.SelectedPath = appSettings.folderpath;
            dlg.ShowNewFolderButton = false;

            if (dlg.ShowDialog(this) == DialogResult.OK) {
                // Searches the chosen folder and every readable subfolder; access errors are
                // skipped only for subfolders, not for the chosen folder itself.
                string[] sFilePaths = GetFilesMostDeep(dlg.SelectedPath, "*.DAT");
                if (sFilePaths.Length <= 0) {
                    MessageBox.Show("選択されたフォルダ配下に、DATファイルは存在しませんでした。", "確認",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                this.progressBar1.Visible = true;
                this.progressBar1.Minimum = 0;              //プログレスバーの最小値
                this.progressBar1.Maximum = sFilePaths.Length;     //プログレスバーの最大値
                this.progressBar1.Value = 0;                //プログレスバーの初期値
                  //アクティブを切り替え
                this.button1.Enabled = false;
                this.button2.Enabled = false;
                this.lblMain.Enabled = false;

                // cnt is the 1-based number of the file about to be processed; with three files
                // the label reads 1/3, 2/3, 3/3, and the bar reaches its Maximum of 3 as the last
                // file starts.
                int cnt = 1;
                foreach (String sFilePath in sFilePaths) {

                    lblcCnt.Text = cnt.ToString() + "/" + sFilePaths.Length.ToString() + "件　変換中";
                    this.progressBar1.Value = cnt++;

                    if (Path.GetExtension(sFilePath) == ".DAT") {
                        avimaker.Get_H264Data_AudioData(sFilePath);
                        // Lets the label, the bar and a close request be handled between files;
                        // the conversion call itself blocks the UI thread.
                        Application.DoEvents();
                    }
                    // Checked after each file, so the file in progress always finishes before the
                    // batch stops; the closed window's controls are then left alone.
                    if (blnFormEnd) { return; }

                }

                this.progressBar1.Visible = false;
                this.button1.Enabled = true;
                this.button2.Enabled = true;
                this.lblMain.Enabled = true;
                MessageBox.Show("DATファイルの保存場所に、\r\n変換したAVIファイルを作成しました。", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                lblcCnt.Text = "";
                // Saved only when the loop runs to the end; an early return on close keeps the
                // previous folder.
                appSettings.folderpath = dlg.SelectedPath;
            }

        }

        private void Form1_DragEnter(object sender, DragEventArgs e) {


        }

        private void Form1_DragDrop(object sender, DragEventArgs e) {

        }
        private void ReadSetting()
        {
            string strExePath = Application.ExecutablePath;
            string fileName = Path.GetFileName(Application.ExecutablePath);
            // Swaps the executable's file name for settings.config, so C:\Tools\app.exe becomes
            // C:\Tools\settings.config.
            string strFilePath = strExePath.Replace(fileName, strSettingsFileName);

            // On first run, a file holding the Desktop path for both values is written, so the
            // read below always has a file to load.
            if (!File.Exists(strFilePath))
            {
                appSettings.filepath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                appSettings.folderpath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                XmlSerializer serializer2 = new XmlSerializer(typeof(Settings));
                // UTF8Encoding(false) writes no byte order mark; the reader uses the same
                // encoding.
                StreamWriter sw = new StreamWriter(strFilePath, false, new UTF8Encoding(false));
                serializer2.Serialize(sw, appSettings);
                sw.Close();

            }

            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            StreamReader sr = new StreamReader(strFilePath, new UTF8Encoding(false));
            // Replaces the object built by the field initializer; the XML must have a Settings
            // root or Deserialize throws.
            appSettings = (Settings)serializer.Deserialize(sr);
            sr.Close();
        }
        private void WriteSetting()
        {
            string strExePath = Application.ExecutablePath;
            string fileName = Path.GetFileName(Application.ExecutablePath);
            string strFilePath = strExePath.Replace(fileName, strSettingsFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            // Passing false overwrites any existing file instead of appending to it.
            StreamWriter sw = new StreamWriter(strFilePath, false, new UTF8Encoding(false));
            serializer.Serialize(sw, appSettings);
            sw.Close();
        }
        /// <summary>
        /// まずstRootPathのフォルダにあるstPatternの条件で
        /// 全部のファイルを探し、次に配下のディレクトリに
        /// ファイルがあるかを再帰していく
        /// </summary>
        /// <param name="stRootPath">探すフォルダ</param>
        /// <param name="stPattern">探すパターン</param>
        private static string[] GetFilesMostDeep(string stRootPath, string stPattern)
        {
            StringCollection fillist = new StringCollection();
            // Files directly in this folder come first, then each subfolder's results in turn,
            // depth first; a root holding a.DAT with sub\b.DAT yields root\a.DAT, then
            // root\sub\b.DAT.
            foreach (string fi in Directory.GetFiles(stRootPath, stPattern))
            {
                fillist.Add(fi);
            }
            foreach (string st in Directory.GetDirectories(stRootPath))
            {
                string[] stArray = null;
                // Only UnauthorizedAccessException is absorbed, and only for subfolders; the same
                // error on stRootPath at the outermost call reaches the caller.
                try
                {
                    stArray = GetFilesMostDeep(st, stPattern);
                }
                catch (UnauthorizedAccessException)
                {
                    // A subfolder the user may not read is skipped.
                }
                if (stArray != null)
                {
                    fillist.AddRange(stArray);
                }
            }
            // The StringCollection is copied into a plain array for the callers; a tree with no
            // matches gives a zero-length array, never null.
            string[] stRet = new string[fillist.Count];
            fillist.CopyTo(stRet, 0);
            return stRet;
        }

        private void lblMain_DragDrop(object sender, DragEventArgs e) {
            // FileDrop data is an array of full paths and may mix folders and files.
            string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop);
            ArrayList list = new ArrayList();
            foreach (string filename in fileList) {
                //フォルダ内の検索
                if (Directory.Exists(filename)) {
                    string[] sFilePaths = GetFilesMostDeep(filename, "*.DAT");
                    foreach (String sFilePath in sFilePaths) {
                        // GetFiles matches *.DAT without regard to case, so this exact check again
                        // keeps only upper-case .DAT names.
                        if (Path.GetExtension(sFilePath) == ".DAT") {
                            list.Add(sFilePath);
                        }
                    }
                    //ファイルの場合 
                } else { 
                    if (Path.GetExtension(filename) == ".DAT") {
                        list.Add(filename);
                    }
                }
            }

            // No control has been disabled yet, so returning here leaves the window usable.
            if (list.Count <= 0) {
                MessageBox.Show("DATファイルは存在しませんでした。", "確認",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            this.progressBar1.Visible = true;
            this.progressBar1.Minimum = 0;              //プログレスバーの最小値
            this.progressBar1.Maximum = list.Count;     //プログレスバーの最大値
            this.progressBar1.Value = 0;                //プログレスバーの初期値
               //アクティブを切り替え
            this.button1.Enabled = false;
            this.button2.Enabled = false;
            this.lblMain.Enabled = false;
         
            for (int i = 0; i < list.Count; i++) {
                // Value is set before the call, so the bar shows the file being processed rather
                // than the files already done.
                this.progressBar1.Value = i + 1;
                lblcCnt.Text = this.progressBar1.Value.ToString() + "/" + list.Count.ToString() + "件　変換中";
                string fileName = (string)list[i];
                //拡張子が.datの場合のみ実施
                if (Path.GetExtension(fileName) == ".DAT") {
                    avimaker.Get_H264Data_AudioData(fileName);
                    Application.DoEvents();
                }
                if (blnFormEnd) { return; }

            }

            // Unlike the folder button, a drop does not update any remembered path.
            this.progressBar1.Visible = false;
            this.button1.Enabled = true;
            this.button2.Enabled = true;
            this.lblMain.Enabled = true;
            MessageBox.Show("DATファイルの保存場所に、\r\n変換したAVIファイルを作成しました。", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            lblcCnt.Text = "";
           
        }

        private void lblMain_DragEnter(object sender, DragEventArgs e) {
            // Only file-list drags get the copy cursor; anything else gets None, and DragDrop is
            // not raised for it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effect = DragDropEffects.Copy;
            } else {
                e.Effect = DragDropEffects.None;
            }
        }

    }
    /// <summary>
    /// Read and written with XmlSerializer, so it needs this public parameterless constructor and
    /// public read-write properties; the element names follow the lower-case property names.
    /// </summary>
    public class Settings
    {
        private string _FilePath;
        private string _FolderPath;

        public string filepath
        {
            get { return _FilePath; }

            set { _FilePath = value; }
        }
        public string folderpath
        {
            get { return _FolderPath; }

            set { _FolderPath = value; }
        }
        public Settings()
        {
            // The defaults are empty strings, not null; ReadSetting replaces them with Desktop
            // paths only when the file is missing.
            _FilePath = "";
            _FolderPath = "";
        }
    }
}
