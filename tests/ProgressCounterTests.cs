/*
 * Checks how ProgressCounter turns the installer's Progress, ActionStart and ActionData records
 * into the bar's percentage. All tests in a class instance share one counter, and Start, Move and
 * Send feed it records in sequence. Each assertion therefore depends on every message sent before
 * it, in that order.
 */
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using Record = Microsoft.Deployment.WindowsInstaller.Record;

namespace EmbeddedUI.Tests
{
    /// <summary>The installer's progress records, in the order the progress page receives them.</summary>
    public class ProgressCounterTests
    {
        readonly ProgressCounter counter = new ProgressCounter();

        /// <summary>
        /// Each argument becomes one field, starting at field 1, so field 0, the format string,
        /// stays empty; the answer is whether the counter handled the message.
        /// </summary>
        bool Send(InstallMessage type, params object[] fields) => counter.ProcessMessage(type, new Record(fields));

        // Progress subtype 0: a new phase of that many ticks.
        void Start(int total, bool backward = false) => Send(InstallMessage.Progress, 0, total, backward ? 1 : 0, 0);

        // Progress subtype 2: ticks done.
        void Move(int ticks) => Send(InstallMessage.Progress, 2, ticks);

        [Fact]
        public void PhasesAreWeighted25And70And5Percent()
        {
            Start(100);
            Move(100);
            Assert.Equal(17, counter.Percentage()); // the first phase has 50 extra ticks: 100 of 150
            Move(50);
            Assert.Equal(25, counter.Percentage());

            Start(200);
            Move(100);
            // The second phase is weighted 70: 25 + 70 × 100/200 = 60.
            Assert.Equal(60, counter.Percentage());
            Move(100);

            Start(2000);
            Send(InstallMessage.ActionData); // a large third phase moves only by its ticks
            // Both earlier phases are full here, so 25 + 70 = 95 before the third phase moves.
            Assert.Equal(95, counter.Percentage());
            Move(2000);
            Assert.Equal(100, counter.Percentage());
        }

        [Fact]
        public void SmallThirdPhaseAdvancesOneTickPerActionData()
        {
            Start(100);
            Move(150);
            Start(100);
            Move(100);
            Start(10);

            for (int i = 0; i < 4; i++)
                Send(InstallMessage.ActionData);
            // Four ActionData messages are four ticks of ten in the phase weighted 5: 95 + 5 ×
            // 4/10 = 97.
            Assert.Equal(97, counter.Percentage());

            Send(InstallMessage.ActionStart, "CreateShortcuts");
            Send(InstallMessage.ActionData);
            Assert.Equal(97, counter.Percentage());
        }

        [Fact]
        public void ProgressIncrementSetsTheActionDataStep()
        {
            Start(100);
            Move(150);
            Start(100);

            // Subtype 1 with field 3 = 1 makes each ActionData move the bar by field 2, here 10
            // ticks.
            Send(InstallMessage.Progress, 1, 10, 1);
            Send(InstallMessage.ActionData);
            Send(InstallMessage.ActionData);
            // Two steps of 10 in the 100-tick second phase: 25 + 70 × 20/100 = 39.
            Assert.Equal(39, counter.Percentage());

            // Field 3 = 0 turns the step off, so the ActionData that follows moves nothing.
            Send(InstallMessage.Progress, 1, 10, 0);
            Send(InstallMessage.ActionData);
            Assert.Equal(39, counter.Percentage());
        }

        [Fact]
        public void BackwardPhaseCountsDownThenShowsThePlainRatio()
        {
            Start(100);
            Move(75);

            Start(200, backward: true);
            Assert.False(counter.MoveForward);
            // A backward phase starts full and counts down: after 50 of 200 ticks, (200 − 50)/200
            // = 75.
            Assert.Equal(100, counter.Percentage());
            Move(50);
            Assert.Equal(75, counter.Percentage());

            Start(100);
            Move(30);
            Assert.True(counter.MoveForward);
            // After the backward phase, this phase is not weighted: 30 of 100 ticks gives 30.
            Assert.Equal(30, counter.Percentage());

            Start(0); // an empty phase leaves the bar where it was
            Assert.Equal(30, counter.Percentage());
        }

        [Theory]
        [InlineData(-100, 100)] // fewer ticks left than done: capped
        [InlineData(-750, 50)] // a negative total: the sign is dropped
        public void PercentageFoldsValuesOutsideTheRange(int extension, int expected)
        {
            Start(200, backward: true); // 250 ticks, all done
            Send(InstallMessage.Progress, 3, extension); // subtype 3 changes the total
            Move(0);

            Assert.Equal(expected, counter.Percentage());
        }

        [Fact]
        public void MessagesItDoesNotHandleAnswerFalse()
        {
            Assert.False(Send(InstallMessage.Info, "Action ended"));
            Assert.False(Send(InstallMessage.CommonData, 2, 1));
            // ActionData is handled even though no phase was started.
            Assert.True(Send(InstallMessage.ActionData, "file.dll"));
        }
    }
}
