/*
 * Keeps a bounded, thread-shared record of recent byte messages sent or received, each stamped
 * with local time and a direction. AddMessage appends an entry, then trims the oldest under a lock
 * so that at most queueLength (100) remain after each trim. DumpQueue empties the record into one
 * text block, with one bracketed line per entry.
 */
namespace ObvaRo.StreamIO {
	using System;
	using System.Collections.Concurrent;
	using System.Text;
	using ObvaRo.Util;

	public class CommsLog {
		public enum CommsLogEntryDirectionEnum {
			IN,
			OUT
		}

		public struct CommsLogQEntry {
			public CommsLogEntryDirectionEnum direction;
			public DateTime timestamp;
			public byte[] data;
		}
		private readonly ConcurrentQueue<CommsLogQEntry> history = new ConcurrentQueue<CommsLogQEntry>();
		private readonly object queueLock = new object();

		public const int queueLength = 100;

		/// <summary>
		/// The caller's array is stored by reference, so later changes to it show up in the dump.
		/// </summary>
		public void AddMessage(CommsLogEntryDirectionEnum direction, byte[] data) {
			CommsLogQEntry qEntry = new CommsLogQEntry() {
				direction = direction,
				timestamp = DateTime.Now,
				data = data
			};
			this.history.Enqueue(qEntry);
			lock (this.queueLock) {
				// Dequeue takes from the head, so the oldest entries go first; for example, the
				// 101st message pushes out the first.
				while (this.history.Count > queueLength) {
					if (!this.history.TryDequeue(out CommsLogQEntry _)) {
						// stop trying to dequeue if unsuccessful
						break;
					}
				}
			}
		}					

		public String DumpQueue() {
			StringBuilder strBuffer = new StringBuilder();
			lock (this.queueLock) {
				// Dumping is destructive: every printed entry is removed, so a second call made
				// right away returns an empty string unless new messages have arrived.
				while (this.history.Count > 0) {
					if (!this.history.TryDequeue(out CommsLogQEntry entry)) {
						continue;
					}
					strBuffer.Append(string.Format("[{0:T} ", entry.timestamp) + FormatConversion.ByteArrayToHexCharacterString(entry.direction.ToString(), entry.data) + "]\n");
				}
			}
			return strBuffer.ToString();
		}
	}
}
