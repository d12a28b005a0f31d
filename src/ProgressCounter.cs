/*
 * Turns Windows Installer progress messages into one Progress value from 0 to 1. ProcessMessage
 * sends Progress records to JustProgress, where field 1 picks the kind: a reset per phase, setting
 * a step for ActionData, moving the counter, or extending the total. The completed count runs up
 * or down by the phase's direction, and UpdateProgress maps it into weighted per-phase segments
 * that Percentage and CalcValue read.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;

namespace EmbeddedUI {
	public class ProgressCounter {
		long total, completed;
		int actionStep;
		bool enableActionData;
		bool hasRollback;
		double oldProgress;

		public bool Preparing { get; private set; }

		public bool MoveForward { get; private set; } = true;

		public string Dump() {
			return string.Format("Phs:{0},Sip:{6}  Tot:{1},Pos:{2},Fwd:{3}  Act:{4},Stp:{5}",
				currentPhase, total, completed, MoveForward, enableActionData, actionStep, Preparing);
		}

		public double Progress { get; private set; }

		int currentPhase = -1;

		public bool ProcessMessage(InstallMessage messageType, Record messageData) {
			bool handled = true;

			switch (messageType) {
				case InstallMessage.ActionStart: {
						if (enableActionData) {
							enableActionData = false;
						}
					}
					break;
				case InstallMessage.ActionData: {
						if (enableActionData) {
							JustMove(actionStep);
						}
					}
					break;
				case InstallMessage.Progress: {
						if (messageData != null) {
							JustProgress(messageData);
						}
					}
					break;
				default:
					handled = false;
					break;
			}
			return handled;
		}

		/// <summary>
		/// raw is cast to unsigned, so -1 becomes 4294967295. completed is clamped to the range 0
		/// to Int64.MaxValue in both directions.
		/// </summary>
		private void JustMove(int raw) {
			uint value = (uint)raw;
			if (MoveForward) {
				if (completed <= Int64.MaxValue - value) {
					completed += value;
				} else {
					completed = Int64.MaxValue;
				}
			} else {
				if (completed - value >= 0) {
					completed -= value;
				} else {
					completed = 0;
				}
			}

			UpdateProgress();
		}

		private bool JustProgress(Record message) {
			if (message.FieldCount < 1) {
				return false;
			}
			int code = message.GetInteger(1);
			switch (code) {
				case 0: // ProgressStarts
					// The phase counter advances before the field count is checked, so a reset
					// record that is too short still counts as a phase.
					currentPhase++;
					if (message.FieldCount < 4) {
						return false;
					}

					// total - (windows update) bytes, install - ( file lock on ...msp) ticks
					total = (uint)message.GetInteger(2);
					// mock value for progress bar
					if (currentPhase == 0 && total <= Int64.MaxValue - 50 /*as int64*/) {
						// Only the first phase gets 50 extra ticks: with total 100, completing all
						// 100 gives r = 100/150, about 0.67 of the first segment.
						total += 50; // at least step times in the begining
					}

					// Field 3 being zero means forward. A backward phase starts full and counts
					// down, and hasRollback stays set for all later phases.
					MoveForward = message.GetInteger(3) == 0;
					completed = MoveForward ? 0 : total;

					enableActionData = false;
					hasRollback |= !MoveForward;
					Preparing = message.GetInteger(4) == 1;

					// In the third phase (index 2), a small forward total under 1000 makes each
					// ActionData message move the counter one tick.
					if (currentPhase == 2 && total > 0 && total < 1000 && !enableActionData && MoveForward) {
						enableActionData = true;
						actionStep = 1;
					}
					UpdateProgress(reset: true);
					break;
				case 1: // ProgressIncrement
					if (message.FieldCount < 3) {
						return false;
					}
					// A nonzero field 3 makes each later ActionData message move the counter by
					// field 2, and zero turns that off.
					if (message.GetInteger(3) == 0) {
						enableActionData = false;
					} else {
						enableActionData = true;
						actionStep = message.GetInteger(2);
					}
					break;
				case 2: // ProgressActionData
					// Moves that arrive before any reset message are ignored.
					if (currentPhase < 0) {
						return false;
					}
					if (message.FieldCount < 2) {
						return false;
					}
					JustMove(message.GetInteger(2));
					break;
				case 3: // ProgressConfiguration
					int extension = message.GetInteger(2);
					total += extension;
					break;
				default:
					return false;
			}
			return true;
		}

		private void UpdateProgress(bool reset = false) {
			// These are the phase weights, and they sum to 1. In phase 1, with 40 of 80 done,
			// Progress = 0.25 + 0.7 * 0.5 = 0.6.
			double[] segments = { 0.25, 0.7, 0.05 };

			// undefined Rollback scenario
			if (currentPhase == 2 && reset && total == 0 && MoveForward) {
				Progress = 1.0;
			} else if ((hasRollback || currentPhase > 2) && total != 0) {
				// After a rollback or past phase three the bar shows the raw ratio with no
				// segments, e.g. 30 of 60 gives 0.5; an empty phase leaves it as it was.
				Progress = (double)completed / total;
			} else if (currentPhase >= 0 && total > 0) {
				double r = (double)completed / total;
				Progress = segments[currentPhase] * r;
				for (int i = 0; i < currentPhase; i++) {
					Progress += segments[i];
				}
				if (Progress > 1.0) {
					Progress = 1.0;
				}
			}
			oldProgress = Progress;
		}

		public int Percentage() {
			// A negative result is mirrored and anything over 100 is capped: -0.12 gives 12 and
			// 1.3 gives 100.
			int percent = (int)Math.Round(Progress * 100);
			if (percent < 0 || percent > 100) {
				// behaviour for rollback while uninstalling any component
				if (percent < 0) {
					percent *= -1;
				}
				if (percent > 100) {
					percent = 100;
				}
			}
			return percent;
		}

		public double CalcValue(double min, double max) {
			// This maps Progress linearly onto a range: with min 0, max 200 and Progress 0.6 it
			// gives 120.
			return min + Progress * (max - min);
		}
	}
}
