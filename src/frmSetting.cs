/*
 * Provides a settings dialog where the user picks the YahooWidgetEngine.exe to use, copies a
 * Converter.exe tool into that engine's folder, and checks the tool by running it. All choices go
 * into the shared AppSet object: the engine program path, the engine folder, and IsSettingEnded,
 * which marks that a valid engine was chosen. Choosing an engine sets IsSettingEnded, installing
 * the tool requires it, and the Setting button turns it into IsSettingFileChange for the caller to
 * read after the form closes. Load copies AppSet's program path into the read-only text box, so a
 * caller that assigns AppSet must do so before the form loads.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Yahhoo_EasyTool
{
	public class frmSetting : System.Windows.Forms.Form
	{
        private System.Windows.Forms.GroupBox grpAboutEngine;
        public System.Windows.Forms.TextBox txtEnginePath;
        private System.Windows.Forms.Label lblInstallPath;
		private System.Windows.Forms.Button btnToolInstall;
		private System.Windows.Forms.Button btnToolCheck;
		private System.Windows.Forms.Button btnChooseEngine;
		private System.Windows.Forms.Button btnSetting;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Public so the caller can pass settings in and read them back after the dialog closes.
		/// </summary>
		public frmScreen.ToolSetting AppSet = new frmScreen.ToolSetting();
		/// <summary>
		/// True only when the Setting button closes the form while IsSettingEnded is true; both
		/// Cancel and Setting with no engine chosen leave it false.
		/// </summary>
		public bool IsSettingFileChange = false;
		public frmSetting()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}



		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.grpAboutEngine = new System.Windows.Forms.GroupBox();
            this.btnChooseEngine = new System.Windows.Forms.Button();
            this.btnToolCheck = new System.Windows.Forms.Button();
            this.btnToolInstall = new System.Windows.Forms.Button();
            this.lblInstallPath = new System.Windows.Forms.Label();
            this.txtEnginePath = new System.Windows.Forms.TextBox();
            this.btnSetting = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpAboutEngine.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpAboutEngine
            // 
            this.grpAboutEngine.Controls.Add(this.btnChooseEngine);
            this.grpAboutEngine.Controls.Add(this.btnToolCheck);
            this.grpAboutEngine.Controls.Add(this.btnToolInstall);
            this.grpAboutEngine.Controls.Add(this.lblInstallPath);
            this.grpAboutEngine.Controls.Add(this.txtEnginePath);
            this.grpAboutEngine.Location = new System.Drawing.Point(8, 8);
            this.grpAboutEngine.Name = "grpAboutEngine";
            this.grpAboutEngine.Size = new System.Drawing.Size(624, 104);
            this.grpAboutEngine.TabIndex = 0;
            this.grpAboutEngine.TabStop = false;
            this.grpAboutEngine.Text = "Yahhoo!Widgetエンジンに関する設定";
            // 
            // btnChooseEngine
            // 
            this.btnChooseEngine.Location = new System.Drawing.Point(584, 24);
            this.btnChooseEngine.Name = "btnChooseEngine";
            this.btnChooseEngine.Size = new System.Drawing.Size(24, 24);
            this.btnChooseEngine.TabIndex = 4;
            this.btnChooseEngine.Text = "...";
            this.btnChooseEngine.Click += new System.EventHandler(this.btnChooseEngine_Click);
            // 
            // btnToolCheck
            // 
            this.btnToolCheck.Location = new System.Drawing.Point(296, 64);
            this.btnToolCheck.Name = "btnToolCheck";
            this.btnToolCheck.Size = new System.Drawing.Size(280, 24);
            this.btnToolCheck.TabIndex = 3;
            this.btnToolCheck.Text = "Yahhoo!Widgetツールのインストールチェック";
            this.btnToolCheck.Click += new System.EventHandler(this.btnToolCheck_Click);
            // 
            // btnToolInstall
            // 
            this.btnToolInstall.Location = new System.Drawing.Point(8, 64);
            this.btnToolInstall.Name = "btnToolInstall";
            this.btnToolInstall.Size = new System.Drawing.Size(280, 24);
            this.btnToolInstall.TabIndex = 2;
            this.btnToolInstall.Text = "Yahhoo!Widgetツールのインストール";
            this.btnToolInstall.Click += new System.EventHandler(this.btnToolInstall_Click);
            // 
            // lblInstallPath
            // 
            this.lblInstallPath.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.lblInstallPath.Location = new System.Drawing.Point(24, 32);
            this.lblInstallPath.Name = "lblInstallPath";
            this.lblInstallPath.Size = new System.Drawing.Size(152, 16);
            this.lblInstallPath.TabIndex = 1;
            this.lblInstallPath.Text = "Yahhoo!Widgetエンジンのパス";
            // 
            // txtEnginePath
            // 
            this.txtEnginePath.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.txtEnginePath.Location = new System.Drawing.Point(176, 24);
            this.txtEnginePath.Name = "txtEnginePath";
            this.txtEnginePath.ReadOnly = true;
            this.txtEnginePath.Size = new System.Drawing.Size(400, 22);
            this.txtEnginePath.TabIndex = 0;
            this.txtEnginePath.Text = "";
            // 
            // btnSetting
            // 
            this.btnSetting.Location = new System.Drawing.Point(192, 120);
            this.btnSetting.Name = "btnSetting";
            this.btnSetting.Size = new System.Drawing.Size(128, 24);
            this.btnSetting.TabIndex = 1;
            this.btnSetting.Text = "設定";
            this.btnSetting.Click += new System.EventHandler(this.btnSetting_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(336, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(128, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmSetting
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(640, 150);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSetting);
            this.Controls.Add(this.grpAboutEngine);
            this.Name = "frmSetting";
            this.Text = "Yahhoo!Widget楽々ツール設定";
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.grpAboutEngine.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			IsSettingFileChange = false;
			// The caller then reads a fresh ToolSetting rather than any object it passed in.
			this.AppSet = new frmScreen.ToolSetting();
			this.Close();
		}

		private void frmSetting_Load(object sender, System.EventArgs e)
		{
			this.txtEnginePath.Text = AppSet.WidgetEngineProgPath;
		}

		private void btnToolCheck_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("インストールのチェックを行います。","Yahhoo!Widget楽々ツール");
			// Passes the engine program path; IsYahooWidgetToolExist derives the engine folder
			// from it.
			if(IsYahooWidgetToolExist(AppSet.WidgetEngineProgPath))
			{
				MessageBox.Show("インストールは正常に終了しています。","Yahhoo!Widget楽々ツール");
			}
			else
			{
				ErrorString("エラー : インストールが完了していない可能性があります。");
			}
		}

		private void ErrorString(string ErrStr)
		{
			MessageBox.Show(ErrStr,"Yahhoo!Widget楽々ツールのエラー");
		}

		/// <summary>
		/// Yahhoo!Widgetエンジンが存在するか確認する。
		/// </summary>	
		private bool IsYahooWidgetEngineFileExist(string FilePath)
		{
			bool blnNameInPath,blnIsEngineName,blnFileExist;
			int FileNamePosStart = 0;

			// The engine must match by name anywhere in the path, as the exact file name after the
			// last directory separator, and exist on disk; all three must hold.
			blnNameInPath = FilePath.IndexOf("YahooWidgetEngine.exe",0) != -1;
			// With "C:\E\YahooWidgetEngine.exe" the last separator is at index 4, so the name
			// starts at 5 and FileName is "YahooWidgetEngine.exe".
			FileNamePosStart = FilePath.LastIndexOf(Path.DirectorySeparatorChar.ToString(),FilePath.Length) + 1;
			string FileName = FilePath.Substring(FileNamePosStart,FilePath.Length - FileNamePosStart);
			blnIsEngineName = (FileName == "YahooWidgetEngine.exe");
			blnFileExist = System.IO.File.Exists(FilePath);
			// The non-short-circuit & evaluates all three checks, including the disk check, before
			// combining them.
			return blnNameInPath & blnIsEngineName & blnFileExist;
		}


		/// <summary>
		/// フルパスのファイル名を与えて、ディレクトリのフルパスのみを返すメソッド
		/// </summary>
		private string GetFileFullPathToPath(string FileFullPath)
		{
			// LastIndexOf returns -1 when there is no directory separator, so PosStart becomes 0 and
			// the whole string is taken as the last part.
			int PosStart = FileFullPath.LastIndexOf(Path.DirectorySeparatorChar.ToString(),FileFullPath.Length) + 1;
			// For example, "C:\E\" has its last separator at index 4, so PosStart is 5, which
			// equals the length.
			if(PosStart == FileFullPath.Length)
			{
				//最後が\で終わっていたのでそれを返す
				return FileFullPath;
			}
			string LastPathPart = FileFullPath.Substring(PosStart,FileFullPath.Length - PosStart);
			// A last part without a dot is taken as a folder and gets a trailing separator; with a
			// dot it is taken as a file and cut back to its folder, e.g. "C:\E\a.exe" gives
			// "C:\E\".
			if(LastPathPart.IndexOf(".",0) == -1)
			{
				MessageBox.Show("含まない");
				return FileFullPath + Path.DirectorySeparatorChar;
			}
			else
			{
				return FileFullPath.Substring(0,FileFullPath.LastIndexOf(Path.DirectorySeparatorChar.ToString(),FileFullPath.Length) + 1);
			}
		}
		/// <summary>
		/// Takes the engine program path despite the parameter name. It runs Converter.exe from
		/// that path's folder with no arguments and reports true only when the tool's standard
		/// error begins with "Usage". A tool that cannot be started ends up in the catch and gives
		/// false.
		/// </summary>
		private bool IsYahooWidgetToolExist(string EngineFolderPath)
		{
			bool ret = false;
			Process proc = new Process();
			proc.StartInfo.FileName = GetFileFullPathToPath(EngineFolderPath) + @"Converter.exe";
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.RedirectStandardError = true;//エラー出力
			string processError = "";
			try
			{
				proc.Start();
				// Both streams are read before the process is waited on, standard error in the
				// background, so a tool that fills a redirected pipe does not stall.
				System.Threading.Tasks.Task<string> ErrorRead = proc.StandardError.ReadToEndAsync();
				proc.StandardOutput.ReadToEnd();
				processError = ErrorRead.Result;
				proc.WaitForExit();
				// A position of 0 means the text starts with "Usage"; empty error output or text
				// elsewhere in the output gives false.
				if(processError.IndexOf("Usage",0) == 0)
				{
					ret = true;
				}
				else
				{
					ret = false;
				}

			}
			catch
			{
				ret = false;
			}
			finally
			{
				// Runs on every path, including after a failed Start.
				proc.Close();

			}
			return ret;
		}


		/// <summary>
		/// Yahoo!Widgetエンジンのインストール先を変更する
		/// </summary>
		private void btnChooseEngine_Click(object sender, System.EventArgs e)
		{
			// Stays true only when the loop ends on a valid pick; both other exits clear it, so
			// the stored paths are not overwritten.
			bool blnLoopEnd = true;
			OpenFileDialog dialog = new OpenFileDialog();
			// Preselects the usual install location when an engine already exists there.
			if(System.IO.File.Exists(@"C:\Program Files\Yahoo!J\Yahoo! Widget Engine\YahooWidgetEngine.exe"))
			{
				dialog.FileName = @"C:\Program Files\Yahoo!J\Yahoo! Widget Engine\YahooWidgetEngine.exe";
			}
			dialog.Filter = @"Yahoo!Widgetエンジン(YahooWidgetEngine.exe) | YahooWidgetEngine.exe";
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;
			dialog.Multiselect = false;
			dialog.Title = @"Yahoo!Widgetエンジンのインストール先取得";
			while(true)
			{
				// A cancelled dialog or a file that fails the engine check falls into the else
				// branch.
				if(dialog.ShowDialog() != DialogResult.Cancel 
					&& dialog.FileName != ""
					&& IsYahooWidgetEngineFileExist(dialog.FileName))
				{
					{
						//はい
						AppSet.IsSettingEnded = true;
						break;
					}
				}
				else
				{
					// When an engine was already set, a bad pick or a cancel keeps the old setting
					// instead of asking again.
					if(AppSet.IsSettingEnded)
					{
						MessageBox.Show("設定は変更しません。","Yahhoo!Widget楽々ツール");
						blnLoopEnd = false;
						break;
					}
					else
					{
						//エラー処理
						ErrorString("エラー : Yahoo!Widgetエンジンが見つかりません。");
						if(MessageBox.Show("再度インストール先を取得しますか？","Yahhoo!Widget楽々ツール",MessageBoxButtons.YesNo) == DialogResult.No)
						{
							MessageBox.Show("インストールは中止しました。まだ使用できません。","Yahhoo!Widget楽々ツール");
							AppSet.IsSettingEnded = false;
							blnLoopEnd = false;
							break;
						}
					}
				}
			}
			//変更完了
			if(blnLoopEnd)
			{
				// Stores both the exe path and its folder, which ends in a separator, for later
				// use by the install step.
				AppSet.WidgetEngineProgPath = dialog.FileName;
				AppSet.WidgetEnginePath = GetFileFullPathToPath(dialog.FileName);
				this.txtEnginePath.Text = AppSet.WidgetEngineProgPath;
			}
		}
		/// <summary>
		/// 設定メソッド
		/// </summary>
		private void btnSetting_Click(object sender, System.EventArgs e)
		{
			if(AppSet.IsSettingEnded)
			{
				//ちゃんと保存してウインドウを閉じる
				this.IsSettingFileChange = true;
			}
			else
			{
				//変更はしない
				this.IsSettingFileChange = false;
			}
			this.Close();
		}

		/// <summary>
		/// ツールのインストールを行う
		/// </summary>
		private void btnToolInstall_Click(object sender, System.EventArgs e)
		{
			// Installing needs the engine folder, which is set only after a valid engine pick.
			if(AppSet.IsSettingEnded)
			{
				//正常
			}
			else
			{
				ErrorString("エラー : まだYahoo!Widgetエンジンのパス設定が終わっていないようです。\n続行できません。");
				return;
			}
			if(MessageBox.Show("ツールのインストールを行いますか？","Yahhoo!Widget楽々ツール",MessageBoxButtons.YesNo) == DialogResult.No)
			{
				ErrorString("エラー : ツールのインストールを中止しました。");
				return;
			}

			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = @"Yahoo!Widgetツール (Converter.exe) | Converter.exe";
			dialog.Title = @"Yahoo!Widgetツールの選択";
			if(dialog.ShowDialog() != DialogResult.Cancel 
				&& dialog.FileName != ""
				&& dialog.FileName.IndexOf("Converter.exe") != -1)
			{
				try
				{

					// WidgetEnginePath already ends in a separator, so GetFileFullPathToPath
					// returns it unchanged. With overwrite false, an existing Converter.exe makes
					// Copy throw, which aborts the install.
					File.Copy(dialog.FileName,GetFileFullPathToPath(AppSet.WidgetEnginePath) + "Converter.exe",false);
				}
				catch(IOException exc)
				{
					MessageBox.Show("以下のエラーが発生しました。\n" + exc.Message + "\nツールのインストールは中止します。","Yahhoo!Widget楽々ツール");
					return;
				}
				catch(Exception exc)
				{
					MessageBox.Show("以下のエラーが発生しました。\n" + exc.Message + "\nツールのインストールは中止します。","Yahhoo!Widget楽々ツール");
					return;
				}
				// Checks the copied tool by running it; if it does not answer with usage text, the
				// copy is deleted so a broken tool is not left behind.
				if(IsYahooWidgetToolExist(AppSet.WidgetEngineProgPath))
				{
					MessageBox.Show("インストールは正常に終了しました。","Yahhoo!Widget楽々ツール");
				}
				else
				{
					MessageBox.Show("Converter.exeに何らかのエラーが発生しています。\nインストールしたConverter.exeを削除します。\n","Yahhoo!Widget楽々ツール");
					File.Delete(GetFileFullPathToPath(AppSet.WidgetEnginePath) + "Converter.exe");
				}
			}
			else
			{
				MessageBox.Show("Yahoo!Widgetツールを選択してください。\nツールのインストールを中止します。","Yahhoo!Widget楽々ツール");
			}
		}
	}
}
