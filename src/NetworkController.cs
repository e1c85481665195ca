/*
 * Holds static network state: connection flags, the player list and server settings. The role
 * properties are fixed and report a client that is neither server nor host.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerPlayer {
	public byte numberOfLocalPlayers;
	public byte[] playerIDs;
	public float timeout;
}

public class NetworkController : MonoBehaviour {
	public static int version = 90;

	public static string connectionStatus = string.Empty;
	public static bool busy = false;
	public static bool connected = false;
	public static List<ServerPlayer> playerList;

	#region Server Variables

	public static int[] IPv4Segments = new int[] { 127, 0, 0, 10 }; public static int serverPort = 24000;
	public static bool serverUseNAT = true;
	public static bool serverShowInBrowser = false;
	public static bool serverAcceptConnections = false;
	
	/// <summary>
	/// Joins the four segments in dotted form; the defaults give 127.0.0.10.
	/// </summary>
	public static string ServerIP { get { return string.Format("{0}.{1}.{2}.{3}", IPv4Segments[0], IPv4Segments[1], IPv4Segments[2], IPv4Segments[3]); } }
	
	#endregion Server Variables

	// Is this a server?
	public static bool IsServer { get { return false; } }
	public static bool IsHost { get { return false; } }
	public static bool IsClient { get { return true; } }
}
