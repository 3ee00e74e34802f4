/*
 * A macro step that logs, then plays the console beep NumTimes at Pitch for Duration ms each on a
 * worker task; Clone copies Position and Pause with the beep settings.
 */
namespace ObvaRo.Macro
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Beeps NumTimes at the pitch given, each beep Duration ms long.
    /// </summary>
    public class BeepAction : MacroAction
    {
        public enum BeepPitch
        {
            /// <summary>
            /// Each value is the tone frequency in hertz passed to Console.Beep; each step up
            /// doubles it, one octave higher.
            /// </summary>
            LOW = 440,
            MEDIUM = 880,
            HIGH = 1760
        }

        public BeepAction()
        {
            Pitch = BeepPitch.MEDIUM;
            NumTimes = 1;
            Duration = 200;
        }

        public BeepPitch Pitch { get; set; }

        public int NumTimes { get; set; }

        public int Duration { get; set; }

        public override Task ExecuteAsync()
        {
            Log("Beep: " + Pitch + ", " + NumTimes + " times");
            return Task.Run(() =>
            {
                // A NumTimes of zero or less plays nothing, but the task still completes.
                for (int i = 0; i < NumTimes; i++)
                {
                    Console.Beep((int)Pitch, Duration);
                }
            });
        }

        public override object Clone()
        {
            return new BeepAction { Position = Position, Pause = Pause, Pitch = Pitch, NumTimes = NumTimes, Duration = Duration };
        }
    }
}
