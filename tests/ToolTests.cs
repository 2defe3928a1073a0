// The tool's jobs, run through frmScreen and frmSetting as the program wires them, with the
// stand-ins of stubs/: a YahooWidgetEngine.exe and the built Converter.exe in a temporary folder.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.CSharp;
using NUnit.Framework;

namespace Yahhoo_EasyTool.Tests
{
	/// <summary>
	/// Each test gets its own temporary work folder holding an engine folder with an empty
	/// YahooWidgetEngine.exe and a copy of Converter.exe. The settings file beside this exe is
	/// deleted before and after each test, and every form a test opens goes into forms so that
	/// TearDown disposes it.
	/// </summary>
	[TestFixture]
	public class ToolTests
	{
		/// <summary>
		/// Captions end in ": " because Answering joins a box's caption and its message with ": ",
		/// so an expected string is this prefix plus the message.
		/// </summary>
		const string ErrorCaption = "Yahhoo!Widget楽々ツールのエラー: ";
		const string ToolCaption = "Yahhoo!Widget楽々ツール: ";
		/// <summary>
		/// Folder paths in these tests carry a trailing separator, because WidgetEnginePath is
		/// compared against a path in that form.
		/// </summary>
		static readonly string Sep = Path.DirectorySeparatorChar.ToString();
		string work, engineFolder, engine, settingFile;
		List<Form> forms = new List<Form>();

		// Hands this assembly to NUnit's console runner, so that Application.StartupPath, where
		// frmScreen keeps its settings file, is this exe's own folder.
		[STAThread]
		static int Main( string[] args )
		{
			string xml = Path.Combine( Application.StartupPath, "TestResult.xml" );
			// -nothread keeps the tests on this [STAThread] thread, which the forms and dialogs
			// need; the XML result is read back only to print a one-line summary.
			int rc = NUnit.ConsoleRunner.Runner.Main( new string[] { Assembly.GetExecutingAssembly().Location, "-nologo", "-nothread", "-domain=None", "-xml=" + xml } );
			XmlDocument doc = new XmlDocument();
			doc.Load( xml );
			XmlElement r = doc.DocumentElement;
			// Errors and failures both count as failed, so total 20 with 1 error and 2 failures
			// prints "17 passed, 3 failed"; the runner's own return code is passed on unchanged.
			int failed = int.Parse( r.GetAttribute( "errors" ) ) + int.Parse( r.GetAttribute( "failures" ) );
			Console.WriteLine( "{0} passed, {1} failed", int.Parse( r.GetAttribute( "total" ) ) - failed, failed );
			return rc;
		}

		[SetUp]
		public void SetUp()
		{
			// The "N" format gives 32 hex digits without hyphens, so each test works in a folder
			// of its own.
			work = Path.Combine( Path.GetTempPath(), "yahhoo-test-" + Guid.NewGuid().ToString( "N" ) );
			engineFolder = Path.Combine( work, "engine" ) + Sep;
			engine = engineFolder + "YahooWidgetEngine.exe";
			Directory.CreateDirectory( engineFolder );
			File.WriteAllText( engine, "" );
			// Converter.exe is placed beside the engine, which is where the drop and tool-check
			// tests expect the tool to find it.
			File.Copy( Path.Combine( Application.StartupPath, "Converter.exe" ), engineFolder + "Converter.exe" );
			settingFile = Path.Combine( Application.StartupPath, "YahhooWidgetTool.xml" );
			// Without a settings file, a new frmScreen behaves as a first start unless the test
			// writes one first.
			File.Delete( settingFile );
		}

		[TearDown]
		public void TearDown()
		{
			// Forms are disposed before their folder is deleted; the recursive delete then removes
			// everything the test created.
			foreach( Form f in forms ){
				f.Dispose();
			}
			forms.Clear();
			File.Delete( settingFile );
			Directory.Delete( work, true );
		}

