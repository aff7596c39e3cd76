/*
 * Builds a log state that marks exit from a method, taking the calling member's name when none is
 * passed.
 */
namespace selnoVik {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	public class EaSieEntryLog : EaSieLogState {

		public EaSieEntryLog([Optional]string logMessage, [CallerMemberName]string memberName = "") : base(logMessage, memberName) {

			// Replaces the Default sequence value that the base constructor stored.
			LogSequence = LogSequenceType.Entry;
		}
	}
}
