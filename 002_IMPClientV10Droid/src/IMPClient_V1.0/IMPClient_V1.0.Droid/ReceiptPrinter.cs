using System;
using System.Collections.Generic;
using Android.Hardware;
using Xamarin.Forms;

[assembly: Dependency(typeof(IMPClient_V1._0.Droid.ReceiptPrinter))]

namespace IMPClient_V1._0.Droid
{
    /*
     * lays the receipt out for the device printer:
     * the header text, the receipt lines (section 0 of the answer, ';' between lines, '#' between cells)
     * and the QR data, each when asked; PrintType 2 is the wide paper (48 columns), else 32
     * */
    public class ReceiptPrinter : CilicoInterface
    {
        public void Print(string HeaderText, bool PrintHeader, string ReceiptText, bool PrintExtra, string ExtraText, bool PrintQR, string QRData, int PrintType)
        {
            int width = PrintType == 2 ? 48 : 32;
            List<string> lines = new List<string>();
            lines.Add(new string('=', width));
            if (PrintHeader && !String.IsNullOrEmpty(HeaderText))
            {
                foreach (string line in Wrap(HeaderText, width))
                {
                    lines.Add(line.PadLeft((width + line.Length) / 2));
                }
                lines.Add(new string('=', width));
            }
            foreach (string item in (ReceiptText ?? "").Split(';'))
            {
                string text = item.Trim();
                if (text.StartsWith("Image:"))
                {
                    text = "[" + text.Split('#')[0] + "]";
                }
                text = text.Replace("#", " | ");
                if (text.Length > 0)
                {
                    lines.AddRange(Wrap(text, width));
                }
            }
            if (PrintExtra && !String.IsNullOrEmpty(ExtraText))
            {
                lines.Add(new string('-', width));
                lines.AddRange(Wrap(ExtraText, width));
            }
            if (PrintQR && !String.IsNullOrEmpty(QRData))
            {
                lines.Add(new string('-', width));
                lines.AddRange(Wrap("QR: " + QRData, width));
            }
            lines.Add(new string('=', width));

            foreach (string line in lines)
            {
                Printer.PrintLine(line);
            }
        }

        private static List<string> Wrap(string text, int width)
        {
            List<string> lines = new List<string>();
            string current = "";
            foreach (string word in text.Split(' '))
            {
                string next = current.Length == 0 ? word : current + " " + word;
                if (next.Length <= width)
                {
                    current = next;
                    continue;
                }
                if (current.Length > 0)
                {
                    lines.Add(current);
                }
                current = word;
                while (current.Length > width)
                {
                    lines.Add(current.Substring(0, width));
                    current = current.Substring(width);
                }
            }
            if (current.Length > 0)
            {
                lines.Add(current);
            }
            return lines;
        }
    }
}
