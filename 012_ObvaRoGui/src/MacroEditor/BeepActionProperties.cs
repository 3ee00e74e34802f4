/*
 * Holds an editable copy of a beep action's pitch, repeat count and duration, labelled and grouped
 * under Beep for property display. The constructor copies the action's values, the setters clamp
 * the count and duration, and the action changes only when PushState writes the copies back.
 */
using ObvaRo.Macro;
using System.ComponentModel;


namespace ObvaRo.Gui.MacroEditor
{
    public class BeepActionProperties : IProperties
    {
        protected BeepAction beepAction;
        protected BeepAction.BeepPitch pitch;
        protected int noTimes;
        protected int duration;


        public BeepActionProperties(BeepAction initBeepAction)
        {
            // The same action is kept so PushState writes edits back to it.
            this.beepAction = initBeepAction;

            this.pitch = beepAction.Pitch;
            this.noTimes = beepAction.NumTimes;
            this.duration = beepAction.Duration;
        }

        [Description("The pitch of the beep."),
        Category("Beep")]
        public BeepAction.BeepPitch Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                this.pitch = value;
            }
        }

        [Description("The number of times the beep is to be played."),
        Category("Beep")]
        public int NumTimes
        {
            get
            {
                return noTimes;
            }
            set
            {
                this.noTimes = value;
                // The count stays within 1 to 20, so 0 becomes 1 and 25 becomes 20.
                if (noTimes < 1) noTimes = 1;
                if (noTimes > 20) noTimes = 20;
            }

        }

        [Description("The duration of the beep (in ms)."),
        Category("Beep")]
        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                this.duration = value;
                // The duration stays within 50 to 10000 ms, so 20 becomes 50.
                if (duration < 50) duration = 50;
                if (duration > 10000) duration = 10000;
            }
        }

        #region IProperties Members

        public void PushState()
        {
            // All three copies are written, so unedited values go back unchanged.
            this.beepAction.Pitch = pitch;
            this.beepAction.NumTimes = noTimes;
            this.beepAction.Duration = duration;
        }

        #endregion
    }

}
