using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using ObvaRo.ObvaRo2.StreamIO;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.USB;
using ObvaRo.Util;
using ObvaRo.IR;


namespace ObvaRo.ObvaRo2 {
/// <summary>
///  Represents a device to simulate the ObvaRo 2 unit, but actually shares its USB device with the main connected ObvaRo3 unit.
///  This class performs the conversion of ObvaRo 3 signals into ObvaRo 2 streams, for the ProntoObvaRo learning driver.
/// </summary>
#if !WindowsCE
    [System.Runtime.InteropServices.ComVisible(false)]
#endif
    public class VirtualRR2 {

        protected static Hashtable instances = new Hashtable();

        protected ObvaRo3.IObvaRo3 rr3 = null;
        /// <summary>
        /// Regex to detect when a valid 'command' has been written by a client.
        /// </summary>
        protected Regex rr2Msg = new Regex(@"^.*\[(?<cmd>[A-FILNPRSTWX0-9]*)(#(?<checksum>[A-F0-9]{2}))?\]");

        /// <summary>
        /// The data in the internal buffer.
        /// </summary>
        protected StringBuilder inBuffer = new StringBuilder();

        /// <summary>
        /// Create a instance of the <see cref="VirtualRR2"/> class with the <see cref="IObvaRo3"/> instance that is the main connected device.
        /// </summary>
        /// <param name="initRR3"></param>
        protected VirtualRR2(IObvaRo3 initRR3) {
            rr3 = initRR3;
            //Subscribe to the learning event.
            rr3.LearningSignalIn += new EventHandler(rr3_LearningSignalIn);
        }
        
        /// <summary>
        ///Return an instance of the <see cref="VirtualRR2"/> class with the device name to use.
        /// </summary>
        /// <param name="rr3DevName">The device name of the main ObvaRo3.</param>
        /// <returns></returns>
        public static VirtualRR2 GetInstance(string rr3DevName) {
            VirtualRR2 vrr2 = null;
            lock(instances) {
                vrr2 = (VirtualRR2) instances[rr3DevName];
                if(vrr2 == null) {
                    IObvaRo3 rr3 = ObvaRo3USBImpl.GetInstance(rr3DevName);
                    if(rr3 == null)
                        return null;

                    vrr2 = new VirtualRR2(rr3);
                    instances.Add(rr3DevName, vrr2);
                }
                if(vrr2 != null)
                    vrr2.ClearInputBuffer();
                return vrr2;
            }
        }

