using System;

namespace BraviNo.Rest.PerfServer
{
	class ArgParser
	{
		public CmdLineArgument Parse( string cmdline )
		{
			// The last two space-separated tokens are the port and "true" or "false". For example,
			// "app 8080 true" gives TCP on port 8080. Fewer tokens or bad values throw.
			var argv = cmdline.Split( " ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
			// The arguments are the last two tokens, so a program path with spaces does not shift
			// them.
			int port = Convert.ToInt32( argv[ argv.Length - 2 ] );
			bool tcp = Convert.ToBoolean( argv[ argv.Length - 1 ] );

			return new CmdLineArgument { IsTcp = tcp, PortNumber = port };
		}
	}

	class CmdLineArgument
	{
		public bool IsTcp { get; set; }
		public int PortNumber { get; set; }
	}
}
