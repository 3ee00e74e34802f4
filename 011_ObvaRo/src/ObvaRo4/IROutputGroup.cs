using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Config;

namespace ObvaRo.ObvaRo4
{
	/// <summary>
	/// A class to represent a group of IR outputs, held in the configuration.
	/// Output numbering begins from 1.
	/// 
	/// Use Name to get and set the name.
	/// 
	/// Call SetOPState() to set the output states and GetEnabledOutputs() or
	/// GetEnabledMkIIIOutputs() to obtain them.
	/// </summary>
	public class IROutputGroup : ICloneable
	{
		public   const  int                           NO_OUTPUTS = 16;

		protected       string             			name;
		protected       SortedDictionary<int, OutputPower>  outputs;
		private			MKIIIOutputList				mkIIIoutputs;
		protected       ConfigValue       			rkVal;
		protected       string             			regKey;
		protected       IROutputGroupCollection     parent;

		/// <summary>
		/// Used only by Clone. Name, key and parent are filled in by CopyTo.
		/// </summary>
		private IROutputGroup(bool isMkIII)
		{
			if (isMkIII)
			{
				this.mkIIIoutputs = new ObvaRo.ObvaRo4.MKIIIOutputList();
			}
			else
			{
				this.outputs = new	SortedDictionary<int, OutputPower>();
			}
		}
		public IROutputGroup(string initRegKey, string initName, IROutputGroupCollection initParent)
		{
			this.name = initName;
			this.regKey = initRegKey;
			this.parent = initParent;

			// Older configuration is moved into place before the value is read. An empty value
			// means a new group, and its kind is then taken from the parent's location type.
			Configuration.Provider.TransferOldConfiguration( regKey );
			rkVal = Configuration.Provider.GetOrCreateValue( regKey, name, "" );

			string ops = (string)rkVal.Value;
			if (!string.IsNullOrEmpty(ops))
			{
				if (ops.StartsWith("mkIII"))
				{
					this.LoadMkIIIOutputs(ops);
				}
				else
				{
					this.LoadOutputs(ops);
				}
			}
			else
			{
				if (LocationInfo.IsMKIII(initParent.LocationInfo.RRType))
				{
					this.mkIIIoutputs = new MKIIIOutputList();
				}
				else
				{
					this.outputs = new SortedDictionary<int, OutputPower>();
				}
			}
		}

		private void LoadMkIIIOutputs(string ops)
		{
			mkIIIoutputs = new MKIIIOutputList();

			// Reads the "port:power" pairs written by ToString, for example "mkIII 1:33, 4:72".
			// The prefix has no digits, so the pattern skips it.
			System.Text.RegularExpressions.Regex miiiRegex = 
								new System.Text.RegularExpressions.Regex("(?<port>[0-9]+):(?<power>[0-9]+)");

			var regMatches = miiiRegex.Matches(ops);

			int port;
			int power;
			foreach (System.Text.RegularExpressions.Match match in regMatches)
			{
				port = int.Parse(match.Groups["port"].Value);
				power = int.Parse(match.Groups["power"].Value);

				this.mkIIIoutputs.Add( new MKIIIOutputPort(port, power) );
			}
		}
		private void LoadOutputs(string ops)
		{
			outputs	= new SortedDictionary<int, OutputPower>();

			// Reads entries such as "3, 5m, 12h": 3 is LOW, 5 is MEDIUM and 12 is HIGH. A port
			// number repeated in the string makes Add throw.
			System.Text.RegularExpressions.Regex	regex = 
				new System.Text.RegularExpressions.Regex( @"(?<op>[0-9]+)(?<pwr>(m|h)?)" );
			for (System.Text.RegularExpressions.Match m = regex.Match( ops ); m.Success; m = m.NextMatch())
			{
				string opStr = m.Groups["op"].Value;
				string powStr = m.Groups["pwr"].Value;

				int op = int.Parse( opStr );
				OutputPower pwr = OutputPower.LOW;

				if (powStr.Length > 0)
				{
					if (powStr[0]=='m')
					{
						pwr = OutputPower.MEDIUM;
					}
					if (powStr[0]=='h')
					{
						pwr = OutputPower.HIGH;
					}
				}
				
				outputs.Add( op, pwr );
			}
		}

