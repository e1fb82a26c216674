/*
 * Each test starts a relay process that joins two pseudo-terminals in a temporary folder. The
 * module's end is opened at 921600 baud, and the other path goes to the program's classes. The
 * first test has the module read what clsCommSet sends and reply with byte 69. It also checks a
 * missing reply and a closed port. The second test writes text for Comm_UART_Module to read back,
 * stopping at an end code or a count.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using BraraTec;
using tons;
using Xunit;

namespace BraraTec.Tests;

/// <summary>
/// The serial link over a pty pair made by socat: the program opens one end, the test plays the
/// module on the other.
/// </summary>
public class SerialLinkTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly string programEnd;
    readonly Process socat;
    readonly SerialPort module;

    public SerialLinkTests()
    {
        programEnd = Path.Combine(folder, "A");
        string moduleEnd = Path.Combine(folder, "B");
        socat = Process.Start("socat", $"pty,raw,echo=0,link={programEnd} pty,raw,echo=0,link={moduleEnd}");
        // Waits up to 100 × 50 ms, or 5 s, for both links to appear. If they never do, opening the
        // port below fails.
        for (int i = 0; i < 100 && !(File.Exists(programEnd) && File.Exists(moduleEnd)); i++) Thread.Sleep(50);
        // The 2000 ms timeout makes ModuleReads throw instead of hanging when fewer bytes arrive.
        module = new SerialPort(moduleEnd, 921600) { ReadTimeout = 2000 };
        module.Open();
    }

    public void Dispose()
    {
        module.Dispose();
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(folder, true);
    }

    string ModuleReads(int count)
    {
        var buf = new byte[count];
        // Read can return fewer bytes than requested, so it loops until count bytes have been
        // read.
        for (int got = 0; got < count;) got += module.Read(buf, got, count - got);
        return Encoding.ASCII.GetString(buf);
    }

    [Fact]
    public async Task SendTextEx_ModuleGetsTheTextAndAnswersE_NoAnswerTimesOut_ClosedPortRefuses()
    {
        var myComm = new clsCommSet();
        Assert.True(myComm.UartConnect(programEnd, 921600));

        // SendTextEx blocks until a reply arrives or it times out, so it runs on another task
        // while the module side reads.
        var sent = Task.Run(() => myComm.SendTextEx("atfd=(0)", -1));
        Assert.Equal("atfd=(0)", ModuleReads(8));
        Thread.Sleep(100);
        // No further bytes arrive after the text, so nothing is appended to it.
        Assert.Equal(0, module.BytesToRead);
        // Byte 69 is 'E', and it makes SendTextEx return true.
        module.Write(new byte[] { 69 }, 0, 1);
        Assert.True(await sent);

        var unanswered = Task.Run(() => myComm.SendTextEx("atd2=()", -1));
        Assert.Equal("atd2=()", ModuleReads(7));
        // With no reply, the send returns false once it times out.
        Assert.False(await unanswered);

        myComm.CloseAll();
        Assert.False(myComm.SendTextEx("atd2=()", -1));
        Assert.False(myComm.SendBinary(new byte[] { 1 }, 0, 1));
    }

    [Fact]
    public void GetByte_StopsAtEndCodeOrCount_AndAFullBufferGivesMinus2()
    {
        var uart = new Comm_UART_Module();
        Assert.True(uart.Create(programEnd, 921600) && uart.Open());
        uart.SetTimeout(1000);
        module.Write("abcExyz12345");

        var buf = new byte[8];
        // With end code 69, the read stops after "abcE" and counts the 'E', giving 4.
        Assert.Equal(4, uart.GetByte(ref buf, 0, 69));
        Assert.Equal("abcE", Encoding.ASCII.GetString(buf, 0, 4));
        // An end code of -1 with a count of 2 stops after "xy", which leaves "z12345" waiting.
        Assert.Equal(2, uart.GetByte(ref buf, 0, -1, 2));
        Assert.Equal("xy", Encoding.ASCII.GetString(buf, 0, 2));

        var small = new byte[3];
        // The 3-byte buffer fills with "z12" before any 'E' arrives, so the call gives -2.
        Assert.Equal(-2, uart.GetByte(ref small, 0, 69));

        // From offset 1 a 3-byte buffer is full after two bytes, and the next byte waits.
        Assert.Equal(-2, uart.GetByte(ref small, 1, 69));
        Assert.Equal("34", Encoding.ASCII.GetString(small, 1, 2));
        Assert.Equal(1, uart.GetByte(ref small, 0, -1, 1));
        // Only "5" was left, and a count of 1 reads it into index 0.
        Assert.Equal((byte)'5', small[0]);
        uart.Close();
    }
}
