/*
 * Holds one agent's status, display color, machine name, ID and process ID as strings. Each setter
 * goes through RaiseAndSetIfChanged, which stores the value and raises a change notification only
 * when the value differs, so bound views update in place.
 */
using ReactiveUI;

namespace BraviNo.Rest.PerfServer
{
	public class PerfClientViewModel : ReactiveObject
	{
		public string Status
		{
			get
			{
				return _Status;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.Status, ref _Status, value );
			}
		}
		string _Status;



		public string Color
		{
			get
			{
				return _Color;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.Color, ref _Color, value );
			}
		}
		string _Color;



		public string MachineName
		{
			get
			{
				return _MachineName;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.MachineName, ref _MachineName, value );
			}
		}
		string _MachineName;



		public string ID
		{
			get
			{
				return _ID;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.ID, ref _ID, value );
			}
		}
		string _ID;



		/// <summary>
		/// This is a string, so callers convert the numeric process ID with ToString before
		/// assigning it.
		/// </summary>
		public string ProcessID
		{
			get
			{
				return _ProcessID;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.ProcessID, ref _ProcessID, value );
			}
		}
		string _ProcessID;




	}
}
