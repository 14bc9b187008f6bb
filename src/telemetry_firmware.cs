/*
 * Holds an 8 KB firmware image and converts it to and from Intel HEX text. ParseHexSource splits
 * HexSource on colons and uses str2code and str2byte to write each data record into Code.
 * CompileHexOutput writes the whole image back out as HexOutput. A parse error shows a message box
 * and makes the parse return false, and any bytes already written stay in Code.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    class telemetry_firmware
    {
        public byte[] Code;
        public string HexSource;
        public string HexOutput;


        public telemetry_firmware()
        {
            // Bytes that no record writes stay 0xFF, so a hex file covering only part of the image
            // leaves the rest at that value.
            this.Code = new byte[0x2000];
            for (int i = 0; i < this.Code.Length; i++)
            {
                this.Code[i] = 0xFF;
            }
        }

        public bool CompileHexOutput()
        {
            int address, index;
            int csum;

            StringBuilder str = new StringBuilder();
            // This extended segment address record sets the base to zero, so the 16-bit record
            // addresses that follow are absolute.
            str.AppendLine(":020000020000FC");
            for (address = 0; address < this.Code.Length; address += 16)
            {
                // The checksum starts with the byte count and both address bytes. Record type 00
                // adds nothing to it.
                csum = (16 + (address/0x100) + (address%0x100));
                str.Append(":10" + (address.ToString("X4")) + "00");
                for (index = address; index < (address + 16); index++)
                {
                    str.Append(this.Code[index].ToString("X2"));
                    csum += this.Code[index];
                }
                // This takes the two's complement of the low byte of the sum. For address 0x0010
                // filled with 0xFF, the sum is 0x1010, its low byte is 0x10 and the checksum is
                // 0xF0.
                csum = (0x100 - (csum%0x100))%0x100;
                str.AppendLine(csum.ToString("X2"));
            }
            str.AppendLine(":00000001FF");
            this.HexOutput = str.ToString();
            return true;
        }
        public bool ParseHexSource()
        {
            // Each piece after a colon is one record. Line breaks left at its end are never read,
            // because fields are taken by position.
            string[] strs = this.HexSource.Split(':');
            for (int i = 0; i < strs.Length; i++)
            {
                if (strs[i] != "")
                    if (!this.str2code(strs[i]))
                        return false;
            }
            return true;
        }
        private bool str2code(string str)
        {
            byte lenght = 0, type = 0, lsb = 0, msb = 0, data = 0;
            int address, i;
            try
            {
                // The fields are byte count, address high, address low and type. The checksum
                // field is not read.
                if (!this.str2byte(ref lenght, str, 0) || !this.str2byte(ref msb, str, 2) ||
                    !this.str2byte(ref lsb, str, 4) || !this.str2byte(ref type, str, 6))
                    return false;
                address = lsb + msb * 0x100;
                // Only type 00 records are stored. Other record types return true without effect.
                if (type == 0x00)
                {
                    for (i = 0; i < lenght; i++)
                    {
                        if (!this.str2byte(ref data, str, i * 2 + 8))
                            return false;
                        if (address + i >= this.Code.Length)
                        {
                            MessageBox.Show("Ошибка обработки файла микропрограммы. \r\n\r\nВозможная причина:\r\nФайл содержит неверные или поврежденные данные.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        this.Code[address+i] = data;
                    }
                }
                return true;
            }
            catch
            {
                MessageBox.Show("Ошибка обработки файла микропрограммы. \r\n\r\nВозможная причина:\r\nФайл содержит неверные или поврежденные данные.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }

        private bool str2byte(ref byte b, string str, int index)
        {
            try
            {
                // Reads two hex digits at index. A string that is too short or holds non-hex text
                // throws and lands in the catch.
                b = Byte.Parse(str.Substring(index, 2), System.Globalization.NumberStyles.HexNumber);
                return true;
            }
            catch
            {
                MessageBox.Show("Ошибка обработки файла микропрограммы. \r\n\r\nВозможная причина:\r\nФайл содержит неверные или поврежденные данные.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }
    }
}
