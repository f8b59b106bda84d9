/*
 * Builds and reads the attributes of an EAP-SIM Request message with the Notification subtype.
 * Each Set method wraps its input in an EAPSIMAttribute of a fixed type and adds it to the
 * message, and each Get method looks that type up again. IV, encrypted data and MAC are built with
 * the false flag and read back through GetValue(false), while counter, notification and padding
 * use the two-argument constructor and are read through GetData.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace eap
{
    public class EAPRequestNotification : EAPSIMMessage
    {
        public EAPRequestNotification() : base(Code.Request, EAPType.SIM, Subtype.Notification)
        {
        }

        public void SetIV(byte[] iv)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_IV, iv, false);
            AddAttribute(attr);
        }

        public byte[] GetIV()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_IV);
            return attr.GetValue(false);
        }

        public void SetEncryptedData(byte[] ecd)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_ENCR_DATA, ecd, false);
            AddAttribute(attr);
        }

        public byte[] GetEncryptedData()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_ENCR_DATA);
            return attr.GetValue(false);            
        }


        public void SetPadding(int size)
        {
            // The padding value is size zero bytes, so a size of 0 gives an empty value and a
            // negative size makes the array allocation throw.
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_PADDING, new byte[size]);
            AddAttribute(attr);            
        }


        public void SetMAC(byte[] mac)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_MAC, mac, false);
            AddAttribute(attr);
        }

        public byte[] GetMAC()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_MAC);
            return attr.GetValue(false);
        }

        public void SetCounter(short counter)
        {
            // Puts the counter in network byte order, so 1 becomes the bytes 00 01 on any host.
            byte[] cv = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(counter));            
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_COUNTER, cv);
            AddAttribute(attr);
        }

        public short GetCounter()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_COUNTER);
            // Reverses SetCounter by reading the first two bytes as big-endian, so bytes 00 01
            // give back 1.
            short counter = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt16(attr.GetData(), 0));
            return counter;
        }

        public void SetNotification(byte[] nc)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_NOTIFICATION, nc);
            AddAttribute(attr);
        }

        public byte[] GetNotification()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_NOTIFICATION);
            return attr.GetData();
        }
    }
}
