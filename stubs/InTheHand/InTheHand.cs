// Stand-in for InTheHand (32feet.NET Bluetooth), which no registry serves, for a Bluetooth
// radio this machine lacks: there are no radios, no devices to pick and no connections.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Windows.Forms;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private long address;

        private BluetoothAddress(long address)
        {
            this.address = address;
        }

        public static BluetoothAddress Parse(string bluetoothString)
        {
            return new BluetoothAddress(long.Parse(bluetoothString.Replace(":", ""), NumberStyles.HexNumber));
        }

        public override string ToString()
        {
            return address.ToString("X12");
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
        }

        public BluetoothAddress DeviceAddress { get; private set; }
    }

    public class BluetoothClient
    {
        public void Connect(BluetoothEndPoint remoteEP)
        {
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        public NetworkStream GetStream()
        {
            throw new InvalidOperationException("Not connected");
        }

        public void Close()
        {
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public class BluetoothService
    {
        // SIM Access Profile, service class 0x112D on the Bluetooth base UUID
        public static readonly Guid SimAccess = new Guid("0000112D-0000-1000-8000-00805F9B34FB");
    }

    public class BluetoothRadio
    {
        public static BluetoothRadio[] AllRadios
        {
            get { return new BluetoothRadio[0]; }
        }
    }
}

namespace InTheHand.Windows.Forms
{
    public class SelectBluetoothDeviceDialog
    {
        public DialogResult ShowDialog()
        {
            return DialogResult.Cancel;
        }

        public InTheHand.Net.Sockets.BluetoothDeviceInfo SelectedDevice
        {
            get { return null; }
        }
    }
}