        /// <summary>
        /// Returns a new instance of the <see cref="VirtualRR2"/> class using the username to identify a ObvaRo3 device.
        /// </summary>
        /// <param name="userName">The username of the device to use.</param>
        /// <returns></returns>
        public static VirtualRR2 GetInstanceByUsername(string userName) {
            lock(instances) {
                foreach (string key in instances.Keys) {
                    VirtualRR2 vrr2 = (VirtualRR2)instances[key];
                    if (vrr2.rr3.LocationInformation.Name.Equals(userName)) return vrr2;
                }
                LocationInfo[] rr3s = RRUtil.FindObvaRo3s();
                for (int i = 0; i < rr3s.Length; i++) {
                    if (rr3s[i].Name.Equals(userName)) {
                        ObvaRo3LocationInfo info = ((ObvaRo3LocationInfo)rr3s[i]);
                        ObvaRo3USBImpl rr3 = info.GetObvaRo() as ObvaRo3USBImpl;
                        return VirtualRR2.GetInstance(rr3.DeviceName);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the data being written to the device driver, and will check checksums if present 
        /// and execute a ObvaRo2 command.
        /// </summary>
        /// <param name="msg"></param>
        public void Write(string msg) {
            try {
                Match match = rr2Msg.Match(msg);
                if(match.Success) {
                    String result = "";
                    String cmd = match.Result("${cmd}");
                    String checksum = match.Result("${checksum}");
                    if(checksum!=null && checksum.Length > 0) {
                        ObvaRo2Error err = CheckChecksum(cmd, checksum);
                        if(err.ErrorCode != (int) ObvaRo2ErrorCodes.OK) {
                            if(cmd[0]=='P') {
                                //We have a checksum error, and it was a data upload...have to send back an error code for ProntoObvaRo driver.
                                AppendToInBuffer(FormatError(new ObvaRo2Error((int)ObvaRo2ErrorCodes.EC_SIGNAL_DATA_CORRUPT)));
                            } else {
                                AppendToInBuffer(FormatError(err));
                            }

                            return;
                        }
                    }
                    if(cmd.Length >= 0) {
                        switch(cmd[0]) {
                            case 'I':
                                result = "I" + rr3.FirmwareVersion;
                                break;
                            case 'E':
                                result = DoEEPROMAction(cmd);
                                break;
                            case 'B':
                                //Probably a signal to identify the device on the network.
                                rr3.Blink();
                                break;
                            case 'P':
                                //Client has uploaded data...create a modulated signal and emit.
                                try {
                                    ObvaRo2ModulatedSignal signal = new ObvaRo2ModulatedSignal(cmd.Substring(1));
                                    rr3.OutputModulatedSignal(signal, false);
                                } catch(ObvaRo2SignalDataException rdsex) {
                                    AppendToInBuffer(FormatError(rdsex.Error));
                                    return;
                                }
                                break;
                            case 'S':
                                //Set to learn. Actually isssue for the 0 index signal...this will come back as an async.
                                rr3.GetModulatedSignal(0);
                                break;
                            case 'T':
                                rr3.CancelSignalInput();
                                break;
                            case 'N':
                                //Some drivers probe for the ObvaRo3USB and then the ObvaRo2 USB; reply with the serial number.
                                USBDeviceInfo info = (USBDeviceInfo) rr3.DeviceInformation;
                                result = info.SerialNo;
                                break;
                            default:
                                break;
                        }
                    }
                    AppendToInBuffer(ObvaRo2StreamIOImpl.FormatData(result));
                }
            } catch(Exception) {
                //Catch stupid strings that we do not parse correctly (like '[]')
            }
        }

        protected string DoEEPROMAction(string cmd) {
            if(cmd[1]=='R') {
                //Client is requesting read of a EEPROM value.
                int paramId = FormatConversion.ASCIIHexToNum((byte) cmd[2], (byte) cmd[3]);
                int value = 0;
                switch(paramId) {
                    case 0x00:
                        //The modulated frequency period.
                        value = rr3.ModFreqPeriodsToMeasure;
                        return "E" + FormatConversion.UintToHexString((uint) value);
                    case 0x01:
                        //Length Measurement Delta Threshold.
                        int actual = rr3.LengthMeasurementDelta;
                        value = 2 * actual;
                        if(value > 255)
                            value = 0xff;
                        return "E" + FormatConversion.UintToHexString((uint) value);
                    default:
                        return "";
                }
            } else if(cmd[1]=='W') {
                //Client is writing a EEPROM value.
                int paramId = FormatConversion.ASCIIHexToNum((byte) cmd[2], (byte) cmd[3]);
                int value = FormatConversion.ASCIIHexToNum((byte) cmd[4], (byte) cmd[5]);
                switch(paramId) {
                    case 0x00:
                        // The modulated frequency period.
                        try { rr3.ModFreqPeriodsToMeasure = value; } catch(Exception) { }
                        return "";
                    case 0x01:
                        //Length measurement.
                        try { rr3.LengthMeasurementDelta = value / 2; } catch(Exception) { }
                        return "";
                    default:
                        return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Taken needed data OFF the internal buffer.
        /// </summary>
        /// <returns></returns>
        public string Read() {
            Thread.Sleep(1);
            lock(inBuffer) {
                if(inBuffer.Length > 0) {
                    StringBuilder contents = new StringBuilder();
                    for(int i = 0; i < inBuffer.Length; i++) {
                        contents.Append(inBuffer[i]);
                        if(inBuffer[i] == ']') {
                            //We are going to take the first command from the buffer, so remove it and return it.
                            inBuffer.Remove(0, i + 1);
                            return contents.ToString();
                        }
                    }
                    inBuffer.Remove(0, inBuffer.Length);
                    return contents.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Return how many characters are in the  device output buffer.
        /// </summary>
        /// <returns>How many characters are in the device output buffer.</returns>
        public int ReadBufferCount() {
            return inBuffer.Length;
        }

        protected void ClearInputBuffer() {
            inBuffer.Remove(0, inBuffer.Length);    
        }

        /// <summary>
        /// Append data to the in buffer.
        /// </summary>
        /// <param name="data"></param>
        protected void AppendToInBuffer(string data) {
            lock(inBuffer) {
                inBuffer.Append(data);
            }
        }

        /// <summary>
        /// Check a checksum against a command string.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="checksum"></param>
        /// <returns></returns>
        protected ObvaRo2Error CheckChecksum(string cmd, string checksum) {
            try {
                int calcChkSum = ObvaRo2StreamIOImpl.CalcCheckSum(cmd.ToCharArray());
                int readChkSum = ObvaRo2StreamIOImpl.HexToNum(checksum.ToCharArray());
                if(calcChkSum != readChkSum)
                    return new ObvaRo2Error((int) ObvaRo2ErrorCodes.EC_COMMAND_DATA_CORRUPT);
                return new ObvaRo2Error((int) ObvaRo2ErrorCodes.OK);
            } catch(Exception) {
                return new ObvaRo2Error((int) ObvaRo2ErrorCodes.EC_COMMAND_DATA_CORRUPT);
            }
        }

        /// <summary>
        /// Given a ObvaRoError instance, format to a valid ObvaRo2 'Error' message for output on the device buffer.
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        protected string FormatError(ObvaRo2Error err) {
            return ObvaRo2StreamIOImpl.FormatData("!" + ObvaRo2StreamIOImpl.NumToHex( err.ErrorCode) );
        }

        /// <summary>
        /// Given an error code, format to a valid ObvaRo2 'Error' message for output on the device buffer.
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        protected string FormatError(int errCode) {
            return ObvaRo2StreamIOImpl.FormatData("!" + ObvaRo2StreamIOImpl.NumToHex(errCode));
        }

        /// <summary>
        /// Callback for the 'LearningSignalIn' event notification from the ObvaRo3.
        /// Process and generate results for the input buffer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rr3_LearningSignalIn(object sender, EventArgs e) {
            SignalEventArgs seArgs = (SignalEventArgs) e;
            if(seArgs.Action == SignalEventAction.EXCEPTION) {
                if(seArgs.Exception is ObvaRo3Exception) {
                    int errCode = ((ObvaRo3Exception) seArgs.Exception).ObvaRo3Error.ErrorCode;
                    if(errCode == ((int)ObvaRo3ErrorCodes.EC_EXPIRED)) {
                        //Error was a timeout...nothing received. This means send back an empty response.
                        AppendToInBuffer(ObvaRo2StreamIOImpl.FormatData(""));
                    } else {
                        //Every other error...send back as is.
                        AppendToInBuffer(FormatError(((int)ObvaRo2ErrorCodes.EC_AD_CORRUPT) + errCode));
                    }
                } else {
                    //Just some other random exception...send back a generic error. Should not happen of course!
                    AppendToInBuffer(FormatError((int) ObvaRo2ErrorCodes.EC_AD_CORRUPT));
                }

            } else if(seArgs.Action == SignalEventAction.MODULATED_SIGNAL) {
                //Got a signal event...we will do a format conversion and write to the buffer. Nice :)
                try {
                    string data = ObvaRo2ModulatedSignal.ModSignalToObvaRo2Data(seArgs.ModulatedSignal);
                    AppendToInBuffer(ObvaRo2StreamIOImpl.FormatData("S" + data));
                } catch(ObvaRo2SignalDataException rse) {
                    AppendToInBuffer(FormatError(rse.Error));
                }
            } else {
                //We got some other event...not sure what???
                AppendToInBuffer(FormatError((int)ObvaRo2ErrorCodes.EC_AD_CORRUPT));
            }
        }
    }
}
