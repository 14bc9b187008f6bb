using System;
using System.IO;

namespace WindowsFormsApplication1
{
    static class Program
    {
        static int Main(string[] args)
        {
            telemetry_firmware firmware = new telemetry_firmware();
            firmware.HexSource = File.ReadAllText(args[0]);
            // On false the class has shown its error dialog already.
            if (!firmware.ParseHexSource())
                return 1;
            firmware.CompileHexOutput();
            Console.Write(firmware.HexOutput);
            return 0;
        }
    }
}
