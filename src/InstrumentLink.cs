using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace TortaVan
{
    /// <summary>
    /// Carries command lines to the instrument and brings back its answer lines: over TCP for a
    /// host:port name, over a serial port otherwise. Opened for one action, closed after it.
    /// </summary>
    public class InstrumentLink : IDisposable
    {
        private const int TimeoutMs = 3000;

        private SerialPort serialPort;
        private TcpClient tcpClient;
        private StreamReader tcpReader;
        private StreamWriter tcpWriter;

        public InstrumentLink(string portName, bool isTcpTarget)
        {
            if (isTcpTarget)
            {
                string[] hostAndPort = portName.Split(':');
                tcpClient = new TcpClient(hostAndPort[0], int.Parse(hostAndPort[1]));
                tcpClient.ReceiveTimeout = TimeoutMs;
                tcpClient.SendTimeout = TimeoutMs;
                tcpReader = new StreamReader(tcpClient.GetStream());
                tcpWriter = new StreamWriter(tcpClient.GetStream()) { NewLine = "\n", AutoFlush = true };
            }
            else
            {
                serialPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
                serialPort.NewLine = "\n";
                serialPort.ReadTimeout = TimeoutMs;
                serialPort.WriteTimeout = TimeoutMs;
                serialPort.Open();
            }
        }

        /// <summary>
        /// Sends one command line, which the instrument does not answer.
        /// </summary>
        public void Send(string command)
        {
            if (serialPort != null)
                serialPort.WriteLine(command);
            else
                tcpWriter.WriteLine(command);
        }

        /// <summary>
        /// Sends one query line and returns the instrument's answer line.
        /// </summary>
        public string Query(string query)
        {
            Send(query);
            string answer = serialPort != null ? serialPort.ReadLine() : tcpReader.ReadLine();
            if (answer == null)
                throw new IOException("The instrument closed the connection.");
            return answer.Trim();
        }

        public void Dispose()
        {
            if (serialPort != null)
                serialPort.Close();
            if (tcpClient != null)
                tcpClient.Close();
        }
    }
}