		// Answers each modal box or dialog that opens while action runs with the next answer: a
		// DialogResult, a path typed into a file dialog, or an Action<Form>; any box beyond them
		// gets No. Returns each box's caption and message.
		static List<string> Answering( Action action, params object[] answers )
		{
			List<string> seen = new List<string>();
			// This is a Windows Forms timer, so Tick runs on the UI thread, and the message loop
			// of a modal dialog keeps it ticking while action is still blocked inside that dialog.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate {
				Form f = null;
				// The last modal, visible form in OpenForms is taken, which is the innermost open
				// dialog.
				foreach( Form open in Application.OpenForms ){
					if( open.Modal && open.Visible ){
						f = open;
					}
				}
				// A tick with no dialog open consumes no answer.
				if( f == null ){
					return;
				}
				// A form with a private msgbox_text field has its message added after the caption;
				// any other form is recorded by its caption alone.
				FieldInfo text = f.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance );
				seen.Add( f.Text + ( text == null ? "" : ": " + text.GetValue( f ) ) );
				// With two answers, the first box gets answers[0], the second answers[1], and a
				// third or later box gets No.
				object answer = seen.Count <= answers.Length ? answers[seen.Count - 1] : DialogResult.No;
				if( answer is string ){
					// A string is typed into the focused control, such as a file dialog's name
					// box, and then the accept button is pressed.
					f.ActiveControl.Text = (string)answer;
					((IButtonControl)f.AcceptButton).PerformClick();
				}else if( answer is Action<Form> ){
					((Action<Form>)answer)( f );
				}else{
					// Setting DialogResult on a modal form closes it with that result.
					f.DialogResult = (DialogResult)answer;
				}
			};
			timer.Start();
			try{
				action();
			}finally{
				// Disposing in finally stops the answering even when action throws, so later code
				// is not disturbed by stray ticks.
				timer.Dispose();
			}
			return seen;
		}

		static object Call( object target, string method, params object[] args )
		{
			// Reaches private handlers and helpers by name; an exception thrown inside them comes
			// back wrapped in a TargetInvocationException.
			return target.GetType().GetMethod( method, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( target, args );
		}

		static T Field<T>( object target, string name )
		{
			return (T)target.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( target );
		}

		T Show<T>( T form ) where T : Form
		{
			// The form is registered for disposal first, and the assertion requires that showing
			// it, including its Load, opens no box.
			forms.Add( form );
			Assert.IsEmpty( Answering( form.Show ) );
			return form;
		}

		// Starts the tool with a settings file for the test's engine.
		frmScreen Start( bool topMost )
		{
			// Writing the settings file before showing frmScreen makes the form load it as a later
			// start, with no engine prompt.
			frmScreen.ToolSetting s = new frmScreen.ToolSetting();
			s.WidgetEngineProgPath = engine;
			s.WidgetEnginePath = engineFolder;
			s.IsTopMost = topMost;
			using( FileStream fs = File.Create( settingFile ) ){
				new XmlSerializer( typeof( frmScreen.ToolSetting ) ).Serialize( fs, s );
			}
			return Show( new frmScreen() );
		}

		frmScreen.ToolSetting Saved()
		{
			using( FileStream fs = File.OpenRead( settingFile ) ){
				return (frmScreen.ToolSetting)new XmlSerializer( typeof( frmScreen.ToolSetting ) ).Deserialize( fs );
			}
		}

		frmSetting SettingDialog( bool settingEnded )
		{
			// AppSet is filled in before Show, so the dialog's Load already sees the engine paths
			// and the setup flag.
			frmSetting s = new frmSetting();
			s.AppSet.WidgetEngineProgPath = engine;
			s.AppSet.WidgetEnginePath = engineFolder;
			s.AppSet.IsSettingEnded = settingEnded;
			return Show( s );
		}

		static List<string> Drop( frmScreen f, params string[] paths )
		{
			// The private drop handler is called directly with FileDrop data holding the given
			// paths, so no real drag is needed.
			DragEventArgs e = new DragEventArgs( new DataObject( DataFormats.FileDrop, paths ), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy );
			return Answering( () => Call( f, "frmScreen_DragDrop", f, e ) );
		}

		string MakeWidgetFolder( string name )
		{
			string folder = Path.Combine( work, name );
			Directory.CreateDirectory( folder );
			// Two files, so a flattened widget is expected to hold exactly two entries.
			File.WriteAllText( Path.Combine( folder, "main.js" ), "print('hi');" );
			File.WriteAllText( Path.Combine( folder, "widget.xml" ), "<widget/>" );
			return folder;
		}

		// Drops path with a Converter.exe that writes more to standard output than a pipe holds.
		// A tool that waits for it without reading makes it say "blocked" on standard error after
		// ten seconds and quit.
		List<string> DropWithAChattyConverter( frmScreen f, string path )
		{
			// Compiles a program over the copied Converter.exe: it writes 1 << 20 = 1,048,576 'x'
			// characters to standard output, and its timer fires after 10000 ms to write "blocked"
			// and exit with 1.
			CompilerParameters cp = new CompilerParameters();
			cp.GenerateExecutable = true;
			cp.OutputAssembly = engineFolder + "Converter.exe";
			// The old copy is deleted first, so the compiler writes a fresh file at that path.
			File.Delete( cp.OutputAssembly );
			Assert.IsEmpty( new CSharpCodeProvider().CompileAssemblyFromSource( cp, "class C { static void Main() { var t = new System.Threading.Timer( o => { System.Console.Error.Write( \"blocked\" ); System.Environment.Exit( 1 ); }, null, 10000, -1 ); System.Console.Write( new string( 'x', 1 << 20 ) ); System.GC.KeepAlive( t ); } }" ).Errors );
			return Drop( f, path );
		}

		[Test]
		public void FirstStart_SavesTheChosenEngine()
		{
			frmScreen f = new frmScreen();
			forms.Add( f );
			// No settings file exists, so Show opens the engine file dialog, and the engine path
			// is typed into it.
			List<string> seen = Answering( f.Show, engine );
			Assert.AreEqual( new string[] { "Yahoo!Widgetエンジンのインストール先取得" }, seen );
			Assert.AreEqual( engine, Saved().WidgetEngineProgPath );
			Assert.AreEqual( engineFolder, Saved().WidgetEnginePath );
		}

		[Test]
		public void FirstStart_CancelThenNo_LeavesTheToolUnset()
		{
			frmScreen f = new frmScreen();
			forms.Add( f );
			// Answers in order: Cancel to the file dialog, OK to the not-found error, No to the
			// third box and OK to the closing message. No setting is marked done and no file is
			// written.
			List<string> seen = Answering( f.Show, DialogResult.Cancel, DialogResult.OK, DialogResult.No, DialogResult.OK );
			Assert.AreEqual( ErrorCaption + "エラー : Yahoo!Widgetエンジンが見つかりません。", seen[1] );
			StringAssert.Contains( "インストールは中止しました", seen[3] );
			Assert.AreEqual( 4, seen.Count );
			Assert.IsFalse( f.AppSetting.IsSettingEnded );
			Assert.IsFalse( File.Exists( settingFile ) );
		}

		[Test]
		public void LaterStart_RestoresTopMostAndItsCheck()
		{
			frmScreen f = Start( true );
			Assert.IsTrue( f.TopMost );
			Assert.IsTrue( Field<MenuItem>( f, "mnuiMostTop" ).Checked );
			Assert.AreEqual( engine, f.AppSetting.WidgetEngineProgPath );
		}

		[Test]
		public void LaterStart_ReportsAndDeletesBadSettings()
		{
			// an engine that is gone
			frmScreen.ToolSetting s = new frmScreen.ToolSetting();
			// The path names a folder that was never created.
			s.WidgetEngineProgPath = Path.Combine( work, "gone" ) + Sep + "YahooWidgetEngine.exe";
			s.WidgetEnginePath = Path.Combine( work, "gone" ) + Sep;
			using( FileStream fs = File.Create( settingFile ) ){
				new XmlSerializer( typeof( frmScreen.ToolSetting ) ).Serialize( fs, s );
			}
			frmScreen f = new frmScreen();
			forms.Add( f );
			// No answers are given, so every box gets No, including the first-start file dialog
			// that follows the error; the bad file is gone afterwards.
			List<string> seen = Answering( f.Show );
			StringAssert.StartsWith( ErrorCaption + "エラー : 設定ファイルのYahoo!Widgetエンジンのパスが正しくありません。", seen[0] );
			Assert.AreEqual( "Yahoo!Widgetエンジンのインストール先取得", seen[1] );
			Assert.IsFalse( File.Exists( settingFile ) );

			// a file that is not valid XML
			File.WriteAllText( settingFile, "not xml" );
			f = new frmScreen();
			forms.Add( f );
			seen = Answering( f.Show );
			StringAssert.StartsWith( ErrorCaption + "エラー : 設定XMLファイルに以下のエラーが発生しました。", seen[0] );
			Assert.AreEqual( "Yahoo!Widgetエンジンのインストール先取得", seen[1] );
			Assert.IsFalse( File.Exists( settingFile ) );
		}

		[Test]
		public void MostTopMenu_TogglesTopMostAndItsCheck()
		{
			frmScreen f = Start( false );
			MenuItem item = Field<MenuItem>( f, "mnuiMostTop" );
			item.PerformClick();
			Assert.IsTrue( f.TopMost );
			Assert.IsTrue( item.Checked );
			item.PerformClick();
			Assert.IsFalse( f.TopMost );
			Assert.IsFalse( item.Checked );
		}

		[Test]
		public void ExitMenu_ClosesAndSavesTopMost()
		{
			frmScreen f = Start( false );
			// TopMost is set directly rather than through the menu, so the saved value must come
			// from the form's current state at exit.
			f.TopMost = true;
			Assert.IsEmpty( Answering( Field<MenuItem>( f, "mnuiAppEnd" ).PerformClick ) );
			Assert.IsFalse( f.Visible );
			Assert.IsTrue( Saved().IsTopMost );
		}

		[Test]
		public void DraggingThePicture_MovesTheWindowByTheMouseTravel()
		{
			frmScreen f = Start( false );
			f.Location = new System.Drawing.Point( 100, 100 );
			Call( f, "picScreen_MouseDown", f, new MouseEventArgs( MouseButtons.Left, 1, 10, 10, 0 ) );
			Call( f, "picScreen_MouseMove", f, new MouseEventArgs( MouseButtons.Left, 0, 30, 15, 0 ) );
			// The mouse goes down at (10,10) and moves to (30,15), a travel of (20,5), so the
			// window moves from (100,100) to (120,105).
			Assert.AreEqual( new System.Drawing.Point( 120, 105 ), f.Location );
			Call( f, "picScreen_MouseUp", f, new MouseEventArgs( MouseButtons.Left, 1, 30, 15, 0 ) );
			// After MouseUp, a move with no button held leaves the window where it is.
			Call( f, "picScreen_MouseMove", f, new MouseEventArgs( MouseButtons.None, 0, 50, 50, 0 ) );
			Assert.AreEqual( new System.Drawing.Point( 120, 105 ), f.Location );
		}

		[Test]
		public void AboutMenu_ShowsTheVersion()
		{
			frmScreen f = Start( false );
			List<string> seen = Answering( Field<MenuItem>( f, "mnuiAbout" ).PerformClick, DialogResult.OK );
			Assert.AreEqual( new string[] { "バージョン情報" }, seen );
			bool shown = false;
			// Passes if any control on the About form shows the version string in its text.
			foreach( Control c in f.fAB.Controls ){
				shown |= c.Text.Contains( Application.ProductVersion );
			}
			Assert.IsTrue( shown );
		}

		[Test]
		public void SettingMenu_ShowsTheEngineAndSavesWhatTheDialogSets()
		{
			frmScreen f = Start( false );
			// Deleting the file first means that the later Saved call proves that pressing Setting
			// wrote it again.
			File.Delete( settingFile );
			string shownPath = null;
			// Runs inside the modal setting dialog: it records the path shown in the engine text
			// box, then presses Setting to close the dialog.
			Action<Form> pressSetting = delegate( Form d ){
				shownPath = ((frmSetting)d).txtEnginePath.Text;
				Field<Button>( d, "btnSetting" ).PerformClick();
			};
			Answering( Field<MenuItem>( f, "mnuiSetting" ).PerformClick, pressSetting );
			Assert.AreEqual( engine, shownPath );
			Assert.AreEqual( engine, Saved().WidgetEngineProgPath );
		}

		[Test]
		public void SettingDialog_ChooseEngine_TakesAnEngineAndCancelKeepsIt()
		{
			// A second engine in its own folder, so both the file and the derived folder can be
			// seen to change.
			string other = Path.Combine( work, "other" ) + Sep + "YahooWidgetEngine.exe";
			Directory.CreateDirectory( Path.GetDirectoryName( other ) );
			File.WriteAllText( other, "" );
			frmSetting s = SettingDialog( true );
			Button choose = Field<Button>( s, "btnChooseEngine" );
			Answering( choose.PerformClick, other );
			Assert.AreEqual( other, s.AppSet.WidgetEngineProgPath );
			// The folder is derived from the chosen file with a trailing separator, for example
			// work/other/.
			Assert.AreEqual( Path.GetDirectoryName( other ) + Sep, s.AppSet.WidgetEnginePath );
			Assert.AreEqual( other, s.txtEnginePath.Text );

			// Cancel closes the file dialog, and OK answers the "設定は変更しません。" box; the earlier
			// choice stays.
			List<string> seen = Answering( choose.PerformClick, DialogResult.Cancel, DialogResult.OK );
			Assert.AreEqual( ToolCaption + "設定は変更しません。", seen[1] );
			Assert.AreEqual( other, s.AppSet.WidgetEngineProgPath );
		}

		[Test]
		public void SettingDialog_InstallCopiesTheConverterBesideTheEngine()
		{
			File.Delete( engineFolder + "Converter.exe" );
			frmSetting s = SettingDialog( true );
			// Answers Yes to the first box, types Converter.exe's path into the file dialog, and
			// gives OK to the third box, which reports success.
			List<string> seen = Answering( Field<Button>( s, "btnToolInstall" ).PerformClick, DialogResult.Yes, Path.Combine( Application.StartupPath, "Converter.exe" ), DialogResult.OK );
			Assert.AreEqual( ToolCaption + "インストールは正常に終了しました。", seen[2] );
			Assert.IsTrue( File.Exists( engineFolder + "Converter.exe" ) );
		}

		[Test]
		public void SettingDialog_InstallRefusals()
		{
			// before an engine is set
			frmSetting s = SettingDialog( false );
			Button install = Field<Button>( s, "btnToolInstall" );
			// With the setup flag false, the install stops at a single error box.
			List<string> seen = Answering( install.PerformClick, DialogResult.OK );
			Assert.AreEqual( 1, seen.Count );
			StringAssert.StartsWith( ErrorCaption + "エラー : まだYahoo!Widgetエンジンのパス設定が終わっていない", seen[0] );

			// an existing copy beside the engine
			s.AppSet.IsSettingEnded = true;
			// The copy made in SetUp is still beside the engine, so the third box reports an error
			// instead of installing.
			seen = Answering( install.PerformClick, DialogResult.Yes, Path.Combine( Application.StartupPath, "Converter.exe" ), DialogResult.OK );
			StringAssert.StartsWith( ToolCaption + "以下のエラーが発生しました。", seen[2] );

			// a file not named Converter.exe
			File.Delete( engineFolder + "Converter.exe" );
			string otherName = Path.Combine( work, "Other.exe" );
			File.Copy( Path.Combine( Application.StartupPath, "Converter.exe" ), otherName );
			// The same program under another name is refused by name, and nothing is copied beside
			// the engine.
			seen = Answering( install.PerformClick, DialogResult.Yes, otherName, DialogResult.OK );
			StringAssert.StartsWith( ToolCaption + "Yahoo!Widgetツールを選択してください。", seen[2] );
			Assert.IsFalse( File.Exists( engineFolder + "Converter.exe" ) );

			// a Converter.exe that does not answer with its usage is deleted again
			string bad = Path.Combine( work, "bad" ) + Sep + "Converter.exe";
			Directory.CreateDirectory( Path.GetDirectoryName( bad ) );
			// A text file named Converter.exe cannot run, so the installed copy is deleted again
			// after the check fails.
			File.WriteAllText( bad, "not a program" );
			seen = Answering( install.PerformClick, DialogResult.Yes, bad, DialogResult.OK );
			StringAssert.StartsWith( ToolCaption + "Converter.exeに何らかのエラーが発生しています。", seen[2] );
			Assert.IsFalse( File.Exists( engineFolder + "Converter.exe" ) );
		}

		[Test]
		public void SettingDialog_ToolCheckFindsTheConverterBesideTheEngine()
		{
			frmSetting s = SettingDialog( true );
			Button check = Field<Button>( s, "btnToolCheck" );
			// The second box carries the result of the check.
			List<string> seen = Answering( check.PerformClick, DialogResult.OK, DialogResult.OK );
			Assert.AreEqual( ToolCaption + "インストールは正常に終了しています。", seen[1] );

			// With the copy removed, the same check ends in an error saying the install may not be
			// finished.
			File.Delete( engineFolder + "Converter.exe" );
			seen = Answering( check.PerformClick, DialogResult.OK, DialogResult.OK );
			Assert.AreEqual( ErrorCaption + "エラー : インストールが完了していない可能性があります。", seen[1] );
		}

		[Test]
		public void SettingDialog_SettingMarksAChangeOnlyWithAnEngine_CancelNever()
		{
			frmSetting s = SettingDialog( true );
			// Only a dialog whose setup flag is true marks the settings file as changed; Cancel
			// leaves the mark false even then.
			Field<Button>( s, "btnSetting" ).PerformClick();
			Assert.IsTrue( s.IsSettingFileChange );

			s = SettingDialog( false );
			Field<Button>( s, "btnSetting" ).PerformClick();
			Assert.IsFalse( s.IsSettingFileChange );

			s = SettingDialog( true );
			Field<Button>( s, "btnCancel" ).PerformClick();
			Assert.IsFalse( s.IsSettingFileChange );
		}

		[Test]
		public void DropFolder_FlattensItIntoAWidgetFile()
		{
			frmScreen f = Start( false );
			string folder = MakeWidgetFolder( "Sample.widget" );
			// Dropping work/Sample.widget is expected to create the new sibling folder work/Sample
			// holding the packed Sample.widget.
			List<string> seen = Drop( f, folder );
			Assert.IsFalse( seen.Exists( x => x.Contains( "失敗" ) ), string.Join( "\n", seen ) );
			using( ZipArchive zip = ZipFile.OpenRead( Path.Combine( work, "Sample" + Sep + "Sample.widget" ) ) ){
				Assert.AreEqual( 2, zip.Entries.Count );
				Assert.IsNotNull( zip.GetEntry( "main.js" ) );
			}
			// The chatty converter leaves no archive, so only the absence of a failure box is
			// checked: the tool must read the megabyte of output while it waits.
			seen = DropWithAChattyConverter( f, MakeWidgetFolder( "Chatty.widget" ) );
			Assert.IsFalse( seen.Exists( x => x.Contains( "失敗" ) ), string.Join( "\n", seen ) );
		}

		[Test]
		public void DropFile_UnflattensItIntoAFolder()
		{
			frmScreen f = Start( false );
			string file = Path.Combine( work, "Sample.widget" );
			// The archive is made from a separate folder, so any files found under work/Sample
			// come from the unpacking.
			ZipFile.CreateFromDirectory( MakeWidgetFolder( "src" ), file );
			List<string> seen = Drop( f, file );
			Assert.IsFalse( seen.Exists( x => x.Contains( "失敗" ) ), string.Join( "\n", seen ) );
			// Unpacking goes to work/Sample/Sample.widget/, the folder the converter creates from
			// the file's name.
			Assert.AreEqual( "<widget/>", File.ReadAllText( Path.Combine( work, "Sample" + Sep + "Sample.widget" + Sep + "widget.xml" ) ) );
			Assert.IsTrue( File.Exists( Path.Combine( work, "Sample" + Sep + "Sample.widget" + Sep + "main.js" ) ) );
			// An empty file is enough here, because the chatty converter ignores its arguments.
			File.WriteAllText( Path.Combine( work, "Chatty.widget" ), "" );
			seen = DropWithAChattyConverter( f, Path.Combine( work, "Chatty.widget" ) );
			Assert.IsFalse( seen.Exists( x => x.Contains( "失敗" ) ), string.Join( "\n", seen ) );
		}

		[Test]
		public void DropRules_RefuseOrIgnoreWhatTheToolCannotConvert()
		{
			frmScreen f = Start( false );
			string folder = MakeWidgetFolder( "Sample.widget" );

			// a name with a non-ASCII character
			string japanese = MakeWidgetFolder( "日本.widget" );
			// A non-ASCII name is refused with one box, and no output folder is made.
			List<string> seen = Drop( f, japanese );
			Assert.AreEqual( new string[] { ErrorCaption + "エラー : 現在ツールが日本語を含むファイル名、フォルダ名には対応しておりません。" }, seen );
			Assert.IsFalse( Directory.Exists( Path.Combine( work, "日本" ) ) );

			// two items, a name that does not end in .widget, and a drop before setup
			Assert.IsEmpty( Drop( f, folder, japanese ) );
			Assert.IsEmpty( Drop( f, MakeWidgetFolder( "Sample.widget.bak" ) ) );
			f.AppSetting.IsSettingEnded = false;
			Assert.IsEmpty( Drop( f, folder ) );
			Assert.IsFalse( Directory.Exists( Path.Combine( work, "Sample" ) ) );

			// an existing output folder, and No to going on
			f.AppSetting.IsSettingEnded = true;
			// An output folder that already exists leads to a question; the default No answer
			// makes the second box the cancel message, and no widget file is written.
			Directory.CreateDirectory( Path.Combine( work, "Sample" ) );
			seen = Drop( f, folder );
			Assert.AreEqual( ErrorCaption + "Widgetファイルの作成は中止しました。", seen[1] );
			Assert.IsFalse( File.Exists( Path.Combine( work, "Sample" + Sep + "Sample.widget" ) ) );
		}

		[Test]
		public void Drop_ConverterErrorOutputGivesTheFailureBox()
		{
			frmScreen f = Start( false );
			string file = Path.Combine( work, "Broken.widget" );
			// Extraction of a file that is not a zip fails, and the converter reports it on
			// standard error, which gives exactly one failure box.
			File.WriteAllText( file, "not a zip archive" );
			List<string> seen = Drop( f, file );
			Assert.AreEqual( 1, seen.Count );
			StringAssert.StartsWith( ErrorCaption + "Widgetファイルの展開に失敗しました。", seen[0] );
		}

		[Test]
		public void PathRules_EngineFileAndFolderOfAPath()
		{
			// This name ends in the engine's file name but has a prefix, so it is expected to fail
			// the check.
			string named = Path.Combine( work, "MyYahooWidgetEngine.exe" );
			File.WriteAllText( named, "" );
			// Both forms carry these helpers, and they are checked alike.
			foreach( Form form in new Form[] { new frmScreen(), new frmSetting() } ){
				forms.Add( form );
				Assert.IsTrue( (bool)Call( form, "IsYahooWidgetEngineFileExist", engine ) );
				Assert.IsFalse( (bool)Call( form, "IsYahooWidgetEngineFileExist", named ) );
				Assert.IsFalse( (bool)Call( form, "IsYahooWidgetEngineFileExist", Path.Combine( work, "YahooWidgetEngine.exe" ) ) );

				// Both a file's full path and a folder that already ends in a separator come back
				// as that folder with a trailing separator.
				Assert.AreEqual( engineFolder, Call( form, "GetFileFullPathToPath", engine ) );
				Assert.AreEqual( engineFolder, Call( form, "GetFileFullPathToPath", engineFolder ) );
				object folder = null;
				// A folder path without a trailing separator runs under Answering, so any box it
				// opens gets OK, and the result still gains the separator.
				Answering( () => folder = Call( form, "GetFileFullPathToPath", work ), DialogResult.OK );
				Assert.AreEqual( work + Sep, folder );
			}
		}
	}
}
