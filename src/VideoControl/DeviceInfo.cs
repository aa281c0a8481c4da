/*
 * One camera of the device list: its name, its index in the list, and the vendor and product ids
 * that its name carries ("...vid_1a3c&pid_1025..." gives "1a3c1025", the form DeviceType uses).
 */
using System.Text.RegularExpressions;

namespace DaltaTix
{
	public class DeviceInfo
	{
		private string name;

		public DeviceInfo(string name, int index)
		{
			this.name = name;
			Index = index;
			Match m = Regex.Match(name, "vid_([0-9a-f]{4}).*pid_([0-9a-f]{4})", RegexOptions.IgnoreCase);
			VidPid = m.Success ? (m.Groups[1].Value + m.Groups[2].Value).ToLowerInvariant() : string.Empty;
		}

		public int Index { get; private set; }

		public string VidPid { get; private set; }

		public override string ToString()
		{
			return name;
		}
	}
}
