/*
 * Runs the StandInServices program on a free loopback port, points WebService at it, and checks
 * that Execute returns the service's answer and that the record file gets one tab-separated line
 * of the values in the dictionary's order.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DaltaTix;
using Xunit;

public class WebServiceTests
{
    [Fact]
    public void Execute_SendsTheRecordAsArguments_AndReturnsTheServiceAnswer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // RecordFile is set before Start so the served request writes to this temp file.
        StandInServices.Program.RecordFile = Path.GetTempFileName();
        var listener = StandInServices.Program.Start(port);
        Task.Run(() => StandInServices.Program.Serve(listener));
        WebService.Uri = $"http://127.0.0.1:{port}/QueryPersonInfo";
        var param = new Dictionary<string, string>
        {
            { "id", "K1" }, { "zjh", "11010519491231002X" }, { "jsbh", "001" }, { "xm", "张三" }, { "dz", "北京市" }
        };
        try
        {
            Assert.Equal("1", WebService.Execute(param));
            Assert.Equal("K1\t11010519491231002X\t001\t张三\t北京市", File.ReadAllText(StandInServices.Program.RecordFile).TrimEnd());
        }
        finally
        {
            listener.Stop();
        }
    }
}
