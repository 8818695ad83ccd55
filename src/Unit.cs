/*
 * Holds the fields of one device found on the network, each behind a plain get/set property, and
 * orders devices by IP address. UnitManager.extractData fills one Unit per answer from its tagged
 * fields, so any field whose tag is absent stays at its default. Ordering with CompareTo and the <
 * and > operators looks only at IpInt.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;

namespace Dalvavo {
    public class Unit : IComparable<Unit> {

        #region members

        // unit data by containig properties
        private String name;                                    // unit name
        private IPAddress ip;                                   // unit IP address
        private String ipString;                                // IP address with blanks in AAA.BBB.CCC.DDD
        private int ipInt;                                      // the IP as an int
        private PhysicalAddress macAddress;                     // unit MAC address
        private String macString;                               // unit MAC address with dashes
        private String firmware;                                // the current firmware
        private String processor;                               // type of processor
        private UpTime upTime;                                  // uptime of the controller
        /// <summary>
        /// Holds the same seconds count as UpTime, assembled from the 'U' field with its first byte
        /// as the lowest.
        /// </summary>
        private int upTimeInt;                                  // uptime in a simple int with seconds
        /// <summary>
        /// "(S)" when the first byte of the 'D' field is zero, otherwise "(D)".
        /// </summary>
        private String dhcpOrStatic;                            // is current IP static or dynamic
        private String gate;                                    // gateway
        private String mask;                                    // subnet mask
        /// <summary>
        /// "•••" only when the first byte of the 'f' field is 0x31.
        /// </summary>
        private String fiDo;                                    // type of fido ("" or "•••")
        /// <summary>
        /// Taken from bit 0x04 of the second byte of the 'D' field.
        /// </summary>
        private bool ssl;                                       // using ssl (AES)

        #endregion

        #region properties

        public String Name {
            get { return name; }
            set { name = value; }
        }
        public IPAddress Ip {
            get { return ip; }
            set { ip = value; }
        }
        public String IpString {
            get { return ipString; }
            set { ipString = value; }
        }
        public int IpInt {
            get { return ipInt; }
            set { ipInt = value; }
        }
        public PhysicalAddress MACAddress {
            get { return macAddress; }
            set { macAddress = value; }
        }
        public String MACString {
            get { return macString; }
            set { macString = value; }
        }
        public String Firmware {
            get { return firmware; }
            set { firmware = value; }
        }
        public String Processor {
            get { return processor; }
            set { processor = value; }
        }
        public UpTime UpTime {
            get { return upTime; }
            set { upTime = value; }
        }
        public int UpTimeInt {
            get { return upTimeInt; }
            set { upTimeInt = value; }
        }
        public String DhcpOrStatic {
            get { return dhcpOrStatic; }
            set { dhcpOrStatic = value; }
        }
        public String Gate {
            get { return gate; }
            set { gate = value; }
        }
        public String Mask {
            get { return mask; }
            set { mask = value; }
        }
        public String FiDo {
            get { return fiDo; }
            set { fiDo = value; }
        }
        public Boolean Ssl {
            get { return ssl; }
            set { ssl = value; }
        }
        #endregion

        #region overridden operators

        /// <summary>
        /// Both operands must be non-null, since each one's IpInt is read directly.
        /// </summary>
        public static bool operator <(Unit lhs, Unit rhs) {
            return lhs.IpInt < rhs.IpInt;
        }

        public static bool operator >(Unit lhs, Unit rhs) {
            return lhs.IpInt > rhs.IpInt;
        }

        public int CompareTo(Unit rhs) {
            return this.IpInt.CompareTo(rhs.IpInt);
        }

        #endregion
    }
}
