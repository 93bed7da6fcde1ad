using System;

namespace BraviNo.Rest.PerfServer
{
	class ArgParser
	{
		public CmdLineArgument Parse( string cmdline )
		{
			// Needs at least three space-separated tokens. The first is ignored, the second is the
			// port, the third "true" or "false". For example, "app 8080 true" gives TCP on port
			// 8080. Fewer tokens or bad values throw.
			var argv = cmdline.Split( " ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
			int port = Convert.ToInt32( argv[ 1 ] );
			bool tcp = Convert.ToBoolean( argv[ 2 ] );

			return new CmdLineArgument { IsTcp = tcp, PortNumber = port };
		}
	}

	class CmdLineArgument
	{
		public bool IsTcp { get; set; }
		public int PortNumber { get; set; }
	}
}
