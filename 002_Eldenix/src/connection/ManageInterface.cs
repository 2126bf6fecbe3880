/*
 * Drives the tunnel process through its TCP management port on localhost. Construction starts a
 * thread that connects, retrying until the port listens, starts a reader and a writer thread, and
 * queues the startup commands.
 * Commands pass through a locked list that the writer drains. The reader turns state notification
 * lines into OpenvpnStateChanged events. destroy clears the shared flag and closes the socket to
 * end both loops.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Eldenix.Utils;

namespace Eldenix.Connection {
    public class ManageInterface {

        public const string HOST = "127.0.0.1";
        public const int PORT = 53241;

        private const string CMD_HOLD_OFF = "hold off";
        private const string CMD_HOLD_RELEASE = "hold release";
        private const string CMD_SIGNAL_SIGTERM = "signal SIGTERM";
        private const string CMD_STATE_ON = "state on";

        private Socket socket;
        private bool isThreadsAlive;
        private List<string> cmdList;

        public static event OpenvpnStateChangedHandler OpenvpnStateChanged;

        /// <summary>
        /// Connecting runs on its own thread, so creating the object doesn't wait for the socket.
        /// </summary>
        public ManageInterface() {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            cmdList = new List<string>();
            isThreadsAlive = true;
            new Thread(init) { Name = "ManagementInterfaceInitializer" }.Start();
        }

        private void init() {
            Console.WriteLine("ManageInterface: initializing started");
            try {
                // The tunnel process opens its management port a moment after it starts: a refused
                // attempt is made again until it connects or destroy closes the socket.
                while (true) {
                    try {
                        socket.Connect(HOST, PORT);
                        break;
                    }
                    catch (SocketException) {
                        if (!isThreadsAlive) throw;
                        Thread.Sleep(100);
                    }
                }
                Console.WriteLine("ManageInterface: socket connected to {0}", socket.RemoteEndPoint.ToString());
                new Thread(read) { Name = "SocketReader" }.Start();
                new Thread(write) { Name = "SocketWriter" }.Start();
            }
            catch (Exception e) {
                Console.WriteLine("ManageInterface: exception {0}", e.ToString());
            }
            // Sent in this order: state on enables the state notifications that parse reads, then
            // the hold is switched off and released so the waiting process can continue.
            processCommand(CMD_STATE_ON);
            processCommand(CMD_HOLD_OFF);
            processCommand(CMD_HOLD_RELEASE);
            Console.WriteLine("ManageInterface: initializing finished");
        }

        public void destroy() {
            try {
                // Clearing the flag stops both loops after their current pass; closing the socket
                // makes a blocked Receive throw, which the reader catches. Any failure here is
                // only logged, and the socket is closed all the same.
                isThreadsAlive = false;
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e) {
                Console.WriteLine("ManageInterface.destroy: exception {0}", e.ToString());
            }
            finally {
                socket.Close();
                Console.WriteLine("ManageInterface: socket released");
            }
        }

        private void read() {
            Console.WriteLine("SocketReader: thread started");
            try {
                byte[] bytes = new byte[1024];
                string rest = string.Empty;
                while (isThreadsAlive) {
                    // Each Receive returns at most 1024 bytes, which are decoded and split on
                    // newlines; the piece after the last newline waits for the next read, and
                    // each whole line is parsed on its own. 0 bytes means the peer closed.
                    int i = socket.Receive(bytes);
                    if (i == 0) {
                        break;
                    }
                    string message = rest + Encoding.UTF8.GetString(bytes, 0, i);
                    Console.WriteLine("Socket received {0}", message);
                    rest = message.Substring(message.LastIndexOf('\n') + 1);
                    string[] strings = message.Substring(0, message.Length - rest.Length).Split('\n');
                    foreach (string st in strings) {
                        parse(st);
                    }
                }
            }
            catch (Exception e) {
                Console.WriteLine("SocketReader: exeption {0}", e.ToString());
            }
            Console.WriteLine("SocketReader: thread finished");
        }

        private void parse(string _line) {
            // Only lines starting with '>' and containing STATE are used; for
            // '>STATE:123,CONNECTED,SUCCESS' the comma split gives CONNECTED as the second field.
            if (!string.IsNullOrEmpty(_line) && _line[0] == '>' && _line.Contains("STATE")) {
                string[] fields = _line.Split(',');
                Invoker.Invoke(OpenvpnStateChanged, parseState(fields[1]));
            }
        }

        private OpenvpnStates parseState(string _state) {
            try {
                // Enum.Parse is case-sensitive; any name it can't map gives CONNECTING.
                return (OpenvpnStates)Enum.Parse(typeof(OpenvpnStates), _state);
            }
            catch {
                return OpenvpnStates.CONNECTING;
            }
        }

        private void write() {
            Console.WriteLine("SocketWriter: thread started");
            try {
                while (isThreadsAlive) {
                    // Polls every 100 ms. Each queued command is sent with a trailing newline and
                    // a 100 ms gap while the lock is held, so processCommand callers wait until
                    // the batch is sent and cleared; the three startup commands take about 300 ms.
                    if (cmdList.Count > 0) {
                        lock (cmdList) {
                            foreach (string command in cmdList) {
                                socket.Send(Encoding.UTF8.GetBytes(command + '\n'));
                                Console.WriteLine("write : command = {0}", command);
                                Thread.Sleep(100);
                            }
                            cmdList.Clear();
                        }
                    } else {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e) {
                Console.WriteLine("SocketWriter: exeption {0}", e.ToString());
            }
            Console.WriteLine("SocketWriter: thread finished");
        }

        public void sendCmd(string _cmd) {
        }

        private void processCommand(string _cmd) {
            lock (cmdList) {
                cmdList.Add(_cmd);
            }
        }

        public void killOpenvpn() {
            // Uses the same queue, so the signal follows any commands already waiting.
            processCommand(CMD_SIGNAL_SIGTERM);
        }

    }
}
