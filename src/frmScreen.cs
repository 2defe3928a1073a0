/*
 * A small borderless, semi-transparent window shows a picture and unpacks or packs widget archives
 * with an external converter program. Dropping a single path ending in ".widget" onto the window
 * runs that converter, which sits beside the engine executable chosen at first start. The engine
 * location lives in an XML file next to the application. Load reads and checks that file, or asks
 * the user for the engine when the file is missing or invalid. The Settings menu and window
 * closing both rewrite the file. The ToolSetting instance in AppSetting is the state these
 * handlers share, and its IsSettingEnded flag decides whether drops and saving on close happen at
 * all.
 */
using System;
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;

using System.Threading;
using System.Text;
using System.IO;
using System.Diagnostics;

using System.Xml.Serialization;

namespace Yahhoo_EasyTool
{
	/// <summary>
	/// Main form: the window is sized to its picture, dragged by the picture, and its context menu
	/// holds settings, topmost, about and exit.
	/// </summary>
	public class frmScreen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picScreen;
		private System.Windows.Forms.ContextMenu cmnuSetting;
		private System.Windows.Forms.MenuItem mnuiSetting;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mnuiMostTop;
		private System.Windows.Forms.MenuItem mnuiAppEnd;
		private System.Windows.Forms.MenuItem mnuiAbout;
		private System.Windows.Forms.MenuItem menuItem3;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Starts as a bare file name; Load prefixes the startup folder, and every later read,
		/// delete and write uses that full path.
		/// </summary>
		public string SettingFileName = "YahhooWidgetTool.xml";
		/// <summary>
		/// True only after Load finds the file and both deserialization and the engine path check
		/// pass; otherwise Load falls through to the engine selection dialog.
		/// </summary>
		public bool IsSettingExist = false;
		/// <summary>
		/// Replaced wholesale by deserialization, by the selection dialog or by the settings form's
		/// copy, so other code should read it through this field rather than cache the instance.
		/// </summary>
		public ToolSetting AppSetting = new ToolSetting();
		/// <summary>
		/// Serialized with XmlSerializer, which writes these public fields and needs the implicit
		/// parameterless constructor.
		/// </summary>
		public class ToolSetting{
			/// <summary>
			/// Full path of the engine executable; the converter is looked up in the same folder.
			/// </summary>
			public string WidgetEngineProgPath = "";
			/// <summary>
			/// Folder of the engine executable with a trailing separator; Load requires
			/// WidgetEngineProgPath to begin with it.
			/// </summary>
			public string WidgetEnginePath = "";

			/// <summary>
			/// Refreshed from the window's TopMost state just before the file is saved on close.
			/// </summary>
			public bool IsTopMost = false;
			/// <summary>
			/// Cleared only when the user gives up on choosing the engine; while false, drops are
			/// ignored and nothing is saved on close.
			/// </summary>
			public bool IsSettingEnded = true;
		};
		/// <summary>
		/// Set by a left-button press on the picture and cleared by any button release; MouseMove
		/// moves the window only while it is set.
		/// </summary>
		public bool IsMouseDowned = false;
		/// <summary>
		/// Holds the press position negated, so that MouseMove can add the current position to get
		/// the distance moved.
		/// </summary>
		public int MouseX = 0;
		public int MouseY = 0;

		/// <summary>
		/// A new instance is assigned on every About click.
		/// </summary>
		public frmAboutBox fAB;

