using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO.Ports;


namespace Dalvavo {
    /// <summary>
    /// Static class, so only one serial port exists for the whole program; setPort and
    /// initSerialPort must run before sendOnSerial.
    /// </summary>
    public static class SerialPortClient {

        #region members

        /// <summary>
        /// Stays null until initSerialPort runs, so sendOnSerial throws if called first.
        /// </summary>
        private static SerialPort serialPort;
        // must set before use
        private static String mPort = String.Empty;
        // baud rate
        private static int mBaudRate = 19200;

        #endregion

        #region methods

        public static List<String> getComPorts() {
            List<String> names = SerialPort.GetPortNames().ToList();
            names.Sort();

            return names;
        }

        /// <summary>
        /// set name of the COM port before use
        /// </summary>
        /// <param name="port"></param>
        public static void setPort(String port) {
            mPort = port;
        }

        /// <summary>
        /// sets up the serial port with handshake and event handler
        /// </summary>
        public static void initSerialPort() {
            // Each call creates a new port and attaches a new handler; it opens immediately and
            // throws if mPort is empty or the port is busy.
            serialPort = new SerialPort(mPort, mBaudRate, Parity.None, 8, StopBits.One);
            serialPort.Handshake = Handshake.None;
            serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            // With 500 ms timeouts, a write or read that stalls longer throws TimeoutException.
            serialPort.WriteTimeout = 500;
            serialPort.ReadTimeout = 500;
            serialPort.Open();
        }

        /// <summary>
        /// sends the message over the serial 
        /// </summary>
        /// <param name="bin"></param>
        public static void sendOnSerial(byte[] bin) {
            // The unit is expected to answer with exactly five bytes after each write.
            int returnMsgLen = 5;
            // Reopens only a port already created by initSerialPort; it does not create one.
            if (!serialPort.IsOpen) {
                serialPort.Open();
            }
            // The handler is detached until the answer is read, so it cannot take its bytes.
            serialPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
            serialPort.Write(bin, 0, bin.Count());

            // this has to be read, to flush the serial buffer
            byte[] readBuffer = new byte[returnMsgLen];
            // Read may return fewer than five bytes, and it throws TimeoutException if nothing
            // arrives within 500 ms.
            serialPort.Read(readBuffer, 0, returnMsgLen);
            serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
        }

        /// <summary>
        /// shows the message 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e) {
            // Runs on a serial port worker thread, so the message box is not tied to the main
            // form.
            SerialPort theSerialPort = (SerialPort)sender;
            String text = theSerialPort.ReadExisting();
            MessageBox.Show(text.Trim());
        }


        #endregion
    }
}
