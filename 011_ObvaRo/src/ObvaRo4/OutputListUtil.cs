/*
 * Keeps track of which IR ports are active and at what power for one device type, and converts
 * between power representations. ObvaRo-X and ObvaRo4 MK-III/MK-IV devices keep an OutputList of
 * port and percentage pairs. ObvaRo4 MK-I/MK-II devices keep an array of four-step OutputPower
 * values indexed by port. SetIROutput, RemoveIROutput and GetIROutputs test the device type on
 * every call to choose the store, and SetIROutput and RemoveIROutput throw for types in neither
 * group. The static helpers convert between OutputPower arrays, integer level arrays and
 * OutputLists, so one state can be passed to devices that expect another format.
 */
using System;
using System.Linq;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Utility class to ensures that the supported commands are used on the hardware device for which the port is intended.
    /// </summary>
    public class OutputListUtil
    {
        private readonly LocationInfo.ObvaRoType rrType;
        private readonly int numIROutputs;

        /// <summary>
        /// Indexed by port number minus one, and used only for MK-I/MK-II devices.
        /// </summary>
        private OutputPower[] outputPwrState;

        /// <summary>
        /// GetIROutputs returns this same instance, so edits the caller makes to the returned list
        /// change the stored state.
        /// </summary>
        private OutputList outputList;

        public OutputListUtil(LocationInfo.ObvaRoType rrType, int numIROutputs)
        {
            this.rrType = rrType;
            this.numIROutputs = numIROutputs;

            // Types that match neither test get no store. For such types GetIROutputs returns an
            // empty list, because the array conversion treats null as empty.
            if (LocationInfo.IsObvaRoX(rrType) || (LocationInfo.IsObvaRo4(rrType) && (LocationInfo.IsMKIV(rrType) || LocationInfo.IsMKIII(rrType)) || LocationInfo.IsObvaRoPico(rrType)))
            {
                outputList = new OutputList();
            }
            else if (LocationInfo.IsObvaRo4(rrType))
            {
                if (LocationInfo.IsMKI(rrType) || LocationInfo.IsMKII(rrType))
                {
                    outputPwrState = new OutputPower[numIROutputs];
                }
            }
        }

        public OutputList GetIROutputs()
        {
            if (LocationInfo.IsObvaRoX(rrType) || (LocationInfo.IsObvaRo4(rrType) && (LocationInfo.IsMKIV(rrType) || LocationInfo.IsMKIII(rrType))))
            {
                return outputList;
            }
            else
            {
                return OutputPowerArrayToOutputList(outputPwrState);
            }
        }

        public void SetIROutput(int port, int power)
        {
            if (LocationInfo.IsObvaRoX(rrType) || (LocationInfo.IsObvaRo4(rrType) && (LocationInfo.IsMKIV(rrType) || LocationInfo.IsMKIII(rrType))))
            {
                if (outputList == null)
                    outputList = new OutputList();
                // SingleOrDefault throws if a port appears more than once. This method never adds
                // duplicates, but a caller editing the list returned by GetIROutputs could.
                var part = outputList.SingleOrDefault(op => op.PortNumber == port);
                if (part == null)
                {
                    outputList.Add(new OutputPort(port, power));
                }
                else
                {
                    // The existing entry is updated in place so each port appears only once.
                    part.PowerLevel = power;
                }
                return;
            }
            else if (LocationInfo.IsObvaRo4(rrType))
            {
                if (LocationInfo.IsMKI(rrType) || LocationInfo.IsMKII(rrType))
                {
                    if (outputPwrState == null)
                        outputPwrState = new OutputPower[numIROutputs];
                    // Only four levels are kept, so power 50 is stored as MEDIUM and later read
                    // back as 52. Port 0, or a port above numIROutputs, throws
                    // IndexOutOfRangeException here, whereas the list branch accepts any port
                    // number.
                    outputPwrState[port - 1] = IntToOutputPower(power);
                    return;
                }
            }

            throw new ObvaRoException("The hardware device type does not support this operation.");
        }

        public void RemoveIROutput(int port)
        {
            if (LocationInfo.IsObvaRoX(rrType) || (LocationInfo.IsObvaRo4(rrType) && (LocationInfo.IsMKIV(rrType) || LocationInfo.IsMKIII(rrType))))
            {
                if (outputList == null)
                    outputList = new OutputList();
                var part = outputList.SingleOrDefault(op => op.PortNumber == port);
                if (part != null)
                {
                    outputList.Remove(part);
                }
                return;
            }
            else if (LocationInfo.IsObvaRo4(rrType))
            {
                if (LocationInfo.IsMKI(rrType) || LocationInfo.IsMKII(rrType))
                {
                    if (outputPwrState == null)
                        outputPwrState = new OutputPower[numIROutputs];
                    // OFF entries are skipped by OutputPowerArrayToOutputList, so the port no
                    // longer appears in GetIROutputs.
                    outputPwrState[port - 1] = OutputPower.OFF;
                    return;
                }
            }

            throw new ObvaRoException("The hardware device type does not support this operation.");
        }

        public void ClearAllOutputs()
        {
            // Only ports 1 to numIROutputs are removed, so list entries with other port numbers
            // stay. For unsupported types the first call throws.
            for (var port = 0; port < numIROutputs; port++)
            {
                RemoveIROutput(port+1);
            }
        }

        public static int OutputPowerToInt(OutputPower outputPower)
        {
            switch (outputPower)
            {
                case OutputPower.OFF:
                    return 0;
                case OutputPower.LOW:
                    return 33;
                case OutputPower.MEDIUM:
                    return 52;
                case OutputPower.HIGH:
                    return 72;
                default:
                    // Reached for any enum value other than the four named ones.
                    throw new Exception("Unable to convert MK-II output power to MK-III power level.");
            }
        }

        public static int[] OutputPowerArrayToIntArray(OutputPower[] outputPowers)
        {
            int[] intArray = new int[outputPowers.Length];
            for (int i = 0; i < outputPowers.Length; i++)
            {
                intArray[i] = OutputPowerToInt(outputPowers[i]);
            }
            return intArray;
        }

        public static OutputPower IntToOutputPower(int level)
        {
            if (level < 0 || level > 100)
                throw new ArgumentException("The power must be between 0 and 100%.");
            // Levels of 62 or more give HIGH, 42 to 61 give MEDIUM, 1 to 41 give LOW, and 0 gives
            // OFF. For example, 50 gives MEDIUM and 10 gives LOW.
            int value = 62;
            if (level >= value)
                return OutputPower.HIGH;
            value = 42;
            if (level >= value)
                return OutputPower.MEDIUM;
            if (level <= 0)
                return OutputPower.OFF;
            return OutputPower.LOW;
        }

        public static OutputPower[] IntArrayToOutputPowerArray(int[] levels)
        {
            OutputPower[] outputPowerArray = new OutputPower[levels.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                outputPowerArray[i] = IntToOutputPower(levels[i]);
            }
            return outputPowerArray;
        }

        public static OutputList OutputPowerArrayToOutputList(OutputPower[] outputPower)
        {
            var outputList = new OutputList();
            if (outputPower == null)
                return outputList;
            for (int i = 0; i < outputPower.Length; i++)
            {
                // Array index i becomes port i+1, and OFF ports are left out.
                if (outputPower[i] != OutputPower.OFF)
                {
                    OutputPort portPower = new OutputPort(i + 1, OutputPowerToInt(outputPower[i]));
                    outputList.Add(portPower);
                }
            }
            return outputList;
        }

        public static OutputList IntArrayToOutputList(int[] levels)
        {
            var outputList = new OutputList();
            if (levels == null)
                return outputList;
            for (int i = 0; i < levels.Length; i++)
            {
                // Zero levels are left out, and other values are copied without a range check.
                if (levels[i] != 0)
                {
                    OutputPort portPower = new OutputPort(i + 1, levels[i]);
                    outputList.Add(portPower);
                }
            }
            return outputList;
        }

        public static OutputPower[] OutputListToOutputPowerArray(OutputList outputList, int numIROutputs)
        {
            var outputPowers = new OutputPower[numIROutputs];
            if (outputList == null)
                return outputPowers;

            foreach (var portPower in outputList)
            {
                // Ports outside 1 to numIROutputs throw here, and so does a level outside 0 to
                // 100. Ports not in the list keep the enum's default value.
                outputPowers[portPower.PortNumber - 1] = IntToOutputPower(portPower.PowerLevel);
            }
            return outputPowers;

        }
    }
}
