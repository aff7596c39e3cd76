namespace selnoVik {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	public class EvviMexEntryLog : EvviMexLogState {

		public EvviMexEntryLog([Optional]string logMessage, [CallerMemberName]string memberName = "") : base(logMessage, memberName) {

			LogSequence = LogSequenceType.Entry;
		}
	}
}
