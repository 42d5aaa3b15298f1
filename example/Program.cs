using System;
using System.Collections.Concurrent;
using libUtilCommon;

// Serializes a message, sends it through a named pipe to InternalOfcPipeServer, and prints what arrived.
class Program
{
    static int Main()
    {
        const string pipeName = "libUtilCommon-example";
        var received = new BlockingCollection<byte[]>();
        var server = new InternalOfcPipeServer(pipeName, e => received.Add(e.GetReceiveData()), "example");
        server.Start();

        var message = new CSerializer(1);
        message.Put(42).Put(3.5).Put(true).PutStdString("hello").PutStdWString("pipe");

        var client = new COfcPipeClient(pipeName);
        if (!client.Connect(5000))
        {
            server.Close();
            return 1;
        }
        client.WriteBytes(message.SerializeToBuffer());
        client.Close();

        bool arrived = received.TryTake(out byte[] data, 10000);
        server.Close();
        if (!arrived)
        {
            return 1;
        }
        new CSerializer(data).Get(out int number).Get(out double real).Get(out bool flag)
            .GetStdString(out string narrow).GetStdWString(out string wide);
        Console.WriteLine("received {0} bytes: {1} {2} {3} {4} {5}", data.Length, number, real, flag, narrow, wide);
        return 0;
    }
}
