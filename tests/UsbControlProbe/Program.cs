using System;
using TalviTo.IOUtilites;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(USBControl.Instance.ControlUSBHub(args.Length > 1, args.Length > 0 ? args[0] : null));
        Console.WriteLine(USBControl.Instance.Error);
        Console.WriteLine(USBControl.Instance.FindUSBDrive());
    }
}
