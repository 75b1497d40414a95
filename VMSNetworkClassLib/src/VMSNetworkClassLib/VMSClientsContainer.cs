/*
 * Keeps the registry of known sign clients and admits incoming TCP connections against it.
 * addMyVMS fills myVMSList and refuses any entry whose IMEI or address string is already present,
 * and removeVMS disposes and drops one entry by index. clientSecurityCheck runs a line-based
 * handshake on a new socket: it asks for the IMEI, looks for a registered client with that IMEI
 * whose host resolves to the caller's address, and on a match passes the socket to that client
 * through replaceClient. Log text and identification are reported through static events, so every
 * subscriber hears from every container instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading.Tasks;

namespace VMSNetworkClassLib
{
    public class VMSClientsContainer
       
    {
        /// <summary>
        /// Both addMyVMS and clientSecurityCheck scan this list, and as an ObservableCollection
        /// each Add and RemoveAt raises CollectionChanged for its subscribers.
        /// </summary>
        public ObservableCollection<VMSClient> myVMSList = new ObservableCollection<VMSClient>();
         
       
        //******Events**************************
        public delegate void NewLogMessageEventHandler(string message);
        public delegate void VMSClientIdentifiedEventHandler(TcpClient VMSClient, string VMS_ID);
        /// <summary>
        /// Static, so these events are shared by all instances of the class rather than attached
        /// per container.
        /// </summary>
        public static event NewLogMessageEventHandler OnNewLogMessage;
        public static event VMSClientIdentifiedEventHandler OnClientIdentified;

        //************************

       
       

        public VMSClientsContainer()
        {
           
        }

        /// <summary>
        /// adds a new client object to the list, no double registration for a same imei or address
        /// </summary>
        /// <returns>false if the IMEI or address is already registered</returns>
        public bool addMyVMS(string IMEI, string IP_Port ,string Password)
        {
           
           
            VMSClient newVMS;

            // An empty list has nothing to collide with, so the entry is added directly; the else
            // branch ends the same way once its scan finds no clash.
            if (myVMSList.Count < 1)
            {
                newVMS = new VMSClient(IMEI, IP_Port, Password);
               
                myVMSList.Add(newVMS);
                OnNewLogMessage?.Invoke("New VMS is added, IMEI: " + IMEI);
                
            }
            else
            {
                foreach (VMSClient x in myVMSList)
                {
                    if ((IMEI == x.VMS_IMEI) | (IP_Port == x.IP_ADDRESS))
                    {
                        OnNewLogMessage?.Invoke("error, IMEI or IP already exist.");
                        return false;
                    }

                }

                newVMS = new VMSClient(IMEI, IP_Port, Password);
                
                myVMSList.Add(newVMS);
                OnNewLogMessage?.Invoke("New VMS is added, IMEI: " + IMEI);

            }
            
            return true;
        }

        /// <summary>
        /// Disposes the client before removing it; an index outside 0..Count-1 throws from the
        /// indexer before either step runs.
        /// </summary>
        public void removeVMS(int index)
        {
            myVMSList[index].Dispose();
            myVMSList.RemoveAt(index);
        }

       

        public async Task<bool> clientSecurityCheck(TcpClient newClient)
        {
            if (myVMSList.Count < 1)
            {
                newClient.Close();
                return false;
            }

            // Captured once so that every log line for this connection names the same remote
            // endpoint.
            var remoteip = newClient.Client.RemoteEndPoint.ToString();
            OnNewLogMessage?.Invoke(string.Format("Got connection request from {0}", remoteip));
            try
            {
                // Neither reader nor writer is disposed, because disposing either would close the
                // shared network stream that replaceClient passes on.
                StreamReader reader = new StreamReader(newClient.GetStream());
                StreamWriter writer = new StreamWriter(newClient.GetStream());
                 

                writer.AutoFlush = true;
                await writer.WriteLineAsync("Whats your IMEI?");
                OnNewLogMessage?.Invoke("IMEI request sent to " + remoteip);
                // ReadLineAsync returns null when the peer closes first; null or an empty line
                // skips the search and ends in the close below.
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
                            // Subscribers are told about the socket before replaceClient attaches
                            // it to the client.
                            OnClientIdentified?.Invoke(newClient,vms.VMS_IMEI);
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
                 // A failed read or write, a reset connection or a DNS lookup error lands here;
                 // only the message is logged, and the socket is closed below.
                 OnNewLogMessage?.Invoke(exc.Message);
                

            }
            newClient.Close();
            return false;
        }
    }


}
