/*
 * Builds a log state that marks entry into a method, taking the calling member's name when none is
 * passed.
 */
namespace selnoVik {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	public class EaSieExitLog : EaSieLogState {

		public EaSieExitLog([Optional] string logMessage, [CallerMemberName]string memberName = "") : base(logMessage, memberName) {

			// Replaces the Default sequence value that the base constructor stored.
			LogSequence = LogSequenceType.Exit;
		}
	}
}
