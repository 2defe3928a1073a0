// Stand-in for the widget engine's command-line converter (Converter.exe), which cannot be had
// here. Written from the tool's callers: a widget file is a zip archive.
//   Converter -unflat "<name>.widget" -o "<outdir>"  extracts it into <outdir>/<name>.widget/
//   Converter -flat "<name>.widget" -o "<outdir>"    packs that folder into <outdir>/<name>.widget
// Usage and every error go to standard error with a non-zero exit; success writes nothing there.
using System;
using System.IO;
using System.IO.Compression;

namespace Converter
{
	public class Converter
	{
		static int Main( string[] args )
		{
			if( args.Length != 4 || ( args[0] != "-unflat" && args[0] != "-flat" ) || args[2] != "-o" ){
				Console.Error.WriteLine( "Usage: Converter (-unflat|-flat) <name>.widget -o <outdir>" );
				return 1;
			}
			string output = Path.Combine( args[3], Path.GetFileName( args[1] ) );
			try{
				if( args[0] == "-unflat" ){
					ZipFile.ExtractToDirectory( args[1], output );
				}else{
					ZipFile.CreateFromDirectory( args[1], output );
				}
			}catch( Exception ex ){
				Console.Error.WriteLine( "Error: " + ex.Message );
				return 2;
			}
			return 0;
		}
	}
}
