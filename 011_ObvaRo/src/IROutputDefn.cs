#region Using directives
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.XPort;
#endregion

namespace ObvaRo
{
	/// <summary>
	/// Defines an output for a set of IR signals (a sequence).  Determines if the signals are
	/// to be output via the TX connector or via the IR led.  And if they are to be set via the IR led,
	/// which led.
	/// </summary>
	[ComVisible(false)]
	[TypeConverter(typeof(IROutputConverter))]
	public class IROutputDefn
	{
		public const int NO_OUTPUT = -1;

		protected LocationInfo							locInfo = null;
		protected OutputTypeEnum		outputType;
		protected string				outputGroupName= null;
		protected IROutputGroup			outputGroup = null;
		protected RR4OutputNumberEnum	outputNo = RR4OutputNumberEnum.NONE;


		// Default constructor
		public IROutputDefn()
		{}


		#region Public properties

		[Browsable(false)]
		public OutputTypeEnum OutputType
		{
			get{return this.outputType;}
			set{this.outputType = value;}
		}


		[Description("Select the ObvaRo hardware.")]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(ObvaRoConverter))]
		public LocationInfo ObvaRo
		{
			get{return this.locInfo;}
			set
			{
				locInfo = value;
				this.outputGroup = null;
				if (locInfo == null)
				{
					outputType = OutputTypeEnum.NONE;
					return;
				}
				if (locInfo is ObvaRo3LocationInfo)
				{
					outputType = OutputTypeEnum.OBVARO3;
					outputNo = RR4OutputNumberEnum.NONE;
					outputGroupName = "";
				}
				else if (locInfo is ObvaRo4LocationInfo)
				{
					// A null or empty group name means a single output.
					if (!string.IsNullOrEmpty(outputGroupName))
						outputType = OutputTypeEnum.OBVARO4_GROUP;
					else
						outputType = OutputTypeEnum.OBVARO4_SINGLE_OP;
				}
			}
		}


		[Description("The IR output on the irNetBox.")]
		[TypeConverter(typeof(OutputNoConverter))]
		[RefreshProperties(RefreshProperties.All)]
		public RR4OutputNumberEnum OutputNo
		{
			get{return this.outputNo;}
			set
			{
				this.outputNo = value;						 
				// Not "-1"?
				if (outputNo != IROutputDefn.RR4OutputNumberEnum.NONE)
				{
					// Standard output
					outputGroupName = null;					 
					outputType = IROutputDefn.OutputTypeEnum.OBVARO4_SINGLE_OP;
				}
			}
		}


		[Description("The set of IR outputs on the irNetBox to use.")]
		[TypeConverter(typeof(ObvaRoOutputGroupConverter))]
		[RefreshProperties(RefreshProperties.All)]
		public string OutputGroup
		{
			get{return this.outputGroupName;}
			set
			{
				this.outputGroupName = value;
				this.outputGroup = null;
				// An empty or null name does not clear outputNo or change the type; only a
				// non-empty name switches to group mode.
				if (outputGroupName != null  &&  outputGroupName.Length > 0)
				{
					this.outputNo = RR4OutputNumberEnum.NONE;
					this.outputType = IROutputDefn.OutputTypeEnum.OBVARO4_GROUP;
				}
			}
		}

		
		#endregion
		

		#region Public methods

		public void OutputSignal(IRPacket sig)
		{
			// With OutputType NONE, nothing is sent and no error is raised.
			if (this.outputType != OutputTypeEnum.OBVARO3  &&  this.outputType != OutputTypeEnum.OBVARO4_SINGLE_OP  &&  this.outputType != OutputTypeEnum.OBVARO4_GROUP)
				return;

			// ObvaRo3?
			if (this.outputType == OutputTypeEnum.OBVARO3)
			{
				IObvaRo3 obvaRo3 = this.locInfo.GetObvaRo() as IObvaRo3;
				if (sig is ModulatedSignal  ||  sig is DoubleSignal)			
				{
					obvaRo3.OutputModulatedSignal(sig);
					return;
				}
				if (sig is IrDaPacket)			
				{
					obvaRo3.OutputIrDaPacket((IrDaPacket)sig);
					return;
				}
				if (sig is FlashCodeSignal)			
				{
					obvaRo3.OutputFlashCodeSignal((FlashCodeSignal)sig);
					return;
				}
				return;
			}

			// ObvaRo4
			IObvaRo4 obvaRo4 = ObvaRo4XPort.GetInstance((ObvaRo4XPortLocationInfo)this.locInfo);
			if (this.outputType == OutputTypeEnum.OBVARO4_GROUP)
			{
				// Select a group of outputs
				if (this.outputGroup == null)
				{
					IROutputGroupCollection grps = new IROutputGroupCollection((ObvaRo4XPortLocationInfo)this.locInfo);
					// The group is looked up by name once and then cached; changing OutputGroup
					// later clears this cache.
					this.outputGroup = grps.GetGroup(this.outputGroupName);
					if (this.outputGroup == null)
						throw new Exception("Unable to find output group '" + this.outputGroupName + "' for irNetBox '" + this.locInfo.Name + "'.");
				}
				this.outputGroup.EnableOutputs(obvaRo4);
			}
			else
			{
				// Select an individual IR output?
				obvaRo4.SetAllIROutputsEnabled(false);
				if (this.outputNo != RR4OutputNumberEnum.NONE)
				{
					// HIGH_POWER_1 is 0 and is driven through HighPowerOutput; OP_1 to OP_16 are
					// passed as their enum values 1 to 16.
					if (this.outputNo == RR4OutputNumberEnum.HIGH_POWER_1)
						obvaRo4.HighPowerOutput = true;
					else // OP_1, RR4OutputNumberEnum.OP_2, ...
						obvaRo4.EnableIROutput((int)this.outputNo);
				}
				else
				{
					// Neither a group nor a specific IR output has been selected.
					return;
				}
			}

	
			// Output the set of signals
			if (sig is ModulatedSignal  ||  sig is DoubleSignal)
			{
				obvaRo4.OutputModulatedSignal(sig);
				return;
			}
			if (sig is IrDaPacket)
			{
				obvaRo4.OutputIrDaPacket((IrDaPacket)sig);
				return;
			}
			if (sig is FlashCodeSignal)
			{
				obvaRo4.OutputFlashCodeSignal((FlashCodeSignal)sig);
				return;
			}
		}


		public object Clone()
		{
			// OutputType is set first because the ObvaRo, OutputNo and OutputGroup setters that
			// follow recompute it from the copied values. The cached outputGroup is not copied and
			// is looked up again on first output.
			return new IROutputDefn() {OutputType=this.OutputType, ObvaRo=this.ObvaRo, OutputNo=this.OutputNo, OutputGroup=this.OutputGroup};
		}

		#endregion




		#region Define the enumerations used internally

		[ComVisible(false)]
		public enum OutputTypeEnum
		{
			NONE,
			OBVARO3, 
			OBVARO4_SINGLE_OP, 
			OBVARO4_GROUP
		}


		[ComVisible(false)]
		public enum RR4OutputNumberEnum
		{
			NONE=-1,
			HIGH_POWER_1,
			OP_1,
			OP_2,
			OP_3,
			OP_4,
			OP_5,
			OP_6,
			OP_7,
			OP_8,
			OP_9,
			OP_10,
			OP_11,
			OP_12,
			OP_13,
			OP_14,
			OP_15,
			OP_16,
		}
		#endregion
	}





	/// <summary>
	/// Converter class to convert types to a string.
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
            return true;
        }

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			object obj = context.Instance;

			// Are we being called from IROutputDefn?
			if (obj is IROutputDefn)
			{
				LocationInfo locInfo = ((IROutputDefn)obj).ObvaRo;
				if (locInfo is ObvaRo4XPortLocationInfo)
				{
					// Need a list of the op. groups for this irNetBox
					IROutputGroupCollection grps = new IROutputGroupCollection((ObvaRo4XPortLocationInfo)locInfo);
					IROutputGroup[] oGrps = grps.GetOutputGroups();
					string[] arrStrings = new string[oGrps.Length];
					// The index is advanced inside the copy, so each group name lands at the same
					// position as its group.
					for (int i=0 ; i<oGrps.Length ; arrStrings[i]=oGrps[i++].Name);
					return new TypeConverter.StandardValuesCollection(arrStrings);
				}
			}

			// Can't find any output groups
			return new TypeConverter.StandardValuesCollection(new string[]{""});
		}
	}





	/// <summary>
	/// Converter class to convert types to a string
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


		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            if (destinationType == typeof(string) && value is IROutputDefn)
            {
				IROutputDefn ird = (IROutputDefn)value;
				switch (ird.OutputType)
				{
					case IROutputDefn.OutputTypeEnum.NONE :
						return "No IR output set.";
					case IROutputDefn.OutputTypeEnum.OBVARO3 :
						if (ird.ObvaRo != null)
							return "ObvaRo3: " + ird.ObvaRo.Name;
						return "ObvaRo3.";
					case IROutputDefn.OutputTypeEnum.OBVARO4_SINGLE_OP :
						if (ird.ObvaRo != null)
							return "IRNetBox: " + ird.ObvaRo.Name + ". Output: " + ird.OutputNo;
						return "IRNetbox.";
					case IROutputDefn.OutputTypeEnum.OBVARO4_GROUP :
						if (ird.ObvaRo != null)
							return "IRNetBox: " + ird.ObvaRo.Name + ". OP Group: " + ird.OutputGroup;
						return "IRNetbox.";
				}
				return "No IR output set.";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
