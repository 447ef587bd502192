// Stand-in for CeVIO.Talk.RemoteService, the remote-control library of CeVIO Creative Studio (a host program
// that no registry here serves). It has only the members that Yukarinette and CeVIOPlugin call, and no CeVIO
// behind it: no cast is available and StartHost answers NotRegistered, as the real library does where
// CeVIO Creative Studio is not installed, so the CeVIO plug-in reports that and stays off.
using System.Collections.Generic;

namespace CeVIO.Talk.RemoteService
{
	public enum HostStartResult { Succeeded, NotRegistered, FileNotFound, StartingFailed, HostError }

	public enum HostCloseMode { Default, Interrupt }

	public static class ServiceControl
	{
		public static HostStartResult StartHost(bool noWait)
		{
			return HostStartResult.NotRegistered;
		}

		public static void CloseHost(HostCloseMode mode)
		{
		}
	}

	public static class TalkerAgent
	{
		public static string[] AvailableCasts { get { return new string[0]; } }
	}

	public class TalkerComponent
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public uint Value { get; set; }
	}

	public class SpeakingState
	{
		public void Wait()
		{
		}
	}

	public class Talker
	{
		public Talker(string cast)
		{
			Cast = cast;
			Components = new List<TalkerComponent>();
		}

		public string Cast { get; set; }
		public uint Volume { get; set; }
		public uint Speed { get; set; }
		public uint Tone { get; set; }
		public uint Alpha { get; set; }
		public uint ToneScale { get; set; }
		public List<TalkerComponent> Components { get; private set; }

		public SpeakingState Speak(string text)
		{
			return new SpeakingState();
		}
	}
}
