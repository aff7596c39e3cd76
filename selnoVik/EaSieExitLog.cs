namespace selnoVik {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	public class EvviMexExitLog : EvviMexLogState {

		public EvviMexExitLog([Optional] string logMessage, [CallerMemberName]string memberName = "") : base(logMessage, memberName) {

			LogSequence = LogSequenceType.Exit;
		}
	}
}
