/*
 * Talks to the local openvpn management port over TCP using three background threads. One thread
 * connects, retrying until openvpn accepts, and then starts a reader and a writer. The reader
 * turns incoming lines into state events, and the writer sends the commands left in a shared
 * queue. When openvpn reports a HOLD, "state on" and "hold release" are queued so it continues and
 * reports its states. destroy sets the shared flag and closes the socket, which ends all loops.
 * killOpenvpn queues SIGTERM like any other command.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Eldenix.log;

namespace Eldenix.connection.openvpn
{
    public class ManagementInterface
    {
        /// <summary>
        /// Static, so every instance raises it to the same subscribers; it fires through Invoker
        /// for each parsed STATE line.
        /// </summary>
        public static event OpenVpnConnectionStateChangedHandler OpenVpnConnectionStateChanged;

        private const string CMD_HOLD_OFF = "hold off";
        private const string CMD_HOLD_RELEASE = "hold release";
        private const string CMD_SIGNAL_SIGTERM = "signal SIGTERM";
        private const string CMD_STATE_ON = "state on";

        public const string HOST = "127.0.0.1";
        public const int PORT = 53241;
        /// <summary>
        /// In milliseconds: the pause between connect retries, between sent commands and between
        /// checks of the queue.
        /// </summary>
        public const int COMMAND_SEND_DELAY = 100;

        private Socket socket;
        /// <summary>
        /// Checked by all three threads to know when to stop; only destroy sets it.
        /// </summary>
        private bool hasDestroyed;
        /// <summary>
        /// Commands waiting for the writer thread; every access that changes it locks the list
        /// itself.
        /// </summary>
        private List<string> commandSendingQueue;

        public ManagementInterface()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            commandSendingQueue = new List<string>();

            // Connecting may retry for a while, so it runs on its own thread and the constructor
            // returns at once.
            new Thread(initialize)
            {
                Name = "ManagementInterfaceInitializer"
            }.Start();
        }

        private void initialize()
        {
            try
            {
                // openvpn opens its management port a moment after it starts: a refused attempt is
                // made again until it connects or destroy closes the socket.
                while (true)
                {
                    try
                    {
                        socket.Connect(HOST, PORT);
                        break;
                    }
                    catch (SocketException)
                    {
                        // After destroy the exception is rethrown, so the outer catch logs it and
                        // neither reader nor writer is started.
                        if (hasDestroyed) throw;
                        Thread.Sleep(COMMAND_SEND_DELAY);
                    }
                }
                // Reader and writer start only once the socket is connected.
                new Thread(read)
                {
                    Name = "SocketReader"
                }.Start();
                new Thread(write)
                {
                    Name = "SocketWriter"
                }.Start();
            }
            catch (Exception exception)
            {
                Log.logError("ManagementInterface.init", "Management thread initializator exception", exception);
            }
        }

        public void destroy()
        {
            try
            {
                // The flag is set before shutdown, so loops blocked in Receive or Send see it when
                // their call fails and exit without logging.
                hasDestroyed = true;
                
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception exception)
            {
                Log.logError("ManagementInterface.destroy", "exception", exception);
            }
            finally
            {
                socket.Close();
            }
        }

        private void read()
        {
            try
            {
                byte[] buffer = new byte[1024];
                string rest = string.Empty;

                while (!hasDestroyed)
                {
                    // Blocks until data arrives; a length of 0 means openvpn closed the
                    // connection.
                    int length = socket.Receive(buffer);

                    if (length == 0) {
                        break;
                    }

                    // A line can arrive in pieces: only whole lines are processed, and the piece
                    // after the last newline waits for the next read.
                    string answer = rest + Encoding.UTF8.GetString(buffer, 0, length);
                    // Example: rest "" and received "a\nb" give rest "b" and lines "a" and "".
                    // With no newline at all, LastIndexOf returns -1, the whole text becomes rest,
                    // and the only line is "", which processLine ignores.
                    rest = answer.Substring(answer.LastIndexOf('\n') + 1);
                    string[] lines = answer.Substring(0, answer.Length - rest.Length).Split('\n');

                    foreach (string line in lines)
                    {
                        try
                        {
                            processLine(line);
                        }
                        catch (Exception exception)
                        {
                            Log.logError("ManagementInterface.read", "Line processing exception", exception);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Already has destroyed
            }
        }

        private void processLine(string _line)
        {
            // Only lines starting with '>' are handled, which in the openvpn management protocol
            // marks real-time notifications; replies to sent commands are ignored.
            if (string.IsNullOrEmpty(_line) == false && _line[0] == '>') {
                if (_line.Contains("STATE")) {
                    processState(_line);
                }
                else if (_line.Contains("HOLD")) {
                    processHold();
                }
            }
        }

        private void processState(string _line)
        {
            // For ">STATE:123,CONNECTED,..." the second field "CONNECTED" is parsed by name into
            // the enum. A line without a comma throws at data[1], and read logs it and moves on.
            string[] data = _line.Split(',');

            OpenVpnConnectionStates state = OpenVpnConnectionStates.CONNECTING;
            Enum.TryParse(data[1], out state);
            
            Eldenix.utils.Invoker.Invoke(OpenVpnConnectionStateChanged, state);
        }

        private void processHold()
        {
            // The queue is sent in order, so state reporting is switched on before openvpn leaves
            // its hold.
            sendCommand(CMD_STATE_ON);
            sendCommand(CMD_HOLD_RELEASE);
        }

        private void write()
        {
            try
            {
                while (hasDestroyed == false)
                {
                    // The unlocked count only decides whether to take the lock. sendCommand waits
                    // while a batch is being sent, so nothing is added between sending and Clear
                    // and no command is lost.
                    if (commandSendingQueue.Count > 0) {
                        lock (commandSendingQueue) {
                            foreach (string command in commandSendingQueue) {
                                // Each command is ended with a newline because the management
                                // protocol reads one command per line.
                                socket.Send(Encoding.UTF8.GetBytes(command + '\n'));
                                Thread.Sleep(COMMAND_SEND_DELAY);
                            }
                        
                            commandSendingQueue.Clear();
                        }
                    }
                                
                    Thread.Sleep(COMMAND_SEND_DELAY);
                }
            }
            catch (Exception)
            {
                // Already has destroyed
            }
        }

        private void sendCommand(string _command)
        {
            lock (commandSendingQueue)
            {
                commandSendingQueue.Add(_command);
            }
        }

        public void killOpenvpn()
        {
            // Only queued: it goes out once the writer thread is running and reaches it.
            sendCommand(CMD_SIGNAL_SIGTERM);
        }
    }
}
