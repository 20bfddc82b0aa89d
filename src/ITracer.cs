/*
 * Declares trace severity levels, a public support hook that supplies output, host name and level,
 * and an internal tracer with one method per severity.
 */
using System;

namespace IXVEVO.JamServices.Libraries.Wpp
{
	/// <summary>
	/// Declaration order runs from OFF through ALL.
	/// </summary>
	public enum TracerLevel
	{
		OFF,
		FATAL,
		ERROR,
		WARN,
		INFO,
		DEBUG,
		VERBOSE,
		ALL,
	}

	public interface ITracerSupport
	{
		void WriteLine(string msg);
		string HostName { get; }
		TracerLevel Level { get; }
	}

    internal interface ITracer
    {
        void ErrorMsg(string msg);
        void ErrorMsg(string msg, Exception e);

		void WarningMsg(string msg);

        void InfoMsg(string msg);

        void DebugMsg(string msg);

        void VerboseMsg(string msg);

        bool IsVerboseEnabled { get; }
    }
}
