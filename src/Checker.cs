/*
 * Decides whether the program is licensed by reading a register.lic file from the working
 * directory and checking its stored code against the email, transaction ID and local MAC address.
 * The MAC is not read from the file. It is found by routing a UDP socket toward a configured probe
 * address to learn the local IPv4 address, then asking iphlpapi for that address's hardware
 * address over ARP. Any exception along this path makes license_checker return false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Microsoft.Win32;

using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;

namespace ExcelAutocomplete
{
    class Checker
    {

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(Int32 DestIP, Int32 SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        public static bool license_checker() {

            try {
                if (File.Exists("register.lic")) {
                    zalnetoLicense license = new zalnetoLicense();
                    license = license_reader();
                    // Each part is lower-cased and hashed to 32 uppercase hex characters, the
                    // three are joined into 96 characters, and that string is hashed again to give
                    // the 32-character expected code.
                    string licenseCode = CalculateMD5Hash(CalculateMD5Hash(license.macAddress.ToLower()) + CalculateMD5Hash(license.email.ToLower()) + CalculateMD5Hash(license.transactionID.ToLower()));
                    // Both sides are lower-cased, so the stored code may be written in either
                    // case.
                    if (licenseCode.ToLower().Equals(license.licenseCode.ToLower()))
                        return true;
                    else
                        return false;
                }
                else {
                    return false;
                }
            }
            catch(Exception e) {
                return false;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of input and returns the 16-byte digest as 32 uppercase hex
        /// characters, two per byte.
        /// </summary>
        public static string CalculateMD5Hash(string input) {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static zalnetoLicense license_reader() {
            if (File.Exists("register.lic")) {
                zalnetoLicense license = new zalnetoLicense();
                // Line one is the email, line two the transaction ID and line three the license
                // code; a file with fewer lines throws here, and extra lines are ignored.
                string[] licf = File.ReadLines("register.lic").ToArray();
                license.email = licf[0];
                license.transactionID = licf[1];
                license.macAddress = GetMacUsingARP(get_local_ip_address());
                license.licenseCode = licf[2];
                return license;
            }
            else
                return null;
        }

        public static string get_local_ip_address() {
            string localIP;
            // Connecting a UDP socket sends no data; it only makes the OS pick a route, so
            // LocalEndPoint shows which local address would be used.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0)) {
                socket.Connect(Properties.Settings.Default.routeProbeAddress, 65530);
                IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                localIP = endPoint.Address.ToString();
                socket.Close();
            }
            return localIP;
        }

        public static string GetMacUsingARP(string IPAddr) {
            IPAddress IP = IPAddress.Parse(IPAddr);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;

            if (SendARP((Int32)IP.Address, 0, macAddr, ref macAddrLen) != 0)
                throw new Exception("ARP command failed");

            string[] str = new string[(int)macAddrLen];
            for (int i = 0; i < macAddrLen; i++)
                str[i] = macAddr[i].ToString("x2");

            return string.Join(":", str).ToUpper();
        }

    }

}
