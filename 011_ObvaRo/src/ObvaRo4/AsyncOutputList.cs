using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// A list used in async commands. Each item specifies a port, and the power level for the port.
    /// </summary>
    public class AsyncOutputList : List<AsyncOutputPort>, IPortListDescriptor
    {
        protected string portListDescriptor;

        /// <summary>
        /// OFF ports are left out, so the list can be empty; port numbers are array index + 1.
        /// </summary>
        public static AsyncOutputList OutputPowerArrayToAsyncOutputList(OutputPower[] outputPower)
        {
            AsyncOutputList list = new AsyncOutputList();
            if (outputPower == null)
            {
                return list;
            }

            for (int i = 0; i < outputPower.Length; i++)
            {
                if (outputPower[i] != OutputPower.OFF) //Avoid empty port entries.
                {
                    AsyncOutputPort port = new AsyncOutputPort(i + 1, OutputListUtil.OutputPowerToInt(outputPower[i]));
                    list.Add(port);
                }
            }
            return list;
        }


        public static AsyncOutputList IntArrayToAsyncOutputList(int[] levels)
        {
            AsyncOutputList list = new AsyncOutputList();
            if (levels == null)
            {
                return list;
            }
            for (int i = 0; i < levels.Length; i++)
            {
                // Zero levels are left out, so the list holds only ports that are driven.
                if (levels[i] != 0) //Avoid empty port entries.
                {
                    AsyncOutputPort port = new AsyncOutputPort(i + 1, levels[i]);
                    list.Add(port);
                }
            }
            return list;
        }


        //Used for backward compatibility with MKII asynchronous firmware. 
        public static SortedDictionary<int, OutputPower> AsyncOutputListToOutputPowerDictionary(AsyncOutputList asyncList)
        {
            SortedDictionary<int, OutputPower> dict = new SortedDictionary<int, OutputPower>();
            if (asyncList == null)
            {
                return dict;
            }

            //Ensures any ports not specified come after the specified ports. Note that there may be more ports available than we support. 
            OutputPower[] outputPowerArray = new OutputPower[IROutputGroup.NO_OUTPUTS];
            for (int i = 0; i < asyncList.Count; i++)
            {
                if (asyncList[i].PowerLevel != 0)
                {
                    int port = asyncList[i].PortNumber;
                    OutputPower pwr = OutputListUtil.IntToOutputPower(asyncList[i].PowerLevel);
                    if (port <= IROutputGroup.NO_OUTPUTS)
                    {
                        outputPowerArray[port - 1] = pwr;
                    }
                }

            }
            // Every port from 1 to NO_OUTPUTS gets an entry, so the dictionary always has the
            // full count, whatever the list size.
            for (int i = 0; i < IROutputGroup.NO_OUTPUTS; i++)
            {
                dict.Add(i + 1, outputPowerArray[i]);
            }
            return dict;
        }


        public static SortedDictionary<int, int> AsyncOutputListToIntDictionary(AsyncOutputList asyncList)
        {
            SortedDictionary<int, int> dict = new SortedDictionary<int, int>();
            if (asyncList == null)
            {
                return dict;
            }

            //Ensures any ports not specified come after the specified ports. 
            int[] intPowerArray = new int[IROutputGroup.NO_OUTPUTS];
            for (int i = 0; i < asyncList.Count; i++)
            {
                if (asyncList[i].PowerLevel != 0)
                {
                    int port = asyncList[i].PortNumber;
                    if (port <= IROutputGroup.NO_OUTPUTS)
                    {
                        intPowerArray[port - 1] = asyncList[i].PowerLevel;
                    }
                }

            }
            // Ports that are not set come out as 0, so callers get one entry for every output.
            for (int i = 0; i < IROutputGroup.NO_OUTPUTS; i++)
            {
                dict.Add(i + 1, intPowerArray[i]);
            }
            return dict;
        }


        /// <summary>
        /// Cached on first read; adding or removing ports after that leaves the descriptor
        /// unchanged. For ports 3 and 1 it is "PLD-1-3".
        /// </summary>
        public string PortListDescriptor
        {
            get
            {
                if (portListDescriptor == null)
                {
                    StringBuilder sb = new StringBuilder("PLD"); //Port List Descriptor. PLD
                    //Add ports in numeric order:
                    foreach (AsyncOutputPort port in this.OrderBy(o => o.PortNumber))
                    {
                        sb.Append(string.Format("-{0}", port.PortNumber));
                    }
                    portListDescriptor = sb.ToString();
                }
                return portListDescriptor;
            }
        }

        /// <summary>
        /// Keeps list order, not port order, for example "3 (72), 1 (33)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (AsyncOutputPort s in this)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(", ");
                }
                sb.Append(string.Format("{0} ({1})", s.PortNumber, s.PowerLevel));
            }
            return sb.ToString();
        }
    }
}
