/*
 * Runs a DHCP server that answers client requests on UDP port 67 for one or more configured
 * interfaces. Each interface is described by a ServerData built from a Configuration. Start
 * launches one worker thread that binds a socket per interface address, waits in Socket.Select,
 * parses each datagram into a DHCPPacket and passes it to ProcessPacket. ProcessPacket's lease
 * state machine yields an OFFER, ACK or NAK, or nothing, and the reply goes back out the same
 * socket. Leases are kept both in DHCPLeaseStorage and in a list sorted by time to live, which the
 * worker scans to free expired leases. Configuration reads and writes the settings as XML, and
 * Configure swaps them in while the worker is stopped.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Runtime.Serialization;

using BRIVONOR.BootP;




namespace BRIVONOR.DHCPServer
{
	/// <summary>
	/// Start, Stop and Configure serialize on mSync, while the worker thread shares mServerSockets,
	/// the two flags and the lease collections with them. Without a Configure call mServerData is
	/// empty, so no socket is bound and the worker just waits on its event.
	/// </summary>
	public class DHCPServer
	{
		#region DHCP_Ports

		/// <summary>
		/// Standard DHCP ports: the server binds 67 on each interface address, and every reply is
		/// addressed to port 68.
		/// </summary>
		internal const UInt16 DHCP_SERVER_PORT = 67;
		internal const UInt16 DHCP_CLIENT_PORT = 68;

		#endregion


		#region Fields

		/// <summary>
		/// Worker running DHCPServerThreadProc; null means stopped, which is what IsRunning
		/// reports.
		/// </summary>
		private Thread mServerThread;
		/// <summary>
		/// Set by Start, by address-change events and after socket errors. The worker clears it and
		/// rebinds sockets at the top of its next pass.
		/// </summary>
		private bool mInitSockets;
		/// <summary>
		/// Checked by the worker right after each wake-up; once true the worker closes every socket
		/// and returns, which lets Stop's Join finish.
		/// </summary>
		private bool mTerminateServerThread;
		/// <summary>
		/// One bound UDP socket per distinct interface address that could be bound. The list object
		/// is also the lock guarding it between the worker, Stop and the error handlers.
		/// </summary>
		private List<Socket> mServerSockets;
		/// <summary>
		/// Gate for each pass of the worker loop. An AutoResetEvent lets one WaitOne through per
		/// Set, so the worker re-arms it at the end of each pass. When no socket exists it does not
		/// re-arm it, and then only Start, Stop or an address change wakes the worker.
		/// </summary>
		private AutoResetEvent mRunReceiverThreadEvent;
		private bool mTracePackets;

		/// <summary>
		/// Guards Start, Stop and Configure against each other; Monitor locks are reentrant, which
		/// lets Configure call Stop and Start while it holds this lock.
		/// </summary>
		private object mSync;

		/// <summary>
		/// Per-interface settings and address pools, rebuilt only by Configure while the worker is
		/// stopped.
		/// </summary>
		private List<ServerData> mServerData;

		/// <summary>
		/// Leases looked up by client hardware address and subnet. They are added in
		/// CreateNewLease, re-keyed in OneLeaseForAll mode and removed in FreeLease.
		/// </summary>
		private DHCPLeaseStorage mLeaseStorage;
		/// <summary>
		/// Same leases ordered by ascending TimeToLive, so the expiry sweep can stop at the first
		/// lease that has not expired. RenewLease takes a lease out and reinserts it so that its
		/// new position is correct.
		/// </summary>
		private List<DHCPLease> mLeasesInUseSortedByTTL;

		#endregion


		#region Constructors

		/// <summary>
		/// Subscribes to address changes for the life of the object; the worker is not started here
		/// and waits for Start.
		/// </summary>
		public DHCPServer()
		{
			mSync = new Object();

			mTracePackets = false;

			// register to NetworkChange events
			NetworkChange.NetworkAddressChanged +=
				new NetworkAddressChangedEventHandler(this.EH_NetworkChange_NetworkAddressChanged);


			mServerData = new List<ServerData>();

			mLeaseStorage = new DHCPLeaseStorage();
			mLeasesInUseSortedByTTL = new List<DHCPLease>();

			// Created unsignalled; Start sets it so the worker's first WaitOne passes at once.
			mRunReceiverThreadEvent = new AutoResetEvent(false);

			mServerSockets = new List<Socket>();

			mTerminateServerThread = false;
		}

		#endregion



		#region Network Change

		/// <summary>
		/// Only flags the change and wakes the worker; the actual rebinding happens on the worker
		/// thread at the top of its next pass.
		/// </summary>
		private void EH_NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			mInitSockets = true;

			mRunReceiverThreadEvent.Set();
		}

		#endregion



		/// <summary>
		/// Reads mServerThread without taking mSync; Configure calls it while holding that lock.
		/// </summary>
		public bool IsRunning()
		{
			return (mServerThread != null);
		}
		/// <summary>
		/// Does nothing if a worker already exists. The flags are set and the event is signalled
		/// before the thread starts, so its first pass binds sockets straight away.
		/// </summary>
		public void Start()
		{
			lock (mSync)
			{
				if (mServerThread == null)
				{
					// log info
					Log.WriteEntry("Starting BRIVONOR DHCP Server (" +
						Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")",
						Log.Severity.Note);

					// Tracing follows the setting last applied by Configure; a later Configure
					// restarts a running worker and so reads the setting again.
					if (mTracePackets)
						PacketTracer.Start();

					mInitSockets = true;
					mTerminateServerThread = false;

					mRunReceiverThreadEvent.Set();

					mServerThread = new Thread(this.DHCPServerThreadProc);

					mServerThread.Start();
				}
			}
		}
		/// <summary>
		/// Blocking shutdown: sets the terminate flag, closes the current sockets, wakes the worker
		/// and joins it. The worker only sees the flag at the top of its loop, so Join can wait
		/// until the current Select returns and that pass ends.
		/// </summary>
		public void Stop()
		{
			lock (mSync)
			{
				if (mServerThread != null)
				{
					// Called whether or not Start turned tracing on.
					PacketTracer.Stop();
					mTerminateServerThread = true;

					// Taken with the same lock the worker uses for the list, so sockets are not
					// closed while the worker is rebuilding it.
					lock (mServerSockets)
					{
						foreach (Socket socket in mServerSockets)
						{
							socket.Close();
						}
					}

					mRunReceiverThreadEvent.Set();

					mServerThread.Join();
					// Cleared only after Join returns, so IsRunning stays true until the worker
					// has exited and closed its sockets.
					mServerThread = null;
				}
			}
		}


		/// <summary>
		/// Replaces all per-interface settings. A running server is stopped first and restarted
		/// afterwards, so the worker never reads mServerData while it is being rebuilt. Existing
		/// leases in storage and in the TTL list are kept across the swap.
		/// </summary>
		public void Configure(Configuration conf)
		{
			bool serverHasBeenRunning;

			lock (mSync)
			{
				serverHasBeenRunning = this.IsRunning();

				if (serverHasBeenRunning)
					this.Stop();

				mTracePackets = conf.TracePackets;

				// Each Configuration.Server becomes one ServerData; the worker binds one socket
				// per distinct interface address among them.
				mServerData.Clear();
				foreach (Configuration.Server conf_element in conf.Servers)
					mServerData.Add(new ServerData(conf_element));


				if (serverHasBeenRunning)
					this.Start();
			}
		}



		#region Working Behind the Scenes

		/// <summary>
		/// Worker loop: wait on the event, exit if asked, rebind sockets if flagged, take a
		/// snapshot of the socket list and Select for up to 5 s. It then sweeps expired leases and
		/// reads and answers one datagram per readable socket. The one buffer, MemoryStream and
		/// DHCPPacket are reused for every datagram.
		/// </summary>
		private void DHCPServerThreadProc()
		{
			Byte[] buffer = new Byte[65507]; // the max size a UDP datagram can be
			// Writable view over the same buffer; replies are serialized into it after the request
			// has been parsed, and its Position afterwards is the reply length.
			MemoryStream buffer_s = new MemoryStream(buffer, true);
			string debugmsg;

			DHCPPacket packet = new DHCPPacket();
			// Receives the sender address from ReceiveFrom; it is reused as the ref argument and
			// appears only in the log line for malformed datagrams.
			EndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);

			// Snapshot passed to Socket.Select, which trims it to the sockets that have data, so
			// the live mServerSockets list is not altered by Select.
			List<Socket> sockets_read = new List<Socket>();
			List<Socket> sockets_toRemove = new List<Socket>();


			while (true)
			{
				// Blocks until Start, Stop, an address change, the Select error path or the end of
				// the previous pass signals the event.
				mRunReceiverThreadEvent.WaitOne();

				if (mTerminateServerThread)
				{
					lock (mServerSockets)
					{
						foreach (Socket socket in mServerSockets)
							socket.Close();

						// Emptied so that a later Start begins with no sockets and binds fresh
						// ones.
						mServerSockets.Clear();
					}
					return;
				}


				#region Initialize Sockets

				if (mInitSockets)
				{
					// Reset before the work starts, so a change signalled while sockets are being
					// rebuilt sets it again and forces another pass.
					mInitSockets = false;

					lock (mServerSockets)
					{
						foreach (ServerData server in mServerData)
						{
							// First, find self-initialized sockets that are no longer bound
							sockets_toRemove.Clear();
							// Becomes true once some socket in the list is bound to this
							// interface's address; sockets bound to other interfaces are left
							// alone.
							bool socketFound = false;
							foreach (Socket socket in mServerSockets)
							{
								try
								{
									// Reading LocalEndPoint throws for a socket that is closed or
									// unusable. Such sockets are queued for removal rather than
									// removed inside the foreach, which would break the
									// enumeration.
									IPEndPoint e = (IPEndPoint)socket.LocalEndPoint;
									if (e.Address.Equals(server.ServerIPAddress))
									{
										socketFound = true;
									}
								}
								catch (SocketException)
								{
									if (!sockets_toRemove.Contains(socket))
										sockets_toRemove.Add(socket);
								}
								catch (ObjectDisposedException)
								{
									if (!sockets_toRemove.Contains(socket))
										sockets_toRemove.Add(socket);
								}
							}
							// Close on an already closed socket does nothing; either way the
							// socket leaves the list.
							foreach (Socket socketToRemove in sockets_toRemove)
							{
								socketToRemove.Close();
								mServerSockets.Remove(socketToRemove);
							}
							// Bind failures, for example when the address is not yet on a local
							// interface, are only logged. The interface stays unserved until the
							// next rebind, which an address change or socket error triggers.
							if (!socketFound)
							{
								Socket serversocket;
								try
								{
									serversocket = new Socket(
									    AddressFamily.InterNetwork,
									    SocketType.Dgram,
									    ProtocolType.Udp);

									serversocket.Bind(new IPEndPoint(server.ServerIPAddress, DHCP_SERVER_PORT));

									// Broadcast must be enabled because replies without a target
									// address are sent to 255.255.255.255.
									serversocket.EnableBroadcast = true;
									serversocket.DontFragment = true;
									serversocket.MulticastLoopback = false;
								}
								catch (SocketException e)
								{
									debugmsg = string.Format("Cannot create or bind server socket to {0}:{1}",
										server.ServerIPAddress.ToString(), DHCP_SERVER_PORT) + Environment.NewLine;
									debugmsg += "(" + e.Message + ")";
									Log.WriteEntry(debugmsg, Log.Severity.Developer);

									// Moves on to the next ServerData; nothing is added to the
									// list for this one.
									continue;
								}

								debugmsg = string.Format("Server socket created successfully on {0}:{1}",
									server.ServerIPAddress.ToString(), DHCP_SERVER_PORT);
								Log.WriteEntry(debugmsg, Log.Severity.Developer);

								mServerSockets.Add(serversocket);
							}
						}
					}
				}

				#endregion


				lock (mServerSockets)
				{
					sockets_read.Clear();
					// Copied under the lock so that error handlers may change mServerSockets while
					// this pass works on the copy.
					sockets_read.AddRange(mServerSockets);

					// With no sockets the loop continues without re-arming the event, so the
					// worker sleeps until something else signals it.
					if (sockets_read.Count == 0)
						continue;
				}

				// Wait until timeout or data received.
				try
				{
					// The timeout is in microseconds, so 5000000 means 5 s. On return sockets_read
					// holds only the sockets with pending data, and it is empty after a timeout.
					Socket.Select(sockets_read, null, null, 5000000 /* 5s  */);
				}
				catch (SocketException)
				{
					// A failed Select is treated like a network change: a rebind is flagged and
					// the event re-armed so the next pass starts at once.
					mInitSockets = true;
					mRunReceiverThreadEvent.Set();
					continue;
				}

				#region remove expired leases

				// Frees leases from the front of the TTL-ordered list while they report IsExpired.
				// Example: if the first two leases are expired and the third is not, two are freed
				// and the loop stops. Runs on every pass, so at least once per 5 s timeout while a
				// socket is bound.
				while (mLeasesInUseSortedByTTL.Count > 0)
				{
					DHCPLease firstLease = mLeasesInUseSortedByTTL[0];

					if (!firstLease.IsExpired())
						break;

					// FreeLease removes the lease from this list, so index 0 moves on to the next
					// lease.
					FreeLease(firstLease);
				}

				#endregion


				foreach (Socket socket in sockets_read)
				{
					try
					{
						// Read data into buffer
						int length = socket.ReceiveFrom(buffer, ref endpoint);

						// Parses only the bytes received. If parsing throws one of the exception
						// types in the filter below, only this datagram is dropped and the loop
						// goes on.
						packet.Read(new MemoryStream(buffer, 0, length, false));


						PacketTracer.Trace(packet, PacketSource.Client);


						// The socket's local address selects which ServerData answers, since each
						// socket is bound to one interface address.
						IPEndPoint socketEndpoint = (IPEndPoint)socket.LocalEndPoint;
						IPAddress responseIPAddress;
						// Null means nothing is sent; responseIPAddress stays null except for
						// INFORM replies.
						DHCPPacket response = ProcessPacket(packet, socketEndpoint.Address, out responseIPAddress);


						PacketTracer.Trace(response, PacketSource.Server);


						if (response != null)
						{
							// Write response into buffer			
							buffer_s.Position = 0;
							// Serialized from offset 0 into the shared buffer, overwriting the
							// request bytes that were already parsed.
							response.Write(buffer_s);


							// Send response

							if (responseIPAddress == null)
							{
								// send to general broadcast address
								socket.SendTo(
									buffer, 0, (int)buffer_s.Position,
									SocketFlags.None, new IPEndPoint(IPAddress.Broadcast, DHCP_CLIENT_PORT));
							}
							else
							{
								// INFORM replies go directly to the client's own address taken
								// from the request, because such a client already has an address.
								socket.SendTo(
									buffer, 0, (int)buffer_s.Position,
									SocketFlags.None, new IPEndPoint(responseIPAddress, DHCP_CLIENT_PORT));
							}
						}
					}
					catch (SocketException)
					{
						// socket is invalid, remove it

						lock (mServerSockets)
						{
							// A socket that fails while receiving or sending is dropped and a
							// rebind is flagged, so its interface gets a new socket on a later
							// pass.
							socket.Close();
							mServerSockets.Remove(socket);
						}
						mInitSockets = true;
					}
					catch (ObjectDisposedException)
					{
						// socket is invalid, remove it

						lock (mServerSockets)
						{
							// A disposed socket, for example one closed by Stop, is only taken off
							// the list; no rebind is flagged.
							mServerSockets.Remove(socket);
						}
					}
					catch (Exception e) when (e is IOException || e is SerializationException || e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
					{
						// A datagram that is no DHCP message is dropped; the server goes on.
						Log.WriteEntry(string.Format("Dropped a malformed datagram from {0} ({1})", endpoint, e.Message), Log.Severity.Warning);
					}
					catch (InsufficientResourcesException e)
					{
						// This client gets no offer; the server goes on serving the others.
						Log.WriteEntry(string.Format("Client ({0}) gets no lease: {1}", packet.ClientHardwareAddress, e.Message), Log.Severity.Warning);
					}
				}



				// Re-arms the gate so the next pass runs at once; without this the worker would
				// stop after one pass.
				mRunReceiverThreadEvent.Set();
			}
		}


		/// <summary>
		/// Finds the ServerData whose interface address matches the socket's local address and
		/// delegates to it; if none matches, the datagram goes unanswered. When several entries
		/// share the address the last one wins, because the loop does not stop at the first match.
		/// </summary>
		private DHCPPacket ProcessPacket(DHCPPacket packet,
			IPAddress serverIPAddress, out IPAddress responseIPAddress)
		{
			responseIPAddress = null;

			// get server data for given endpoint
			ServerData serverdata = null;
			foreach (ServerData sd in mServerData)
			{
				if (sd.ServerIPAddress.Equals(serverIPAddress))
					serverdata = sd;
			}
			if (serverdata == null)
				return null;


			return ProcessPacket(packet, out responseIPAddress, serverdata);
		}
		/// <summary>
		/// Lease state machine. The message type picks the entry point: INFORM is answered without
		/// touching leases, while DISCOVER, REQUEST and RELEASE first check the lease found for the
		/// client. They then jump by goto into the Decline case, which holds the transitions for
		/// each lease state. A null return means no reply.
		/// </summary>
		private DHCPPacket ProcessPacket(DHCPPacket packet,
			out IPAddress responseIPAddress, ServerData serverdata)
		{
			DHCPPacket response = null;
			responseIPAddress = null;


			DHCPLease lease;

			string debugmsg;


			// A datagram without a message type option is not answered.
			DHCPOption pmsgType = packet.GetOption(DHCPOption.Tag.MessageType);
			if (pmsgType == null)
				return null;

			DHCPOption.MessageType msgType = (DHCPOption.MessageType)pmsgType.Value;


			// Inform-Messages do neither modify server inner states nor client states

			if (msgType == DHCPOption.MessageType.Inform)
			{
				// ACK with no lease: yiaddr and the lease time option are left out, since the
				// client keeps the address it already has.
				response = CreateDHCPAckPacket(packet, serverdata, null);
				responseIPAddress = packet.ClientIpAddress;
				return response;
			}


			// search for a lease
			if (serverdata.IsSet(BehaviourFlags.OneLeaseForAll))
			{
				// In OneLeaseForAll mode the subnet's first stored lease is handed to whichever
				// client is asking, whatever client held it before.
				lease = mLeaseStorage.GetFirstLease(serverdata.SubnetIPAddress);
				if (lease != null)
				{
					if (!lease.PhysicalAddress.Equals(packet.ClientHardwareAddress))
					{
						// The lease leaves storage before its hardware address changes and goes
						// back in afterwards, so that it is stored under the new client.
						mLeaseStorage.RemoveLease(lease);
						lease.PhysicalAddress = packet.ClientHardwareAddress;
						mLeaseStorage.AddLease(lease);
					}
				}
			}
			else
			{
				// Normal mode: each client has its own lease per subnet; null if this client has
				// none here.
				lease = mLeaseStorage.GetLease(packet.ClientHardwareAddress, serverdata.SubnetIPAddress);
			}



			switch (msgType)
			{
				#region DHCPDISCOVER

				case DHCPOption.MessageType.Discover:
					// An existing lease inside this interface's managed ranges is reused through
					// the state machine, while one outside them, from a client that moved subnets,
					// is answered with a NAK.
					if (lease != null)
					{
						// check if IP address is the same subnet as server

						if (serverdata.IsManagedIPAddress(lease.IPAddress))
							goto case DHCPOption.MessageType.Decline;

						// not in range

						debugmsg = string.Format(
							"Client ({0}) tries to find a DHCP server.",
							packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
						debugmsg += "Client has a lease, but it has migrated to another subnet, lease isn't valid here!" + Environment.NewLine;
						debugmsg += "Telling the client not to use this lease any more...";
						Log.WriteEntry(debugmsg, Log.Severity.Developer);

						return CreateDHCPNakPacket(packet, serverdata,
							"Client has migrated to another subnet, lease isn't valid here");
					}
					else
					{
						debugmsg = string.Format(
							"Client ({0}) tries to find a DHCP server.",
							packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
						debugmsg += "Preparing lease...";
						Log.WriteEntry(debugmsg, Log.Severity.Developer);

						// create lease
						lease = CreateNewLease(packet, serverdata);

						// The new lease then goes through the state machine, where a DISCOVER in
						// the Reserved state turns it into an offer.
						goto case DHCPOption.MessageType.Decline;
					}
				#endregion


				#region DHCPREQUEST

				case DHCPOption.MessageType.Request:
					// A known lease inside the managed ranges goes to the state machine; one
					// outside them gets a NAK like in DISCOVER.
					if (lease != null)
					{
						if (serverdata.IsManagedIPAddress(lease.IPAddress))
						{
							goto case DHCPOption.MessageType.Decline;
						}
						else
						{
							debugmsg = string.Format(
								"Client ({0}) has requested an old lease, although it has migrated to another subnet, lease isn't valid here.",
								packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
							debugmsg += "Telling the client not to use this lease any more...";
							Log.WriteEntry(debugmsg, Log.Severity.Developer);

							return CreateDHCPNakPacket(packet, serverdata,
								"Client has migrated to another subnet, lease isn't valid here");
						}
					}
					else
					{
						debugmsg = string.Format(
							"Client ({0}) requested an unknown lease.",
							packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
						// An unknown lease is refused only by an authoritative server; otherwise
						// staying silent leaves the answer to another server on the link.
						if (serverdata.Authoritative)
						{
							debugmsg += "Server is an authority: Telling the client that it must not use this lease any more...";
							Log.WriteEntry(debugmsg, Log.Severity.Developer);
							return CreateDHCPNakPacket(packet, serverdata, "Client requested an unknown lease");
						}
						else
						{
							debugmsg += "Server is not an authority: Ignoring the request, an authoritative DHCP server will handle it...";
							Log.WriteEntry(debugmsg, Log.Severity.Developer);
						}

						return null;
					}
				#endregion


				#region DHCPRELEASE

				case DHCPOption.MessageType.Release:
					// A RELEASE from a client without a lease here is ignored.
					if (lease != null)
					{
						goto case DHCPOption.MessageType.Decline;
					}
					else
					{
						// ignore
						return null;
					}
				#endregion


				#region DHCPDECLINE

				// Shared transition table. Real DECLINE messages arrive here directly, and the
				// other types arrive by goto after their checks. msgType therefore still holds the
				// original type, and the inner switches branch on it.
				case DHCPOption.MessageType.Decline:

					// Reached with a null lease only for a DECLINE from a client without a lease.
					if (lease == null)
						return null;

					// These are implicit state changes in response to events
					switch (lease.State)
					{
						// ///////////////////////////////////////////////////////
						// Lease has just been allocated (or a decline or release
						// has been received)
						// ///////////////////////////////////////////////////////
						case DHCPLease.FSMState.Reserved:
							// Only DISCOVER leaves Reserved; any other message in this state gets
							// no reply.
							if (msgType == DHCPOption.MessageType.Discover)
							{
								debugmsg = string.Format(
									"Offering lease for ip address ({0}) to client ({1}).",
									lease.IPAddress.ToString(), packet.ClientHardwareAddress.ToString());
								Log.WriteEntry(debugmsg, Log.Severity.Note);


								// just in case the discover resulted from net congestion.
								lease.Renew();

								// We can't let a lost ack cause a timeout, otherwise we will offer two
								// fresh new leases on subsequent DISCOVERS. 
								lease.ResetOfferTimeout();	


								response = CreateDHCPOfferPacket(packet, serverdata, lease);
								// Set after the offer is built, so the next REQUEST from this
								// client goes through the Offered branch.
								lease.State = DHCPLease.FSMState.Offered;
							}
							break;


						// ///////////////////////////////////////////////////////
						// Waiting for the client to ACCEPT our OFFER
						// ///////////////////////////////////////////////////////
						case DHCPLease.FSMState.Offered:
							// DECLINE and RELEASE have no case here, so they get no reply and the
							// lease stays Offered.
							switch (msgType)
							{
								case DHCPOption.MessageType.Discover:
									// This can happen legitimately if a previous OFFER packet
									// has been lost due to network congestion.

									debugmsg = string.Format(
										"The last DHCPOFFER packet to client ({0}) for lease for ip address ({1}) seems to be have been lost.",
										packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;
									debugmsg += "Resending DHCPOFFER packet...";
									Log.WriteEntry(debugmsg, Log.Severity.Developer);

									response = CreateDHCPOfferPacket(packet, serverdata, lease);
									break;

								case DHCPOption.MessageType.Request:
									// Normal handling: User is requesting us to begin
									// leasing to him/her.
									// But only if we have been selected by the client.
									if (IsSelectedServer(serverdata.ServerIPAddress, packet))
									{
										debugmsg = string.Format(
											"Client ({0}) requests a previously offered lease for ip address ({1}).",
											packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;

										if (IsConfigurationOk(packet))
										{
											debugmsg += "Configuration is valid. Accepting request...";
											Log.WriteEntry(debugmsg, Log.Severity.Note);

											response = CreateDHCPAckPacket(packet, serverdata, lease);
											// From here a later DISCOVER is re-offered and a
											// REQUEST is checked as a renewal or confirmation.
											lease.State = DHCPLease.FSMState.Acknowledged;
										}
										else
										{
											debugmsg += "Configuration isn't valid. Denying request...";
											Log.WriteEntry(debugmsg, Log.Severity.Warning);

											response = CreateDHCPNakPacket(packet, serverdata,
												"Requested configuration does not suit the server policy");
										}
									}
									else
									{
										debugmsg = string.Format(
											"Client ({0}) has selected another DHCP server.",
											packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
										debugmsg += "Freeing lease...";
										Log.WriteEntry(debugmsg, Log.Severity.Note);

										// Marked End before FreeLease, which takes the lease out
										// of both collections and calls Release on it.
										lease.State = DHCPLease.FSMState.End;

										FreeLease(lease);
									}
									break;	// DHCPOption.MessageType.Request
							}
							break;


						// ///////////////////////////////////////////////////////
						// Client has sent a REQUEST to validate an old, cached
						// lease that was IP addressed down successfully
						// ///////////////////////////////////////////////////////
						case DHCPLease.FSMState.Acknowledged:
							switch (msgType)
							{
								// The state stays Acknowledged and the same address is offered
								// again.
								case DHCPOption.MessageType.Discover:
									// This happens if the dhcp client reboots.  Instead
									// of freeing up the lease, we just re-offer because
									// the poor guy is going to kings camp.
									debugmsg = string.Format(
										"Client ({0}) tries to get his old lease for ip address ({1}) once again.",
										packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;
									debugmsg += "Offering this lease...";
									Log.WriteEntry(debugmsg, Log.Severity.Note);

									response = CreateDHCPOfferPacket(packet, serverdata, lease);
									break;


								case DHCPOption.MessageType.Request:

									// True when the client's own address in the request equals the
									// address of one of its stored leases. Both branches below
									// then renew and ACK as long as IsConfigurationOk accepts.
									if (IsPreviouslyAllocatedLeaseRequest(packet))
									{
										// No ServerIdentifier means a renewal; with one, the
										// client is confirming an assigned lease. Both paths reset
										// the TTL through RenewLease, which keeps the TTL list
										// sorted.
										if (IsRenewingRequest(packet))
										{
											debugmsg = string.Format(
												"Client ({0}) requests renewal of his lease ({1}).",
												packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;

											if (IsConfigurationOk(packet))
											{
												debugmsg += "Request conforms to the server policy. Renewing lease...";
												Log.WriteEntry(debugmsg, Log.Severity.Note);

												RenewLease(lease);
												response = CreateDHCPAckPacket(packet, serverdata, lease);
											}
											else
											{
												debugmsg += "Request does not conform to the server policy. Denying request...";
												Log.WriteEntry(debugmsg, Log.Severity.Note);

												response = CreateDHCPNakPacket(packet, serverdata,
													"Requested configuration does not suit the server policy");

												lease.State = DHCPLease.FSMState.LeaseRenewalRefused;
											}

											break;
										}
										else
										{
											debugmsg = string.Format(
												"Client ({0}) requests an already assigned lease ({1}).",
												packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;

											if (IsConfigurationOk(packet))
											{
												debugmsg += "Configuration is valid. Resetting lease time and confirming this lease...";
												RenewLease(lease);
												Log.WriteEntry(debugmsg, Log.Severity.Note);

												response = CreateDHCPAckPacket(packet, serverdata, lease);
											}
											else
											{
												debugmsg += "Configuration is invalid. Denying this lease...";
												Log.WriteEntry(debugmsg, Log.Severity.Note);

												response = CreateDHCPNakPacket(packet, serverdata,
													"Requested configuration does not suit the server policy");
											}

											break;
										}
									}
									else
									{
										// That's a special case: The preceding DHCPOFFER packet may have been lost.
										// If that's the case, we simply resend the previous DHCPACKNOWLEDGE packet.
										// But it may as well have been final for some other dhcp server. Than our lease is free any more.

										debugmsg = string.Format(
											"It seems that the last DHCPOFFER packet to Client ({0}) has been lost.",
											packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
										// Answered only if the ServerIdentifier option names this
										// interface; otherwise the lease is left unchanged and
										// nothing is sent.
										if (IsSelectedServer(serverdata.ServerIPAddress, packet))
										{
											debugmsg += "We are the selected server. Resending packet...";
											Log.WriteEntry(debugmsg, Log.Severity.Note);

											// Resend ACK packet
											response = CreateDHCPAckPacket(packet, serverdata, lease);
										}
										else
										{
											debugmsg += "We are not the selected server. Ignoring request...";
											Log.WriteEntry(debugmsg, Log.Severity.Developer);
										}

										break;
									}


								case DHCPOption.MessageType.Decline:
									// The address is already in use!
									// The client noticed it by e.g. protecting against arp spoofing
									// and prevented the host to accidentially cause abnormal traffic
									// patterns.

									debugmsg = string.Format(
										"Client ({0}) has declined an offer for ip address ({1}).",
										packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;
									debugmsg += "Freeing lease...";
									Log.WriteEntry(debugmsg, Log.Severity.Developer);

									// The lease is ended and taken out of both collections, the
									// same as for a RELEASE.
									lease.State = DHCPLease.FSMState.End;

									FreeLease(lease);
									break;


								case DHCPOption.MessageType.Release:
									// Client says: I'm finished, free the address

									debugmsg = string.Format(
										"Client ({0}) has released his lease for ip address ({1}).",
										packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;
									debugmsg += "Freeing lease...";
									Log.WriteEntry(debugmsg, Log.Severity.Note);

									lease.State = DHCPLease.FSMState.End;

									FreeLease(lease);
									break;
							}
							break;



						// ///////////////////////////////////////////////////////////////
						// This state is entered if a client asks us to renew its lease
						// but we declined this request. In this case the client shouldn't
						// retry, but request a new lease with a new DISCOVER message.
						// However if the client doesn't do so, we'll speed up the
						// timeout here to keep the lease table small.
						// ///////////////////////////////////////////////////////////////
						case DHCPLease.FSMState.LeaseRenewalRefused:
							switch (msgType)
							{
								case DHCPOption.MessageType.Discover:
									// Hmm... the client doesn't seem to accept our decline a
									// renewal request ... try to reuse its old lease...
									debugmsg = string.Format(
										"Client ({0}) tries to get his old lease ({1}) once again.",
										packet.ClientHardwareAddress.ToString(), lease.IPAddress.ToString()) + Environment.NewLine;
									debugmsg += "Offering this lease...";
									Log.WriteEntry(debugmsg, Log.Severity.Note);

									// RenewLease resets the TTL and repositions the lease in the
									// sorted list before the re-offer.
									RenewLease(lease);

									response = CreateDHCPOfferPacket(packet, serverdata, lease);
									lease.State = DHCPLease.FSMState.Offered;
									break;


								case DHCPOption.MessageType.Request:
									if (IsRenewingRequest(packet) && !IsConfigurationOk(packet))
									{
										// Lost the first NAK?? Resend it...

										debugmsg = string.Format(
											"The last DHCPNAK packet to client ({0}) seems to have been lost.",
											packet.ClientHardwareAddress.ToString()) + Environment.NewLine;
										debugmsg += "Resending packet...";
										Log.WriteEntry(debugmsg, Log.Severity.Developer);

										response = CreateDHCPNakPacket(packet, serverdata,
											"Requested configuration does not suit the server policy");
									}
									break;
							}
							break;


					}
					break;
				#endregion

			}


			// Null whenever no branch above built a reply.
			return response;
		}

		#endregion

		#region Packet Creators

		/// <summary>
		/// OFFER reply that proposes lease.IPAddress in yiaddr. TransactionId and Flags are copied
		/// from the request so that the client can match the reply. Options follow in a fixed
		/// order, with End appended last.
		/// </summary>
		private DHCPPacket CreateDHCPOfferPacket(DHCPPacket receivedPacket, ServerData serverdata, DHCPLease lease)
		{
			DHCPPacket packet = new DHCPPacket();

			packet.Operation = DHCPPacket.OpMode.Reply;
			// The hardware type is fixed to Ethernet, whatever the request carried.
			packet.HardwareAddressType = DHCPPacket.HardwareType.Ethernet10MBit;
			packet.Hops = 0;
			packet.TransactionId = receivedPacket.TransactionId;
			packet.SecondsSinceClientHasBooted = 0;
			packet.Flags = receivedPacket.Flags;
			packet.ClientIpAddress = null;
			packet.YourIpAddress = lease.IPAddress;
			packet.ServerIpAddress = null;
			packet.GatewayIpAddress = null;
			// Copies the hardware address bytes into a new PhysicalAddress, so the reply does not
			// share an array with the DHCPPacket that the worker reuses for every datagram.
			packet.ClientHardwareAddress = new PhysicalAddress((Byte[])receivedPacket.ClientHardwareAddress.GetAddressBytes().Clone());
			packet.ServerName = null;
			packet.FileName = null;



			DHCPOption opt = new DHCPOption();

			opt.Option = DHCPOption.Tag.MessageType;
			opt.Value = DHCPOption.MessageType.Offer;
			packet.Options.Add(opt);


			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.ServerIdentifier;
			// The client repeats this address in its REQUEST, and IsSelectedServer compares
			// against it later.
			opt.Value = serverdata.ServerIPAddress;
			packet.Options.Add(opt);


			if (serverdata.SubnetMask != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.SubnetMask;
				opt.Value = serverdata.SubnetMask;
				packet.Options.Add(opt);
			}


			if (serverdata.DomainName != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.DomainName;
				opt.Value = serverdata.DomainName;
				packet.Options.Add(opt);
			}


			if (serverdata.Routers != null && serverdata.Routers.Count > 0)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.Router;
				// The list is copied into an array, so the option holds the routers as they are
				// when the packet is built.
				IPAddress[] routers = new IPAddress[serverdata.Routers.Count];
				serverdata.Routers.CopyTo(routers);
				opt.Value = routers;
				packet.Options.Add(opt);
			}


			if (serverdata.DomainNameServers != null && serverdata.DomainNameServers.Count > 0)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.DomainNameServer;
				IPAddress[] servers = new IPAddress[serverdata.DomainNameServers.Count];
				serverdata.DomainNameServers.CopyTo(servers);
				opt.Value = servers;
				packet.Options.Add(opt);
			}


			// Remaining lifetime minus LeaseDurationReduction, which defaults to 5 min. Example:
			// an Expiry 60 min from now gives 55 min, sent as 3300 seconds. The client therefore
			// sees its lease end before the server frees it.
			TimeSpan leasetime = lease.Expiry - DateTime.UtcNow - serverdata.LeaseDurationReduction;
			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.IpAddressLeaseTime;
			opt.Value = (UInt32)leasetime.TotalSeconds;
			packet.Options.Add(opt);


			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.AutoConfigure;
			opt.Value = false;
			packet.Options.Add(opt);


			if (serverdata.SiteSpecificInformation != null)
			{
				foreach (KeyValuePair<SiteSpecificOptionCode, byte[]> pair in serverdata.SiteSpecificInformation)
				{
					// Entries with empty data are left out.
					if (pair.Value.Length > 0)
					{
						opt = new DHCPOption();
						opt.Option = (DHCPOption.Tag)pair.Key;
						opt.Value = pair.Value;
						packet.Options.Add(opt);
					}
				}
			}


			if (serverdata.VendorSpecificInformation != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.VendorSpecificInformation;
				opt.Value = serverdata.VendorSpecificInformation;
				packet.Options.Add(opt);
			}



			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.End;
			packet.Options.Add(opt);

			return packet;
		}


		/// <summary>
		/// ACK reply, built like the offer. With a null lease, as for INFORM, yiaddr stays null and
		/// the lease time option is omitted.
		/// </summary>
		private DHCPPacket CreateDHCPAckPacket(
			DHCPPacket receivedPacket, ServerData serverdata, DHCPLease lease)
		{
			DHCPPacket packet = new DHCPPacket();

			packet = new DHCPPacket();
			packet.Operation = DHCPPacket.OpMode.Reply;
			packet.HardwareAddressType = DHCPPacket.HardwareType.Ethernet10MBit;
			packet.Hops = 0;
			packet.TransactionId = receivedPacket.TransactionId;
			packet.SecondsSinceClientHasBooted = 0;
			packet.Flags = receivedPacket.Flags;
			packet.ClientIpAddress = null;
			packet.YourIpAddress = (lease != null ? lease.IPAddress : null);
			packet.ServerIpAddress = null;
			packet.GatewayIpAddress = null;
			packet.ClientHardwareAddress = new PhysicalAddress((Byte[])receivedPacket.ClientHardwareAddress.GetAddressBytes().Clone());
			packet.ServerName = null;
			packet.FileName = null;



			DHCPOption opt = new DHCPOption();

			opt.Option = DHCPOption.Tag.MessageType;
			opt.Value = DHCPOption.MessageType.Ack;
			packet.Options.Add(opt);


			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.ServerIdentifier;
			opt.Value = serverdata.ServerIPAddress;
			packet.Options.Add(opt);


			if (serverdata.SubnetMask != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.SubnetMask;
				opt.Value = serverdata.SubnetMask;
				packet.Options.Add(opt);
			}


			if (serverdata.DomainName != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.DomainName;
				opt.Value = serverdata.DomainName;
				packet.Options.Add(opt);
			}


			if (serverdata.Routers != null && serverdata.Routers.Count > 0)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.Router;
				IPAddress[] routers = new IPAddress[serverdata.Routers.Count];
				serverdata.Routers.CopyTo(routers);
				opt.Value = routers;
				packet.Options.Add(opt);
			}


			if (serverdata.DomainNameServers != null && serverdata.DomainNameServers.Count > 0)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.DomainNameServer;
				IPAddress[] servers = new IPAddress[serverdata.DomainNameServers.Count];
				serverdata.DomainNameServers.CopyTo(servers);
				opt.Value = servers;
				packet.Options.Add(opt);
			}


			if (lease != null)
			{
				TimeSpan leasetime = lease.Expiry - DateTime.UtcNow - serverdata.LeaseDurationReduction;
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.IpAddressLeaseTime;
				opt.Value = (UInt32)leasetime.TotalSeconds;
				packet.Options.Add(opt);
			}


		    opt = new DHCPOption();
		    opt.Option = DHCPOption.Tag.AutoConfigure;
		    opt.Value = false;
		    packet.Options.Add(opt);

			if (serverdata.SiteSpecificInformation != null)
			{
				foreach (KeyValuePair<SiteSpecificOptionCode, byte[]> pair in serverdata.SiteSpecificInformation)
				{
					if (pair.Value.Length > 0)
					{
						opt = new DHCPOption();
						opt.Option = (DHCPOption.Tag)pair.Key;
						opt.Value = pair.Value;
						packet.Options.Add(opt);
					}
				}
			}


			if (serverdata.VendorSpecificInformation != null)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.VendorSpecificInformation;
				opt.Value = serverdata.VendorSpecificInformation;
				packet.Options.Add(opt);
			}


			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.End;
			packet.Options.Add(opt);

			return packet;
		}


		/// <summary>
		/// NAK reply: no address and no configuration options, only the message type and an
		/// optional text reason for the client.
		/// </summary>
		private DHCPPacket CreateDHCPNakPacket(
			DHCPPacket receivedPacket, ServerData serverdata, string message)
		{
			DHCPPacket packet = new DHCPPacket();
			packet = new DHCPPacket();
			packet.Operation = DHCPPacket.OpMode.Reply;
			packet.HardwareAddressType = DHCPPacket.HardwareType.Ethernet10MBit;
			packet.Hops = 0;
			packet.TransactionId = receivedPacket.TransactionId;
			packet.SecondsSinceClientHasBooted = 0;
			packet.Flags = receivedPacket.Flags;
			packet.ClientIpAddress = null;
			packet.YourIpAddress = null;
			packet.ServerIpAddress = null;
			packet.GatewayIpAddress = null;
			packet.ClientHardwareAddress = new PhysicalAddress((Byte[])receivedPacket.ClientHardwareAddress.GetAddressBytes().Clone());
			packet.ServerName = null;
			packet.FileName = null;



			DHCPOption opt = new DHCPOption();

			opt.Option = DHCPOption.Tag.MessageType;
			opt.Value = DHCPOption.MessageType.Nak;
			packet.Options.Add(opt);


			// A null or empty message adds no Message option.
			if (message != null && message.Length > 0)
			{
				opt = new DHCPOption();
				opt.Option = DHCPOption.Tag.Message;
				opt.Value = message;
				packet.Options.Add(opt);
			}



			opt = new DHCPOption();
			opt.Option = DHCPOption.Tag.End;
			packet.Options.Add(opt);

			return packet;
		}

		#endregion


		#region FSM Helpers


		/// <summary>
		/// True only when the request carries a ServerIdentifier option equal to the given
		/// interface address; a missing option gives false.
		/// </summary>
		private bool IsSelectedServer(IPAddress serverIpAddress, DHCPPacket packet)
		{
			DHCPOption opt = packet.GetOption(DHCPOption.Tag.ServerIdentifier);

			if (opt != null)
			{
				IPAddress ipa = (IPAddress)opt.Value;
				return ipa.Equals(serverIpAddress);
			}

			return false;
		}
		/// <summary>
		/// Compares the packet's message type option with msgType; a packet without that option
		/// matches no type.
		/// </summary>
		private bool IsMessageType(DHCPPacket packet, DHCPOption.MessageType msgType)
		{
			// Find message type option
			DHCPOption opt = packet.GetOption(DHCPOption.Tag.MessageType);

			if (opt == null)
				return false;

			if ((DHCPOption.MessageType)opt.Value == msgType)
				return true;

			return false;
		}

		/// <summary>
		/// Routine to determine if the ip address the client is requesting is
		/// in the list of addresses allocated to him/her.
		/// 
		/// Used during INIT-REBOOT state.
		/// </summary>
		/// <param name="packet"></param>
		/// <returns></returns>
		private bool IsPreviouslyAllocatedLeaseRequest(DHCPPacket packet)
		{
			if (!IsMessageType(packet, DHCPOption.MessageType.Request))
				return false;

			bool returnvalue = false;
			// Searches every lease stored for the client's hardware address, across all subnets,
			// for one whose address equals the address the client sent.
			foreach (DHCPLease l in mLeaseStorage.GetLeasesByPhysicalAddress(packet.ClientHardwareAddress))
			{
				if (packet.ClientIpAddress.Equals(l.IPAddress))
				{
					returnvalue = true;
					break;
				}
			}

			return returnvalue;
		}


		/// <summary>
		/// Routine to determine if the DHCP Server feels comfortable supplying
		/// the configuration information that the client is requesting.
		/// </summary>
		/// <param name="packet"></param>
		/// <returns></returns>
		private bool IsConfigurationOk(DHCPPacket packet)
		{
			return true;
		}


		/// <summary>
		/// Routine to determine if the DHCP request is a renewal request, from a client
		/// in the BOUND state (renewing) as per the DHCP spec...
		/// </summary>
		/// <param name="packet">The DCHP Packet we are looking at right now</param>
		/// <returns>True if it looks like a renewal request, false otherwise</returns>
		private bool IsRenewingRequest(DHCPPacket packet)
		{
			if (!IsMessageType(packet, DHCPOption.MessageType.Request))
				return false;

			// A REQUEST from a client renewing a bound lease carries no ServerIdentifier, while
			// one answering an offer does; that absence is the only test made here.
			return packet.GetOption(DHCPOption.Tag.ServerIdentifier) == null;
		}
		#endregion


		#region Lease Handling

		/// <summary>
		/// Allocates an address for a new client, registers the lease in the TTL list and in
		/// storage, and shortens its duration if the client asked for less than LeaseDuration. The
		/// requested address is used only if it is still free in the pool.
		/// </summary>
		private DHCPLease CreateNewLease(DHCPPacket packet, ServerData serverdata)
		{
			string debugmsg;

			IPAddress requestedIPAddress = null;
			DHCPOption opt = packet.GetOption(DHCPOption.Tag.RequestedIPAddress);
			if (opt != null)
			{
				requestedIPAddress = (IPAddress)opt.Value;

				debugmsg = string.Format(
					"Client ({0}) a lease for a special ip address ({1}).",
					packet.ClientHardwareAddress.ToString(), requestedIPAddress.ToString());
				Log.WriteEntry(debugmsg, Log.Severity.Developer);
			}



			// Passes the RequestedIPAddress option when the client sent one; otherwise
			// requestedIPAddress is null and the pool hands out its next free address.
			DHCPLease lease = serverdata.CreateLease(packet.ClientHardwareAddress, requestedIPAddress);

			// Registered in both collections so that the expiry sweep and later lookups by
			// hardware address find it.
			AddToTimeToLiveList(lease);


			mLeaseStorage.AddLease(lease);


			if (requestedIPAddress != null)
			{
				// The pool may have given a different address, so the log states whether the
				// request was honoured.
				if (requestedIPAddress.Equals(lease.IPAddress))
				{
					debugmsg = string.Format(
						"Client ({0}) may use the requested ip address ({1}).",
						packet.ClientHardwareAddress.ToString(), requestedIPAddress.ToString());
				}
				else
				{
					debugmsg = string.Format(
						"Client ({0}) must not use the requested ip address ({1}).",
						packet.ClientHardwareAddress.ToString(), requestedIPAddress.ToString());
				}
				Log.WriteEntry(debugmsg, Log.Severity.Developer);
			}
			

			// check the lease requested by the client and adjust it
			DHCPOption ToRequestLease  = packet.GetOption(DHCPOption.Tag.IpAddressLeaseTime);
			if ( ToRequestLease != null ) 
			{
				// The lease time option is in seconds. Example with LeaseDuration 1 day: a request
				// for 7200 s renews to 2 h, and a request for 600 s is raised to the 15 min
				// minimum. A request for 2 days is not below LeaseDuration, so the lease keeps the
				// duration it was created with.
				TimeSpan ToRequestTime = System.TimeSpan.FromSeconds((uint)ToRequestLease.Value);
				if ( ToRequestTime < serverdata.LeaseDuration ) 
				{
					if ( ToRequestTime > serverdata.MinimumLeaseDuration )
						lease.Renew( ToRequestTime );
					else
						lease.Renew( serverdata.MinimumLeaseDuration );
				}
			}


			return lease;
		}

		/// <summary>
		/// Renew changes TimeToLive, so the lease leaves the sorted list before and is reinserted
		/// after, which keeps the order the expiry sweep relies on.
		/// </summary>
		private void RenewLease(DHCPLease lease)
		{
			RemoveFromTimeToLiveList(lease);
			lease.Renew();
			AddToTimeToLiveList(lease);
		}
		/// <summary>
		/// Removes the lease from both collections, then calls Release on it. A lease missing from
		/// the TTL list is no problem, because List.Remove then just returns false.
		/// </summary>
		private void FreeLease(DHCPLease lease)
		{
			RemoveFromTimeToLiveList(lease);
			mLeaseStorage.RemoveLease(lease);
			lease.Release();
		}


		// Manage order and list of dhcp leases that are sorted by their time to live
		private void AddToTimeToLiveList(DHCPLease lease)
		{
			// Appends the lease, then re-sorts the whole list by ascending TimeToLive. List.Sort
			// is not stable, so leases with equal TTL may swap places.
			mLeasesInUseSortedByTTL.Add(lease);
			mLeasesInUseSortedByTTL.Sort(delegate(DHCPLease x, DHCPLease y)
			{
				return x.TimeToLive.CompareTo(y.TimeToLive);
			});
		}
		private void RemoveFromTimeToLiveList(DHCPLease lease)
		{
			// Removes the first reference-equal entry; nothing happens if the lease is absent.
			mLeasesInUseSortedByTTL.Remove(lease);
		}

		#endregion



		#region Container classes

		/// <summary>
		/// Runtime form of one Configuration.Server: interface address, behaviour flags, option
		/// values and the pool of free addresses from which leases are taken. The DHCPLease objects
		/// it creates keep a reference to it, which FreeLease checks.
		/// </summary>
		internal class ServerData
		{
			#region Fields

			BehaviourFlags mBehaviourFlags;

			/// <summary>
			/// Also the address the worker binds its socket to and the key ProcessPacket uses to
			/// pick this entry.
			/// </summary>
			IPAddress mServerIPAddress;				// server identifier
			bool mAuthoritative;					// message that server is DHCP authority

			/// <summary>
			/// Addresses still available for new leases, filled from the accepted ranges in the
			/// constructor.
			/// </summary>
			IPAddressPool mFreeAddresses;
			/// <summary>
			/// Every configured range, including ranges the constructor keeps out of the pool;
			/// IsManagedIPAddress tests against this list.
			/// </summary>
			List<IPAddressRange> mManagedIPAddresses;
			IPAddress mSubnetIPAddress;				// network address of subnet
			IPAddress mBroadcastAddress;			// broadcast address of subnet
			SubnetMask mSubnetMask;					// subnet mask
			string mDomainName;
			List<IPAddress> mDomainNameServers;
			List<IPAddress> mRouters;				// router that traffic shall go through
			TimeSpan mLeaseDuration;				// duration of issued ip address leases
			TimeSpan mMinimumLeaseDuration;			// min duration of issued ip address leases
			/// <summary>
			/// Subtracted from the lease time sent to clients; 5 min by default.
			/// </summary>
			TimeSpan mLeaseDurationReduction;		// reduce lease times to avoid ip conflicts

			byte[] mVendorSpecificInformation;

			/// <summary>
			/// Maps each option code to its raw bytes; Configuration.Load admits only codes 128 to
			/// 254.
			/// </summary>
			SortedList<SiteSpecificOptionCode, byte[]> mSiteSpecificInformation;
			#endregion


			#region Constructors

			public ServerData(Configuration.Server conf)
			{
				// server identifier

				// Server identifier can be zero if this server is responsible for
				// serving addresses in any subnet.
				if (conf[Cfg.Behaviour] != null)
					mBehaviourFlags = (BehaviourFlags)conf[Cfg.Behaviour];
				else
					mBehaviourFlags = BehaviourFlags.Standard;

				// server identifier
				if (conf[Cfg.ServerIpAddress] != null)
					mServerIPAddress = (IPAddress)conf[Cfg.ServerIpAddress];
				else
					mServerIPAddress = IPAddress.Parse("0.0.0.0");


				// tell the client that this server is an authority
				if (conf[Cfg.Authority] != null)
					mAuthoritative = (bool)conf[Cfg.Authority];
				else
					mAuthoritative = false;


				// subnet mask
				if (conf[Cfg.SubnetMask] != null)
					mSubnetMask = (SubnetMask)conf[Cfg.SubnetMask];
				else
					mSubnetMask = new SubnetMask(32);


				// domain name
				if (conf[Cfg.DomainName] != null)
					mDomainName = (string)conf[Cfg.DomainName];
				else
					mDomainName = null;


				// dns servers
				mDomainNameServers = new List<IPAddress>();
				// The configured list is copied element by element, so later edits to that list do
				// not reach this object.
				if (conf[Cfg.DomainNameServers] != null)
				{
					List<IPAddress> list = (List<IPAddress>)conf[Cfg.DomainNameServers];
					foreach (IPAddress address in list)
						mDomainNameServers.Add(address);
				}


				// routers
				mRouters = new List<IPAddress>();
				if (conf[Cfg.Routers] != null)
				{
					List<IPAddress> list = (List<IPAddress>)conf[Cfg.Routers];
					foreach (IPAddress address in list)
						mRouters.Add(address);
				}


				mMinimumLeaseDuration = new TimeSpan(0, 15, 0);

				// lease duration
				TimeSpan duration = (conf[Cfg.LeaseDuration] != null) ? (TimeSpan)conf[Cfg.LeaseDuration] : TimeSpan.Zero;
				// Durations under 15 min are raised to 15 min, and longer ones are rebuilt from
				// days, hours, minutes and seconds, which drops fractions. Example: 1.02:30:15.5
				// becomes 1.02:30:15, and a missing value (TimeSpan.Zero) becomes 15 min.
				if (duration.CompareTo(mMinimumLeaseDuration) < 0)
					mLeaseDuration = mMinimumLeaseDuration;
				else
					mLeaseDuration = new TimeSpan(
						duration.Days, duration.Hours, duration.Minutes, duration.Seconds);

				mLeaseDurationReduction = new TimeSpan(0, 5, 0);

				// The byte array here and the SortedList below are kept by reference, unlike the
				// router and DNS lists.
				if (conf[Cfg.VendorSpecificInformation] != null)
					mVendorSpecificInformation = (byte[])conf[Cfg.VendorSpecificInformation];
				else
					mVendorSpecificInformation = null;

				if (conf[Cfg.SiteSpecific] != null)
					mSiteSpecificInformation = (SortedList<SiteSpecificOptionCode, byte[]>)conf[Cfg.SiteSpecific];
				else
					mSiteSpecificInformation = null;



				mFreeAddresses = new IPAddressPool();
				mManagedIPAddresses = new List<IPAddressRange>();
				mSubnetIPAddress  = null;
				mBroadcastAddress = null;

				if (conf[Cfg.IPAddressRanges] != null)
				{
					List<IPAddressRange> ranges = (List<IPAddressRange>)conf[Cfg.IPAddressRanges];

					// Check if address range is valid
					// (must be in the same subnet as the server)
					mManagedIPAddresses.AddRange(ranges);

					// The first range fixes the subnet and broadcast addresses through the subnet
					// mask. Every range, the first included, must then have both ends in that
					// subnet, with neither end equal to the subnet or broadcast address, to enter
					// the pool.
					foreach (IPAddressRange range in ranges)
					{
						// subnet address

						if (mSubnetIPAddress == null)
							mSubnetIPAddress = IPHelper.GetNetworkAddress(range.Beginning, mSubnetMask);

						// broadcast address

						if (mBroadcastAddress == null)
							mBroadcastAddress = IPHelper.GetBroadcastAddress(range.Beginning, mSubnetMask);


						// check address ranges

						IPAddress beginAddrNetwork = IPHelper.GetNetworkAddress(range.Beginning, mSubnetMask);
						IPAddress endAddrNetwork = IPHelper.GetNetworkAddress(range.End, mSubnetMask);
						IPAddress beginAddrBroad = IPHelper.GetBroadcastAddress(range.Beginning, mSubnetMask);
						IPAddress endAddrBroad = IPHelper.GetBroadcastAddress(range.End, mSubnetMask);

						if (!mSubnetIPAddress.Equals(beginAddrNetwork) || !mSubnetIPAddress.Equals(endAddrNetwork))
						{
							string msg = string.Format(
								"Configuration for interface {0} specifies an address range ({1}) that is not in the same subnet as the range before. Skipping address range.",
								mServerIPAddress, range);
							Log.WriteEntry(msg, Log.Severity.Error);
						}
						else if (mSubnetIPAddress.Equals(range.Beginning) || mSubnetIPAddress.Equals(range.End) ||
							mBroadcastAddress.Equals(range.Beginning) || mBroadcastAddress.Equals(range.End))
						{
							string msg = string.Format(
								"Configuration for interface {0} specifies an address range that contains a subnet- or broadcast address. Skipping address range.",
								mServerIPAddress);
							Log.WriteEntry(msg, Log.Severity.Error);
						}
						else
						{
							// add to pool

							mFreeAddresses.Add(range);
						}
					}
				}

				// no free addresses available?
				if (mFreeAddresses.Count == 0)
				{
					// Only logged; the ServerData is still created and its socket still bound.
					string msg = string.Format(
						"Configuration for interface {0} does not specify any client ip addresses.",
						mServerIPAddress);
					Log.WriteEntry(msg, Log.Severity.Error);
				}
			}

			#endregion


			#region Properties

			public BehaviourFlags Behaviour
			{
				get
				{
					return mBehaviourFlags;
				}
				set
				{
					mBehaviourFlags = value;
				}
			}


			public IPAddress ServerIPAddress
			{
				get
				{
					return mServerIPAddress;
				}
				set
				{
					// Null is rejected because socket setup, ProcessPacket and the packet creators
					// call methods on this address.
					if (value == null)
						throw new ArgumentNullException("Value mustn't be null");

					mServerIPAddress = value;
				}
			}
			/// <summary>
			/// Network address derived from the first range, or null when no range is configured;
			/// it is the subnet key for lease lookups.
			/// </summary>
			public IPAddress SubnetIPAddress
			{
				get
				{
					return mSubnetIPAddress;
				}
			}

			public bool Authoritative
			{
				get
				{
					return mAuthoritative;
				}

				set
				{
					mAuthoritative = value;
				}
			}


			/// <summary>
			/// The setter stores the value as given, without the 15 min floor the constructor
			/// applies.
			/// </summary>
			public TimeSpan LeaseDuration
			{
				get
				{
					return mLeaseDuration;
				}
				set
				{
					mLeaseDuration = value;
				}
			}
			/// <summary>
			/// Fixed at 15 min by the constructor; there is no setter.
			/// </summary>
			public TimeSpan MinimumLeaseDuration
			{
				get
                {
                    return mMinimumLeaseDuration;
				}
			}
         	public TimeSpan LeaseDurationReduction
			{
				get
				{
					return mLeaseDurationReduction;
				}
				set
				{
					mLeaseDurationReduction = value;
				}
			}


			public SubnetMask SubnetMask
			{
				get
				{
					return mSubnetMask;
				}
				set
				{
					if (value == null)
						throw new ArgumentNullException("Value mustn't be null");

					mSubnetMask = value;
				}
			}

			public string DomainName
			{
				get
				{
					return mDomainName;
				}
				set
				{
					mDomainName = value;
				}
			}

			public List<IPAddress> Routers
			{
				get
				{
					return mRouters;
				}
				set
				{
					if (value == null)
						throw new ArgumentNullException("Value mustn't be null");

					mRouters = value;
				}
			}

			public List<IPAddress> DomainNameServers
			{
				get
				{
					return mDomainNameServers;
				}
				set
				{
					if (value == null)
						throw new ArgumentNullException("Value is null");

					mDomainNameServers = value;
				}
			}


			public byte[] VendorSpecificInformation
			{
				get
				{
					return mVendorSpecificInformation;
				}
				set
				{
					mVendorSpecificInformation = value;
				}
			}

			public SortedList<SiteSpecificOptionCode, byte[]> SiteSpecificInformation
			{
				get
				{
					return mSiteSpecificInformation;
				}
				set
				{
					mSiteSpecificInformation = value;
				}
			}

			#endregion

			#region Methods

			/// <summary>
			/// True if any bit of flag is set in the behaviour; for Standard, which is 0, it is
			/// always false.
			/// </summary>
			public bool IsSet(BehaviourFlags flag)
			{
				return (mBehaviourFlags & flag) != 0;
			}

			/// <summary>
			/// Membership in any configured range; ProcessPacket uses it to tell whether a client's
			/// existing lease belongs to this interface.
			/// </summary>
			public bool IsManagedIPAddress(IPAddress ip)
			{
				foreach (IPAddressRange range in mManagedIPAddresses)
				{
					if (range.Contains(ip))
						return true;
				}

				return false;
			}


			/// <summary>
			/// Takes the requested address when the pool still holds it, otherwise the pool's next
			/// free address, and wraps it in a lease that references this ServerData.
			/// </summary>
			public DHCPLease CreateLease(PhysicalAddress phyAddr,
				IPAddress reqIPAddr)
			{
				IPAddress assignedIPAddress;
				if (mFreeAddresses.Contains(reqIPAddr))
				{
					// requested ip address may be delivered
					assignedIPAddress = mFreeAddresses.Retrieve(reqIPAddr);
				}
				else
				{
					// get next free address
					assignedIPAddress = mFreeAddresses.Retrieve(null);
				}

				return new DHCPLease(this, phyAddr, assignedIPAddress);
			}
			/// <summary>
			/// Returns the lease's address to the pool. Null is ignored, and a lease created by
			/// another ServerData throws ArgumentException, so this method cannot put an address
			/// into another entry's pool.
			/// </summary>
			public void FreeLease(DHCPLease lease)
			{
				if (lease == null)
					return;

				if (lease.ServerData != this)
					throw new ArgumentException("Lease wasn't created by this instance of ServerData");

				mFreeAddresses.Add(lease.IPAddress);
			}



			/// <summary>
			/// XOR of field hashes and of the hashes of each list element; with XOR the list parts
			/// do not depend on element order.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 0;

				// Fields (value types)

				hash ^= mBehaviourFlags.GetHashCode();
				hash ^= mServerIPAddress.GetHashCode();
				hash ^= mAuthoritative.GetHashCode();
				hash ^= mFreeAddresses.GetHashCode();
				hash ^= mSubnetIPAddress.GetHashCode();
				hash ^= mBroadcastAddress.GetHashCode();
				hash ^= mSubnetMask.GetHashCode();
				hash ^= mDomainName.GetHashCode();
				hash ^= mLeaseDuration.GetHashCode();
				hash ^= mMinimumLeaseDuration.GetHashCode();
				hash ^= mLeaseDurationReduction.GetHashCode();

				if (mVendorSpecificInformation != null)
					hash ^= mVendorSpecificInformation.GetHashCode();

				if (mSiteSpecificInformation != null)
					hash ^= mSiteSpecificInformation.GetHashCode();


				// Lists (reference types)

				foreach (IPAddressRange range in mManagedIPAddresses)
					hash ^= range.GetHashCode();

				foreach (IPAddress addr in mDomainNameServers)
					hash ^= addr.GetHashCode();

				foreach (IPAddress addr in mRouters)
					hash ^= addr.GetHashCode();

				return hash;
			}
			/// <summary>
			/// Compares field by field. Lists must have equal length and equal elements in the same
			/// positions, and a null domain name, vendor value or site-specific list matches only
			/// null.
			/// </summary>
			public override bool Equals(Object obj)
			{
				if (obj == null || GetType() != obj.GetType())
					return false;

				ServerData sd = (ServerData)obj;


				// Fields (value types)

				if (mBehaviourFlags != sd.mBehaviourFlags)
					return false;
				if (!mServerIPAddress.Equals(sd.ServerIPAddress))
					return false;
				if (mAuthoritative != sd.mAuthoritative)
					return false;
				if (!mFreeAddresses.Equals(sd.mFreeAddresses))
					return false;
				if (!mSubnetIPAddress.Equals(sd.mSubnetIPAddress))
					return false;
				if (!mBroadcastAddress.Equals(sd.mBroadcastAddress))
					return false;
				if (!mSubnetMask.Equals(sd.mSubnetMask))
					return false;

				if (mDomainName == null && sd.mDomainName != null)
					return false;
				if (mDomainName != null && sd.mDomainName == null)
					return false;
				if (mDomainName != null && !mDomainName.Equals(sd.mDomainName))
					return false;

				if (!mLeaseDuration.Equals(sd.mLeaseDuration))
					return false;
				if (!mMinimumLeaseDuration.Equals(sd.mMinimumLeaseDuration))
					return false;
				if (!mLeaseDurationReduction.Equals(sd.mLeaseDurationReduction))
					return false;


				// Lists (reference types)


				if (mManagedIPAddresses.Count != sd.mManagedIPAddresses.Count)
					return false;
				// The counts were already found equal, so advancing the second enumerator in step
				// never runs past its end.
				IEnumerator<IPAddressRange> mrEnumerator1 = mManagedIPAddresses.GetEnumerator();
				IEnumerator<IPAddressRange> mrEnumerator2 = sd.mManagedIPAddresses.GetEnumerator();
				while (mrEnumerator1.MoveNext())
				{
					mrEnumerator2.MoveNext();
					if (!mrEnumerator1.Current.Equals(mrEnumerator2.Current))
						return false;
				}


				if (mDomainNameServers.Count != sd.mDomainNameServers.Count)
					return false;
				IEnumerator<IPAddress> dmEnumerator1 = mDomainNameServers.GetEnumerator();
				IEnumerator<IPAddress> dmEnumerator2 = sd.mDomainNameServers.GetEnumerator();
				while (dmEnumerator1.MoveNext())
				{
					dmEnumerator2.MoveNext();
					if (!dmEnumerator1.Current.Equals(dmEnumerator2.Current))
						return false;
				}


				if (mRouters.Count != sd.mRouters.Count)
					return false;
				dmEnumerator1 = mRouters.GetEnumerator();
				dmEnumerator2 = sd.mRouters.GetEnumerator();
				while (dmEnumerator1.MoveNext())
				{
					dmEnumerator2.MoveNext();
					if (!dmEnumerator1.Current.Equals(dmEnumerator2.Current))
						return false;
				}


				if (mVendorSpecificInformation == null && sd.mVendorSpecificInformation != null)
					return false;

				if (mVendorSpecificInformation != null && sd.mVendorSpecificInformation == null)
					return false;

				if (mVendorSpecificInformation != null &&
					!mVendorSpecificInformation.Equals(sd.mVendorSpecificInformation))
					return false;


				if (mSiteSpecificInformation == null && sd.mSiteSpecificInformation != null)
					return false;

				if (mSiteSpecificInformation != null && sd.mSiteSpecificInformation == null)
					return false;

				if (mSiteSpecificInformation != null &&
					!mSiteSpecificInformation.Equals(sd.mSiteSpecificInformation))
					return false;


				return true;
			}

			#endregion
		}

		#endregion

		#region Structures


		/// <summary>
		/// Editable settings in the form that Load reads and Save writes: a TracePackets switch
		/// plus one Server per interface. Configure turns each Server into a ServerData.
		/// </summary>
		public class Configuration
		{
			#region Subclasses

			public class Server
			{
				#region Fields

				/// <summary>
				/// Values keyed by Cfg. Each holds the type that ServerData casts it to: bool,
				/// BehaviourFlags, IPAddress, TimeSpan, SubnetMask, string, List of IPAddress, List
				/// of IPAddressRange, byte array or SortedList of site-specific options.
				/// </summary>
				private Dictionary<Cfg, object> mConfiguration;

				#endregion


				#region Constructors

				public Server()
				{
					mConfiguration = new Dictionary<Cfg, object>();
				}

				#endregion


				#region Properties

				/// <summary>
				/// A missing key reads as null, because TryGetValue leaves value at its default;
				/// setting a key replaces any earlier value.
				/// </summary>
				public object this[Cfg item]
				{
					get
					{
						object value;
						mConfiguration.TryGetValue(item, out value);
						return value;
					}
					set
					{
						mConfiguration[item] = value;
					}
				}

				#endregion

				#region Methods
				public void Clear()
				{
					mConfiguration.Clear();
				}

				#endregion
			}

			#endregion


			#region Fields

			private bool mTracePackets;
			private List<Server> mServers;

			#endregion


			#region Constructors

			public Configuration()
			{
				mServers = new List<Server>();
			}

			#endregion


			#region Properties

			public bool TracePackets
			{
				get
				{
					return mTracePackets;
				}
				set
				{
					mTracePackets = value;
				}
			}

			public List<Server> Servers
			{
				get
				{
					return mServers;
				}
			}

			#endregion


			#region Methods

			public void Clear()
			{
				mTracePackets = false;
				mServers.Clear();
			}



			/// <summary>
			/// Replaces the current contents with those in the XML file. The root must be
			/// DHCP_Server_Configuration, and its children must be TracePackets or Server elements;
			/// any other name aborts the load. A SerializationException raised inside clears the
			/// partly loaded settings and is rethrown with the file name in its message.
			/// </summary>
			public void Load(string filename)
			{
				XmlDocument xmldoc = new XmlDocument();


				this.Clear();

				try
				{
					try
					{
						xmldoc.Load(filename);
					}
					catch (Exception e)
					{
						// Any file or XML error is wrapped so that the outer handler below reports
						// it in the same way.
						throw new SerializationException("An error occurred loading the file", e);
					}

					XmlElement root = xmldoc.DocumentElement;

					if (root.Name != "DHCP_Server_Configuration")
						throw new SerializationException("Root node has unexpected name, expected 'DHCP_Server_Configuration', aborting...");

					// Every child node counts, so an XML comment between Server elements, whose
					// name is #comment, is rejected like an unknown element.
					for (XmlNode node = root.FirstChild; node != null; node = node.NextSibling)
					{
						if (node.Name == "TracePackets")
						{
							try
							{
								mTracePackets = bool.Parse(node.InnerText);
							}
							catch (FormatException)
							{
								throw new SerializationException(
									string.Format("Unexpected value, expected 'true' or 'false'"));
							}

							continue;
						}

						// servers
						if (node.Name != "Server")
							throw new SerializationException(
								string.Format("Unexpected element, expected 'Server'"));

						Server server = new Server();
						// Server children may come in any order. A repeated single-value element
						// overwrites the earlier value, while Range, DNS and Router elements add
						// to lists.
						foreach (XmlNode childnode in node.ChildNodes)
						{
							if (childnode.Name == "Authority")
							{
								try
								{
									server[Cfg.Authority] = bool.Parse(childnode.InnerText);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid value for element 'Authority' in element 'Server'");
								}

								continue;
							}

							if (childnode.Name == "Behaviour")
							{
								try
								{
									// The flag name is resolved by ReflectionHelper; only a
									// FormatException from it is turned into a load error.
									server[Cfg.Behaviour] = ReflectionHelper.GetEnumValue(typeof(BehaviourFlags), childnode.InnerText);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid behaviour flag in element 'Behavior'");
								}

								continue;
							}


							if (childnode.Name == "Interface")
							{
								try
								{
									server[Cfg.ServerIpAddress] = IPAddress.Parse(childnode.InnerText);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid IP address in element 'Interface'");
								}

								continue;
							}



							if (childnode.Name == "LeaseDuration")
							{
								try
								{
									// Uses TimeSpan.Parse format, for example 1.00:00:00 for one
									// day.
									server[Cfg.LeaseDuration] = TimeSpan.Parse(childnode.InnerText);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid duration in element 'LeaseDuration'");
								}

								continue;
							}



							if (childnode.Name == "Range")
							{
								// Both from and to are required; each is parsed as an IPAddress,
								// and the pair is kept as one IPAddressRange in the order given.
								XmlAttribute from = childnode.Attributes["from"];
								XmlAttribute to = childnode.Attributes["to"];

								if (from == null)
									throw new SerializationException(
										"Expected attribute 'from' for element 'Range'");

								if (to == null)
									throw new SerializationException(
										"Expected attribute 'to' for element 'Range'");

								try
								{
									IPAddress beginIP = IPAddress.Parse(from.InnerText);
									IPAddress endIP = IPAddress.Parse(to.InnerText);

									if (server[Cfg.IPAddressRanges] == null)
										server[Cfg.IPAddressRanges] = new List<IPAddressRange>();

									((List<IPAddressRange>)server[Cfg.IPAddressRanges]).Add(new IPAddressRange(beginIP, endIP));
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid IP address in attribute 'from' or 'to' of element 'Range'");
								}
								continue;
							}



							if (childnode.Name == "SubnetMask")
							{
								try
								{
									server[Cfg.SubnetMask] = SubnetMask.Parse(childnode.InnerText);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid IP address in element 'SubnetMask'");
								}

								continue;
							}



							if (childnode.Name == "DomainName")
							{
								// An empty DomainName element sets nothing, so the key stays null
								// and no DomainName option is sent.
								if (childnode.InnerText != null && childnode.InnerText.Length > 0)
									server[Cfg.DomainName] = (string)childnode.InnerText;

								continue;
							}


							if (childnode.Name == "DNS")
							{
								try
								{
									IPAddress dns = IPAddress.Parse(childnode.InnerText);

									if (server[Cfg.DomainNameServers] == null)
										server[Cfg.DomainNameServers] = new List<IPAddress>();

									((List<IPAddress>)server[Cfg.DomainNameServers]).Add(dns);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid IP address in element 'DNS'");
								}

								continue;
							}



							if (childnode.Name == "Router")
							{
								try
								{
									IPAddress router = IPAddress.Parse(childnode.InnerText);

									if (server[Cfg.Routers] == null)
										server[Cfg.Routers] = new List<IPAddress>();

									((List<IPAddress>)server[Cfg.Routers]).Add(router);
								}
								catch (FormatException)
								{
									throw new SerializationException(
										"Invalid IP address in element 'Router'");
								}

								continue;
							}


							if (childnode.Name == "VendorSpecificInformation")
							{
								try
								{
									// Two hex digits per byte. Example: 0A1B gives the bytes 0x0A
									// and 0x1B; with an odd length the last digit is ignored, so
									// ABC gives only 0xAB.
									Byte[] vsi = new Byte[childnode.InnerText.Length / 2];
									for (int i = 0; i < (childnode.InnerText.Length / 2); i++)
										vsi[i] = Byte.Parse(
										childnode.InnerText.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);

									server[Cfg.VendorSpecificInformation] = vsi;
									// The continue sits inside the try, so a parsed element skips
									// the checks below while a format error leaves through the
									// catch.
									continue;
								}
								catch (FormatException)
								{
									throw new SerializationException("Invalid Format in 'VendorSpecificInformation'.");
								}
							}

							if (childnode.Name == "SiteSpecific")
							{
								foreach (XmlNode ssNode in childnode.ChildNodes)
								{
									if (ssNode.Name == "Option")
									{
										XmlAttribute attrCode = ssNode.Attributes["code"];
										if (attrCode == null)
											throw new SerializationException("Expected attribute 'code' for element 'Option'");

										int optionCode = 0;

										try
										{
											optionCode = Int32.Parse(attrCode.InnerText);
										}
										catch (FormatException)
										{
											throw new SerializationException("Invalid number in attribute 'code' of element 'Option'");
										}

										// Only 128 to 254, the range DHCP reserves for
										// site-specific options, is accepted.
										if (optionCode < 128 || optionCode > 254)
											throw new SerializationException("Invalid option code in attribute 'code' of element 'Option' (must be in interval [128,254])");

										try
										{
											byte[] rawdata = new Byte[ssNode.InnerText.Length / 2];
											for (int i = 0; i < (ssNode.InnerText.Length / 2); i++)
												rawdata[i] = Byte.Parse(
													ssNode.InnerText.Substring(2 * i, 2),
													System.Globalization.NumberStyles.HexNumber);

											// The first Option creates the sorted list and later
											// ones add to it. A code given twice makes
											// SortedList.Add throw ArgumentException, which the
											// FormatException handler here does not catch.
											if (server[Cfg.SiteSpecific] == null)
											{
												SortedList<SiteSpecificOptionCode, byte[]> ssList = new SortedList<SiteSpecificOptionCode, byte[]>();
												ssList.Add((SiteSpecificOptionCode)optionCode, rawdata);

												server[Cfg.SiteSpecific] = ssList;
											}
											else
											{
												SortedList<SiteSpecificOptionCode, byte[]> ssList =
													(SortedList<SiteSpecificOptionCode, byte[]>)server[Cfg.SiteSpecific];

												ssList.Add((SiteSpecificOptionCode)optionCode, rawdata);
											}

											continue;
										}
										catch (FormatException)
										{
											throw new SerializationException("Invalid format in 'BrivonorSpecificInformation'.");
										}
									}
									// Reached only when the child is not an Option, because a
									// parsed Option continues the loop above.
									throw new SerializationException("Unexpected element below element 'SiteSpecific'.");
								}

								continue;
							}

							// Any Server child not matched above ends the load.
							throw new SerializationException(
								string.Format("Unexpected element below element 'Server'"));
						}

						mServers.Add(server);
					}
				}
				catch (SerializationException ex)
				{
					// Cleared so that a failed load leaves an empty configuration rather than a
					// partial one.
					this.Clear();

					string msg = string.Format("Loading configuration file ({0}) failed", filename) +
						Environment.NewLine;

					msg += "Reason: " + ex.Message + ".";
					throw new SerializationException(msg);
				}
			}

			/// <summary>
			/// Writes the settings as XML in the layout Load expects; only keys that are set
			/// produce elements, and errors while writing the file are rethrown as
			/// SerializationException.
			/// </summary>
			public void Save(string filename)
			{
				XmlDocument xmldoc = new XmlDocument();


				// Declares Unicode as the file's encoding.
				xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", "Unicode", null));

				xmldoc.AppendChild(xmldoc.CreateElement("DHCP_Server_Configuration"));


				string tmpString;

				XmlElement elem_tp = xmldoc.CreateElement("TracePackets");
				elem_tp.InnerText = mTracePackets.ToString();
				xmldoc.DocumentElement.AppendChild(elem_tp);


				foreach (Server server in mServers)
				{
					XmlElement elem_Server = xmldoc.CreateElement("Server");


					// Authority
					if (server[Cfg.Authority] != null)
					{
						bool authority = (bool)server[Cfg.Authority];

						XmlElement elem_Authority = xmldoc.CreateElement("Authority");
						elem_Authority.InnerText = authority.ToString();

						elem_Server.AppendChild(elem_Authority);
					}

					// Behaviour
					if (server[Cfg.Behaviour] != null)
					{
						// Writes one Behaviour element per set bit, testing from bit 0 up to bit
						// 31; Standard (0) writes none.
						BehaviourFlags behaviour = (BehaviourFlags)server[Cfg.Behaviour];
						if (behaviour != BehaviourFlags.Standard)
						{
							uint flag = 1;
							for (int i = 0; i < 32; i++)
							{
								if ((behaviour & (BehaviourFlags)flag) != 0)
								{
									XmlElement elem_behaviour = xmldoc.CreateElement("Behaviour");
									elem_behaviour.InnerText = ((BehaviourFlags)(behaviour & (BehaviourFlags)flag)).ToString();
									elem_Server.AppendChild(elem_behaviour);
								}

								flag <<= 1;
							}
						}
					}

					// Server Identifier
					if (server[Cfg.ServerIpAddress] != null)
					{
						XmlElement elem_ServerIpAddress = xmldoc.CreateElement("Interface");
						// IPAddress, TimeSpan and SubnetMask values are written with ToString and
						// read back by the matching Parse call in Load.
						elem_ServerIpAddress.InnerText = server[Cfg.ServerIpAddress].ToString();

						elem_Server.AppendChild(elem_ServerIpAddress);
					}

					// lease duration
					if (server[Cfg.LeaseDuration] != null)
					{
						XmlElement elem_LeaseDuration = xmldoc.CreateElement("LeaseDuration");
						elem_LeaseDuration.InnerText = server[Cfg.LeaseDuration].ToString();

						elem_Server.AppendChild(elem_LeaseDuration);
					}


					// address ranges
					if (server[Cfg.IPAddressRanges] != null)
					{
						List<IPAddressRange> ranges = (List<IPAddressRange>)server[Cfg.IPAddressRanges];
						foreach (IPAddressRange range in ranges)
						{
							XmlElement elem_Range = xmldoc.CreateElement("Range");


							XmlAttribute attr_from = xmldoc.CreateAttribute("from");
							attr_from.InnerText = range.Beginning.ToString();
							elem_Range.Attributes.Append(attr_from);

							XmlAttribute attr_to = xmldoc.CreateAttribute("to");
							attr_to.InnerText = range.End.ToString();
							elem_Range.Attributes.Append(attr_to);

							elem_Server.AppendChild(elem_Range);

						}
					}



					// subnet mask
					if (server[Cfg.SubnetMask] != null)
					{
						XmlElement elem_SubnetMask = xmldoc.CreateElement("SubnetMask");
						elem_SubnetMask.InnerText = server[Cfg.SubnetMask].ToString();

						elem_Server.AppendChild(elem_SubnetMask);
					}

					// domain name
					if (server[Cfg.DomainName] != null)
					{
						XmlElement elem_DomainName = xmldoc.CreateElement("DomainName");
						elem_DomainName.InnerText = server[Cfg.DomainName].ToString();

						elem_Server.AppendChild(elem_DomainName);
					}

					// dns servers
					if (server[Cfg.DomainNameServers] != null)
					{
						List<IPAddress> dnsList = (List<IPAddress>)server[Cfg.DomainNameServers];
						foreach (IPAddress address in dnsList)
						{
							XmlElement elem_Dns = xmldoc.CreateElement("DNS");
							elem_Dns.InnerText = address.ToString();

							elem_Server.AppendChild(elem_Dns);
						}
					}

					// routers
					if (server[Cfg.Routers] != null)
					{
						List<IPAddress> routerList = (List<IPAddress>)server[Cfg.Routers];
						foreach (IPAddress address in routerList)
						{
							XmlElement elem_Router = xmldoc.CreateElement("Router");
							elem_Router.InnerText = address.ToString();

							elem_Server.AppendChild(elem_Router);
						}
					}


					// vendor specific information
					if (server[Cfg.VendorSpecificInformation] != null)
					{
						Byte[] data = (Byte[])server[Cfg.VendorSpecificInformation];
						tmpString = "";
						// Each byte becomes two uppercase hex digits, the form Load decodes.
						// Example: the bytes 0x0A and 0xFF give 0AFF.
						foreach (Byte B in data)
							tmpString += string.Format("{0:X2}", B);

						XmlElement elem_VendorSpecificInformation = xmldoc.CreateElement("VendorSpecificInformation");
						elem_VendorSpecificInformation.InnerText = tmpString;

						elem_Server.AppendChild(elem_VendorSpecificInformation);
					}

					if (server[Cfg.SiteSpecific] != null)
					{
						SortedList<SiteSpecificOptionCode, byte[]> siteSpecificList =
							(SortedList<SiteSpecificOptionCode, byte[]>)server[Cfg.SiteSpecific];

						// An empty list writes no SiteSpecific element at all.
						if (siteSpecificList.Count > 0)
						{
							XmlElement elem_SiteSpecific = xmldoc.CreateElement("SiteSpecific");
						
							foreach ( KeyValuePair<SiteSpecificOptionCode,byte[]> pair in siteSpecificList )
							{
								XmlElement elem_Option = xmldoc.CreateElement("Option");

								XmlAttribute attr_code = xmldoc.CreateAttribute("code");
								attr_code.InnerText = ((int)pair.Key).ToString();
								elem_Option.Attributes.Append(attr_code);

								// A null data array leaves the Option element empty, which Load
								// reads back as zero bytes.
								if (pair.Value != null)
								{
									tmpString = "";
									foreach (Byte B in pair.Value)
										tmpString += string.Format("{0:X2}", B);

									elem_Option.InnerText = tmpString;
								}

								elem_SiteSpecific.AppendChild(elem_Option);
							}

							elem_Server.AppendChild(elem_SiteSpecific);
						}
					}

					xmldoc.DocumentElement.AppendChild(elem_Server);
				}


				// now save everything down to the file
				try
				{
					// Any failure here is rethrown as SerializationException, with the original
					// error as its inner exception.
					xmldoc.Save(filename);
				}
				catch (Exception e)
				{
					string msg = string.Format("Saving configuration file ({0}) failed", filename) +
						Environment.NewLine;

					msg += "Reason: " + e.Message;
					throw new SerializationException(msg, e);
				}
			}

			#endregion
		}

		/// <summary>
		/// Keys for Configuration.Server; Load, Save and the ServerData constructor agree on which
		/// value type each key holds.
		/// </summary>
		public enum Cfg
		{
			Behaviour,
			ServerIpAddress,
			Authority,
			IPAddressRanges,
			LeaseDuration,
			SubnetMask,
			DomainName,
			DomainNameServers,
			Routers,
			VendorSpecificInformation,
			SiteSpecific,
		};


		/// <summary>
		/// Bit flags that can be combined. OneLeaseForAll makes ProcessPacket hand the subnet's
		/// first stored lease to whichever client asks, moving it between hardware addresses.
		/// </summary>
		[Flags]
		public enum BehaviourFlags
		{
			Standard = 0,
			OneLeaseForAll = 1,
		}

		#endregion
	}

}
