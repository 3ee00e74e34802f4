using System.Runtime.InteropServices;
namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// ComVisible(false) keeps this class and its enum out of COM type export.
    /// </summary>
    [ComVisible(false)]
    public class ObvaRo4HWDefs
    {
        /// <summary>
        /// Instruction codes to send to the CPLD owned by the CPLD block
        /// </summary>
        [ComVisible(false)]
        public enum CPLDInstruction : byte
        {
            /// <summary>
            /// Clear the simulation, all lamps off
            /// </summary>
            RESET = 0x00,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR0. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR0 = 0x02,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR1. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR1 = 0x03,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR2. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR2 = 0x04,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR3. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR3 = 0x05,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR4. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR4 = 0x06,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR5. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR5 = 0x07,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR6. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR6 = 0x08,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR7. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR7 = 0x09,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR8. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR8 = 0x0a,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR9. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR9 = 0x0b,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR10. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR10 = 0x0c,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR11. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR11 = 0x0d,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR12. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR12 = 0x0e,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR13. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR13 = 0x0f,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR14. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR14 = 0x10,
            ///	<summary>
            ///Enable the repeater and high power LEDs A, set to option IR15. This does not effect the WAVEFORM_GENERATOR_ON or LCD port
            ///</summary>
            ENABLE_IR15 = 0x11,
            ///	<summary>
            ///Enable the repeater and IR modules. Both set to option IR0. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or high power led module
            ///</summary>
            ENABLE_IRALL = 0x12,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR0. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_IRHP = 0x13,
            ///	<summary>
            ///Put the repeater and High Power modules into input mode
            ///</summary>
            LEARN_IR_IN = 0x14,
            ///	<summary>
            ///Reset the CPLD and place all outputs into a state of conduction probably to gnd. This puts the device into a known state
            ///</summary>
            RC_IR_IN = 0x15,
            ///	<summary>
            ///Enable the front panel visual LEDS to be equal to the IR envelope
            ///</summary>
            VIS_LED_EQ_IR = 0x17,
            ///	<summary>
            ///Enable the front panel visual LEDS to be not equal to the IR envelope
            ///</summary>
            VIS_LED_NE_IR = 0x18,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR0. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR0 = 0x20,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR1. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR1 = 0x21,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR2. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR2 = 0x22,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR3. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR3 = 0x23,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR4. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR4 = 0x24,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR5. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR5 = 0x25,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR6. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR6 = 0x26,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR7. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR7 = 0x27,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR8. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR8 = 0x28,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR9. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR9 = 0x29,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR10. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR10 = 0x2a,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR11. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR11 = 0x2b,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR12. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR12 = 0x2c,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR13. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR13 = 0x2d,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR14. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR14 = 0x2e,
            ///	<summary>
            ///Enable the high power IR modules. Both set to option IR15. This does not effect the WAVEFORM_GENERATOR_ON or LCD port or High power module
            ///</summary>
            ENABLE_HPIR15 = 0x2f,
        }
    }
}
