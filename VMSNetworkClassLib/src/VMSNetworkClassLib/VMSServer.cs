/*
 * Runs a TCP listener on the loopback address and screens each incoming connection with the same
 * IMEI handshake as VMSClientsContainer, against this class's own myVMSList. The constructor
 * starts the accept loop, which hands every new socket to clientSecurityCheck, so handshakes
 * overlap with further accepts. An identified socket is passed to the matching VMSClient through
 * replaceClient and announced through the static OnClientIdentified event.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace VMSNetworkClassLib
{
    public class VMSServer
    {
        private TcpListener VMSListener;
        public ObservableCollection<VMSClient> myVMSList = new ObservableCollection<VMSClient>();
        public delegate void NewLogMessageEventHandler(string message);
        public delegate void VMSClientIdentifiedEventHandler(TcpClient VMSClient, string VMS_ID);
        public static event NewLogMessageEventHandler OnNewLogMessage;
        public static event VMSClientIdentifiedEventHandler OnClientIdentified;
        

        public VMSServer(int port)
        {
            // Loopback means that only connections from the same machine reach the listener.
            IPAddress localadd = IPAddress.Loopback;

            VMSListener = new TcpListener(localadd, port);
           // The log events are static, so a handler must be attached before construction to
           // receive this and the following start-up messages.
           VMSServer.OnNewLogMessage?.Invoke("server initiated, address: " + VMSListener.LocalEndpoint.ToString());
            // clientSecurityCheck refuses every sign while the list is empty.
            StartListening();
            OnNewLogMessage?.Invoke("server is listening");
        }

        /// <summary>
        /// As async void, this runs synchronously up to the first accept and then carries on by
        /// itself; no exception reaches the constructor. A failure in Start ends the method with a
        /// log entry, while a failed accept is logged and the loop goes on, since it has no exit.
        /// </summary>
        private async void StartListening()
        {
            try
            {
                VMSListener.Start();
                OnNewLogMessage?.Invoke("starts listening on " + VMSListener.Server.LocalEndPoint.ToString()); 



                while (true)
                {
                    try
                    {
                        TcpClient client = await VMSListener.AcceptTcpClientAsync();
                        // Not awaited: a client that never answers must not hold up the next accept.
                        clientSecurityCheck(client);
                    }
                    catch (Exception ex)
                    {
                        OnNewLogMessage?.Invoke(ex.ToString());
                    }

                }
            }
            catch (Exception exc)
            {
                
                OnNewLogMessage?.Invoke(exc.ToString());

            }
        }

        /// <summary>
        /// Same handshake as VMSClientsContainer.clientSecurityCheck: send "Whats your IMEI?", read
        /// one line, and accept only a registered IMEI whose host resolves to the caller's address;
        /// every other outcome closes the socket and returns false.
        /// </summary>
        public async Task<bool> clientSecurityCheck( TcpClient newClient)
        {
            if (myVMSList.Count < 1)
            {
                newClient.Close();
                return false;
            }

            var remoteip = newClient.Client.RemoteEndPoint.ToString();
            OnNewLogMessage?.Invoke(string.Format("Got connection request from {0}", remoteip));
            try
            {
                // Reader and writer stay undisposed, since disposing either would close the stream
                // that replaceClient hands on.
                StreamReader reader = new StreamReader(newClient.GetStream());
                StreamWriter writer = new StreamWriter(newClient.GetStream());

                writer.AutoFlush = true;
                await writer.WriteLineAsync("Whats your IMEI?");
                OnNewLogMessage?.Invoke("IMEI request sent to " + remoteip);
                // A null line from a peer that closed, or an empty line, skips the search and
                // falls through to the close at the end.
                var VMSID = await reader.ReadLineAsync();
                writer.AutoFlush = true;
                if (!string.IsNullOrEmpty(VMSID))
                {
                    foreach (VMSClient vms in myVMSList)
                    {
                        // The IMEI alone is not enough: the connection must come from the sign's own address.
                        if (VMSID == vms.VMS_IMEI && Dns.GetHostAddresses(vms.IP_ADDRESS.Split(':')[0]).Contains(((IPEndPoint)newClient.Client.RemoteEndPoint).Address))
                        {
                            OnNewLogMessage?.Invoke("VMS identified, IMEI: " + VMSID);
                            await writer.WriteLineAsync("You are identified " + VMSID);
                            OnClientIdentified?.Invoke(newClient, vms.VMS_IMEI);
                            vms.replaceClient(newClient);
                         
                            return true;
                        }
                    }
                    await writer.WriteLineAsync("Bad ID ");
                    newClient.Close();
                    return false;
                }
            }
            catch (Exception exc)
            {
                OnNewLogMessage?.Invoke(exc.Message);


            }
            newClient.Close();
            return false;
        }
    }
}
