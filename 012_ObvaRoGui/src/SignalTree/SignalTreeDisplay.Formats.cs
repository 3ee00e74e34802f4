using System;

namespace ObvaRo.Gui.SignalTree
{
    /// <summary>
    /// Device import and export in the formats of other IR tools (issue 7).
    /// </summary>
    public partial class SignalTreeDisplay
    {
        public void ImportDeviceFromRr4TxtFile()
        {
            throw new NotImplementedException("Import from irNetBox text data is not written yet (issue 7).");
        }

        public void ImportDeviceFromIrTransRemFile()
        {
            throw new NotImplementedException("Import from IRTrans .rem files is not written yet (issue 7).");
        }

        public void ExportDeviceToRR4(AVDeviceTreeNode node)
        {
            throw new NotImplementedException("Export as irNetBox signal data is not written yet (issue 7).");
        }

        public void ExportDeviceToPronto(AVDeviceTreeNode node)
        {
            throw new NotImplementedException("Export as Pronto data is not written yet (issue 7).");
        }

        public void BeginExportDeviceToLirc(AVDeviceTreeNode node)
        {
            throw new NotImplementedException("Export in LIRC format is not written yet (issue 7).");
        }

        public void BeginExportDeviceToIrOutput(AVDeviceTreeNode node)
        {
            throw new NotImplementedException("Export in IrOutput format is not written yet (issue 7).");
        }
    }
}
