using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Status values of a BtConnectionEvent, which carries the HCI error code of the link change.
    /// </summary>
    public static class RcuControllerStatus
    {
        public const TIDualBluetooth.HciErrorCodes Success = TIDualBluetooth.HciErrorCodes.HCI_ERROR_CODE_NO_ERROR;
    }
}
