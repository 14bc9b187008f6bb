/*
 * Tests that telemetry_firmware parses HEX text into its Code image and writes the whole image
 * back as HEX. Load failures show a modal dialog, so each load runs through ShownDialogs, whose
 * timer closes the dialogs and records their captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

public class telemetry_firmware_tests
{
    // Runs the call with a timer that closes each dialog it opens; returns the dialogs' captions.
    private static List<string> ShownDialogs(Action call)
    {
        List<string> captions = new List<string>();
        // This Windows Forms timer ticks only through a message loop, which an open modal dialog
        // runs while call is blocked inside it.
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                // ToArray takes a snapshot because closing a form removes it from OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    captions.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            call();
        }
        return captions;
    }

    [Fact]
    public void Load_stores_data_records_at_their_addresses()
    {
        telemetry_firmware firmware = new telemetry_firmware();
        firmware.HexSource = ":020000020000FC\r\n:0400100001020304E2\r\n:021FFE00AABB7C\r\n:00000001FF\r\n";
        bool loaded = false;

        Assert.Empty(ShownDialogs(() => loaded = firmware.ParseHexSource()));
        Assert.True(loaded);
        Assert.Equal(new byte[] { 0xFF, 1, 2, 3, 4, 0xFF }, firmware.Code.Skip(0x0F).Take(6));
        // The last three bytes start at 0x1FFD, so Code is 0x2000 bytes long, and bytes no record
        // wrote stay 0xFF.
        Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB }, firmware.Code.Skip(0x1FFD));
    }

    [Fact]
    public void Save_writes_the_whole_image_with_checksums()
    {
        telemetry_firmware firmware = new telemetry_firmware();
        new byte[] { 1, 2, 3, 4 }.CopyTo(firmware.Code, 0x10);
        firmware.Code[0x1FFF] = 0x00;

        Assert.True(firmware.CompileHexOutput());
        string[] lines = firmware.HexOutput.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        // 0x2000 bytes in 16-byte records give 512 data lines, plus the address record and the end
        // record.
        Assert.Equal(514, lines.Length);
        Assert.Equal(":020000020000FC", lines[0]);
        Assert.Equal(":10000000" + new string('F', 32) + "00", lines[1]);
        Assert.Equal(":1000100001020304" + new string('F', 24) + "E2", lines[2]);
        // 0x10+0x1F+0xF0, plus 15×0xFF, plus 0x00 sums to 0x1010; its low byte is 0x10, whose
        // two's complement is 0xF0.
        Assert.Equal(":101FF000" + new string('F', 30) + "00F0", lines[512]);
        Assert.Equal(":00000001FF", lines[513]);
    }

    /// <summary>
    /// A valid record running one byte past 0x1FFF, non-hex data digits, and a non-hex length field
    /// after a good record.
    /// </summary>
    [Theory]
    [InlineData(":021FFF00AABB7B\r\n:00000001FF\r\n")]
    [InlineData(":0400100001ZZ0304E2\r\n:00000001FF\r\n")]
    [InlineData(":0400100001020304E2\r\n:0Z0000000102\r\n:00000001FF\r\n")]
    public void Load_rejects_a_bad_file_with_one_error_dialog(string source)
    {
        telemetry_firmware firmware = new telemetry_firmware();
        firmware.HexSource = source;
        bool loaded = true;

        Assert.Equal(new[] { "Ошибка" }, ShownDialogs(() => loaded = firmware.ParseHexSource()));
        Assert.False(loaded);
    }
}
