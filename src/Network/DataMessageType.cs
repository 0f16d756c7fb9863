/*
 * Message kinds, numbered implicitly from Empty at 0 to ConnectionRequest at 30. Inserting or
 * reordering a member shifts the value of every member after it.
 */
using System.Runtime.CompilerServices;
using Steamworks;

namespace TALBETRA.Network
{
	public enum DataMessageType
	{
		Empty,
		Update,
		UpdateAcknowledgment,
		InitServerInfo,
		LevelInfo,
		PlayerSaveData,
		UpdatePlayerSaveData,
		ConnectionResponse,
		Chat,
		ChatTypingIndicate,
		ClientConnected,
		ClientDisconnected,
		ClientJoining,
		StopWaiting,
		ObjectSpawn,
		ObjectEvent,
		Ping,
		PingBack,
		PlayerInfo,
		ChangeLevel,
		RecievedLevelInfo,
		ClientJoinedLevel,
		Battle,
		EncounterCleared,
		ObjectDespawn,
		MiscEvent,
		ServerChangedDifficulty,
		GetTimeLimit,
		GetTimeLimitBack,
		ReservedNetworkIDs,
		ConnectionRequest
	}
}