		public frmScreen()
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmScreen));
			this.picScreen = new System.Windows.Forms.PictureBox();
			this.cmnuSetting = new System.Windows.Forms.ContextMenu();
			this.mnuiSetting = new System.Windows.Forms.MenuItem();
			this.mnuiMostTop = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuiAbout = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mnuiAppEnd = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// picScreen
			// 
			this.picScreen.ContextMenu = this.cmnuSetting;
			this.picScreen.Image = ((System.Drawing.Image)(resources.GetObject("picScreen.Image")));
			this.picScreen.Location = new System.Drawing.Point(24, 24);
			this.picScreen.Name = "picScreen";
			this.picScreen.Size = new System.Drawing.Size(128, 80);
			this.picScreen.TabIndex = 0;
			this.picScreen.TabStop = false;
			this.picScreen.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picScreen_MouseUp);
			this.picScreen.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picScreen_MouseMove);
			this.picScreen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picScreen_MouseDown);
			// 
			// cmnuSetting
			// 
			this.cmnuSetting.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mnuiSetting,
																						this.mnuiMostTop,
																						this.menuItem2,
																						this.mnuiAbout,
																						this.menuItem3,
																						this.mnuiAppEnd});
			// 
			// mnuiSetting
			// 
			this.mnuiSetting.Index = 0;
			this.mnuiSetting.Text = "Yahhoo!Widget楽々ツールの設定";
			this.mnuiSetting.Click += new System.EventHandler(this.mnuiSetting_Click);
			// 
			// mnuiMostTop
			// 
			this.mnuiMostTop.Index = 1;
			this.mnuiMostTop.Text = "常に最前面で表示";
			this.mnuiMostTop.Click += new System.EventHandler(this.mnuiMostTop_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// mnuiAbout
			// 
			this.mnuiAbout.Index = 3;
			this.mnuiAbout.Text = "バージョン情報";
			this.mnuiAbout.Click += new System.EventHandler(this.mnuiAbout_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// mnuiAppEnd
			// 
			this.mnuiAppEnd.Index = 5;
			this.mnuiAppEnd.Text = "終了";
			this.mnuiAppEnd.Click += new System.EventHandler(this.mnuiAppEnd_Click);
			// 
			// frmScreen
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(368, 136);
			this.Controls.Add(this.picScreen);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "frmScreen";
			this.Opacity = 0.7;
			this.ShowInTaskbar = false;
			this.Text = "Yahhoo!Widget楽々ツール";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmScreen_Closing);
			this.Load += new System.EventHandler(this.frmScreen_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.frmScreen_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.frmScreen_DragEnter);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		/// 
		[STAThread]
		static void Main() 
		{
			// The mutex is named by the product name, so a second copy of the program opens the
			// same system-wide mutex.
			System.Threading.Mutex mtx =  new System.Threading.Mutex(false,
				Application.ProductName );

			// A zero timeout makes this return at once; if another instance owns the mutex, Run is
			// skipped and the process just exits.
			if( mtx.WaitOne( 0, false) ){
				Application.Run(new frmScreen());
			};
			// Keeps the mutex from being collected, and its ownership lost, while Run is still
			// pumping messages.
			GC.KeepAlive( mtx );
			mtx.Close();
		}

		/// <summary>
		/// Every error message goes through here so that all of them share one caption.
		/// </summary>
		private void ErrorString( string ErrStr){
			MessageBox.Show( ErrStr, "Yahhoo!Widget楽々ツールのエラー" );
		}

		/// <summary>
		/// Sizes the window to its image, then loads, validates or creates the settings file; each
		/// failure path ends either in the selection dialog or in process exit.
		/// </summary>
		private void frmScreen_Load(object sender, System.EventArgs e)
		{
			this.Height = this.picScreen.Image.Size.Height;
			this.Width = this.picScreen.Image.Size.Width;
			this.picScreen.Top = 0;
			this.picScreen.Left = 0;
			// The picture is moved to the corner and the client area set to the image size, so the
			// window shows only the image.
			this.ClientSize = new Size( this.picScreen.Image.Size.Width, this.picScreen.Image.Size.Height );

			//設定ファイルの名前をフルパスにします。
			SettingFileName = Application.StartupPath + Path.DirectorySeparatorChar + SettingFileName;

			//設定ファイルは、すでに存在しているか
			IsSettingExist=File.Exists( SettingFileName );
			if( IsSettingExist ==true ){

				//存在していた場合は、設定ファイルを読み込む

				//ファイルから読み込むためのXmlSerializerオブジェクトを作成する
				XmlSerializer serializer = new XmlSerializer(typeof(ToolSetting));
				//読み込むファイルを開く
				FileStream fs =  new FileStream( SettingFileName, FileMode.Open);
				try{
					//XMLファイルから読み込み、逆シリアル化する
					AppSetting = (ToolSetting)serializer.Deserialize(fs);
					this.TopMost = AppSetting.IsTopMost;
					mnuiMostTop.Checked = this.TopMost;
				}catch( Exception ex ){
					// A file that cannot be deserialized is reported, deleted and then treated as
					// absent, which sends control to the selection dialog.
					ErrorString( "エラー : 設定XMLファイルに以下のエラーが発生しました。\n" + ex.Message + "\n設定ファイルを削除します。" );
					try{
						// The stream is closed before deletion because an open file cannot be
						// deleted; the finally block then disposes it again.
						fs.Close();
						File.Delete( SettingFileName );
					}catch( Exception exx ){
						ErrorString( "エラー : 設定ファイルを以下のエラーにより削除できないため、アプリケーションを続行できません。\n" + exx.Message + "\n手動でYahhooTool.xmlファイルを削除するか、のちほど再起動してみたください。" );
						ErrorString( "設定ファイルのパスは" + SettingFileName + "です。" );
						// Exits when the bad file cannot be removed, since the next start would
						// meet the same file.
						System.Environment.Exit( 1 );
					}
					IsSettingExist =false;
				}finally{
					if( fs!=null){
						fs.Dispose();
					}
				}
				if( IsSettingExist == true ){
					// Both rules must hold: the saved executable exists under the expected file
					// name, and it lies inside the saved folder. For example, "C:\E\x.exe" starts
					// with "C:\E\" (IndexOf gives 0), while "D:\x.exe" does not.
					if( !IsYahooWidgetEngineFileExist( AppSetting.WidgetEngineProgPath ) || ( AppSetting.WidgetEngineProgPath.IndexOf(AppSetting.WidgetEnginePath) !=0 ) ){
						ErrorString( "エラー : 設定ファイルのYahoo!Widgetエンジンのパスが正しくありません。\n再設定をお願いします。今までの設定は削除されます。" );
						try{
							File.Delete( SettingFileName );
						}catch{
							ErrorString( "エラー : 設定ファイルを削除できないため、アプリケーションを続行できません。\n手動でYahhooTool.xmlファイルを削除するか、のちほど再起動してみたください。" );
							System.Environment.Exit( 1 );
						}
						IsSettingExist=false;
					}
				}
			};
			// Reached both on a first start and after a bad file was removed.
			if( IsSettingExist == false ){
				//設定ファイルが存在しないか、もしくは存在はするが、YahooWidgetエンジンのインストール先が
				//存在しなかった場合は、設定ファイルを作る
				OpenFileDialog ofd = new OpenFileDialog();

				//デフォルトとして、YahooWidgetEngine.exeがC:\Program Files\Yahoo!J\Yahoo! Widget Engineのフォルダにある場合は、
				//救済処置のため、初期表示ファイルにする。
				if( File.Exists(@"C:\Program Files\Yahoo!J\Yahoo! Widget Engine\YahooWidgetEngine.exe") ){
					// Preselects the engine's usual install location when the file exists there,
					// so the user can usually just confirm.
					ofd.FileName = @"C:\Program Files\Yahoo!J\Yahoo! Widget Engine\YahooWidgetEngine.exe";
				}

				// The filter shows only files with the engine's exact name.
				ofd.Filter="Yahoo!Widgetエンジン(YahooWidgetEngine.exe) | YahooWidgetEngine.exe";
				ofd.CheckFileExists=true;									//ファイルの存在チェックあり。
				ofd.CheckPathExists=true;									//パスの存在チェックあり。
				ofd.Multiselect=false;										//一つのファイルのみ選択可能
				ofd.Title = "Yahoo!Widgetエンジンのインストール先取得";
				// Starts from defaults, with IsSettingEnded true, so nothing from a rejected file
				// carries over.
				AppSetting = new ToolSetting();

				// ShowDialog runs again on every pass; the loop ends when a valid engine file is
				// chosen or when the user answers No.
				while( ofd.ShowDialog() ==DialogResult.Cancel || ofd.FileName=="" || !IsYahooWidgetEngineFileExist( ofd.FileName )  ){
					ErrorString( "エラー : Yahoo!Widgetエンジンが見つかりません。" );
					if( MessageBox.Show("再度インストール先を取得しますか？", "Yahhoo!Widget楽々ツール", MessageBoxButtons.YesNo ) == DialogResult.No ){
						MessageBox.Show("インストールは中止しました。まだ使用できません。", "Yahhoo!Widget楽々ツール" );
						// Leaving the flag false skips saving below, disables drops and disables
						// saving on close for this run.
						AppSetting.IsSettingEnded = false;
						break;;
					}
				}
				if( AppSetting.IsSettingEnded){
					// FileMode.Create truncates any existing file before the new settings are
					// serialized into it.
					FileStream fstream = new FileStream( this.SettingFileName, FileMode.Create );
					AppSetting.WidgetEngineProgPath = ofd.FileName;
					// Example: "C:\E\Engine.exe" gives "C:\E\".
					AppSetting.WidgetEnginePath = this.GetFileFullPathToPath( ofd.FileName );
					try{
						XmlSerializer serializer = new XmlSerializer(typeof(ToolSetting));
						serializer.Serialize(fstream, this.AppSetting );
					}finally{
						fstream.Close();
					}
				}
			}
		}

		/// <summary>
		/// Returns the folder part with a trailing separator, for example "C:\A\B.exe" becomes
		/// "C:\A\". When the last segment has no dot it is taken as a folder, so "C:\A\B" becomes
		/// "C:\A\B\", and a path ending in a separator is returned unchanged.
		/// </summary>
		private string GetFileFullPathToPath( string FileFullPath ){

			int i=0;
			// LastIndexOf gives -1 when there is no separator, which makes i zero, so the whole
			// string becomes the last segment.
			i = FileFullPath.LastIndexOf( Path.DirectorySeparatorChar.ToString(), FileFullPath.Length ) + 1;
			if( i == FileFullPath.Length ){
				return FileFullPath;
			}
			string strLastPart = FileFullPath.Substring( i, FileFullPath.Length - i);
			if(strLastPart.IndexOf(".",0)==-1){
				//パスであるケース。
				return FileFullPath + Path.DirectorySeparatorChar;
			}else{
				//ファイルパスで入力されているケース。
				return FileFullPath.Substring( 0, FileFullPath.LastIndexOf( Path.DirectorySeparatorChar.ToString(), FileFullPath.Length)+1);
			}
		}

		/// <summary>
		/// All three tests use the non-short-circuit &amp;, so each is evaluated. The engine name
		/// must appear in the path, be exactly the last segment (the comparison is case-sensitive),
		/// and the file must exist.
		/// </summary>
		private bool IsYahooWidgetEngineFileExist( string FilePath ){

			//YahooWidgetEngine.exeの存在を調べる。
			bool blnNameInPath = ( ( FilePath.IndexOf("YahooWidgetEngine.exe", 0) ) != -1);
			int i=0;
			i = FilePath.LastIndexOf(Path.DirectorySeparatorChar.ToString(),FilePath.Length) + 1;
			string strFile = FilePath.Substring( i, FilePath.Length - i );
			bool blnIsEngineName = ( strFile == "YahooWidgetEngine.exe" );
			bool blnFileExist = File.Exists( FilePath );
			return blnNameInPath & blnIsEngineName & blnFileExist;
		}

		/// <summary>
		/// Treats a folder as a valid engine when the converter run with no arguments writes stderr
		/// that begins with "Usage". The second argument adds a check that the engine executable
		/// itself is present in that folder.
		/// </summary>
		private bool IsYahooWidgetEngineExist( string EngineFolderPath, bool EngineExistTest ){
			//Yahoo!WidgetEngineが存在して、ConverterがあればYahoo!Widgetエンジンだと判断する。
			bool b = false;
			if(EngineExistTest){
				if( !this.IsYahooWidgetEngineFileExist( this.GetFileFullPathToPath(EngineFolderPath) + "YahooWidgetEngine.exe" ) ){
					return false;
				}
			}
			Process p = new Process();
			p.StartInfo.FileName = this.GetFileFullPathToPath( EngineFolderPath ) + "Converter.exe";
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.RedirectStandardOutput=true;
			p.StartInfo.RedirectStandardError=true;
			try{
				p.Start();
				// Stderr is read asynchronously while stdout is read to its end. Reading both
				// pipes at once means the child cannot block on a full buffer that nobody is
				// draining.
				System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
				p.StandardOutput.ReadToEnd();
				string strError = err.Result;
				p.WaitForExit();

				if( ( strError.IndexOf("Usage",0) ) == 0 ){
					b=true;
				}else{
					b=false;
				}
			}catch{
				// Any failure to start or read the converter counts as "not an engine".
				b=false;
			}finally{
				p.Close();
			}
			return b;
		}

		/// <summary>
		/// Toggles the check mark and the window's TopMost together so the two never disagree; the
		/// state is persisted on close.
		/// </summary>
		private void mnuiMostTop_Click(object sender, System.EventArgs e)
		{
			if(mnuiMostTop.Checked ==false){
				mnuiMostTop.Checked = true;
				this.TopMost = true;
			}else{
				mnuiMostTop.Checked = false;
				this.TopMost = false;
			}
		}

		private void mnuiAppEnd_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Topmost is switched off while the modal settings form is open so that the form is not
		/// hidden behind this window, and it is restored on every exit path.
		/// </summary>
		private void mnuiSetting_Click(object sender, System.EventArgs e)
		{
			bool b = false;
			b = this.TopMost;
			this.TopMost = false;
			frmSetting formsetting = new frmSetting();
			// Only the three path and flag fields are copied; IsTopMost is set again from the
			// window state before the next save on close.
			formsetting.AppSet.WidgetEngineProgPath = this.AppSetting.WidgetEngineProgPath;
			formsetting.AppSet.WidgetEnginePath = this.AppSetting.WidgetEnginePath;
			formsetting.AppSet.IsSettingEnded = this.AppSetting.IsSettingEnded;
			formsetting.ShowDialog();
			formsetting.Dispose();
			//保存するかプロパティを調べる。
			if( formsetting.IsSettingFileChange==true){
				try{
					File.Delete( this.SettingFileName );
				}catch{
					System.Windows.Forms.MessageBox.Show( "設定ファイルの削除でエラーが発生しました。\n設定は保存されません。", "Yahhoo!Widget楽々ツール" );
					this.TopMost = b;
					return;
				}
				FileStream fstream = new FileStream( this.SettingFileName, FileMode.Create );
				// The settings form's object becomes the live settings, so later drops use the new
				// engine path.
				this.AppSetting = formsetting.AppSet;
				try{
					XmlSerializer serializer = new XmlSerializer(typeof(ToolSetting));
					serializer.Serialize(fstream, this.AppSetting );
				}finally{
					fstream.Close();
				}
			}
			this.TopMost = b;
		}

		/// <summary>
		/// Only the left button starts a drag, so a right-click can open the context menu without
		/// moving the window.
		/// </summary>
		private void picScreen_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left ){
				IsMouseDowned = true;
				this.MouseX = (-e.X);
				this.MouseY = (-e.Y);
			}
		}

		private void picScreen_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			IsMouseDowned = false;
		}

		private void picScreen_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( IsMouseDowned ){
				// e.X is relative to the picture, which moves with the form. Example: press at
				// x=10 and move to x=13, so Left grows by 3 and the pointer is at x=10 again.
				this.Left = this.Left + MouseX + e.X;
				this.Top = this.Top + MouseY + e.Y;
			}
		}

		private void frmScreen_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Every drag is accepted here; filtering happens in DragDrop.
			e.Effect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
		}

		/// <summary>
		/// Handles exactly one dropped path ending in ".widget". A file is unpacked into a sibling
		/// folder without the extension; a folder is packed, with output named after the same
		/// sibling path. On success the output folder is opened.
		/// </summary>
		private void frmScreen_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			//ドラッグされたファイルが1つの場合はパスを取得
			string strDropPath = "";
			string strWorkDir = "";
			// The ASCII round trip below turns each non-ASCII character into "?".
			System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();

			//設定が終わっていない場合は戻ってしまう。
			if( !this.AppSetting.IsSettingEnded ){
				return;
			}

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				//ドラッグされたファイルのパスを取得
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

				//複数ドロップされたファイルについては処理しない。
				if( files.Length == 1 ){
					strDropPath = files[0];
					// Working directory for the converter; for both "C:\w\Clock.widget" and a
					// folder of that name it gives "C:\w\", because the last segment contains a
					// dot.
					strWorkDir = GetFileFullPathToPath( strDropPath );
				}else{
					return;;
				}

			//Widgetファイル、もしくは、フォルダ以外の場合は処理しない。
			if( strDropPath.IndexOf( ".widget", 0 ) == -1 || strDropPath.LastIndexOf( ".widget" , strDropPath.Length ) != (strDropPath.Length - 7 ) ){
				// Reached when ".widget" is absent or is not the final seven characters, for
				// example "a.widget.bak".
				return;;
			}
			string fname = this.GetPathToFileName( strDropPath );
			byte[] asciiBytes = ascii.GetBytes( fname );
			string strAsciiName = ascii.GetString( asciiBytes );
			//ファイル名に「？」が入っている場合は、正しくファイルが作成できない恐れがあるのための拒否させてもらう。
			if( strAsciiName.IndexOf("?",0) != -1 ){
				// A "?" after the round trip means the name had a character outside ASCII.
				this.ErrorString( "エラー : 現在ツールが日本語を含むファイル名、フォルダ名には対応しておりません。" );
					return;;
			}
			// Cuts the path at the last ".widget", so "C:\w\Clock.widget" gives "C:\w\Clock".
			string strDir = strDropPath.Substring( 0 , strDropPath.LastIndexOf(".widget") );

				//Widgetファイルは、まだファイルの存在チェックしかしてない。
				if( System.IO.File.Exists( strDropPath ) ){
				//unflatのみ対応
					if( System.IO.Directory.Exists( strDir ) && MessageBox.Show("すでに" + strDir + "が存在しますが、\nこのフォルダ内にWidgetファイルを展開してもよろしいですか？", "Yahhoo!Widget楽々ツール" , MessageBoxButtons.YesNo ) == DialogResult.No ){
						this.ErrorString( "Widgetファイルの展開は中止しました。" );
						return;;
					}
					// CreateDirectory does nothing when the folder already exists, which the user
					// has just agreed to.
					System.IO.Directory.CreateDirectory( strDir );
					Process p = new Process();
					p.StartInfo.FileName = this.GetFileFullPathToPath( this.AppSetting.WidgetEngineProgPath ) + "Converter.exe";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.RedirectStandardOutput=true;
					p.StartInfo.RedirectStandardError=true;
					p.StartInfo.WorkingDirectory = strWorkDir;
					// Only the bare file and folder names are passed; they resolve against the
					// working directory set above.
					p.StartInfo.Arguments = "-unflat \"" + this.GetPathToFileName(strDropPath) + "\" -o \"" + this.GetPathToFileName(strDir) + "\"";
					Process p2 = new Process();
					// p2 is started on the output folder only after a conversion with empty
					// stderr.
					p2.StartInfo.FileName = strDir;
					string strError="";
					try{
						p.Start();
						System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
						p.StandardOutput.ReadToEnd();
						strError = err.Result;
						p.WaitForExit();
						// Any stderr text counts as failure, even when the converter's exit code
						// is ignored.
						if( strError != "" ){
							this.ErrorString("Widgetファイルの展開に失敗しました。\nコマンドライン出力 : " + strError);
						}else{
							p2.Start();
						}

					}catch(Exception ex){
						this.ErrorString( "エラー : 展開中に何らかのエラーが発生しました。\n" + ex.Message );
					}finally{
						p.Close();
					}
				}else if( System.IO.Directory.Exists(strDropPath) ){
					if( System.IO.Directory.Exists( strDir ) && MessageBox.Show("すでに" + strDir + "が存在しますが、\nこのフォルダ内にWidgetファイルを作成してもよろしいですか？", "Yahhoo!Widget楽々ツール" , MessageBoxButtons.YesNo ) == DialogResult.No ){
						this.ErrorString( "Widgetファイルの作成は中止しました。" );
						return;;
					}
					// Packing also creates the sibling folder first, and it then receives the
					// converter's output.
					System.IO.Directory.CreateDirectory( strDir );
					Process p = new Process();
					p.StartInfo.FileName = this.GetFileFullPathToPath( this.AppSetting.WidgetEngineProgPath ) + "Converter.exe";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.RedirectStandardOutput=true;
					p.StartInfo.RedirectStandardError=true;
					p.StartInfo.WorkingDirectory = strWorkDir;
					// Same call as unpacking, but with -flat and the dropped folder as input.
					p.StartInfo.Arguments = "-flat \"" + this.GetPathToFileName(strDropPath) + "\" -o \"" + this.GetPathToFileName(strDir) + "\"";
					Process p2 = new Process();
					p2.StartInfo.FileName = strDir;
					string strError="";
					try{
						p.Start();
						System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
						p.StandardOutput.ReadToEnd();
						strError = err.Result;
						p.WaitForExit();
						if( strError != "" ){
							this.ErrorString("Widgetファイルの作成に失敗しました。\nコマンドライン出力 : " + strError);
						}else{
							p2.Start();
						}
					}catch(Exception ex){
						this.ErrorString( "エラー : 展開中に何らかのエラーが発生しました。\n" + ex.Message );
					}finally{
						p.Close();
					}
				}
			}
		}

		/// <summary>
		/// Returns the text after the last separator, so "C:\w\Clock.widget" gives "Clock.widget";
		/// a string without a separator comes back whole.
		/// </summary>
		private string GetPathToFileName( string FilePath ){
			int i = FilePath.LastIndexOf(Path.DirectorySeparatorChar.ToString(),FilePath.Length) + 1;
			return FilePath.Substring( i, FilePath.Length - i );
		}

		private void mnuiAbout_Click(object sender, System.EventArgs e)
		{
			// A new About box is created and shown modally on each click.
			this.fAB = new frmAboutBox();
			this.fAB.ShowDialog();

		}

		/// <summary>
		/// Saves the topmost state on exit when the engine was set up. A failed delete only shows a
		/// message; it does not cancel the close.
		/// </summary>
		private void frmScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//アプリケーションを終了時に、TopMostを保存する。
			if( AppSetting.IsSettingEnded ){

				AppSetting.IsTopMost = this.TopMost;

				try{
					File.Delete( this.SettingFileName );
				}catch{
					System.Windows.Forms.MessageBox.Show( "設定ファイルの削除でエラーが発生しました。\n設定は保存されません。", "Yahhoo!Widget楽々ツール" );
					return;
				}
				// The file is deleted first and then recreated with FileMode.Create, the same
				// pattern the settings menu uses.
				FileStream fstream = new FileStream( this.SettingFileName, FileMode.Create );
				try{
					XmlSerializer serializer = new XmlSerializer(typeof(ToolSetting));
					serializer.Serialize(fstream, this.AppSetting );
				}finally{
					fstream.Close();
				}
			}
		}
	}
}
