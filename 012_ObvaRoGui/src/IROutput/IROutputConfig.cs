using System;
using ObvaRo.ObvaRo4;

namespace ObvaRo.Gui.IROutput
{
    /// <summary>
    /// Modeless IR output configuration of an ObvaRo4 network box or ObvaRo-X: the outputs the device has enabled are shown as a
    /// new output group of the device, and each change is set on the device at once. OK keeps them as a named output
    /// group of the device; Cancel drops the group. The device is connected while the dialog is open.
    /// </summary>
    public class IROutputConfig : SetOutputsDialog
    {
        public IROutputConfig(IObvaRo4 rr4) : base(DeviceGroup(rr4), rr4.LocationInformation.RRType)
        {
            Text = "IR Output Configuration - " + rr4.LocationInformation;
            IrOutputsChanged += (s, e) => irGroup.EnableOutputs(rr4);
            FormClosed += (s, e) => rr4.Disconnect();
        }

        private static IROutputGroup DeviceGroup(IObvaRo4 rr4)
        {
            LocationInfo li = rr4.LocationInformation;
            if (!LocationInfo.IsObvaRo4(li.RRType) && !LocationInfo.IsObvaRoX(li.RRType))
                throw new ArgumentException("This device has no IR output configuration: " + li);
            rr4.Connect();
            var groups = new IROutputGroupCollection(li);
            var group = new IROutputGroup(groups.RegKeyName, IROutputGroupCollection.GetUniqueNewName(groups), groups);
            foreach (OutputPort op in rr4.EnabledIROutputs) group.SetOutputState(op.PortNumber, op.PowerLevel);
            return group;
        }
    }
}
