using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Utility;

namespace gsm.datasource
{
    /// <summary>
    /// GSM triplets (RAND, SRES, Kc) per IMSI, kept in database/Triplets.xml under the program's folder
    /// </summary>
    public class TripletSource
    {
        private class Triplet
        {
            public string imsi;
            public byte[] rand;
            public byte[] sres;
            public byte[] kc;
        }

        private static readonly string fileName =
            Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database"), "Triplets.xml");

        private List<Triplet> triplets = new List<Triplet>();
        private Dictionary<string, int> next = new Dictionary<string, int>();

        public TripletSource()
        {
            if (!File.Exists(fileName))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("Triplet"))
            {
                Triplet t = new Triplet();
                t.imsi = e.GetAttribute("IMSI");
                t.rand = FromHex(e.GetAttribute("RAND"));
                t.sres = FromHex(e.GetAttribute("SRES"));
                t.kc = FromHex(e.GetAttribute("Kc"));
                triplets.Add(t);
            }
        }

        public void AddTriplet(byte[] imsi, byte[] rand, byte[] sres, byte[] kc)
        {
            Triplet t = new Triplet();
            t.imsi = HexEncoding.IMSIConvert(imsi);
            t.rand = (byte[])rand.Clone();
            t.sres = (byte[])sres.Clone();
            t.kc = (byte[])kc.Clone();
            triplets.Add(t);
        }

        public void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Triplets");
            doc.AppendChild(root);
            foreach (Triplet t in triplets)
            {
                XmlElement e = doc.CreateElement("Triplet");
                e.SetAttribute("IMSI", t.imsi);
                e.SetAttribute("RAND", ToHex(t.rand));
                e.SetAttribute("SRES", ToHex(t.sres));
                e.SetAttribute("Kc", ToHex(t.kc));
                root.AppendChild(e);
            }
            doc.Save(fileName);
        }

        public bool ValidateIMSI(byte[] imsi)
        {
            string id = HexEncoding.IMSIConvert(imsi);
            return triplets.Exists(t => t.imsi == id);
        }

        /// <summary>
        /// Hands out the IMSI's triplets one per call in file order, starting over after the last
        /// </summary>
        public bool ReadTriplet(byte[] imsi, out byte[] rand, out byte[] sres, out byte[] kc)
        {
            string id = HexEncoding.IMSIConvert(imsi);
            int start;
            next.TryGetValue(id, out start);
            for (int i = 0; i < triplets.Count; i++)
            {
                int index = (start + i) % triplets.Count;
                if (triplets[index].imsi == id)
                {
                    next[id] = index + 1;
                    rand = triplets[index].rand;
                    sres = triplets[index].sres;
                    kc = triplets[index].kc;
                    return true;
                }
            }
            rand = sres = kc = null;
            return false;
        }

        public bool GetSRES(byte[] imsi, byte[] rand, ref byte[] sres, ref byte[] kc)
        {
            string id = HexEncoding.IMSIConvert(imsi);
            string r = ToHex(rand);
            Triplet t = triplets.Find(x => x.imsi == id && ToHex(x.rand) == r);
            if (t == null)
                return false;
            sres = t.sres;
            kc = t.kc;
            return true;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }
    }
}
