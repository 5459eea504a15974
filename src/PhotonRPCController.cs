/*
 * Carries the match's network messages: each Send method broadcasts an RPC through photonView, and
 * each [PunRPC] handler forwards it to GameSceneController. Room-state messages use
 * AllBufferedViaServer, so the sender also receives them in server order and late joiners replay
 * them. The class also listens to simulator events and forwards only locally originated sector
 * destruction and ball finishes. The master answers every ball finish with a normalized time so
 * all clients store the same result.
 */
using UnityEngine;
using Utils;

public class PhotonRPCController : Photon.PunBehaviour, INoticeListener<SimulatorEvent>
{
    public GameSceneController GameSceneController;

    public PlayerController PlayerPrefab;

    /// <summary>
    /// Send simulator event to through network if something happens
    /// </summary>
    public void Notify(SimulatorEvent type, EventData data)
    {
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            SendNetworkSimulatorEvent(type, data);
        }
    }

    private void SendNetworkSimulatorEvent(SimulatorEvent type, EventData data)
    {
        switch (type)
        {
            case SimulatorEvent.SectorsDestroyed:
                // The first item flags events that came in from the network; these are not sent
                // again, which prevents endless echoes between clients.
                var isNetworkEvent = data.Get<bool>(0);
                if (!isNetworkEvent)
                {
                    SendSectorsDestroyed(data.Get<int>(EventKey.Floor), data.Get<int>(EventKey.DestroyedSectorStart), data.Get<int>(EventKey.DestroyedSectorCount));
                }

                break;

            // Effect events are not sent over the network.
            case SimulatorEvent.EffectStart:
                break;

            case SimulatorEvent.EffectEnd:
                break;

            case SimulatorEvent.BallFinished:
                isNetworkEvent = data.Get<bool>(0);
                if (!isNetworkEvent)
                {
                    SendBallFinished(data.Get<int>(1), data.Get<float>(2));
                }

                break;
        }
    }

    public void SendPlayerLeaveRoom(int playerId)
    {
        // Sent to All without buffering, so late joiners do not replay past departures.
        photonView.RPC("OnPlayerLeaveRoom", PhotonTargets.All, playerId);
    }

    [PunRPC]
    private void OnPlayerLeaveRoom(int playerId)
    {
        GameSceneController.OnPlayerLeaveRoom(playerId);
    }

    public void SendMarkPlayerAsDisconected(int playerId)
    {
        photonView.RPC("OnMarkPlayerAsDisconected", PhotonTargets.All, playerId);
    }

    [PunRPC]
    private void OnMarkPlayerAsDisconected(int playerId)
    {
        GameSceneController.MarkPlayerAsDisconected(playerId);
    }

    public void SendRoomFull()
    {
        // Going via the server means the sender also handles this in the same order as everyone
        // else.
        photonView.RPC("OnRoomFull", PhotonTargets.AllBufferedViaServer);
    }

    [PunRPC]
    private void OnRoomFull()
    {
        GameSceneController.OnGameRoomFull();
    }

    public void SendPlayerReadyToStart()
    {
        photonView.RPC("OnPlayerReadyToStart", PhotonTargets.AllBufferedViaServer, PhotonNetwork.player.ID);
    }

    [PunRPC]
    private void OnPlayerReadyToStart(int playerId)
    {
        GameSceneController.OnPlayerReadyToStart(playerId);
    }

    public void SendRoomReadyToStart(double timerDuration)
    {
        // Sends an absolute target time. Example: network time 200.0 plus 5 gives 205.0, and each
        // receiver subtracts its own PhotonNetwork.time.
        photonView.RPC("OnRoomReadyToStart", PhotonTargets.AllBufferedViaServer, PhotonNetwork.time + timerDuration);
    }

    [PunRPC]
    private void OnRoomReadyToStart(double startTime)
    {
        GameSceneController.OnRoomReadyToStart(startTime);
    }

    public void SendGameStart()
    {
        photonView.RPC("OnGameStart", PhotonTargets.AllBufferedViaServer, PhotonNetwork.time);
    }

    [PunRPC]
    private void OnGameStart(double masterTime)
    {
        GameSceneController.OnGameStart();
    }

    private void SendSectorsDestroyed(int floorIndex, int sectorIndex, int sectorsAmount)
    {
        // Others only, because the sender has already applied the destruction locally; the handler
        // passes true so the event is not sent on again.
        photonView.RPC("OnSectorsDestroyed", PhotonTargets.OthersBuffered, floorIndex, sectorIndex, sectorsAmount);
    }

    [PunRPC]
    private void OnSectorsDestroyed(int floorIndex, int sectorIndex, int sectorsAmount)
    {
        GameSceneController.OnSectorsDestroyed(true, floorIndex, sectorIndex, sectorsAmount);
    }

    private void SendBallFinished(int ballId, float gameTime)
    {
        photonView.RPC("OnBallFinished", PhotonTargets.AllBufferedViaServer, ballId, gameTime);
    }

    [PunRPC]
    private void OnBallFinished(int ballId, float gameTime)
    {
        GameSceneController.OnBallFinished(ballId, gameTime);

        // sync ball finish time for all players to get same results
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master computes the normalized time and broadcasts it, so every client
            // applies the same value.
            SendNormalizedGameTime(ballId, GameSceneController.NormalizeGameTime(ballId, gameTime));
        }
    }

    private void SendNormalizedGameTime(int ballId, float gameTime)
    {
        photonView.RPC("GetNormalizedGameTime", PhotonTargets.AllBufferedViaServer, ballId, gameTime);
    }

    [PunRPC]
    private void GetNormalizedGameTime(int ballId, float gameTime)
    {
        GameSceneController.CorrectFinishingData(ballId, gameTime);
    }

    [PunRPC]
    private void CreatePlayer(int ballId, bool isBot, int roomSlotIndex, PlayerSkinCharacter skinCharacter, int skinTexureIndex,
        int skinColorIndex, int accessoryIndex, int trailIndex,
        IdleAnimation idleAnimation, JumpAnimation jumpAnimation, WinAnimation winAnimation)
    {
        // Seat angle is slot times step. Example: step 90 and slot 2 give 180 degrees. Parameters
        // arrive in the order of InstantiatePlayer's data array.
        float digreeAngle = GameSceneController.BallAngleStep * roomSlotIndex;

        var position = GameSceneController.CalculateBallPos(digreeAngle, 0);
        var rotation = GameSceneController.CalculateBallRotation(digreeAngle);
        var player = Instantiate(PlayerPrefab, position, rotation);
        player.Setup(ballId, isBot, roomSlotIndex, digreeAngle, skinCharacter, skinTexureIndex, skinColorIndex,
            accessoryIndex, trailIndex,
            idleAnimation, jumpAnimation, winAnimation);
    }

    public void SendBallPositionChanged(int ballId, float y, float angle)
    {
        // Not buffered, so late joiners receive no past positions, and Others means the sender
        // skips itself.
        photonView.RPC("OnBallPositionChanged", PhotonTargets.Others, ballId, y, angle);
    }

    [PunRPC]
    public void OnBallPositionChanged(int ballId, float y, float angle)
    {
        GameSceneController.GetBall(ballId).OnGetNetworkPos(y, angle);
    }
}