		public bool IsMkIII
		{
			get
			{
				return this.mkIIIoutputs != null;
			}
		}

		public void Delete()
		{
			rkVal.Delete();
		}
		
		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				// The configuration value is keyed by the group name. Renaming therefore deletes
				// the old entry and writes the current outputs under the new name.
				if (rkVal != null)
				{
					rkVal.Delete();
				}
				name = value;
				rkVal = Configuration.Provider.GetOrCreateValue(regKey, name, "");
				Store();
			}

		}

		public IROutputGroupCollection Parent
		{
			get
			{
				return parent;
			}
		}

		public LocationInfo ParentLocationInfo => parent?.LocationInfo;

		/// <summary>
		/// Change the state of the specified output.
		/// </summary>
		/// <param name="newOP">New output number. Starts at 1.</param>
		/// <param name="opState">New state.</param>
		/// <param name="allowConversionToMkIII">Allow conversion to MkIII if necessary</param>
		public void SetOPState(int newOP, OutputPower opState, bool allowConversionToMkIII = false)
		{
			if (newOP < 1)
			{
				throw new Exception("Output number index starts at 1. " + newOP + " is invalid.");
			}

			if (this.outputs == null)
			{
				if (allowConversionToMkIII)
				{
					// Converts the level to a MkIII power, for example MEDIUM becomes 52.
					this.SetOPState(newOP, IROutputGroup.OutputPowerToInt(opState), false, false);
				}
				else
				{
					throw new System.Exception("MkI/II overload of SetOPState called on a MkIII output group. " +
						"Either use the correct overload or allow conversion");
				}
			}
			else
			{
				if (outputs.ContainsKey(newOP))
				{
					outputs.Remove(newOP);
				}
				// OFF is never stored. A port that is turned off simply has no entry, and ToString
				// relies on that.
				if (opState != OutputPower.OFF)
				{
					outputs.Add(newOP, opState);					
				}
			}
		}

		/// <summary>
		/// Change the state of the specified output.
		/// </summary>
		/// <param name="newOP">New output number. Starts at 1.</param>
		/// <param name="power">New power level. Zero or less turns the output off.</param>
		/// <param name="allowConversion">If this is not a Mk III output group, allow conversion of the integer power to an OutputPower.</param>
		/// <param name="convertToMkI">When converting, use LOW for any positive power.</param>
		public void SetOPState(int newOP, int power, bool allowConversion = false, bool convertToMkI = false)
		{
			if (newOP < 1)
			{
				throw new Exception("Output number index starts at 1. " + newOP + " is invalid.");
			}

			if (this.mkIIIoutputs == null)
			{
				if (allowConversion)
				{
					if (convertToMkI)
					{
						this.SetOPState(newOP, power > 0 ? OutputPower.LOW : OutputPower.OFF, false);
					}
					else
					{
						this.SetOPState(newOP, IROutputGroup.IntToOutputPower(power), false);
					}
				}
				else
				{
					throw new System.Exception("MkIII overload of SetOPState called on a non-MkIII output group. " +
						"Either use the correct overload or allow conversion");
				}
			}
			else
			{
				MKIIIOutputPort oldOP = this.mkIIIoutputs.FirstOrDefault(p => p.PortNumber == newOP);
				if (oldOP != null)
				{
					// A power of zero or less removes the port, so the list holds only ports that
					// are on.
					if (power > 0)
					{
						oldOP.PowerLevel = power;
					}
					else
					{
						this.mkIIIoutputs.Remove(oldOP);
					}
				}
				else
				{
					if (power > 0)
					{
						this.mkIIIoutputs.Add(new MKIIIOutputPort(newOP, power));
					}
				}
			}
		}

		/// <summary>
		/// Sets an output from a power level of either kind of group.
		/// </summary>
		public void SetOutputState(int port, int power) => SetOPState(port, power, true);

		public string RegKey => regKey;

		public static int OutputPowerToInt(OutputPower opState)
		{
			switch(opState)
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
					throw new NotImplementedException();
			}
		}

		public static OutputPower IntToOutputPower(int level)
		{
			// The thresholds fall between the levels from OutputPowerToInt, so converting back
			// keeps the level. 33 gives LOW, 52 gives MEDIUM and 72 gives HIGH. Anything from 1 to
			// 41 is LOW.
			if (level >= 62)
			{
				return OutputPower.HIGH;
			}
			else if (level >= 42)
			{
				return OutputPower.MEDIUM;
			} 
			else if (level <= 0)
			{
				return OutputPower.OFF;
			}

			return OutputPower.LOW;
		}

		public void ClearAllOutputs()
		{
			if (this.mkIIIoutputs != null)
			{
				this.mkIIIoutputs.Clear();
			}
			else
			{
				outputs.Clear();
			}
		}
		public void SelectAllOutputs()
		{
			if (this.mkIIIoutputs != null)
			{
				this.mkIIIoutputs.Clear();

				for (int i=1; i<=IROutputGroup.NO_OUTPUTS; i++)
				{
					// 33 is the MkIII power for LOW, matching the older branch below.
					this.mkIIIoutputs.Add(new MKIIIOutputPort(i, 33));
				}
			}
			else
			{
				outputs.Clear();
				for (int i=1; i<=NO_OUTPUTS; i++)
				{
					outputs.Add(i, OutputPower.LOW);
				}
			}
		}

		public OutputPower[] GetEnabledOutputs(bool allowConversionFromMkIII = false)
		{
			OutputPower[] powers = new OutputPower[NO_OUTPUTS];
			
			for(int i=0; i<powers.Length; i++)
			{
				//By default switch all of the outputs off.
				powers[i] = OutputPower.OFF;
			}

			if (this.outputs == null)
			{
				if (allowConversionFromMkIII)
				{
					foreach (MKIIIOutputPort op in this.mkIIIoutputs)
					{
						// Ports are numbered from 1 and the array from 0. Port 1 goes in element
						// 0.
						powers[op.PortNumber - 1] = IROutputGroup.IntToOutputPower(op.PowerLevel);
					}
				}
				else
				{
					throw new System.Exception("This is a MkIII output group. Either use GetEnabledMkIIIOutputs or allow conversion");
				}
			}
			else
			{
				foreach (int i in outputs.Keys)
				{
					powers[i - 1] = outputs[i];
				}
			}

			return powers;
		}

		public MKIIIOutputList GetEnabledMkIIIOutputs(bool allowConversion = false)
		{
			if (this.mkIIIoutputs != null)
			{
				return this.mkIIIoutputs;
			}
			else
			{
				if (allowConversion)
				{
					MKIIIOutputList ops = new MKIIIOutputList();

					foreach (KeyValuePair<int, OutputPower> op in outputs)
					{
						ops.Add(new MKIIIOutputPort(op.Key, OutputPowerToInt(op.Value)));
					}

					return ops;
				}
				else
				{
					throw new System.Exception("This is not a MkIII output group. Either use GetEnabledOutputs or allow conversion");
				}
			}
		}

		/// <summary>
		/// Set the 16 output values for the IR outputs on the passed
		/// ObvaRo.
		/// </summary>
		/// <param name="rr4">The device to set the outputs on.</param>
		public void EnableOutputs(IObvaRo4 rr4)
		{
			if (rr4 == null)
			{
				return;
			}
			// If every port is on, a single call enables them all.
			if (AllOutputsEnabled)
			{
				rr4.SetAllIROutputsEnabled( true );
				return;
			}
			
			if (LocationInfo.IsMKIII(rr4.LocationInformation.RRType))
			{
				rr4.EnabledIROutputs = new OutputList(GetEnabledMkIIIOutputs(true).Select(op => new OutputPort(op.PortNumber, op.PowerLevel)));
			}
			else
			{
				rr4.EnabledIROutputs = OutputListUtil.OutputPowerArrayToOutputList(this.GetEnabledOutputs());
			}
		}

		public void Store()
		{
			if (this.IsMkIII)
			{
				// The "mkIII " prefix is how the constructor tells the two formats apart on load.
				// An empty MkIII group still stores the bare prefix, so it stays MkIII after
				// reload. An empty older group stores "", so on reload its kind follows the
				// location type instead.
				rkVal.Value = "mkIII " + this.ToString();
			}
			else
			{
				rkVal.Value = this.ToString();
			}
		}
		protected bool AllOutputsEnabled
		{
			get
			{
				// True only when each of ports 1 to 16 has a non-zero power.
				bool[] outs = new bool[NO_OUTPUTS];
				
				if (this.mkIIIoutputs != null)
				{
					foreach (MKIIIOutputPort op in this.mkIIIoutputs)
					{
						outs[op.PortNumber - 1] = (op.PowerLevel == 0 ? false : true);
					}
				}
				else
				{
					foreach (KeyValuePair<int, OutputPower> op in outputs)
					{
						outs[op.Key - 1] = (op.Value == OutputPower.OFF ? false : true);
					}
				}

				return outs.All(o => o);
 			}
		}

		public static bool[] OutputPowerToBoolArray(OutputPower[] opPower)
		{
			if(opPower == null) return new bool[0];
			
			bool[] o = new bool[opPower.Length];
			for (int i=0; i<opPower.Length; i++)
			{
				if(opPower[i] == OutputPower.OFF)
					o[i] = false;
				else
					o[i] = true;
			}

			return o;
		}

		public void CopyTo(IROutputGroup newObj)
		{
			// regKey must be assigned before Name, because the Name setter opens and stores the
			// configuration value under regKey. Name comes last, so it stores the copied outputs.
			newObj.regKey = this.regKey;
			newObj.parent = parent;

			newObj.ClearAllOutputs();
			if (this.outputs != null)
			{
				foreach (int op in outputs.Keys)
				{
					// The clone is built with the same kind as this group, so the non-converting
					// overloads match here.
					newObj.SetOPState(op, outputs[op]);
				}
			}
			else
			{
				foreach (MKIIIOutputPort op in this.mkIIIoutputs)
				{
					newObj.SetOPState(op.PortNumber, op.PowerLevel);
				}
			}
			newObj.Name = this.name;
		}
		public object Clone()
		{
			IROutputGroup newObj = new IROutputGroup(this.IsMkIII);
			CopyTo(newObj);
			return newObj;
		}

		public override string ToString()
		{
			List<string> opStrings;

			if (this.outputs != null)
			{
				opStrings = new List<string>();
				foreach(KeyValuePair<int, OutputPower> outOp in this.outputs)
				{
					if (outOp.Value == OutputPower.LOW)
					{
						opStrings.Add(outOp.Key.ToString());
					}
					else if (outOp.Value == OutputPower.MEDIUM)
					{
						opStrings.Add(string.Format("{0}m", outOp.Key));
					}
					else
					{
						opStrings.Add(string.Format("{0}h", outOp.Key));
					}
				}
			}
			else
			{
				opStrings = this.mkIIIoutputs.Select(op => string.Format("{0}:{1}", op.PortNumber, op.PowerLevel)).ToList();
			}

			return string.Join(", ", opStrings.ToArray());
		}
	}

	/// <summary>
	/// A list of output groups
	/// </summary>
	public class IROutputGroupCollection
	{
		protected LocationInfo locInfo;
		protected string                        keyName;
		/// <summary>
		/// Names are compared ignoring case. Groups named "Out" and "out" collide in AddGroup, and
		/// both count in GetUniqueNewName.
		/// </summary>
		protected Hashtable                     opGroups = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// With transferOldConfiguration, groups kept in the old configuration place are moved to the current one first.
		/// </summary>
		public IROutputGroupCollection(LocationInfo initLocInfo, bool transferOldConfiguration = true)
		{
			// With no location info, keyName stays null and the collection stays empty.
			if (initLocInfo != null)
			{
				locInfo = initLocInfo;

				//Create Registry key for output group information
				keyName = string.Format("ObvaRo4\\{0}\\Output Groups", locInfo.GetUniqueKey());
				if (transferOldConfiguration)
					Configuration.Provider.TransferOldConfiguration(keyName);
				ConfigKey nameKey = Configuration.Provider.GetOrCreateKey(keyName);
				// Each value under the key is one group, named by the value's name.
				foreach (ConfigValue nameVal in nameKey.Values)
				{
					AddGroup(new IROutputGroup(keyName, nameVal.Name, this));
				}
			}
		}

		public LocationInfo LocationInfo 
		{
			get
			{
				return locInfo;
			}
		}

		/// <summary>
		/// Add a new output group.
		/// </summary>
		/// <param name="newGroup">The OP group to add.</param>
		public void AddGroup(IROutputGroup newGroup)
		{
			if (newGroup == null)
			{
				return;
			}

			if (opGroups.ContainsKey(newGroup.Name))
			{
				throw new Exception("An IR output group with this name already exists: " + newGroup.Name);
			}
			
			opGroups.Add(newGroup.Name, newGroup);
		}

		public void DeleteGroup(string name)
		{
			if (name == null)
			{
				return;
			}

			IROutputGroup group = (IROutputGroup)opGroups[name];
			// The group leaves the table first, and then its configuration value is deleted.
			opGroups.Remove(name);
			group.Delete();
		}

		public IROutputGroup GetGroup(string name)
		{
			if (name == null)
			{
				return null;
			}

			return (IROutputGroup)opGroups[name];
		}

		/// <summary>
		/// Get an array of all output groups.
		/// </summary>
		/// <returns>An array of OutputGroups.</returns>
		public IROutputGroup[] GetOutputGroups()
		{
			IROutputGroup[] outGroups = new IROutputGroup[opGroups.Count];
			// The order follows the Hashtable, not insertion order or name.
			opGroups.Values.CopyTo(outGroups, 0);
			return  outGroups;
		}

		public string RegKeyName
		{
			get
			{
				return keyName;
			}
		}

		/// <summary>
		/// Replace Group
		/// </summary>
		/// <param name="oldName">Name of the group to replace</param>
		/// <param name="newGroup">New ouput group</param>
		public void ReplaceGroup(string oldName, IROutputGroup newGroup)
		{
			opGroups.Remove(oldName);
			// Hashtable.Add throws if another group already uses the new name.
			opGroups.Add(newGroup.Name, newGroup);
		}

		/// <summary>
		/// Find a new unique name for an IROutputGroup.
		/// </summary>
		/// <param name="coll">The IR collection to check for uniqueness.</param>
		/// <returns>A name not yet used in the collection.</returns>
		public static string GetUniqueNewName(IROutputGroupCollection coll)
		{
			// The Hashtable indexer returns null for a missing name. If New_Group and New_Group_1
			// exist, the result is New_Group_2.
			if (coll.opGroups["New_Group"] == null)
			{
				return "New_Group";
			}
			else
			{
				int		count = 0;
				string	uniqueName;
				do
				{
					count++;
					uniqueName = "New_Group_" + count.ToString();
				}
				while (coll.opGroups[uniqueName] != null);

				return uniqueName;
			}
		}
	}
}
