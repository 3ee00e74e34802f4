/*
 * Holds one IR output choice, edited in a property grid, and sends IR packets to it. The ObvaRo,
 * OutputNo and OutputGroup setters keep outputType consistent. Setting the hardware picks the mode
 * from the kind of location. A non-NONE output number selects single-output mode and clears the
 * group name, while a non-empty group name selects group mode and resets the number. OutputSignal
 * switches on that mode and enables outputs on the device before sending the packet by signal
 * kind. The two converters supply the group-name drop-down and the one-line summary text shown in
 * the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.XPort;


namespace ObvaRo.IROutput
{
    /// <summary>
    /// Selects the IR output for a signal: none, an ObvaRo3, a single output on an ObvaRo4, or a
    /// named output group on an ObvaRo4.
    /// </summary>
    [TypeConverter(typeof(IROutputConverter))]
    [ComVisible(false)]
    public class IROutputDefn 
    {

        [ComVisible(false)]
        public enum OutputTypeEnum 
        { 
            NONE,
            OBVARO3,
            OBVARO4_SINGLE_OP,
            OBVARO4_GROUP,
        }
       
        public const int NO_OUTPUT = -1;
        protected LocationInfo locInfo; 
        protected RR4OutputNumberEnum outputNo;
        protected OutputTypeEnum outputType;
        protected string outputGroupName;
        /// <summary>
        /// Caches the group resolved from outputGroupName. The ObvaRo and OutputGroup setters reset
        /// it to null, so OutputSignal looks the group up again after either changes.
        /// </summary>
        protected IROutputGroup outputGroup;


        public IROutputDefn()
        {
        }


        /// <summary>
        /// Hidden from the grid. The setter stores the value with no checks, which lets Clone copy
        /// the mode before the other setters recompute it.
        /// </summary>
        [Browsable(false)]
        public OutputTypeEnum OutputType
        {
            get { return outputType; }
            set
            {
                outputType = value;
            }
        }



        /// <summary>
        /// RefreshProperties.All makes the grid re-read every property after a change, so OutputNo,
        /// OutputGroup and the summary text update when the hardware changes.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(ObvaRoConverter))]
        [Description("Select the ObvaRo hardware.")]
        public LocationInfo ObvaRo
        {
            get { return locInfo; }
            set {
                locInfo = value;
                // The cached group belonged to the previous hardware, so it must be looked up
                // again.
                outputGroup = null;

                // With no hardware the mode becomes NONE, but outputNo and outputGroupName keep
                // their old values.
                if (locInfo == null)
                {
                    outputType = OutputTypeEnum.NONE;
                    return;
                }
                

                // A LocationInfo of any other subtype matches neither branch and leaves outputType
                // unchanged.
                if (locInfo is ObvaRo3LocationInfo) 
                {
                    outputType = OutputTypeEnum.OBVARO3;
                    // Both selections are cleared. Switching back to an ObvaRo4 later gives
                    // single-output mode with no output, so OutputSignal then turns all outputs
                    // off and sends nothing.
                    outputNo = RR4OutputNumberEnum.NONE;
                    outputGroupName = "";
                }
                else if (locInfo is ObvaRo4LocationInfo) 
                {
                    // Only a non-empty group name selects group mode here.
                    if (!string.IsNullOrEmpty(outputGroupName))
                    {
                        outputType = OutputTypeEnum.OBVARO4_GROUP;
                    }
                    else
                    {
                        // For example, an ObvaRo4 location with a null group name gives
                        // single-output mode and keeps whatever outputNo was set before.
                        outputType = OutputTypeEnum.OBVARO4_SINGLE_OP;
                    }
                }
            }
        }




        //Mark-III RedRats have more on-board outputs than we support in this enum. 
        [ComVisible(false)]
        public enum RR4OutputNumberEnum
        { 
            /// <summary>
            /// NONE (0) is the value the setters and OutputSignal test for. The OP_n values are
            /// cast straight to int and used as the 1-based port number in EnableIROutput.
            /// </summary>
            NONE = 0,
            OP_1 = 1,
            OP_2 = 2,
            OP_3 = 3,
            OP_4 = 4,
            OP_5 = 5,
            OP_6 = 6,
            OP_7 = 7,
            OP_8 = 8,
            OP_9 = 9,
            OP_10 = 10,
            OP_11 = 11,
            OP_12 = 12,
            OP_13 = 13,
            OP_14 = 14,
            OP_15 = 15,
            OP_16 = 16,
        }


        [TypeConverter(typeof(OutputNoConverter))]
        [Description("The IR output on the irNetBox.")]
        [RefreshProperties(RefreshProperties.All)]
        public RR4OutputNumberEnum OutputNo
        { 
            get { return outputNo; }
            set
            {
                outputNo = value;
                // Choosing NONE changes nothing else. A definition in group mode stays in group
                // mode with its group name.
                if (outputNo != RR4OutputNumberEnum.NONE)
                {
                    outputGroupName = null;
                    outputType = OutputTypeEnum.OBVARO4_SINGLE_OP;
                }
            }
        }


        [TypeConverter(typeof(ObvaRoOutputGroupConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [Description("The set of IR outputs on the irNetBox to use.")]
        public string OutputGroup
        {
            get { return outputGroupName; }
            set
            {
                outputGroupName = value;
                outputGroup = null;
                // A null or empty name only clears the name and the cached group. The output
                // number and the mode stay as they were.
                if (outputGroupName != null && outputGroupName.Length> 0)//0 is the 'NONE' group).
                {
                    outputNo = RR4OutputNumberEnum.NONE;
                    outputType = OutputTypeEnum.OBVARO4_GROUP;

                }
            }
        }



        /// <summary>
        /// Sends nothing in NONE mode. A packet that is not one of the four handled subtypes is not
        /// sent in any mode, although in the ObvaRo4 modes the outputs have already been enabled by
        /// then.
        /// </summary>
        public void OutputSignal(IRPacket sig) 
        {
            switch (outputType)
            {
                case OutputTypeEnum.NONE:
                    return;

                case OutputTypeEnum.OBVARO3:
                    IObvaRo3 rr3 = locInfo.GetObvaRo() as IObvaRo3;
                    // ModulatedSignal and DoubleSignal packets both go through
                    // OutputModulatedSignal.
                    if (sig is ModulatedSignal || sig is DoubleSignal)
                    {
                        rr3.OutputModulatedSignal(sig);
                    }
                    else if (sig is IrDaPacket)
                    {
                        rr3.OutputIrDaPacket((IrDaPacket)sig);                       
                    }
                    else if(sig is FlashCodeSignal)
                    {
                        rr3.OutputFlashCodeSignal((FlashCodeSignal)sig);
                    }                

                break;
                case OutputTypeEnum.OBVARO4_SINGLE_OP:
                case OutputTypeEnum.OBVARO4_GROUP:
                    // The cast throws if an ObvaRo4 location is not of the XPort kind.
                    IObvaRo4 rr4 = ObvaRo4XPort.GetInstance((ObvaRo4XPortLocationInfo)locInfo);
                    if (outputType == OutputTypeEnum.OBVARO4_GROUP)
                    {
                        // The group is looked up once and cached until OutputGroup or the
                        // hardware changes.
                        if (outputGroup == null)
                        {
                            IROutputGroupCollection outputGroups = new IROutputGroupCollection((ObvaRo4XPortLocationInfo)locInfo, false);
                            outputGroup = outputGroups.GetGroup(outputGroupName);
                            if (outputGroup == null)
                            {
                                // The cache stays null after this throw, so the next call tries
                                // the lookup again.
                                throw new Exception(string.Format("Unable to find output group '{0}' for irNetBox '{1}'.", outputGroupName, locInfo.Name));
                            }
                        }
                        outputGroup.EnableOutputs(rr4);
                    }
                    else
                    {
                        // Clearing every output first means only outputNo is enabled for this
                        // signal.
                        rr4.SetAllIROutputsEnabled(false); //Turn off all outputs.
                        if (outputNo == RR4OutputNumberEnum.NONE)
                        {
                            // With no output selected, the signal is not sent and all outputs stay
                            // off.
                            return;
                        }
                        // 33 is the same level that SyncOutputList.OutputPowerToInt returns for
                        // OutputPower.LOW.
                        rr4.EnableIROutput((int)outputNo, 33);
                    }

                    // Modulated signals are sent through the IObvaRo3 interface, so this cast
                    // throws InvalidCastException if the rr4 object does not also implement it.
                    if (sig is ModulatedSignal || sig is DoubleSignal) 
                    {
                        ((IObvaRo3)rr4).OutputModulatedSignal(sig);
                    } 
                    else if(sig is IrDaPacket)
                    {
                        rr4.OutputIrDaPacket((IrDaPacket)sig);
                    } 
                    else if(sig is FlashCodeSignal)
                    {
                        rr4.OutputFlashCodeSignal((FlashCodeSignal)sig);
                    }

                break;                
            }
        }

        /// <summary>
        /// The clone shares the same LocationInfo reference rather than a copy. The cached group is
        /// not copied, so the clone resolves it on its first OutputSignal call.
        /// </summary>
        public object Clone()
        {
           // The order matters: the ObvaRo setter recomputes the type, and OutputNo and
           // OutputGroup then override it. Setting OutputGroup to null or "" leaves the type
           // alone.
           IROutputDefn clone = new IROutputDefn();
           // For a null, ObvaRo3 or ObvaRo4 location the next line overwrites this value. For any
           // other location subtype, this copied value is the one that remains.
           clone.OutputType = this.OutputType;
           clone.ObvaRo = this.ObvaRo;
           clone.OutputNo = this.OutputNo;
           clone.OutputGroup = this.OutputGroup;
           
            return clone;
        }
    }



    /// <summary>
    /// Fills the OutputGroup drop-down with the group names stored for the selected hardware.
    /// </summary>
    [ComVisible(false)]
    public class ObvaRoOutputGroupConverter : StringConverter
    {

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Being exclusive, the grid accepts only a name from the list and not free text.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {            
            // context.Instance is the object being edited in the grid.
            Object obj = context.Instance;
            if (obj is IROutputDefn)
            {
                IROutputDefn defn = (IROutputDefn)obj;
                LocationInfo locInfo = defn.ObvaRo;
                if (locInfo is ObvaRo4XPortLocationInfo)
                {
                    // Each call builds a new collection, so the list is read afresh every time the
                    // drop-down is filled.
                    IROutputGroupCollection outputGroups = new IROutputGroupCollection((ObvaRo4XPortLocationInfo)locInfo, false);
                    IROutputGroup[] groups = outputGroups.GetOutputGroups();
                    string[] groupNames = new string[groups.Length];
                    for (int i = 0; i < groups.Length; i++)
                    {
                        groupNames[i] = groups[i].Name;
                    }
                    return new StandardValuesCollection(groupNames);
                }
            }
            // Without XPort hardware the list holds one empty name. Picking it clears the group
            // but does not change the mode.
            return new StandardValuesCollection( new string[]{ "" } );
        }        

    }



    /// <summary>
    /// Lets the grid expand the definition into its child properties and shows a one-line summary
    /// when it is collapsed.
    /// </summary>
    [ComVisible(false)]
    public class IROutputConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(IROutputDefn))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }


        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IROutputDefn)
            {
                IROutputDefn defn = (IROutputDefn)value;
                // For example, single-output mode on hardware named "Lab" with OP_3 gives the
                // hardware name followed by the enum name "OP_3", not the number 3.
                switch (defn.OutputType)
                {
                    case IROutputDefn.OutputTypeEnum.NONE:
                        return "No IR output set.";
                    case IROutputDefn.OutputTypeEnum.OBVARO3:
                        if (defn.ObvaRo != null)
                        {
                            return "ObvaRo3: " + defn.ObvaRo.Name;
                        }
                        else
                        {
                            return "ObvaRo3.";
                        }
                    case IROutputDefn.OutputTypeEnum.OBVARO4_SINGLE_OP:
                        if (defn.ObvaRo != null)
                        {
                            return "IRNetBox: " + defn.ObvaRo.Name + ". Output: " + defn.OutputNo;
                        }
                        else
                        {
                            return "IRNetbox.";
                        }
                    case IROutputDefn.OutputTypeEnum.OBVARO4_GROUP:
                        if (defn.ObvaRo != null)
                        {
                            return "IRNetBox: " + defn.ObvaRo.Name + ". OP Group: " + defn.OutputGroup;
                        }
                        else
                        {
                            return "IRNetbox.";
                        }

                }
                // Reached only for an OutputType value outside the four named members.
                return "No IR output set.";
            }
            return base.ConvertTo(context, culture, value, destinationType);

        }
    }

}
