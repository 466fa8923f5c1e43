// Stand-in for FlawlessCode.SingleInstance, which no registry serves: the first start of an
// identifier listens on a named pipe of that name, and each later start hands it its arguments.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace FlawlessCode
{
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        public string[] Args { get; set; }
    }

    public class SingleInstance : IDisposable
    {
        private readonly string identifier;
        private NamedPipeClientStream client;

        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

        public SingleInstance(string identifier)
        {
            this.identifier = identifier;
            client = new NamedPipeClientStream(".", identifier, PipeDirection.Out);
            try
            {
                client.Connect(500);
            }
            catch (TimeoutException)
            {
                client.Dispose();
                client = null;
            }
        }

        public bool IsFirstInstance
        {
            get { return client == null; }
        }

        public void PassArgumentsToFirstInstance(string[] args)
        {
            BinaryWriter writer = new BinaryWriter(client);
            writer.Write(args.Length);
            foreach (string arg in args)
            {
                writer.Write(arg);
            }
            writer.Flush();
        }

        public void ListenForArgumentsFromSuccessiveInstances()
        {
            Thread listener = new Thread(() => {
                NamedPipeServerStream server = NewServer();
                while (true)
                {
                    server.WaitForConnection();
                    // the next start finds a listener while this one's arguments are handled
                    NamedPipeServerStream next = NewServer();
                    BinaryReader reader = new BinaryReader(server);
                    string[] args = new string[reader.ReadInt32()];
                    for (int i = 0; i < args.Length; i++)
                    {
                        args[i] = reader.ReadString();
                    }
                    server.Dispose();
                    server = next;
                    ArgumentsReceived?.Invoke(this, new ArgumentsReceivedEventArgs { Args = args });
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }

        private NamedPipeServerStream NewServer()
        {
            return new NamedPipeServerStream(identifier, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
