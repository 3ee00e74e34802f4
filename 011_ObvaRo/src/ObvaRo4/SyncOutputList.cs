/*
 * Keeps one power setting for each IR output port, stored according to the hardware type. MKI and
 * MKII hardware keep four-step OutputPower values, and every other type keeps integer percentages.
 * SetIROutput writes a port and GetIROutput returns all ports as integers. The static helpers
 * convert between the two forms.
 */
using System;

namespace ObvaRo.ObvaRo4
{
    public class SyncOutputList
    {
        protected LocationInfo.ObvaRoType rrType;

        protected int numIROutputs;

        //Used with MKI and MKII hardware
        protected OutputPower[] outputPwrState;

        //Used with MKIII hardware
        private int[] outputPwrLevels;


        public SyncOutputList(LocationInfo.ObvaRoType rrType, int numIrOutputs)
        {
            this.rrType = rrType;
            this.numIROutputs = numIrOutputs;
            
            // Ports are 1-based. Writing 0 to each port also creates the array that matches the
            // hardware type. With zero outputs, no array is created.
            for (int i = 0; i < this.numIROutputs; i++)
            {
                SetIROutput(i + 1, 0);
            }
        }

       
        public int[] GetIROutput()
        {
            if (LocationInfo.IsMKI(rrType) || LocationInfo.IsMKII(rrType))
            {
                return OutputPowerArrayToIntArray(outputPwrState);
            }
            else
            {   
                // Returns the stored array itself, so a caller that writes to it changes this
                // list.
                return outputPwrLevels;
            }
        }


        
        public void SetIROutput(int port, int power)
        {
            if (LocationInfo.IsMKI(rrType) || LocationInfo.IsMKII(rrType))
            {
                if (outputPwrState == null)
                {
                    outputPwrState = new OutputPower[numIROutputs];
                }
                // A port outside 1..numIROutputs throws IndexOutOfRangeException. The power goes
                // through IntToOutputPower, so values outside 0..100 throw ArgumentException and
                // only four steps are kept.
                outputPwrState[port - 1] = IntToOutputPower(power);                
            }
            else//Mark-III
            {
                if (outputPwrLevels == null)
                {
                    outputPwrLevels = new int[numIROutputs];
                }
                // Here the level is stored as given, with no range check.
                outputPwrLevels[port - 1] = power;
            }       
        }


        /// <summary>
        /// Converts the MK-II power level into an appropriate MK-III power level.
        /// </summary>
        public static int OutputPowerToInt(OutputPower outputPower)
        {            
            // These levels round-trip through IntToOutputPower: 33 gives LOW, 52 gives MEDIUM (at
            // least 42) and 72 gives HIGH (at least 62).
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
            }
            throw new Exception("Unable to convert MK-II output power to MK-III power level.");
        }


        public static int[] OutputPowerArrayToIntArray(OutputPower[] outputPowers)
        {
            int[] levels = new int[outputPowers.Length];
            for (int i = 0; i < outputPowers.Length; i++)
            {
                levels[i] = OutputPowerToInt(outputPowers[i]);
            }
            return levels;
        }



        public static OutputPower IntToOutputPower(int level)
        {
            if (level < 0 || level > 100)
            {
                throw new ArgumentException("The power must be between 0 and 100%.");
            }

            // For example, 62 and 90 give HIGH, 42 and 50 give MEDIUM, 1 and 41 give LOW, and only
            // 0 gives OFF.
            int highThreshold = 62;
            if (level >= highThreshold)
            {
                return OutputPower.HIGH;
            }

            int mediumThreshold = 42;
            if (level >= mediumThreshold)
            {
                return OutputPower.MEDIUM;
            }

            if (level <= 0)
            {
                return OutputPower.OFF;
            }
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
    }
}
